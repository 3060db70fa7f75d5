using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;

// The signed-in user's wallet (UserProfile/{uid} Coin and Diamond, loaded by Initialize), the item catalogue
// and the inventory limits (-1: not limited), with change notifications.
public class UserInventoryManager : MonoBehaviour {
    public delegate void InventoryEvent();
    public delegate void ContainerLimitEvent(string itemName, string status);

    public static UserInventoryManager current;
    public static ContainerLimitEvent updateContainerLimit;

    public UserProfileDummy newUser = new UserProfileDummy();
    public ItemData itemData = new ItemData();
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
        if (Backend.Instance.CurrentUser == null) {
            return;
        }
        Backend.Instance._UserDataModule.dataReference.Child("UserProfile").Child(Backend.Instance.CurrentUser.UserId).GetValueAsync().ContinueWith(task => {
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
    }

    static int Amount(DataSnapshot profile, string key) {
        return profile.HasChild(key) ? System.Convert.ToInt32(profile.Child(key).Value) : 0;
    }

    public int countItemLimit(string itemName) {
        int index = _listInventoryItem.IndexOf(itemName);
        return index < 0 ? -1 : _limitInventoryItem[index];
    }

    public int checkPriceCoin(string itemName) {
        int index = itemData.idItem.IndexOf(itemName);
        return index < 0 ? 0 : itemData.Coin[index];
    }

    public int checkPriceDiamond(string itemName) {
        int index = itemData.idItem.IndexOf(itemName);
        return index < 0 ? 0 : itemData.Diamond[index];
    }

    // Tells the badges of every limited item to show its count again.
    public void UpdateAllLimitCreation() {
        foreach (string item in _listInventoryItem.ToArray()) {
            if (updateContainerLimit != null) {
                updateContainerLimit(item, string.Empty);
            }
        }
    }
}
