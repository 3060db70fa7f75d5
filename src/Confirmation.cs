using UnityEngine;
using UnityEngine.UI;

// The confirmation / notice window: a message with yes and no buttons, or with an OK button only.
public class Confirmation : MonoBehaviour {
    public delegate void ConfirmEvent(bool confirm);
    public static ConfirmEvent OnConfirmEvent;

    public GameObject Panel;
    public Text Message;
    public Button YesButton;
    public Button NoButton;
    public Button OkButton;

    void Awake() {
        YesButton.onClick.AddListener(() => Answer(true));
        NoButton.onClick.AddListener(() => Answer(false));
        OkButton.onClick.AddListener(HidePanel);
    }

    void Answer(bool confirm) {
        HidePanel();
        if (OnConfirmEvent != null) {
            OnConfirmEvent(confirm);
        }
    }

    // active: a yes/no question; otherwise a notice with OK.
    public void SetButton(bool active) {
        YesButton.gameObject.SetActive(active);
        NoButton.gameObject.SetActive(active);
        OkButton.gameObject.SetActive(!active);
    }

    public void ShowPanel(string message) {
        Message.text = message;
        Panel.SetActive(true);
    }

    public void HidePanel() {
        Panel.SetActive(false);
    }
}
