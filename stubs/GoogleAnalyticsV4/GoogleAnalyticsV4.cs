// Stand-in for the Google Analytics V4 plugin: the session and the screens it would send are recorded one a
// line in analytics.txt under persistentDataPath. Nothing is sent.
using System.IO;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public static GoogleAnalyticsV4 instance;
    void Awake() { instance = this; }
    static void Record(string hit) { File.AppendAllText(Path.Combine(Application.persistentDataPath, "analytics.txt"), hit + "\n"); }
    public void StartSession() { Record("session start"); }
    public void LogScreen(string title) { Record("screen " + title); }
    public void StopSession() { Record("session stop"); }
}
