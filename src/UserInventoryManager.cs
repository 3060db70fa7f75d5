/*
 * Initialize starts three independent reads that may finish in any order. Each read sets its own
 * flag (dataUser, loadItemData, loadInventoryData), and a failed read leaves earlier data in
 * place. inventoryData keeps the owned counts as read. _listInventoryItem and _limitInventoryItem
 * are copies holding what is left after the creation, which UpdateAllLimitCreation recomputes and
 * announces by item name.
 */
using System.Collections.Generic;
using System.Linq;
using Firebase.Database;
using UnityEngine;

// The signed-in user's wallet (UserProfile/{uid} Coin and Diamond), the item catalogue (ItemData) and the
// inventory (UserInventory/{uid}/{itemId}: how many the user owns), loaded by Initialize, with change notifications.
// Only what the user holds in the inventory is limited: what is left is the owned count less the blocks of the
// creation using it (-1: not limited).
public class UserInventoryManager : MonoBehaviour {
    public delegate void InventoryEvent();
    public delegate void ContainerLimitEvent(string itemName, string status);

    /// <summary>
    /// Set in Awake; the last instance to wake is the one others reach.
    /// </summary>
    public static UserInventoryManager current;
    /// <summary>
    /// Static, so badges subscribe without a reference. They receive the item name and an empty
    /// status.
    /// </summary>
    public static ContainerLimitEvent updateContainerLimit;

    public UserProfileDummy newUser = new UserProfileDummy();
    public ItemData itemData = new ItemData();
    public InventoryData inventoryData = new InventoryData();
    public List<string> _listInventoryItem = new List<string>();
    public List<int> _limitInventoryItem = new List<int>();
    public bool dataUser;
    public bool loadInventoryData;
    public bool loadItemData;

    public InventoryEvent OnProfileInitialized;
    public InventoryEvent OnInventoryUpdated;

    void Awake() {
        current = this;
    }

    public void Initialize() {
        // Without a user nothing loads and the flags stay as they were.
        if (Backend.Instance.CurrentUser == null) {
            return;
        }
        string uid = Backend.Instance.CurrentUser.UserId;
        DatabaseReference data = Backend.Instance._UserDataModule.dataReference;
        data.Child("UserProfile").Child(uid).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                return;
            }
            newUser.Coin = Amount(task.Result, "Coin");
            newUser.Diamond = Amount(task.Result, "Diamond");
            dataUser = true;
            if (OnProfileInitialized != null) {
                OnProfileInitialized();
            }
        });
        data.Child("ItemData").GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                return;
            }
            // Rebuilt on each load, so repeated Initialize calls do not duplicate entries. idItem,
            // Coin, Diamond and Infinite share indices.
            itemData = new ItemData();
            foreach (DataSnapshot item in task.Result.Children) {
                itemData.idItem.Add(item.Key);
                itemData.Coin.Add(Amount(item, "Coin"));
                itemData.Diamond.Add(Amount(item, "Diamond"));
                // A missing Infinite child counts as false.
                itemData.Infinite.Add(item.HasChild("Infinite") && System.Convert.ToBoolean(item.Child("Infinite").Value));
            }
            loadItemData = true;
        });
        data.Child("UserInventory").Child(uid).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                return;
            }
            inventoryData = new InventoryData();
            foreach (DataSnapshot item in task.Result.Children) {
                inventoryData.listInventoryItem.Add(item.Key);
                inventoryData.limitInventoryItem.Add(System.Convert.ToInt32(item.Value));
            }
            // Copies the lists, so lowering the remaining limits never loses the owned counts kept
            // in inventoryData.
            _listInventoryItem = new List<string>(inventoryData.listInventoryItem);
            _limitInventoryItem = new List<int>(inventoryData.limitInventoryItem);
            loadInventoryData = true;
            // Counts the creation against the fresh counts and notifies the badges.
            UpdateAllLimitCreation();
        });
    }

    static int Amount(DataSnapshot record, string key) {
        // A missing child counts as 0.
        return record.HasChild(key) ? System.Convert.ToInt32(record.Child(key).Value) : 0;
    }

    public int countItemLimit(string itemName) {
        int index = _listInventoryItem.IndexOf(itemName);
        // For example, an owned item with 3 left returns 3, and an item not in the inventory
        // returns -1.
        return index < 0 ? -1 : _limitInventoryItem[index];
    }

    public int checkPriceCoin(string itemName) {
        int index = itemData.idItem.IndexOf(itemName);
        // An item not in the catalogue costs 0.
        return index < 0 ? 0 : itemData.Coin[index];
    }

    public int checkPriceDiamond(string itemName) {
        int index = itemData.idItem.IndexOf(itemName);
        return index < 0 ? 0 : itemData.Diamond[index];
    }

    // Counts again what each limited item has left beside the creation in the editor, and refreshes its badges.
    public void UpdateAllLimitCreation() {
        // Bounded by both lists, so a length mismatch cannot index past either one.
        for (int i = 0; i < _listInventoryItem.Count && i < inventoryData.limitInventoryItem.Count; i++) {
            // For example, owning 5 while the creation uses 7 gives max(0, -2) = 0 left.
            _limitInventoryItem[i] = Mathf.Max(0, inventoryData.limitInventoryItem[i] - UsedInCreation(_listInventoryItem[i]));
            updateLimitContainer(_listInventoryItem[i]);
        }
    }

    // Materials have three parts to their name (01_bricks_red), items four (01_animals_01_cat).
    static int UsedInCreation(string itemName) {
        if (EditorManager.current == null || EditorManager.current.creationHolder == null) {
            return 0;
        }
        Transform creation = EditorManager.current.creationHolder.transform;
        // "01_bricks_red" splits into 3 parts and counts renderers, inactive ones included, whose
        // shared material name contains it.
        if (itemName.Split('_').Length < 4) {
            return creation.GetComponentsInChildren<Renderer>(true).Count(x => x.sharedMaterial != null && x.sharedMaterial.name.Contains(itemName));
        }
        // "01_animals_01_cat" splits into 4 parts and counts every transform, including the holder
        // itself, whose name contains it.
        return creation.GetComponentsInChildren<Transform>(true).Count(x => x.name.Contains(itemName));
    }

    public void updateLimitContainer(string itemName) {
        if (updateContainerLimit != null) {
            // An empty status is passed with each name.
            updateContainerLimit(itemName, string.Empty);
        }
    }

    public void InventoryUpdated() {
        if (OnInventoryUpdated != null) {
            OnInventoryUpdated();
        }
    }
}
