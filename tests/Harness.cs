using System;
using System.IO;
using GamePlayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // A fresh player for one test: its own data folder, started at a scene, driven with the typed commands.
    public sealed class Play : IDisposable
    {
        public readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        public readonly GameSession Session;

        public Play(string scene = null, Action before = null)
        {
            Directory.CreateDirectory(Data);
            Environment.SetEnvironmentVariable("UNITY_DATA", Data);
            Session = new GameSession();
            before?.Invoke();
            if (scene != null) Start(scene);
        }
        public string Start(string scene) { return Capture(() => Session.Start(scene)); }
        public string Run(params string[] lines)
        {
            return Capture(() => { foreach (var l in lines) Session.Run(l); });
        }
        public string Show(string path = null) { return GameSession.Show(path); }
        static string Capture(Action a)
        {
            var saved = Console.Out; var sw = new StringWriter();
            Console.SetOut(sw);
            try { a(); } finally { Console.SetOut(saved); }
            return sw.ToString();
        }
        public void Dispose()
        {
            Session.Stop();
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
