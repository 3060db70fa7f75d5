/*
 * Animates a floating label. Empty input tweens the label back to its starting position and the
 * lighter grey. Any other text raises it by offset and sets the darker grey. Both tweens take 0.25
 * seconds with quadratic ease-out.
 */
using UnityEngine;
using DigitalRuby.Tween;

public class InputFieldLabel : MonoBehaviour {

    public UnityEngine.UI.Text Label;
    Vector2 InitialPosition;
    [SerializeField]
    Vector2 offset = new Vector2(0, 10.465f);
    RectTransform TextRT;
    Color NullColor = new Color(0.88f, 0.88f, 0.88f);
    Color ValColor = new Color(0.69f, 0.69f, 0.69f);
    // Use this for initialization
    void Start () {
        TextRT = Label.GetComponent<RectTransform>();
        // Captured once, so both branches target fixed positions and the label cannot drift.
        InitialPosition = TextRT.anchoredPosition;
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Each call starts its tweens from the current position and colour, so a change made
    /// mid-animation continues from where the label is.
    /// </summary>
    public void CheckInput(string text)
    {
        if (text == string.Empty)
        {
            TweenFactory.Tween(TextRT.anchoredPosition, TextRT.anchoredPosition, InitialPosition, .25f, TweenScaleFunctions.QuadraticEaseOut, (t) =>
            {
                TextRT.anchoredPosition = t.CurrentValue;
            }, null);
            TweenFactory.Tween(Label.color, Label.color, NullColor, .25f, TweenScaleFunctions.QuadraticEaseOut, (t) =>
            {
                Label.color = t.CurrentValue;
            }, null);
        }
        else
        {
            TweenFactory.Tween(TextRT.anchoredPosition, TextRT.anchoredPosition, InitialPosition + offset, .25f, TweenScaleFunctions.QuadraticEaseOut, (t) =>
            {
                TextRT.anchoredPosition = t.CurrentValue;
            }, null);
            TweenFactory.Tween(Label.color, Label.color, ValColor, .25f, TweenScaleFunctions.QuadraticEaseOut, (t) =>
            {
                Label.color = t.CurrentValue;
            }, null);
        }
    }
}
