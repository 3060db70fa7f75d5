/*
 * Builds a platform-specific file URL to a data folder, loads the asset bundle testgetitem from it
 * with WWW, and keeps the GameObject asset of the same name in testPrefab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class testGetItem : MonoBehaviour 
{
	public string saveDataPath;
	public string getSaveDataPath;
	public GameObject testPrefab;

	// Use this for initialization
	IEnumerator Start () 
	{
		// Windows and Android read from persistentDataPath; macOS and all other platforms read a
		// StreamingAssets folder under dataPath, each with its own file URL prefix.
		if (Application.platform == RuntimePlatform.WindowsPlayer)
		{
			saveDataPath = Application.persistentDataPath + "/";
			getSaveDataPath = "file:///" + saveDataPath;
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			saveDataPath = Application.persistentDataPath + "/";
			getSaveDataPath = "file:" + saveDataPath;
		}
		else if (Application.platform == RuntimePlatform.OSXPlayer)
		{
			saveDataPath = Application.dataPath + "/Data/StreamingAssets/";
			getSaveDataPath = "file:" + saveDataPath;
		}
		else
		{
			saveDataPath = Application.dataPath + "/StreamingAssets/";
			getSaveDataPath = "file://" + saveDataPath;
		}

		//LOAD COMPONENT
		WWW wwwComponentAsset = new WWW (Uri.EscapeUriString(getSaveDataPath + "testgetitem" + ".drameren"));
		yield return wwwComponentAsset;
		if (string.IsNullOrEmpty(wwwComponentAsset.error))
		{
			AssetBundle bundleComp = wwwComponentAsset.assetBundle;
			AssetBundleRequest requestComponent = bundleComp.LoadAssetAsync("testgetitem");
			yield return requestComponent;
			testPrefab = requestComponent.asset as GameObject;
			// Unload(false) frees the bundle but keeps loaded assets, so testPrefab stays usable.
			bundleComp.Unload(false);
		}
		else
		{
			print("data not found");
		}
		wwwComponentAsset.Dispose();
	}

	// Update is called once per frame
	void Update () {
		
	}
}
