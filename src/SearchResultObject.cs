using UnityEngine;
using TMPro;

// One found user in a username search: the username shown, the user's id kept for its button.
public class SearchResultObject : MonoBehaviour
{
    public string UserID;
    public TextMeshProUGUI Username;

    public void SetUsername(string username, string userID)
    {
        UserID = userID;
        Username.text = DramerenUtility.CheckRTL(username);
    }
}
