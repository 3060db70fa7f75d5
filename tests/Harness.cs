using System;
using System.IO;
using System.Text.Json.Nodes;
using GamePlayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // A fresh player for one test: its own data folder, started at a scene, driven with the typed commands.
    public sealed class Play : IDisposable
    {
        /// <summary>
        /// A new folder for each Play, so no test sees another's files.
        /// </summary>
        public readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        public GameSession Session;

        public Play(string scene = null, Action before = null)
        {
            Directory.CreateDirectory(Data);
            // These settings are process-wide, which is why parallel runs are off. Clearing
            // FACEBOOK_USER or UNITY_SEED keeps a value set by an earlier test from leaking in.
            Environment.SetEnvironmentVariable("UNITY_DATA", Data);
            Environment.SetEnvironmentVariable("FIREBASE_DB_FILE", Path.Combine(Data, "db.json"));
            foreach (var setting in new[] { "FACEBOOK_USER", "IMAGE_PICKER_FILE", "UNITY_SEED" }) Environment.SetEnvironmentVariable(setting, null);
            Session = new GameSession();
            // Runs after the session exists but before any scene starts, so records seeded here
            // are in place at load.
            before?.Invoke();
            if (scene != null) Start(scene);
        }
        public string Start(string scene) { return Capture(() => Session.Start(scene)); }
        // A later start of the player on the same device and data.
        public string Restart(string scene)
        {
            // Same Data folder, so the database and device files carry over.
            Session.Stop();
            Session = new GameSession();
            return Start(scene);
        }
        // A record of the replacement database, as JSON (null when there is none).
        public JsonNode Db(string path)
        {
            var file = Path.Combine(Data, "db.json");
            // Read afresh on every call, so it reflects the latest write. A missing file, or a
            // missing key at any level, yields null.
            JsonNode node = System.IO.File.Exists(file) ? JsonNode.Parse(System.IO.File.ReadAllText(file)) : null;
            foreach (var key in path.Split('/')) node = node?[key];
            return node;
        }
        public string File(string name, string text)
        {
            var path = Path.Combine(Data, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }
        public string Run(params string[] lines)
        {
            return Capture(() => { foreach (var l in lines) Session.Run(l); });
        }
        public string Show(string path = null) { return GameSession.Show(path); }
        static string Capture(Action a)
        {
            var saved = Console.Out; var sw = new StringWriter();
            Console.SetOut(sw);
            // Console.Out is restored even when a command throws.
            try { a(); } finally { Console.SetOut(saved); }
            return sw.ToString();
        }
        public void Dispose()
        {
            Session.Stop();
            // A folder still in use is left behind instead of failing the test.
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
