using UnityEngine;
using UnityEngine.UI;

// The confirmation / notice window: a message with the buttons its scene gives it (yes and no, or OK only).
public class Confirmation : MonoBehaviour {
    public delegate void ConfirmEvent(bool confirm);
    public static ConfirmEvent OnConfirmEvent;

    public GameObject Panel;
    public Text Message;
    public Button YesButton;
    public Button NoButton;
    public Button OkButton;

    void Awake() {
        if (YesButton != null) YesButton.onClick.AddListener(() => Answer(true));
        if (NoButton != null) NoButton.onClick.AddListener(() => Answer(false));
        if (OkButton != null) OkButton.onClick.AddListener(() => Answer(true));
    }

    void Answer(bool confirm) {
        HidePanel();
        if (OnConfirmEvent != null) {
            OnConfirmEvent(confirm);
        }
    }

    // Shows the window's buttons, or none (a notice that waits, such as "Checking username").
    public void SetButton(bool active) {
        foreach (Button button in new[] { YesButton, NoButton, OkButton }) {
            if (button != null) button.gameObject.SetActive(active);
        }
    }

    public void ShowPanel(string message) {
        Message.text = message;
        Panel.SetActive(true);
    }

    public void HidePanel() {
        Panel.SetActive(false);
    }
}
