using System.IO;
using System.Linq;
using UnityEngine;

// The networked spawner of a collaboration room: placing, deleting and painting items reach every player in the
// room as RPCs on this object's PhotonView, and each player's copy of the creation applies them. Every item
// has a PhotonView whose id carries its owner (player ID * 1000 + n).
public class PhotonCreator : Photon.PunBehaviour
{
    public EditorManager editorManager;
    public ViewportManager viewportManager;

    // Places the items for every player, as EditorManager.loadAllAssetsData does for one. keepNames keeps the
    // names given (undo, redo, a placed item); otherwise each item is named after its new view id.
    public void loadGame(string[] objectName, Vector3[] position, Vector3[] rotation, Vector3[] size, string[] materialName, bool keepNames)
    {
        for (int i = 0; i < objectName.Length; i++)
        {
            // Names containing "temp", in any case, are never sent.
            if (objectName[i].ToLower().Contains("temp"))
            {
                continue;
            }
            // ItemName drops the fifth '_' part, so "a_b_c_d_e_f" becomes "a_b_c_d_f". A name with
            // fewer than five parts throws.
            string item = ItemName(objectName[i]);
            // AllBuffered also runs the RPC on this client at once, so the next NewViewID already
            // counts this item.
            int viewID = NewViewID();
            // Buffered RPCs also reach players who join the room later.
            photonView.RPC("LoadAssetFunction", PhotonTargets.AllBuffered, item, materialName[i], position[i], keepNames ? objectName[i] : item + "_id" + viewID, viewID, rotation[i], size[i]);
        }
        UserInventoryManager.current.UpdateAllLimitCreation();
    }

    [PunRPC]
    public void LoadAssetFunction(string nameObject, string materialName, Vector3 position, string gameObjectName, int viewID, Vector3 rotation, Vector3 size)
    {
        GameObject prefab = Prefab(nameObject);
        GameObject obj;
        if (prefab != null)
        {
            obj = Instantiate(prefab);
        }
        else
        {
            obj = new GameObject(gameObjectName);
            obj.AddComponent<BoxCollider>();
            obj.AddComponent<MeshRenderer>();
            // The placeholder keeps every argument so that ReplaceNoPrefabBox can rebuild the item
            // once its prefab exists.
            obj.AddComponent<NoPrefabBox>().SaveData(nameObject, materialName, position, gameObjectName, viewID, size, rotation);
        }
        obj.transform.SetParent(editorManager.transform);
        obj.name = gameObjectName;
        obj.transform.localPosition = position;
        obj.transform.localEulerAngles = rotation;
        obj.transform.localScale = size;
        PhotonView view = obj.GetComponent<PhotonView>() ?? obj.AddComponent<PhotonView>();
        view.viewID = viewID;
        // The owner comes from the id block; view 2003 belongs to player 2.
        view.ownerId = viewID / 1000;
        if (prefab != null && (gameObjectName.Contains("basic") || gameObjectName.Contains("architectural")))
        {
            // If the material is not found, the prefab keeps its own material.
            obj.GetComponent<Renderer>().sharedMaterial = MaterialNamed(materialName) ?? obj.GetComponent<Renderer>().sharedMaterial;
        }
    }

    public void ReplaceNoPrefabBox(NoPrefabBox box)
    {
        // This runs only on this client and keeps the same view id.
        LoadAssetFunction(box.nameObject, box.materialName, box.positionObject, box.gameObjectName, box.viewID, box.rotationObject, box.sizeObject);
        Destroy(box.gameObject);
    }

    public void DeleteRemotelyForAll(string objectName)
    {
        photonView.RPC("DeleteObject", PhotonTargets.AllBuffered, objectName);
    }

    [PunRPC]
    public void DeleteObject(string objectName)
    {
        // The object is removed at once rather than at the end of the frame.
        DestroyImmediate(GameObject.Find(objectName));
    }

    // Clears this player's copy before the room's creation is loaded again.
    public void DestroyGameObject(string objectName)
    {
        Destroy(GameObject.Find(objectName));
    }

    public void AddListChangeMaterial(string objectName, string materialName)
    {
        photonView.RPC("ChangeMaterial", PhotonTargets.AllBuffered, objectName, materialName);
    }

    [PunRPC]
    public void ChangeMaterial(string objectName, string materialName)
    {
        GameObject obj = GameObject.Find(objectName);
        if (obj != null)
        {
            obj.GetComponent<Renderer>().sharedMaterial = MaterialNamed(materialName);
            if (obj.GetComponent<NoPrefabBox>() != null)
            {
                obj.GetComponent<NoPrefabBox>().materialName = materialName;
            }
        }
    }

    // After a save in the room: the other players who have not yet had the creation load the shared copy.
    public void SendingDataToClient()
    {
        // Others excludes the sender, which already has the creation. The shared file is the room
        // ID with "_tmp".
        photonView.RPC("LoadDataFromMaster", PhotonTargets.Others, Backend.Instance._GameDataModule.CurrentRoomID + "_tmp");
    }

    [PunRPC]
    public void LoadDataFromMaster(string fileName)
    {
        // The flag makes each player load the shared copy only once.
        if (!CommonInfo.isAlreadyLoadFromMaster)
        {
            editorManager.LoadGame(fileName);
        }
    }

    // The shared copy (_tmp) loaded: this player's creation becomes the same items with the same view ids.
    public void LoadGameData(GameSaveManager data)
    {
        // The handler removes itself, so it runs once per subscription.
        Backend.Instance._GameDataModule.OnLoadBuildData -= LoadGameData;
        CommonInfo.isDownloadingDataFromMaster = false;
        if (data == null)
        {
            return;
        }
        CommonInfo.isAlreadyLoadFromMaster = true;
        // The first child is kept; only the items after it are cleared.
        for (int i = 1; i < editorManager.transform.childCount; i++)
        {
            Destroy(editorManager.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < data.nameObject.Count; i++)
        {
            // View ids from the save are reused where one exists for the index; otherwise a new
            // one is made.
            LoadAssetFunction(ItemName(data.nameObject[i]), data.materialNameObject[i], data.positionObject[i], data.nameObject[i], data.viewID != null && i < data.viewID.Count ? data.viewID[i] : NewViewID(), data.rotationObject[i], data.sizeObject[i]);
        }
        UserInventoryManager.current.UpdateAllLimitCreation();
    }

    static string ItemName(string objectName)
    {
        return objectName.Replace("_" + objectName.Split('_')[4], string.Empty);
    }

    int NewViewID()
    {
        int owner = PhotonNetwork.player.ID;
        // This finds the highest id in this player's block. Player 3 with views 3001 and 3004 gets
        // 3005, and with none gets 3001.
        int last = editorManager.GetComponentsInChildren<PhotonView>(true).Select(v => v.viewID).Where(id => id / 1000 == owner).DefaultIfEmpty(owner * 1000).Max();
        return last + 1;
    }

    // The item's prefab: from the library, else from its bundle on the device; null when it still has to be downloaded.
    GameObject Prefab(string item)
    {
        GameObject prefab = editorManager.itemLibrary.FirstOrDefault(x => x != null && x.name == item);
        // The category is the second '_' part of the name. Basic geometry and architectural items
        // share one bundle per category.
        string category = item.Split('_')[1];
        string bundle = category == "basicgeometry" ? "basic" : category == "architectural" ? "architectural" : item.ToLower();
        string file = DataManager.current.saveDataPath + DataManager.current.pathPlatform + "/" + category + "/" + bundle + ".drameren";
        if (prefab == null && File.Exists(file))
        {
            AssetBundle assets = AssetBundle.LoadFromMemory(File.ReadAllBytes(file));
            prefab = assets.LoadAsset(item, typeof(GameObject)) as GameObject;
            // Unload(false) frees the bundle but keeps the prefab already loaded from it.
            assets.Unload(false);
            if (prefab != null)
            {
                // The prefab is cached in the library, so the file is read only once.
                editorManager.itemLibrary.Add(prefab);
            }
        }
        return prefab;
    }

    Material MaterialNamed(string name)
    {
        if (!name.Contains("_"))
        {
            // Names without '_' fall back to this material.
            name = "01_bricks_bricks-payne-grey";
        }
        // The match is by substring, and the first material whose name contains the text wins.
        Material mat = editorManager.materialLibrary.FirstOrDefault(x => x.name.Contains(name));
        if (mat != null)
        {
            return mat;
        }
        if (name.Contains("colors_picked"))
        {
            string[] rgb = name.Split('_');
            mat = new Material(Shader.Find("Standard"));
            mat.name = name;
            // Parts 3, 4 and 5 of the name are parsed as red, green and blue.
            mat.SetColor("_Color", new Color(float.Parse(rgb[3]), float.Parse(rgb[4]), float.Parse(rgb[5]), 1f));
            mat.SetFloat("_Glossiness", 0f);
        }
        else
        {
            MaterialManager materials = editorManager.materialManager;
            string file = DataManager.current.saveDataPath + DataManager.current.pathPlatform + "/materials.drameren";
            if (materials.matBundle == null && File.Exists(file))
            {
                // The material bundle is loaded once and kept on MaterialManager.
                materials.matBundle = AssetBundle.LoadFromMemory(File.ReadAllBytes(file));
            }
            mat = materials.matBundle != null ? materials.matBundle.LoadAsset(name, typeof(Material)) as Material : null;
        }
        if (mat != null)
        {
            // The material is cached so that the library search finds it next time.
            editorManager.materialLibrary.Add(mat);
        }
        return mat;
    }
}
