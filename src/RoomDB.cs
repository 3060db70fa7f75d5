/*
 * A serialisable room record. The empty constructor leaves defaults; the other sets host, friends
 * and mode and stamps the creation time.
 */
using System.Collections.Generic;

// A room (project) record: DBrooms/{ID}.
[System.Serializable]
public class RoomDB {
    public enum PlayMode {
        Personal,
        Collaboration
    }

    public string ID = "";
    public string Name = "";
    public string HostID = "";
    public List<string> FriendsID = new List<string>();
    public PlayMode Mode;
    public string CreatedTime = "";
    public string thumbnail = "";
    public string PublishedThumbnail = "";
    public bool Published;
    public string Description = "";

    public RoomDB() { }

    public RoomDB(string name, string hostID, List<string> friendsID, PlayMode mode) {
        Name = name;
        HostID = hostID;
        // A null friends list becomes an empty one.
        FriendsID = friendsID ?? new List<string>();
        Mode = mode;
        // Uses local time as year-month-day and a 24-hour hour:minute:second.
        CreatedTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }
}
