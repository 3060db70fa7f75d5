/*
 * Builds an item catalogue and uploads it to the Firebase Realtime Database. Start takes the
 * default Firebase instances, picks a local asset folder for the running platform and starts
 * GetAllAsset. GetAllAsset reads a comma-separated list of item names and a list of prices from
 * StreamingAssets, turns each well-formed name into a price entry and sends all entries in one
 * update under ItemData. PrintAllItem produces that name list: it opens the category and material
 * asset bundles under saveDataPath, collects every asset name, and writes listItem.txt along with
 * a category.txt whose entries line up with it position by position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Database;
using Firebase.Storage;
using Firebase.Auth;
using System;

public class InputItemData : MonoBehaviour
{
    private Firebase.Auth.FirebaseAuth auth;
    private string FirebaseID;
    protected DatabaseReference dataReference;
    protected FirebaseStorage storage;
    protected StorageReference storageReference;

    /// <summary>
    /// Folder that holds the asset bundles PrintAllItem reads; Start sets it from the running
    /// platform.
    /// </summary>
    public string saveDataPath;
    /// <summary>
    /// Subfolder appended to saveDataPath; Start sets it to "ios" on every platform, so bundles are
    /// always looked up in that folder.
    /// </summary>
    public string pathPlatform;



    /// <summary>
    /// Each entry is the base name of a .drameren bundle, under the button folder for listCategory
    /// and materials/button for listMaterial, and is also the category written for every asset in
    /// that bundle.
    /// </summary>
    public string[] listCategory;
    public string[] listMaterial;

    /// <summary>
    /// Filled by GetAllAsset from listItem.txt and listPrice.txt and read as parallel lists, so the
    /// price at position i belongs to the item at position i.
    /// </summary>
    public List<string> listItemData = new List<string>();
    public List<string> listPriceData = new List<string>();

    private void Start()
    {
        auth = FirebaseAuth.DefaultInstance;
        // The database and service account settings are applied here only in the Unity editor on
        // macOS or Windows; built players skip these calls.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorDatabaseUrl(Firebase.FirebaseApp.DefaultInstance, "https://sample-project.example/");
            Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorP12FileName(Firebase.FirebaseApp.DefaultInstance, "SERVICE_ACCOUNT_KEY.p12");
            Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorServiceAccountEmail(Firebase.FirebaseApp.DefaultInstance, "service-account@sample-project.example");
            Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorP12Password(Firebase.FirebaseApp.DefaultInstance, "P12_PASSWORD");
        }
        storage= FirebaseStorage.DefaultInstance;
        storageReference = storage.GetReferenceFromUrl("gs://sample-project.example");
        dataReference = FirebaseDatabase.DefaultInstance.RootReference;

        // Mobile players read bundles from persistentDataPath and the macOS player from its
        // Data/StreamingAssets folder; every other case, editors included, uses
        // dataPath/StreamingAssets.
        if (Application.platform == RuntimePlatform.Android)
        {
            saveDataPath = Application.persistentDataPath + "/Resources/";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            saveDataPath = Application.persistentDataPath + "/Resources/";
        }
        else if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            saveDataPath = Application.dataPath + "/Data/StreamingAssets/Resources/";
        }
        else
        {
            saveDataPath = Application.dataPath + "/StreamingAssets/Resources/";
        }

        pathPlatform = "ios";

        // Only GetAllAsset runs at start, and it reads the text files PrintAllItem writes rather
        // than the bundles themselves.
        StartCoroutine(GetAllAsset());

        
    }

    IEnumerator PrintAllItem()
    {
        // Both strings grow by a comma plus one value per asset, so each starts with a comma and
        // splitting it gives an empty first entry.
        string listItem=string.Empty;
        string category=string.Empty;

        for (int i=0; i<listCategory.Length;i++)
        {
            WWW wwwComponentAsset = new WWW(Uri.EscapeUriString("file://" + saveDataPath + pathPlatform  + "/button/" + listCategory[i] + ".drameren"));

            yield return wwwComponentAsset;
            // A bundle that fails to load sets error and is skipped, so a missing category adds
            // nothing to either list.
            if (string.IsNullOrEmpty(wwwComponentAsset.error))
            {

                print("kesini " + saveDataPath + pathPlatform + "/button/" + listCategory[i] + ".drameren");

                print("kesini2");

                AssetBundle bundleComp = wwwComponentAsset.assetBundle;
                // The yield below waits until every asset in the bundle has loaded, so allAssets
                // is complete when it is read.
                AssetBundleRequest requestButtonCOmponent = bundleComp.LoadAllAssetsAsync();


                    yield return requestButtonCOmponent;

                    for (int a = 0; a < requestButtonCOmponent.allAssets.Length; a++)
                    {
                        // Each asset adds one name and one category at the same position; a
                        // category Hat holding assets A and B adds ",A,B" to one string and
                        // ",Hat,Hat" to the other.
                        listItem = listItem + "," + requestButtonCOmponent.allAssets[a].name;
                        category = category+ ","+ listCategory[i];
                    }



            }

        }

        //print material 
        for (int i = 0; i < listMaterial.Length; i++)
        {
            WWW wwwComponentAsset = new WWW(Uri.EscapeUriString("file://" + saveDataPath + pathPlatform + "/materials/button/" + listMaterial[i] + ".drameren"));

            yield return wwwComponentAsset;
            if (string.IsNullOrEmpty(wwwComponentAsset.error))
            {

                print("kesini " + saveDataPath + pathPlatform + "/button/" + listMaterial[i] + ".drameren");

                print("kesini2");

                AssetBundle bundleComp = wwwComponentAsset.assetBundle;
                AssetBundleRequest requestButtonCOmponent = bundleComp.LoadAllAssetsAsync();


                    yield return requestButtonCOmponent;

                    for (int b = 0; b < requestButtonCOmponent.allAssets.Length; b++)
                    {
                        listItem = listItem + "," + requestButtonCOmponent.allAssets[b].name;
                        category = category + "," + listMaterial[i];
                    }

            }

        }

        print(listItem);
        print(category);

        System.IO.File.WriteAllText(Application.dataPath + "/StreamingAssets/listItem.txt", listItem);
        System.IO.File.WriteAllText(Application.dataPath + "/StreamingAssets/category.txt", category);


    }


    IEnumerator GetAllAsset()
    {
        // A missing or unreadable file leaves its list empty instead of throwing; with no item
        // names the update below is sent with no entries.
        WWW itemName = new WWW("file://" + Application.dataPath + "/StreamingAssets/listItem.txt");

        yield return itemName;
        if (string.IsNullOrEmpty(itemName.error))
        {
            for(int i = 0; i < itemName.text.Split(',').Length; i++)
            {
                listItemData.Add(itemName.text.Split(',')[i]);
            }
        }

        WWW itemPrice = new WWW("file://" + Application.dataPath + "/StreamingAssets/listPrice.txt");

        yield return itemPrice;
        if (string.IsNullOrEmpty(itemPrice.error))
        {
            for (int i = 0; i < itemPrice.text.Split(',').Length; i++)
            {
                listPriceData.Add(itemPrice.text.Split(',')[i]);
            }
        }

        Dictionary<string, object> childUpdate = new Dictionary<string, object>();
        for(int i=0; i<listItemData.Count; i++)
        {
            // an empty entry (the leading comma PrintAllItem writes) or a name without its number and category
            if (listItemData[i].Split('_').Length < 3)
                continue;
            int types = 0;
            string displayName=" ";
            // Names are split on underscores. Three parts give Type 1 with the third part as the
            // display name; four or more give Type 0 with the fourth part. So p_q_Blue-Hat becomes
            // Type 1 "Blue Hat", and p_q_r_Blue-Hat becomes Type 0 "Blue Hat".
            if (listItemData[i].Split('_').Length<4)
            {
                types = 1;
                displayName = listItemData[i].Split('_')[2].Replace("-", " ");
            }
            else
            {
                types = 0;
                displayName = listItemData[i].Split('_')[3].Replace("-", " ");
            }


            Dictionary<string, object> priceEntry = new Dictionary<string, object>();
            priceEntry.Add("Availability", 0);
            // The price is taken by index, so listPriceData needs an entry at every index kept
            // here, counting the empty first one; the value is stored as the text read from the
            // file, not as a number.
            priceEntry.Add("Coin", listPriceData[i]);
            priceEntry.Add("Description", " ");
            priceEntry.Add("Diamond", 0);
            priceEntry.Add("DisplayName", displayName);
            priceEntry.Add("Infinite", false);
            priceEntry.Add("Rarity", 0);
            priceEntry.Add("RequireLevel", 0);
            priceEntry.Add("Type", types);

            // The full item name is the database key, so a name listed twice makes Add throw
            // before anything is uploaded.
            childUpdate.Add(listItemData[i], priceEntry);
        }

        //Upload data price
        dataReference.Child("ItemData").UpdateChildrenAsync(childUpdate).ContinueWith(task3 =>
        {
            // Faulted is checked first because IsCompleted is also true for a faulted task; any
            // other finished task, cancelled ones included, reaches the success message.
            if (task3.IsFaulted)
            {
                print("gagal update harga");
            }
            else if (task3.IsCompleted)
            {
                print("berhasil update harga");

            }

        });
    }
}
