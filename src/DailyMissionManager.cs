/*
 * Keeps today's five mission statuses in MissionStatus, indexed the same way as the description
 * and prize arrays. GetMission resets and reloads them, then marks the open-the-game mission done.
 * The counting methods turn a 0 into 1, both locally and in the database. Claims turn a 1 into 2
 * and credit the prize. initilized tells callers when the load has finished.
 */
using Firebase.Database;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The day's missions of the signed-in user: daily-missions/{uid}/{yyyy-MM-dd}/{index} = status
// (0 not done, 1 done and not claimed, 2 claimed). A claim adds its prize to UserProfile/{uid} and reloads the wallet.
public class DailyMissionManager : MonoBehaviour {
    public static DailyMissionManager Instance;

    public bool initilized;
    public string[] MissionDescription = { "Like a project", "Comment on a project", "Share your creation", "Open the game today", "Complete all missions" };
    public int[] MissionPrizeCoin = { 50, 50, 100, 20, 0 };
    public int[] MissionPrizeDiamond = { 0, 0, 0, 0, 5 };
    public int[] MissionStatus = new int[5];

    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// The date comes from the device's local clock, so the mission day rolls over at local
    /// midnight.
    /// </summary>
    DatabaseReference Today() {
        return FirebaseDatabase.DefaultInstance.RootReference.Child("daily-missions")
            .Child(Backend.Instance.CurrentUser.UserId).Child(System.DateTime.Now.ToString("yyyy-MM-dd"));
    }

    public void GetMission() {
        initilized = false;
        // The array size follows MissionDescription, so a fresh load starts every mission at 0.
        MissionStatus = new int[MissionDescription.Length];
        if (Backend.Instance.CurrentUser == null) {
            // With no signed-in user every status stays 0 and the load still counts as finished.
            initilized = true;
            return;
        }
        Today().GetValueAsync().ContinueWith(task => {
            // A failed read keeps all zeros but still marks the open-the-game mission below.
            if (!task.IsFaulted) {
                foreach (DataSnapshot mission in task.Result.Children) {
                    int index;
                    // Keys that are not numbers, or that lie beyond the array, are skipped.
                    if (int.TryParse(mission.Key, out index) && index < MissionStatus.Length) {
                        MissionStatus[index] = System.Convert.ToInt32(mission.Value);
                    }
                }
            }
            Counting(3);
            initilized = true;
        });
    }

    void Counting(int index) {
        // Only a 0 becomes 1, so repeated likes or shares write nothing more. Without a user
        // nothing changes.
        if (Backend.Instance.CurrentUser == null || MissionStatus[index] != 0) {
            return;
        }
        MissionStatus[index] = 1;
        Today().Child(index.ToString()).SetValueAsync(1);
    }

    public void CountingLikeMission(string projectID) {
        Counting(0);
    }

    public void CountingCommentMission(string projectID) {
        Counting(1);
    }

    public void CountingShareMission() {
        Counting(2);
    }

    public void ClaimRewardBtn(int index) {
        Claim(index);
        ReloadMenu();
    }

    public void ClaimAllRewardBtn() {
        for (int i = 0; i < MissionStatus.Length; i++) {
            Claim(i);
        }
        ReloadMenu();
    }

    void Claim(int index) {
        // Only done-but-unclaimed missions pay, so ClaimAllRewardBtn quietly skips the rest.
        if (MissionStatus[index] != 1) {
            return;
        }
        MissionStatus[index] = 2;
        Today().Child(index.ToString()).SetValueAsync(2);
        FirebaseDatabase.DefaultInstance.RootReference.Child("UserProfile").Child(Backend.Instance.CurrentUser.UserId).RunTransaction(data => {
            Dictionary<string, object> profile = data.Value as Dictionary<string, object> ?? new Dictionary<string, object>();
            // A missing Coin or Diamond counts as 0. For example, claiming index 2 turns Coin 300
            // into 400 and leaves Diamond as it was.
            profile["Coin"] = (profile.ContainsKey("Coin") ? System.Convert.ToInt64(profile["Coin"]) : 0) + MissionPrizeCoin[index];
            profile["Diamond"] = (profile.ContainsKey("Diamond") ? System.Convert.ToInt64(profile["Diamond"]) : 0) + MissionPrizeDiamond[index];
            data.Value = profile;
            return TransactionResult.Success(data);
        }).ContinueWith(task => {
            // Reloads the wallet only after the transaction succeeds.
            if (!task.IsFaulted && UserInventoryManager.current != null) {
                UserInventoryManager.current.Initialize();
            }
        });
    }

    void ReloadMenu() {
        DailyMissionMenu menu = FindObjectOfType<DailyMissionMenu>();
        if (menu != null) {
            menu.ReloadMissionMenu();
        }
    }
}
