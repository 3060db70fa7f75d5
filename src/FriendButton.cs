/*
 * Sets a status icon and a friend count on UI elements. It starts with status 3 and zero friends.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendButton : MonoBehaviour {

	public Text friendsAmount;
	public Image currentStatus;
	public Sprite[] statusIcon;

	void Start () {
		StatusChange(3);
		SetFriendsAmount(0);
	}

	/// <summary>
	/// Status 1 to 3 picks statusIcon[0] to statusIcon[2]; any other value leaves the current
	/// sprite unchanged.
	/// </summary>
	public void StatusChange(int status)
	{
		switch(status)
		{
			case 1:
				currentStatus.overrideSprite = statusIcon[0];
				break;
			case 2:
				currentStatus.overrideSprite = statusIcon[1];
				break;
			case 3:
				currentStatus.overrideSprite = statusIcon[2];
				break;
		}
	}

	public void SetFriendsAmount(int friendsNumber)
	{
		friendsAmount.text = friendsNumber.ToString();
	}

	void Update () {
		
	}
}
