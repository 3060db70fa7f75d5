// The collab room's part of the editor (Main): the room's spawner (PhotonCreator and its PhotonView) and the
// online status: the FriendStatus button that shows who is in the room and the panel with the connect button.
using UnityEngine;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class MainOnline
    {
        internal static void Build(Transform canvas, EditorManager editor, UIManager ui)
        {
            var creator = Add<PhotonView>("PhotonCreator").gameObject.AddComponent<PhotonCreator>();
            creator.photonView.viewID = 1;
            creator.editorManager = editor;
            ui.photonCreator = creator;

            var friends = canvas.Find("FriendStatus");
            var status = friends.gameObject.AddComponent<OnlineStatusPanel>();
            var panel = Ui("OnlineStatus", friends);
            status.onlineStatusPanel = panel;
            Button("Online", friends, "Online").onClick.AddPersistentListener(status, "ShowStatusPanel");
            status.myPhoto = Ui<Image>("MyPhoto", panel.transform);
            status.myNickName = Label("MyName", panel.transform);
            status.connectStatus = Label("ConnectStatus", panel.transform);
            status.FriendsName = new Text[5];
            for (int i = 0; i < 5; i++)
            {
                status.FriendsName[i] = Label("Friend" + (i + 1), panel.transform);
                Ui<Image>("Picture", status.FriendsName[i].transform);
            }
            var connect = Button("Connect", friends, "Connect");
            connect.onClick.AddPersistentListener(status, "ConnectButton");
            status.buttonText = connect.transform.Find("Text").GetComponent<Text>();
        }
    }
}
