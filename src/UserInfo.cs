/*
 * A serialisable user profile: database and Facebook ids, names, email, bio and picture.
 */
using UnityEngine;

[System.Serializable]
public class UserInfo {
    public string FirebaseID = "";
    public string FacebookID = "";
    public string Name = "";
    public string Username = "";
    public string Email = "";
    public string Bio = "";
    public Texture2D ProfilePicture;
}
