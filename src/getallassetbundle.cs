/*
 * Downloads the platform's asset bundle manifest from the server and saves it locally, then
 * fetches the bundles it lists whose names contain "button", "basicgeometry" or "materials", each
 * with its .manifest file. Start runs as a coroutine that awaits each download in turn and shows
 * progress in txtt. After the loop it loads the "Assetbundle" scene whether or not downloads
 * failed.
 */
using System.IO;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class getallassetbundle : MonoBehaviour
{
    /// <summary>
    /// Bundle names read from the downloaded manifest.
    /// </summary>
    public string[] assetall;
    public Text txtt;

    private WWW www;
   
    IEnumerator Start()
    {
        string url = DataManager.current.serverPath;
        string pathPlatform = DataManager.current.pathPlatform;
        url = url + pathPlatform;
        // The manifest bundle is named after the platform folder: with serverPath "S" and
        // pathPlatform "P" the request goes to "SP/P".
        www = new WWW(url + "/" + pathPlatform);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            txtt.text = "load data "+ pathPlatform;
            // The manifest asset is read before the bundle is saved and unloaded.
            AssetBundleManifest manifest = (AssetBundleManifest)www.assetBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest));

            if (!Directory.Exists(DataManager.current.saveDataPath + pathPlatform))
            {
                Directory.CreateDirectory(DataManager.current.saveDataPath + pathPlatform);
            }
            // The manifest bundle is re-downloaded and overwritten on every run, unlike the
            // bundles below.
            File.WriteAllBytes(DataManager.current.saveDataPath + pathPlatform + "/" + pathPlatform, www.bytes);
            // Unload(false) frees the bundle but keeps the loaded manifest object usable.
            www.assetBundle.Unload(false);
            assetall = manifest.GetAllAssetBundles();
        }
        else
        {
            print("data not found");
        }
        www.Dispose();

        for (int i = 0; i < assetall.Length; i++)
        {

            // Plain substring matches, so any bundle path containing one of these words is
            // fetched.
            if (assetall[i].Contains("button")  || assetall[i].Contains("basicgeometry") || assetall[i].Contains("materials"))
            {
                txtt.text = "load data " + assetall[i];

                // A file that already exists is kept as is; only its presence is checked.
                if (!File.Exists(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i]))
                {
                    www = new WWW(url + "/" + assetall[i]);
                    yield return www;
                    if (string.IsNullOrEmpty(www.error))
                    {
                        // Bundle names can include subfolders, so the parent directory is created
                        // first.
                        if (!Directory.Exists(Path.GetDirectoryName(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i])))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i]));
                        }
                        // A failed download writes nothing, so the file is still missing and is
                        // requested again on the next run.
                        File.WriteAllBytes(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i], www.bytes);
                    }
                    www.Dispose();
                }
                if (!File.Exists(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i] + ".manifest"))
                {
                    www = new WWW(url + "/" + assetall[i] + ".manifest");
                    yield return www;
                    if (string.IsNullOrEmpty(www.error))
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i] + ".manifest")))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i] + ".manifest"));
                        }
                        File.WriteAllBytes(DataManager.current.saveDataPath + pathPlatform + "/" + assetall[i] + ".manifest", www.bytes);
                    }
                    www.Dispose();
                }
            }
        }

        // Loads the next scene once every matching bundle has been tried.
        SceneManager.LoadScene("Assetbundle");
    }
}
