using Firebase.Database;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

// The daily sign-in reward: the first check of a day adds RewardCoin coins to UserProfile/{uid}, which keeps the day in DailyReward.
public class DailyRewardManager : MonoBehaviour {
    public int RewardCoin = 10;

    public void CheckDailyRewardData() {
        if (Backend.Instance.CurrentUser == null) {
            return;
        }
        // The day is the device's local date; it is compared as text with the stored DailyReward.
        string today = System.DateTime.Now.ToString("yyyy-MM-dd");
        Backend.Instance._UserDataModule.dataReference.Child("UserProfile").Child(Backend.Instance.CurrentUser.UserId).RunTransaction(data => {
            Dictionary<string, object> profile = data.Value as Dictionary<string, object>;
            // The transaction may first see an empty local value. Returning success lets Firebase
            // run it again with the server's data.
            if (profile == null) {
                return TransactionResult.Success(data);
            }
            if (profile.ContainsKey("DailyReward") && profile["DailyReward"].ToString() == today) {
                return TransactionResult.Abort();
            }
            // Coin is read as a 64-bit number, and an absent value counts as 0. With Coin 25 and
            // RewardCoin 10, the result is 35.
            profile["Coin"] = (profile.ContainsKey("Coin") ? System.Convert.ToInt64(profile["Coin"]) : 0) + RewardCoin;
            profile["DailyReward"] = today;
            data.Value = profile;
            return TransactionResult.Success(data);
        }).ContinueWith(task => {
            // The continuation runs on the main thread, so Unity objects can be touched.
            if (!task.IsFaulted && UserInventoryManager.current != null) {
                UserInventoryManager.current.Initialize();
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }
}
