/*
 * Runs a shop screen where the user buys diamond packs with real money, trades diamonds for coins,
 * and buys catalogue items with coin or diamond, with balances and inventory kept in Firebase
 * Realtime Database. Start waits for UserInventoryManager to report its user, inventory and item
 * data as loaded, shows the balances, fills the diamond-pack buttons from the InAppProduct node
 * and store prices, then builds the item grid for category 1. A grid button opens a purchase popup
 * that sets itemSelected, priceCoin and priceDiamond; the dropdown handlers and confirmPurchase
 * then read that shared state. confirmPurchase re-reads the price and owned count, charges the
 * balance in a transaction, writes the new count, and rebuilds the grid. For diamond packs,
 * UpdateDiamondDataFcn credits an amount that GetDataProduct must already have loaded into
 * _InAppProduct.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Auth;
using Firebase.Unity.Editor;
using Firebase.Storage;
using Firebase.Database;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Expects its inspector references to point at UI hierarchies with fixed child orders, because
/// most lookups below go by GetChild index.
/// </summary>
public class PurchasingItemManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake; no method in this class reads it after that.
	/// </summary>
	FirebaseAuth auth;
	string FirebaseID;
    /// <summary>
    /// Root of the Realtime Database. The paths used are InAppProduct, UserProfile/&lt;uid&gt;,
    /// UserInventory/&lt;uid&gt;/&lt;item id&gt; and ItemData/&lt;item id&gt;.
    /// </summary>
    protected DatabaseReference dataReference;
    //declare firestorage
    protected FirebaseStorage storage;
    protected StorageReference storageReference;
    /// <summary>
    /// Stays null until GetDataProduct completes with data. UpdateDiamondDataFcn reads its diamond
    /// list, so that load must finish before any pack is credited.
    /// </summary>
    InAppProduct _InAppProduct = null;
    /// <summary>
    /// Starts as true. Awake replaces it with the detector's result except in the macOS editor, and
    /// mobileCanvas forces it to false. It chooses the item prefab and the grid row count.
    /// </summary>
    private bool tablet = true;
    [SerializeField] private Transform btnBuyCoin;
    [SerializeField] private TextMeshProUGUI CoinText;
    [SerializeField] private TextMeshProUGUI DiamondText;
    [SerializeField] private GameObject loadingPanel;
    [SerializeField] private GameObject notifPanel;
    string assetsPath;
    string platformType;
    [SerializeField] private bool mobileCanvas;
    /// <summary>
    /// Base cell height computed in SetupItemList; cell width and spacing are fractions of it.
    /// </summary>
    float sizeComponent = 0;
    /// <summary>
    /// Replaced by SwitchCategory with the grid inside the active category panel, so the serialized
    /// value only matters until the first rebuild.
    /// </summary>
    [SerializeField] private Transform listItemContainer;
    /// <summary>
    /// Sub-category the grid currently shows. SwitchCategory skips rebuilding when asked for the
    /// same value, so clearing this field is how callers force a refresh.
    /// </summary>
    [SerializeField] private string subCategory = string.Empty;

    [SerializeField] private GameObject confirmBuyCoinPanel;
    /// <summary>
    /// Sibling index of the coin-pack button last opened. OpenConfirmBuyCoinBtn sets it and BuyCoin
    /// reads it to choose the same tier.
    /// </summary>
    int typeBuyCoin = 0;
    [SerializeField] private GameObject popupPurchase;
    /// <summary>
    /// Unit prices of the selected item; at most one is nonzero after OpenPurchaseItem.
    /// confirmPurchase overwrites both with fresh server values.
    /// </summary>
    int priceCoin;
    int priceDiamond;
    /// <summary>
    /// Catalogue id of the item in the purchase popup, and also the name of its grid button.
    /// </summary>
    string itemSelected;

    [SerializeField] private Transform categoryParent;

    /// <summary>
    /// Category index last passed to SwitchCategory, reused to rebuild the same panel after a
    /// purchase.
    /// </summary>
    int posCategory = 0;

    /// <summary>
    /// Quantity last picked in the dropdown, set by UpdateTotalItem.
    /// </summary>
    int itemCount = 0;

    [SerializeField] private GameObject backButton;

    [SerializeField] private GameObject bottomMenu;

    void Awake()
    {
        // In the macOS editor the detector is skipped, so tablet layout stays on unless
        // mobileCanvas is set.
        if (Application.platform != RuntimePlatform.OSXEditor)
        {
            tablet = TabletDetector.TabletDevice();
        }
      
        // A canvas marked as mobile always uses the phone layout, whatever the device.
        if (mobileCanvas == true)
        {
            tablet = false;
        }

		auth = FirebaseAuth.DefaultInstance;
		// Editor-only database settings, applied before any database reference is taken below.
		if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {
			FirebaseApp.DefaultInstance.SetEditorDatabaseUrl ("https://app-database.example/");
			FirebaseApp.DefaultInstance.SetEditorP12FileName ("SERVICE_ACCOUNT_P12_FILE");
			FirebaseApp.DefaultInstance.SetEditorServiceAccountEmail ("service-account@app-project.example");
			FirebaseApp.DefaultInstance.SetEditorP12Password ("P12_PASSWORD");
		}

		//init firestorage
		storage = FirebaseStorage.DefaultInstance; 
		//set referfence to storage url
		storageReference = storage.GetReferenceFromUrl("gs://app-storage.example");

		//init database reference
		dataReference = FirebaseDatabase.DefaultInstance.RootReference;

		// Mobile builds read bundles from persistent storage. The macOS player adds a Data folder
		// before StreamingAssets, and every other platform, editors included, reads from
		// dataPath/StreamingAssets.
		if (Application.platform == RuntimePlatform.Android) {
			assetsPath = Application.persistentDataPath+"/Resources/";
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			assetsPath = Application.persistentDataPath+"/Resources/";
		} else if (Application.platform == RuntimePlatform.OSXPlayer) {
			assetsPath = Application.dataPath + "/Data/StreamingAssets/Resources/";
		} else {
			assetsPath = Application.dataPath + "/StreamingAssets/Resources/";
		}

		// Only Android reads the android bundle folder; every other platform, including desktop
		// and the editor, reads the ios folder.
		if (Application.platform == RuntimePlatform.Android) {
			platformType = "android";
		} else {
			platformType = "ios";
		}
    }

	/// <summary>
	/// Reads every child of InAppProduct in the order the snapshot returns them. Each child's
	/// diamond amount is stored and written to the matching pack button, and the button's price
	/// label comes from the store's localized price and currency code. For example, the third child
	/// has childCount 2, so ProductTier3 gives a label such as "0.99 USD".
	/// </summary>
	public void GetDataProduct(){
		dataReference.Child("InAppProduct").GetValueAsync().ContinueWith(task3 => 
			{
				if(task3.IsFaulted){
					Debug.Log("gagal dapet data");
				}else if(task3.IsCompleted){
					// An empty node starts another read at once, so this repeats until the node
					// has data.
					if(!string.IsNullOrEmpty(task3.Result.GetRawJsonValue())){
						DataSnapshot result = task3.Result;
						if(string.IsNullOrEmpty(result.GetRawJsonValue())){
							GetDataProduct();
						}else{
							// A fresh object each time, so reloading replaces the amounts instead
							// of appending to them.
							_InAppProduct = new InAppProduct();
							int childCount = 0;

							foreach (DataSnapshot item in result.Children.ToArray()) {
								_InAppProduct.diamond.Add(int.Parse(item.Child("diamond").Value.ToString()));
								// btnBuyCoin's first child needs one button per product child, and
								// each button needs the amount label at index 0 and the price
								// label at index 1.
								btnBuyCoin.GetChild(0).GetChild(childCount).GetChild(0).GetComponent<TextMeshProUGUI>().text = item.Child("diamond").Value.ToString();
								// Only the first five children get a price. Any further child
								// still adds its amount, which makes the count no longer 5, and
								// UpdateDiamondDataFcn then refuses to credit.
								switch (childCount) {
									case 0:
										btnBuyCoin.GetChild(0).GetChild(childCount).GetChild(1).GetComponent<TextMeshProUGUI>().text = IAPManager.Instance.m_StoreController.products.WithID(IAPManager.Instance.ProductTier1).metadata.localizedPrice.ToString()+" "+IAPManager.Instance.m_StoreController.products.WithID(IAPManager.Instance.ProductTier1).metadata.isoCurrencyCode;
										break;
									case 1:
										btnBuyCoin.GetChild(0).GetChild(childCount).GetChild(1).GetComponent<TextMeshProUGUI>().text = IAPManager.Instance.m_StoreController.products.WithID(IAPManager.Instance.ProductTier2).metadata.localizedPrice.ToString()+" "+IAPManager.Instance.m_StoreController.products.WithID(IAPManager.Instance.ProductTier2).metadata.isoCurrencyCode;
										break;
									case 2:
										btnBuyCoin.GetChild(0).GetChild(childCount).GetChild(1).GetComponent<TextMeshProUGUI>().text = IAPManager.Instance.m_StoreController.products.WithID(IAPManager.Instance.ProductTier3).metadata.localizedPrice.ToString()+" "+IAPManager.Instance.m_StoreController.products.WithID(IAPManager.Instance.ProductTier3).metadata.isoCurrencyCode;
										break;
									case 3:
										btnBuyCoin.GetChild(0).GetChild(childCount).GetChild(1).GetComponent<TextMeshProUGUI>().text = IAPManager.Instance.m_StoreController.products.WithID(IAPManager.Instance.ProductTier4).metadata.localizedPrice.ToString()+" "+IAPManager.Instance.m_StoreController.products.WithID(IAPManager.Instance.ProductTier4).metadata.isoCurrencyCode;
										break;
									case 4:
										btnBuyCoin.GetChild(0).GetChild(childCount).GetChild(1).GetComponent<TextMeshProUGUI>().text = IAPManager.Instance.m_StoreController.products.WithID(IAPManager.Instance.ProductTier5).metadata.localizedPrice.ToString()+" "+IAPManager.Instance.m_StoreController.products.WithID(IAPManager.Instance.ProductTier5).metadata.isoCurrencyCode;
										break;
								}
								childCount++;
							}
						}
					}else{
						GetDataProduct();
					}
				}
			});
	}

	/// <summary>
	/// Refreshes the cached coin and diamond balances from UserProfile, then starts the store
	/// purchase for the pack tier. type 0 to 4 maps to ProductTier1 to ProductTier5, and any other
	/// value starts nothing. This method never hides the loading panel it shows.
	/// </summary>
	public void BuyDiamond(int type){

		loadingPanel.SetActive(true);
		dataReference.Child("UserProfile").Child(Backend.Instance.CurrentUser.UserId).GetValueAsync().ContinueWith(updateUser => 
			{
				if (updateUser.IsFaulted)
				{
					// On a read failure the message goes straight into the notification panel,
					// with no OpenNotif call and no purchase started.
					if (notifPanel != null)
					{
						notifPanel.SetActive(true);
						notifPanel.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "<color=#DC1062FF> Oops, something went wrong! </color>";
						notifPanel.transform.GetChild(0).GetChild(1).GetComponent<Image>().color = new Color32(222,0,97,255);
					}
				} else if (updateUser.IsCompleted)
				{
					if(!string.IsNullOrEmpty(updateUser.Result.GetRawJsonValue())){
						DataSnapshot snapshot = updateUser.Result;
						// The cached balances change only when both fields exist; the purchase is
						// started either way.
						if (snapshot.HasChild("Diamond") == true && snapshot.HasChild("Coin") == true) {
							UserInventoryManager.current.newUser.Diamond = int.Parse(snapshot.Child("Diamond").Value.ToString());
							UserInventoryManager.current.newUser.Coin = int.Parse(snapshot.Child("Coin").Value.ToString());
						}

						if(type == 0){
							IAPManager.Instance.BuyProductID(IAPManager.Instance.ProductTier1);
						}else if(type == 1){
							IAPManager.Instance.BuyProductID(IAPManager.Instance.ProductTier2);
						}else if(type == 2){
							IAPManager.Instance.BuyProductID(IAPManager.Instance.ProductTier3);
						}else if(type == 3){
							IAPManager.Instance.BuyProductID(IAPManager.Instance.ProductTier4);
						}else if(type == 4){
							IAPManager.Instance.BuyProductID(IAPManager.Instance.ProductTier5);
						}
					}
				}
			});

	}

    // Use this for initialization
    IEnumerator Start()
    {


          

        // With no DataManager in the scene the shop runs standalone: the back button is hidden,
        // the bottom menu is shown, and the back button's parent is shifted left by 70 units on
        // tablet or 125 on phone.
        if (FindObjectOfType<DataManager>() == null)
        {
            if (tablet == true)
                backButton.transform.parent.GetComponent<RectTransform>().offsetMin = new Vector2(-70, 0);
            else
                backButton.transform.parent.GetComponent<RectTransform>().offsetMin = new Vector2(-125, 0);
            backButton.SetActive(false);
            bottomMenu.SetActive(true);
        }

        // Clearing subCategory guarantees that the SwitchCategory call below rebuilds the grid.
        loadingPanel.SetActive(true);
        subCategory = string.Empty;

        // Polls once per frame until all three load flags on UserInventoryManager.current are set.
        while (UserInventoryManager.current.dataUser == false || UserInventoryManager.current.loadInventoryData == false || UserInventoryManager.current.loadItemData == false) { yield return null; }

        if (UserInventoryManager.current != null)
        {
            CoinText.text = UserInventoryManager.current.newUser.Coin.ToString();
            DiamondText.text = UserInventoryManager.current.newUser.Diamond.ToString();
        }

        // Prices come from the store controller, so the product list is only read once the store
        // reports that its products are initialized.
        if (IAPManager.Instance != null)
        {
            while (!IAPManager.Instance.initializeProduct ){yield return null;}
			GetDataProduct();
        }

        // Opens category panel 1 with the "animals" sub-category. SwitchCategory runs up to its
        // first yield before this line continues.
        StartCoroutine(SwitchCategory(1, "animals"));
        loadingPanel.SetActive(false);
    }

    /// <summary>
    /// Sizes the grid from the viewport height and picks either a fixed row count (scrolling
    /// content) or a flexible layout (content filling the viewport). On phone, a 430-high parent
    /// gives size 200, cells 166.7×200 and spacing 33.3×28.6. A 1000-wide parent gives
    /// (1000/200)/1.2×2 ≈ 8.33, so 8 items stay flexible and 9 items switch to two fixed rows.
    /// </summary>
    public void SetupItemList()
    {

        // Both components are switched on first, so a grid left flexible by an earlier call starts
        // from the same state.
        listItemContainer.GetComponent<GridLayoutGroup>().enabled = true;
        listItemContainer.gameObject.GetComponent<ContentSizeFitter>().enabled = true;

        if (tablet == false)
        {
            sizeComponent = listItemContainer.transform.parent.GetComponent<RectTransform>().rect.height / 2.15f;

            listItemContainer.GetComponent<GridLayoutGroup>().cellSize = new Vector2(sizeComponent / 1.2f, sizeComponent);
            listItemContainer.GetComponent<GridLayoutGroup>().spacing = new Vector2(sizeComponent / 6, sizeComponent / 7);

            // Local count of grid children, separate from the itemCount field that the dropdown
            // sets.
            int itemCount = listItemContainer.childCount;
            float constantCount = ((listItemContainer.parent.GetComponent<RectTransform>().rect.width / sizeComponent) / 1.2f) * 2;

            if (itemCount < constantCount)
            {
                listItemContainer.GetComponent<GridLayoutGroup>().constraint = GridLayoutGroup.Constraint.Flexible;
                listItemContainer.GetComponent<ContentSizeFitter>().enabled = false;

                // With too few items to scroll, the grid takes the sizeDelta of the RectTransform
                // three levels above it, so the cells lay out across the visible area.
                listItemContainer.GetComponent<RectTransform>().sizeDelta = listItemContainer.parent.parent.parent.GetComponent<RectTransform>().sizeDelta;
            }
            else
            {
                listItemContainer.gameObject.GetComponent<ContentSizeFitter>().enabled = true;
                listItemContainer.GetComponent<GridLayoutGroup>().constraint = GridLayoutGroup.Constraint.FixedRowCount;
                listItemContainer.GetComponent<GridLayoutGroup>().constraintCount = 2;
            }
        }
        else
        {
            // The tablet layout uses three rows: the height is divided by 3.3, spacing is tighter,
            // and the threshold is multiplied by 3.
            sizeComponent = listItemContainer.transform.parent.GetComponent<RectTransform>().rect.height / 3.3f;

            listItemContainer.GetComponent<GridLayoutGroup>().cellSize = new Vector2(sizeComponent / 1.2f, sizeComponent);
            listItemContainer.GetComponent<GridLayoutGroup>().spacing = new Vector2(sizeComponent / 14, sizeComponent / 16.5f);

            int itemCount = listItemContainer.childCount;
            float constantCount = ((listItemContainer.parent.GetComponent<RectTransform>().rect.width / sizeComponent) / 1.2f) * 3;
            if (itemCount < constantCount)
            {
                listItemContainer.GetComponent<GridLayoutGroup>().constraint = GridLayoutGroup.Constraint.Flexible;
                listItemContainer.GetComponent<ContentSizeFitter>().enabled = false;

                listItemContainer.GetComponent<RectTransform>().sizeDelta = listItemContainer.parent.parent.parent.GetComponent<RectTransform>().sizeDelta;
            }
            else
            {
                listItemContainer.gameObject.GetComponent<ContentSizeFitter>().enabled = true;
                listItemContainer.GetComponent<GridLayoutGroup>().constraint = GridLayoutGroup.Constraint.FixedRowCount;
                listItemContainer.GetComponent<GridLayoutGroup>().constraintCount = 3;
            }
        }
    }

    /// <summary>
    /// Restarts any GesturesManager in the scene, then unloads the scene named Purchase. This
    /// expects that scene to be loaded next to another scene.
    /// </summary>
    public void closePurchase()
    {
        if (FindObjectOfType<GesturesManager>() != null)
        {
            FindObjectOfType<GesturesManager>().restart();
        }
        SceneManager.UnloadSceneAsync("Purchase");
    }

    /// <summary>
    /// total is an index into the loaded pack amounts, not a count of diamonds. For example, total
    /// 2 credits the third amount. Crediting only happens when exactly five amounts were loaded.
    /// The store purchase is confirmed only after the new balance is written.
    /// </summary>
    public void UpdateDiamondDataFcn(int total, string productId){
		string status = "<color=#00B4FFFF> Purchased succesfully! </color>";
		if (_InAppProduct.diamond.Count == 5) {
			// The cached balance goes up before the write, and that raised value is what gets
			// stored.
			UserInventoryManager.current.newUser.Diamond += _InAppProduct.diamond[total];
			dataReference.Child ("UserProfile").Child (Backend.Instance.CurrentUser.UserId).Child ("Diamond").SetValueAsync (UserInventoryManager.current.newUser.Diamond).ContinueWith(task3 => 
				{
					if (task3.IsFaulted)
					{
						status = "<color=#DC1062FF> Oops, something went wrong! </color>";
						OpenNotif(status);
					} else if (task3.IsCompleted)
					{
						DiamondText.text = UserInventoryManager.current.newUser.Diamond.ToString();
						IAPManager.Instance.m_StoreController.ConfirmPendingPurchase(IAPManager.Instance.m_StoreController.products.WithID(productId));
						UserInventoryManager.current.InventoryUpdated();
						status = "<color=#00B4FFFF> Purchase successful! </color>";
						OpenNotif(status);
					}
				});
		} else {
			// Without a full pack list, the pending purchase is confirmed with no diamonds
			// credited, an error is shown, and the list is read again.
			IAPManager.Instance.m_StoreController.ConfirmPendingPurchase(IAPManager.Instance.m_StoreController.products.WithID(productId));
			status = "<color=#DC1062FF> Oops, something went wrong! </color>";
			OpenNotif(status);
			GetDataProduct ();
		}
    }

    /// <summary>
    /// Hides the loading panel and shows the message. The substring "succes" matches both
    /// "succesfully" and "successful", so every success text used here gets the blue bar and every
    /// other text gets the pink one.
    /// </summary>
    public void OpenNotif(string status)
    {
        loadingPanel.gameObject.SetActive(false);
        notifPanel.gameObject.SetActive(true);
        notifPanel.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = status;
        if (status.Contains("succes"))
        {
            notifPanel.transform.GetChild(0).GetChild(1).GetComponent<Image>().color = new Color32(0,180,255,255);
        }
        else{
            notifPanel.transform.GetChild(0).GetChild(1).GetComponent<Image>().color = new Color32(222,0,97,255);
        }
        
    }

    /// <summary>
    /// The button's sibling index selects the tier: 0 gives 1000 coin for 10 diamond, 1 gives 2250
    /// for 22, 2 gives 3550 for 34, 3 gives 4850 for 46, and any other index gives 6200 for 58.
    /// BuyCoin repeats this table, so both copies must change together.
    /// </summary>
    public void OpenConfirmBuyCoinBtn(Transform gm)
    {
        confirmBuyCoinPanel.SetActive(true);
        typeBuyCoin = gm.GetSiblingIndex();
        int CoinPrice = 0;
        int DiamondPrice = 0;
        switch(typeBuyCoin){
            case 0:
                CoinPrice = 1000;
                DiamondPrice = 10;
                break;
            case 1:
                CoinPrice = 2250;
                DiamondPrice = 22;
                break;
            case 2:
                CoinPrice = 3550;
                DiamondPrice = 34;
                break;
            case 3:
                CoinPrice = 4850;
                DiamondPrice = 46;
                break;
            default:
                CoinPrice = 6200;
                DiamondPrice = 58;
                break;
        }
        confirmBuyCoinPanel.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = CoinPrice + " Blr Coin?";
        // Shows the sprite from the clicked pack button's third child.
        confirmBuyCoinPanel.transform.GetChild(0).GetChild(1).GetComponent<Image>().sprite = gm.GetChild(2).GetComponent<Image>().sprite;
        confirmBuyCoinPanel.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = DiamondPrice.ToString();
    }

    /// <summary>
    /// Runs a transaction on the user's whole profile node so that the coin gain and diamond loss
    /// commit together. The handler overwrites the cached balances with the values it is given
    /// before it checks the price. For example, 30 diamonds with tier 1 (22 diamonds) leaves 8
    /// diamonds and adds 2250 coins.
    /// </summary>
    public void BuyCoin(){
        loadingPanel.SetActive(true);
        string status = "<color=#00B4FFFF> Purchased succesfully! </color>";
        dataReference.Child("UserProfile").Child(Backend.Instance.CurrentUser.UserId).RunTransaction(mutableData =>
            {
                object mutable = mutableData.Value;
                // Firebase may call the handler first with no local data. Returning success
                // unchanged then lets it run again with the server's value if that differs.
                if(mutable == null){

                }else{
                    if (mutableData.HasChild("Coin") && mutableData.HasChild("Diamond"))
                    {
                        UserInventoryManager.current.newUser.Coin = int.Parse(mutableData.Child("Coin").Value.ToString());
                        UserInventoryManager.current.newUser.Diamond = int.Parse(mutableData.Child("Diamond").Value.ToString());

                        int CoinPrice = 0;
                        int DiamondPrice = 0;
                        switch (typeBuyCoin)
                        {
                            case 0:
                                CoinPrice = 1000;
                                DiamondPrice = 10;
                                break;
                            case 1:
                                CoinPrice = 2250;
                                DiamondPrice = 22;
                                break;
                            case 2:
                                CoinPrice = 3550;
                                DiamondPrice = 34;
                                break;
                            case 3:
                                CoinPrice = 4850;
                                DiamondPrice = 46;
                                break;
                            default:
                                CoinPrice = 6200;
                                DiamondPrice = 58;
                                break;
                        }

                        // Aborts when the stored diamond balance is below the tier price, or when
                        // either field is missing.
                        if (UserInventoryManager.current.newUser.Diamond >= DiamondPrice)
                        {
                            UserInventoryManager.current.newUser.Diamond -= DiamondPrice;
                            UserInventoryManager.current.newUser.Coin += CoinPrice;
                            mutableData.Child("Coin").Value = UserInventoryManager.current.newUser.Coin;
                            mutableData.Child("Diamond").Value = UserInventoryManager.current.newUser.Diamond;
                            return TransactionResult.Success(mutableData);
                        }
                        else
                        {
                            return TransactionResult.Abort();
                        }
                    }
                    else
                    {
                        return TransactionResult.Abort();
                    }
                }
                return TransactionResult.Success(mutableData);
            }).ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        loadingPanel.SetActive(false);
                        status = "<color=#DC1062FF> Oops, something went wrong! </color>";
                        OpenNotif(status);
                    }
                    else if (task.IsCompleted)
                    {
                        loadingPanel.SetActive(false);
                        // Shows the cached balances that the handler last set.
                        DiamondText.text = UserInventoryManager.current.newUser.Diamond.ToString();
                        CoinText.text = UserInventoryManager.current.newUser.Coin.ToString();
                        status = "<color=#00B4FFFF> Purchase successful! </color>";
                        UserInventoryManager.current.InventoryUpdated();
                        OpenNotif(status);
                    }
                });
    }

    /// <summary>
    /// Category 2 opens with "concrete"; every other category opens with "animals".
    /// </summary>
    public void SwitchCategoryBtn(int category)
    {
        string subCats = "animals";
        if (category == 2)
        {
            subCats = "concrete";
        }
        StartCoroutine(SwitchCategory(category, subCats));
    }

    public void SwitchSubItemCategoryBtn(string category)
    {
        StartCoroutine(SwitchCategory(1, category));
    }
    public void SwitchSubMaterialCategoryBtn(string category){
        StartCoroutine(SwitchCategory(2, category));
    }

    /// <summary>
    /// Shows only the panel at categoryParent index category. For any category other than 0, and
    /// only when subCat differs from the one shown, it rebuilds that panel's grid: one button for
    /// each catalogue id containing subCat that is not flagged Infinite. It then loads the button
    /// sprites from an asset bundle and re-runs SetupItemList.
    /// </summary>
    IEnumerator SwitchCategory(int category, string subCat)
    {

        posCategory = category;

        loadingPanel.SetActive(true);
        for (int i = 0; i < categoryParent.childCount; i++)
        {
            categoryParent.GetChild(i).gameObject.SetActive(false);
        }
        categoryParent.GetChild(category).gameObject.SetActive(true);

        // Category 0 never rebuilds, and repeating the current sub-category only switches panels.
        if (category != 0 && subCategory != subCat)
        {
            subCategory = subCat;
            listItemContainer = categoryParent.GetChild(category).GetComponentInChildren<GridLayoutGroup>().transform;

            if (listItemContainer.childCount > 0)
            {
                for (int i = 0; i < listItemContainer.childCount; i++)
                {
                    // Destroy takes effect at the end of the frame, so the old buttons are still
                    // children while the new ones are added. They are gone by the time
                    // SetupItemList counts children, because the bundle load below yields first.
                    Destroy(listItemContainer.GetChild(i).gameObject);
                }
            }

            for (int i = 0; i < UserInventoryManager.current.itemData.idItem.Count; i++)
            {
                // This is a substring match, so any id that contains the sub-category text
                // anywhere is listed.
                if (UserInventoryManager.current.itemData.idItem[i].Contains(subCategory))
                {
                    if (!UserInventoryManager.current.itemData.Infinite[i])
                    {
                        Transform tempItemData;
                        if (tablet == true)
                        {
                            tempItemData = Instantiate(Resources.Load<Transform>("ItemShopTablet"));
                        }
                        else
                        {
                            tempItemData = Instantiate(Resources.Load<Transform>("ItemShop"));
                        }
                        tempItemData.SetParent(listItemContainer);
                        // tempItemData is declared inside the loop, so each listener captures its
                        // own button.
                        tempItemData.GetComponent<Button>().onClick.AddListener(() => OpenPurchaseItem(tempItemData.gameObject));
                        tempItemData.localScale = Vector3.one;

                        // The button name is the catalogue id. Purchase and bundle loading later
                        // look the item up by this name.
                        tempItemData.name = UserInventoryManager.current.itemData.idItem[i];

                        if (UserInventoryManager.current.itemData.Coin[i] > 0)
                        {
                            // A coin price of 0 means the item is priced in diamonds. Either
                            // number is padded with a fully transparent bar on each side.
                            tempItemData.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>().text = "<color=#FFFFFF00>|</color>"+UserInventoryManager.current.itemData.Coin[i] + "<color=#FFFFFF00>|</color>";
                        }
                        else
                        {
                            tempItemData.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>().text = "<color=#FFFFFF00>|</color>"+UserInventoryManager.current.itemData.Diamond[i] + "<color=#FFFFFF00>|</color>";
                        }

                        // inventoryData.listInventoryItem and limitInventoryItem are read as
                        // parallel lists: the index of the id in one gives the owned count in the
                        // other.
                        int index = UserInventoryManager.current.inventoryData.listInventoryItem.IndexOf(tempItemData.name);
                        if (index >= 0)
                        {

                            tempItemData.GetChild(2).GetComponentInChildren<Image>().color = new Color32(0, 180, 255, 255);
                            tempItemData.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = "<color=#FFFFFF00>|</color>"+UserInventoryManager.current.inventoryData.limitInventoryItem[index] + "<color=#FFFFFF00>|</color>";
                        }
                        else
                        {
                            // For an unowned item the badge is white, the count is 0, the
                            // background is transparent and the icon is drawn at about half alpha.
                            tempItemData.GetChild(2).GetComponent<Image>().color = new Color32(255, 255, 255, 255);
                            tempItemData.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = "<color=#FFFFFF00>|</color>"+0 + "<color=#FFFFFF00>|</color>";
                            tempItemData.GetComponent<Image>().color = new Color32(255, 255, 255, 0);
                            tempItemData.GetChild(0).GetComponent<Image>().color = new Color32(255, 255, 255, 125);
                        }

						// The display name is one '_' segment of the id with hyphens turned into
						// spaces: segment 2 for category 2, segment 3 otherwise. For example,
						// "a_b_c_Big-Tree" in category 1 shows "Big Tree". An id with too few
						// segments throws here.
						if (category == 2) {
							tempItemData.GetChild (4).GetComponent<TextMeshProUGUI> ().text = tempItemData.name.Split ('_') [2].Replace ('-', ' ');
						} else {
							tempItemData.GetChild (4).GetComponent<TextMeshProUGUI> ().text = tempItemData.name.Split ('_') [3].Replace ('-', ' ');
						}
                    }
                }
            }

            WWW www;
            if (category == 2)
            {
                // The bundle path is built from assetsPath, the platform folder and the lowercased
                // sub-category, with material bundles under materials/button. EscapeUriString
                // percent-encodes characters such as spaces.
                www = new WWW(System.Uri.EscapeUriString("file://" + assetsPath + platformType + "/materials/button/" + subCategory.ToLower() + ".drameren"));
            }
            else
            {
                www = new WWW(System.Uri.EscapeUriString("file://" + assetsPath + platformType + "/button/" + subCategory.ToLower() + ".drameren"));
            }

            yield return www;

            // Cancels any pending Invoke of ReloadScene on this component.
            CancelInvoke("ReloadScene");

            // If the load fails, the buttons keep the prefab's default icon.
            if (string.IsNullOrEmpty(www.error))
            {
                AssetBundle assetBundle = www.assetBundle;
                for (int i = 0; i < listItemContainer.childCount; i++)
                {
                    // Looks up each asset by its button name, which is the catalogue id. One load
                    // is awaited at a time, and any id missing from the bundle keeps the default
                    // icon.
                    AssetBundleRequest asset = assetBundle.LoadAssetAsync(listItemContainer.GetChild(i).name);

                    yield return asset;

                    if (asset.asset != null)
                    {
                        GameObject model = asset.asset as GameObject;
                        listItemContainer.GetChild(i).GetChild(0).GetComponent<Image>().sprite = model.GetComponent<Image>().sprite;
                    }
                }

                // Passing false frees the bundle but keeps the already-loaded sprites that the
                // buttons now use.
                assetBundle.Unload(false);
            }

            www.Dispose();

            Resources.UnloadUnusedAssets();
            // Runs only after a rebuild, once the destroyed buttons are gone and the grid holds
            // only the new ones.
            SetupItemList();
        }
        loadingPanel.SetActive(false);
    }

    /// <summary>
    /// Fills the popup from the clicked button. It copies the icon, shows the name from id segment
    /// 3 when there are more than 3 segments (otherwise segment 2), and takes the unit price from
    /// the catalogue. The coin price wins whenever it is above 0, and the other price is then set
    /// to 0.
    /// </summary>
    public void OpenPurchaseItem(GameObject gm)
    {
        popupPurchase.SetActive(true);
        popupPurchase.transform.GetChild(0).GetChild(1).GetComponent<Image>().sprite = gm.transform.GetChild(0).GetComponent<Image>().sprite;
        itemSelected = gm.name;

		if (itemSelected.Split ('_').Length > 3) {
			popupPurchase.transform.GetChild (0).GetChild (2).GetComponent<TextMeshProUGUI> ().text = itemSelected.Split ('_') [3].Replace ('-', ' ');
		} else {
			popupPurchase.transform.GetChild (0).GetChild (2).GetComponent<TextMeshProUGUI> ().text = itemSelected.Split ('_') [2].Replace ('-', ' ');
		}

        int index = UserInventoryManager.current.itemData.idItem.IndexOf(gm.name);
        // Resets the quantity to the first option before the prices change.
        popupPurchase.transform.GetChild(0).GetChild(6).GetComponent<TMP_Dropdown>().value = 0;
        if (UserInventoryManager.current.itemData.Coin[index] > 0)
        {
            priceCoin = UserInventoryManager.current.itemData.Coin[index];
            priceDiamond = 0;
            popupPurchase.transform.GetChild(0).GetChild(3).GetComponent<TextMeshProUGUI>().text = UserInventoryManager.current.itemData.Coin[index].ToString();
            popupPurchase.transform.GetChild(0).GetChild(3).GetChild(0).gameObject.SetActive(true);
            popupPurchase.transform.GetChild(0).GetChild(3).GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            priceDiamond = UserInventoryManager.current.itemData.Diamond[index];
            priceCoin = 0;
            popupPurchase.transform.GetChild(0).GetChild(3).GetComponent<TextMeshProUGUI>().text = UserInventoryManager.current.itemData.Diamond[index].ToString();
            popupPurchase.transform.GetChild(0).GetChild(3).GetChild(0).gameObject.SetActive(false);
            popupPurchase.transform.GetChild(0).GetChild(3).GetChild(1).gameObject.SetActive(true);
        }

        print(priceCoin + " = " + UserInventoryManager.current.newUser.Coin);

        // Only a coin price is compared with the balance. A diamond item has priceCoin 0, so its
        // button stays enabled, and the balance check is left to the transaction in
        // confirmPurchase.
        if (priceCoin > UserInventoryManager.current.newUser.Coin)
        {
            popupPurchase.transform.GetChild(0).GetChild(4).GetComponent<Button>().interactable = false;
        }
        else
        {
            popupPurchase.transform.GetChild(0).GetChild(4).GetComponent<Button>().interactable = true;
        }
    }
    /// <summary>
    /// Reads the quantity from the selected option's text and shows unit price times quantity. For
    /// example, 150 coin × 3 shows 450.
    /// </summary>
    public void UpdateTotalItem(TMP_Dropdown dropList)
    {
        itemCount = int.Parse(dropList.options[dropList.value].text);

        if (priceCoin > 0)
        {
            popupPurchase.transform.GetChild(0).GetChild(3).GetComponent<TextMeshProUGUI>().text = (priceCoin * itemCount).ToString();
            popupPurchase.transform.GetChild(0).GetChild(3).GetChild(0).gameObject.SetActive(true);
            popupPurchase.transform.GetChild(0).GetChild(3).GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            popupPurchase.transform.GetChild(0).GetChild(3).GetComponent<TextMeshProUGUI>().text = (priceDiamond * itemCount).ToString();
            popupPurchase.transform.GetChild(0).GetChild(3).GetChild(0).gameObject.SetActive(false);
            popupPurchase.transform.GetChild(0).GetChild(3).GetChild(1).gameObject.SetActive(true);
        }

    }
    /// <summary>
    /// Offers quantities from 1 up to the balance divided by the unit price, limited to 1..99. For
    /// example, 1000 coin at 150 each gives 6 options, "1" to "6". The options are rebuilt only
    /// when the count changes, so an unchanged list keeps its selection.
    /// </summary>
    public void UpdateValueDropdown(TMP_Dropdown dropList)
    {
        int maxItemCanBuy = 99;
        if (priceCoin > 0)
        {
            maxItemCanBuy = UserInventoryManager.current.newUser.Coin / priceCoin;
        }
        else
        {
            maxItemCanBuy = UserInventoryManager.current.newUser.Diamond / priceDiamond;
        }

        if (maxItemCanBuy > 99)
        {
            maxItemCanBuy = 99;
        }
        else if (maxItemCanBuy < 1)
        {
            // At least one option is always offered, even when the balance cannot pay for one
            // item.
            maxItemCanBuy = 1;
        }
        if (dropList.options.Count != maxItemCanBuy)
        {
            dropList.options.Clear();
            List<string> itemList = new List<string>();
            for (int i = 1; i < maxItemCanBuy + 1; i++)
            {
                itemList.Add(i.ToString());
            }
            dropList.AddOptions(itemList);
        }
    }

    public void confirmPurchaseBtn(TMP_Dropdown dropdownValue)
    {
        StartCoroutine(confirmPurchase(dropdownValue));
    }

    /// <summary>
    /// Buys in four steps: read the current price, read the owned count, charge the currency in a
    /// transaction, then write the new count. The first two reads are polled each frame with a
    /// 60-second limit measured in Time.deltaTime. A failed read or a timeout skips everything
    /// after it and hides the loading panel.
    /// </summary>
    IEnumerator confirmPurchase(TMP_Dropdown dropdownValue)
    {

        loadingPanel.SetActive(true);
        float timeOutFloat = 0;
        bool timeOut = false;
        bool getItemData = false;
        int currentLimit = 0;
        // The quantity is fixed here, so changing the dropdown during the purchase has no effect.
        int limitItem = int.Parse(dropdownValue.options[dropdownValue.value].text);
        dataReference.Child("ItemData").Child(itemSelected).GetValueAsync().ContinueWith(task =>
                                        {
                                            if (task.IsFaulted)
                                            {
                                                Debug.Log("gagal dapet data");
                                                timeOut = true;
                                                getItemData = true;
                                            }
                                            else if (task.IsCompleted)
                                            {
                                                DataSnapshot result = task.Result;
                                                // The server's prices replace the ones the popup
                                                // showed and decide which currency is charged.
                                                priceCoin = int.Parse(result.Child("Coin").Value.ToString());
                                                priceDiamond = int.Parse(result.Child("Diamond").Value.ToString());
                                                getItemData = true;
                                            }
                                        });
        // A timeout sets both flags, so the loop ends and the timeOut check below skips the
        // remaining steps.
        while (!getItemData)
        {
            timeOutFloat += 1 * Time.deltaTime;
            if (timeOutFloat > 60)
            {
                timeOut = true;
                getItemData = true;
            }
            yield return null;
        }

        if (getItemData && !timeOut)
        {
            // Both flags are reset so the same wait loop can be used for the inventory read.
            getItemData = false;
            timeOutFloat = 0;
            dataReference.Child("UserInventory").Child(Backend.Instance.CurrentUser.UserId).Child(itemSelected).GetValueAsync().ContinueWith(task2 =>
                                                                                                                                            {
                                                                                                                                                Debug.Log("get inventory");
                                                                                                                                                if (task2.IsFaulted)
                                                                                                                                                {
                                                                                                                                                    Debug.Log("gagal dapet data");
                                                                                                                                                    timeOut = true;
                                                                                                                                                    getItemData = true;
                                                                                                                                                }
                                                                                                                                                else if (task2.IsCompleted)
                                                                                                                                                {
                                                                                                                                                    Debug.Log("complete");
                                                                                                                                                    // No stored entry means none owned yet, so
                                                                                                                                                    // currentLimit stays 0.
                                                                                                                                                    if (!string.IsNullOrEmpty(task2.Result.GetRawJsonValue()))
                                                                                                                                                    {
                                                                                                                                                        Debug.Log("sampe sini "+task2.Result.GetRawJsonValue());
                                                                                                                                                        DataSnapshot dataUser = task2.Result;
                                                                                                                                                        currentLimit = int.Parse(dataUser.Value.ToString());
                                                                                                                                                        Debug.Log("dapet data " + currentLimit);
                                                                                                                                                        getItemData = true;
                                                                                                                                                    }
                                                                                                                                                    else
                                                                                                                                                    {
                                                                                                                                                        Debug.Log(" result null");
                                                                                                                                                        getItemData = true;
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                            });
            while (!getItemData)
            {
                timeOutFloat += 1 * Time.deltaTime;
                if (timeOutFloat > 60)
                {
                    timeOut = true;
                    getItemData = true;
                }
                yield return null;
            }
        }
        if (getItemData && !timeOut)
        {
            string getPrice = "Coin";
            // A nonzero diamond price always selects the Diamond field, even if a coin price is
            // also set.
            if (priceDiamond > 0)
            {
                getPrice = "Diamond";
            }
            // The transaction covers only the one currency field. For example, 500 coin with price
            // 150 and quantity 3 costs 450, so 50 is stored and cached.
            dataReference.Child("UserProfile").Child(Backend.Instance.CurrentUser.UserId).Child(getPrice).RunTransaction(mutableData =>
                {
                    object mutable = mutableData.Value;
                    if(mutable == null){
                        
                    }else{
                        
                        int value = int.Parse(mutable.ToString());
                        if (getPrice == "Coin")
                        {
                            if (value >= priceCoin * limitItem)
                            {
                                value -= (priceCoin * limitItem);
                                mutableData.Value = value;
                                UserInventoryManager.current.newUser.Coin = value;
                                return TransactionResult.Success(mutableData);
                            }
                            else
                            {
                                return TransactionResult.Abort();
                            }
                        }
                        else
                        {
                            if (value >= priceDiamond * limitItem)
                            {
                                value -= (priceDiamond * limitItem);
                                mutableData.Value = value;
                                UserInventoryManager.current.newUser.Diamond = value;
                                return TransactionResult.Success(mutableData);
                            }
                            else
                            {
                                return TransactionResult.Abort();
                            }
                        }
                    }

                    // Firebase may first call this with no cached value. Success without a change
                    // lets it call again with the server's value.
                    return TransactionResult.Success(mutableData);
                }).ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            loadingPanel.SetActive(false);
                        }
                        else if (task.IsCompleted)
                        {
                            // The new stored count is the bought quantity plus the count read
                            // earlier. For example, 3 bought with 2 owned gives 5.
                            int tempLimit = limitItem + currentLimit;
                            dataReference.Child("UserInventory").Child(Backend.Instance.CurrentUser.UserId).Child(itemSelected).SetValueAsync(tempLimit).ContinueWith(updateInventory =>
                                                                                                                                                                    {
                                if (updateInventory.IsFaulted)
                                {
                                    loadingPanel.SetActive(false);
                                }
                                else if (updateInventory.IsCompleted)
                                {

                                    // The index is looked up in _listInventoryItem but used on
                                    // inventoryData.limitInventoryItem, so the two lists must keep
                                    // the same order.
                                    int index = UserInventoryManager.current._listInventoryItem.IndexOf(itemSelected);
                                    if (index >= 0)
                                    {
                                        UserInventoryManager.current.inventoryData.limitInventoryItem[index] = tempLimit;

                                        // While EditorManager exists, _limitInventoryItem holds
                                        // the count still available: the total minus the copies
                                        // under creationHolder, never below 0. For example, a
                                        // total of 5 with 2 placed gives 3.
                                        if (EditorManager.current != null)
                                        {
                                            int setChildLimit = 0;
                                            // For ids with fewer than four segments, placed copies
                                            // are counted by renderer material names containing
                                            // the id; for other ids, by transform names, including
                                            // inactive ones.
                                            if (itemSelected.Split('_').Length < 4)
                                            {
                                                setChildLimit = tempLimit - EditorManager.current.creationHolder.transform.GetComponentsInChildren<Renderer>().Count(x => x.material.name.Contains(itemSelected));
                                            }
                                            else
                                            {
                                                setChildLimit = tempLimit - EditorManager.current.creationHolder.transform.GetComponentsInChildren<Transform>(true).Count(x => x.name.Contains(itemSelected));
                                            }
                                            if (setChildLimit < 0)
                                            {
                                                setChildLimit = 0;
                                            }
                                            UserInventoryManager.current._limitInventoryItem[index] = setChildLimit;
                                        }
                                    }
                                    else
                                    {
                                        // A newly owned item is appended to all four lists
                                        // together so they stay parallel.
                                        UserInventoryManager.current.inventoryData.limitInventoryItem.Add(tempLimit);
                                        UserInventoryManager.current.inventoryData.listInventoryItem.Add(itemSelected);
                                        UserInventoryManager.current._limitInventoryItem.Add(tempLimit);
                                        UserInventoryManager.current._listInventoryItem.Add(itemSelected);
                                    }
                                    CoinText.text = UserInventoryManager.current.newUser.Coin.ToString();
                                    DiamondText.text = UserInventoryManager.current.newUser.Diamond.ToString();

                                    // Clearing subCategory forces SwitchCategory to rebuild the
                                    // same grid, so the new owned count is shown.
                                    string tempCategory = subCategory;
                                    subCategory = string.Empty;
                                    StartCoroutine(SwitchCategory(posCategory, tempCategory));

                                    UserInventoryManager.current.updateLimitContainer(itemSelected);
                                    UserInventoryManager.current.InventoryUpdated();
                                    loadingPanel.SetActive(false);
                                }
                            });
                        }
                    });
        }
        else
        {
            loadingPanel.SetActive(false);
        }

    }

    /// <summary>
    /// Unloads the shop first, even when the target scene is the current one. Any current scene
    /// whose name contains "Explore" is treated as ExplorePage. A different scene is loaded after
    /// the stored pagination id is cleared.
    /// </summary>
    public void ChangeSceneMenu(string sceneName)
    {
        closePurchase();
        string curScene = GameStatic.CurrentScene;
        if (curScene.Contains("Explore"))
        {
            curScene = "ExplorePage";
        }
        if (curScene != sceneName)
        {
            if (Backend.Instance != null)
            {
                Backend.Instance._ExploreDataModule.FreshPageIDPagination = string.Empty;
            }
            SceneManager.LoadScene(sceneName);
        }
    }
}
