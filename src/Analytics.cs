using UnityEngine;
using UnityEngine.SceneManagement;

public class Analytics : MonoBehaviour
{
    public GoogleAnalyticsV4 googleAnalytics;

    // Start is called before the first frame update
    void Start()
    {
        // One session spans the app's run. Every scene load logs a screen under the scene's name.
        googleAnalytics = GoogleAnalyticsV4.instance;
        googleAnalytics.StartSession();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("change scene " + scene.name);
        googleAnalytics.LogScreen(scene.name);
    }

    private void OnApplicationQuit()
    {
        googleAnalytics.StopSession();
    }
}
