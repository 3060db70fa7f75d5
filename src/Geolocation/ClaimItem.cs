/*
 * Runs the item-claim scene. Start takes the item from GameStatic.ItemData and shows the cracked
 * cube that matches its rarity, or DebugRarity when there is no item. Each click or touch that
 * hits TargetLayer cracks and shakes the cube. The tap after ClaimTap opens the cube, fades the
 * light and, two seconds later, rolls against the item's Probability, adds the item to the user's
 * claimed items on success and sets NextScene. Once the claim is done, the next press loads
 * LoadingScene.
 */
using DigitalRuby.Tween;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.iOS;
using UnityEngine.SceneManagement;

namespace Geolocation
{
	public class ClaimItem : MonoBehaviour
	{
		public int ClaimTap;
		private int CurrentTapCount;
		private ObjectLocationData ItemToRetrieve;
		public Light VolumetricLight;
		public LayerMask TargetLayer;
		public Transform Parent;
		public CrackedCube CommonCube;
		public CrackedCube RareCube;
		public CrackedCube UltraRareCube;
		private CrackedCube Cube;
		private bool Claimed = false;
		[Header("Debug")]
		public ItemDB.ItemRarity DebugRarity;
		public bool Reload;

		// Use this for initialization
		void Start()
		{
			ItemToRetrieve = GameStatic.ItemData;

			Init();
		}

		private void Init()
		{
			// Exactly one cube is activated and stored in Cube, which Tap uses. A rarity that
			// matches none of the three branches leaves Cube unchanged.
			if (ItemToRetrieve != null)
			{
				if (ItemToRetrieve.ObjectRarity == ItemDB.ItemRarity.Common)
				{
					CommonCube.gameObject.SetActive(true);
					RareCube.gameObject.SetActive(false);
					UltraRareCube.gameObject.SetActive(false);
					Cube = CommonCube;
				}
				else if (ItemToRetrieve.ObjectRarity == ItemDB.ItemRarity.Rare)
				{
					RareCube.gameObject.SetActive(true);
					CommonCube.gameObject.SetActive(false);
					UltraRareCube.gameObject.SetActive(false);
					Cube = RareCube;
				}
				else if (ItemToRetrieve.ObjectRarity == ItemDB.ItemRarity.Ultra_Rare)
				{
					UltraRareCube.gameObject.SetActive(true);
					CommonCube.gameObject.SetActive(false);
					RareCube.gameObject.SetActive(false);
					Cube = UltraRareCube;
				}
			}
			else
			{
				if (DebugRarity == ItemDB.ItemRarity.Common)
				{
					CommonCube.gameObject.SetActive(true);
					RareCube.gameObject.SetActive(false);
					UltraRareCube.gameObject.SetActive(false);
					Cube = CommonCube;
				}
				else if (DebugRarity == ItemDB.ItemRarity.Rare)
				{
					RareCube.gameObject.SetActive(true);
					CommonCube.gameObject.SetActive(false);
					UltraRareCube.gameObject.SetActive(false);
					Cube = RareCube;
				}
				else if (DebugRarity == ItemDB.ItemRarity.Ultra_Rare)
				{
					UltraRareCube.gameObject.SetActive(true);
					CommonCube.gameObject.SetActive(false);
					RareCube.gameObject.SetActive(false);
					Cube = UltraRareCube;
				}
			}
		}

		// Update is called once per frame
		void Update()
		{
			// In the macOS editor, a left mouse click stands in for a touch; on every other
			// platform only the first touch's Began phase counts.
			if (Application.platform == RuntimePlatform.OSXEditor)
			{
				if (Input.GetMouseButtonDown(0))
				{
					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					RaycastHit hit;
					if (Physics.Raycast(ray, out hit, 1000, TargetLayer))
					{
						Tap();
					}
					// This check runs on any press, hit or not. Claimed turns true two seconds
					// after opening, so the first press after the roll leaves the scene.
					if (Claimed)
					{
						SceneManager.LoadSceneAsync("LoadingScene");
					}
				}
			}
			else if (Input.touchCount > 0)
			{
				if (Input.GetTouch(0).phase == TouchPhase.Began)
				{
					Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(0).position);
					RaycastHit hit;
					if (Physics.Raycast(ray, out hit, 1000, TargetLayer))
					{
						Tap();
					}
					if (Claimed)
					{
						SceneManager.LoadSceneAsync("LoadingScene");
					}
				}

			}

			if (Reload)
			{
				Reload = false;
				Init();
				// Resets the tap count after re-initialising; Claimed is left as it is.
				CurrentTapCount = 0;
			}
		}

		public void Tap()
		{
			CurrentTapCount += 1;

			// With ClaimTap 3, taps 1 to 3 crack the cube and tap 4 opens it; every tap shakes it.
			if (CurrentTapCount <= ClaimTap)
			{
				Cube.StartCrack();
			}

			Cube.StartShake();

			// Taps after the opening one open the cube again and start another ClaimProcess, but
			// the Claimed check makes the roll happen only once.
			if (CurrentTapCount > ClaimTap)
			{
				Cube.Open();
				TurnOffLight();
				StartCoroutine(ClaimProcess(2f));
			}
		}

		private IEnumerator ClaimProcess(float time)
		{
			yield return new WaitForSeconds(time);
			if (!Claimed)
			{
				Claimed = true;

				// Random.Range with integers excludes the upper bound, so claim is 0 to 100; a
				// Probability of 30 succeeds for claim values 0 to 29.
				int claim = Random.Range(0, 101); 
				if (ItemToRetrieve != null && claim < ItemToRetrieve.Probability) 
				{
					Debug.Log("dapet");
					ItemToRetrieve.ClaimedTime = System.DateTime.Now;
					Backend.Instance._UserDataModule.AddClaimedItem(ItemDB.ConvertFromGeolocationData(ItemToRetrieve));
				}
				else
				{
					Debug.Log("ga dapet");
				}
				// Set whether the roll succeeded or failed.
				GameStatic.NextScene = "HuntMode";
			}
		}

		private void TurnOffLight()
		{
			TweenFactory.Tween(VolumetricLight, VolumetricLight.intensity, 0, 2f, TweenScaleFunctions.CubicEaseIn, t =>
			{
				VolumetricLight.intensity = t.CurrentValue;
			}, t =>
			{
			});
		}

		public void Show(ObjectLocationData data)
		{
			// Only stores the item; the visible cube does not change until Init runs again.
			ItemToRetrieve = data;
		}

		public void Hide()
		{
		}

		/// <summary>
		/// An unrecognised string leaves DebugRarity unchanged but still resets taps and re-runs
		/// Init. DebugRarity only matters when no item is set.
		/// </summary>
		public void TestClaim(string rare)
		{
			if (rare == "common")
			{
				this.DebugRarity = ItemDB.ItemRarity.Common;
			}
			else if (rare == "rare")
			{
				this.DebugRarity = ItemDB.ItemRarity.Rare;
			}
			else if (rare == "ultrarare")
			{
				this.DebugRarity = ItemDB.ItemRarity.Ultra_Rare;
			}
			CurrentTapCount = 0;
			Init();
		}

		public void Back()
		{
			SceneManager.LoadSceneAsync("HuntMode");
		}
	}
}
