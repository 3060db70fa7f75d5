/*
 * Lays out menu pages one screen length apart along a single axis, then slides a container so the
 * chosen page comes into view. Initialize takes that screen length from the current resolution,
 * places the pages and wires navigation button i to ChangeMenu(i).
 */
using UnityEngine;
using UnityEngine.UI;
using DigitalRuby.Tween;

public class BaseMenuController : MonoBehaviour {
	public Button[] NavigationButton;
	public RectTransform SlidingMenu;
	public RectTransform[] Menu;

	[SerializeField] float ScreenSize;

	public enum Direction { HORIZONTAL, VERTICAL }
	public Direction MenuDirection;

	[Header("Debug")]
	public int TestIndex;
	public bool Test;

	// Use this for initialization
	void Start () {
		Initialize();
	}

	void Initialize() {
		if (MenuDirection == Direction.HORIZONTAL) {
			ScreenSize = Screen.currentResolution.width;
		} else {
			ScreenSize = Screen.currentResolution.height;
		}

		for (int i = 0; i < Menu.Length; i++) {
			float x = 0, y = 0;
			if (MenuDirection == Direction.HORIZONTAL) {
				// Horizontal pages step right and vertical pages step down; at width 1080, page 2
				// sits at x = 2160.
				x = i * ScreenSize;
				y = Menu[i].anchoredPosition.y;
			} else {
				x = Menu[i].anchoredPosition.x;
				y = -i * ScreenSize;
			}
			Menu[i].anchoredPosition = new Vector2(x, y);
		}

		for (int i = 0; i < NavigationButton.Length; i++) {
			// The copy gives each listener its own index instead of the shared loop variable.
			var temp = i;
			NavigationButton[temp].onClick.AddListener(() => { ChangeMenu(temp); });

			if (temp == 0) {
				NavigationButton[temp].Select();
			}
		}
	}

	/// <summary>
	/// Debug hook: setting Test runs ChangeMenu(TestIndex) once and clears the flag.
	/// </summary>
	void Update() {
		if (Test == true) {
			Test = false;
			ChangeMenu(TestIndex);
		}
	}

	public void ChangeMenu(int index) {
		if (MenuDirection == Direction.HORIZONTAL) {
			// The container moves against the page offset, so index 2 at width 1080 targets x =
			// -2160. Vertically it targets +index × ScreenSize, because pages sit at negative y.
			TweenFactory.Tween(gameObject.name, SlidingMenu.anchoredPosition.x, -index * ScreenSize, 0.25f, TweenScaleFunctions.CubicEaseOut, (t) => {
				SlidingMenu.anchoredPosition = new Vector2(t.CurrentValue, SlidingMenu.anchoredPosition.y);
			});
		} else {
			TweenFactory.Tween(gameObject.name, SlidingMenu.anchoredPosition.y, index * ScreenSize, 0.25f, TweenScaleFunctions.CubicEaseOut, (t) => {
				SlidingMenu.anchoredPosition = new Vector2(SlidingMenu.anchoredPosition.x, t.CurrentValue);
			});
		}
		
	}
}
