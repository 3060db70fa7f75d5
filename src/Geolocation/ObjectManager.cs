/*
 * Keeps the map's collectible items and player creations in step with the player's position. It
 * queries a web API for nearby items and a backend module for creations, checks each response
 * against the entries already placed, and spawns or destroys marker objects to match. LocationData
 * with GameObjects, and CreationData with CreationObjects, are parallel lists whose indices must
 * stay paired. Fetching starts when the origin is set and repeats once the player moves farther
 * than Radius from the last fetch point. Claiming passes the chosen item to the ClaimItem scene
 * through GameStatic, and obtained items fill the backpack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GoShared;
using UnityEngine.Networking;
using MiniJSON;
using System.Linq;
using System.Globalization;
using UnityEngine.SceneManagement;

namespace Geolocation {
    public class ObjectManager : MonoBehaviour {
        public LocationManager locManager;
        public GameObject Prefab;
        public GameObject CreationPrefab;
        [Tooltip("meter")]
        public float FreeItemOffsetPosition;
        [Header("Items On Map")]
        [Tooltip("in meter")]
        public float Radius = 50f;
        /// <summary>
        /// Marker for LocationData[i] is GameObjects[i]; every add and remove must touch both lists
        /// at the same index.
        /// </summary>
        public List<GameObject> GameObjects = new List<GameObject> ();
        public List<ObjectLocationData> LocationData = new List<ObjectLocationData> ();
		public List<ObjectLocationData> ObjectObtained = new List<ObjectLocationData> ();
        /// <summary>
        /// Holds the list passed to GetNearbyComponent itself, not a copy, so later changes to the
        /// caller's list show up here.
        /// </summary>
        private List<ObjectLocationData> ClaimData = new List<ObjectLocationData>();
        private List<ObjectLocationData> CreationData = new List<ObjectLocationData>();
        private List<GameObject> CreationObjects = new List<GameObject>();

        [Header("UI")]
        public GeolocationUI GeoUI;

        /// <summary>
        /// Player position at the last fetch; OnLocationChanged measures movement from here.
        /// </summary>
        private Coordinates StartFetchPosition;

        [Header("Debug")]
		public string UserID;
        public bool IsDebug;
        public List<ObjectLocationData> DummyData;
        private List<ObjectLocationData> HiddenData;

        // Use this for initialization
        void Start () {
            // Debug mode skips location events and the API entirely and places DummyData after a
            // short delay.
            if (IsDebug) {
                StartCoroutine(PopulateDummyData());
            }
            else {
                locManager.onOriginSet.AddListener(delegate (Coordinates Coordinates) { OnOriginSet(Coordinates); });
                locManager.onLocationChanged.AddListener(delegate (Coordinates Coordinates) { OnLocationChanged(Coordinates); });
            }
            // An item handed to the ClaimItem scene comes back through GameStatic.ItemData; it is
            // moved into HiddenLocation and cleared so it is only added once.
            if (GameStatic.ItemData != null)
            {
                GameStatic.HiddenLocation.Add(GameStatic.ItemData);
                GameStatic.ItemData = null;
            }
            // Only entries with a claim time set count as obtained.
            ObjectObtained.AddRange(GameStatic.HiddenLocation.Where(data => data.ClaimedTime != default(System.DateTime)));
                
		}

        private void OnLocationChanged(Coordinates coordinates) {
            Coordinates currentPosition = locManager.currentLocation;

            // For example, with Radius 50, moving 60 from the anchor triggers both fetches and
            // makes the current position the new anchor; moving 40 does nothing.
            float distanceFromStart = currentPosition.DistanceFromPoint(StartFetchPosition);
            if (distanceFromStart > Radius) {
                FetchNearbyObject();
                FetchCreation();
                StartFetchPosition = currentPosition;
            }
        }

        private IEnumerator UpdateObjects()
        {
            yield return new WaitForSeconds(0.1f);
            while (true)
            {
                // Fetches only while the device location service runs, or in the Windows editor
                // where it may not.
                if (Input.location.status == LocationServiceStatus.Running || Application.platform == RuntimePlatform.WindowsEditor)
                {
                    FetchNearbyObject();
                }
                yield return new WaitForSeconds(Radius);
            }
        }

        /// <summary>
        /// Sets the movement anchor before the first fetch so the first OnLocationChanged compares
        /// against the origin.
        /// </summary>
        private void OnOriginSet(Coordinates coordinates) {
            StartFetchPosition = locManager.currentLocation;
            ApiInit();
            FetchNearbyObject();
            FetchCreation();
        }

        private void FetchNearbyObject() {
            StartCoroutine(FetchObjects());
        }
        private IEnumerator FetchObjects() {
            WWWForm form = new WWWForm();
            form.AddField("key", "YOUR_API_KEY");
            // Invariant culture keeps a dot as the decimal separator whatever the device locale.
            form.AddField("lat", locManager.currentLocation.latitude.ToString(CultureInfo.InvariantCulture));
            form.AddField("lng", locManager.currentLocation.longitude.ToString(CultureInfo.InvariantCulture));
            form.AddField("radius", Radius.ToString(CultureInfo.InvariantCulture));
            using (UnityWebRequest www = UnityWebRequest.Post("http://api.example/api/1.0/illuminate/nearby", form)) {

                yield return www.Send();

                // On failure only the error is logged and the placed items stay as they are.
                if (www.isNetworkError || www.isHttpError) {
                    Debug.Log(www.error);
                }
                else {
                    Dictionary<string, object> results = Json.Deserialize(www.downloadHandler.text) as Dictionary<string, object>;
                    Dictionary<string, object> data = results["data"] as Dictionary<string, object>;
                    // A response whose data field is not an object, or has no items list, reaches
                    // RepopulateData with null, which clears every item from the map.
                    if (data == null) {
                        RepopulateData(null);
                        yield break;
                    }
                    List<object> objects = data["items"] as List<object>;

                    RepopulateData(objects);
                }
            }
        }

        /// <summary>
        /// Reconciles a fresh item list with the placed ones. An old entry survives if the response
        /// holds an entry at the same location, which is then dropped from resultData so it is not
        /// spawned twice, or if it is still within Radius of the player. Whatever is left in
        /// resultData is new and gets a marker.
        /// </summary>
        private void RepopulateData(List<object> objects) {

            List<ObjectLocationData> resultData = new List<ObjectLocationData>();

            if (objects != null) {
                for (int i = 0; i < objects.Count; ++i) {
                    Dictionary<string, object> dataToParse = objects [i] as Dictionary<string, object>;
                    ObjectLocationData d = new ObjectLocationData();
                    d.Deserialize(dataToParse);
                    d.Type = ObjectLocationData.DataType.Item;
                    resultData.Add(d);
                }
			
                for (int i = 0; i < LocationData.Count; ++i) {
                    bool toKeep = false;
                    for (int j = 0; j < resultData.Count; ++j) {
                        if (LocationData [i].Equals(resultData [j])) {
                            toKeep = true;
                            resultData.Remove(resultData [j]);
                            break;
                        }
                    }
                    float distance = locManager.currentLocation.DistanceFromPoint(LocationData [i].Location);
                    if (distance <= Radius) {
                        toKeep = true;
                    }
                    if (!toKeep) {
                        LocationData.Remove(LocationData [i]);
                        Destroy(GameObjects [i]);
                        GameObjects.Remove(GameObjects [i]);
                        // Stepping back makes the loop revisit the index that the removal shifted
                        // down, so the next entry is not skipped.
                        i--;
                    }
                }

                for (int i = 0; i < resultData.Count; ++i) {
                    GameObject g = Instantiate(Prefab);
                    g.transform.parent = transform;
                    g.name = resultData [i].Name;
                    g.transform.localPosition = resultData [i].Location.convertCoordinateToVector(0);
                    LocationData.Add(resultData [i]);
                    GameObjects.Add(g);
                }
            }
            else {
                LocationData.Clear();
                for (int i = 0; i < GameObjects.Count; ++i) {
                    Destroy(GameObjects [i]);
                }
                GameObjects.Clear();
            }
            // The UI is refreshed on both paths, including after a full clear.
            GeoUI.ShowNearby(LocationData);
        }

        public void ApiInit () {
            StartCoroutine(InitRoutine());
        }
        private IEnumerator InitRoutine() {
			WWWForm form = new WWWForm ();
			form.AddField ("key", "YOUR_API_KEY");
			form.AddField ("lat", locManager.currentLocation.latitude.ToString (CultureInfo.InvariantCulture));
			form.AddField ("lng", locManager.currentLocation.longitude.ToString (CultureInfo.InvariantCulture));
			// Server-side setup for the current position; only a failure is acted on, by logging
			// it.
			using (UnityWebRequest www = UnityWebRequest.Post ("http://api.example/api/1.0/illuminate/initialize", form)) {

                yield return www.Send();

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.Log(www.error);
                }

                yield return null;
            }
		}

        /// <summary>
        /// nearbyObjects must not be empty, since its first entry becomes the item handed to the
        /// ClaimItem scene; loading that scene replaces this one.
        /// </summary>
        public void GetNearbyComponent(List<ObjectLocationData> nearbyObjects) {
            ClaimData = nearbyObjects;
            GameStatic.ItemData = nearbyObjects[0];
            SceneManager.LoadScene("ClaimItem");
        }

        public void ClaimItems() {
            GeoUI.ClaimItemPanel.Hide();

            ObjectObtained.AddRange(ClaimData);
            // Except uses default equality, and the Location-based Equals here is an overload
            // rather than an override, so entries are removed by reference.
            LocationData = LocationData.Except(ClaimData).ToList();
            // Every marker is destroyed and rebuilt because removing claimed entries breaks the
            // index pairing with GameObjects.
            for (int i = 0; i < GameObjects.Count; ++i) {
                Destroy(GameObjects [i]);
            }
            GameObjects.Clear();
            for (int i = 0; i < LocationData.Count; ++i) {
                GameObject g = Instantiate(Prefab);
                g.transform.parent = transform;
                g.name = LocationData [i].Name;
                g.transform.localPosition = LocationData [i].Location.convertCoordinateToVector();
                GameObjects.Add(g);
            }

            GeoUI.ClaimNearbyObject(ObjectObtained);

            GeoUI.ShowNearby(LocationData);
        }
        /// <summary>
        /// Same cleanup as ClaimItems, but the claimed entries are not added to ObjectObtained, so
        /// they are lost from the map without being kept.
        /// </summary>
        public void ClaimItemsFailed()
        {
            GeoUI.ClaimItemPanel.Hide();

            LocationData = LocationData.Except(ClaimData).ToList();
            for (int i = 0; i < GameObjects.Count; ++i)
            {
                Destroy(GameObjects[i]);
            }
            GameObjects.Clear();
            for (int i = 0; i < LocationData.Count; ++i)
            {
                GameObject g = Instantiate(Prefab);
                g.transform.parent = transform;
                g.name = LocationData[i].Name;
                g.transform.localPosition = LocationData[i].Location.convertCoordinateToVector();
                GameObjects.Add(g);
            }

            GeoUI.ShowNearby(LocationData);
        }

        private IEnumerator PopulateDummyData() {
            yield return new WaitForSeconds(1);

            // Assigns the DummyData list itself, so later changes to LocationData also change
            // DummyData.
            LocationData = DummyData;

            for (int i = 0; i < LocationData.Count; ++i) {
                GameObject g = Instantiate(Prefab);
                g.transform.parent = transform;
                g.name = LocationData [i].Name;
                g.transform.localPosition = LocationData [i].Location.convertCoordinateToVector();
                GameObjects.Add(g);
            }

            GeoUI.ShowNearby(LocationData);
        }

        /// <summary>
        /// Category strings other than common, rare and ultra-rare, including null, show every
        /// obtained item; that case passes ObjectObtained itself rather than a filtered copy.
        /// </summary>
        public void PopulateBackpack(string category) {
            List<ObjectLocationData> results = new List<ObjectLocationData>();
            switch (category) {
			case "common":
				results = ObjectObtained.Where (data => data.ObjectRarity == ItemDB.ItemRarity.Common).ToList();
				break;
			case "rare":
				results = ObjectObtained.Where (data => data.ObjectRarity == ItemDB.ItemRarity.Rare).ToList();
				break;
			case "ultra-rare":
				results = ObjectObtained.Where (data => data.ObjectRarity == ItemDB.ItemRarity.Ultra_Rare).ToList();
				break;
			default:
				results = ObjectObtained;
				break;
            }

            GeoUI.PopulateBackpack(results);
        }

        public void GetFreeItem() {
            StartCoroutine(GetFreeItemCoroutine());
        }
		private IEnumerator GetFreeItemCoroutine() {
			WWWForm form = new WWWForm ();
			form.AddField ("key", "YOUR_API_KEY");
			// Only the key is sent; the position comes from the device when the reply is handled.
			using (UnityWebRequest www = UnityWebRequest.Post ("http://api.example/api/1.0/illuminate/free", form)) {

				yield return www.Send ();

				if (www.isNetworkError || www.isHttpError) {
					Debug.Log (www.error);
				} else {
					Dictionary<string, object> results = Json.Deserialize (www.downloadHandler.text) as Dictionary<string, object>;
					Dictionary<string, object> data = results ["data"] as Dictionary<string, object>;
					if (data == null) {
						AddFreeItem (null);
						yield break;
					}
					List<object> objects = data ["items"] as List<object>;

					AddFreeItem (objects);
				}
			}
		}

		/// <summary>
		/// Free items arrive without a position, so the player's current latitude and longitude are
		/// inserted before parsing; Add throws if the reply already contains those keys.
		/// </summary>
		private void AddFreeItem (List<object> objects) {
			if (objects != null) {
				for (int i = 0; i < objects.Count; ++i) {
                    Dictionary<string, object> dataToParse = objects[i] as Dictionary<string, object>;
                    dataToParse.Add("lat", locManager.currentLocation.latitude);
                    dataToParse.Add("lng", locManager.currentLocation.longitude);

                    ObjectLocationData d = new ObjectLocationData();
                    d.Deserialize(dataToParse);

                    // instantiate item on map
                    GameObject g = Instantiate(Prefab);
                    g.transform.parent = transform;
                    g.name = d.Name;
                    // Each axis is drawn from -FreeItemOffsetPosition to +FreeItemOffsetPosition,
                    // so with an offset of 5 the marker lands anywhere in a 10 by 10 square around
                    // the player.
                    float xOffset = Random.Range(-FreeItemOffsetPosition, FreeItemOffsetPosition);
                    float yOffset = Random.Range(-FreeItemOffsetPosition, FreeItemOffsetPosition);
                    Vector3 positionOffset = new Vector3(xOffset, 0, yOffset);
                    g.transform.localPosition = d.Location.convertCoordinateToVector(0) + positionOffset;
                    // The stored coordinates are recomputed from the shifted marker so later
                    // distance checks use where the item is actually drawn.
                    d.Location = Coordinates.convertVectorToCoordinates(g.transform.position);
                    d.Type = ObjectLocationData.DataType.Item;

                    LocationData.Add(d);
                    GameObjects.Add(g);
                }
			}
		}
        
        public void PlaceCreation()
        {
            Coordinates coord = locManager.currentLocation;
            string creationID = System.Guid.NewGuid().ToString();
            // A fresh GUID names the creation, which is placed at the player's position, and a
            // fetch follows so the new creation appears.
            Backend.Instance._UserDataModule.CreationPlacement(creationID, coord);
            Backend.Instance._UserDataModule.FetchCreationPlacement(coord);
        }
        public void FetchCreation()
        {
            Backend.Instance._UserDataModule.FetchCreationPlacement(locManager.currentLocation);
            // Each fetch adds one subscription, and PopulateCreation removes one per callback, so
            // each handler runs once per fetch.
            Backend.Instance._UserDataModule.OnRetrieveCreation += PopulateCreation;
        }
        /// <summary>
        /// Uses the same keep-or-drop rules as RepopulateData on the CreationData and
        /// CreationObjects pair; creations take their ID from the backend and have no Name set.
        /// </summary>
        private void PopulateCreation(List<Dictionary<string, object>> result)
        {
            Backend.Instance._UserDataModule.OnRetrieveCreation -= PopulateCreation;
            List<ObjectLocationData> resultData = new List<ObjectLocationData>();

            if (result != null)
            {
                foreach(Dictionary<string, object> res in result)
                {
                    ObjectLocationData d = new ObjectLocationData();
                    d.Location = new Coordinates(double.Parse(res["latitude"].ToString()), double.Parse(res["longitude"].ToString()));
                    d.ID = res["creationID"].ToString();
                    d.Type = ObjectLocationData.DataType.Creation;
                    resultData.Add(d);
                }

                for (int i = 0; i < CreationData.Count; ++i)
                {
                    bool toKeep = false;
                    for (int j = 0; j < resultData.Count; ++j)
                    {
                        if (CreationData[i].Equals(resultData[j]))
                        {
                            toKeep = true;
                            resultData.Remove(resultData[j]);
                            break;
                        }
                    }
                    float distance = locManager.currentLocation.DistanceFromPoint(CreationData[i].Location);
                    if (distance <= Radius)
                    {
                        toKeep = true;
                    }
                    if (!toKeep)
                    {
                        CreationData.Remove(CreationData[i]);
                        Destroy(CreationObjects[i]);
                        CreationObjects.Remove(CreationObjects[i]);
                        i--;
                    }
                }

                for (int i = 0; i < resultData.Count; ++i)
                {
                    GameObject g = Instantiate(CreationPrefab);
                    g.transform.parent = transform;
                    g.name = resultData[i].Name;
                    g.transform.localPosition = resultData[i].Location.convertCoordinateToVector(0);
                    CreationData.Add(resultData[i]);
                    CreationObjects.Add(g);
                }
            }
            else
            {
                CreationData.Clear();
                for (int i = 0; i < CreationObjects.Count; ++i)
                {
                    Destroy(CreationObjects[i]);
                }
                CreationObjects.Clear();
            }
        }

        public void SpawnDummyItem() {
            string[] ItemChoices = new string[] {"Elephant", "Frog", "Zebra", "Ostrich", "Triceratops", "Tree"};

            Dictionary<string, object> dataToParse = new Dictionary<string, object>();
            ObjectLocationData d = new ObjectLocationData();
            dataToParse.Add("name", ItemChoices[UnityEngine.Random.Range(0, ItemChoices.Length)]);
            // Integer Random.Range excludes the upper bound, so probability runs from 0 to 100 and
            // can land in any rarity band.
            dataToParse.Add("probability", UnityEngine.Random.Range(0, 101));
            dataToParse.Add("lat", locManager.currentLocation.latitude);
            dataToParse.Add("lng", locManager.currentLocation.longitude);

            d.Deserialize(dataToParse);

            GameObject g = Instantiate(Prefab);
            g.transform.parent = transform;
            g.name = d.Name;
            float xOffset = Random.Range(-FreeItemOffsetPosition, FreeItemOffsetPosition);
            float yOffset = Random.Range(-FreeItemOffsetPosition, FreeItemOffsetPosition);
            Vector3 positionOffset = new Vector3(xOffset, 0, yOffset);
            g.transform.localPosition = d.Location.convertCoordinateToVector(0) + positionOffset;
            d.Location = Coordinates.convertVectorToCoordinates(g.transform.position);
            d.Type = ObjectLocationData.DataType.Item;


            LocationData.Add(d);
            GameObjects.Add(g);


            // Hands the spawned item to the ClaimItem scene straight away; Start picks it up from
            // GameStatic when this scene loads again.
            GameStatic.ItemData = d;

            SceneManager.LoadScene("ClaimItem");
        }

        public void Back()
        {
            // LoadingScene is expected to read GameStatic.NextScene to know where to go.
            GameStatic.NextScene = "MainMenu";
            SceneManager.LoadScene("LoadingScene");
        }
    }
}
