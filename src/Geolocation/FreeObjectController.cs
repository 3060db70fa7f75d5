using UnityEngine;
using UnityEngine.UI;
using GoShared;

namespace Geolocation
{
	/*
	 * Responsible for spawning and claiming free items across the world.
	 * Free items can spawn anywhere.
	 * 
	 */
	public class FreeObjectController : MonoBehaviour
	{
		[Header("Free Item Requirements")]
		[Tooltip("meters")]
		public float DistanceReq = 500f;

		[Tooltip("seconds")]
		public float TimeReq = 600f;

		[Tooltip("meters")]
		public float MinimumDistanceReq = 50f; //cant just sit on a corner and spam for free items

		[Header("Current Stats")]
		[SerializeField]
		private float DistanceCovered;

		[SerializeField]
		private float TimeElapsed;

		//Reference to the core object manager
		private ObjectManager ObjManager;

		//Used to keep track of player movement
		private Coordinates PrevPosition;
		private Coordinates CurrentPosition;

		void Start()
		{
			ObjManager = GetComponent<ObjectManager>();

			ObjManager.locManager.onOriginSet.AddListener(delegate (Coordinates Coordinates)
			{
				OnOriginSet(Coordinates);
			});
		}

		// Update is called once per frame
		void Update()
		{
			TimeElapsed += Time.deltaTime;

			// A free item comes after TimeReq seconds with at least MinimumDistanceReq meters
			// walked, or as soon as DistanceReq meters are walked. With the defaults, 600s and
			// 50m, or 500m at any time.
			if ((TimeElapsed >= TimeReq && DistanceCovered >= MinimumDistanceReq) || DistanceCovered >= DistanceReq)
			{
				//reset
				TimeElapsed = 0;
				DistanceCovered = 0;

				//get a free item
				ObjManager.GetFreeItem();
			}
		}

		private void OnOriginSet(Coordinates coordinates)
		{
			// Both positions restart at the new origin so the first leg is not measured from an
			// old point.
			PrevPosition = coordinates;
			CurrentPosition = coordinates;

			// Removing before adding keeps repeated origin sets from attaching the handler twice
			// and counting each move double.
			ObjManager.locManager.onLocationChanged.RemoveListener(OnLocationChanged);

			ObjManager.locManager.onLocationChanged.AddListener(OnLocationChanged);
		}

		private void OnLocationChanged(Coordinates coordinates)
		{
			CurrentPosition = coordinates;

			//calculate distance covered
			float distance = CurrentPosition.DistanceFromPoint(PrevPosition);
			// Adds leg by leg, so this is path length walked, not straight-line distance from the
			// origin.
			DistanceCovered += distance;

			PrevPosition = CurrentPosition;
		}
	}
}
