/*
 * Watches the player's position and works out which mapped items fall within NearbyRadius, turning
 * the claim control on for the first such item or off when there is none. It reads the item list
 * from the ObjectManager on the same GameObject and, on request, passes its nearby list to that
 * manager to start a claim.
 */
using System.Collections.Generic;
using UnityEngine;
using GoShared;

namespace Geolocation {
    public class ObjectNearbyDetector : MonoBehaviour {
        private ObjectManager ObjManager;

        /// <summary>
        /// Separate from ObjectManager.Radius; this sets how close the player must be to claim, not
        /// how far items are fetched.
        /// </summary>
        public float NearbyRadius;

        private List<ObjectLocationData> NearbyObjects = new List<ObjectLocationData>();

        // Use this for initialization
        void Start() {
            // Requires an ObjectManager on the same GameObject; without one the next line throws.
            ObjManager = GetComponent<ObjectManager>();
            ObjManager.locManager.onLocationChanged.AddListener(delegate (Coordinates Coordinates) { OnLocationChanged(Coordinates); });
            ObjManager.GeoUI.DisableClaim();
        }

        void CalculateDistance() {
            // Rebuilt from scratch on each location change, so an item drops out as soon as the
            // player moves beyond NearbyRadius.
            NearbyObjects.Clear();
            for (int i = 0; i < ObjManager.LocationData.Count; ++i) {
                Coordinates objectLocation = ObjManager.LocationData [i].Location;
                Coordinates currentLocation = ObjManager.locManager.currentLocation;

                float distance = objectLocation.DistanceFromPoint(currentLocation);
                if (distance <= NearbyRadius) {
                    NearbyObjects.Add(ObjManager.LocationData [i]);
                }
                else {
                    NearbyObjects.Remove(ObjManager.LocationData [i]);
                }
            }

            if (NearbyObjects.Count > 0) {
                // Only the first nearby item, in LocationData order, is offered to the UI.
                ObjManager.GeoUI.EnableClaim(NearbyObjects [0]);
            }
            else {
                ObjManager.GeoUI.DisableClaim();
            }

        }

        private void OnLocationChanged(Coordinates coordinates) {

            CalculateDistance();
        }

        public void GetNearbyComponents() {
            // Passes this list itself, so the manager's ClaimData changes when the next location
            // update rebuilds it; the claim control is turned off once the claim starts.
            ObjManager.GetNearbyComponent(NearbyObjects);
            ObjManager.GeoUI.DisableClaim();
        }
    }
}
