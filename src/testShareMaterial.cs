/*
 * Pressing S loads basicGeometry22 through the download cache and reads the AssetBundleManager on
 * its root GameObject. It takes that manager's material array and its first component, gives that
 * component a shared material, and places a clone of it under parrr, one unit further along x per
 * successful load. Pressing D empties mat, so the next load refills it from the bundle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class testShareMaterial : MonoBehaviour
{
	public Material [] mat;

	public GameObject objData;

	int loadCount;

	public int materialPos;

	public Material matt;

	public Transform parrr;

	public List <Material> materialUsed = new List <Material>();

	void Start()
	{
		
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.S))
		{
			StartCoroutine(loadAsset());
		}
		if (Input.GetKeyDown(KeyCode.D))
		{
			mat = new Material[0];
		}
	}
	IEnumerator loadAsset()
	{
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
		// LoadFromCacheOrDownload needs the cache system ready, so the coroutine waits frame by
		// frame.
		while (!Caching.ready)
			yield return null;
		WWW www = WWW.LoadFromCacheOrDownload(assetBundlePath + "basicGeometry22" + ".drameren", 1);
		yield return www;
		bool loaded = string.IsNullOrEmpty(www.error);
		if (loaded)
		{
			AssetBundle bundle = www.assetBundle;
			AssetBundleRequest request = bundle.LoadAssetAsync("basicGeometry", typeof(GameObject));
			yield return request;
			GameObject obj = request.asset as GameObject;
			if (mat.Length == 0)
			{
				mat = obj.GetComponent<AssetBundleManager>().material;
			}
			objData = obj.GetComponent<AssetBundleManager>().component [0];
			bundle.Unload(false);
		}
		www.Dispose();
		if (!loaded)
		{
			yield break;
		}
		// Only successful loads count, so the third one places its clone at x = 3.
		loadCount = loadCount + 1;
		updateMaterialUsed(objData, mat [0]);
	}
	void updateMaterialUsed(GameObject gm, Material mat)
	{
		bool overWrite = false;
		int pos = 0;
		for (int a = 0; a < materialUsed.Count; a++)
		{
			// Matching is by name, so a later material with a stored name reuses the stored entry
			// and the passed one is not added.
			if (materialUsed [a].name == mat.name)
			{
				overWrite = true;
				pos = a;
				print("ada material");

			}
		}
		if (overWrite == false)
		{
			materialUsed.Add(mat);
			pos = materialUsed.Count - 1;
		}
		materialPos = pos;
		matt = materialUsed [pos];
		gm.GetComponent<Renderer>().sharedMaterial = matt;
		GameObject testClone = Instantiate(objData);
		testClone.transform.position = new Vector3(loadCount * 1, 0, 0);
		testClone.transform.SetParent(parrr);
	}
}
