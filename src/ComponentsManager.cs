/*
 * Fills the component drawer with buttons loaded from local asset bundles, one bundle per
 * category, and slides the drawer in and out with DOTween. It also lets the user pick a scene
 * object or material to reselect its button or colour. LoadComponents, showPanel and
 * LoadObjectPicked all lead into PopulateBasicButtonComponents, which sets loadingComponent while
 * it runs so callers can skip or wait. Choosing architectural also appends furnitures, which loads
 * afterwards without clearing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class ComponentsManager : MonoBehaviour,ISelectHandler
{
    public Transform downloadStatus;
    public Transform itemLimit;
    public delegate void ComponentDelegate(string category);
    /// <summary>
    /// Raised from LoadComponents: with basic for categories containing basic or architectural, and
    /// with customComponents for any other category.
    /// </summary>
    public static event ComponentDelegate componentCategory;
    Animator anim;
    public bool isThisOpen;
    public CreationManager creationManager;
    public MaterialManager materialManager;
    public favoriteSlotManager favSlotManager;
    public Transform componentsContainer;
    public GameObject componentParent;
    public string categoryComponent;
    Vector3 selectedIndicatorPosition;
    public bool loadingComponent;
    public Animator uiDrawerAnim;
    public Toggle ObjectPickerToggle;
    public Toggle ColorPickerToggle;
    float sizeComponent;
    public  GameObject[] ShowHideObjects;
    public Vector2 ShowPanelPosition;
    public Vector2 HidePanelPosition;
    public RectTransform AnimatedPanel;
    bool ShowingPanel;
    bool initializedComponent;
    string lastStateComponent;
    Transform limitImage;

    public Object[] buttonAssets;
    // Start is called before the first frame update
    bool tablet = true;
    void Start()
    {
        limitImage = Resources.Load<Transform>("Limit");
        // TabletDetector is skipped in the macOS editor, where tablet keeps its default true. In
        // testing mode the editor's canvas choice overrides both.
        if (Application.platform != RuntimePlatform.OSXEditor) { tablet = TabletDetector.TabletDevice(); };
        categoryComponent = "basicgeometry";
        materialManager = FindObjectOfType<MaterialManager>();
        creationManager = FindObjectOfType<CreationManager>();
        favSlotManager = FindObjectOfType<favoriteSlotManager>();
        EditorManager editor = FindObjectOfType<EditorManager>();
        if (editor.testing)
        {
            tablet = !editor.IsMobileCanvas;
        }
        
    }
    public void ToggleOpenMatSelector()
    {
        isThisOpen = !isThisOpen;
        componentParent.SetActive(isThisOpen);
    }
    public void LoadComponents(string category)
    {
        initializedComponent = true;
        if (loadingComponent == false)
        {
            categoryComponent = category;
            StartCoroutine(PopulateBasicButtonComponents(category));
            if (componentCategory !=null)
            {
                if(!category.Contains("basic") && !category.Contains("architectural"))
                {
                    componentCategory.Invoke("customComponents");
                }
                else
                {
                    componentCategory.Invoke("basic");
                }
            }

            // Relies on the click that called this leaving a selected UI object. The indicator is
            // parented to it and placed 35.5 units below its pivot.
            UIReuseableAssets.current.selectedIndicator.transform.SetParent(EventSystem.current.currentSelectedGameObject.transform);
            UIReuseableAssets.current.selectedIndicator.transform.localPosition = new Vector3(0, -35.5f,0);
        }
    }
    public IEnumerator PopulateBasicButtonComponents(string category)
    {
        initializedComponent = true;
        int componentCount = 0;
        // furnitures is the only category that keeps existing buttons, so it is appended after
        // whatever is already in the container.
        if (category != "furnitures")
        {
            if (componentsContainer.transform.childCount != 0)
            {
                foreach (Transform child in componentsContainer.transform)
                {
                    Destroy(child.gameObject);
                }
            }

        }
        else if (category == "furnitures")
        {
            componentCount = componentsContainer.childCount;

        }

        loadingComponent = true;
        // Bundle files sit under saveDataPath plus pathPlatform in a button folder, one .drameren
        // file per category. A missing file yields an error and only the log below.
        WWW wwwComponentAsset = new WWW(System.Uri.EscapeUriString(@"file://" + DataManager.current.saveDataPath + DataManager.current.pathPlatform+"/button/" + category + ".drameren"));
        yield return wwwComponentAsset;
        if (string.IsNullOrEmpty(wwwComponentAsset.error))
        {
            var bundleComp = wwwComponentAsset.assetBundle;
            var requestButtonCOmponent = bundleComp.LoadAllAssetsAsync();
            yield return requestButtonCOmponent;

            buttonAssets = requestButtonCOmponent.allAssets;

            if (category == "furnitures")
            {
                componentCount += requestButtonCOmponent.allAssets.Length;
            }
            else
            {
                componentCount = requestButtonCOmponent.allAssets.Length;
            }

            string userid = string.Empty;
            if (Backend.Instance != null)
            {
                if (Backend.Instance.CurrentUser != null)
                {
                    userid = Backend.Instance.CurrentUser.UserId;

                }
            }

            for (int i = 0; i < requestButtonCOmponent.allAssets.Length; i++)
            {

                // The two named items are hidden unless the signed-in user has the specific id
                // checked here or the editor is in testing mode.
                if ((requestButtonCOmponent.allAssets[i].name.Contains("space_01_daedalus-rocket") || requestButtonCOmponent.allAssets[i].name.Contains("space_01_mars-rover")) && (userid != "TESTER_USER_ID" && !EditorManager.current.testing))
                {
                    continue;
                }
                GameObject btn = Instantiate(requestButtonCOmponent.allAssets[i] as GameObject);
                btn.name = requestButtonCOmponent.allAssets[i].name;
                btn.gameObject.AddComponent<ComponentInvoker>();
                btn.transform.SetParent(componentsContainer);
                btn.transform.localPosition = Vector3.zero;
                btn.transform.localScale = Vector3.one;

                if (btn.transform.childCount > 0)
                {
                    if (btn.name.Contains("basic") || btn.name.Contains("architectural"))
                    {
                        // Thumbnails of basic and architectural items take the currently selected
                        // material on their first child's renderer.
                        if (materialManager.materialSelected != null)
                        {
                            btn.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = materialManager.materialSelected;
                        }
                    }
                }
                if (!btn.name.Contains("basic") && !btn.name.Contains("architectural"))
                {

                    // For other items, no local file at category/name.drameren under the same save
                    // path means the model is not on disk, so a downloadStatus marker is added as
                    // a child.
                    if (!System.IO.File.Exists(DataManager.current.saveDataPath + DataManager.current.pathPlatform + "/" + category + "/" + btn.transform.name + ".drameren"))
                    {
                        Instantiate(downloadStatus, btn.transform.position, Quaternion.identity, btn.transform);
                    }

                }

                if (UserInventoryManager.current != null)
                {
                    int countLimit = UserInventoryManager.current.countItemLimit(btn.name);

                    // A negative count adds no badge. Zero or more adds the Limit prefab and
                    // passes the count and button to EditorManager.UpdateLimitItem. The badge is
                    // then moved last so it draws over the button.
                    if (countLimit >= 0)
                    {
                        Transform limitObject = Instantiate(this.limitImage, btn.transform, false);
                        EditorManager.current.UpdateLimitItem(countLimit, btn.transform);
                        limitObject.SetAsLastSibling();
                    }
                }

            }

            // Unload(false) releases the bundle but keeps the loaded assets the new buttons use.
            // Resources.UnloadUnusedAssets below frees those no longer referenced.
            bundleComp.Unload(false);
        }
        else
        {
            Debug.Log("data not found");
        }

        wwwComponentAsset.Dispose();
        loadingComponent = false;
        Resources.UnloadUnusedAssets();

        if (category == "architectural")
        {

            // The nested coroutine sets loadingComponent back to true before its first yield.
            // Anything waiting on the flag, such as LoadObjectPicked, therefore also waits for the
            // furniture buttons.
            StartCoroutine(PopulateBasicButtonComponents("furnitures"));
        }
    }
    public void OnSelect(BaseEventData eventData)
    {
        UIReuseableAssets.current.selectedIndicator.transform.position = transform.position;

    }
    public void showPanel() {
        // Loads the current category only before any LoadComponents call and while the container
        // is empty.
        if (!initializedComponent && componentsContainer.childCount ==0)
        {
            StartCoroutine(PopulateBasicButtonComponents(categoryComponent));
        }

        ShowHidePanels(true);
        if (Tutorial.OnTutorialTriggered != null)
        {
            Tutorial.OnTutorialTriggered.Invoke(2);
        }

        // Closing the material panel leaves this drawer as the only open one.
        materialManager.ClosePanel();
    }
    public void LoadDefaultMaterial()
    {
        if(materialManager.materialContainer.childCount == 0)
        {
            StartCoroutine(materialManager.PopulateAssetBundleMaterialButtons(materialManager.materialCategory));
        }
    }
    public void LoadDefaultItemCategory()
    {
        if (componentsContainer.childCount == 0)
        {
            StartCoroutine(PopulateBasicButtonComponents(categoryComponent));
        }
    }
    public void closePanel() {
        if (ShowingPanel)
        {
            ShowHidePanels(false);
        }
    }

    public void hidePanel() {
        if (ShowingPanel)
        {
            ShowHidePanels(false);

        }
    }

    public void TogglePanel(bool toggle)
    {
        ShowHidePanels(toggle);
        if (toggle)
        {
            materialManager.ClosePanel();

        }
    }

    public void ShowHidePanels(bool active)
    {
        ShowingPanel = active;
        Vector2 target;
        // Panel contents are turned on before the slide-in starts, so they show while it moves. On
        // hide they are turned off straight away, not after the 0.5 s slide-out.
        if (active)
        {
            target = ShowPanelPosition;
            foreach(GameObject childPanel in ShowHideObjects)
            {
                childPanel.SetActive(true);
            }
        }
        else
        {
            target = HidePanelPosition;

        }
        AnimatedPanel.DOAnchorPos(target, 0.5f).SetEase(Ease.OutQuad);
        if (!active)
        {
            foreach (GameObject childPanel in ShowHideObjects)
            {
                childPanel.SetActive(active);
            }
        }

    }

    public void MaterialPick(Material mat)
    {
        // Only materials whose name contains colors_picked push their _Color into the colour
        // picker and the optional second picker. Every picked material updates the favourite slot
        // and turns the colour picker toggle off.
        if (mat.name.Contains("colors_picked"))
        {
            materialManager.ColorPicker.SelectColor(mat.GetColor("_Color"));
            if (materialManager.ColorPickerExtra != null)
            {
                materialManager.ColorPickerExtra.SelectColor(mat.GetColor("_Color"));
            }
        }
        favSlotManager.UpdateMaterialFavoriteSlot(mat);
        ColorPickerToggle.isOn = false;
    }

    public void ObjectPick(GameObject obj)
    {
        StartCoroutine(LoadObjectPicked(obj));
    }

    IEnumerator LoadObjectPicked(GameObject obj)
    {
        string objName= obj.name;
        // Names are split on underscores and must have at least four parts. For a name like
        // a_b_c_d_e the category is b, and the button prefix searched for below is a_b_c_d.
        string category = objName.Split('_')[1];
        if (objName.Contains("basic") || objName.Contains("architectural"))
        {
            materialManager.materialSelected = obj.GetComponent<Renderer>().sharedMaterial;
            materialManager.materialSelected.name = materialManager.materialSelected.name.Replace(" (Instance)",string.Empty);
        }
        // If a load is already running, none is started here; the loop below just waits for that
        // load to finish.
        if (!loadingComponent)
        {
            categoryComponent = category;
            StartCoroutine(PopulateBasicButtonComponents(category));

        }

        while (loadingComponent)
        {
            yield return null;
        }
        for (int i = 0; i < componentsContainer.childCount; i++)
        {

            string tempObjName = objName.Split('_')[0] + "_" + objName.Split('_')[1] + "_" + objName.Split('_')[2] + "_" +objName.Split('_')[3];
            // The first button whose name contains the prefix is invoked as if clicked, and the
            // search stops there.
            if (componentsContainer.GetChild(i).name.Contains(tempObjName))
            {
                ComponentInvoker componentInvoker = componentsContainer.GetChild(i).GetComponent<ComponentInvoker>();
                if (componentInvoker != null)
                {
                    componentInvoker.InvokeComponent();
                }

                creationManager.CreationModeSelector("create");
                ObjectPickerToggle.isOn = false;

                break;

            }
        }
    }



}
