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
            LoginForm(canvas);
            Popup(canvas);
        }

        static Sprite Blank(string name) { var s = new Texture2D(4, 4).ConvertTexture2DToSprite(); s.name = name; return s; }

        static void Intro(Transform canvas)
        {
            var intro = Ui<Introduction>("Introduction", canvas);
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
            Button("Next", intro.transform, "Next").onClick.AddListener(intro.ShowNext);
        }

        static void LoginForm(Transform canvas)
        {
            var form = Ui<LoginFormController>("LoginForm", canvas);
            form.Window = Ui("LoginWindow", form.transform, false);
            var window = form.Window.transform;
            form.NameField = LabelledField("Name", window);
            form.EmailField = LabelledField("Email", window);
            form.PasswordField = LabelledField("Password", window);
            form.SignUpButton = Button("SignUp", window, "Sign up");
            form.SignInButton = Button("SignIn", window, "Sign in");
            form.FacebookButton = Button("Facebook", window, "Continue with Facebook");
            form.ErrorText = Label("Error", window);
        }

        // An input field with its floating label (InputFieldLabel.CheckInput on every change).
        static InputField LabelledField(string name, Transform parent)
        {
            var field = Field(name, parent);
            var label = field.gameObject.AddComponent<InputFieldLabel>();
            label.Label = Label("Label", field.transform, name);
            field.onValueChanged.AddListener(label.CheckInput);
            return field;
        }

        static void Popup(Transform canvas)
        {
            var popup = Ui<UIPopupMessage>("Popup", canvas);
            popup.PopupCanvas = popup.gameObject.AddComponent<CanvasGroup>();
            popup.PopupCanvas.alpha = 0;
            popup.PopupRT = (RectTransform)popup.transform;
            popup.ShowPosition = new Vector2(0, 800);
            popup.Message = Label("PopupMessage", popup.transform);
            popup.OKButton = Button("OK", popup.transform, "OK");
            popup.OKButton.gameObject.SetActive(false);
        }
    }
}
