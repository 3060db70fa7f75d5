// The CreationViewer: the editor's scene (Main) as the viewer holds it: no StartUpManager (UIManager then hands the
// loading panel to the CreationViewerManager), no tool bar (nothing is saved from here), and the viewer's canvas
// (the tablet one; the phone one is destroyed) with Back.
using UnityEngine;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class CreationViewerScene
    {
        [Scene("CreationViewer")]
        static void CreationViewer()
        {
            Engine.Scenes["Main"]();
            Object.DestroyImmediate(Object.FindObjectOfType<StartUpManager>().gameObject);
            GameObject.Find("Canvas/Tools").SetActive(false);
            var viewer = Go("CreationViewerManager").AddComponent<CreationViewerManager>();
            var tablet = Ui("ViewerCanvas", null, false);
            Button("Back", tablet.transform, "Back").onClick.AddPersistentListener(viewer, "BackToPreviousScene");
            viewer.canvasMode = new[] { tablet, Ui("PhoneCanvas", null, false) };
        }
    }
}
