/*
 * Prices, item and amount are static and are set before the panel is used. When priceDiamond is
 * above 0, diamonds are charged; otherwise coins. The inventory transaction runs only after the
 * payment transaction. Both results are then copied into UserInventoryManager, whose listeners and
 * limit badges refresh.
 */
using System;
using Firebase.Database;
using TMPro;
using UnityEngine;

// The purchase the store panel is about to make. Buying pays as the shop does: the price times the amount comes
// off UserProfile/{uid} Coin (or Diamond) in a transaction that refuses too little, and the amount is added to
// UserInventory/{uid}/{itemName}. The panel (child 0) then gives way to the notice (child 1).
public class StoreManager : MonoBehaviour
{
    public static int priceCoin;
    public static int priceDiamond;
    public static string itemName;
    public static int itemCount;

    public void UpdateTotalItem(TMP_Dropdown dropList)
    {
        // The chosen option's text must be an integer, as int.Parse throws otherwise.
        itemCount = int.Parse(dropList.options[dropList.value].text);
        // For example, priceCoin 50, priceDiamond 0 and option "3" show 150.
        transform.GetChild(0).GetChild(5).GetComponent<TextMeshProUGUI>().text = ((priceDiamond > 0 ? priceDiamond : priceCoin) * itemCount).ToString();
    }

    public void BuyItem()
    {
        // Copies the statics first, so changes made while the transactions run do not alter this
        // purchase.
        string item = itemName;
        int count = itemCount;
        string getPrice = priceDiamond > 0 ? "Diamond" : "Coin";
        int total = (priceDiamond > 0 ? priceDiamond : priceCoin) * count;
        string uid = Backend.Instance.CurrentUser.UserId;
        DatabaseReference data = Backend.Instance._UserDataModule.dataReference;
        data.Child("UserProfile").Child(uid).Child(getPrice).RunTransaction(mutableData => {
            // A missing balance, or one below the total, aborts with nothing written.
            if (mutableData.Value == null || Convert.ToInt32(mutableData.Value) < total) {
                return TransactionResult.Abort();
            }
            mutableData.Value = Convert.ToInt32(mutableData.Value) - total;
            return TransactionResult.Success(mutableData);
        }).ContinueWith(task => {
            if (task.IsFaulted) {
                Notify("Purchase failed!");
                return;
            }
            UserInventoryManager inventory = UserInventoryManager.current;
            if (getPrice == "Coin") {
                // The snapshot holds the balance after the deduction was committed.
                inventory.newUser.Coin = Convert.ToInt32(task.Result.Value);
            } else {
                inventory.newUser.Diamond = Convert.ToInt32(task.Result.Value);
            }
            data.Child("UserInventory").Child(uid).Child(item).RunTransaction(mutableData => {
                mutableData.Value = (mutableData.Value == null ? 0 : Convert.ToInt32(mutableData.Value)) + count;
                return TransactionResult.Success(mutableData);
            }).ContinueWith(added => {
                // The owned count after this purchase was added.
                int owned = Convert.ToInt32(added.Result.Value);
                int index = inventory.inventoryData.listInventoryItem.IndexOf(item);
                if (index >= 0) {
                    // Sets the raw owned count. UpdateAllLimitCreation then derives what is left
                    // from it.
                    inventory.inventoryData.limitInventoryItem[index] = owned;
                } else {
                    // New items go on both list pairs together, so indices stay aligned between
                    // names and counts.
                    inventory.inventoryData.listInventoryItem.Add(item);
                    inventory.inventoryData.limitInventoryItem.Add(owned);
                    inventory._listInventoryItem.Add(item);
                    inventory._limitInventoryItem.Add(owned);
                }
                inventory.UpdateAllLimitCreation();
                inventory.InventoryUpdated();
                Notify("Purchase successful!");
            });
        });
    }

    void Notify(string status) {
        // Hides the purchase panel and shows the notice with the message.
        transform.GetChild(0).gameObject.SetActive(false);
        transform.GetChild(1).gameObject.SetActive(true);
        transform.GetChild(1).GetComponentInChildren<TextMeshProUGUI>().text = status;
    }
}
