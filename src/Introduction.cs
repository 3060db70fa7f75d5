/*
 * Runs a paged on-screen introduction that is shown until the player has finished it once. Each
 * ShowNext call fades out the title, message and image, swaps in the current page's content from a
 * set of parallel arrays, fades them back in, and slides and resizes the panel and highlight. Once
 * every page has been shown, the next call hides the intro and opens the login form.
 * HideIntroduction stores a PlayerPrefs flag that Start checks, so later runs hide the intro at
 * once.
 */
using DigitalRuby.Tween;
using UnityEngine;
using UnityEngine.UI;

public class Introduction : MonoBehaviour
{
    /// <summary>
    /// Per-page arrays: Messages, Sprites, BlrPos, PanelSize, PanelPos, HighlightPos and
    /// HighlightAnchor are all indexed by page number, so each needs at least Titles.Length
    /// entries.
    /// </summary>
    public string[] Titles, Messages;
    public Sprite[] Sprites;
    public Vector2[] BlrPos, PanelSize, PanelPos, HighlightPos, HighlightAnchor;
    public Transform DotParent;

    private int CurrentIndex;
    private bool Viewed;

    public Text Title;
    public Text Message;
    public RectTransform Blr;
    public RectTransform Highlight;
    public RectTransform Panel;

    public Sprite NormalDot;
    public Sprite ActiveDot;

    public LoginFormController LoginForm;

    /// <summary>
    /// True from the start of a page change until the panel slide finishes; ShowNext ignores calls
    /// while it is set.
    /// </summary>
    private bool IsTransitioning = false;

    void Start()
    {
        if (PlayerPrefs.HasKey("introduced"))
        {
            Viewed = true;
        }

        LoginForm = FindObjectOfType<LoginFormController>();

        if (Viewed)
        {
            HideIntroduction();
        }
    }

    private void ShowIntroduction(int index)
    {
        IsTransitioning = true;
        for (int i = 0; i < DotParent.childCount; i++)
        {
            DotParent.GetChild(i).GetComponent<Image>().sprite = NormalDot;
        }
        // Page n lights dot child n + 1, so DotParent needs Titles.Length + 1 children and child 0
        // never becomes active.
        DotParent.GetChild(index + 1).GetComponent<Image>().sprite = ActiveDot;

        TweenObject(index);
    }

    public void ShowNext()
    {
        // CurrentIndex advances as soon as a page starts, so with three titles the first three
        // calls show pages 0 to 2 and the fourth closes the intro.
        if (CurrentIndex < Titles.Length)
        {
            if (!IsTransitioning)
            {
                ShowIntroduction(CurrentIndex);
            }
        }
        else
        {
            HideIntroduction();
            LoginForm.ShowWindow();
        }
    }

    public void HideIntroduction()
    {
        gameObject.SetActive(false);
        PlayerPrefs.SetInt("introduced", 1);
    }

    private void TweenObject(int index)
    {
        // The original colours are saved so the text fades back to them, while the image fades
        // back to plain white.
        Color titleColor = Title.color;
        Color messageColor = Message.color;

        TweenFactory.Tween(Title.color, Title.color, Color.clear, .25f, TweenScaleFunctions.QuadraticEaseOut, t =>
        {
            Title.color = t.CurrentValue;
            }, t =>
            {
                // The shifts are added to the children's current positions, so they move the
                // layout relative to wherever it is each time that page is shown; the tablet shift
                // applies only on the last page.
                if (index == Titles.Length - 1 && TabletDetector.TabletDevice())
                {
                    for(int i = 0; i < Panel.childCount; i++)
                    {
                        Panel.GetChild(i).GetComponent<RectTransform>().anchoredPosition += new Vector2(-111, 0);
                    }
                }
                else if (index == Titles.Length - 2)
                {
                    for (int i = 0; i < Panel.childCount; i++)
                    {
                        Panel.GetChild(i).GetComponent<RectTransform>().anchoredPosition += new Vector2(-100, 0);
                    }
                }
                Title.text = Titles[index];
                TweenFactory.Tween("Titlecolor", Title.color, titleColor, .25f, TweenScaleFunctions.QuadraticEaseOut, task => { Title.color = task.CurrentValue; }, null);
            });

        TweenFactory.Tween(Message.color, Message.color, Color.clear, .25f, TweenScaleFunctions.QuadraticEaseOut, t =>
        {
            Message.color = t.CurrentValue;
            }, t =>
            {
                Message.text = Messages[index];
                TweenFactory.Tween("Messagecolor", Message.color, messageColor, .25f, TweenScaleFunctions.QuadraticEaseOut, task => { Message.color = task.CurrentValue; }, null);
            });

        Image blrImage = Blr.GetComponent<Image>();
        TweenFactory.Tween(blrImage.color, blrImage.color, Color.clear, .25f, TweenScaleFunctions.QuadraticEaseOut, t =>
        {
            blrImage.color = t.CurrentValue;
            }, t =>
            {
                blrImage.sprite = Sprites[index];
                Blr.anchoredPosition = BlrPos[index];
                TweenFactory.Tween("blrImagecolor", blrImage.color, Color.white, .25f, TweenScaleFunctions.QuadraticEaseOut, task => { blrImage.color = task.CurrentValue; }, null);
            });

        // This 0.5 second slide is the only tween that clears IsTransitioning; the fades take 0.25
        // seconds out and 0.25 back, so they end at about the same time.
        TweenFactory.Tween(Panel.anchoredPosition, Panel.anchoredPosition, PanelPos[index], .5f, TweenScaleFunctions.QuadraticEaseOut, t =>
        {
            Panel.anchoredPosition = t.CurrentValue;
        }, task =>
        {
            IsTransitioning = false;
        });
        TweenFactory.Tween(Panel.sizeDelta, Panel.sizeDelta, PanelSize[index], .5f, TweenScaleFunctions.QuadraticEaseOut, t =>
        {
            Panel.sizeDelta = t.CurrentValue;
        }, null);

        // The anchors jump at once, and the position tween then moves the offset relative to the
        // new anchor point.
        Highlight.anchorMax = HighlightAnchor[index];
        Highlight.anchorMin = HighlightAnchor[index];

        TweenFactory.Tween(Highlight.anchoredPosition, Highlight.anchoredPosition, HighlightPos[index], .5f, TweenScaleFunctions.QuadraticEaseOut, t =>
        {
            Highlight.anchoredPosition = t.CurrentValue;
        }, null);

        CurrentIndex++;
    }
}
