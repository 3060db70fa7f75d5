/*
 * Drives the material selector panel. It loads material buttons for a category from asset bundles
 * on disk, tracks the selected material, builds materials from colour pickers, and shows the
 * property panel group for the active component category. LoadMaterials and ToggleMobilePanel are
 * the entry points: both start PopulateAssetBundleMaterialButtons unless a load is already
 * running, move the highlight, and call OpenCustomPropertiesBar. Start subscribes to category,
 * trigger and colour events, and OnDestroy removes the same handlers. The loadingMaterial,
 * materialCategory, materialSelected and cached matBundle fields are shared across these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Firebase.Auth;
using UnityEngine.UI;
using UnityEngine.Networking;

public class MaterialManager : MonoBehaviour
{
    public Animator anim;
    CreationManager creationManager;
    public favoriteSlotManager favSlotManager;
    /// <summary>
    /// Mirrors the animator's "isOpen" bool; ToggleOpenMatSelector, ClosePanel and
    /// ToggleMobilePanel keep the two in step.
    /// </summary>
    public bool isThisOpen;
    public Transform materialContainer;
    public Transform colorContainer;
    /// <summary>
    /// Set to the first material loaded if none is chosen yet, and replaced by each colour picked.
    /// </summary>
    public Material materialSelected;
    public Transform[] basicGeometryProperties, customComponentsProperties, mechanicalComponentsProperties, switchComponentsProperties,colorPickerComponentsProperties;
    public Transform defaultMessage;
    public RectTransform HighlightIndicator;
    /// <summary>
    /// Indexes 0, 1 and 2 are the highlight positions for "bricks", "colors" and "colorpicker", so
    /// at least three entries are needed.
    /// </summary>
    public Vector2[] HighlightPos;

    public CUIColorPicker ColorPicker;
    public Shader ColorPickerShader;
    public delegate void ColorPicked(Material mat);
    /// <summary>
    /// Invoked with each material built by UseColorPicker; it is skipped when no handler is
    /// attached.
    /// </summary>
    public ColorPicked OnColorPicked;

    void OnDestroy()
    {
        ComponentsManager.componentCategory -= OpenCustomPropertiesBar;
        ComponentInvoker.componentIsTriggered -= SpecificComponentIsTriggered;
        favoriteSlotManager.componentCategory -= OpenCustomPropertiesBar;
        ColorPicker.OnColorSelected -= UseColorPicker;
        // ColorPickerExtra is optional, so its handler is only removed when it is assigned,
        // matching the subscription in Start.
        if (ColorPickerExtra != null)
        {
            ColorPickerExtra.OnColorSelected -= UseColorPicker;
        }
    }

    public Transform limitImage;
    [Header("Double")]
    public Transform ExtraPanel;
    public CUIColorPicker ColorPickerExtra;
    void Start()
    {
        // This replaces any inspector value; the loaded prefab is cloned onto buttons of materials
        // that have an inventory limit.
        limitImage = Resources.Load<Transform>("LimitMaterial");

        materialCategory = "bricks";
        creationManager = FindObjectOfType<CreationManager>();
        ComponentsManager.componentCategory += OpenCustomPropertiesBar;
        ComponentInvoker.componentIsTriggered += SpecificComponentIsTriggered;
        favoriteSlotManager.componentCategory += OpenCustomPropertiesBar;
        ColorPicker.OnColorSelected += UseColorPicker;
        if (ColorPickerExtra != null)
        {
            ColorPickerExtra.OnColorSelected += UseColorPicker;
        }
    }

    public void LoadMaterials(string category)
    {
        // "colorpicker" only hides the material list. Other categories load buttons unless a load
        // is already running, in which case the request is dropped rather than queued, though the
        // highlight and property bar still change.
        if (category == "colorpicker")
        {
            materialContainer.gameObject.SetActive(false);
            HighlightIndicator.anchoredPosition = HighlightPos[2];
        }
        else
        {
            materialContainer.gameObject.SetActive(true);

            if (!loadingMaterial)
                StartCoroutine(PopulateAssetBundleMaterialButtons(category));

            // Categories other than "bricks" and "colors" leave the highlight where it was.
            if (category == "bricks")
                HighlightIndicator.anchoredPosition = HighlightPos[0];
            else if (category == "colors")
                HighlightIndicator.anchoredPosition = HighlightPos[1];
        }
        OpenCustomPropertiesBar(category);
    }

    public void initializeMaterial()
    {
        // Loading only happens while the container is empty, so repeated calls after the first
        // load do nothing.
        if (materialContainer.childCount == 0)
        {
            StartCoroutine(PopulateAssetBundleMaterialButtons("bricks"));
        }
    }

    public string materialCategory;
    public AssetBundle matBundle;
    public bool loadingMaterial = false;
    /// <summary>
    /// Clears both button panels, loads the category's button bundle, and makes sure the shared
    /// materials bundle is loaded. Then, for each button asset whose name matches the category, it
    /// instantiates a button carrying a MaterialInvoker and assigns the material of the same name.
    /// Each load is awaited with yield, so the work spreads over several frames.
    /// </summary>
    public IEnumerator PopulateAssetBundleMaterialButtons(string category)
    {
        materialCategory = category;
        loadingMaterial = true;

        if (materialContainer.transform.childCount != 0)
        {
            // Destroy is deferred until the end of the frame, so destroying children while
            // iterating over them does not disturb the loop.
            foreach (Transform child in materialContainer.transform) GameObject.Destroy(child.gameObject);
        }

        if (ExtraPanel != null && ExtraPanel.transform.childCount != 0)
        {
            foreach (Transform child in ExtraPanel.transform) GameObject.Destroy(child.gameObject);
        }

        // Example: category "bricks" reads saveDataPath + pathPlatform +
        // "/materials/button/bricks.drameren" as an escaped file URI.
        WWW wwwAssetBundle = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath + DataManager.current.pathPlatform + "/" + "materials/button/" + category + ".drameren"));
        yield return wwwAssetBundle;
        if (string.IsNullOrEmpty(wwwAssetBundle.error))
        {
            AssetBundle bundle = wwwAssetBundle.assetBundle;
            AssetBundleRequest requestButton = bundle.LoadAllAssetsAsync();
            yield return requestButton;

            // The materials bundle is loaded only once and then reused. If that load fails,
            // matBundle stays null, the loop below adds no buttons, and the next call tries again.
            if (matBundle == null)
            {
                WWW wwwMaterial = new WWW(Uri.EscapeUriString("file://" + DataManager.current.saveDataPath + DataManager.current.pathPlatform + "/materials.drameren"));
                yield return wwwMaterial;
                if (string.IsNullOrEmpty(wwwMaterial.error))
                {
                    matBundle = wwwMaterial.assetBundle;
                }
                else
                {
                    print("error");
                }
                wwwMaterial.Dispose();
            }

            for (int i = 0; matBundle != null && i < requestButton.allAssets.Length; i++)
            {
                // The category must appear between underscores in the asset name, so "bricks"
                // matches "_bricks_" but not "_bricksred_".
                if (requestButton.allAssets[i].name.Contains("_" + category + "_"))
                {
                    // A value of -1 means no limit is known. A limit badge is added only for 0 or
                    // more, and at 0 the button is dimmed to alpha 125.
                    int matLimit = -1;
                    if (UserInventoryManager.current != null)
                    {
                        matLimit = UserInventoryManager.current.countItemLimit(requestButton.allAssets[i].name);
                    }
                    GameObject button = Instantiate(requestButton.allAssets[i] as GameObject);
                    button.name = requestButton.allAssets[i].name;
                    button.transform.SetParent(materialContainer);
                    button.transform.localPosition = Vector3.zero;
                    button.transform.localScale = Vector3.one * 0.9f;
                    button.gameObject.AddComponent<MaterialInvoker>();

                    //search material
                    AssetBundleRequest requestMaterial = matBundle.LoadAssetAsync(requestButton.allAssets[i].name);
                    yield return requestMaterial;
                    // The material is looked up by the button asset's exact name, so each button
                    // and its material must share that name.
                    button.gameObject.GetComponent<MaterialInvoker>().material = requestMaterial.asset as Material;
                    if (materialSelected == null)
                    {
                        materialSelected = requestMaterial.asset as Material;
                    }

                    if (UserInventoryManager.current != null && matLimit >= 0)
                    {
                        // Passing false keeps the badge's local layout relative to the button
                        // instead of its prefab world position.
                        Transform child = Instantiate(limitImage, button.transform,false);
                        EditorManager.current.UpdateLimitItem(matLimit, child);
                        if (matLimit == 0 && button.GetComponent<Image>()!=null)
                        {
                            button.GetComponent<Image>().color = new Color32(255, 255, 255, 125);
                        }
                    }
                    // The extra panel gets a duplicate button with the same material and badge,
                    // but it is not dimmed at a limit of 0.
                    if (ExtraPanel != null)
                    {
                        GameObject extraButton = Instantiate(requestButton.allAssets[i] as GameObject);
                        extraButton.name = requestButton.allAssets[i].name;
                        extraButton.transform.SetParent(ExtraPanel);
                        extraButton.transform.localPosition = Vector3.zero;
                        extraButton.transform.localScale = Vector3.one * 0.9f;
                        extraButton.gameObject.AddComponent<MaterialInvoker>();
                        extraButton.gameObject.GetComponent<MaterialInvoker>().material = requestMaterial.asset as Material;
                        if (materialSelected == null)
                        {
                            materialSelected = requestMaterial.asset as Material;
                        }
                        if (UserInventoryManager.current != null && matLimit >= 0)
                        {
                            Transform child = Instantiate(limitImage, extraButton.transform,false);
                            EditorManager.current.UpdateLimitItem(matLimit, child);
                        }
                    }
                }
            }
            // Unload(false) releases the button bundle while keeping the already instantiated
            // buttons; matBundle stays loaded for later calls.
            bundle.Unload(false);
        }
        else
        {
            print("data not found");
        }

        wwwAssetBundle.Dispose();
        // Cleared on both the success and the error path, so the next category request can start.
        loadingMaterial = false;

        // Frees assets no longer referenced, such as those from the previous category's destroyed
        // buttons.
        Resources.UnloadUnusedAssets();
    }

    public void ToggleOpenMatSelector()
    {
        isThisOpen = !isThisOpen;
        anim.SetBool("isOpen", isThisOpen);
    }

    /// <summary>
    /// Each branch shows exactly one of the four property groups and hides the other three, and any
    /// unrecognised category falls through to the basic geometry group. Only the "colorpicker"
    /// check ignores case, and it also opens the selector if it is closed.
    /// </summary>
    void OpenCustomPropertiesBar(string category)
    {
        if (category == "customComponents")
        {
            foreach (Transform pl in basicGeometryProperties)
            {
                pl.gameObject.SetActive(false);
            }
            foreach (Transform pl in mechanicalComponentsProperties)
            {
                pl.gameObject.SetActive(false);
            }
            foreach (Transform pl in colorPickerComponentsProperties)
            {
                pl.gameObject.SetActive(false);
            }
            foreach (Transform pl in customComponentsProperties)
            {
                pl.gameObject.SetActive(true);
            }
        }
        else if (category == "mechanical")
        {
            foreach (Transform pl in customComponentsProperties)
            {
                pl.gameObject.SetActive(false);
            }
            foreach (Transform pl in basicGeometryProperties)
            {
                pl.gameObject.SetActive(false);
            }
            foreach (Transform pl in colorPickerComponentsProperties)
            {
                pl.gameObject.SetActive(false);
            }
            foreach (Transform pl in mechanicalComponentsProperties)
            {
                pl.gameObject.SetActive(true);
            }
        }
        else if (category.ToLower() == "colorpicker")
        {
            foreach (Transform pl in customComponentsProperties)
            {
                pl.gameObject.SetActive(false);
            }
            foreach (Transform pl in mechanicalComponentsProperties)
            {
                pl.gameObject.SetActive(false);
            }
            foreach (Transform pl in basicGeometryProperties)
            {
                pl.gameObject.SetActive(false);
            }
            foreach (Transform pl in colorPickerComponentsProperties)
            {
                pl.gameObject.SetActive(true);
            }
            if (!isThisOpen)
            {
                ToggleOpenMatSelector();
            }
        }
        else
        {
            foreach (Transform pl in customComponentsProperties)
            {
                pl.gameObject.SetActive(false);
            }
            foreach (Transform pl in mechanicalComponentsProperties)
            {
                pl.gameObject.SetActive(false);
            }
            foreach (Transform pl in colorPickerComponentsProperties)
            {
                pl.gameObject.SetActive(false);
            }
            foreach (Transform pl in basicGeometryProperties)
            {
                pl.gameObject.SetActive(true);
            }
        }
    }

    public void UseColorPicker(Color color, bool isExtra)
    {
        // Falls back to the built-in "Standard" shader when no picker shader is assigned.
        Shader shader = ColorPickerShader;
        if(ColorPickerShader==null)
            shader = Shader.Find("Standard");

        Material newMat = new Material(shader);
        // Example: the colour (1, 0.5, 0) gives the name "11_colors_picked_1_0.5_0", using the
        // default float formatting.
        newMat.name = "11_colors_picked_" + color.r + "_" + color.g + "_" + color.b;
        newMat.SetColor("_Color", color);
        // Sets _Glossiness to 0; on the Standard shader this gives a fully rough surface.
        newMat.SetFloat("_Glossiness", 0f);
        materialSelected = newMat;

        // Copies the colour onto the other picker, so both pickers show the same colour whichever
        // one raised the event.
        if (isExtra)
            ColorPicker.SetColorOnly(color);
        else if (ColorPickerExtra != null)
            ColorPickerExtra.SetColorOnly(color);

        if (OnColorPicked != null)
        {
            OnColorPicked(newMat);
        }
    }

    private void SpecificComponentIsTriggered(string compName, string tag)
    {
        GameObject nameObj = GameObject.Find("NameOfComponent");
        // Splits the name on underscores, takes the fourth segment, turns hyphens into spaces and
        // uppercases it. For example, "a_b_c_steel-gear" shows "STEEL GEAR". The name needs at
        // least four segments, and the scene needs an object named "NameOfComponent" with a
        // TextMeshProUGUI.
        nameObj.GetComponent<TextMeshProUGUI>().text = compName.Split("_"[0])[3].Replace("-", " ").ToUpper();
    }

    public void ToggleSwitchContainer()
    {

    }

    public void ClosePanel()
    {
        if (isThisOpen)
        {
            ToggleOpenMatSelector();
        }
    }

    string CurrentOpenedPanel = string.Empty;
    /// <summary>
    /// Three cases: when closed, it opens on the category; when open on the same category, it
    /// closes; when open on another category, it switches through LoadMaterials without closing.
    /// Unlike LoadMaterials, the first case also shows or hides the ColorPicker object.
    /// </summary>
    public void ToggleMobilePanel(string category)
    {
        if (!isThisOpen)
        {
            if (category == "colorpicker")
            {
                materialContainer.gameObject.SetActive(false);
                ColorPicker.gameObject.SetActive(true);
                HighlightIndicator.anchoredPosition = HighlightPos[2];
            }
            else
            {
                materialContainer.gameObject.SetActive(true);
                ColorPicker.gameObject.SetActive(false);

                if (!loadingMaterial)
                    StartCoroutine(PopulateAssetBundleMaterialButtons(category));

                if (category == "bricks")
                    HighlightIndicator.anchoredPosition = HighlightPos[0];
                else if (category == "colors")
                    HighlightIndicator.anchoredPosition = HighlightPos[1];
            }

            // The flag is set directly rather than toggled, so the animator is always driven to
            // open here.
            isThisOpen = true;
            anim.SetBool("isOpen", isThisOpen);
            CurrentOpenedPanel = category;
            // This runs after isThisOpen is true, so the "colorpicker" branch of
            // OpenCustomPropertiesBar does not toggle the panel closed again.
            OpenCustomPropertiesBar(category);
        }
        else if (CurrentOpenedPanel == category)
        {
            isThisOpen = false;
            anim.SetBool("isOpen", isThisOpen);
            CurrentOpenedPanel = string.Empty;
        }
        else
        {
            CurrentOpenedPanel = category;
            // LoadMaterials does not change the ColorPicker object's active state, so switching
            // categories while open leaves it as it was.
            LoadMaterials(category);
        }
    }
}
