/*
 * Slides UI panels with DOTween between stored hidden and shown anchored positions, easing out
 * over a fixed duration. HidePanelPositions and ShowPanelPositions are matched by index to
 * HideShowPanels, and ViewModeButtonShowPos to ViewModeButtons, so each position array needs at
 * least as many entries as its array of transforms. Start parks the snap and proportion buttons at
 * their hidden spots and folds the view-mode buttons. Turning transform mode on hides the panel
 * set and brings the material-transform control in. Turning it off reverses that and also slides
 * out the material panel, which ToggleMaterial moves in and out while tracking its state in
 * showingMaterial.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class AdditionalUI : MonoBehaviour {
	public RectTransform[] HideShowPanels;
	public Vector2[] HidePanelPositions;
	public Vector2[] ShowPanelPositions;

    [Header("Material Transform Mode")]
    public RectTransform MaterialTransform;
    public Vector2 HideMatPosition;
    public Vector2 ShowMatPosition;
    public RectTransform MaterialPanel;
    public Vector2 HideMatPanelPosition;
    public Vector2 ShowMatPanelPosition;

    [Header("Transform")]
    public TransformObject TransformObject;
    public CanvasGroup TransformButtons;

    [Header("Transform (Snap & Proportion)")]
    public RectTransform Snap;
    public RectTransform Proportion;
    public Vector2 HideSnapPos;
    public Vector2 HidePropPos;
    public Vector2 ShowSnapPos;
    public Vector2 ShowPropPos;

    [Header("View Mode Fold Animation")]
    [SerializeField] Vector2 FoldPos;
    [SerializeField] RectTransform[] ViewModeButtons;
    [SerializeField] Vector2[] ViewModeButtonShowPos;

    bool showingMaterial = false;

    // Use this for initialization
    void Start () {
        Snap.anchoredPosition = HideSnapPos;
        Proportion.anchoredPosition = HidePropPos;

        FoldViewModeButton();
    }

	/// <summary>
	/// True hides the panel set and false shows it.
	/// </summary>
	public void TransformModeToggle(bool toggle) {
		if (toggle == true) {
			HidePanel();
		} else {
			ShowPanel();
		}
	}

    public void ToggleMaterial() {
        // The flag is flipped before the target is chosen, so the tween heads to the new state:
        // from hidden, the first call sets it true and slides to ShowMatPanelPosition.
        showingMaterial = !showingMaterial;
        Vector2 targetPosition;
        if (showingMaterial == true) {
            targetPosition = ShowMatPanelPosition;
        } else {
            targetPosition = HideMatPanelPosition;
        }
        MaterialPanel.DOAnchorPos(targetPosition, 0.5f).SetEase(Ease.OutQuint);
    }

    public void HideMaterial() {
        if (MaterialPanel == null) return;

        // Resetting the flag makes the next ToggleMaterial show the panel again rather than hide
        // it twice.
        showingMaterial = false;
        MaterialPanel.DOAnchorPos(HideMatPanelPosition, 0.5f).SetEase(Ease.OutQuint);
    }

	public void HidePanel() {
		for (int i = 0; i < HideShowPanels.Length; i++) {
            HideShowPanels[i].DOAnchorPos(HidePanelPositions[i], 0.5f).SetEase(Ease.OutQuint);
		}
        // The material-transform control moves opposite to the panels, so it is shown while they
        // are hidden.
        MaterialTransform.DOAnchorPos(ShowMatPosition, 0.5f).SetEase(Ease.OutQuint);
	}

	public void ShowPanel() {
		for (int i = 0; i < HideShowPanels.Length; i++) {
            HideShowPanels[i].DOAnchorPos(ShowPanelPositions[i], 0.5f).SetEase(Ease.OutQuint);
		}
        MaterialTransform.DOAnchorPos(HideMatPosition, 0.5f).SetEase(Ease.OutQuint);
        // Only slides the material panel if one is assigned.
        if (MaterialPanel != null) MaterialPanel.DOAnchorPos(HideMatPanelPosition, 0.5f).SetEase(Ease.OutQuint);
    }

    public void ShowSnapButton() {
        Snap.DOAnchorPos(ShowSnapPos, 0.5f).SetEase(Ease.OutQuint);
    }

    public void HideSnapButton() {
        Snap.DOAnchorPos(HideSnapPos, 0.5f).SetEase(Ease.OutQuint);
    }

    public void ShowProportionButton() {
        Proportion.DOAnchorPos(ShowPropPos, 0.5f).SetEase(Ease.OutQuint);
    }

    public void HideProportionButton() {
        Proportion.DOAnchorPos(HidePropPos, 0.5f).SetEase(Ease.OutQuint);
    }

    public void ToggleFoldViewModeButton(bool toggle) {
        if (toggle == true) {
            UnfoldViewModeButton();
        } else {
            FoldViewModeButton();
        }
    }

    public void UnfoldViewModeButton() {
        for (int i = 0; i < ViewModeButtons.Length; i++) {
            // Each button starts 0.05 s after the one before it, so with three buttons the delays
            // are 0, 0.05 and 0.1 s.
            ViewModeButtons[i].DOAnchorPos(ViewModeButtonShowPos[i], 0.3f).SetEase(Ease.OutQuint).SetDelay(i * 0.05f);
        }
    }

    public void FoldViewModeButton() {
        if (ViewModeButtons == null) return;
        
        // Folding runs in reverse, so the last button moves first: with three buttons, index 2
        // gets delay 0 and index 0 gets 0.1 s. The null check lets Start run when no buttons are
        // assigned.
        for (int i = ViewModeButtons.Length - 1; i >= 0; i--) {
            ViewModeButtons[i].DOAnchorPos(FoldPos, 0.3f).SetEase(Ease.OutQuint).SetDelay((ViewModeButtons.Length - 1 - i) * 0.05f);
        }
    }
}
