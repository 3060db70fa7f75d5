/*
 * Shows login-only objects when Backend has a current user and hides them otherwise. Scenes open
 * additively, after the active scene's name is stored in GameStatic.CurrentScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BottomMenuController : MonoBehaviour {
	public GameObject[] RequireLoginObjects;
	public Confirmation NotifPanel;
	
	void Start () {
		for (int i = 0; i < RequireLoginObjects.Length; i++) {
			if (Backend.Instance.CurrentUser == null) {
				RequireLoginObjects[i].SetActive(false);
			} else {
				RequireLoginObjects[i].SetActive(true);
			}
		}
	}

	public void OpenAddictedScene(string targetScene) {
		GameStatic.CurrentScene = SceneManager.GetActiveScene().name;
		SceneManager.LoadScene(targetScene, LoadSceneMode.Additive);
	}

	public void CheckLoggedInThenOpenAddictedScene(string targetScene) {
		// Without a user, no scene loads and the notification panel asks the user to sign in.
		if (Backend.Instance.CurrentUser != null) {
			OpenAddictedScene(targetScene);
		} else {
			NotifPanel.SetButton(true);
			NotifPanel.ShowPanel("Sign in required.");
		}
	}
}
