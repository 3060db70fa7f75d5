using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

/// <summary>
/// Drives the cover capture and publish flow. Enabling the component enters capture mode and
/// disabling it leaves capture mode.
/// </summary>
public class CreationShare : MonoBehaviour
{
    [SerializeField] private GameObject CaptureBorder;

    [SerializeField] private RectTransform ShareCreationRT;
    private Vector2 ShareCreationRTInitPos;
    [SerializeField] private TextMeshProUGUI CaptureTitle;

    [Header("Preview")]
    [SerializeField] private CanvasGroup PreviewGroup;

    /// <summary>
    /// This is the capture from the screen
    /// </summary>
    [SerializeField] private RawImage CaptureTarget;
    /// <summary>
    /// We are gonna use this variable to publish to the cloud storage
    /// </summary>
    private Texture2D CapturedTexture;

    [Header("Publish Window")]
    /// <summary>
    /// The image preview, we are using the texture from the CaptureTarget
    /// </summary>
    [SerializeField] private RawImage Preview;
    /// <summary>
    /// The title of the artwork
    /// </summary>
    [SerializeField] private InputField Title;
    /// <summary>
    /// The description of the artwork
    /// </summary>
    [SerializeField] private InputField Description;
    /// <summary>
    /// The privacy setting of the artwork, public or private.
    /// There is no method to save the value, just use the value as boolean
    /// </summary>
    [SerializeField] private TMP_Dropdown Privacy;
    /// <summary>
    /// The tag of the artwork.
    /// </summary>
    [SerializeField] private InputField Tags;

    [Header("Other UI")]
    [SerializeField] private GameObject RecordButtons;
    /// <summary>
    /// The is the only overlay, just for the share window.
    /// This is optional
    /// </summary>
    [SerializeField] private Image Overlay;

    private RoomDB CurrentRoomDB;

    [SerializeField] private GameObject shareNotif;

    [SerializeField] private Toggle shareTogle;

    private void OnEnable()
    {
        ToggleCapture(true);
    }

    private void OnDisable()
    {
        ToggleCapture(false);
    }

    void Start()
    {
        // Stored before any tween moves the window, so CloseShareWindow can slide it back to its
        // laid-out position.
        ShareCreationRTInitPos = ShareCreationRT.anchoredPosition;

        if (Backend.Instance != null)
        {
            CurrentRoomDB = Backend.Instance._GameDataModule.CurrentRoom;
            if (CurrentRoomDB != null)
            {
                Title.text = DramerenUtility.CheckRTL(CurrentRoomDB.Name);
                Description.text = DramerenUtility.CheckRTL(CurrentRoomDB.Description);
                // Publish reads 0 as private and any other value as public, so this preselects a
                // public share.
                Privacy.value = 1;
            }
        }
    }

    /// <summary>
    /// To toggle, please enable or disable the object inside
    /// </summary>
    /// <param name="isOn"></param>
    public void ToggleCapture(bool isOn)
    {
        if (isOn)
        {
            EditorManager.current.materialManager.ClosePanel(); //we are using close method instead of tween from current panel to keep some sort of consistency.
            FindObjectOfType<ComponentsManager>().closePanel();
        }

        // In either mode, any preview from an earlier capture is hidden and stops taking input.
        // Capture turns it back on.
        PreviewGroup.DOFade(0, 0.5f).SetEase(Ease.OutQuint);
        PreviewGroup.interactable = false;
        PreviewGroup.blocksRaycasts = false;

        //Toggle UI
        RecordButtons.SetActive(!isOn);
        CaptureBorder.SetActive(isOn);
        EditorManager.current.shareScene = isOn;

        // The selected button decides the prompt. If its name contains "Cancel", the cover prompt
        // stays and border children 2 and 3 are left as they were.
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        if (selected == null || !selected.name.Contains("Cancel"))
        {
            CaptureTitle.text = "Select your view mode:";
            // Child order of CaptureBorder matters: index 2 shows only outside capture mode and
            // index 3 only inside it.
            CaptureBorder.transform.GetChild(2).gameObject.SetActive(!isOn);
            CaptureBorder.transform.GetChild(3).gameObject.SetActive(isOn);
        }
        else
        {
            CaptureTitle.text = "Set your artwork cover";
        }
    }

    /// <summary>
    /// Set new title for artwork
    /// </summary>
    /// <param name="title">This is the title of the artwork</param>
    public void SetTitle(string title)
    {
        CaptureTitle.text = title;
    }

    /// <summary>
    /// Toggle share mode on to get a good viewing angle for the artwork
    /// </summary>
    public void CaptureCreation()
    {
        StartCoroutine(Capture());
    }

    /// <summary>
    /// This is an inner coroutine to capture the screen
    /// </summary>
    /// <returns></returns>
    private IEnumerator Capture()
    {
        // The border is hidden and the frame is finished before reading, because ReadPixels copies
        // what is on screen and the border would end up in the cover.
        CaptureBorder.SetActive(false);
        yield return new WaitForEndOfFrame();

        // Both sides use the screen height, giving a centered square of 80% of the height. On
        // 1920x1080 that is 864x864, read from (528, 108).
        int Width = (int)(Screen.height * 0.8f);
        int Height = (int)(Screen.height * 0.8f);

        CapturedTexture = new Texture2D(Width, Height, TextureFormat.RGB24, true);
        CapturedTexture.ReadPixels(new Rect(Screen.width / 2 - Width / 2, Screen.height / 2 - Height / 2, Width, Height), 0, 0);
        CapturedTexture.Apply();

        // Rescaled to 320x320 after Apply. This scaled texture is what the preview shows and what
        // Publish sends.
        TextureScale.Bilinear(CapturedTexture, 320, 320);

        //We update the preview image here from the capture result
        CaptureTarget.texture = CapturedTexture;

        //this is the actual temp variable so user can always capture new screen and replace the old one
        //unless they confirmed to finalize

        PreviewGroup.interactable = true;
        PreviewGroup.blocksRaycasts = true;

        PreviewGroup.DOFade(1, 0.5f).SetEase(Ease.OutQuint);
        CaptureTarget.gameObject.SetActive(true);

        CaptureTitle.text = "Do you want to use this as the cover?";
    }

    /// <summary>
    /// Toggle on share window
    /// </summary>
    public void ShowShareWindow()
    {
        ShareCreationRT.gameObject.SetActive(true);

        //we copy the render texture to the preview
        Preview.texture = CaptureTarget.texture;
        // Slides in to the anchored origin. CloseShareWindow reverses this to the stored start
        // position.
        ShareCreationRT.DOAnchorPos(Vector2.zero, 0.5f).SetEase(Ease.OutQuad);
        if (Overlay != null)
        {
            Overlay.gameObject.SetActive(true);
            Overlay.raycastTarget = true;
            Overlay.DOFade(0.5f, 0.5f);
        }
    }

    /// <summary>
    /// Toggle off share window
    /// </summary>
    public void CloseShareWindow()
    {
        ShareCreationRT.DOAnchorPos(ShareCreationRTInitPos, 0.5f).SetEase(Ease.OutQuad);
        if (Overlay != null)
        {
            //to fade out, we animate the overlay
            //then disable the gameObject and turn off the overlay raycaster.
            Overlay.DOFade(0, 0.5f).OnComplete(delegate
            {
                Overlay.gameObject.SetActive(false);
                Overlay.raycastTarget = false;
            });
        }
    }

    /// <summary>
    /// Publish the artwork to the cloud storage
    /// </summary>
    public void Publish()
    {
        // The cover is the last texture made by Capture, and a new capture replaces it. A privacy
        // value of 0 publishes privately.
        Backend.Instance._ExploreDataModule.PublishProject(
            Backend.Instance._GameDataModule.CurrentRoomID,
            Description.text,
            !(Privacy.value == 0), CapturedTexture);

        CloseShareWindow();
        ToggleCapture(false);

        string statusShare = string.Empty;
        if (Privacy.value == 0)
        {
            statusShare = "Your project has been submited privately";
        }
        else
        {
            statusShare = "Your project has been submited publicly";
            // Only public shares count toward the daily mission.
            DailyMissionManager.Instance.CountingShareMission();
        }

        shareNotif.SetActive(true);
        // The notification text must sit at the first child of the first child of shareNotif.
        shareNotif.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = statusShare;

        // The share toggle is reset so the next share starts from off.
        shareTogle.isOn = false;
        EditorManager.current.shareScene = false;
    }
}
