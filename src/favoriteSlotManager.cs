/*
 * Manages a row of favorite slots, the children of this object, each holding a component prefab
 * and, for basic or architectural items, a material; it also keeps a saved row of color swatches.
 * initializeFavoriteSlot rebuilds the slots from a per-project JSON file, loading materials,
 * button visuals and prefabs from local asset bundle files and fetching missing bundles from the
 * server. Later picks from the component or material lists arrive through static events subscribed
 * in Start, rewrite the selected slot and resave the file. slotPosData is the shared cursor: every
 * update writes into that index of the parallel arrays and pushes the result to creationManager.
 * Swatches live in two index-paired lists, one per picker panel, saved as fixed-precision strings.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.IO;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;
using System.Collections.Generic;

public class favoriteSlotManager : MonoBehaviour
{
 public CreationManager creationManager;
 public MaterialManager materialManager;
 public ComponentsManager componentsManager;
 public int slotPosData;
 /// <summary>
 /// Marker that is moved onto the position of the selected slot.
 /// </summary>
 public RectTransform posSelected;
 public GameObject downloadStatus;
 /// <summary>
 /// Per-slot material names, index-aligned with componentName, prefabAddress and categoryComponent;
 /// these four are what UpdateFavoriteSlotData saves, and initializeFavoriteSlot replaces them
 /// wholesale with the deserialized arrays.
 /// </summary>
 [SerializeField]
 string[] materialName = new string[10];
 /// <summary>
 /// initializeFavoriteSlot indexes this by child index, so it needs at least as many entries as
 /// this object has children, whether it comes from the Inspector or from the saved file.
 /// </summary>
 public List<string> componentName = new List<string>();
 [SerializeField]
 string[] prefabAddress = new string[10];
 [SerializeField]
 string[] categoryComponent = new string[10];
 /// <summary>
 /// Resolved assets for each slot; these are not saved, but rebuilt from the name arrays on load
 /// and written alongside them on each slot update.
 /// </summary>
 Material[] favoriteMaterial = new Material[12];
 GameObject[] favoriteComponent = new GameObject[12];
 /// <summary>
 /// The event is raised with "basic", "mechanical" or "customComponents" to tell listeners which
 /// list fits the selected slot; every raise is null-checked because it has no subscribers until
 /// something registers.
 /// </summary>
 public delegate void FavoriteSlotDelegate(string category);
 public static event FavoriteSlotDelegate componentCategory;
 /// <summary>
 /// True only while initializeFavoriteSlot is running.
 /// </summary>
 public bool loadingFavoriteSlot = false;
 public GridLayoutGroup itemList;
 public GridLayoutGroup favoriteList;
 /// <summary>
 /// While true, Update copies wwwDownloadComponent's progress into the progress bar;
 /// DownloadComponent sets it around its request.
 /// </summary>
 bool showProgress;
 WWW wwwDownloadComponent;
 public GameObject panelStore;
 public GameObject loadingPanel;

 /// <summary>
 /// The invokers' events are static, so they would keep calling this destroyed object unless each
 /// subscription made in Start is removed here.
 /// </summary>
 private void OnDestroy()
 {
  MaterialInvoker.slotMaterialIsTriggered -= UpdateMaterialFavoriteSlot;
  ComponentInvoker.slotComponentIsTriggered -= UpdateFavoriteSlot;
  materialManager.OnColorPicked -= UpdateMaterialFavoriteSlot;
  UserInventoryManager.updateContainerLimit -= updateContainerLimit;
 }

 private void Start()
 {
  creationManager._favoriteSlotManager = GetComponent<favoriteSlotManager>();
  limitImage = Resources.Load<Transform>("Limit");
  
  // An empty project ID is kept in testing mode, so saved file names then carry no room ID.
  projectID = string.Empty;
  if (!EditorManager.current.testing)
  {
   projectID = Backend.Instance._GameDataModule.CurrentRoomID;
  }
  // UpdateFavoriteSlotData writes into this folder with File.WriteAllText, which does not create
  // directories, so the folder has to exist first.
  if (!Directory.Exists(DataManager.current.saveDataPath + "slot"))
  {
   Directory.CreateDirectory(DataManager.current.saveDataPath + "slot");
  }
  // Each cell is a tenth of the parent's width and the full height of this object, so ten slots
  // fit across.
  favoriteList.cellSize = new Vector2(favoriteList.transform.parent.GetComponent<RectTransform>().rect.width/10, favoriteList.transform.GetComponent<RectTransform>().rect.height);

  slotPosData = 0;
  // Replaces any Inspector value with the scene instance; the OnColorPicked subscription below and
  // its removal in OnDestroy both go through this field.
  materialManager = FindObjectOfType<MaterialManager>();
  MaterialInvoker.slotMaterialIsTriggered += UpdateMaterialFavoriteSlot;
  ComponentInvoker.slotComponentIsTriggered += UpdateFavoriteSlot;
  materialManager.OnColorPicked += UpdateMaterialFavoriteSlot;
  UserInventoryManager.updateContainerLimit += updateContainerLimit;
 }

 void Update()
 {
  // Runs every frame while a download is active, so the bar follows the request; fillAmount takes
  // the 0 to 1 progress directly.
  if (showProgress)
  {
   progressDownload.fillAmount = wwwDownloadComponent.progress;
  }

  // In swatch delete mode, a touch or click that lands outside every UI element leaves delete
  // mode.
  if (IsDeleteColorSwatch)
  {
   if (Input.touchCount > 0 || Input.GetMouseButtonDown(0))
   {
    if (!EventSystem.current.IsPointerOverGameObject() && !CreationManager.IsPointerOverUIObject())
    {
     DeleteSwatches(false);
    }
   }
  }
 }
 /// <summary>
 /// Serves as a timeout: each file request below schedules this 30 s ahead and cancels it once the
 /// request returns, so a request still pending after 30 seconds sends the app to the loading
 /// scene.
 /// </summary>
 void ReloadScene()
 {
  UnityEngine.SceneManagement.SceneManager.LoadScene("LoadingScene");

 }

 /// <summary>
 /// Run as a coroutine; loadingFavoriteSlot stays true until every slot is built, and posSelected
 /// ends on slot 0, though slotPosData itself is not reset here.
 /// </summary>
 public IEnumerator initializeFavoriteSlot()
 {

  // In multiplayer the saved slot file is deleted first, so the request below fails and the slots
  // are built from the arrays already in memory.
  if (!DataManager.current.isSingle)
  {
   if (File.Exists(DataManager.current.saveDataPath + "slot/favoriteSlotData_" + projectID + ".txt"))
   {
    File.Delete(DataManager.current.saveDataPath + "slot/favoriteSlotData_" + projectID + ".txt");
   }
  }

  // The ID is read again here, on top of Start, so the file names below use the current room ID.
  if (!EditorManager.current.testing)
  {
   projectID = Backend.Instance._GameDataModule.CurrentRoomID;
  }

  // Swatch loading runs as its own coroutine next to the slot loading and is not waited for.
  StartCoroutine(LoadColorSwatch());
  loadingFavoriteSlot = true;
  var getFavGameDataJsonData = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath + "slot/favoriteSlotData_" + projectID + ".txt"));
  Invoke("ReloadScene", 30f);
  yield return getFavGameDataJsonData;
  CancelInvoke("ReloadScene");
  // Saved data is ignored in testing mode even when the file exists.
  if (string.IsNullOrEmpty(getFavGameDataJsonData.error) && !EditorManager.current.testing)
  {
   var tempFavSaveData = new FavoriteSlotData();
   tempFavSaveData = JsonUtility.FromJson<FavoriteSlotData>(getFavGameDataJsonData.text);
   materialName = tempFavSaveData.materialName;
   componentName = tempFavSaveData.componentName;
   prefabAddress = tempFavSaveData.prefabAddress;
   categoryComponent = tempFavSaveData.categoryComponent;
  }
  else
  {
   print("data not found");
  }

  // One pass per slot child, in order; each pass awaits several requests, so the slots fill in one
  // after another.
  for (int i = 0; i < transform.childCount; i++)
  {
   // Only basic and architectural components carry a material; the others go straight to the
   // button bundle.
   if (componentName[i].Contains("basic") || componentName[i].Contains("architectural"))
   {
    // SingleOrDefault returns null when nothing matches and throws if the library holds two
    // materials with this name.
    Material tempMatData = EditorManager.current.materialLibrary.Where(x => x.name == materialName[i]).SingleOrDefault();
    if (tempMatData != null)
    {
     favoriteMaterial[i] = tempMatData;
    }
    else
    {
     // A picked color is rebuilt rather than loaded, with r, g and b taken from the fourth to
     // sixth underscore-separated fields of the name; for example a_b_c_0.5_0.25_1 gives r 0.5, g
     // 0.25, b 1. Adding it to the library lets later slots with the same name find it by lookup.
     if (materialName[i].Contains("colors_picked"))
     {
      Material newMat = new Material(Shader.Find("Standard"));
      newMat.name = materialName[i];
      float r = float.Parse(newMat.name.Split('_')[3]);
      float g = float.Parse(newMat.name.Split('_')[4]);
      float b = float.Parse(newMat.name.Split('_')[5]);
      Color col = new Color(r, g, b, 1.0f);
      newMat.SetColor("_Color", col);
      newMat.SetFloat("_Glossiness", 0);
      favoriteMaterial[i] = newMat;
      EditorManager.current.materialLibrary.Add(newMat);
     }
     else
     {
      // The materials bundle is opened once and cached on materialManager, so later slots and
      // calls reuse it; if opening fails it stays null and the slot's material is left unset.
      if (materialManager.matBundle == null)
      {
       var getingMatDataJsonData = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath + DataManager.current.pathPlatform+ "/materials.drameren"));
       Invoke("ReloadScene", 30f);
       yield return getingMatDataJsonData;
       CancelInvoke("ReloadScene");
       if (string.IsNullOrEmpty(getingMatDataJsonData.error))
       {
        materialManager.matBundle = getingMatDataJsonData.assetBundle;
       }
       getingMatDataJsonData.Dispose();
      }
      // Yielding null only waits a frame, so the loop goes on when there is no bundle.
      AssetBundleRequest materialRequest = materialManager.matBundle != null ? materialManager.matBundle.LoadAssetAsync(materialName[i]) : null;
      yield return materialRequest;
      if (materialRequest != null && materialRequest.asset != null)
      {
       favoriteMaterial[i] = materialRequest.asset as Material;
       EditorManager.current.materialLibrary.Add(materialRequest.asset as Material);
      }
     }
    }
   }
   // The button bundle is chosen by the lowercased category (category Chairs reads
   // button/chairs.drameren) and holds the slot's visual under the component name.
   var getFavButtonJsonData = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath + DataManager.current.pathPlatform+ "/button/" + categoryComponent[i].ToLower() + ".drameren"));
   Invoke("ReloadScene", 30f);
   yield return getFavButtonJsonData;
   CancelInvoke("ReloadScene");
   if (string.IsNullOrEmpty(getFavButtonJsonData.error))
   {
    AssetBundle buttonBundle = getFavButtonJsonData.assetBundle;
    AssetBundleRequest btnobj = buttonBundle.LoadAssetAsync(componentName[i]);
    yield return btnobj;
    // Clears the previous visual before the new one is placed.
    if (transform.GetChild(i).childCount > 0)
    {
     Destroy(transform.GetChild(i).GetChild(0).gameObject);
    }
    if (btnobj.asset != null)
    {
     GameObject buttonPrefab = btnobj.asset as GameObject;

     // Basic and architectural buttons show a 3D model instead of a sprite: the model's first
     // child is copied into the slot, given the slot's material and set to local z -50.
     if (buttonPrefab.name.Contains("basic") || buttonPrefab.name.Contains("architectural"))
     {
      transform.GetChild(i).GetComponent<Image>().sprite = null;
      Transform nestedObject = Instantiate(buttonPrefab.transform.GetChild(0),transform.GetChild(i),false);
      if (nestedObject.name.Contains("basic") || nestedObject.name.Contains("architectural"))
      {
       nestedObject.GetComponent<Renderer>().sharedMaterial = favoriteMaterial[i];
      }
      nestedObject.localPosition = new Vector3(0f, 0f, -50f);
     }
     else
     {
      transform.GetChild(i).GetComponent<Image>().sprite = buttonPrefab.GetComponent<Image>().sprite;
      transform.GetChild(i).GetComponent<Image>().type = Image.Type.Simple;
     }
    }
    // Unload(false) frees the bundle but keeps the assets loaded from it, which the slot still
    // uses.
    buttonBundle.Unload(false);
   }
   else
   {
    print("data button not found");
   }
   getFavButtonJsonData.Dispose();

   // A prefab already in itemLibrary is reused; otherwise the item bundle is read from disk, and
   // downloaded first if absent.
   GameObject libraryItem = EditorManager.current.itemLibrary.Where(x => x.name == componentName[i]).SingleOrDefault();
   if (libraryItem != null)
   {
    favoriteComponent[i] = libraryItem;
    // Slot 0 is the initial selection, so its component and material become the creation defaults.
    if (i == 0)
    {
     creationManager.component = favoriteComponent[i];
     // The prefab address is underscore field 1 of the name followed by the full name, e.g.
     // a_wall_b_c gives _wall/a_wall_b_c.
     creationManager.prefabAddress = "_" + favoriteComponent[i].name.Split('_')[1] + "/" + favoriteComponent[i].name;
     if (favoriteMaterial[i] != null)
     {
      creationManager.material = favoriteMaterial[i];
      // Same pattern under _materials, e.g. m_wood_x gives _materials/wood/m_wood_x.
      creationManager.materialAddress = "_materials/"+ favoriteMaterial[i].name.Split('_')[1] + "/" + favoriteMaterial[i].name;
     }         
    }
   }
   else
   {
    // All basic items share one bundle file, and so do all architectural items; any other item has
    // a bundle named after the component itself.
    string tempFileName = componentName[i].ToLower();
    if (componentName[i].Contains("basic"))
    {
     tempFileName = "basic";
    }
    else if (componentName[i].Contains("architectural"))
    {
     tempFileName = "architectural";
    }
    string localItemPath = DataManager.current.saveDataPath + DataManager.current.pathPlatform + "/" + categoryComponent[i] + "/" + tempFileName + ".drameren";
    if (!File.Exists(localItemPath))
    {
     // This download has no reload timeout; if it fails the file stays absent and the local read
     // below reports the error.
     var getServerItemData = new WWW(DataManager.current.serverPath + DataManager.current.pathPlatform + "/" + categoryComponent[i] + "/" + tempFileName + ".drameren");
     yield return getServerItemData;
     if (string.IsNullOrEmpty(getServerItemData.error))
     {
      if (!Directory.Exists(Path.GetDirectoryName(localItemPath)))
      {
       Directory.CreateDirectory(Path.GetDirectoryName(localItemPath));
      }
      // Cached at the same path the local read uses, so the next load skips the server.
      File.WriteAllBytes(localItemPath, getServerItemData.bytes);
     }
    }
    var getingItemDataJsonData = new WWW(Uri.EscapeUriString("file://" + localItemPath));
    Invoke("ReloadScene", 30f);
    yield return getingItemDataJsonData;
    CancelInvoke("ReloadScene");
    if (string.IsNullOrEmpty(getingItemDataJsonData.error))
    {
     AssetBundle itemBundle = getingItemDataJsonData.assetBundle;
     AssetBundleRequest itemRequest = itemBundle.LoadAssetAsync(componentName[i]);
     yield return itemRequest;
     favoriteComponent[i] = itemRequest.asset as GameObject;       
     if(i == 0)
     {
      creationManager.component = favoriteComponent[i];
      creationManager.prefabAddress = "_" + favoriteComponent[i].name.Split('_')[1] + "/" + favoriteComponent[i].name;
      GameObject nameOfComponent = GameObject.Find("NameOfComponent");
      // The label shows field 3 with dashes turned into spaces, in upper case; a_b_c_red-lamp
      // shows RED LAMP.
      nameOfComponent.GetComponent<TextMeshProUGUI>().text =  favoriteComponent[i].name.Split('_')[3].Replace("-"," ").ToUpper();        
      if (favoriteMaterial[i] != null)
      {        
       creationManager.material = favoriteMaterial[i];
       creationManager.materialAddress = "_materials/" + favoriteMaterial[i].name.Split('_')[1] + "/" + favoriteMaterial[i].name;
      }       
     }
     itemBundle.Unload(false);
    }
    else
    {
     print("data item not found");
    }
    getingItemDataJsonData.Dispose();
   }

   // -1 means no limit marker. Basic and architectural slots are limited by their material and
   // other slots by their component, so a basic or architectural slot without a material gets no
   // marker.
   int tempItemLimit = -1;
   if (UserInventoryManager.current != null)
   {
    if (componentName[i].Contains("architectural") || componentName[i].Contains("basic"))
    {
     if (favoriteMaterial[i] != null)
     {
      tempItemLimit = UserInventoryManager.current.countItemLimit(favoriteMaterial[i].name);
     }
    }
    else
    {
     tempItemLimit = UserInventoryManager.current.countItemLimit(componentName[i]);
    }
   }
   // Any count of zero or more adds a marker, placed last among the slot's children.
   if (tempItemLimit >= 0)
   {
    Transform limitObj = Instantiate(limitImage, transform.GetChild(i), false);
    EditorManager.current.UpdateLimitItem(tempItemLimit, limitObj);
    limitObj.SetAsLastSibling();
   }
   // The child takes the component's name, which UpdateSlotPosition, openStorePanel and
   // updateContainerLimit read back.
   transform.GetChild(i).name = componentName[i];
  }

  // Picks the list that fits slot 0: mechanical if its visual is mechanical, basic if the visual
  // is basic or architectural, and customComponents otherwise, including when the slot name
  // matches none of the three or the slot has no visual.
  if (favoriteSlotManager.componentCategory != null)
  {
   if (transform.GetChild(0).name.Contains("basic") || transform.GetChild(0).name.Contains("mechanical") || transform.GetChild(0).name.Contains("architectural"))
   {
    if (transform.GetChild(0).childCount > 0)
    {
     if (transform.GetChild(0).GetChild(0).name.Contains("mechanical"))
     {
      favoriteSlotManager.componentCategory("mechanical");
     }
     else if (!transform.GetChild(0).GetChild(0).name.Contains("basic") && !transform.GetChild(0).GetChild(0).name.Contains("architectural"))
     {
      favoriteSlotManager.componentCategory("customComponents");
     }
     else
     {
      favoriteSlotManager.componentCategory("basic");
     }
    }
    else
    {
     favoriteSlotManager.componentCategory("customComponents");
    }
   }
   else
   {
    favoriteSlotManager.componentCategory("customComponents");
   }
  }

  posSelected.position = transform.GetChild(0).position;
  loadingFavoriteSlot = false;
  // Drops assets that are no longer referenced, such as those of unloaded bundles.
  Resources.UnloadUnusedAssets();
 }


 /// <summary>
 /// Handler for a component pick. A count of exactly 0 opens the store instead of changing the
 /// slot; any other count rewrites the selected slot through updateComponentSlot and closes swatch
 /// delete mode.
 /// </summary>
 void UpdateFavoriteSlot(string componentNameData, string prefabAddressData, Transform buttonImage, string categoryComponentData)
 {
  int countItem = UserInventoryManager.current.countItemLimit(componentNameData);

  if(countItem == 0)
  {
   openStorePanel(buttonImage);
   return;
  }

  StartCoroutine(updateComponentSlot(componentNameData, prefabAddressData, buttonImage, categoryComponentData.ToLower()));

  if (IsDeleteColorSwatch)
  {
   DeleteSwatches(false);
  }
 }

 /// <summary>
 /// Selects the clicked slot. Its sibling index becomes slotPosData, so the button must be a direct
 /// child of this object, and its favoriteComponent entry must be set because that name is split
 /// below.
 /// </summary>
 public void UpdateSlotPosition(Transform btn)
 {
  if (Tutorial.OnTutorialTriggered != null)
  {
   Tutorial.OnTutorialTriggered(1);
   Tutorial.OnTutorialTriggered(5);
  }

  slotPosData = btn.GetSiblingIndex();
  posSelected.position = transform.GetChild(slotPosData).position;

  creationManager.component = favoriteComponent[slotPosData];
  creationManager.prefabAddress = "_" + favoriteComponent[slotPosData].name.Split('_')[1] + "/" + favoriteComponent[slotPosData].name;
  // The material is only passed on for basic or architectural slots, and for a picked-color
  // material the color picker is set to match it.
  if ((favoriteComponent[slotPosData].name.Contains("basic") || favoriteComponent[slotPosData].name.Contains("architectural")) && favoriteMaterial[slotPosData] != null)
  {
   creationManager.material = favoriteMaterial[slotPosData];
   creationManager.materialAddress = "_materials/" + favoriteMaterial[slotPosData].name.Split('_')[1] + "/" + favoriteMaterial[slotPosData].name;
   if (creationManager.material.name.Contains("colors_picked"))
   {
    var s = creationManager.material.GetColor("_Color");
    materialManager.ColorPicker.SelectColor(s);
   }
  }
  creationManager.CreationModeSelector("create");

  // The same category choice as at the end of initializeFavoriteSlot, but made from the clicked
  // button's first child.
  if (componentCategory != null)
  {
   if (btn.childCount >= 1)
   {
    if (btn.GetChild(0).name.Contains("basic") || btn.GetChild(0).name.Contains("mechanical") || btn.GetChild(0).name.Contains("architectural"))
    {
     if (btn.GetChild(0).name.Contains("mechanical"))
     {
      componentCategory("mechanical");
     }
     else if (!btn.GetChild(0).name.Contains("basic") && !btn.GetChild(0).name.Contains("architectural"))
     {
      componentCategory("customComponents");
     }
     else
     {
      componentCategory("basic");
     }
    }
    else
    {
     componentCategory("customComponents");
    }
   }
   else
   {
    componentCategory("customComponents");
   }
  }
  GameObject nameOfComponent = GameObject.Find("NameOfComponent");
  nameOfComponent.GetComponent<TextMeshProUGUI>().text =  favoriteComponent[slotPosData].name.Split('_')[3].Replace("-"," ").ToUpper();        
 }

 /// <summary>
 /// Fills the purchase view under panelStore for a component button and stores the item in
 /// StoreManager's static fields for the purchase itself.
 /// </summary>
 public void openStorePanel(Transform btn)
 {
  int type = 0;
  // A name with exactly four underscore fields takes its display name from field 3, any other name
  // from field 2; a_b_c_d shows d and a_b_c shows c.
  if (btn.name.Split('_').Count() == 4)
  {
   type = 0;
  }
  else
  {
   type = 1;
  }

  string compName = btn.name;

  panelStore.SetActive(true);
  panelStore.transform.GetChild(0).gameObject.SetActive(true);

  // Removes a model left in the preview by an earlier call.
  if (panelStore.transform.GetChild(0).GetChild(1).GetChild(0).childCount > 0)
  {
   Destroy(panelStore.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).gameObject);
  }

  // Basic and architectural buttons are previewed by copying their 3D child, other buttons by
  // their sprite.
  if (compName.Contains("basic") || compName.Contains("architectural"))
  {
   panelStore.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = null;
   Instantiate(btn.GetChild(0), panelStore.transform.GetChild(0).GetChild(1).GetChild(0));
  }
  else
  {
   if (type == 0)
   {
    panelStore.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = btn.GetComponent<Image>().sprite;
   }
   else
   {
    panelStore.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = btn.transform.GetComponent<Image>().sprite;
   }

   panelStore.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
  }

  panelStore.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = UserInventoryManager.current.newUser.Coin.ToString();
  panelStore.transform.GetChild(0).GetChild(3).GetComponent<TextMeshProUGUI>().text = UserInventoryManager.current.newUser.Diamond.ToString();

  // The price is shown in coins when the coin price is positive and in diamonds otherwise, and the
  // two child icons switch with it.
  if (UserInventoryManager.current.checkPriceCoin(compName) > 0)
  {
   panelStore.transform.GetChild(0).GetChild(5).GetComponent<TextMeshProUGUI>().text = UserInventoryManager.current.checkPriceCoin(compName).ToString();
   panelStore.transform.GetChild(0).GetChild(5).GetChild(0).gameObject.SetActive(true);
   panelStore.transform.GetChild(0).GetChild(5).GetChild(1).gameObject.SetActive(false);
  }
  else
  {
   panelStore.transform.GetChild(0).GetChild(5).GetComponent<TextMeshProUGUI>().text = UserInventoryManager.current.checkPriceDiamond(compName).ToString();
   panelStore.transform.GetChild(0).GetChild(5).GetChild(0).gameObject.SetActive(false);
   panelStore.transform.GetChild(0).GetChild(5).GetChild(1).gameObject.SetActive(true);
  }
  // The dropdown goes back to its first option, together with itemCount 1 below.
  panelStore.transform.GetChild(0).GetChild(9).GetComponent<TMP_Dropdown>().value = 0;
  StoreManager.priceCoin = UserInventoryManager.current.checkPriceCoin(compName);
  StoreManager.priceDiamond = UserInventoryManager.current.checkPriceDiamond(compName);
  StoreManager.itemName = compName;
  StoreManager.itemCount = 1;

  if (type == 0)
  {
   panelStore.transform.GetChild(0).GetChild(4).GetComponent<TextMeshProUGUI>().text = compName.Split('_')[3].Replace("-", " ");
  }
  else
  {
   panelStore.transform.GetChild(0).GetChild(4).GetComponent<TextMeshProUGUI>().text = compName.Split('_')[2].Replace("-", " ");
  }

  // Buying is blocked when either price exceeds the matching balance, so both the coin and the
  // diamond price must be covered.
  if (StoreManager.priceCoin > UserInventoryManager.current.newUser.Coin || StoreManager.priceDiamond > UserInventoryManager.current.newUser.Diamond)
  {
   panelStore.transform.GetChild(0).GetChild(6).GetComponent<Button>().interactable = false;
  }
  else
  {
   panelStore.transform.GetChild(0).GetChild(6).GetComponent<Button>().interactable = true;
  }
 }

 /// <summary>
 /// Material version of openStorePanel, with the same price and balance logic; the preview sprite
 /// is loaded afterwards by loadMaterialButton.
 /// </summary>
 public void openStorePanelMaterial(string matName)
 {
  string material_name = matName;

  panelStore.SetActive(true);
  panelStore.transform.GetChild(0).gameObject.SetActive(true);

  if (panelStore.transform.GetChild(0).GetChild(1).GetChild(0).childCount > 0)
  {
   Destroy(panelStore.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).gameObject);
  }

  panelStore.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = UserInventoryManager.current.newUser.Coin.ToString();
  panelStore.transform.GetChild(0).GetChild(3).GetComponent<TextMeshProUGUI>().text = UserInventoryManager.current.newUser.Diamond.ToString();

  if (UserInventoryManager.current.checkPriceCoin(material_name) > 0)
  {
   panelStore.transform.GetChild(0).GetChild(5).GetComponent<TextMeshProUGUI>().text = UserInventoryManager.current.checkPriceCoin(material_name).ToString();
   panelStore.transform.GetChild(0).GetChild(5).GetChild(0).gameObject.SetActive(true);
   panelStore.transform.GetChild(0).GetChild(5).GetChild(1).gameObject.SetActive(false);
  }
  else
  {
   panelStore.transform.GetChild(0).GetChild(5).GetComponent<TextMeshProUGUI>().text = UserInventoryManager.current.checkPriceDiamond(material_name).ToString();
   panelStore.transform.GetChild(0).GetChild(5).GetChild(0).gameObject.SetActive(false);
   panelStore.transform.GetChild(0).GetChild(5).GetChild(1).gameObject.SetActive(true);
  }
  panelStore.transform.GetChild(0).GetChild(9).GetComponent<TMP_Dropdown>().value = 0;
  StoreManager.priceCoin = UserInventoryManager.current.checkPriceCoin(material_name);
  StoreManager.priceDiamond = UserInventoryManager.current.checkPriceDiamond(material_name);
  StoreManager.itemCount = 1;
  StoreManager.itemName = material_name;

  if (StoreManager.priceCoin > UserInventoryManager.current.newUser.Coin || StoreManager.priceDiamond > UserInventoryManager.current.newUser.Diamond)
  {
   panelStore.transform.GetChild(0).GetChild(6).GetComponent<Button>().interactable = false;
  }
  else
  {
   panelStore.transform.GetChild(0).GetChild(6).GetComponent<Button>().interactable = true;
  }

  StartCoroutine(loadMaterialButton(material_name));
 }

 IEnumerator loadMaterialButton(string matName)
 {
  // The button bundle is named after field 1 of the material name, so m_wood_x reads
  // materials/button/wood.drameren. If the read fails, the preview keeps what it showed before.
  var getMatBtnJsonData = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath + DataManager.current.pathPlatform+ "/materials/button/" + matName.Split('_')[1] + ".drameren"));
  yield return getMatBtnJsonData;
  if (string.IsNullOrEmpty(getMatBtnJsonData.error))
  {
   AssetBundle buttonBundle = getMatBtnJsonData.assetBundle;
   AssetBundleRequest buttonRequest = buttonBundle.LoadAssetAsync<GameObject>(matName);
   yield return buttonRequest;
   GameObject materialButton = buttonRequest.asset as GameObject;
   panelStore.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = materialButton.transform.GetComponent<Image>().sprite;
   panelStore.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
   buttonBundle.Unload(false);
  }
  getMatBtnJsonData.Dispose();
 }

 /// <summary>
 /// Puts the picked component into the selected slot. The prefab comes from itemLibrary or its
 /// local bundle; if the bundle is missing, the pick is parked in the temp fields, panelDownload is
 /// shown, and the slot stays as it is until DownloadComponent finishes.
 /// </summary>
 IEnumerator updateComponentSlot(string componentNameData, string prefabAddressData, Transform buttonImage, string categoryComponentData)
 {
  // Furniture items always use the furnitures folder, whatever category was passed in.
  if (componentNameData.Contains("furnitures"))
  {
   categoryComponentData = "furnitures";
  }
  GameObject libraryItem = EditorManager.current.itemLibrary.Where(x => x.name == componentNameData).SingleOrDefault();
  if (libraryItem != null)
  {
   favoriteComponent[slotPosData] = libraryItem;
   componentName[slotPosData] = favoriteComponent[slotPosData].name;
  }
  else
  {
   string tempFileName = prefabAddressData.ToLower();
   if (prefabAddressData.Contains("basic"))
   {
    tempFileName = "basic";
   }
   else if (prefabAddressData.Contains("architectural"))
   {
    tempFileName = "architectural";
   }
   // prefabAddress is updated only on this path; a library hit keeps the old entry.
   prefabAddress[slotPosData] = prefabAddressData;
   var getingItemDataJsonData = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath + DataManager.current.pathPlatform+ "/" + categoryComponentData + "/" + tempFileName + ".drameren"));
   yield return getingItemDataJsonData;
   if (string.IsNullOrEmpty(getingItemDataJsonData.error))
   {
    AssetBundle itemBundle = getingItemDataJsonData.assetBundle;
    AssetBundleRequest itemRequest = itemBundle.LoadAssetAsync(componentNameData);
    yield return itemRequest;
    if (itemRequest.asset != null)
    {
     favoriteComponent[slotPosData] = itemRequest.asset as GameObject;
     componentName[slotPosData] = favoriteComponent[slotPosData].name;
     EditorManager.current.itemLibrary.Add(itemRequest.asset as GameObject);
    }
    itemBundle.Unload(false);
   }
   else
   {
    // Stashed for DownloadComponent, which rebuilds the slot from these values once the bundle
    // arrives.
    pathDownloadComponent = DataManager.current.pathPlatform+ "/" + categoryComponentData + "/" + tempFileName + ".drameren";
    tempBtnImage = buttonImage;
    tempComponentNameData = componentNameData;
    tempCategoryComponentData = categoryComponentData;
    panelDownload.SetActive(true);
   }
   getingItemDataJsonData.Dispose();
  }

  // The open download panel doubles as the signal that loading failed, so no slot change happens
  // while it is shown.
  if (!panelDownload.activeSelf)
  {
   if (transform.GetChild(slotPosData).childCount > 0)
   {
    // Destroy takes effect at the end of the frame, so childCount does not change during the loop
    // and every child is removed.
    for (int j = 0; j < transform.GetChild(slotPosData).childCount; j++)
    {
     Destroy(transform.GetChild(slotPosData).GetChild(j).gameObject);
    }
   }


   // Basic and architectural picks take the material currently selected in materialManager.
   if (buttonImage.name.Contains("basic") || buttonImage.name.Contains("architectural"))
   {
    materialName[slotPosData] = materialManager.materialSelected.name;
    favoriteMaterial[slotPosData] = materialManager.materialSelected;

    transform.GetChild(slotPosData).GetComponent<Image>().sprite = null;
    Transform nestedObject = Instantiate(buttonImage.GetChild(0),transform.GetChild(slotPosData), false);
    nestedObject.localPosition = new Vector3(0f, 0f, -50f);

    transform.GetChild(slotPosData).GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
   }
   else
   {
    transform.GetChild(slotPosData).GetComponent<Image>().sprite = buttonImage.GetComponent<Image>().sprite;
    // Slots without a material store the text "null" in the saved data.
    materialName[slotPosData] = "null";
   }
   categoryComponent[slotPosData] = categoryComponentData;

   creationManager.component = favoriteComponent[slotPosData];
   creationManager.prefabAddress = "_" + favoriteComponent[slotPosData].name.Split('_')[1] + "/" + favoriteComponent[slotPosData].name;
   if (favoriteMaterial[slotPosData] != null)
   {
    creationManager.material = favoriteMaterial[slotPosData];
    creationManager.materialAddress = "_materials/" + favoriteMaterial[slotPosData].name.Split('_')[1] + "/" + favoriteMaterial[slotPosData].name;
   }

   // The same limit rule as on load, but based on the material selected now.
   int tempItemLimit = -1;
   if (UserInventoryManager.current != null)
   {
    if (componentNameData.Contains("architectural") || componentNameData.Contains("basic"))
    {
     tempItemLimit = UserInventoryManager.current.countItemLimit(materialManager.materialSelected.name);
    }
    else
    {
     tempItemLimit = UserInventoryManager.current.countItemLimit(componentNameData);
    }
   }
   if (tempItemLimit >= 0)
   {
    Transform limitObj = Instantiate(limitImage, transform.GetChild(slotPosData), false);
    limitObj.SetAsLastSibling();
    EditorManager.current.UpdateLimitItem(tempItemLimit, limitObj);
   }

   transform.GetChild(slotPosData).name = componentNameData;

   // A new shake starts only when none is running, so rapid picks do not stack: 0.5 s, strength
   // 1.2, 15 vibrations, randomness 50, fading out.
   if (ComponentTween == null || !ComponentTween.IsPlaying())
   {
    ComponentTween = transform.GetChild(slotPosData).DOShakeScale(0.5f, 1.2f, 15, 50f, true);
   }
   // The file is saved after every completed change.
   UpdateFavoriteSlotData();
  }
 }

 Tween ComponentTween;
 /// <summary>
 /// Button entry point that resumes the download parked by updateComponentSlot.
 /// </summary>
 public void DownloadComponentFcn()
 {
  StartCoroutine(DownloadComponent(pathDownloadComponent));
 }
 /// <summary>
 /// Downloads a bundle for a placeholder box rather than a slot; with tempBtnImage cleared,
 /// DownloadComponent only adds the prefab to itemLibrary. The folder is field 1 of the name, so
 /// a_lamps_b_c gives the platform path plus /lamps/a_lamps_b_c.drameren.
 /// </summary>
 public void DownloadButtonNoPrefab(string name, GameObject noPrefabBox)
 {
  Debug.Log("assigning current download");
  currentDownloadingPrefab = noPrefabBox.GetComponent<NoPrefabBox>();
  tempComponentNameData = name;
  tempBtnImage = null;
  pathDownloadComponent = DataManager.current.pathPlatform + "/" + name.Split('_')[1] + "/" + name.ToLower() + ".drameren";
  StartCoroutine(DownloadComponent(pathDownloadComponent));
 }
 public void DownloadComponentFcn(string pathDownload)
 {
  Debug.Log("string path download component fcn" + pathDownload);
  StartCoroutine(DownloadComponent(pathDownload));
 }
 [Space]
 public GameObject panelDownload;
 public string pathDownloadComponent;
 public NoPrefabBox currentDownloadingPrefab;
 public Image progressDownload;
 Transform tempBtnImage;
 string tempComponentNameData;
 string tempCategoryComponentData;
 /// <summary>
 /// Downloads from the server path, saves the bytes under the same relative local path and loads
 /// tempComponentNameData from them. The temp fields must be set first by updateComponentSlot or
 /// DownloadButtonNoPrefab; when tempBtnImage is set, it also completes the parked slot update.
 /// </summary>
 IEnumerator DownloadComponent(string path)
 {
  Debug.Log("path" + path);
  // Shows the progress bar's great-grandparent object while the request runs.
  progressDownload.transform.parent.parent.parent.gameObject.SetActive(true);
  wwwDownloadComponent = new WWW(DataManager.current.serverPath + path);
  showProgress = true;
  yield return wwwDownloadComponent;
  showProgress = false;
  if (string.IsNullOrEmpty(wwwDownloadComponent.error))
  {
   if (!Directory.Exists(Path.GetDirectoryName(DataManager.current.saveDataPath + path)))
   {
    Directory.CreateDirectory(Path.GetDirectoryName(DataManager.current.saveDataPath + path));
   }
   // Written before the asset is loaded, so later local reads find it.
   File.WriteAllBytes(DataManager.current.saveDataPath + path, wwwDownloadComponent.bytes);

   AssetBundle itemBundle = wwwDownloadComponent.assetBundle;
   AssetBundleRequest itemRequest = itemBundle.LoadAssetAsync(tempComponentNameData);
   Debug.Log("temp component data" + tempComponentNameData);
   yield return itemRequest;
   if (itemRequest.asset != null)
   {
    if (tempBtnImage != null)
    {
     favoriteComponent[slotPosData] = itemRequest.asset as GameObject;
     componentName[slotPosData] = favoriteComponent[slotPosData].name;
    }
    EditorManager.current.itemLibrary.Add(itemRequest.asset as GameObject);
   }
   itemBundle.Unload(false);

   // Repeats updateComponentSlot's slot update with the stashed button, without the shake.
   if (tempBtnImage != null)
   {
    if (transform.GetChild(slotPosData).childCount > 0)
    {
     for (int j = 0; j < transform.GetChild(slotPosData).childCount; j++)
     {
      Destroy(transform.GetChild(slotPosData).GetChild(j).gameObject);
     }
    }

    if (tempBtnImage.name.Contains("basic") || tempBtnImage.name.Contains("architectural"))
    {
     materialName[slotPosData] = materialManager.materialSelected.name;
     favoriteMaterial[slotPosData] = materialManager.materialSelected;

     transform.GetChild(slotPosData).GetComponent<Image>().sprite = null;
     Transform nestedObject = Instantiate(tempBtnImage.GetChild(0),transform.GetChild(slotPosData), false);
     nestedObject.localPosition = new Vector3(0f, 0f, -50f);

     transform.GetChild(slotPosData).GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
    }
    else
    {
     transform.GetChild(slotPosData).GetComponent<Image>().sprite = tempBtnImage.GetComponent<Image>().sprite;
     materialName[slotPosData] = "null";
    }

    int tempItemLimit = -1;
    if (UserInventoryManager.current != null)
    {
     if (tempBtnImage.name.Contains("architectural") || tempBtnImage.name.Contains("basic"))
     {
      tempItemLimit = UserInventoryManager.current.countItemLimit(materialManager.materialSelected.name);
     }
     else
     {
      tempItemLimit = UserInventoryManager.current.countItemLimit(tempBtnImage.name);
     }
    }
    if (tempItemLimit >= 0)
    {
     Transform limitObj = Instantiate(limitImage, transform.GetChild(slotPosData), false);
     limitObj.SetAsLastSibling();
     EditorManager.current.UpdateLimitItem(tempItemLimit, limitObj);
    }

    categoryComponent[slotPosData] = tempCategoryComponentData;

    creationManager.component = favoriteComponent[slotPosData];
    creationManager.prefabAddress = "_" + favoriteComponent[slotPosData].name.Split('_')[1] + "/" + favoriteComponent[slotPosData].name;
    if (favoriteMaterial[slotPosData] != null)
    {
     creationManager.material = favoriteMaterial[slotPosData];
     creationManager.materialAddress = "_materials/" + favoriteMaterial[slotPosData].name.Split('_')[1] + "/" + favoriteMaterial[slotPosData].name;
    }

    // Here the slot is named after the stashed button rather than after the component.
    transform.GetChild(slotPosData).name = tempBtnImage.name;
    UpdateFavoriteSlotData();
   }
  }
  wwwDownloadComponent.Dispose();
  // Repopulates the component buttons of the current category after each download, whether it
  // succeeded or not.
  StartCoroutine(componentsManager.PopulateBasicButtonComponents(componentsManager.categoryComponent));
  progressDownload.transform.parent.parent.parent.gameObject.SetActive(false);
  panelDownload.SetActive(false);
  Debug.Log("finished download1");

  if (!DataManager.current.isSingle)
  {
   Debug.Log("finished download2");
   if (currentDownloadingPrefab == null)
   {
    Debug.Log("current downloading prefab is null");
   }
  }
 }

 /// <summary>
 /// Handler for a material pick from the material list or the color picker. The material only
 /// reaches the selected slot when that slot's visual is a basic or architectural model, but the
 /// data file is saved either way.
 /// </summary>
 public void UpdateMaterialFavoriteSlot(Material mat)
 {
  if (Tutorial.OnTutorialTriggered != null)
  {
   Tutorial.OnTutorialTriggered(6);
  }

  
  if (favoriteComponent[slotPosData] != null)
  {
   creationManager.component = favoriteComponent[slotPosData];
  }

  if (transform.GetChild(slotPosData).childCount > 0)
  {
   if (transform.GetChild(slotPosData).GetChild(0).name.Contains("basic") || transform.GetChild(slotPosData).GetChild(0).name.Contains("architectural"))
   {
    transform.GetChild(slotPosData).GetChild(0).GetComponent<Renderer>().material = mat;
    materialName[slotPosData] = mat.name;
    favoriteMaterial[slotPosData] = mat;
    creationManager.material = favoriteMaterial[slotPosData];
    creationManager.materialAddress = "_materials/" + favoriteMaterial[slotPosData].name.Split('_')[1] + "/" + favoriteMaterial[slotPosData].name;
    // For these slots the limit follows the material.
    int tempItemLimit = UserInventoryManager.current.countItemLimit(mat.name);
    // In the layout built above, with the model first and the limit marker appended last, the
    // second child is the old marker, which is replaced by a new one below.
    if (transform.GetChild(slotPosData).childCount >= 2)
    {
     Destroy(transform.GetChild(slotPosData).GetChild(1).gameObject);
    }
    if (tempItemLimit >= 0)
    {
     Transform limitObj = Instantiate(limitImage, transform.GetChild(slotPosData), false);
     limitObj.SetAsLastSibling();
     EditorManager.current.UpdateLimitItem(tempItemLimit, limitObj);
    }

    if (transform.GetChild(slotPosData).childCount > 0)
    {
     if (ComponentTween == null || !ComponentTween.IsPlaying())
     {
      // Shakes the model rather than the slot, with a strength relative to the model's current
      // scale.
      ComponentTween = transform.GetChild(slotPosData).GetChild(0).DOShakeScale(0.5f, transform.GetChild(slotPosData).GetChild(0).localScale * 1.2f, 15, 50f, true);
     }
    }
   }
  }

  UpdateFavoriteSlotData();

  if (IsDeleteColorSwatch)
  {
   DeleteSwatches(false);
  }
 }

 /// <summary>
 /// Writes the four name arrays to the per-project slot file that initializeFavoriteSlot reads.
 /// </summary>
 void UpdateFavoriteSlotData()
 {
  FavoriteSlotData data = new FavoriteSlotData();
  data.materialName = materialName;
  data.componentName = componentName;
  data.prefabAddress = prefabAddress;
  data.categoryComponent = categoryComponent;
  string jsonData = JsonUtility.ToJson(data);
  File.WriteAllText(DataManager.current.saveDataPath + "slot/favoriteSlotData_" + projectID + ".txt", jsonData);
 }

 /// <summary>
 /// Raises componentCategory for a list change: type 1 gives basic unless the selected slot holds
 /// something neither basic nor architectural, type 2 gives customComponents, and any other type
 /// gives basic.
 /// </summary>
 public void updateMaterialList(int type)
 {
  string component = "basic";
  if (type == 1)
  {
   if (!componentName[slotPosData].Contains("basic") && !componentName[slotPosData].Contains("architectural"))
   {
    component = "customComponents";
   }
  }
  else if (type == 2)
  {
   component = "customComponents";
  }

  if (componentCategory != null)
  {
   componentCategory(component);
  }
 }

 [Header("Color Swatch (?)")]
 public List<ColorSwatch> ColorSwatches;
 public Transform ColorSwatchParent;
 public Transform ColorSwatchParentExtra;
 public GameObject ColorButtonPrefab;
 /// <summary>
 /// Capacity of the swatch row; past it, new colors overwrite existing swatches in turn.
 /// </summary>
 public int MaximumColorSwatch = 10;
 /// <summary>
 /// Next swatch to overwrite once the row is full; it wraps to 0 at MaximumColorSwatch and is not
 /// reset when swatches are deleted.
 /// </summary>
 int CurrentColorSwatchIndex = 0;

 string projectID;
 /// <summary>
 /// Set by DeleteSwatches; while it is true, Update watches for clicks outside the UI.
 /// </summary>
 bool IsDeleteColorSwatch = false;
 /// <summary>
 /// Adds the picker's current color as a swatch at the front of the row, then saves.
 /// </summary>
 public void AddColor()
 {
  // When the row is full, swatches are overwritten round-robin; with the maximum of 10, the 11th
  // color replaces list entry 0 and the 12th entry 1, each moved to the front.
  if (ColorSwatches.Count >= MaximumColorSwatch)
  {
   if (CurrentColorSwatchIndex >= MaximumColorSwatch)
   {
    CurrentColorSwatchIndex = 0;
   }
   ColorSwatches[CurrentColorSwatchIndex].SetImageColor(materialManager.ColorPicker.Color);
   ColorSwatches[CurrentColorSwatchIndex].transform.parent.SetAsFirstSibling();
   if (ColorSwatchParentExtra != null)
   {
    // ExtraColorSwatches is indexed in step with ColorSwatches, so it must have received a
    // matching entry whenever ColorSwatchParentExtra is set.
    ExtraColorSwatches[CurrentColorSwatchIndex].SetImageColor(materialManager.ColorPicker.Color);
    ExtraColorSwatches[CurrentColorSwatchIndex].transform.parent.SetAsFirstSibling();
   }
   CurrentColorSwatchIndex++;
  }
  else
  {
   GameObject tempColor = Instantiate(ColorButtonPrefab, ColorButtonPrefab.transform.position, ColorButtonPrefab.transform.rotation, ColorSwatchParent);
   ColorSwatch tempColorSwatch = tempColor.GetComponentInChildren<ColorSwatch>();
   tempColorSwatch.SetImageColor(materialManager.ColorPicker.Color);
   tempColor.transform.SetAsFirstSibling();
   tempColor.GetComponentInChildren<ColorSwatch>().favSlotManager = GetComponent<favoriteSlotManager>();
   tempColor.SetActive(true);
   ColorSwatches.Add(tempColorSwatch);

   // for Extra Panel Color Picker Swatch
   if (materialManager.ColorPickerExtra != null)
   {
    GameObject tempColorExtra = Instantiate(ColorButtonPrefab, ColorButtonPrefab.transform.position, ColorButtonPrefab.transform.rotation, ColorSwatchParentExtra);
    ColorSwatch tempColorSwatchExtra = tempColorExtra.GetComponentInChildren<ColorSwatch>();
    // The extra swatch also takes the main picker's color, so both rows show the same colors.
    tempColorSwatchExtra.SetImageColor(materialManager.ColorPicker.Color);
    tempColorSwatchExtra.IsExtra = true;
    tempColorExtra.transform.SetAsFirstSibling();
    tempColorExtra.GetComponentInChildren<ColorSwatch>().favSlotManager = GetComponent<favoriteSlotManager>();
    tempColorExtra.SetActive(true);
    ExtraColorSwatches.Add(tempColorSwatchExtra);

   }
  }

  SaveColorSwatch();
 }

 /// <summary>
 /// Turns the delete buttons on or off for every swatch in both rows.
 /// </summary>
 public void DeleteSwatches(bool active)
 {
  IsDeleteColorSwatch = active;
  for (int i = 0; i < ColorSwatches.Count; i++)
  {
   ColorSwatches[i].SetDeleteButton(active);

   if (ColorSwatchParentExtra != null)
   {
    ExtraColorSwatches[i].SetDeleteButton(active);
   }
  }
 }

 /// <summary>
 /// Removes the swatch and its partner at the same index in the other row, then saves; only the
 /// first match is removed.
 /// </summary>
 public void DeleteColorSwatch(ColorSwatch colorSwatch)
 {
  for (int i = 0; i < ColorSwatches.Count; i++)
  {
   if ((colorSwatch).Equals(ColorSwatches[i]))
   {
    ColorSwatches.RemoveAt(i);
    Destroy(colorSwatch.transform.parent.gameObject);

    if (ColorSwatchParentExtra != null)
    {
     Destroy(ExtraColorSwatches[i].transform.parent.gameObject);
     ExtraColorSwatches.RemoveAt(i);
    }
    SaveColorSwatch();
    break;
   }
  }
 }

 /// <summary>
 /// Counterpart for a swatch clicked in the extra row; the main list's count bounds the loop
 /// because the two lists share indexes.
 /// </summary>
 public void DeleteColorSwatchExtra(ColorSwatch colorSwatch)
 {
  for (int i = 0; i < ColorSwatches.Count; i++)
  {
   if ((colorSwatch).Equals(ExtraColorSwatches[i]))
   {
    ExtraColorSwatches.RemoveAt(i);
    Destroy(colorSwatch.transform.parent.gameObject);
    Destroy(ColorSwatches[i].transform.parent.gameObject);
    ColorSwatches.RemoveAt(i);
    SaveColorSwatch();
    break;
   }
  }
 }

 List<ColorSwatch> ExtraColorSwatches = new List<ColorSwatch>();
 /// <summary>
 /// Stores each color as r, g and b strings with seven decimals, so 0.5 becomes 0.5000000; alpha is
 /// not saved, and loading rebuilds each color with alpha 1.
 /// </summary>
 private void SaveColorSwatch()
 {
  ColorSwatchesData data = new ColorSwatchesData();
  for (int i = 0; i < ColorSwatches.Count; i++)
  {
   data.r.Add(ColorSwatches[i].ColorImage.color.r.ToString("0.0000000"));
   data.g.Add(ColorSwatches[i].ColorImage.color.g.ToString("0.0000000"));
   data.b.Add(ColorSwatches[i].ColorImage.color.b.ToString("0.0000000"));
  }

  string jsonData = JsonUtility.ToJson(data);
  File.WriteAllText(DataManager.current.saveDataPath + "savedColorSwatches" + projectID + ".txt", jsonData);
 }

 Transform limitImage;
 /// <summary>
 /// Reads the saved swatch file and replays each color through the same add-or-overwrite rule as
 /// AddColor, without saving again; if the file is missing, the row is left as it is.
 /// </summary>
 IEnumerator LoadColorSwatch()
 {
  var getFavSaveJsonData = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath + "savedColorSwatches" + projectID + ".txt"));
  yield return getFavSaveJsonData;
  if (string.IsNullOrEmpty(getFavSaveJsonData.error))
  {
   ColorSwatchesData data = new ColorSwatchesData();
   data = JsonUtility.FromJson<ColorSwatchesData>(getFavSaveJsonData.text);
   for (int i = 0; i < data.r.Count; i++)
   {
    Color selectedColor = new Color(float.Parse(data.r[i]), float.Parse(data.g[i]), float.Parse(data.b[i]));
    if (ColorSwatches.Count >= MaximumColorSwatch)
    {
     if (CurrentColorSwatchIndex >= MaximumColorSwatch)
     {
      CurrentColorSwatchIndex = 0;
     }
     ColorSwatches[CurrentColorSwatchIndex].SetImageColor(selectedColor);
     ColorSwatches[CurrentColorSwatchIndex].transform.parent.SetAsFirstSibling();

     if (ColorSwatchParentExtra != null)
     {
      ExtraColorSwatches[CurrentColorSwatchIndex].SetImageColor(selectedColor);
      ExtraColorSwatches[CurrentColorSwatchIndex].transform.parent.SetAsFirstSibling();
     }
     CurrentColorSwatchIndex++;
    }
    else
    {
     GameObject tempColor = Instantiate(ColorButtonPrefab, ColorButtonPrefab.transform.position, ColorButtonPrefab.transform.rotation, ColorSwatchParent);
     ColorSwatch tempColorSwatch = tempColor.GetComponentInChildren<ColorSwatch>();
     tempColorSwatch.SetImageColor(selectedColor);
     tempColor.transform.SetAsFirstSibling();
     tempColor.GetComponentInChildren<ColorSwatch>().favSlotManager = GetComponent<favoriteSlotManager>();
     tempColor.SetActive(true);
     ColorSwatches.Add(tempColorSwatch);

     if (ColorSwatchParentExtra != null)
     {
      GameObject tempColorExtra = Instantiate(ColorButtonPrefab, ColorButtonPrefab.transform.position, ColorButtonPrefab.transform.rotation, ColorSwatchParentExtra);
      ColorSwatch tempColorSwatchExtra = tempColorExtra.GetComponentInChildren<ColorSwatch>();
      tempColorSwatchExtra.SetImageColor(selectedColor);
      tempColorSwatchExtra.IsExtra = true;
      tempColorExtra.transform.SetAsFirstSibling();
      tempColorExtra.GetComponentInChildren<ColorSwatch>().favSlotManager = GetComponent<favoriteSlotManager>();
      tempColorExtra.SetActive(true);
      ExtraColorSwatches.Add(tempColorSwatchExtra);
     }
    }
   }
  }
 }

 /// <summary>
 /// Refreshes limit markers after an inventory change, then shows the status text if one is given.
 /// An item not in _listInventoryItem updates no markers. Matching uses Contains, so an item whose
 /// name appears inside another name updates both.
 /// </summary>
 public void updateContainerLimit(string itemName, string status)
 {
  int itemIndex = UserInventoryManager.current._listInventoryItem.IndexOf(itemName);
  if (itemIndex >= 0)
  {
   // A name with fewer than four underscore fields counts as a material: the material list, its
   // extra panel and any slot whose material name contains it are updated. Longer names are
   // matched against slot names and component buttons.
   if (itemName.Split('_').Length < 4)
   {
    if (materialManager.materialContainer.childCount > 0)
    {
     for (int i = 0; i < materialManager.materialContainer.childCount; i++)
     {
      if (materialManager.materialContainer.GetChild(i).name.Contains(itemName))
      {
       EditorManager.current.UpdateLimitItem(UserInventoryManager.current._limitInventoryItem[itemIndex], materialManager.materialContainer.GetChild(i));
       // ExtraPanel is indexed by the same i, so it must list materials in the same order as
       // materialContainer.
       if (materialManager.ExtraPanel != null)
       {
        EditorManager.current.UpdateLimitItem(UserInventoryManager.current._limitInventoryItem[itemIndex], materialManager.ExtraPanel.GetChild(i));
       }
      }
     }
    }
    for (int i = 0; i < transform.childCount; i++)
    {
     if (materialName[i].Contains(itemName))
     {
      EditorManager.current.UpdateLimitItem(UserInventoryManager.current._limitInventoryItem[itemIndex], transform.GetChild(i));
     }
    }
   }
   else
   {
    for (int i = 0; i < transform.childCount; i++)
    {
     if (transform.GetChild(i).name.Contains(itemName))
     {
      EditorManager.current.UpdateLimitItem(UserInventoryManager.current._limitInventoryItem[itemIndex], transform.GetChild(i));
     }
    }

    for (int i = 0; i < componentsManager.componentsContainer.childCount; i++)
    {
     if (componentsManager.componentsContainer.GetChild(i).name.Contains(itemName))
     {
      EditorManager.current.UpdateLimitItem(UserInventoryManager.current._limitInventoryItem[itemIndex], componentsManager.componentsContainer.GetChild(i));
     }
    }
   }
  }

  // Any non-empty status opens the message view, child 1 of panelStore.
  if (!string.IsNullOrEmpty(status))
  {
   panelStore.SetActive(true);
   panelStore.transform.GetChild(1).gameObject.SetActive(true);
   panelStore.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = status;
  }
}
}
