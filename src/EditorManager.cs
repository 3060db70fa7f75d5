/*
 * Runs a scene editor for placed objects. It keeps a capped undo/redo history of JSON records,
 * loads objects from cached or downloaded asset bundles, saves and restores the layout as JSON,
 * and switches the scene between editing and physics play. Placed objects are children of this
 * object's transform, and saving, loading, reloading and play all walk those children. Loading
 * goes through the loadAllAssetsData coroutine in single player or through PhotonCreator in
 * multiplayer, and the loadingData flag blocks overlapping loads and undo/redo. Play first saves a
 * tempSave snapshot and then adds rigidbodies and joints; StopGame reads that snapshot back to
 * remove the physics and restore each transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using UnityEngine.UI;
using System.Linq;
using TMPro;

public class EditorManager : MonoBehaviour
{
    /// <summary>
    /// Parent of every placed object. Start sets it to this object, so the loaders parent new
    /// objects here and the save and play loops iterate its children.
    /// </summary>
    public GameObject creationHolder;
    /// <summary>
    /// Set in Awake so that other components can reach the editor from their own Start methods.
    /// </summary>
    public static EditorManager current;

    /// <summary>
    /// History entries, oldest first. Each entry is either the JSON of a RecordUndoRedo built by
    /// recordActivity or a string passed in whole to recordMultipleActivity. The recording methods
    /// cap the list at 20 entries.
    /// </summary>
    public List<string> undoRedoData = new List<string>();

    /// <summary>
    /// Cache of prefabs taken from asset bundles. loadAllAssetsData looks here by name before
    /// touching disk or network, so each bundle is opened at most once while it stays listed.
    /// </summary>
    public List<GameObject> itemLibrary = new List<GameObject>();
    /// <summary>
    /// Cache of materials that loadAllAssetsData and PaintObject have loaded or built, matched by a
    /// substring of the material name.
    /// </summary>
    public List<Material> materialLibrary = new List<Material>();
    /// <summary>
    /// Index of the last applied history entry, or -1 when nothing can be undone. Undo reads the
    /// entry at this index before decrementing; redo increments first and then reads.
    /// </summary>
    public int posUndoRedo = -1;

    private CreationManager creationManager;

    [SerializeField]
    private SwitchManager switchManager;

    /// <summary>
    /// True while loadAllAssetsData is running. A second call made during that time does nothing,
    /// and undo and redo are ignored.
    /// </summary>
    public bool loadingData = false;
    public string saveDataPath;
    public string getSaveDataPath;
    public Image loadingFill;

    private TransformObject arrangeObject;

    public Confirmation OKConfirmationPanel;

    [Header("Testing")]
    public bool testing = false;
    public bool IsMobileCanvas;

    public MaterialManager materialManager;

    public GameObject popUpPanel;
    public GameObject CaptureBorder;
    public RawImage CheckTexture;
    public bool shareScene = false;
    private PhotonCreator photonCreator;

    /// <summary>
    /// Raised by SaveGame for the length of a save. PlayGameFcn waits on this flag before it adds
    /// physics.
    /// </summary>
    public bool loadingSaveData = false;
    public GameObject TheWorld;

    void Awake()
    {
        current = this;
    }

    /// <summary>
    /// Looks up the scene's helper components and settles the single-player flag. In testing mode,
    /// single player is forced at the very end, which overrides the value read from GameStatic.
    /// </summary>
    void Start()
    {
        materialManager = FindObjectOfType<MaterialManager>();
        if (!testing)
        {
            DataManager.current.isSingle = GameStatic.IsSinglePlayer;
        }

        if (!DataManager.current.isSingle)
        {
            photonCreator = FindObjectOfType<PhotonCreator>();
        }
        creationManager = FindObjectOfType<CreationManager>();

        DataManager.current.isSingle = GameStatic.IsSinglePlayer;
        if (!DataManager.current.isSingle)
        {
            photonCreator = FindObjectOfType<PhotonCreator>();
        }

        arrangeObject = FindObjectOfType<TransformObject>();
        posUndoRedo = -1;
        // Makes this object the holder, so loaded and created objects become its children.
        creationHolder = this.gameObject;
        if (testing)
        {
            DataManager.current.isSingle = true;
        }
    }

    /// <summary>
    /// Stores one object's transform, mode and material as a new history entry. Entries after the
    /// current position are dropped first. For example, with posUndoRedo 2 and five entries,
    /// indices 4 and 3 are removed, posUndoRedo becomes 3 and the new record is added at index 3,
    /// so redo can no longer reach the discarded branch.
    /// </summary>
    public void recordActivity(Transform objectData, int modeData)
    {
        if (posUndoRedo + 1 != undoRedoData.Count)
        {
            for (int i = undoRedoData.Count - 1; i > posUndoRedo; i--)
            {
                undoRedoData.RemoveAt(i);
            }
        }

        posUndoRedo++;

        RecordUndoRedo dataRecorder = new RecordUndoRedo();
        dataRecorder.objectName.Add(objectData.name);
        dataRecorder.positionObject.Add(objectData.transform.localPosition);
        dataRecorder.rotationObject.Add(objectData.transform.localEulerAngles);
        dataRecorder.sizeObject.Add(objectData.transform.localScale);
        dataRecorder.mode.Add(modeData);
        // Only objects tagged basic or architectural carry a material name, with the " (Instance)"
        // suffix that Unity adds to copied materials removed so the name matches bundle asset
        // names. All other objects store the literal "null".
        if (objectData.CompareTag("basic") || objectData.CompareTag("architectural"))
        {
            if (objectData.GetComponent<Renderer>().sharedMaterial != null)
            {
                dataRecorder.materialNameObject.Add(objectData.GetComponent<Renderer>().sharedMaterial.name.Replace(" (Instance)", string.Empty));
            }
        }
        else
        {
            dataRecorder.materialNameObject.Add("null");
        }

        undoRedoData.Add(JsonUtility.ToJson(dataRecorder));

        // Caps the history at 20. For example, with 20 entries and posUndoRedo 19, a new record
        // makes the count 21 and the position 20. The oldest entry is then removed and the
        // position is set back to 19, so it still points at the newest entry.
        if (undoRedoData.Count == 21)
        {
            undoRedoData.RemoveAt(0);
            posUndoRedo = 19;
        }

    }

    /// <summary>
    /// Same truncate, append and cap steps as recordActivity, but the caller supplies the finished
    /// JSON. This is how records holding several objects, or before-and-after halves, enter the
    /// history.
    /// </summary>
    public void recordMultipleActivity(string recordData)
    {
        if (posUndoRedo + 1 != undoRedoData.Count)
        {
            for (int i = undoRedoData.Count - 1; i > posUndoRedo; i--)
            {
                undoRedoData.RemoveAt(i);
            }
        }

        posUndoRedo++;
        undoRedoData.Add(recordData);

        if (undoRedoData.Count == 21)
        {
            undoRedoData.RemoveAt(0);
            posUndoRedo = 19;
        }
    }

    /// <summary>
    /// Reverses the entry at posUndoRedo according to its first mode value, then steps the position
    /// back one. Mode 0 deletes the named object, modes 1 and 6 reload the recorded objects, mode 3
    /// restores transforms, mode 4 restores materials, and mode 5 deletes every listed name. Any
    /// other mode returns before the decrement, so the position stays where it was.
    /// </summary>
    public void UndoFunction()
    {
        // The tutorial callback fires even when the undo itself is then blocked by loading or play
        // mode.
        if (Tutorial.OnTutorialTriggered != null)
        {
            Tutorial.OnTutorialTriggered(8);
        }

        if (!loadingData && !DataManager.current.onPlay)
        {
            if (posUndoRedo >= 0)
            {
                RecordUndoRedo dataReader = new RecordUndoRedo();
                // The freshly constructed record is replaced at once by the deserialized one. Only
                // the JSON read here decides what undo does.
                dataReader = JsonUtility.FromJson<RecordUndoRedo>(undoRedoData[posUndoRedo]);

                switch (dataReader.mode[0])
                {
                    case 0:
                        deleteObject(dataReader.objectName[0]);
                        break;
                    case 1:
                        if (DataManager.current.isSingle)
                        {
                            // Type 1 makes loadAllAssetsData keep each stored name as it is. Later
                            // history entries refer to objects by those names, so restored objects
                            // must carry them unchanged.
                            StartCoroutine(loadAllAssetsData(dataReader.objectName.ToArray(), dataReader.positionObject.ToArray(), dataReader.rotationObject.ToArray(), dataReader.sizeObject.ToArray(), dataReader.materialNameObject.ToArray(), 1));
                        }
                        else
                        {
                            photonCreator.loadGame(dataReader.objectName.ToArray(), dataReader.positionObject.ToArray(), dataReader.rotationObject.ToArray(), dataReader.sizeObject.ToArray(), dataReader.materialNameObject.ToArray(), true);
                        }
                        break;
                    case 3:
                        // rotateObject and PaintObject read undoRedoData[posUndoRedo] themselves.
                        // PaintObject reads it before its first yield, so both calls see the
                        // current entry before the decrement below.
                        rotateObject(0);
                        break;
                    case 4:
                        StartCoroutine(PaintObject(0));
                        break;
                    case 5:
                        DeleteDuplicates(dataReader.objectName);
                        break;
                    case 6:
                        if (DataManager.current.isSingle)
                        {
                            StartCoroutine(loadAllAssetsData(dataReader.objectName.ToArray(), dataReader.positionObject.ToArray(), dataReader.rotationObject.ToArray(), dataReader.sizeObject.ToArray(), dataReader.materialNameObject.ToArray(), 1));
                        }
                        else
                        {
                            photonCreator.loadGame(dataReader.objectName.ToArray(), dataReader.positionObject.ToArray(), dataReader.rotationObject.ToArray(), dataReader.sizeObject.ToArray(), dataReader.materialNameObject.ToArray(), true);
                        }
                        break;
                    default:
                        return;
                }
                // The decrement comes after the switch so that the handlers above index the entry
                // that is being undone.
                posUndoRedo--;
            }
        }
    }

    /// <summary>
    /// Applies the entry after the current position, mirroring UndoFunction. Mode 0 reloads what
    /// undo deleted, mode 1 deletes what undo reloaded, modes 3 and 4 apply the second half of the
    /// record, mode 5 reloads and mode 6 deletes. For unknown modes the position is still advanced,
    /// because the increment happens before the switch.
    /// </summary>
    public void RedoFunction()
    {
        if (!loadingData && !DataManager.current.onPlay)
        {
            if (posUndoRedo + 1 < undoRedoData.Count)
            {
                posUndoRedo++;
                RecordUndoRedo dataReader = new RecordUndoRedo();
                dataReader = JsonUtility.FromJson<RecordUndoRedo>(undoRedoData[posUndoRedo]);

                switch (dataReader.mode[0])
                {
                    case 0:
                        if (DataManager.current.isSingle)
                        {
                            StartCoroutine(loadAllAssetsData(dataReader.objectName.ToArray(), dataReader.positionObject.ToArray(), dataReader.rotationObject.ToArray(), dataReader.sizeObject.ToArray(), dataReader.materialNameObject.ToArray(), 1));
                        }
                        else
                        {
                            photonCreator.loadGame(dataReader.objectName.ToArray(), dataReader.positionObject.ToArray(), dataReader.rotationObject.ToArray(), dataReader.sizeObject.ToArray(), dataReader.materialNameObject.ToArray(), true);
                        }
                        break;
                    case 1:
                        deleteObject(dataReader.objectName[0]);
                        break;
                    case 3:
                        rotateObject(1);
                        break;
                    case 4:
                        StartCoroutine(PaintObject(1));
                        break;
                    case 5:
                        if (DataManager.current.isSingle)
                        {
                            StartCoroutine(loadAllAssetsData(dataReader.objectName.ToArray(), dataReader.positionObject.ToArray(), dataReader.rotationObject.ToArray(), dataReader.sizeObject.ToArray(), dataReader.materialNameObject.ToArray(), 1));
                        }
                        else
                        {
                            photonCreator.loadGame(dataReader.objectName.ToArray(), dataReader.positionObject.ToArray(), dataReader.rotationObject.ToArray(), dataReader.sizeObject.ToArray(), dataReader.materialNameObject.ToArray(), true);
                        }
                        break;
                    case 6:
                        DeleteDuplicates(dataReader.objectName);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Builds an object from a Resources prefab instead of an asset bundle. For example, the name
    /// "01_basicgeometry_01_cube_id003" splits on '_' into five parts. Part 1 picks the folder
    /// "_basicgeometry", and removing "_" plus part 4 gives the prefab "01_basicgeometry_01_cube".
    /// The name must have at least five parts.
    /// </summary>
    void createObject(string nameObjectData, Vector3 positionObjectData, Vector3 rotationObjectData, Vector3 sizeObjectData, string materialNameData)
    {
        Transform tempObjPrefab = (Transform)Instantiate(Resources.Load("_" + nameObjectData.Split('_')[1] + "/" + nameObjectData.Replace("_" + nameObjectData.Split('_')[4], string.Empty), typeof(Transform)));

        tempObjPrefab.SetParent(creationHolder.transform);
        tempObjPrefab.name = nameObjectData;
        tempObjPrefab.localPosition = positionObjectData;
        tempObjPrefab.localEulerAngles = rotationObjectData;
        tempObjPrefab.localScale = sizeObjectData;

        if (tempObjPrefab.CompareTag("basic") || tempObjPrefab.CompareTag("architectural"))
        {
            // The material path uses part 1 of the material name as its subfolder under
            // _materials.
            tempObjPrefab.GetComponent<Renderer>().material = (Material)Resources.Load("_materials/" + materialNameData.Split('_')[1] + "/" + materialNameData);
        }
    }

    /// <summary>
    /// Creates every listed object, in order, from cached prefabs, cached bundle files or the
    /// server. It then applies the stored transform and material. Type 0 gives fresh id suffixes
    /// when more than one object is loaded; any other type keeps the stored names. The arrays are
    /// read in parallel by index, so they must all be at least as long as nameObjectData.
    /// </summary>
    IEnumerator loadAllAssetsData(string[] nameObjectData, Vector3[] positionObjectData, Vector3[] rotationObjectData, Vector3[] sizeObjectData, string[] materialNameData, int type)
    {
        if (!loadingData)
        {
            Debug.Log("editor true");
            loadingData = true;
            var i = 0;
            var idNumber = 0;
            for (i = 0; i < nameObjectData.Length; i++)
            {
                // The lowercased name becomes the bundle file name. Group entries containing
                // "temp" are skipped entirely, and their progress update with them.
                var name = nameObjectData[i].ToLower();
                if (name.Contains("temp"))
                {
                    continue;
                }

                // All basic and all architectural items share one bundle file each. Other items
                // use the item name with its id part removed as their file name.
                if (name.Contains("basic"))
                {
                    name = "basic";
                }
                else if (name.Contains("architectural"))
                {
                    name = "architectural";
                }
                else
                {
                    name = name.Replace("_" + name.Split('_')[4], string.Empty);
                }
                var tempObjPrefab = default(GameObject);
                // The cache match uses the original-case name without its id. SingleOrDefault
                // throws if more than one cached prefab name contains that text.
                var existing = itemLibrary.Where(x => x.name.Contains(nameObjectData[i].Replace("_" + nameObjectData[i].Split('_')[4], string.Empty))).SingleOrDefault();
                if (existing != null)
                {
                    tempObjPrefab = Instantiate(existing);
                }
                else
                {
                    // The bundle is cached at saveDataPath + pathPlatform + "/" + part 1 + "/" +
                    // name + ".drameren". It is downloaded from the same relative path under
                    // serverPath only when that file does not exist yet.
                    if (!File.Exists(DataManager.current.saveDataPath + DataManager.current.pathPlatform + "/" + nameObjectData[i].Split('_')[1] + "/" + name + ".drameren"))
                    {
                        var wwwData = new WWW(DataManager.current.serverPath + DataManager.current.pathPlatform + "/" + nameObjectData[i].Split('_')[1] + "/" + name + ".drameren");
                        yield return wwwData;

                        // The directory is created only on a successful download. A failed
                        // download writes nothing, and the file read below then reports its own
                        // error.
                        if (string.IsNullOrEmpty(wwwData.error))
                        {
                            if (!Directory.Exists(Path.GetDirectoryName(DataManager.current.saveDataPath + DataManager.current.pathPlatform + "/" + nameObjectData[i].Split('_')[1] + "/" + name + ".drameren")))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(DataManager.current.saveDataPath + DataManager.current.pathPlatform + "/" + nameObjectData[i].Split('_')[1] + "/" + name + ".drameren"));
                            }
                            File.WriteAllBytes(DataManager.current.saveDataPath + DataManager.current.pathPlatform + "/" + nameObjectData[i].Split('_')[1] + "/" + name + ".drameren", wwwData.bytes);
                        }
                        wwwData.Dispose();
                    }

                    // Load the object from file
                    var getView = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath +
                        DataManager.current.pathPlatform + "/" + nameObjectData[i].Split('_')[1] + "/" + name + ".drameren"));
                    yield return getView;

                    if (String.IsNullOrEmpty(getView.error))
                    {
                        var viewBundle = getView.assetBundle;
                        // The asset inside the bundle is named like the prefab: the full name
                        // minus "_" and its id part.
                        AssetBundleRequest AssetBundleViewRequest = viewBundle.LoadAssetAsync(nameObjectData[i].Replace("_" + nameObjectData[i].Split('_')[4], string.Empty));

                        yield return AssetBundleViewRequest;

                        if (AssetBundleViewRequest.asset != null)
                        {
                            tempObjPrefab = Instantiate(AssetBundleViewRequest.asset) as GameObject;
                            // The prefab asset, not the instance, is cached, so later entries with
                            // the same item instantiate from it without reopening the bundle.
                            itemLibrary.Add(AssetBundleViewRequest.asset as GameObject);
                        }
                        else
                        {
                            print("data not found ");
                        }
                        // Unload(false) frees the bundle but keeps the assets already loaded from
                        // it, so the cached prefab and the instance stay usable.
                        viewBundle.Unload(false);
                    }
                    getView.Dispose();
                }

                if (tempObjPrefab != null)
                {
                    tempObjPrefab.transform.SetParent(creationHolder.transform);

                    // Fresh names are needed when a saved layout is loaded with more than one
                    // object. Replace removes only part 4 and not its underscore, so
                    // "01_basicgeometry_01_cube_id003" becomes "01_basicgeometry_01_cube_" plus a
                    // new "id" and a three-digit number.
                    if (nameObjectData.Length > 1 && type == 0)
                    {
                        if (DataManager.current.isSingle)
                        {
                            string objectName = nameObjectData[i].Replace(nameObjectData[i].Split('_')[4], string.Empty);
                            // Takes the first number whose name is not yet in the scene. idNumber
                            // is never reset inside the loop, so later objects continue counting
                            // from the last number used.
                            while (GameObject.Find(objectName + "id" + idNumber.ToString("000")) != null)
                            {
                                idNumber++;
                            }
                            tempObjPrefab.transform.name = objectName + "id" + idNumber.ToString("000");
                        }
                        else
                        {
                            var objectName = nameObjectData[i].Replace(nameObjectData[i].Split('_')[4], string.Empty);
                            Debug.Log(nameObjectData[i] + "name object data, after change " + objectName);
                            tempObjPrefab.transform.name = objectName;
                        }
                    }
                    else
                    {
                        tempObjPrefab.transform.name = nameObjectData[i];
                    }
                    tempObjPrefab.transform.localPosition = positionObjectData[i];
                    tempObjPrefab.transform.localEulerAngles = rotationObjectData[i];
                    tempObjPrefab.transform.localScale = sizeObjectData[i];

                    // Only basic and architectural objects get a material. The name test uses the
                    // object name, while createObject tests tags.
                    if (tempObjPrefab.name.Contains("basic") || tempObjPrefab.name.Contains("architectural"))
                    {
                        // A material name without an underscore, such as the stored "null", is
                        // replaced by a fixed default material name.
                        if (!materialNameData[i].Contains("_"))
                        {
                            materialNameData[i] = "01_bricks_bricks-payne-grey";
                        }
                        var existingMaterial = materialLibrary.Where(x => x.name.Contains(materialNameData[i])).SingleOrDefault();
                        if (existingMaterial != null)
                        {
                            tempObjPrefab.GetComponent<Renderer>().sharedMaterial = existingMaterial;
                        }
                        else if (materialNameData[i].Contains("colors_picked"))
                        {
                            Material newMat = new Material(Shader.Find("Standard"));
                            newMat.name = materialNameData[i].Replace(" (Instance)", string.Empty);
                            float r = float.Parse(newMat.name.Split('_')[3]);
                            float g = float.Parse(newMat.name.Split('_')[4]);
                            float b = float.Parse(newMat.name.Split('_')[5]);
                            Color newColor = new Color(r, g, b);
                            newColor.a = 1.0f;
                            newMat.SetColor("_Color", newColor);
                            newMat.SetFloat("_Glossiness", 0.0f);
                            tempObjPrefab.GetComponent<Renderer>().sharedMaterial = newMat;
                            materialLibrary.Add(newMat);
                        }
                        else
                        {
                            // The materials bundle is opened once and kept on MaterialManager,
                            // where PaintObject also uses it. A failed read leaves it null, and
                            // this object's material is then left unchanged.
                            if (materialManager.matBundle == null)
                            {
                                var wwwGetMaterial = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath +
                                    DataManager.current.pathPlatform + "/materials.drameren"));
                                yield return wwwGetMaterial;

                                if (String.IsNullOrEmpty(wwwGetMaterial.error))
                                {
                                    materialManager.matBundle = wwwGetMaterial.assetBundle;
                                }
                                wwwGetMaterial.Dispose();
                            }

                            var AssetBundleMaterialRequest = materialManager.matBundle != null ? materialManager.matBundle.LoadAssetAsync(materialNameData[i]) : null;

                            yield return AssetBundleMaterialRequest;

                            if (AssetBundleMaterialRequest != null && AssetBundleMaterialRequest.asset != null)
                            {
                                tempObjPrefab.GetComponent<Renderer>().sharedMaterial = AssetBundleMaterialRequest.asset as Material;
                                materialLibrary.Add(AssetBundleMaterialRequest.asset as Material);
                            }
                        }
                    }
                }

                // Progress is i divided by the count and is set before i advances. With four
                // entries the bar shows 0, 0.25, 0.5 and 0.75.
                loadingFill.fillAmount = (float)i / (float)nameObjectData.Length;
            }
            // The item limits are recounted once, after every object exists.
            UserInventoryManager.current.UpdateAllLimitCreation();

            Debug.Log("loading data false");
            loadingData = false;
        }
    }

    /// <summary>
    /// Removes one placed object by name. In multiplayer, PhotonCreator carries the deletion to
    /// every client. In single player, DestroyImmediate removes the object at once, so later
    /// GameObject.Find calls in the same frame no longer see it.
    /// </summary>
    void deleteObject(string objName)
    {
        if (!DataManager.current.isSingle)
        {
            Debug.Log("editor manager is deleting");
            photonCreator.DeleteRemotelyForAll(objName);        
        }
        else
        {
            DestroyImmediate(GameObject.Find(objName));
        }
        UserInventoryManager.current.UpdateAllLimitCreation();
    }

    /// <summary>
    /// Sets stored transforms back onto existing objects. The record's lists hold the before-states
    /// in their first half and the after-states in their second half. For example, with four
    /// entries, undo (type 0) applies indices 0 and 1 and redo applies indices 2 and 3. Each named
    /// object must exist in the scene.
    /// </summary>
    void rotateObject(int type)
    {
        RecordUndoRedo dataReader = new RecordUndoRedo();
        dataReader = JsonUtility.FromJson<RecordUndoRedo>(undoRedoData[posUndoRedo]);

        if (type == 0)
        {
            for (int i = 0; i < dataReader.objectName.Count / 2; i++)
            {
                Transform tempObj = GameObject.Find(dataReader.objectName[i]).transform;

                tempObj.localScale = dataReader.sizeObject[i];
                tempObj.localEulerAngles = dataReader.rotationObject[i];
                tempObj.localPosition = dataReader.positionObject[i];
            }
        }
        else
        {
            for (int i = dataReader.objectName.Count / 2; i < dataReader.objectName.Count; i++)
            {
                Transform tempObj = GameObject.Find(dataReader.objectName[i]).transform;

                tempObj.localScale = dataReader.sizeObject[i];
                tempObj.localEulerAngles = dataReader.rotationObject[i];
                tempObj.localPosition = dataReader.positionObject[i];
            }
        }
        UserInventoryManager.current.UpdateAllLimitCreation();
    }

    /// <summary>
    /// Restores materials from the same half-split record as rotateObject: type 0 uses the first
    /// half and any other type the second. The entry is read before the first yield, so the
    /// caller's later change to posUndoRedo does not affect it. In multiplayer each change is
    /// handed to PhotonCreator instead of being applied here.
    /// </summary>
    IEnumerator PaintObject(int type)
    {
        RecordUndoRedo tempDataUndoRedo = new RecordUndoRedo();
        tempDataUndoRedo = JsonUtility.FromJson<RecordUndoRedo>(undoRedoData[posUndoRedo]);
        if (type == 0)
        {
            for (int ii = 0; ii < tempDataUndoRedo.objectName.Count / 2; ii++)
            {
                if (DataManager.current.isSingle)
                {
                    // The material is looked up in the cache first. If it is not cached, it is
                    // loaded from the shared materials bundle, opening that bundle if needed, and
                    // then cached.
                    var existing = materialLibrary.Where(x => x.name.Contains(tempDataUndoRedo.materialNameObject[ii])).SingleOrDefault();
                    if (existing == null)
                    {
                        if (materialManager.matBundle == null)
                        {
                            var wwwGetMaterial = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath +
                                DataManager.current.pathPlatform + "/materials.drameren"));

                            yield return wwwGetMaterial;

                            if (String.IsNullOrEmpty(wwwGetMaterial.error))
                            {
                                materialManager.matBundle = wwwGetMaterial.assetBundle;
                            }
                            wwwGetMaterial.Dispose();
                        }
                        AssetBundleRequest AssetBundleMaterialRequest = materialManager.matBundle != null ? materialManager.matBundle.LoadAssetAsync(tempDataUndoRedo.materialNameObject[ii]) : null;

                        yield return AssetBundleMaterialRequest;

                        if (AssetBundleMaterialRequest != null && AssetBundleMaterialRequest.asset != null)
                        {
                            existing = AssetBundleMaterialRequest.asset as Material;
                            materialLibrary.Add(AssetBundleMaterialRequest.asset as Material);
                        }
                    }
                    Transform tempObj = GameObject.Find(tempDataUndoRedo.objectName[ii]).transform;
                    // If neither the cache nor the bundle supplied the material, existing is null
                    // and the object is left without a shared material.
                    tempObj.GetComponent<Renderer>().sharedMaterial = existing;
                }
                else
                {
                    photonCreator.AddListChangeMaterial(tempDataUndoRedo.objectName[ii], tempDataUndoRedo.materialNameObject[ii]);
                }
            }
        }
        else
        {
            // Same steps as the first branch, applied to the second half of the record.
            for (int ii = tempDataUndoRedo.objectName.Count / 2; ii < tempDataUndoRedo.objectName.Count; ii++)
            {
                if (DataManager.current.isSingle)
                {
                    var existing = materialLibrary.Where(x => x.name.Contains(tempDataUndoRedo.materialNameObject[ii])).SingleOrDefault();
                    if (existing == null)
                    {
                        if (materialManager.matBundle == null)
                        {
                            var wwwGetMaterial = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath +
                                DataManager.current.pathPlatform + "/materials.drameren"));

                            yield return wwwGetMaterial;

                            if (String.IsNullOrEmpty(wwwGetMaterial.error))
                            {
                                materialManager.matBundle = wwwGetMaterial.assetBundle;
                            }
                            wwwGetMaterial.Dispose();
                        }
                        AssetBundleRequest AssetBundleMaterialRequest = materialManager.matBundle != null ? materialManager.matBundle.LoadAssetAsync(tempDataUndoRedo.materialNameObject[ii]) : null;

                        yield return AssetBundleMaterialRequest;

                        if (AssetBundleMaterialRequest != null && AssetBundleMaterialRequest.asset != null)
                        {
                            existing = AssetBundleMaterialRequest.asset as Material;
                            materialLibrary.Add(AssetBundleMaterialRequest.asset as Material);
                        }
                    }
                    Transform tempObj = GameObject.Find(tempDataUndoRedo.objectName[ii]).transform;
                    tempObj.GetComponent<Renderer>().sharedMaterial = existing;
                }
                else
                {
                    photonCreator.AddListChangeMaterial(tempDataUndoRedo.objectName[ii], tempDataUndoRedo.materialNameObject[ii]);
                }
            }
        }
        UserInventoryManager.current.UpdateAllLimitCreation();
    }

    /// <summary>
    /// Deletes every listed object through deleteObject, so the single-player or multiplayer
    /// deletion rules apply to each one.
    /// </summary>
    void DeleteDuplicates(List<string> objectNames)
    {
        for (int oo = 0; oo < objectNames.Count; oo++)
        {
            deleteObject(objectNames[oo]);
        }
        UserInventoryManager.current.UpdateAllLimitCreation();
    }

    /// <summary>
    /// Writes the holder's children as a GameSaveManager JSON file under saveDataPath, then decides
    /// by file name and flags whether to upload it. An empty name while online uploads and takes a
    /// thumbnail. Offline with a room ID, a copy also goes to localFiles. A named save in
    /// multiplayer while online uploads and, once the backend reports the save, sends data to
    /// clients.
    /// </summary>
    public void SaveGame(string saveFilename)
    {
        // Highlight and selection are cleared first, before materials are read below.
        TransformObject transformObj = FindObjectOfType<TransformObject>();
        if (transformObj != null)
        {
            transformObj.ResetHighlight();
            transformObj.ResetSelection();
        }
        loadingSaveData = true;

        var dataValue = new GameSaveManager
        {
            positionObject = new List<Vector3>(),
            rotationObject = new List<Vector3>(),
            sizeObject = new List<Vector3>(),
            materialNameObject = new List<string>(),
            nameObject = new List<string>()
        };

        // The list of view IDs exists only for "_tmp" saves and in multiplayer. Other saves leave
        // it unset.
        if (saveFilename.Contains("_tmp") || !DataManager.current.isSingle)
        {
            dataValue.viewID = new List<int>();
        }

        if (creationHolder.transform.childCount > 0)
        {
            // Child 0 is skipped. The loaders also start at index 1, so child 0 is never saved or
            // cleared.
            for (int ii = 1; ii < creationHolder.transform.childCount; ii++)
            {
                // A child whose name contains "temp" is a group. Its own children are saved one by
                // one and the group itself is not recorded, which matches loadAllAssetsData
                // skipping "temp" names.
                if (creationHolder.transform.GetChild(ii).name.Contains("temp"))
                {
                    for (int jj = 0; jj < creationHolder.transform.GetChild(ii).childCount; jj++)
                    {
                        dataValue.positionObject.Add(creationHolder.transform.GetChild(ii).GetChild(jj).localPosition);
                        dataValue.rotationObject.Add(creationHolder.transform.GetChild(ii).GetChild(jj).localEulerAngles);
                        dataValue.sizeObject.Add(creationHolder.transform.GetChild(ii).GetChild(jj).localScale);
                        if (creationHolder.transform.GetChild(ii).GetChild(jj).CompareTag("basic") || creationHolder.transform.GetChild(ii).GetChild(jj).CompareTag("architectural"))
                        {
                            // The material name is read from the instance material, with the "
                            // (Instance)" suffix removed so it matches bundle asset names on
                            // reload.
                            dataValue.materialNameObject.Add(creationHolder.transform.GetChild(ii).GetChild(jj).GetComponent<Renderer>().material.name.Replace(" (Instance)", string.Empty));
                        }
                        else
                        {
                            dataValue.materialNameObject.Add("null");
                        }
                        dataValue.nameObject.Add(creationHolder.transform.GetChild(ii).GetChild(jj).name);
                        if (saveFilename.Contains("_tmp"))
                        {
                            // The view ID is read from the child at the same indices under the
                            // CreationManager's transform, not under creationHolder.
                            if (creationManager.transform.GetChild(ii).GetChild(jj).GetComponent<PhotonView>() != null)
                            {
                                dataValue.viewID.Add(creationManager.transform.GetChild(ii).GetChild(jj).GetComponent<PhotonView>().viewID);
                            }
                        }
                    }
                }
                else
                {
                    dataValue.positionObject.Add(creationHolder.transform.GetChild(ii).localPosition);
                    dataValue.rotationObject.Add(creationHolder.transform.GetChild(ii).localEulerAngles);
                    dataValue.sizeObject.Add(creationHolder.transform.GetChild(ii).localScale);
                    if (creationHolder.transform.GetChild(ii).CompareTag("basic") || creationHolder.transform.GetChild(ii).CompareTag("architectural"))
                    {
                        dataValue.materialNameObject.Add(creationHolder.transform.GetChild(ii).GetComponent<Renderer>().material.name.Replace(" (Instance)", string.Empty));
                    }
                    else
                    {
                        dataValue.materialNameObject.Add("null");
                    }

                    // Only names with exactly five '_' parts are kept. tempSave and "_tmp" saves
                    // keep the full name so PhysicsReturnFunction can find the objects again;
                    // other saves cut it at the first '.'. Any other name is saved as a cube named
                    // with its child index, for example "01_basicgeometry_01_cube_id007" for child
                    // 7.
                    if (creationHolder.transform.GetChild(ii).name.Split('_').Length == 5)
                    {
                        if (saveFilename == "tempSave" || saveFilename.Contains("_tmp"))
                        {
                            dataValue.nameObject.Add(creationHolder.transform.GetChild(ii).name);
                        }
                        else
                        {
                            dataValue.nameObject.Add(creationHolder.transform.GetChild(ii).name.Split('.')[0]);
                        }
                    }
                    else
                    {
                        dataValue.nameObject.Add("01_basicgeometry_01_cube_id" + ii.ToString("000"));
                    }
                    if (saveFilename.Contains("_tmp") || !DataManager.current.isSingle)
                    {
                        if (creationManager.transform.GetChild(ii).GetComponent<PhotonView>() != null)
                        {
                            dataValue.viewID.Add(creationManager.transform.GetChild(ii).GetComponent<PhotonView>().viewID);
                        }
                    }
                }
            }
        }
        dataValue.SaveTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        string thisDataValue = JsonUtility.ToJson(dataValue);

        // The local file is written for every save, whatever branch follows.
        File.WriteAllText(DataManager.current.saveDataPath + saveFilename + ".txt", thisDataValue);
        if (!testing && saveFilename == string.Empty && !DataManager.current.isOffline)
        {
            Backend.Instance._GameDataModule.SaveRoomBuildData(dataValue);
            ScreenShot();
        }
        else if (!testing && DataManager.current.isOffline && !string.IsNullOrEmpty(Backend.Instance._GameDataModule.CurrentRoomID))
        {
            // ':' in the room ID becomes '=' in the file name. LoadGameFunction applies the same
            // replacement, so both sides name the same file.
            File.WriteAllText(DataManager.current.saveDataPath + "/localFiles/" + Backend.Instance._GameDataModule.CurrentRoomID.Replace(":", "=") + ".txt", thisDataValue);
            ScreenShot();
        }
        else if (!DataManager.current.isSingle && saveFilename != string.Empty && saveFilename != "initialReset" && !DataManager.current.isOffline)
        {
            // The GameSave handler is attached before the upload starts, so the completion event
            // cannot be missed. GameSave then detaches itself.
            Backend.Instance._GameDataModule.OnGameSavedEvent += GameSave;
            Backend.Instance._GameDataModule.SaveRoomBuildData(saveFilename, dataValue);
        }
        // The flag clears before the method returns, even when an upload is still pending, because
        // everything above runs synchronously.
        loadingSaveData = false;
        Debug.Log("after save it become " + Backend.Instance._GameDataModule.CurrentRoomID);
    }

    /// <summary>
    /// One-shot handler for a finished multiplayer save. It pushes the data to the clients and then
    /// unsubscribes itself.
    /// </summary>
    public void GameSave()
    {
        photonCreator.SendingDataToClient();
        Debug.Log("game save sending data to client");
        Backend.Instance._GameDataModule.OnGameSavedEvent -= GameSave;
    }

    /// <summary>
    /// Picks where a layout is loaded from. Offline loads read localFiles; "_tmp" names are fetched
    /// from the backend and handled by PhotonCreator; other loads go through the backend to
    /// OnLoadData, with OnLoadDataStatus reporting failure. In testing mode nothing is loaded and
    /// only loadingData is cleared.
    /// </summary>
    public void LoadGame(string loadFilename)
    {
        if (!testing)
        {
            if (DataManager.current.isOffline)
            {
                StartCoroutine(LoadGameFunction("localFiles/" + loadFilename, true));
            }
            else if (loadFilename.Contains("_tmp"))
            {
                CommonInfo.isDownloadingDataFromMaster = true;
                Debug.Log("temp contains load file name " + loadFilename);
                Backend.Instance._GameDataModule.LoadRoomBuildData(loadFilename);
                Backend.Instance._GameDataModule.OnLoadBuildData += photonCreator.LoadGameData;
            }
            else
            {
                Backend.Instance._GameDataModule.LoadRoomBuildData();
                Backend.Instance._GameDataModule.OnLoadBuildData += OnLoadData;

                Backend.Instance._GameDataModule.OnLoadData += OnLoadDataStatus;
            }
        }
        else
        {
            Debug.Log("loading data false");
            loadingData = false;
        }
    }

    public void LoadGameDorlanixTest(string loadFilename)
    {
        StartCoroutine(LoadGameFunction("localFiles/" + loadFilename, true));
    }

    /// <summary>
    /// Detaches itself on first call. On failure, it shows the OK panel and arms
    /// LoadStatusDataConfirmation to leave the scene.
    /// </summary>
    void OnLoadDataStatus(bool status)
    {
        Backend.Instance._GameDataModule.OnLoadData -= OnLoadDataStatus;
        if (!status)
        {
            Confirmation.OnConfirmEvent += LoadStatusDataConfirmation;
            OKConfirmationPanel.ShowPanel("Error while loading project. Check your internet connection and try again.");
        }
    }

    /// <summary>
    /// One-shot handler for the error panel. Confirming returns to the MenuProfile scene.
    /// </summary>
    void LoadStatusDataConfirmation(bool confirm)
    {
        Confirmation.OnConfirmEvent -= LoadStatusDataConfirmation;
        if (confirm)
        {
            ChangeScene("MenuProfile");
        }
    }

    /// <summary>
    /// Backend load result. It detaches both load handlers, clears the current layout from child 1
    /// upward and then rebuilds the layout from gameData. A null result leaves the scene empty and
    /// skips the undo reset.
    /// </summary>
    void OnLoadData(GameSaveManager gameData)
    {
        Debug.Log("loading onloaddata");
        if (!testing)
        {
            Backend.Instance._GameDataModule.OnLoadBuildData -= OnLoadData;
            Backend.Instance._GameDataModule.OnLoadData -= OnLoadDataStatus;
        }

        for (int ii = 1; ii < creationHolder.transform.childCount; ii++)
        {
            if (!DataManager.current.isSingle)
            {
                photonCreator.DestroyGameObject(creationHolder.transform.GetChild(ii).gameObject.name);
            }
            else
            {
                Destroy(creationHolder.transform.GetChild(ii).gameObject);
            }
        }

        Debug.Log("loading data false");
        // loadingData must be false before loadAllAssetsData starts, because that coroutine does
        // nothing while the flag is set.
        loadingData = false;

        if (gameData == null) return;
        if (DataManager.current.isSingle)
        {
            // Type 0 gives the loaded objects fresh id names when there is more than one.
            StartCoroutine(loadAllAssetsData(gameData.nameObject.ToArray(), gameData.positionObject.ToArray(), gameData.rotationObject.ToArray(), gameData.sizeObject.ToArray(), gameData.materialNameObject.ToArray(), 0));
        }
        else
        {
            photonCreator.loadGame(gameData.nameObject.ToArray(), gameData.positionObject.ToArray(), gameData.rotationObject.ToArray(), gameData.sizeObject.ToArray(), gameData.materialNameObject.ToArray(), false);
        }
        ResetUndoRedo();
        CommonInfo.isDownloadingDataFromServer = false;
    }

    /// <summary>
    /// Reads a local save file, with ':' written as '=' in its name, clears the current layout and
    /// rebuilds it. Objects are rebuilt only in single player. The undo reset happens whenever
    /// resetUndo is set, even if the file could not be read.
    /// </summary>
    IEnumerator LoadGameFunction(string loadFilename, bool resetUndo)
    {
        Debug.Log(DataManager.current.saveDataPath + loadFilename.Replace(":", "=")+".txt");
        WWW getSaveJsonData = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath + loadFilename.Replace(":","=") + ".txt"));

        yield return getSaveJsonData;

        if (String.IsNullOrEmpty(getSaveJsonData.error))
        {
            GameSaveManager dataValue = new GameSaveManager();
            dataValue = JsonUtility.FromJson<GameSaveManager>(getSaveJsonData.text);

            for (int ii = 1; ii < creationHolder.transform.childCount; ii++)
            {
                Destroy(creationHolder.transform.GetChild(ii).gameObject);
            }

            Debug.Log("loading data false");
            loadingData = false;

            if (DataManager.current.isSingle)
            {
                StartCoroutine(loadAllAssetsData(dataValue.nameObject.ToArray(), dataValue.positionObject.ToArray(), dataValue.rotationObject.ToArray(), dataValue.sizeObject.ToArray(), dataValue.materialNameObject.ToArray(), 0));
            }
        }
        else
        {
            print("error");
        }
        if (resetUndo)
        {
            ResetUndoRedo();
        }
    }

    /// <summary>
    /// Starts the coroutine that restores the scene from a saved file after play.
    /// </summary>
    public void ReloadGame(string loadFilename, bool resetUndo)
    {
        StartCoroutine(PhysicsReturnFunction(loadFilename, resetUndo));
    }

    /// <summary>
    /// Restores the edit state from a save file. It reactivates every child and stops walking
    /// characters. Then, for each saved name found in the scene, it removes joints, rigidbodies and
    /// the added sphere collider and resets the stored transform. Objects are matched by name, so
    /// the save must have kept full names, as tempSave does.
    /// </summary>
    IEnumerator PhysicsReturnFunction(string loadFilename, bool resetUndo)
    {
        WWW getSaveJsonData = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath + loadFilename + ".txt"));

        yield return getSaveJsonData;

        if (String.IsNullOrEmpty(getSaveJsonData.error))
        {
            for (int i = 0; i < creationHolder.transform.childCount; i++)
            {
                if (!creationHolder.transform.GetChild(i).gameObject.activeSelf)
                {
                    // All children are reactivated first, because GameObject.Find below does not
                    // return inactive objects.
                    creationHolder.transform.GetChild(i).gameObject.SetActive(true);
                }
                if (creationHolder.transform.GetChild(i).GetComponent<RandomWalk>() != null)
                {
                    creationHolder.transform.GetChild(i).GetComponent<RandomWalk>().anim.SetBool("idle", true);
                    creationHolder.transform.GetChild(i).GetComponent<RandomWalk>().m_agent.enabled = false;
                    creationHolder.transform.GetChild(i).GetComponent<RandomWalk>().enabled = false;
                }
            }

            GameSaveManager dataValue = new GameSaveManager();
            dataValue = JsonUtility.FromJson<GameSaveManager>(getSaveJsonData.text);

            for (int ii = 0; ii < dataValue.nameObject.Count; ii++)
            {
                GameObject tempObj = GameObject.Find(dataValue.nameObject[ii]);
                if (tempObj != null)
                {
                    if (tempObj.GetComponent<FixedJoint>() != null)
                    {
                        FixedJoint[] tempFJComponent = tempObj.GetComponents<FixedJoint>();
                        if (tempFJComponent != null)
                        {
                            foreach (var Joint in tempFJComponent)
                            {
                                Destroy(Joint);
                            }
                        }
                    }
                    // This undoes the collider swap in PlayGameFcn: the sphere collider is removed
                    // and the box collider it replaced is enabled again.
                    if(tempObj.name.Contains("sphere"))
                    {
                        if(tempObj.GetComponent<SphereCollider>() != null)
                        {
                            Destroy(tempObj.GetComponent<SphereCollider>());
                            tempObj.GetComponent<BoxCollider>().enabled = true;
                        }
                    }
                    if (tempObj.GetComponent<Rigidbody>() != null)
                    {
                        Destroy(tempObj.GetComponent<Rigidbody>());
                    }
                    // Setting transforms on the same frame as the Destroy calls above is possible
                    // because Destroy only takes effect at the end of the frame.
                    tempObj.transform.localPosition = dataValue.positionObject[ii];
                    tempObj.transform.localEulerAngles = dataValue.rotationObject[ii];
                    tempObj.transform.localScale = dataValue.sizeObject[ii];
                }
            }
        }
        else
        {
            print("data not found");
        }

        if (!DataManager.current.isSingle)
        {
            Debug.Log("physics off");
            // Resumes the network message queue that PlayGameFcn paused when physics started.
            PhotonNetwork.isMessageQueueRunning = true;
            Debug.Log(PhotonNetwork.AuthValues.UserId + "user ID after sync");
        }
        if (resetUndo)
        {
            ResetUndoRedo();
        }
        // Play mode ends here whether or not the file was read.
        DataManager.current.onPlay = false;
    }

    /// <summary>
    /// Empties the history. A new list replaces the old one instead of clearing it, and -1 marks
    /// that nothing can be undone.
    /// </summary>
    public void ResetUndoRedo()
    {
        posUndoRedo = -1;
        undoRedoData = new List<string>();
    }

    /// <summary>
    /// Adds a breakable FixedJoint from block to each overlapping collider that has a Rigidbody, is
    /// not block itself and has a tag containing basic, architectural, theWorld or mechanical.
    /// length counts the joints added here, so GetComponents&lt;FixedJoint&gt;()[length] is the one
    /// just added, provided block had no FixedJoint before. Joints to mechanical bodies get
    /// infinite break force but keep a break torque of 500.
    /// </summary>
    void JointAttacher(GameObject block, Collider[] connectedBodyName)
    {
        int length = 0;
        for (int i = 0; i < connectedBodyName.Length; i++)
        {
            if (connectedBodyName[i].name != block.name && connectedBodyName[i].GetComponent<Rigidbody>() != null)
            {
                if (connectedBodyName[i].tag.Contains("basic") || connectedBodyName[i].tag.Contains("architectural") || connectedBodyName[i].tag.Contains("theWorld") || connectedBodyName[i].tag.Contains("mechanical"))
                {
                    block.AddComponent<FixedJoint>();
                    block.GetComponents<FixedJoint>()[length].breakForce = 500;
                    block.GetComponents<FixedJoint>()[length].breakTorque = 500;
                    block.GetComponents<FixedJoint>()[length].connectedBody = connectedBodyName[i].GetComponent<Rigidbody>();
                    if (connectedBodyName[i].tag.Contains("mechanical"))
                    {
                        block.GetComponents<FixedJoint>()[length].breakForce = Mathf.Infinity;
                    }
                    length++;
                }
            }
        }
    }

    /// <summary>
    /// Hides the transform buttons, then starts play mode as a coroutine.
    /// </summary>
    public void PlayGame()
    {
        if (arrangeObject != null)
        {
            arrangeObject.HideButtons();
        }
        StartCoroutine(PlayGameFcn());
    }

    /// <summary>
    /// Pauses network messages in multiplayer, saves a tempSave snapshot for StopGame and turns the
    /// layout into a physics scene. Every child gets a Rigidbody; then each block is jointed to
    /// whatever it overlaps. Walking characters get their agent back instead of a Rigidbody.
    /// </summary>
    IEnumerator PlayGameFcn()
    {
        if (!DataManager.current.isSingle)
        {
            Debug.Log("physics on");
            PhotonNetwork.isMessageQueueRunning = false;
        }

        loadingSaveData = true;

        // SaveGame runs synchronously and clears loadingSaveData before returning, so the wait
        // below normally ends without yielding.
        SaveGame("tempSave");


        while (loadingSaveData)
        {
            yield return null;
        }

        GameObject world = GameObject.Find("TheWorld");
        // TheWorld gets a kinematic Rigidbody, so blocks can be jointed to it without it moving.
        world.AddComponent<Rigidbody>();
        world.GetComponent<Rigidbody>().isKinematic = true;

        if (creationHolder.transform.childCount > 0)
        {
            for (int i = 0; i < creationHolder.transform.childCount; i++)
            {
                if (creationHolder.transform.GetChild(i).name.Contains("sphere"))
                {
                    // Only near-uniform spheres swap to a sphere collider, where all of x, y and z
                    // differ by less than 0.1. For example, a scale of (1, 1.05, 0.98) swaps, and
                    // (1, 2, 1) keeps its box collider.
                    if (Mathf.Abs(creationHolder.transform.GetChild(i).localScale.x - creationHolder.transform.GetChild(i).localScale.y) < 0.1f)
                    {
                        if (Mathf.Abs(creationHolder.transform.GetChild(i).localScale.x - creationHolder.transform.GetChild(i).localScale.z) < 0.1f)
                        {
                            creationHolder.transform.GetChild(i).GetComponent<BoxCollider>().enabled = false;
                            creationHolder.transform.GetChild(i).gameObject.AddComponent<SphereCollider>();
                        }
                    }
                }
                if (creationHolder.transform.GetChild(i).gameObject.GetComponent<RandomWalk>() == null)
                {
                    Rigidbody rb = creationHolder.transform.GetChild(i).gameObject.AddComponent<Rigidbody>();
                    if (rb == null)
                    {
                        creationHolder.transform.GetChild(i).gameObject.GetComponent<Rigidbody>();
                    }
                }
            }
        }

        // Joints are made in a second pass, so every child already has its Rigidbody when
        // JointAttacher checks the overlapping colliders.
        if (creationHolder.transform.childCount > 0)
        {
            for (int ii = 0; ii < creationHolder.transform.childCount; ii++)
            {
                if (creationHolder.transform.GetChild(ii).CompareTag("basic") || creationHolder.transform.GetChild(ii).CompareTag("flat") || creationHolder.transform.GetChild(ii).CompareTag("architectural") || creationHolder.transform.GetChild(ii).CompareTag("mechanical"))
                {
                    Collider boxCollider = creationHolder.transform.GetChild(ii).GetComponent<Collider>();
                    // The search radius is 0.6 times the collider's world width along x. For
                    // example, a block 2 units wide checks a radius of 1.2 around its centre.
                    Collider[] connectedBody = Physics.OverlapSphere(creationHolder.transform.GetChild(ii).position, boxCollider.bounds.size.x * 0.6f);
                    JointAttacher(creationHolder.transform.GetChild(ii).gameObject, connectedBody);
                }
                if (creationHolder.transform.GetChild(ii).GetComponent<RandomWalk>() != null)
                {
                    creationHolder.transform.GetChild(ii).GetComponent<RandomWalk>().m_agent.enabled = true;
                    creationHolder.transform.GetChild(ii).GetComponent<RandomWalk>().enabled = true;
                    creationHolder.transform.GetChild(ii).GetComponent<RandomWalk>().anim.SetBool("idle", false);
                }
            }
        }
        // Undo and redo are blocked from here until PhysicsReturnFunction clears the flag.
        DataManager.current.onPlay = true;
    }

    /// <summary>
    /// Leaves play mode: it detaches TheWorld if it is not active in the hierarchy, removes its
    /// Rigidbody and restores the tempSave snapshot without clearing the history.
    /// </summary>
    public void StopGame()
    {
        if (DataManager.current.onPlay)
        {
            if (!TheWorld.activeInHierarchy)
            {
                TheWorld.transform.SetParent(null);
            }
            Destroy(GameObject.Find("TheWorld").GetComponent<Rigidbody>());

            StartCoroutine(PhysicsReturnFunction("tempSave", false));
            switchManager.RemoveAll();
        }
    }

    /// <summary>
    /// Frees the shared materials bundle, keeping its loaded assets, stops the music and unloads
    /// unused assets before switching scenes. Going to MenuProfile also disconnects from
    /// PhotonNetwork.
    /// </summary>
    public void ChangeScene(string scene)
    {
        if (materialManager.matBundle != null)
        {
            materialManager.matBundle.Unload(false);
        }

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.StopBGM();
        }

        System.GC.Collect();
        Resources.UnloadUnusedAssets();

        if (scene == "MenuProfile")
        {
            if (PhotonNetwork.connected)
            {
                PhotonNetwork.Disconnect();
            }
        }

        GameStatic.NextScene = scene;
        SceneManager.LoadScene(scene);
    }

    /// <summary>
    /// Renders the main camera once into a 256 by 256 render texture, copies it into a texture and
    /// hands the image to the backend as a JPG at quality 100. The camera target and the active
    /// render texture are reset so normal rendering continues. The thumbnail is named after the
    /// current room, or "temp" when there is no room or in testing.
    /// </summary>
    public void ScreenShot()
    {
        int resWidth = 256;
        int resHeight = 256;

        Camera camera = Camera.main;
        RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
        camera.targetTexture = rt;
        Texture2D texture = new Texture2D(resWidth, resHeight, TextureFormat.ARGB32, false);
        camera.Render();
        RenderTexture.active = rt;
        texture.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
        camera.targetTexture = null;
        RenderTexture.active = null; 
        Destroy(rt);
        var data = texture.EncodeToJPG(100);

        var thumbName = "temp";
        if (!testing && !string.IsNullOrEmpty(Backend.Instance._GameDataModule.CurrentRoomID))
        {
            thumbName = Backend.Instance._GameDataModule.CurrentRoomID;
        }

        Backend.Instance._GameDataModule.SaveThumbnail(data, thumbName);
    }

    public void SaveAndExitGame()
    {
        StartCoroutine(SaveAndExitGameCoroutine());
    }

    /// <summary>
    /// Offline, it saves under the room ID, waits one frame and leaves. Online, it arms GameSaved
    /// before calling SaveGame with an empty name, which uploads, so the scene changes only after
    /// the backend reports the save.
    /// </summary>
    IEnumerator SaveAndExitGameCoroutine()
    {
        if (GameStatic.IsOffline)
        {
            SaveGame(Backend.Instance._GameDataModule.CurrentRoomID);
            yield return new WaitForEndOfFrame();
            ChangeScene("MenuProfile");
        }
        else
        {
            Backend.Instance._GameDataModule.OnGameSavedEvent += GameSaved;

            SaveGame(string.Empty);
        }
    }

    /// <summary>
    /// One-shot handler: it detaches itself and returns to the menu.
    /// </summary>
    private void GameSaved()
    {
        Backend.Instance._GameDataModule.OnGameSavedEvent -= GameSaved;
        ChangeScene("MenuProfile");
    }

    private void Timeout()
    {
    }

    /// <summary>
    /// Shows how many of an item are left on its button. A count above zero gives a blue marker and
    /// an opaque button; zero or less gives a translucent red marker and a half-transparent button.
    /// </summary>
    public void UpdateLimitItem(int limitItem, Transform buttonObj)
    {
        if (buttonObj.GetComponentInChildren<TextMeshProUGUI>() != null)
        {

            Transform evalButtonTMPUGUIparent = buttonObj.GetComponentInChildren<TextMeshProUGUI>().transform.parent;
            if (limitItem > 0)
            { //Available
                evalButtonTMPUGUIparent.GetComponentInChildren<Image>().color = new Color32(0, 180, 255, 255);
                if (buttonObj.GetComponent<Image>() != null)
                {
                    buttonObj.GetComponent<Image>().color = new Color32(255, 255, 255, 255);
                }
            }
            else if (limitItem <= 0)
            {//Not Available
                evalButtonTMPUGUIparent.GetComponentInChildren<Image>().color = new Color32(222, 0, 97, 100);
                if (buttonObj.GetComponent<Image>() != null)
                {
                    buttonObj.GetComponent<Image>().color = new Color32(255, 255, 255, 125);
                }
            }
            // The count is framed by a transparent '|' on each side, which takes up space but does
            // not show.
            buttonObj.GetComponentInChildren<TextMeshProUGUI>().text = "<color=#FFFFFF00>|</color>" + limitItem + "<color=#FFFFFF00>|</color>";

        }

    }
    public void openStore()
    {
        // Loads the purchase scene additively, so the editor scene and its state stay loaded
        // underneath.
        SceneManager.LoadScene("Purchase", LoadSceneMode.Additive);
    }
}
