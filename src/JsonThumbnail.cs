using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// An explore thumbnail: the project's picture and counts; ThumbnailDataList is the list the explore queries build.
public class JsonThumbnail : MonoBehaviour {
    [System.Serializable]
    public class ThumbnailDataList {
        public List<JsonData> data = new List<JsonData>();
    }

    public string roomID;
    public RawImage image;
    public TextMeshProUGUI LikeCount;
    public TextMeshProUGUI CommentCount;
}

[System.Serializable]
public class JsonData {
    public string id;
    public string url;
    public string publishTime;

    public JsonData(string id, string url) {
        this.id = id;
        this.url = url;
    }

    public JsonData(string id, string url, string time) : this(id, url) {
        publishTime = time;
    }
}
