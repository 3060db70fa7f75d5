using UnityEngine;

// The networked spawner of a collaboration room. Only its members are here so the editor builds for single
// player; what they do over the room comes with the Photon stand-in.
public class PhotonCreator : Photon.MonoBehaviour
{
    public EditorManager editorManager;
    public ViewportManager viewportManager;

    public void loadGame(string[] objectName, Vector3[] position, Vector3[] rotation, Vector3[] size, string[] materialName, bool flag) { }
    public void DeleteRemotelyForAll(string objectName) { }
    public void AddListChangeMaterial(string objectName, string materialName) { }
    public void SendingDataToClient() { }
    public void LoadGameData(GameSaveManager data) { }
    public void DestroyGameObject(string objectName) { }
    public void ReplaceNoPrefabBox(NoPrefabBox box) { }
}
