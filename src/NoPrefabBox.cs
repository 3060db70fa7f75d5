/*
 * Stands in for an object whose asset bundle is not loaded yet. SaveData stores the object's data
 * and starts a coroutine that downloads the bundle, saves it locally and adds the named asset to
 * the editor's item library. The coroutine then hands this box to PhotonCreator for replacement.
 * OnFinishDownloadReplace sends the stored data to all clients by RPC and destroys the box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class NoPrefabBox : MonoBehaviour {
	public string nameObject;
	public string materialName;
	public Vector3 positionObject;
	public Vector3 rotationObject;
	public Vector3 sizeObject;
	public string gameObjectName;
	public int viewID;
	public PhotonCreator photonCreator;
	public favoriteSlotManager faveSlotManager;
	// Use this for initialization
	void Start () {
		photonCreator = FindObjectOfType<PhotonCreator> ();
		faveSlotManager = FindObjectOfType<favoriteSlotManager> ();
	}
	public void SaveData(string name,string material,Vector3 position,string nameGameObject,int id,Vector3 size,Vector3 rotation){
		nameObject = name;
		materialName = material;
		positionObject = position;
		gameObjectName = nameGameObject;
		viewID = id;
		rotationObject = rotation;
		sizeObject = size;
		StartCoroutine (DownloadPrefab ());
	}
	IEnumerator DownloadPrefab ()
	{
		// The name needs an underscore, because the part after the first one is the subfolder:
		// "chair_wood_01" gives ".../wood/chair_wood_01.drameren".
		string path = DataManager.current.pathPlatform + "/" + nameObject.Split ('_') [1] + "/" + nameObject.ToLower () + ".drameren";
		// Names whose path would resolve outside the save folder are rejected before any download
		// or write.
		if (!IsInsideFolder (DataManager.current.saveDataPath, DataManager.current.saveDataPath + path)) {
			Debug.LogWarning ("invalid object name " + nameObject);
			yield break;
		}
		Debug.Log ("path mulai download" + DataManager.current.serverPath + path);
		WWW download = new WWW (DataManager.current.serverPath + path);
		Debug.Log ("one ");
		yield return download;
		Debug.Log ("one2 ");
		if (string.IsNullOrEmpty (download.error)) {
			Debug.Log ("one3 ");
			if (!Directory.Exists (Path.GetDirectoryName (DataManager.current.saveDataPath + path)))
				Directory.CreateDirectory (Path.GetDirectoryName (DataManager.current.saveDataPath + path));
			File.WriteAllBytes (DataManager.current.saveDataPath + path, download.bytes);
			Debug.Log ("one4 ");
			// Waits for the shared loadingData flag to clear, then sets it, so only one bundle
			// loads at a time.
			while (photonCreator.editorManager.loadingData)
				yield return null;
			Debug.Log ("loading data true");
			photonCreator.editorManager.loadingData = true;
			AssetBundle asset = download.assetBundle;
			AssetBundleRequest request = asset.LoadAssetAsync (nameObject);
			Debug.Log ("temp component data" + nameObject);
			yield return request;
			if (request.asset != null)
				EditorManager.current.itemLibrary.Add (request.asset as GameObject);
			// Unload(false) frees the bundle but keeps the asset already added to the library.
			asset.Unload (false);
			Debug.Log ("loading data false");
			photonCreator.editorManager.loadingData = false;
			Debug.Log ("onfinisheddownload replace");
			photonCreator.ReplaceNoPrefabBox (this);
		} else {
			Debug.LogWarning ("download failed " + path + ": " + download.error);
		}
		download.Dispose ();
	}
	private static bool IsInsideFolder(string baseFolder, string filePath)
	{
		// An empty base folder means the current directory.
		string root = Path.GetFullPath (string.IsNullOrEmpty (baseFolder) ? "." : baseFolder);
		// With the trailing separator added, a sibling such as "save2" can't pass as being inside
		// "save".
		if (!root.EndsWith (Path.DirectorySeparatorChar.ToString ()))
			root += Path.DirectorySeparatorChar;
		string full = Path.GetFullPath (filePath);
		return full.StartsWith (root, StringComparison.Ordinal);
	}
	public void OnFinishDownloadReplace()
	{
		Debug.Log ("onfinisheddownload replace");
		// AllBuffered means clients that join later also receive this load call.
		photonCreator.photonView.RPC ("LoadAssetFunction", PhotonTargets.AllBuffered, nameObject, materialName, positionObject, gameObjectName, viewID, rotationObject, sizeObject);
		Destroy (gameObject);
		Debug.Log ("alreadi destroy");
	}
	// Update is called once per frame
	void Update () {
		
	}
}
