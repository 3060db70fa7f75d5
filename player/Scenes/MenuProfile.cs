using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Kakera;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    // A button's calls as the scene file lists them ("Component.Method" on this object or a parent), wired in Awake so
    // that copies made by Instantiate keep them, as Unity's persistent listeners do.
    sealed class SceneCalls : MonoBehaviour
    {
        public string[] calls;
        void Awake()
        {
            foreach (var call in calls)
            {
                var p = call.Split('.');
                Component target = null;
                for (var t = transform; target == null && t != null; t = t.parent)
                    target = t.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == p[0]);
                var method = target.GetType().GetMethod(p[1], Type.EmptyTypes);
                GetComponent<Button>().onClick.AddListener(() => method.Invoke(target, null));
            }
        }
    }

    static class MenuProfileScene
    {
        [Persistent(20)]
        static void Managers()
        {
            Add<UserInventoryManager>("UserInventoryManager");
            Add<PhotonConnectionManager>("PhotonConnectionManager");
        }

        // hold PATH [SECONDS]: a long press (pointer down, held for SECONDS, default 1.5, then up).
        [Command("hold")]
        static void Hold(string[] args)
        {
            var go = GameSession.Find(args[0]);
            float until = Time.time + (args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 1.5f);
            var data = new PointerEventData(EventSystem.current);
            foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            bool held = true;
            Func<bool> holding = () => held;
            Action release = null;
            release = () =>
            {
                if (Time.time < until) return;
                held = false;
                Engine.AfterFrame -= release;
                Engine.BusyChecks.Remove(holding);
                foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
            };
            Engine.AfterFrame += release;
            Engine.BusyChecks.Add(holding);
        }

        static void Set(object o, string field, object value)
        {
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, value);
        }
        static Sprite Blank(string name) { var s = new Texture2D(4, 4).ConvertTexture2DToSprite(); s.name = name; return s; }
        static Button Calls(Button b, params string[] calls) { b.gameObject.AddComponent<SceneCalls>().calls = calls; return b; }

        [Scene("MenuProfile", "MainMenu")]
        static void MenuProfile()
        {
            Add<EventSystem>("EventSystem");
            Add<DailyRewardManager>("DailyRewardManager");
            Add<ShowStatusWhenConnecting>("ConnectionStatus").enabled = false;
            var canvas = Ui("Canvas").transform;
            var tabs = Ui<BaseMenuController>("Tabs", canvas);
            tabs.SlidingMenu = (RectTransform)Ui("Pages", tabs.transform).transform;
            tabs.Menu = new[] { (RectTransform)Ui("ProfilePage", tabs.SlidingMenu).transform, (RectTransform)Ui("RoomsPage", tabs.SlidingMenu).transform };
            tabs.NavigationButton = new[] { Button("ProfileTab", tabs.transform, "Profile"), Button("RoomsTab", tabs.transform, "Rooms") };
            var confirmation = Dialog(canvas);
            var page = Profile(tabs.Menu[0], canvas, confirmation);
            Rooms(tabs.Menu[1], canvas, page);
            BottomMenu(canvas, page, confirmation);
        }

        static Confirmation Dialog(Transform canvas)
        {
            var c = Ui<Confirmation>("Confirmation", canvas);
            c.Panel = Ui("ConfirmPanel", c.transform, false);
            c.Message = Label("Message", c.Panel.transform);
            c.YesButton = Button("Yes", c.Panel.transform, "Yes");
            c.NoButton = Button("No", c.Panel.transform, "No");
            c.OkButton = Button("OK", c.Panel.transform, "OK");
            c.OkButton.gameObject.SetActive(false);
            return c;
        }

        static PersonalPageController Profile(Transform parent, Transform canvas, Confirmation confirmation)
        {
            var p = Ui<PersonalPageController>("Profile", parent);
            var t = p.transform;
            p.confirmation = confirmation;
            p.ProfilePicture = Ui<Image>("ProfilePicture", t);
            p.DisplayName = Label("DisplayName", t);
            p.Username = Label("Username", t);
            p.Bio = Label("Bio", t);
            p.FollowerCount = Tmp("Followers", t, "0");
            p.FollowingCount = Tmp("Following", t, "0");
            p.Coin = Tmp("Coin", t, "0");
            p.Diamond = Tmp("Diamond", t, "0");
            p.LogoutObjects = Ui("SignedIn", t);
            Button("EditProfile", p.LogoutObjects.transform, "Edit profile").onClick.AddListener(p.ShowEditProfileWindow);
            Button("Logout", p.LogoutObjects.transform, "Sign out").onClick.AddListener(p.Logout);
            var myPage = Button("MyPage", t, "My page");
            myPage.onClick.AddListener(p.GoToMyPage);
            p.MyPageButton = myPage.gameObject;
            var shop = Button("Shop", t, "Shop");
            shop.onClick.AddListener(() => p.OpenAddictedScene("Purchase"));
            p.shopMenu = shop.gameObject;
            p.LoginObjects = Ui("SignedOut", t);
            Button("Login", p.LoginObjects.transform, "Sign in").onClick.AddListener(p.Login);

            var window = Ui("EditProfileWindow", canvas, false);
            var w = window.transform;
            p.Window = (RectTransform)w;
            p.ProfileCanvasGroup = window.AddComponent<CanvasGroup>();
            p.EditProfilePicture = Ui<Image>("EditPicture", w);
            Button("ChangePhoto", w, "Change photo").onClick.AddListener(p.SelectImage);
            p.EditName = Field("EditName", w);
            p.EditUsername = Field("EditUsername", w);
            p.EditUsername.onValueChanged.AddListener(p.CheckUsername);
            p.EditBio = Field("EditBio", w);
            Button("Save", w, "Save").onClick.AddListener(p.EditProfile);
            Button("Cancel", w, "Cancel").onClick.AddListener(p.HideEditProfileWindow);
            p.Overlay = Ui<Image>("Overlay", canvas);
            p.Overlay.gameObject.SetActive(false);
            p.ImagePicker = Add<Unimgpicker>("ImagePicker");

            // The older profile panel: counts and photo of the detail page (not opened from this screen).
            var u = p.gameObject.AddComponent<UserProfile>();
            var detail = Ui("ProfileDetail", canvas, false).transform;
            u.Photo = p.ProfilePicture;
            u.DetailPagePhoto = Ui<Image>("DetailPhoto", detail);
            u.CreationCount = Tmp("DetailCreations", detail, "0");
            u.FollowersCount = Tmp("DetailFollowers", detail, "0");
            u.FollowingCount = Tmp("DetailFollowing", detail, "0");
            return p;
        }

        static void Rooms(Transform parent, Transform canvas, PersonalPageController page)
        {
            var b = Ui<BuildMenu>("RoomList", parent);
            b.ColumnPos = new[] { -330f, 0f, 330f };
            b.Offset = new Vector2(0, -40);
            b.ConnectedHeight = 1500;
            b.DisconnectedHeight = 900;
            b.Content = (RectTransform)Ui("Content", b.transform).transform;
            b.RoomObj = RoomTile(b.Content);
            b.AddButton = Button("AddRoom", b.Content, "+");
            b.AddButton.onClick.AddListener(b.ShowRoomCreator);
            b.RenameWindow = Ui("RenameWindow", canvas, false);
            b.RenameField = Field("RenameField", b.RenameWindow.transform);
            Button("SaveName", b.RenameWindow.transform, "Save").onClick.AddListener(b.RenameRoom);

            var creator = Ui("RoomCreator", canvas);
            b.Creator = creator.AddComponent<CanvasGroup>();
            b.Creator.alpha = 0;
            b.Overlay = Ui<Image>("CreatorOverlay", canvas);
            Button("CloseCreator", creator.transform, "Close").onClick.AddListener(b.HideRoomCreator);
            var personal = Creator("PersonalRoom", creator.transform, RoomDB.PlayMode.Personal);
            NameAndCreate(personal, personal.transform);
            page.PersonalRoomAnimator = Ui<Animator>("PersonalIcon", personal.transform);

            b.Collaborator = Ui("Collaborator", creator.transform);
            var collab = Creator("CollabRoom", b.Collaborator.transform, RoomDB.PlayMode.Collaboration);
            page.CollabRoomAnimator = Ui<Animator>("CollabIcon", collab.transform);
            collab.ConnectedObjects = Ui("CollabConnected", collab.transform, false);
            collab.DisconnectedObjects = Label("CollabDisconnected", collab.transform, "Sign in with Facebook to build with friends.").gameObject;
            collab.FriendPicker = Friends(collab.ConnectedObjects.transform);
            NameAndCreate(collab, collab.ConnectedObjects.transform);
            var connect = Button("ConnectFacebook", creator.transform, "Connect with Facebook");
            connect.onClick.AddListener(page.Login);
            b.ConnectFacebook = connect.gameObject;
            Set(page, "CollabRoomCreator", collab);
            Set(page, "CollabFriendPicker", collab.FriendPicker);
        }

        static RoomCreator Creator(string name, Transform parent, RoomDB.PlayMode mode)
        {
            var c = Ui<RoomCreator>(name, parent);
            c.Mode = mode;
            c.DisplayName = Label("Host", c.transform);
            return c;
        }
        static void NameAndCreate(RoomCreator c, Transform parent)
        {
            c.RoomName = Field(c.name + "Name", parent).textComponent;
            Button("Create" + c.name, parent, "Create").onClick.AddListener(c.CreateRoom);
        }

        // The room tile the list copies: title, thumbnail, created time, collab tag and the edit buttons.
        static GameObject RoomTile(Transform parent)
        {
            var tile = Ui("RoomTile", parent, false);
            Calls(tile.AddComponent<Button>(), "RoomObject.SetMode", "RoomObject.SetCurrentRoom");
            var room = tile.AddComponent<RoomObject>();
            room.RoomImage = Ui<Image>("Thumbnail", tile.transform);
            room.RoomImage.sprite = Blank("room");
            room.RoomTitle = Label("Title", tile.transform);
            room.MessageTime = Label("Created", tile.transform);
            room.CollabTag = Label("Collab", tile.transform, "Collab").gameObject;
            room.EditMode = (RectTransform)Ui("EditMode", tile.transform).transform;
            Calls(Button("Delete", room.EditMode, "Delete"), "RoomObject.Delete");
            Calls(Button("Rename", room.EditMode, "Rename"), "RoomObject.Rename");
            Calls(Button("Done", room.EditMode, "Done"), "RoomObject.HideEditPanel");
            return tile;
        }

        static FriendPicker Friends(Transform parent)
        {
            var f = Ui<FriendPicker>("FriendPicker", parent);
            f.DefaultPhoto = Blank("friend");
            f.SearchName = Field("SearchFriend", f.transform);
            f.SearchResultView = Ui("Friends", f.transform);
            f.SearchFriendContent = (RectTransform)Ui("FriendList", f.SearchResultView.transform).transform;
            f.SearchFriendObject = FriendTile("FriendTemplate", f.SearchFriendContent, true);
            f.SearchFriendObject.SetActive(false);
            f.FriendObject = f.SelectedFriendObject = f.SearchFriendObject;
            var slots = Ui("Collaborators", f.transform).transform;
            f.SelectedCollaboratorObject = Enumerable.Range(1, 5)
                .Select(i => FriendTile("Collaborator" + i, slots, false).GetComponent<FriendObject>()).ToList();
            foreach (var slot in f.SelectedCollaboratorObject) { slot.Info = new UserInfo(); slot.Picture.sprite = f.DefaultPhoto; }
            return f;
        }

        static GameObject FriendTile(string name, Transform parent, bool named)
        {
            var tile = Ui(name, parent);
            tile.AddComponent<Button>();
            var friend = tile.AddComponent<FriendObject>();
            friend.Picture = Ui<Image>("Picture", tile.transform);
            if (named) friend.Name = Label("Name", tile.transform);
            return tile;
        }

        static void BottomMenu(Transform canvas, PersonalPageController page, Confirmation confirmation)
        {
            var bottom = Ui<BottomMenuController>("BottomMenu", canvas);
            var t = bottom.transform;
            bottom.NotifPanel = confirmation;
            Button("Home", t, "Home").onClick.AddListener(() => page.ChangeMenuScene("MenuProfile"));
            Button("Explore", t, "Explore").onClick.AddListener(() => page.ChangeMenuScene("ExplorePage"));
            Button("Missions", t, "Missions").onClick.AddListener(() => bottom.CheckLoggedInThenOpenAddictedScene("DailyMissionPopup"));
            var hunt = Button("Hunt", t, "Hunt");
            hunt.onClick.AddListener(() => page.ChangeMenuScene("HuntMode"));
            bottom.RequireLoginObjects = new[] { hunt.gameObject };
        }
    }
}
