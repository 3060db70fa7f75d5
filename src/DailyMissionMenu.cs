/*
 * Builds and refreshes the daily mission popup from the shared DailyMissionManager singleton.
 * Awake picks a phone or tablet layout. Start sizes the mission grid against its parent rect,
 * wires the collect-all button, and keeps the loading panel up until the manager reports
 * initilized, then runs the first UpdateMissionMenu. UpdateMissionMenu fills each row's text,
 * prize and claim button from the manager's parallel arrays and styles the row by status. The
 * remaining methods unload this popup scene, switch scenes, or add the Purchase scene on top.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class DailyMissionMenu : MonoBehaviour
{
	/// <summary>
	/// When set, this forces the phone layout no matter what tablet detection returns.
	/// </summary>
	[SerializeField] bool mobileCanvas;

	public GameObject loadingPanel;
	public Transform MissionList;
	public Button CollectAllBtn;

	/// <summary>
	/// Starts true, so in the OSXEditor, where detection is skipped, the tablet layout is used
	/// unless mobileCanvas is set.
	/// </summary>
	bool tablet = true;

	void Awake ()
	{
		if (Application.platform != RuntimePlatform.OSXEditor)
		{
			tablet = TabletDetector.TabletDevice();
		}

		// if its mobile, forcedly set tablet to false so resolution can be aligned correctly in editor
		if (mobileCanvas)
        {
			tablet = false;
        }
	}

	/// <summary>
	/// Runs as a coroutine after Awake, so the tablet flag is already final when the layout is
	/// chosen.
	/// </summary>
	IEnumerator Start ()
	{
		if (tablet)
		{
			// setting up daily missions list align in the rect
			MissionList.GetComponent<GridLayoutGroup>().cellSize = new Vector2(MissionList.parent.GetComponent<RectTransform>().rect.width * 3.32f, MissionList.parent.GetComponent<RectTransform>().rect.height * 0.43f);
			// For a 1000x2000 parent rect, tablet cells are 3320x860 with vertical spacing of
			// -568, so consecutive rows are pulled together.
			MissionList.GetComponent<GridLayoutGroup>().spacing = new Vector2(0, MissionList.parent.GetComponent<RectTransform>().rect.height * -0.284f);
		}
		else
		{
			// setting up daily missions list align in the rect
			MissionList.GetComponent<GridLayoutGroup>().cellSize = new Vector2(MissionList.parent.GetComponent<RectTransform>().rect.width, MissionList.parent.GetComponent<RectTransform>().rect.height * 0.206f);
			// For the same 1000x2000 parent, phone cells are 1000x412 with spacing of 58.
			MissionList.GetComponent<GridLayoutGroup>().spacing = new Vector2(0, MissionList.parent.GetComponent<RectTransform>().rect.height * 0.029f);
		}
        // This is registered only once here, not in UpdateMissionMenu, so refreshing the menu does
        // not stack collect-all handlers.
        CollectAllBtn.onClick.AddListener (delegate
		{
			DailyMissionManager.Instance.ClaimAllRewardBtn ();
		});

		loadingPanel.SetActive (true);

		// Polls once per frame with no timeout. The loading panel stays visible for as long as the
		// manager is not initialized.
		while (!DailyMissionManager.Instance.initilized)
			yield return null;

		UpdateMissionMenu ();
	}

	public void UpdateMissionMenu ()
	{
		loadingPanel.SetActive (true);

		// With the fixed indices 0 to 4, the manager's array needs at least five entries. Once the
		// first four are non-zero, a still-zero fifth entry is promoted to 1 (done, unclaimed)
		// directly in the manager's array.
		if (DailyMissionManager.Instance.MissionStatus [0] != 0 &&
			DailyMissionManager.Instance.MissionStatus [1] != 0 &&
            DailyMissionManager.Instance.MissionStatus[2] != 0 &&
            DailyMissionManager.Instance.MissionStatus[3] != 0 &&
            DailyMissionManager.Instance.MissionStatus [4] == 0)
				DailyMissionManager.Instance.MissionStatus [4] = 1;


		// MissionList needs at least as many children as there are descriptions, or GetChild
		// throws. Every row is hidden first and shown again at the end of its update.
		for (int mission = 0; mission < DailyMissionManager.Instance.MissionDescription.Length; mission++)
		{
			MissionList.GetChild (mission).gameObject.SetActive (false);
		}

		for (int mission = 0; mission < DailyMissionManager.Instance.MissionDescription.Length; mission++)
		{
			MissionList.GetChild (mission).GetChild (0).GetComponent<TextMeshProUGUI> ().text = DailyMissionManager.Instance.MissionDescription [mission];

			// A for-loop variable is shared across iterations, so this per-iteration copy makes
			// each delegate claim its own row.
			int index = mission;
			// Clearing first keeps repeated refreshes from stacking claim handlers on the same
			// button.
			MissionList.GetChild (index).GetChild (1).GetComponent<Button> ().onClick.RemoveAllListeners ();
			MissionList.GetChild (index).GetChild (1).GetComponent<Button> ().onClick.AddListener (delegate
			{
				DailyMissionManager.Instance.ClaimRewardBtn (index);
			});
			// A positive coin prize shows the coin amount and the first icon. Otherwise the
			// diamond amount is shown with the second icon.
			if (DailyMissionManager.Instance.MissionPrizeCoin [mission] > 0)
			{
				MissionList.GetChild (mission).GetChild (1).GetChild (0).GetComponent<TextMeshProUGUI> ().text = DailyMissionManager.Instance.MissionPrizeCoin [mission].ToString ();
				MissionList.GetChild (mission).GetChild (1).GetChild (0).GetChild (0).gameObject.SetActive (true);
				MissionList.GetChild (mission).GetChild (1).GetChild (0).GetChild (1).gameObject.SetActive (false);
			}
			else
			{
				MissionList.GetChild (mission).GetChild (1).GetChild (0).GetComponent<TextMeshProUGUI> ().text = DailyMissionManager.Instance.MissionPrizeDiamond [mission].ToString ();
				MissionList.GetChild (mission).GetChild (1).GetChild (0).GetChild (0).gameObject.SetActive (false);
				MissionList.GetChild (mission).GetChild (1).GetChild (0).GetChild (1).gameObject.SetActive (true);
			}

			int missionStatus = DailyMissionManager.Instance.MissionStatus [mission];

			// These are reset on every pass so a row that was previously drawn as claimed gets its
			// prize label back.
			MissionList.GetChild (mission).GetChild (1).GetChild (0).gameObject.SetActive (true);
			MissionList.GetChild (mission).GetChild (1).GetChild (1).gameObject.SetActive (false);

			// Status 0 greys the row, disables the button and dims both icons to alpha 100. The
			// button transition is left as it was.
			if (missionStatus == 0)
			{
				//mission not done yet
				MissionList.GetChild (mission).GetChild (1).GetComponent<Button> ().interactable = false;
				MissionList.GetChild (mission).GetComponent<Image> ().color = new Color32 (192, 192, 192, 255);
				MissionList.GetChild (mission).GetChild (1).GetComponent<Image> ().color = new Color32 (155, 155, 155, 255);
				MissionList.GetChild (mission).GetChild (1).GetComponent<Outline> ().effectColor = new Color32 (255, 255, 255, 0);
				MissionList.GetChild (mission).GetChild (0).GetComponent<TextMeshProUGUI> ().color = new Color32 (74, 74, 74, 255);
				MissionList.GetChild (mission).GetChild (1).GetChild (0).GetChild (0).GetComponent<Image> ().color = new Color32 (255, 255, 255, 100);
				MissionList.GetChild (mission).GetChild (1).GetChild (0).GetChild (1).GetComponent<Image> ().color = new Color32 (255, 255, 255, 100);
			}
			else if (missionStatus == 1)
			{
				//mission done but reward not claimed yet
				MissionList.GetChild (mission).GetChild (1).GetComponent<Button> ().interactable = true;
				// Status 1 is the only state with an interactive button, plus a color-tint
				// transition and fully opaque icons.
				MissionList.GetChild (mission).GetComponent<Image> ().color = new Color32 (212, 252, 255, 255);
				MissionList.GetChild (mission).GetChild (1).GetComponent<Image> ().color = new Color32 (0, 180, 255, 255);
				MissionList.GetChild (mission).GetChild (1).GetComponent<Outline> ().effectColor = new Color32 (255, 255, 255, 128);
				MissionList.GetChild (mission).GetChild (1).GetComponent<Button> ().transition = Selectable.Transition.ColorTint;
				MissionList.GetChild (mission).GetChild (0).GetComponent<TextMeshProUGUI> ().color = new Color32 (104, 152, 215, 255);
				MissionList.GetChild (mission).GetChild (1).GetChild (0).GetChild (0).GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
				MissionList.GetChild (mission).GetChild (1).GetChild (0).GetChild (1).GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
			}
			else
			{
				//reward claimed
				MissionList.GetChild (mission).GetChild (1).GetComponent<Button> ().interactable = false;
				MissionList.GetChild (mission).GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
				MissionList.GetChild (mission).GetChild (1).GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
				MissionList.GetChild (mission).GetChild (1).GetComponent<Outline> ().effectColor = new Color32 (0, 180, 255, 128);
				MissionList.GetChild (mission).GetChild (1).GetComponent<Button> ().transition = Selectable.Transition.None;
				MissionList.GetChild (mission).GetChild (0).GetComponent<TextMeshProUGUI> ().color = new Color32 (136, 160, 171, 255);
				// Any status other than 0 or 1 is treated as claimed: the prize label is hidden
				// and the button's second child is shown instead.
				MissionList.GetChild (mission).GetChild (1).GetChild (0).gameObject.SetActive (false);
				MissionList.GetChild (mission).GetChild (1).GetChild (1).gameObject.SetActive (true);
			}

			MissionList.GetChild (mission).gameObject.SetActive (true);
		}

		// The panel is hidden only after every row has been rebuilt.
		loadingPanel.SetActive (false);
	}

	public void CloseDailyMissionMenu ()
	{
        // Unloads asynchronously by name, so a scene called DailyMissionPopup has to be loaded
        // when this is called.
        SceneManager.UnloadSceneAsync("DailyMissionPopup");
    }

	public void OpenOtherScene (string sceneName)
	{
		// Single-mode load, which replaces every open scene, this popup included.
		SceneManager.LoadScene (sceneName);
	}

	public void OpenStore ()
	{
		// Additive load, so the store opens above this menu and the menu stays loaded.
		SceneManager.LoadScene ("Purchase", LoadSceneMode.Additive);
	}

	public void ReloadMissionMenu ()
	{
		// Rebuilds every row from the manager's current state.
		UpdateMissionMenu ();
	}
}
