using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    // The ExplorePage scene, and the prefabs the explore scenes share.
    static class ExploreScenes
    {
        [Scene("ExplorePage")]
        static void ExplorePage()
        {
            // The explore page has a loading panel, featured tiles, a user search with its result
            // prefab, and buttons for a new project and Back. Back passes "MenuProfile" to
            // ChangeSceneMenu. It also has a confirmation window, a clear overlay and a tutorial
            // panel. The Tile and Found builders are shared with the admin scene.
            var canvas = Ui("Canvas").transform;
            var page = Ui<ExplorePage>("Explore", canvas);
            page.LoadingPanelMain = Ui("Loading", page.transform, false);
            page.ExploreParent = Ui("Featured", page.transform).transform;
            // Here the tile's Like calls the page's LikePost with the tile, not the tile's own
            // LikeProject.
            page.SmallExplorePrefab = Tile("Tile", page.ExploreParent, page, "LoadDetailPage", "LikePost").gameObject;
            page.SearchBar = Field("SearchBar", page.transform);
            Button("Search", page.transform, "Search").onClick.AddPersistentListener(page, "SearchUser");
            page.SearchResultPanel = Ui("SearchResults", page.transform);
            page.SearchParent = page.SearchResultPanel.transform;
            page.SearchObject = Found(page.SearchParent, page, "SearchProfile");
            Button("NewProject", page.transform, "Create new project").onClick.AddPersistentListener(page, "CreateNewProject");
            Button("Back", page.transform, "Back").onClick.AddPersistentListener(page, "ChangeSceneMenu", "MenuProfile");
            page.ConfirmationPanel = LoginScenes.ConfirmationWindow("Confirmation", canvas, false);
            page.Overlay = Ui<Image>("Overlay", canvas);
            // The overlay is transparent and starts hidden.
            page.Overlay.color = Color.clear;
            page.Overlay.gameObject.SetActive(false);
            // The tutorial starts inactive and sits 1000 units below its anchor.
            page.Tutorial = (RectTransform)Ui("Tutorial", canvas, false).transform;
            page.Tutorial.anchoredPosition = new Vector2(0, -1000);
            Label("Message", page.Tutorial, "Explore what others build: open a creation to like it and comment on it.");
            Button("GotIt", page.Tutorial, "Got it").onClick.AddPersistentListener(page, "HideTutorial");
        }

        // A project tile (prefab): picture, creator's name, description, like button and count, comment count;
        // pressing the tile calls open(tile) on target; its Like calls like(tile) on target, or the tile's own LikeProject.
        internal static ExploreRoomObject Tile(string name, Transform parent, Object target, string open, string like = null)
        {
            // The prefab is built inactive. The tile's own Button passes the tile to open on
            // target.
            var tile = Ui(name, parent, false).AddComponent<ExploreRoomObject>();
            tile.gameObject.AddComponent<Button>().onClick.AddPersistentListener(target, open, tile);
            tile.Thumbnail = Ui<Image>("Thumbnail", tile.transform);
            tile.CreatorPicture = Ui<Image>("Creator", tile.transform);
            tile.HostName = Label("Name", tile.transform);
            tile.Description = Label("Description", tile.transform);
            var likeButton = Button("Like", tile.transform);
            // If like is given, target.like(tile) is wired. Otherwise the tile's own LikeProject
            // is wired, with the tile as argument.
            likeButton.onClick.AddPersistentListener(like != null ? target : tile, like ?? "LikeProject", tile);
            tile.LikeImage = likeButton.GetComponent<Image>();
            tile.LikeCount = Tmp("LikeCount", tile.transform);
            tile.CommentCount = Tmp("CommentCount", tile.transform);
            return tile;
        }

        // A found user (prefab): the username; pressing it calls open(result) on target.
        internal static GameObject Found(Transform parent, Object target, string open)
        {
            // Inactive prefab. Clicking passes this SearchResultObject to open on target.
            var found = Ui("User", parent, false).AddComponent<SearchResultObject>();
            found.gameObject.AddComponent<Button>().onClick.AddPersistentListener(target, open, found);
            found.Username = Tmp("Username", found.transform);
            return found.gameObject;
        }

        // An inspector field the script keeps private ([SerializeField]).
        internal static void SetField(object o, string field, object value)
        {
            // Looks up only non-public instance fields on the runtime type, unlike SceneKit.Set,
            // which also finds public ones.
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
        }
    }
}
