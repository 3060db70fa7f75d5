using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class BuildTests
    {
        [Fact]
        public void LoadingSceneShowsProgressThenOpensNextScene()
        {
            using (var p = new Play())
            {
                // Both values are set before the loading scene starts.
                GameStatic.NextScene = "ExplorePage";
                GameStatic.LoadingType = "single";
                var seen = new List<string>();
                Action record = () => { var t = GameObject.Find("ProgressLoading"); if (t) seen.Add(t.GetComponent<Text>().text); };
                // The handler is removed in finally so that it does not stay on the static event
                // for later tests.
                Engine.AfterFrame += record;
                try { p.Start("LoadingScene"); } finally { Engine.AfterFrame -= record; }
                Assert.Contains("Loading 50%", seen);
                Assert.Equal("Loading 100%", seen.Last());
                Assert.Equal("ExplorePage", SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void GameDemoPrintsThePlayersValues()
        {
            using (var p = new Play("AdminScene"))
            {
                var output = p.Run("spawn Game");
                // Compared line by line with the text exactly as the demo prints it.
                Assert.Equal(new[] { "10", "Please select the objectHyehehehehehehe", "100" }, output.Trim().Split('\n'));
            }
        }
    }
}
