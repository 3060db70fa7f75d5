// The objects of the first scene that live on (DontDestroyOnLoad): Backend, the data settings and the managers.
using System;
using System.IO;
using UnityEngine;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class Persistent
    {
        // The content server's folder (content/ of the project) as the file:// URL DataManager.serverPath holds.
        public static string ContentServer()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "content")) && Directory.Exists(Path.Combine(dir.FullName, "player")))
                    return "file://" + Path.Combine(dir.FullName, "content").Replace('\\', '/') + "/";
            return "file:///content-not-found/";
        }

        [Persistent(0)]
        static void DataAndBackend()
        {
            var data = Add<DataManager>("DataManager");
            data.saveDataPath = Application.persistentDataPath + "/Resources/";
            data.serverPath = ContentServer();
            Add<Backend>("Backend");
        }

        [Persistent(10)]
        static void Managers()
        {
            Add<DailyMissionManager>("DailyMissionManager");
        }
    }
}
