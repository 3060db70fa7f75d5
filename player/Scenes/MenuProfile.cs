/*
 * Builds the main menu scene in code: a two-tab sliding menu with the profile page and the room
 * list, the edit-profile and room-creator windows, the friend picker and a bottom bar. Each
 * control is wired to its controller's methods by name. MenuProfile makes the tabs first and then
 * Rooms, whose returned creators and Facebook button are handed to the profile page so its Login,
 * animators and collab fields point at them. Hold is a scripted command that presses an object now
 * and sends pointer-up from a per-frame check once the requested time has passed.
 */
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
            // args[0] is the object path; a call with no arguments throws IndexOutOfRangeException
            // before anything is pressed.
            var go = GameSession.Find(args[0]);
            // The optional seconds are parsed with the invariant culture, so "2.5" means two and a
            // half seconds on any locale. For example, at Time.time 10 with args ["X", "2"], until
            // is 12. A non-numeric value throws FormatException.
            float until = Time.time + (args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 1.5f);
            // The down call and the later up call share one event data object, so handlers see a
            // matching pair.
            var data = new PointerEventData(EventSystem.current);
            // Every IPointerDownHandler on the object itself, not on its children, receives the
            // press now.
            foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            bool held = true;
            // This check reports true until release clears the flag, and it stays in
            // Engine.BusyChecks until release removes it.
            Func<bool> holding = () => held;
            // It is declared null first so that the lambda below can refer to itself when it
            // unsubscribes.
            Action release = null;
            release = () =>
            {
                // This runs after each frame and does nothing until the deadline passes, so the
                // hold lasts at least the given seconds.
                if (Time.time < until) return;
                // Once the hold is due, it clears the flag, removes both registrations and then
                // sends pointer-up to every IPointerUpHandler on the object.
                held = false;
                Engine.AfterFrame -= release;
                Engine.BusyChecks.Remove(holding);
                foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
            };
            Engine.AfterFrame += release;
            Engine.BusyChecks.Add(holding);
        }

        /// <summary>
        /// Turns a 4 by 4 texture into a sprite named after the argument. The room thumbnail, the
        /// friend picker's default photo and the shop's coin pack icons use it.
        /// </summary>
        internal static Sprite Blank(string name) { var s = new Texture2D(4, 4).ConvertTexture2DToSprite(); s.name = name; return s; }

        [Scene("MenuProfile", "MainMenu")]
        static void MenuProfile()
        {
            Add<EventSystem>("EventSystem");
            Add<DailyRewardManager>("DailyRewardManager");
            Add<ShowStatusWhenConnecting>("ConnectionStatus");
            var canvas = Ui("Canvas").transform;
            // The Tabs controller owns the sliding Pages container. Menu and NavigationButton are
            // parallel arrays: index 0 is the profile page and its tab, and index 1 is the rooms
            // page and its tab.
            var tabs = Ui<BaseMenuController>("Tabs", canvas);
            tabs.SlidingMenu = (RectTransform)Ui("Pages", tabs.transform).transform;
            tabs.Menu = new[] { (RectTransform)Ui("ProfilePage", tabs.SlidingMenu).transform, (RectTransform)Ui("RoomsPage", tabs.SlidingMenu).transform };
            tabs.NavigationButton = new[] { Button("ProfileTab", tabs.transform, "Profile"), Button("RoomsTab", tabs.transform, "Rooms") };
            var confirmation = LoginScenes.ConfirmationWindow("Confirmation", canvas);
            // The shared confirmation window starts with its buttons shown. The same instance goes
            // to the profile page and to the bottom menu's notice panel.
            confirmation.SetButton(true);
            // The rooms first: the friend picker is ready before the profile fills it.
            var (personal, collab, connect) = Rooms(tabs.Menu[1], canvas);
            var page = Profile(tabs.Menu[0], canvas, confirmation);
            // The two animators are built inside the room creators' objects but are held by the
            // profile page.
            page.PersonalRoomAnimator = Ui<Animator>("PersonalIcon", personal.transform);
            page.CollabRoomAnimator = Ui<Animator>("CollabIcon", collab.transform);
            // The Connect with Facebook button built by the room creator calls the profile page's
            // Login.
            connect.onClick.AddPersistentListener(page, "Login");
            // These two members are assigned by name through Set rather than directly.
            Set(page, "CollabRoomCreator", collab);
            Set(page, "CollabFriendPicker", collab.FriendPicker);
            BottomMenu(canvas, page, confirmation);
            Misc.TutorialPanel(canvas);
            Misc.BackKey(canvas, null);
        }

        static PersonalPageController Profile(Transform parent, Transform canvas, Confirmation confirmation)
        {
            // Builds the profile page on the first tab and returns its controller, so the caller
            // can attach the room-creator references.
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
            // The SignedIn group is stored as LogoutObjects and holds Edit profile and Sign out.
            // The SignedOut group below is stored as LoginObjects and holds Sign in.
            p.LogoutObjects = Ui("SignedIn", t);
            Button("EditProfile", p.LogoutObjects.transform, "Edit profile").onClick.AddPersistentListener(p, "ShowEditProfileWindow");
            Button("Logout", p.LogoutObjects.transform, "Sign out").onClick.AddPersistentListener(p, "Logout");
            var myPage = Button("MyPage", t, "My page");
            myPage.onClick.AddPersistentListener(p, "GoToMyPage");
            p.MyPageButton = myPage.gameObject;
            var shop = Button("Shop", t, "Shop");
            // Opens the Purchase scene built by PurchaseScene by passing its name to
            // OpenAddictedScene.
            shop.onClick.AddPersistentListener(p, "OpenAddictedScene", "Purchase");
            p.shopMenu = shop.gameObject;
            p.LoginObjects = Ui("SignedOut", t);
            Button("Login", p.LoginObjects.transform, "Sign in").onClick.AddPersistentListener(p, "Login");

            // The edit window is parented to the canvas rather than the page, and it gets a
            // CanvasGroup that is stored on the controller.
            var window = Ui("EditProfileWindow", canvas, false);
            var w = window.transform;
            p.Window = (RectTransform)w;
            p.ProfileCanvasGroup = window.AddComponent<CanvasGroup>();
            p.EditProfilePicture = Ui<Image>("EditPicture", w);
            Button("ChangePhoto", w, "Change photo").onClick.AddPersistentListener(p, "SelectImage");
            p.EditName = Field("EditName", w);
            p.EditUsername = Field("EditUsername", w);
            // Every change to the username field calls CheckUsername.
            p.EditUsername.onValueChanged.AddPersistentListener(p, "CheckUsername");
            p.EditBio = Field("EditBio", w);
            Button("Save", w, "Save").onClick.AddPersistentListener(p, "EditProfile");
            Button("Cancel", w, "Cancel").onClick.AddPersistentListener(p, "HideEditProfileWindow");
            // The overlay is created and then switched off on the next line.
            p.Overlay = Ui<Image>("Overlay", canvas);
            p.Overlay.gameObject.SetActive(false);
            p.ImagePicker = Add<Unimgpicker>("ImagePicker");

            // The older profile panel: counts and photo of the detail page (not opened from this screen).
            var u = p.gameObject.AddComponent<UserProfile>();
            // Photo reuses the page's ProfilePicture image, so both components write to the same
            // Image.
            var detail = Ui("ProfileDetail", canvas, false).transform;
            u.Photo = p.ProfilePicture;
            u.DetailPagePhoto = Ui<Image>("DetailPhoto", detail);
            u.CreationCount = Tmp("DetailCreations", detail, "0");
            u.FollowersCount = Tmp("DetailFollowers", detail, "0");
            u.FollowingCount = Tmp("DetailFollowing", detail, "0");
            return p;
        }

        static (RoomCreator, RoomCreator, Button) Rooms(Transform parent, Transform canvas)
        {
            // The room list has three columns at x = -330, 0 and 330 and the given offset.
            // ConnectedHeight is 1500 and DisconnectedHeight is 900.
            var b = Ui<BuildMenu>("RoomList", parent);
            b.ColumnPos = new[] { -330f, 0f, 330f };
            b.Offset = new Vector2(0, -40);
            b.ConnectedHeight = 1500;
            b.DisconnectedHeight = 900;
            b.Content = (RectTransform)Ui("Content", b.transform).transform;
            // RoomObj is the tile template made by RoomTile. The add button sits in the same
            // Content container.
            b.RoomObj = RoomTile(b.Content);
            b.AddButton = Button("AddRoom", b.Content, "+");
            b.AddButton.onClick.AddPersistentListener(b, "ShowRoomCreator");
            b.RenameWindow = Ui("RenameWindow", canvas, false);
            b.RenameField = Field("RenameField", b.RenameWindow.transform);
            Button("SaveName", b.RenameWindow.transform, "Save").onClick.AddPersistentListener(b, "RenameRoom");

            var creator = Ui("RoomCreator", canvas);
            b.Creator = creator.AddComponent<CanvasGroup>();
            // Alpha 0 makes the creator window invisible while it stays active.
            b.Creator.alpha = 0;
            b.Overlay = Ui<Image>("CreatorOverlay", canvas);
            Button("CloseCreator", creator.transform, "Close").onClick.AddPersistentListener(b, "HideRoomCreator");
            // The personal room's name field and Create button go directly under its creator.
            var personal = Creator("PersonalRoom", creator.transform, RoomDB.PlayMode.Personal);
            NameAndCreate(personal, personal.transform);

            b.Collaborator = Ui("Collaborator", creator.transform);
            var collab = Creator("CollabRoom", b.Collaborator.transform, RoomDB.PlayMode.Collaboration);
            collab.ConnectedObjects = Ui("CollabConnected", collab.transform, false);
            collab.DisconnectedObjects = Label("CollabDisconnected", collab.transform, "Sign in with Facebook to build with friends.").gameObject;
            collab.FriendPicker = Friends(collab.transform);
            // The collab room's name field and Create button go under ConnectedObjects instead,
            // while the disconnected label sits beside that group.
            NameAndCreate(collab, collab.ConnectedObjects.transform);
            var connect = Button("ConnectFacebook", creator.transform, "Connect with Facebook");
            b.ConnectFacebook = connect.gameObject;
            // The order (personal, collab, connect) must match the deconstruction in MenuProfile.
            return (personal, collab, connect);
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
            // Names come from the creator's object name: for "PersonalRoom" the field is
            // "PersonalRoomName" and the button is "CreatePersonalRoom". RoomName holds the
            // field's text component, not the input field.
            c.RoomName = Field(c.name + "Name", parent).textComponent;
            Button("Create" + c.name, parent, "Create").onClick.AddPersistentListener(c, "CreateRoom");
        }

        // The room tile the list copies: title, thumbnail, created time, collab tag and the edit buttons.
        static GameObject RoomTile(Transform parent)
        {
            var tile = Ui("RoomTile", parent, false);
            var button = tile.AddComponent<Button>();
            var room = tile.AddComponent<RoomObject>();
            // Both listeners are persistent and run in registration order: SetMode first, then
            // SetCurrentRoom.
            button.onClick.AddPersistentListener(room, "SetMode");
            button.onClick.AddPersistentListener(room, "SetCurrentRoom");
            room.RoomImage = Ui<Image>("Thumbnail", tile.transform);
            room.RoomImage.sprite = Blank("room");
            room.RoomTitle = Label("Title", tile.transform);
            room.MessageTime = Label("Created", tile.transform);
            room.CollabTag = Label("Collab", tile.transform, "Collab").gameObject;
            room.EditMode = (RectTransform)Ui("EditMode", tile.transform).transform;
            Button("Delete", room.EditMode, "Delete").onClick.AddPersistentListener(room, "Delete");
            Button("Rename", room.EditMode, "Rename").onClick.AddPersistentListener(room, "Rename");
            Button("Done", room.EditMode, "Done").onClick.AddPersistentListener(room, "HideEditPanel");
            return tile;
        }

        static FriendPicker Friends(Transform parent)
        {
            var f = Ui<FriendPicker>("FriendPicker", parent);
            f.DefaultPhoto = Blank("friend");
            f.SearchName = Field("SearchFriend", f.transform);
            f.SearchResultView = Ui("Friends", f.transform);
            f.SearchFriendContent = (RectTransform)Ui("FriendList", f.SearchResultView.transform).transform;
            // One hidden template serves as the search result, the friend and the selected-friend
            // object.
            f.SearchFriendObject = FriendTile("FriendTemplate", f.SearchFriendContent, true);
            f.SearchFriendObject.SetActive(false);
            f.FriendObject = f.SelectedFriendObject = f.SearchFriendObject;
            var slots = Ui("Collaborators", f.transform).transform;
            // Enumerable.Range(1, 5) yields 1 to 5, giving five slots, Collaborator1 to
            // Collaborator5, which are built without name labels.
            f.SelectedCollaboratorObject = Enumerable.Range(1, 5)
                .Select(i => FriendTile("Collaborator" + i, slots, false).GetComponent<FriendObject>()).ToList();
            // Each slot starts with an empty UserInfo and the default photo.
            foreach (var slot in f.SelectedCollaboratorObject) { slot.Info = new UserInfo(); slot.Picture.sprite = f.DefaultPhoto; }
            return f;
        }

        static GameObject FriendTile(string name, Transform parent, bool named)
        {
            var tile = Ui(name, parent);
            tile.AddComponent<Button>();
            var friend = tile.AddComponent<FriendObject>();
            friend.Picture = Ui<Image>("Picture", tile.transform);
            // Only named tiles get a Name label; on the others, friend.Name is left unset.
            if (named) friend.Name = Label("Name", tile.transform);
            return tile;
        }

        static void BottomMenu(Transform canvas, PersonalPageController page, Confirmation confirmation)
        {
            var bottom = Ui<BottomMenuController>("BottomMenu", canvas);
            var t = bottom.transform;
            bottom.NotifPanel = confirmation;
            // Home reloads this MenuProfile scene through the profile page. Explore and Hunt make
            // the same call with other scene names.
            Button("Home", t, "Home").onClick.AddPersistentListener(page, "ChangeMenuScene", "MenuProfile");
            Button("Explore", t, "Explore").onClick.AddPersistentListener(page, "ChangeMenuScene", "ExplorePage");
            // Missions goes through the bottom menu's login check before it opens
            // DailyMissionPopup.
            Button("Missions", t, "Missions").onClick.AddPersistentListener(bottom, "CheckLoggedInThenOpenAddictedScene", "DailyMissionPopup");
            var hunt = Button("Hunt", t, "Hunt");
            hunt.onClick.AddPersistentListener(page, "ChangeMenuScene", "HuntMode");
            // Hunt is the only button listed as requiring login.
            bottom.RequireLoginObjects = new[] { hunt.gameObject };
        }
    }
}
