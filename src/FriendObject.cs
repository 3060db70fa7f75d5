/*
 * Shows a friend's name and picture in the UI. When SetPicture gets no texture, it asks the
 * backend user-data module for the picture of Info. The OnGetFriendProfile subscription, added in
 * Start and removed in OnDestroy, applies the picture once that profile arrives carrying one.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendObject : MonoBehaviour
{
    public Text Name;
    public Image Picture;

    public UserInfo Info;

    private void Start()
    {
        Backend.Instance._UserDataModule.OnGetFriendProfile += GetFriendProfile;
    }

    private void OnDestroy()
    {
        Backend.Instance._UserDataModule.OnGetFriendProfile -= GetFriendProfile;
    }

    public void SetName(string name)
    {
        if (Name == null)
            return;
        Name.text = name;
    }

    public void SetPicture(Texture2D texture)
    {
        if (texture == null)
        {
            Backend.Instance._UserDataModule.GetFriendsProfilePicture(Info);
        }
        else
        {
            if (Picture != null)
            {
                Rect rect = new Rect(0, 0, texture.width, texture.height);
                // The sprite covers the whole texture, with its pivot at the bottom-left corner
                // and one pixel per unit.
                Sprite sprite = Sprite.Create(texture, rect, new Vector2(0, 0), 1);
                Picture.sprite = sprite;
            }
        }
    }

    private void GetFriendProfile(UserInfo profile)
    {
        // Profiles other than Info, or profiles without a picture, are ignored, so a null picture
        // never triggers another request.
        if (profile == Info && profile.ProfilePicture != null)
            SetPicture(profile.ProfilePicture);
    }
}
