/*
 * Builds the login scene from code on one canvas: the introduction slides, the login form, a popup
 * message and the new-user pages. LoginForm returns the form controller, and Onboarding hands it
 * to the NewUserSceneController, so the form must be built first. Most pages and windows are wired
 * to their controllers by persistent listeners named by string. The intro's Next button and the
 * labelled fields use ordinary delegate listeners instead.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class LoginScenes
    {
        [Scene("LoginScene", "SignIn", "Assetbundle")]
        static void LoginScene()
        {
            Add<EventSystem>("EventSystem");
            var canvas = Ui("Canvas").transform;
            Intro(canvas);
            var form = LoginForm(canvas);
            Popup(canvas);
            Onboarding(canvas, form);
        }

        /// <summary>
        /// Placeholder sprite made from a 4×4 texture and named for the slide or dot it stands for.
        /// </summary>
        static Sprite Blank(string name) { var s = new Texture2D(4, 4).ConvertTexture2DToSprite(); s.name = name; return s; }

        static void Intro(Transform canvas)
        {
            var intro = Ui<Introduction>("Introduction", canvas);
            // Every per-slide array below holds three entries, one for each title here.
            intro.Titles = new[] { "Build", "Share", "Explore" };
            intro.Messages = new[] { "Build 3D creations from blocks and items.", "Share your creations with your friends.", "Explore what others have built." };
            intro.Sprites = new[] { Blank("slide1"), Blank("slide2"), Blank("slide3") };
            intro.BlrPos = new[] { new Vector2(0, 100), new Vector2(0, 200), new Vector2(0, 300) };
            intro.PanelSize = new[] { new Vector2(800, 400), new Vector2(800, 500), new Vector2(800, 600) };
            intro.PanelPos = new[] { new Vector2(0, -300), new Vector2(0, -350), new Vector2(0, -400) };
            intro.HighlightPos = new[] { new Vector2(-200, 0), new Vector2(0, 0), new Vector2(200, 0) };
            intro.HighlightAnchor = new[] { new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f) };
            intro.NormalDot = Blank("dot");
            intro.ActiveDot = Blank("dot-active");
            intro.DotParent = Ui("Dots", intro.transform).transform;
            for (int i = 0; i <= intro.Titles.Length; i++) Ui<Image>("Dot" + i, intro.DotParent).sprite = intro.NormalDot;
            intro.Title = Label("Title", intro.transform, "Welcome");
            intro.Message = Label("Message", intro.transform, "Tap next to start.");
            intro.Blr = (RectTransform)Ui<Image>("Blr", intro.transform).transform;
            intro.Highlight = (RectTransform)Ui<Image>("Highlight", intro.transform).transform;
            intro.Panel = (RectTransform)Ui("Panel", intro.transform).transform;
            Ui<Image>("PanelBackground", intro.Panel);
            // This is a runtime delegate listener, not a persistent one, so the compiler checks
            // that ShowNext exists.
            Button("Next", intro.transform, "Next").onClick.AddListener(intro.ShowNext);
        }

        static LoginFormController LoginForm(Transform canvas)
        {
            var form = Ui<LoginFormController>("LoginForm", canvas);
            // The window is created with its third argument false, and every field and button of
            // the form is placed under it.
            form.Window = Ui("LoginWindow", form.transform, false);
            var window = form.Window.transform;
            form.NameField = LabelledField("Name", window);
            form.EmailField = LabelledField("Email", window);
            form.PasswordField = LabelledField("Password", window);
            form.SignUpButton = Button("SignUp", window, "Sign up");
            form.SignInButton = Button("SignIn", window, "Sign in");
            form.FacebookButton = Button("Facebook", window, "Continue with Facebook");
            form.ErrorText = Label("Error", window);
            return form;
        }

        // An input field with its floating label (InputFieldLabel.CheckInput on every change).
        static InputField LabelledField(string name, Transform parent)
        {
            var field = Field(name, parent);
            var label = field.gameObject.AddComponent<InputFieldLabel>();
            // The label's text starts as the field's name; for example, "Email".
            label.Label = Label("Label", field.transform, name);
            field.onValueChanged.AddListener(label.CheckInput);
            return field;
        }

        // A question window (Yes, No) or a notice window (OK).
        public static Confirmation ConfirmationWindow(string name, Transform parent, bool question = true)
        {
            var c = Ui<Confirmation>(name, parent);
            c.Panel = Ui("Panel", c.transform, false);
            c.Message = Label("Message", c.Panel.transform);
            // A notice gets only OkButton and returns here, so its YesButton and NoButton stay
            // unassigned. A question gets only Yes and No.
            if (!question) { c.OkButton = Button("OK", c.Panel.transform, "OK"); return c; }
            c.YesButton = Button("Yes", c.Panel.transform, "Yes");
            c.NoButton = Button("No", c.Panel.transform, "No");
            return c;
        }

        // The new user's pages: Username (and photo), Login, Friend and Creator, chosen by their names.
        static void Onboarding(Transform canvas, LoginFormController form)
        {
            // ImagePicker sits directly on the canvas, as a sibling of the pages rather than a
            // child.
            var pages = Ui<NewUserSceneController>("NewUser", canvas);
            Ui<Kakera.Unimgpicker>("ImagePicker", canvas);
            pages.LoginController = form;
            // The notification uses the notice variant, with a single OK button.
            pages.NotificationWindow = ConfirmationWindow("Notification", canvas, false);
            CanvasGroup Page(string name)
            {
                // Every page starts with its third argument false and alpha 0, and gets its own
                // Back button calling PreviousPage.
                var g = Ui(name, pages.transform, false).AddComponent<CanvasGroup>();
                g.alpha = 0;
                Button("Back", g.transform, "Back").onClick.AddPersistentListener(pages, "PreviousPage");
                return g;
            }
            var username = Page("UsernamePage");
            pages.UsernameField = Field("Username", username.transform);
            pages.UsernameField.onValueChanged.AddPersistentListener(pages, "CheckUsername");
            pages.ProfilePicture = Ui<Image>("ProfilePicture", username.transform);
            Button("SelectPhoto", username.transform, "Choose photo").onClick.AddPersistentListener(pages, "SelectImage");
            pages.UsernameContinueButton = Button("Continue", username.transform, "Continue");
            pages.UsernameContinueButton.onClick.AddPersistentListener(pages, "CheckUsernameAvailability");
            var skip = Button("Skip", username.transform, "Skip");
            // Skip runs SkipUsername and then NextPage, in the order they are added.
            skip.onClick.AddPersistentListener(pages, "SkipUsername");
            skip.onClick.AddPersistentListener(pages, "NextPage");
            var login = Page("LoginPage");
            Button("Continue", login.transform, "Continue").onClick.AddPersistentListener(pages, "NextPage");
            var friends = Page("FriendPage");
            pages.FriendPrefab = Person("FriendPrefab", Ui("Friends", friends.transform).transform, pages, "SelectFriend");
            Button("Continue", friends.transform, "Continue").onClick.AddPersistentListener(pages, "NextPage");
            var creators = Page("CreatorPage");
            pages.ProjectPrefab = Person("ProjectPrefab", Ui("Creators", creators.transform).transform, pages, "SelectCreator");
            // Only the creator row gets a masked creation image; friend rows have only the picture
            // under their mask.
            Ui<Image>("creation", Ui("creation-mask", pages.ProjectPrefab.transform).transform);
            Button("Finish", creators.transform, "Finish").onClick.AddPersistentListener(pages, "NextPage");
            // PageGroups lists the pages in build order: username, login, friend, creator.
            pages.PageGroups = new[] { username, login, friends, creators };
        }

        // A row to follow: name, @username, picture and the toggle that selects it.
        static GameObject Person(string name, Transform list, NewUserSceneController pages, string select)
        {
            // The returned row becomes the page's prefab, either FriendPrefab or ProjectPrefab,
            // and is created with its third argument false.
            var row = Ui(name, list, false);
            var toggle = row.AddComponent<Toggle>();
            toggle.isOn = false;
            // The toggle passes itself to the select method, so SelectFriend or SelectCreator
            // receives the row's Toggle. The toggle starts off.
            toggle.onValueChanged.AddPersistentListener(pages, select, toggle);
            Label("displayname", row.transform);
            Label("username", row.transform);
            Ui<Image>("sprite", Ui("mask", row.transform).transform);
            return row;
        }

        static void Popup(Transform canvas)
        {
            var popup = Ui<UIPopupMessage>("Popup", canvas);
            popup.PopupCanvas = popup.gameObject.AddComponent<CanvasGroup>();
            // The popup starts invisible through its CanvasGroup at alpha 0, with ShowPosition set
            // to (0, 800) and its OK button hidden.
            popup.PopupCanvas.alpha = 0;
            popup.PopupRT = (RectTransform)popup.transform;
            popup.ShowPosition = new Vector2(0, 800);
            popup.Message = Label("PopupMessage", popup.transform);
            popup.OKButton = Button("OK", popup.transform, "OK");
            popup.OKButton.gameObject.SetActive(false);
        }
    }
}
