/*
 * Builds the daily-mission popup, meant to be loaded over the menu. It has a loading label, a
 * 900×1400 window with a grid of mission rows, a Collect all button and Shop and Close buttons.
 * Each row has a description, and a Claim button that carries the prize text, coin and diamond
 * icons and a "Claimed" label.
 */
using UnityEngine;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class DailyMissionPopupScene
    {
        // Additive over the menu: the day's missions, each with its prize (coin or diamond icon) and claim button.
        [Scene("DailyMissionPopup")]
        static void DailyMissionPopup()
        {
            var menu = Ui<DailyMissionMenu>("DailyMission");
            var t = menu.transform;
            menu.loadingPanel = Label("Loading", t, "Loading...").gameObject;
            var window = Ui("MissionWindow", t);
            ((RectTransform)window.transform).sizeDelta = new Vector2(900, 1400);
            menu.MissionList = Ui<GridLayoutGroup>("MissionList", window.transform).transform;
            // The number of rows is read from DailyMissionManager.Instance when the scene is
            // built. The persistent manager has to be there by then.
            for (int i = 0; i < DailyMissionManager.Instance.MissionDescription.Length; i++)
            {
                var mission = Ui<Image>("Mission" + i, menu.MissionList).transform;
                Tmp("Description", mission);
                var claim = Ui<Button>("Claim", mission);
                claim.gameObject.AddComponent<Image>();
                claim.gameObject.AddComponent<Outline>();
                var prize = Tmp("Prize", claim.transform).transform;
                Ui<Image>("Coin", prize).sprite = MenuProfileScene.Blank("coin");
                Ui<Image>("Diamond", prize).sprite = MenuProfileScene.Blank("diamond");
                Label("Claimed", claim.transform, "Claimed");
            }
            // No listener is wired to this button here.
            menu.CollectAllBtn = Button("CollectAll", t, "Collect all");
            Button("Shop", t, "Shop").onClick.AddPersistentListener(menu, "OpenStore");
            // Close is a runtime listener, not a persistent one like Shop.
            Button("Close", t, "Close").onClick.AddListener(menu.CloseDailyMissionMenu);
        }
    }
}
