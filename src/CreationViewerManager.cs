/*
 * Prepares the creation viewer scene. Awake keeps one of two canvas layouts and destroys the
 * other. Start shows the loading panel, loads the room through EditorManager when DataManager is
 * in single mode, waits for that load to finish, switches AR mode, then starts GetAllAsset.
 * GetAllAsset fetches the platform's asset bundle manifest, falling back to the copy cached under
 * saveDataPath, and downloads selected bundles and their .manifest files into that cache.
 * pathPlatform is set in Start and must be set before GetAllAsset runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DigitalRuby.Tween;

public class CreationViewerManager : MonoBehaviour
{
    public GameObject loadingPanel;
    public Animator LoadingAnimator;
    private EditorManager editorManager;
    public RectTransform PhysicsToggler;
    public GameObject[] canvasMode;
    /// <summary>
    /// GetAllAsset uses this both as the cache folder name and as the file name of the manifest
    /// bundle.
    /// </summary>
    private string pathPlatform = "";
    bool tablet = true;

    void Awake()
    {
        if (Application.platform != RuntimePlatform.OSXEditor)
        {
            tablet = TabletDetector.TabletDevice();
        }

        //check test bool. fix for IOS to android testing
        EditorManager editorManager = FindObjectOfType<EditorManager>();
        if (editorManager.testing)
        {
            tablet = !editorManager.IsMobileCanvas;
        }
        tablet = true;
        // When tablet is true canvasMode[0] is kept, otherwise canvasMode[1]; the unused layout is
        // destroyed rather than hidden, so only one remains in the scene.
        if (tablet)
        {
            canvasMode[0].SetActive(true);
            Destroy(canvasMode[1].gameObject);
        }
        else
        {
            canvasMode[1].SetActive(true);
            Destroy(canvasMode[0].gameObject);
        }
    }

    IEnumerator Start()
    {
        RecordManager recordManager = FindObjectOfType<RecordManager>();
        recordManager.UIState(false);

        LoadingAnimator.Play(GameStatic.LoadingType);

        DataManager.current.isOffline = GameStatic.IsOffline;
        DataManager.current.onPlay = true;
        pathPlatform = DataManager.current.pathPlatform;
        editorManager = FindObjectOfType<EditorManager>();

        loadingPanel.SetActive(true);
        Image overlay = loadingPanel.GetComponent<Image>();

        // Animates only the overlay's alpha, from 1 to 0.75 over one second with quadratic
        // ease-out, rebuilding the colour each step so RGB stays unchanged.
        TweenFactory.Tween(overlay.color.a, 1, 0.75f, 1, TweenScaleFunctions.QuadraticEaseOut, (t) =>
        {
            overlay.color = new Color(overlay.color.r, overlay.color.g, overlay.color.b, t.CurrentValue);
        });

        loadingPanel.SetActive(true);
        LoadingAnimator.Play(GameStatic.LoadingType);
        DataManager.current.onPlay = false;

        Debug.Log("loading data true");
        // Set before LoadGame because the loop below polls this flag every frame; the coroutine
        // moves on only once EditorManager clears it.
        editorManager.loadingData = true;

        if (DataManager.current.isSingle)
        {
            // Offline play outside testing loads the current room ID from Backend; every other
            // case passes an empty string.
            if (DataManager.current.isOffline && !editorManager.testing)
            {
                editorManager.LoadGame(Backend.Instance._GameDataModule.CurrentRoomID);
            }
            else
            {
                editorManager.LoadGame("");
            }

            while (editorManager.loadingData)
            {
                yield return null;
            }
        }

        loadingPanel.SetActive(false);

        FindObjectOfType<ARManager>().SwitchARMode();
        FindObjectOfType<ARManager>().objectARMode[0].GetComponent<ARControl>().ShowScanner(false);

        yield return new WaitForSeconds(1);
        // URLs are composed in two steps: with serverPath "S/" and pathPlatform "P", pathServer is
        // "S/P/" and the manifest URL becomes "S/P/P".
        StartCoroutine(GetAllAsset(DataManager.current.serverPath + DataManager.current.pathPlatform + "/"));
    }

    IEnumerator GetAllAsset(string pathServer)
    {
        WWW www = new WWW(pathServer + pathPlatform);
        yield return www;

        string[] assetall = new string[0];
        if (string.IsNullOrEmpty(www.error))
        {
            // The manifest is also written to saveDataPath/P/P so the offline fallback below can
            // read it next time.
            AssetBundleManifest myLoadedAssetBundle = (AssetBundleManifest)www.assetBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest));

            if (!System.IO.Directory.Exists(DataManager.current.saveDataPath + pathPlatform))
            {
                System.IO.Directory.CreateDirectory(DataManager.current.saveDataPath + pathPlatform);
            }
            System.IO.File.WriteAllBytes(DataManager.current.saveDataPath + pathPlatform + "/" + pathPlatform, www.bytes);
            // Unload(false) frees the bundle but keeps the already loaded manifest object usable
            // for GetAllAssetBundles.
            www.assetBundle.Unload(false);
            assetall = myLoadedAssetBundle.GetAllAssetBundles();
        }
        else
        {
            // On a network error pathServer is replaced with the local cache folder, so the bundle
            // requests below also read from disk. If this also fails, assetall stays empty and no
            // bundles are processed.
            pathServer = "file://" + DataManager.current.saveDataPath + pathPlatform + "/";
            www.Dispose();
            www = new WWW(pathServer + pathPlatform);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                AssetBundleManifest myLoadedAssetBundle = (AssetBundleManifest)www.assetBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest));
                if (!System.IO.Directory.Exists(DataManager.current.saveDataPath + pathPlatform))
                {
                    System.IO.Directory.CreateDirectory(DataManager.current.saveDataPath + pathPlatform);
                }
                System.IO.File.WriteAllBytes(DataManager.current.saveDataPath + pathPlatform + "/" + pathPlatform, www.bytes);
                www.assetBundle.Unload(false);
                assetall = myLoadedAssetBundle.GetAllAssetBundles();
            }
        }
        www.Dispose();

        if (assetall.Length>0)
        {
            for (int i = 0; i < assetall.Length; i++)
            {
                bool available = false;

                // Only bundles whose names contain one of these substrings are synced; all others
                // are skipped.
                if (available || assetall[i].Contains("basic")
                    || assetall[i].Contains("materials")
                    || assetall[i].Contains("button")
                    || assetall[i].Contains("architectural")
                    )
                {
                    // Button and materials bundles are downloaded again on every run even when
                    // cached; other bundles only when their file is missing.
                    if (!System.IO.File.Exists(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i]) || assetall[i].Contains("button") || assetall[i].Contains("materials"))
                    {
                        www = new WWW(pathServer + assetall[i]);
                        yield return www;
                        if (string.IsNullOrEmpty(www.error))
                        {
                            // Bundle names can contain subfolders, so the parent directory of the
                            // target path is created first.
                            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i])))
                            {
                                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i]));
                            }
                            // A failed request writes nothing, leaving any previously cached file
                            // in place.
                            System.IO.File.WriteAllBytes(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i], www.bytes);
                        }
                        www.Dispose();
                    }
                    // Manifest files are fetched only when missing and are never refreshed.
                    if (!System.IO.File.Exists(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i] + ".manifest"))
                    {
                        www = new WWW(pathServer + assetall[i] + ".manifest");
                        yield return www;
                        if (string.IsNullOrEmpty(www.error))
                        {
                            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i] + ".manifest")))
                            {
                                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i] + ".manifest"));
                            }
                            System.IO.File.WriteAllBytes(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i] + ".manifest", www.bytes);
                        }
                        www.Dispose();
                    }
                }
            }
            // Reached only when the manifest listed at least one bundle.
            loadingPanel.SetActive(false);

        }
    }

    public void ChangeScene(string scene)
    {
        // The target is stored in GameStatic.NextScene and the switch goes through LoadingScene
        // instead of loading the target directly.
        GameStatic.NextScene = scene;
        SceneManager.LoadScene("LoadingScene");
    }

    public void BackToPreviousScene()
    {
        // The material bundle is unloaded with false before leaving, so assets already loaded from
        // it are not destroyed.
        if (editorManager.materialManager.matBundle != null)
        {
            editorManager.materialManager.matBundle.Unload(false);
        }
        GameStatic.NextScene = GameStatic.PreviousScene;
        SceneManager.LoadScene("LoadingScene");
    }
}
