using Firebase.Database;
using UnityEngine;

// The signed-in user's wallet: UserProfile/{uid} Coin and Diamond, loaded by Initialize.
public class UserInventoryManager : MonoBehaviour {
    public delegate void InventoryEvent();

    public static UserInventoryManager current;

    public UserProfileDummy newUser = new UserProfileDummy();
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
}
