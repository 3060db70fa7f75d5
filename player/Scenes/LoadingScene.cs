/*
 * Builds the loading scene: a canvas whose progress label and animator are handed to a
 * LoadingSceneController on its own object.
 */
using UnityEngine;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class LoadingScenes
    {
        [Scene("LoadingScene")]
        static void LoadingScene()
        {
            var canvas = Ui("Canvas");
            var controller = Go("LoadingController").AddComponent<LoadingSceneController>();
            controller.ProgressLoading = Label("ProgressLoading", canvas.transform);
            controller.LoadingAnimator = Ui<Animator>("LoadingAnimation", canvas.transform);
        }
    }
}
