/*
 * Plays the loading animation named by GameStatic.LoadingType while GameStatic.NextScene loads in
 * the background. It shows a percentage and activates the scene once loading is ready.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoadingSceneController : MonoBehaviour {
    public Text ProgressLoading;
    public Animator LoadingAnimator;
	// Use this for initialization
	void Start () {
        LoadingAnimator.Play(GameStatic.LoadingType);
        StartCoroutine(AsynchronousLoad(GameStatic.NextScene));
	}

    IEnumerator AsynchronousLoad(string scene)
    {
        // Waits one frame so the loading screen renders before the load starts.
        yield return null;

        AsyncOperation ao = SceneManager.LoadSceneAsync(scene);
        ao.allowSceneActivation = false;

        while (!ao.isDone)
        {
            // [0, 0.9] > [0, 1]
            float progress = Mathf.Clamp01(ao.progress / 0.9f);
            // For example, a progress of 0.45 becomes 0.5 and shows "Loading 50%".
            ProgressLoading.text = "Loading " + (progress * 100).ToString("0") + "%";

            // Loading completed
            if (ao.progress == 0.9f)
            {
                // While activation is blocked, Unity stops progress at 0.9 and isDone stays false.
                // Without this step the loop would never end.
                ao.allowSceneActivation = true;
            }

            yield return null;
        }
    }
}
