using UnityEngine;

// The persistent settings object: where the bundles and the offline rooms (localFiles) live; the play-state flags.
public class DataManager : MonoBehaviour {
    public static DataManager current;

    public string saveDataPath;
    public string pathPlatform = "ios";
    public string serverPath;
    public bool isSingle = true;
    public bool isOffline;
    public bool onPlay;

    void Awake() {
        current = this;
        if (string.IsNullOrEmpty(saveDataPath)) {
            saveDataPath = Application.persistentDataPath + "/Resources/";
        }
        System.IO.Directory.CreateDirectory(saveDataPath + "localFiles");
    }
}
