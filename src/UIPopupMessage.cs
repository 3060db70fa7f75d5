/*****
Popup
******/
using UnityEngine;
using UnityEngine.UI;
using DigitalRuby.Tween;

public class UIPopupMessage : MonoBehaviour
{
    public enum PopupType
    {
        MESSAGE_ONLY,
        MESSAGE_OK
    }

    public CanvasGroup PopupCanvas;
    public RectTransform PopupRT;

    public Text Message;
    public Button OKButton;

    public Vector2 ShowPosition;
    Vector2 InitPosition;
    public bool IsShowing = false;

    void Start()
    {
        // Records the position set in the scene as the hidden resting place; both tweens run
        // between it and ShowPosition, so Start has to run before ShowPopup or HidePopup is
        // called.
        InitPosition = PopupRT.anchoredPosition;
        OKButton.onClick.AddListener(() =>
        {
            HidePopup();
        });
    }

    public void ShowPopup(PopupType type, string message)
    {
        this.Message.text = message;
        // Slides the y coordinate from InitPosition.y to ShowPosition.y over 0.3 seconds while the
        // alpha follows progress from 0 to 1; x jumps straight to ShowPosition.x.
        TweenFactory.Tween(PopupRT.anchoredPosition.y, InitPosition.y, ShowPosition.y, 0.3f, null,
        (t) =>
        {
            PopupCanvas.alpha = t.CurrentProgress;
            PopupRT.anchoredPosition = new Vector2(ShowPosition.x, t.CurrentValue);
        },
        (t) =>
        {
            // Only MESSAGE_OK turns the OK button on, so a MESSAGE_ONLY popup stays up until
            // HidePopup is called.
            switch (type)
            {
                case PopupType.MESSAGE_OK:
                    OKButton.gameObject.SetActive(true);
                    break;
            }
            // Input is enabled only once the slide finishes, so clicks during the animation do not
            // reach the popup.
            PopupCanvas.interactable = true;
            PopupCanvas.blocksRaycasts = true;
            IsShowing = true;
        }
        );
    }

    public void HidePopup()
    {
        TweenFactory.Tween(PopupRT.anchoredPosition.y, ShowPosition.y, InitPosition.y, 0.3f, null,
                     (t) =>
                     {
                         PopupCanvas.alpha = 1f - t.CurrentProgress;
                        PopupRT.anchoredPosition = new Vector2(InitPosition.x, t.CurrentValue);
                     },
                     (t) =>
                     {
                         OKButton.gameObject.SetActive(false);
                         PopupCanvas.interactable = false;
                         PopupCanvas.blocksRaycasts = false;
                         IsShowing = false;
                         // The text is cleared only after the fade ends, so it stays visible while
                         // the popup slides away.
                         Message.text = string.Empty;
                     }
                     );
    }
}
