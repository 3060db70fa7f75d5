/*
 * Loads the bundle named by data[posdata] through the download cache at start and on each S press,
 * toggling posdata between 0 and 1 first. It prints the name of the first buttonComponent from the
 * AssetBundleManager on the bundle's root GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class testasset : MonoBehaviour
{
	public string [] data;
	public int posdata;
	/// <summary>
	/// True while a load runs; Update ignores S and loadAsset returns at once until it clears.
	/// </summary>
	bool loading;
	// Use this for initialization
	void Start()
	{
		StartCoroutine(loadAsset());

	}

	// Update is called once per frame
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.S) && !loading)
		{
			// posdata alternates 0, 1, 0 with each press, so data needs at least two names.
			if (posdata == 0)
			{
				posdata = 1;
			}
			else
			{
				posdata = 0;
			}
			loading = false;
			StartCoroutine(loadAsset());
		}
	}
	IEnumerator loadAsset()
	{
		if (!loading)
		{
			loading = true;
			string assetBundlePath = string.Empty;
			if (Application.platform == RuntimePlatform.WindowsPlayer)
			{
				assetBundlePath = "file:///" + Application.persistentDataPath + "/Resources/";
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				assetBundlePath = "file://" + Application.persistentDataPath + "/Resources/";
			}
			else if (Application.platform == RuntimePlatform.OSXPlayer)
			{
				assetBundlePath = "file:" + Application.dataPath + "/Data/StreamingAssets/Resources/";
			}
			else
			{
				assetBundlePath = "file://" + Application.dataPath + "/StreamingAssets/Resources/";
			}
			while (!Caching.ready)
				yield return null;
			WWW www = WWW.LoadFromCacheOrDownload(assetBundlePath + data [posdata] + ".drameren", 1);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				AssetBundle bundle = www.assetBundle;
				AssetBundleRequest request = bundle.LoadAssetAsync(data [posdata], typeof(GameObject));
				yield return request;
				GameObject obj = request.asset as GameObject;
				print(obj.GetComponent<AssetBundleManager>().buttonComponent [0].name);
				bundle.Unload(false);
			}
			www.Dispose();
			loading = false;
		}
		else
		{
			yield return null;
		}
	}
}
