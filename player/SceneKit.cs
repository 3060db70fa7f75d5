// Small builders the scene methods share: objects, UI objects and the UI components with their labels.
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GamePlayer
{
    /// <summary>
    /// The shared scene builders. Each one makes a GameObject, parents it without changing its
    /// local values, and adds a component. Ui variants give the object a RectTransform for UI
    /// layout.
    /// </summary>
    static class SceneKit
    {
        public static GameObject Go(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            // Deactivation comes after parenting, so the object is inactive in its final place.
            if (!active) go.SetActive(false);
            return go;
        }
        /// <summary>
        /// Creates the object with Go and returns the added component, not the GameObject.
        /// </summary>
        public static T Add<T>(string name, Transform parent = null) where T : Component { return Go(name, parent).AddComponent<T>(); }
        public static GameObject Ui(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            if (!active) go.SetActive(false);
            return go;
        }
        public static T Ui<T>(string name, Transform parent = null) where T : Component { return Ui(name, parent).AddComponent<T>(); }
        public static Text Label(string name, Transform parent, string text = "")
        {
            // The text goes on a Text component, not TMP. The default is an empty string.
            var t = Ui<Text>(name, parent); t.text = text; return t;
        }
        public static TextMeshProUGUI Tmp(string name, Transform parent, string text = "")
        {
            var t = Ui<TextMeshProUGUI>(name, parent); t.text = text; return t;
        }
        public static Button Button(string name, Transform parent, string label = null)
        {
            var b = Ui<Button>(name, parent);
            // The Image gives the button a graphic. A label, if given, is a child Text named
            // "Text".
            b.gameObject.AddComponent<Image>();
            if (label != null) Label("Text", b.transform, label);
            return b;
        }
        // Sets an inspector field that the script keeps private, as the scene file would.
        public static void Set(object target, string field, object value)
        {
            // Looks up a public or private instance field on the runtime type and sets it.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
        // A button wired in the inspector to target.method(argument).
        public static Button Wire(string name, Transform parent, Object target, string method, object argument = null)
        {
            // The button's label text is the same as its object name.
            var b = Button(name, parent, name);
            b.onClick.AddPersistentListener(target, method, argument);
            return b;
        }
        public static InputField Field(string name, Transform parent)
        {
            var f = Ui<InputField>(name, parent);
            // The field's textComponent is a child Text named "Text", which starts empty.
            f.textComponent = Label("Text", f.transform);
            return f;
        }
    }
}
