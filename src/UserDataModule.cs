/*
 * Keeps the signed-in user's profile, Facebook friends and item inventory in memory, and mirrors
 * them to Firebase Realtime Database, Firebase Storage and the Facebook Graph API. Every request
 * is asynchronous. Most database continuations are scheduled on the captured synchronization
 * context, and results come back through the public delegate fields or through Backend.Instance
 * events rather than through return values. Profiles live under UserProfile/{firebaseID}. The
 * nodes usernames/{name} and facebook-users/{facebookID} serve as reverse lookups, which the
 * username and friend flows read and write. Friend data is filled in stages: the Graph friend
 * list, then Firebase ID lookups, then profile reads. Friend pictures are then fetched one at a
 * time through the shared friendIndex cursor.
 */
using Firebase.Auth;
using Firebase.Database;
using Facebook.MiniJSON;
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using GoShared;
using Firebase.Storage;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Reaches the database and storage through dataReference and storageReference, which this class
/// does not declare itself. Coroutines are started on Backend.Instance.
/// </summary>
public class UserDataModule : DataModule {
    // Event Ref
    public delegate void FacebookEvent();
    /// <summary>
    /// Callback shapes for the public event fields below. Every raise site checks its field for
    /// null first, so a field nobody has subscribed to is skipped.
    /// </summary>
    public delegate void ItemEvent();
    public delegate void InventoryEvent();
    public delegate void DBCreationEvent(List<Dictionary<string, object>> result);
    public delegate void EmailEvent(bool signedIn);
    public delegate void authState(bool isLoggedIn, string accessToken);
    public delegate void UpdateProfile(bool status, string message);
    public delegate void GetPhoto(string userID, Sprite sprite);
    public delegate void GetUsername(string userID, string name);
    public delegate void ExploreProfile(UserInfo profile);
    public delegate void ProfileEvent();

    // User Profile
    public bool IsConnectedToFacebook;
    /// <summary>
    /// Set to true once GetUserProfile completes a read. FBSignOut clears it together with
    /// IsConnectedToFacebook.
    /// </summary>
    public bool IsEmailSignedIn;
    /// <summary>
    /// Replaced by a new object in GetUserProfile and UpdateUserProfileFB, so a reference held
    /// elsewhere to the old object does not see later changes.
    /// </summary>
    public UserInfo CurrentUserInfo;
    /// <summary>
    /// Stays null until a friend list arrives. GetFacebookFriend does not reload while it holds at
    /// least one entry.
    /// </summary>
    public List<UserInfo> FacebookFriends;
    public Inventory Inventory = new Inventory();

    public FacebookEvent onGetFacebookFriend;
    public FacebookEvent onGetFacebookUserInfo;
    public FacebookEvent OnGetProfilePictureEvent;
    public InventoryEvent OnRetrieveInventory;
    public DBCreationEvent OnRetrieveCreation;
    public EmailEvent OnEmailEvent;
    public EmailEvent OnAutoSignInEmail;
    public authState OnAuthStateChange;
    public UpdateProfile OnProfileUpdated;
    public GetPhoto OnGetProfilePicture;
    public GetUsername OnGetName;
    public ExploreProfile OnGetExploreProfile;
    public ExploreProfile OnGetFollowerProfile;
    public ExploreProfile OnGetFacebookFriendProfile;
    public ProfileEvent OnProfilePictureUpdated;
    public ExploreProfile OnGetFriendProfile;

    /// <summary>
    /// Cursor into FacebookFriends for the sequential picture chain. FetchTexture advances it and
    /// ResetIndex sets it back to 0.
    /// </summary>
    private int friendIndex;
    /// <summary>
    /// Counts completed Firebase ID lookups for the current friend list, so GetFriendProfile starts
    /// only after every lookup has answered.
    /// </summary>
    private int friendLookups;

    private bool status;
    private string message;

    /// <summary>
    /// Calling Initialize here means saved IDs are restored as soon as the module is constructed.
    /// </summary>
    public UserDataModule() {
        Initialize();
    }

    public override void Initialize() {
        base.Initialize();
        CurrentUserInfo = new UserInfo();
        friendIndex = 0;

        // Saved IDs are only read from PlayerPrefs here; no shown method writes these keys.
        if (PlayerPrefs.HasKey("FacebookID")) {
            CurrentUserInfo.FacebookID = PlayerPrefs.GetString("FacebookID");
        }

        if (PlayerPrefs.HasKey("FirebaseID")) {
            CurrentUserInfo.FirebaseID = PlayerPrefs.GetString("FirebaseID");
            // A saved FirebaseID starts a profile fetch at once, which later raises
            // Backend.Instance.OnEmailEvent(true) and sets IsEmailSignedIn.
            GetUserProfile(CurrentUserInfo.FirebaseID);
        }
    }

    /// <summary>
    /// Creates the profile record for an email sign-up. CurrentUserInfo is not changed here;
    /// GetUserProfile loads it.
    /// </summary>
    public void AddUserEmailProfile(string firebaseID, string email, string name) {
        // Assign user profile with firebase email id
        UserInfo userInfo = new UserInfo {
            FirebaseID = firebaseID,
            FacebookID = string.Empty,
            Email = email,
            Name = name,
            ProfilePicture = null
        };

        // push user db
        string json = JsonUtility.ToJson(userInfo);
        // SetRawJsonValueAsync replaces the whole node with this serialized object, so any
        // children it does not write are removed.
        dataReference.Child("UserProfile").Child(firebaseID).SetRawJsonValueAsync(json).ContinueWith(task => {
            if (task.IsFaulted) {
                Debug.Log("gagal cuy");
                return;
            } else if (task.IsCompleted) {

            }
        });
    }

    // Username only
    public void UpdateUserProfile(string username) {
        // The old name is captured before the overwrite so that its usernames entry can be removed
        // only after the database confirms the new one.
        string oldUsername = CurrentUserInfo.Username;
        CurrentUserInfo.Username = username;
        // Writes only the Username field. The usernames entry for the new name must already exist,
        // and SetUsername claims it before calling here.
        dataReference.Child("UserProfile").Child(CurrentUserInfo.FirebaseID).Child("Username").SetValueAsync(username).ContinueWith(task => {
            if (task.IsFaulted) {
            } else if (task.IsCompleted) {
                // Only a real change removes the old mapping. For example, renaming "ann" to "bob"
                // deletes usernames/ann, while "ann" to "ann", or a first name set from empty,
                // deletes nothing.
                if (!string.IsNullOrEmpty(oldUsername) && oldUsername != username) {
                    dataReference.Child("usernames").Child(oldUsername).RemoveValueAsync();
                }
            }
        });
    }

    // Username, Bio, Name
    public void UpdateUserProfile(string username, string bio, string name) {
        // The in-memory copy takes all three values immediately, including empty ones, even though
        // the database only receives the non-empty ones.
        string oldUsername = CurrentUserInfo.Username;
        CurrentUserInfo.Bio = bio;
        CurrentUserInfo.Name = name;
        CurrentUserInfo.Username = username;

        Debug.Log("tes " + CurrentUserInfo.FirebaseID);

        Dictionary<string, object> result = new Dictionary<string, object>();

        // Empty strings are left out of the update so that UpdateChildrenAsync keeps the stored
        // values. For example, bio "", name "Ann" and username "ann" sends only Name and Username.
        if (!string.IsNullOrEmpty(bio)) {
            result.Add("Bio", bio);
        }
        if (!string.IsNullOrEmpty(name)) {
            result.Add("Name", name);
        }
        if (!string.IsNullOrEmpty(username)) {
            result.Add("Username", username);

            if (oldUsername != username) {
                // A changed name is mapped to this user before the profile write starts, and
                // without waiting for it.
                dataReference.Child("usernames").Child(username).SetValueAsync(CurrentUserInfo.FirebaseID);
            }

        }


        // UpdateChildrenAsync merges the given keys and leaves other children, such as
        // ProfilePictureURL, in place.
        dataReference.Child("UserProfile").Child(CurrentUserInfo.FirebaseID).UpdateChildrenAsync(result).ContinueWith(task => {
            bool statusUpdate = false;
            string msg = string.Empty;
            Debug.Log("sini ");
            if (task.IsFaulted) {
                Debug.Log("gagal");
                msg = "Cannot update profile, please try again.";
            } else if (task.IsCompleted) {
                Debug.Log("sukses");
                statusUpdate = true;
                // The old mapping is removed only after the profile write succeeds, so after a
                // failed write the old name stays claimed.
                if (!string.IsNullOrEmpty(oldUsername) && oldUsername != username) {
                    dataReference.Child("usernames").Child(oldUsername).RemoveValueAsync();
                }
            }

            // Event here
            if (OnProfileUpdated != null) {
                // Raised on both outcomes: true with an empty message on success, false with a
                // user-facing message on failure.
                OnProfileUpdated(statusUpdate, msg);
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Loads a profile into CurrentUserInfo and marks the user as signed in. Initialize uses it on
    /// start-up.
    /// </summary>
    public void GetUserProfile(string firebaseID) {
        dataReference.Child("UserProfile").Child(firebaseID).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                Debug.Log("gagal cuy");
                return;
            } else if (task.IsCompleted) {
                DataSnapshot res = task.Result;
                UserInfo userInfo = new UserInfo();

                // if result is not null = account is found
                if (res != null) {
                    userInfo.FirebaseID = firebaseID;
                    // We don't need to fill these values because the app won't use it now, default value only             
                    if (res.HasChild("Name")) {
                        userInfo.Name = res.Child("Name").Value.ToString();
                    }
                    if (res.HasChild("FacebookID")) {
                        userInfo.FacebookID = res.Child("FacebookID").Value.ToString();
                        IsConnectedToFacebook = true;
                    }
                    if (res.HasChild("Email")) {
                        userInfo.Email = res.Child("Email").Value.ToString();
                    }
                    if (res.HasChild("Bio")) {
                        userInfo.Bio = res.Child("Bio").Value.ToString();
                    }
                    if (res.HasChild("Username")) {
                        userInfo.Username = res.Child("Username").Value.ToString();
                    }
                    // We DO need to fill these because we need to display the user's picture
                    if (res.HasChild("ProfilePictureURL")) {
                        // A stored ProfilePictureURL is preferred; the Facebook picture is used
                        // only when the record has a FacebookID. The coroutine assigns the texture
                        // after its download yields, so the texture lands on the new
                        // CurrentUserInfo assigned below.
                        Backend.Instance.StartCoroutine(FetchTexture(res.Child("ProfilePictureURL").Value.ToString(), "currentUser"));
                    } else if (res.HasChild("FacebookID")) {
                        // Get the profile picture from facebook
                        GetUserProfilePicture();
                    }

                    // assign to current user
                    CurrentUserInfo = userInfo;
                    Debug.Log("ID : " + CurrentUserInfo.FirebaseID + ", FBID : " + CurrentUserInfo.FacebookID + ", param : " + firebaseID);
                }

                // Event here
                if (Backend.Instance.OnEmailEvent != null) {
                    // Raised, and IsEmailSignedIn set, after every completed read, whether or not
                    // the record had any of the fields above.
                    Backend.Instance.OnEmailEvent(true);
                }

                IsEmailSignedIn = true;
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// A read-only availability check against the usernames index, reported through
    /// OnProfileUpdated. SetUsername is the call that actually claims a name.
    /// </summary>
    public void CheckUsername(string username) {
        dataReference.Child("usernames").Child(username).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                Debug.Log("gagal");
                return;
            } else if (task.IsCompleted) {
                // A stored owner that equals the auth user's UserId means the name is the user's
                // own, which counts as available. An empty node also counts as available. Any
                // other owner makes the name unavailable.
                if (task.Result.Value != null) {
                    // Is the username duplicate, or user already entered it
                    if (Backend.Instance.CurrentUser != null && task.Result.Value.ToString() == Backend.Instance.CurrentUser.UserId) {
                        // Create Event here
                        if (OnProfileUpdated != null) {
                            OnProfileUpdated(true, string.Empty);
                        }
                    } else {
                        // Create Event here, add the message for the user
                        if (OnProfileUpdated != null) {
                            OnProfileUpdated(false, "Username is not available.");
                        }
                    }
                } else {
                    // Create Event here
                    if (OnProfileUpdated != null) {
                        OnProfileUpdated(true, string.Empty);
                    }
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Claims usernames/{username} in a transaction, then writes the profile. Firebase may run the
    /// transaction handler again when the node changes concurrently, so the handler's outcome can
    /// be evaluated more than once.
    /// </summary>
    public void SetUsername(string username, string bio, string name) {
        dataReference.Child("usernames").Child(username).RunTransaction(mutableData => {
            Debug.Log("sini ");
            object value = mutableData.Value;
            // A free name is claimed by writing the current Firebase ID into the node.
            if (value == null) {
                mutableData.Value = CurrentUserInfo.FirebaseID;
                Debug.Log("username available");

                // Event here
                if (OnProfileUpdated != null) {
                    OnProfileUpdated(true, string.Empty);
                }
                return TransactionResult.Success(mutableData);
            } else {
                Debug.Log("mutable : " + mutableData.Value);
                // A name already mapped to this user succeeds without changing the stored value.
                if (value.ToString() == CurrentUserInfo.FirebaseID) {
                    Debug.Log("self");
                    // Event here
                    if (OnProfileUpdated != null) {
                        OnProfileUpdated(true, string.Empty);
                    }
                    return TransactionResult.Success(mutableData);
                } else {
                    Debug.Log("duplicate");
                    // Event here, add the message for the user
                    if (OnProfileUpdated != null) {
                        OnProfileUpdated(false, "Username is not available.");
                    }
                    // A name owned by another ID aborts the transaction and leaves the node
                    // unchanged.
                    return TransactionResult.Abort();
                }
            }
        }).ContinueWith(task => {
            if (!task.IsFaulted && task.IsCompleted) {
                // When bio and name are both empty, only the username is written and success is
                // reported at once. Otherwise the three-argument overload reports once its profile
                // write finishes. For example, ("ann", "", "") takes the first branch, and ("ann",
                // "hi", "") takes the second.
                if (bio == string.Empty && name == string.Empty) {
                    UpdateUserProfile(username);
                    // Create Event here
                    if (OnProfileUpdated != null) {
                        OnProfileUpdated(true, string.Empty);
                    }
                } else {
                    // reports when the profile is written
                    UpdateUserProfile(username, bio, name);
                }

            } else if (task.IsFaulted) {
                // Create Event here
                if (OnProfileUpdated != null) {
                    // A faulted transaction is reported with the same unavailable message as a
                    // taken name.
                    OnProfileUpdated(false, "Username is not available.");
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Writes only the Email child and does not touch CurrentUserInfo.
    /// </summary>
    public void UpdateUserProfileEmail(string firebaseID, string email) {
        dataReference.Child("UserProfile").Child(firebaseID).Child("Email").SetValueAsync(email).ContinueWith(task => {
            if (task.IsFaulted) {
                Debug.Log("gagal");
                return;
            } else if (task.IsCompleted) {

            }
        });
    }

    /// <summary>
    /// Links Facebook data into the profile record and replaces the in-memory profile with the same
    /// values.
    /// </summary>
    public void UpdateUserProfileFB(string firebaseID, string facebookID, string email, string name) {
        // Update user profile with new data
        Dictionary<string, object> result = new Dictionary<string, object>();
        result.Add("FirebaseID", firebaseID);
        result.Add("FacebookID", facebookID);
        result.Add("Email", email);
        result.Add("Name", name);
        // This merge write is not awaited; the in-memory profile and the event below do not depend
        // on its result.
        dataReference.Child("UserProfile").Child(firebaseID).UpdateChildrenAsync(result);

        // Update current user
        UserInfo newInfo = new UserInfo();
        newInfo.FirebaseID = firebaseID;
        newInfo.FacebookID = facebookID;
        newInfo.Email = email;
        newInfo.Name = name;
        // The new object holds only these four fields. Username, Bio and ProfilePicture from the
        // previous CurrentUserInfo are not carried over.
        CurrentUserInfo = newInfo;

        // Event here
        if (Backend.Instance.OnEmailEvent != null) {
            // Raised right away, before the database write above is confirmed.
            Backend.Instance.OnEmailEvent(true);
        }
    }

    /// <summary>
    /// Stores facebook-users/{facebookID} = firebaseID, the mapping that GetFirebaseID reads to
    /// find friends' accounts.
    /// </summary>
    public void InsertFacebookUser(string facebookID, string firebaseID) {
        // insert firebase database relationship to facebook and firebase
        Dictionary<string, object> facebookDetail = new Dictionary<string, object>();
        facebookDetail.Add(facebookID, firebaseID);
        dataReference.Child("facebook-users").UpdateChildrenAsync(facebookDetail);

        // Assign currentUserInfo
        CurrentUserInfo.FacebookID = facebookID;
        CurrentUserInfo.FirebaseID = firebaseID;

        Debug.Log("ID : " + CurrentUserInfo.FirebaseID);
        // Party up
        IsConnectedToFacebook = true;
        // GetUserName ends in UpdateUserProfileFB. GetUserProfilePicture ends by setting
        // CurrentUserInfo.ProfilePicture.
        GetUserName();
        GetUserProfilePicture();
    }

    public void GetFacebookFriend() {
        // Keep the list if it was already loaded
        if (FacebookFriends != null && FacebookFriends.Count > 0) {
            return;
        }

        // The Graph response is handled by FriendListCallback, which starts the lookup stages.
        FB.API("/me/friends", HttpMethod.GET, FriendListCallback);

    }

    void FriendListCallback(IGraphResult result) {
        if (string.IsNullOrEmpty(result.Error) && !result.Cancelled) {
            // Re-start list
            FacebookFriends = new List<UserInfo>();
            friendLookups = 0;

            // Convert from default data structure (hard to access)
            Dictionary<string, object> rootData = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
            // The Graph payload's "data" is a list of objects with "id" and "name". An empty list
            // starts no lookups, so GetFriendProfile is not reached from this call.
            List<object> friendsData = (List<object>)rootData["data"];

            if (friendsData.Count > 0) {
                for (int i = 0; i < friendsData.Count; i++) {

                    Dictionary<string, object> friendData = (Dictionary<string, object>)friendsData[i];
                    Dictionary<string, string> friend = new Dictionary<string, string>();
                    friend["id"] = (string)friendData["id"];
                    friend["name"] = (string)friendData["name"];

                    FacebookFriends.Add(new UserInfo {
                        FacebookID = friend["id"],
                        Name = friend["name"],
                    });

                    // One lookup is started per index. Results can arrive in any order, and each
                    // writes back by its own index.
                    GetFirebaseID(i);
                }
            }
        }
    }

    /// <summary>
    /// Resolves one friend's Facebook ID to a Firebase ID through the facebook-users index.
    /// </summary>
    void GetFirebaseID(int index) {
        FirebaseDatabase.DefaultInstance.GetReference("facebook-users").Child(FacebookFriends[index].FacebookID).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                Debug.Log("gagal");
            } else if (task.IsCompleted) {
                if (task.Result != null) {
                    DataSnapshot res = task.Result;

                    // Friends with no mapping keep an empty FirebaseID and are skipped by
                    // GetFriendProfile.
                    if (res.Value != null) {
                        FacebookFriends[index].FirebaseID = res.Value.ToString();
                    }
                }
            }

            // The counter also advances on faulted lookups, so the last answer triggers the next
            // stage. For example, with 3 friends, the third completion, in any order, calls
            // GetFriendProfile.
            if (++friendLookups == FacebookFriends.Count) { // Every friend looked up

                GetFriendProfile();
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Reads the database profile of every friend that has a Firebase ID. It raises
    /// onGetFacebookFriend once all reads have answered, and OnGetFacebookFriendProfile after each
    /// one.
    /// </summary>
    void GetFriendProfile() {
        // The profiles still to come
        int pending = FacebookFriends.Count(f => !string.IsNullOrEmpty(f.FirebaseID));
        // When no friend has a Firebase account, no read is started, so the event is raised here
        // instead.
        if (pending == 0 && Backend.Instance.onGetFacebookFriend != null) {
            Backend.Instance.onGetFacebookFriend();
        }
        for (int i = 0; i < FacebookFriends.Count; i++) {
            // A per-iteration copy lets each lambda keep its own index instead of the loop
            // variable's final value.
            int index = i;
            if (!string.IsNullOrEmpty(FacebookFriends[index].FirebaseID)) {
                dataReference.Child("UserProfile").Child(FacebookFriends[index].FirebaseID).GetValueAsync().ContinueWith(task => {
                    if (task.IsFaulted) {
                    } else if (task.IsCompleted) {
                        if (task.Result.Value != null) {
                            DataSnapshot res = task.Result;

                            // We don't need to fill these values because the app won't use it now
                            if (res.HasChild("Name")) {
                                FacebookFriends[index].Name = res.Child("Name").Value.ToString();
                            }
                            if (res.HasChild("Username")) {
                                FacebookFriends[index].Username = res.Child("Username").Value.ToString();
                            }
                            if (res.HasChild("ProfilePictureURL")) {
                                // For friends, the Bio field holds the picture URL.
                                // GetFriendsProfilePicture and FetchTexture read Bio as that URL.
                                FacebookFriends[index].Bio = res.Child("ProfilePictureURL").Value.ToString();
                            }
                        }
                    }

                    // All results are available
                    if (--pending == 0) {

                        // For example, with 2 friends on Firebase, pending starts at 2, and the
                        // second answer, faulted or not, raises the list event.
                        if (Backend.Instance.onGetFacebookFriend != null) {
                            Backend.Instance.onGetFacebookFriend();
                        }
                    }

                    // for individual user display
                    if (OnGetFacebookFriendProfile != null) {
                        // Raised after each answer, including faulted ones, in which case the
                        // friend carries only the Graph id and name.
                        OnGetFacebookFriendProfile(FacebookFriends[index]);
                    }

                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }
    }

    // Get username from facebook api
    public void GetUserName() {
        // The response is handled by GetUserNameCallback, which copies name, email and id into
        // CurrentUserInfo.
        FB.API("/me?fields=id,name,email", HttpMethod.GET, GetUserNameCallback);
    }

    // Get username callback
    private void GetUserNameCallback(IGraphResult result) {
        if (!string.IsNullOrEmpty(result.Error)) {
            Debug.Log("error respone : " + result.Error);
        }
        else if (!FB.IsLoggedIn) {
            Debug.Log("login cancelled by player");
        }
        else {
            // RawResult is parsed with MiniJSON into a plain dictionary of the requested fields.
            IDictionary dict = Json.Deserialize(result.RawResult) as IDictionary;

            CurrentUserInfo.Name = dict["name"].ToString();
            if (dict["email"] != null) // Normally email never null at this process, but it could be changed to null by firebase later
                CurrentUserInfo.Email = dict["email"].ToString();
            if (dict["id"] != null) // Just in case
                CurrentUserInfo.FacebookID = dict["id"].ToString();

            // Uses the auth user's UserId as the record key, so Backend.Instance.CurrentUser must
            // be set by this point.
            UpdateUserProfileFB(Backend.Instance.CurrentUser.UserId, CurrentUserInfo.FacebookID, CurrentUserInfo.Email, CurrentUserInfo.Name);
        }
    }

    // Get profile picture from facebook api
    private void GetUserProfilePicture() {
        // With redirect=false the Graph API returns JSON containing data.url instead of the image
        // bytes; the callback downloads from that URL.
        FB.API("/me/picture?type=large&redirect=false", HttpMethod.GET, GetUserProfilePictureCallback);
    }

    private void GetUserProfilePictureCallback(IGraphResult result) {
        if (!string.IsNullOrEmpty(result.Error)) {
            Debug.Log("error respone : " + result.Error);
        }
        else if (!FB.IsLoggedIn) {
            Debug.Log("login cancelled by player");
        }
        else {
            // The picture URL is taken from data.url and downloaded into the current user's
            // picture.
            IDictionary dataDict = result.ResultDictionary["data"] as IDictionary;
            string url = dataDict["url"] as string;

            Backend.Instance.StartCoroutine(FetchTexture(url, "currentUser"));
        }
    }

    /// <summary>
    /// Downloads a picture and stores it according to the mode string. "currentUser" sets
    /// CurrentUserInfo. "specificFriend" sets the friend at friendIndex. Any other value, such as
    /// "friend", stores the picture and advances the sequential friend chain.
    /// </summary>
    IEnumerator FetchTexture(string url, string user) {
        // In the friend modes, a stored URL in the friend's Bio takes precedence over the URL
        // passed in.
        if (user != "currentUser" && friendIndex < FacebookFriends.Count) {
            if (!string.IsNullOrEmpty(FacebookFriends[friendIndex].Bio)) {
                url = FacebookFriends[friendIndex].Bio;
            }
        }

        // The coroutine yields until the download finishes.
        WWW www = new WWW(url);
        yield return (www);

        Texture2D tex = www.texture;
        // On a download error the shared default profile texture is used instead.
        if (!string.IsNullOrEmpty(www.error)) {
            tex = Backend.Instance.DefaultPhotoProfile.texture;
        }

        if (user == "currentUser") {
            CurrentUserInfo.ProfilePicture = tex;


            if (OnGetProfilePictureEvent != null)
                OnGetProfilePictureEvent();
        } else if (user == "specificFriend") {
            // This mode stores the picture but does not advance friendIndex.
            FacebookFriends[friendIndex].ProfilePicture = tex;

            if (OnGetFriendProfile != null) {
                OnGetFriendProfile(FacebookFriends[friendIndex]);
            }
        }
        else if (friendIndex < FacebookFriends.Count) {
            // The friend chain goes from GetFriendsProfilePicture to this coroutine, either
            // directly or through Graph and ProfilePictureCallback, and then back to
            // GetFriendsProfilePicture for the next index.
            FacebookFriends[friendIndex].ProfilePicture = tex;

            // for individual user display
            if (OnGetFriendProfile != null) {
                OnGetFriendProfile(FacebookFriends[friendIndex]);
            }


            // Advancing before the next call means each friend is visited once. For example, with
            // 3 friends, indices 0, 1 and 2 are loaded, and the fourth pass reaches the unload
            // branch.
            friendIndex++;
            GetFriendsProfilePicture();

        } else {
            // Reached only when friendIndex is already past the list, which ends the chain.
            Resources.UnloadUnusedAssets();
        }

        www.Dispose();
    }

    // for individual user display
    IEnumerator FetchTexture(string url, UserInfo info) {
        // The per-friend overload writes to the given object and never touches friendIndex, so it
        // can run alongside the chain.
        WWW www = new WWW(url);
        yield return (www);
        Texture2D tex = www.texture;

        if (!string.IsNullOrEmpty(www.error)) {
            tex = Backend.Instance.DefaultPhotoProfile.texture;
        }


        info.ProfilePicture = tex;

        if (OnGetFriendProfile != null) {
            OnGetFriendProfile(info);
        }
        www.Dispose();
    }

    // Get friend profile picture from facebook api
    private void GetProfilePicture(string id) {
        // Asks Graph for a friend's picture URL. The callback continues the sequential chain.
        FB.API("/" + id + "/picture?type=large&redirect=false", HttpMethod.GET, ProfilePictureCallback);
    }

    private void ProfilePictureCallback(IGraphResult result) {
        // On an error or cancel nothing is started, so the chain does not advance past this index.
        if (string.IsNullOrEmpty(result.Error) && !result.Cancelled) {

            IDictionary dataDict = result.ResultDictionary["data"] as IDictionary;
            string url = dataDict["url"] as string;

            Backend.Instance.StartCoroutine(FetchTexture(url, "friend"));
        }
    }

    /// <summary>
    /// Call this before GetFriendsProfilePicture to restart the chain from the first friend.
    /// </summary>
    public void ResetIndex() {
        friendIndex = 0;
    }

    /// <summary>
    /// Starts or continues the chain at friendIndex. A stored URL in Bio is downloaded directly;
    /// otherwise Graph is asked first. A null list or an index past the end does nothing.
    /// </summary>
    public void GetFriendsProfilePicture() {
        Debug.Log("tes");
        if (FacebookFriends != null && friendIndex < FacebookFriends.Count) {
            if (!string.IsNullOrEmpty(FacebookFriends[friendIndex].Bio)) {
                Backend.Instance.StartCoroutine(FetchTexture(FacebookFriends[friendIndex].Bio, "friend"));
            } else {
                GetProfilePicture(FacebookFriends[friendIndex].FacebookID);
            }
        }
    }

    /// <summary>
    /// Loads one friend's picture outside the chain and reports it through OnGetFriendProfile.
    /// </summary>
    public void GetFriendsProfilePicture(UserInfo friendInfo) {
        // cari user index
        int index = FacebookFriends.IndexOf(friendInfo);
        if (!string.IsNullOrEmpty(friendInfo.Bio)) {
            Backend.Instance.StartCoroutine(FetchTexture(friendInfo.Bio, friendInfo));
        } else {
            // The lambda carries friendInfo to the callback, so the result is applied to the right
            // friend whatever the cursor is.
            FB.API("/" + friendInfo.FacebookID + "/picture?type=large&redirect=false", HttpMethod.GET, (result) => SpecificFriendProfilePictureCallback(result, friendInfo));
        }
    }

    void SpecificFriendProfilePictureCallback(IGraphResult result, UserInfo friend) {
        if (string.IsNullOrEmpty(result.Error) && !result.Cancelled) {

            IDictionary dataDict = result.ResultDictionary["data"] as IDictionary;
            string url = dataDict["url"] as string;

            Backend.Instance.StartCoroutine(FetchTexture(url, friend));
        }
    }

    /// <summary>
    /// Logs out of Facebook and clears both sign-in flags. CurrentUserInfo is left as it is.
    /// </summary>
    public void FBSignOut() {
        FB.LogOut();
        IsConnectedToFacebook = false;
        IsEmailSignedIn = false;
        if (Backend.Instance.onGetFacebookUserInfo != null)
            Backend.Instance.onGetFacebookUserInfo();

        if (Backend.Instance.OnEmailEvent != null)
            Backend.Instance.OnEmailEvent(false);
    }

    /// <summary>
    /// Loads user-inventory/{FirebaseID} into Inventory. The StartingItems, ClaimedItems and
    /// PurchasedItems groups each go to their own Add method.
    /// </summary>
    public void GetCurrentUserInventory() {
        string id = CurrentUserInfo.FirebaseID;
        var reference = FirebaseDatabase.DefaultInstance.GetReference("user-inventory");
        reference.Child(id).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                Debug.Log("gagal ambil coy");
                return;
            }
            else if (task.IsCompleted) {
                DataSnapshot res = task.Result;

                if (res != null) {
                    if (res.HasChild("StartingItems")) {
                        var items = res.Child("StartingItems").Children.ToArray<DataSnapshot>();
                        foreach (DataSnapshot snap in items) {
                            // Each child's raw JSON is parsed into a dictionary and converted by
                            // ItemDB.ConvertFromDictionary.
                            var itemDictionary = MiniJSON.Json.Deserialize(snap.GetRawJsonValue()) as Dictionary<string, object>;
                            Inventory.AddBasicItem(ItemDB.ConvertFromDictionary(itemDictionary));
                        }
                    }

                    if (res.HasChild("ClaimedItems")) {
                        var items = res.Child("ClaimedItems").Children.ToArray<DataSnapshot>();
                        foreach (DataSnapshot snap in items) {
                            var itemDictionary = MiniJSON.Json.Deserialize(snap.GetRawJsonValue()) as Dictionary<string, object>;
                            Inventory.AddClaimedItem(ItemDB.ConvertFromDictionary(itemDictionary));
                        }
                    }

                    if (res.HasChild("PurchasedItems")) {
                        var items = res.Child("PurchasedItems").Children.ToArray<DataSnapshot>();
                        foreach (DataSnapshot snap in items) {
                            var itemDictionary = MiniJSON.Json.Deserialize(snap.GetRawJsonValue()) as Dictionary<string, object>;
                            Inventory.AddPurchasedItem(ItemDB.ConvertFromDictionary(itemDictionary));
                        }
                    }
                }

                // Raised after every completed read, including when the user has no inventory
                // node.
                if (OnRetrieveInventory != null) {
                    OnRetrieveInventory();
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());

    }

    /// <summary>
    /// Writes under user-inventory/{FirebaseID}/{inventoryType}/{item.ID}, so adding an item with
    /// an existing ID overwrites it.
    /// </summary>
    void AddItem(string inventoryType, ItemDB item) {
        string id = CurrentUserInfo.FirebaseID;
        string rawItemData = JsonUtility.ToJson(item);
        var reference = dataReference.Child("user-inventory");

        reference.Child(id).Child(inventoryType).Child(item.ID).SetRawJsonValueAsync(rawItemData);
    }

    public void AddStartingItem(ItemDB item) {
        AddItem("StartingItems", item);
    }

    public void AddClaimedItem(ItemDB item) {
        AddItem("ClaimedItems", item);
    }

    public void AddPurchasedItem(ItemDB item) {
        AddItem("PurchasedItems", item);
    }

    public void UseClaimedItem(ItemDB item) {
        string id = CurrentUserInfo.FirebaseID;

        // The database is updated only when Inventory accepts the use. Limit is read after that
        // call, so whatever value Inventory left on the item is what gets stored.
        if (Inventory.UseClaimedItem(item)) {
            int newLimit = item.Limit;
            var reference = dataReference.Child("user-inventory");

            reference.Child(id).Child("ClaimedItems").Child(item.ID).Child("Limit").SetValueAsync(newLimit);
        }
    }

    public void UsePurchasedItem(ItemDB item) {
        string id = CurrentUserInfo.FirebaseID;

        // Same rule as UseClaimedItem, applied to the PurchasedItems group.
        if (Inventory.UsePurchasedItem(item)) {
            int newLimit = item.Limit;
            var reference = dataReference.Child("user-inventory");

            reference.Child(id).Child("PurchasedItems").Child(item.ID).Child("Limit").SetValueAsync(newLimit);
        }

    }

    public void CreationPlacement(string creationID, Coordinates location) {
        string userID = CurrentUserInfo.FirebaseID;
        Dictionary<string, object> placement = new Dictionary<string, object>();
        placement.Add("userID", userID);
        placement.Add("creationID", creationID);
        // We put each location to a double value because firebase query only accepts double
        placement.Add("latitude", location.latitude);
        placement.Add("longitude", location.longitude);

        // MiniJSON writes latitude and longitude as JSON numbers, which the OrderByChild range
        // query in FetchCreationPlacement needs.
        string jsonLocation = Json.Serialize(placement);
        Debug.Log(jsonLocation);

        DatabaseReference reference = dataReference.Child("creation-placement");
        // Keyed by creationID, so each creation has one placement, and placing it again replaces
        // the old one.
        reference.Child(creationID).SetRawJsonValueAsync(jsonLocation);
    }

    public void FetchCreationPlacement(Coordinates location) {
        // SEKEDAR INFO, VECTOR3 RADIUS
        Vector3 vector = location.convertCoordinateToVector(0f);
        // Offsets the point by 250 units on x and z in world space, then converts back to get the
        // latitude span that this offset covers.
        Vector3 vectorRadius = vector + new Vector3(250f, 0f, 250f);
        double latDiff = Mathf.Abs((float)(location.latitude - Coordinates.convertVectorToCoordinates(vectorRadius).latitude));

        Dictionary<string, object> placementResult = new Dictionary<string, object>();
        // The database can filter on only one child, so latitude is filtered here and longitude
        // below. For example, latitude 10.0 with a latDiff of 0.002 queries 9.998 to 10.002.
        dataReference.Child("creation-placement").OrderByChild("latitude").StartAt(location.latitude - latDiff).EndAt(location.latitude + latDiff).GetValueAsync().ContinueWith(task => {
            DataSnapshot snap = task.Result;
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            foreach (DataSnapshot s in snap.Children) {
                placementResult = MiniJSON.Json.Deserialize(s.GetRawJsonValue()) as Dictionary<string, object>;
                var longitude = double.Parse(placementResult["longitude"].ToString());
                // Longitude uses the same latDiff with strict bounds, so a placement exactly on
                // the edge is excluded.
                if (longitude > location.longitude - latDiff && longitude < location.longitude + latDiff) {
                    result.Add(placementResult);
                }
            }

            if (OnRetrieveCreation != null) {
                OnRetrieveCreation(result);
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Looks up a user's stored picture URL, falls back to the Facebook picture, and reports
    /// through OnGetProfilePicture.
    /// </summary>
    public void GetProfilePhoto(string userID) {
        var reference = dataReference.Child("UserProfile");

        reference.Child(userID).Child("ProfilePictureURL").GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
            } else if (task.IsCompleted) {
                // cek db URL
                if (task.Result.Value != null) {
                    // A stored URL is downloaded by LoadImage. Without one, GetFacebookPhoto tries
                    // the user's Facebook ID.
                    Backend.Instance.StartCoroutine(LoadImage(userID, task.Result.Value.ToString()));
                } else {
                    GetFacebookPhoto(userID);
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    IEnumerator LoadImage(string userID, string url) {
        using (WWW www = new WWW(url)) {
            yield return (www);
            // A failed download reports the default sprite rather than null.
            if (!string.IsNullOrEmpty(www.error)) {
                if (OnGetProfilePicture != null) {
                    OnGetProfilePicture(userID, Backend.Instance.DefaultPhotoProfile);
                }
            } else {
                Sprite sprite = DramerenUtility.ConvertTexture2DToSprite(www.texture);
                if (OnGetProfilePicture != null) {
                    OnGetProfilePicture(userID, sprite);
                }
            }

            // The texture is destroyed and assets unloaded after the handlers have run.
            UnityEngine.Object.Destroy(www.texture);
            www.Dispose();
            Resources.UnloadUnusedAssets();
        }
    }

    public void GetFacebookPhoto(string userID) {
        var reference = dataReference.Child("UserProfile");

        reference.Child(userID).Child("FacebookID").GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
            } else if (task.IsCompleted) {
                // cek facebook ID
                if (task.Result.Value != null) {
                    // Builds the Graph picture URL from the stored FacebookID.
                    Backend.Instance.StartCoroutine(LoadImage(userID, "http://graph.facebook.com/" + task.Result.Value.ToString() + "/picture?type=large"));
                } else {
                    // Tampilkan default foto
                    if (OnGetProfilePicture != null) {
                        // With no FacebookID the handler receives a null sprite, unlike a failed
                        // download, which receives the default sprite.
                        OnGetProfilePicture(userID, null);
                    }
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    public void GetName(string userID) {
        dataReference.Child("UserProfile").Child(userID).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                return;
            } else if (task.IsCompleted) {
                DataSnapshot res = task.Result;
                string foundName = string.Empty;
                if (res.HasChild("Name")) {
                    foundName = res.Child("Name").Value.ToString();
                }
                if (res.HasChild("Username") && !string.IsNullOrEmpty(res.Child("Username").Value.ToString())) {
                    foundName = "@" + res.Child("Username").Value.ToString();
                }
                if (OnGetName != null) {
                    OnGetName(userID, foundName);
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Builds a UserInfo for a follower and downloads its picture before raising
    /// OnGetFollowerProfile.
    /// </summary>
    public void GetFollowerProfile(string userID) {
        dataReference.Child("UserProfile").Child(userID).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                return;
            } else if (task.IsCompleted) {
                UserInfo userInfo = new UserInfo();

                DataSnapshot res = task.Result;

                // We don't need to fill these values because the app won't use it now, default value only
                userInfo.FirebaseID = userID;
                if (res.HasChild("Name")) {
                    userInfo.Name = res.Child("Name").Value.ToString();
                }
                if (res.HasChild("FacebookID")) {
                    userInfo.FacebookID = res.Child("FacebookID").Value.ToString();
                }
                if (res.HasChild("Username")) {
                    userInfo.Username = res.Child("Username").Value.ToString();
                }
                if (res.HasChild("Bio")) {
                    userInfo.Bio = res.Child("Bio").Value.ToString();
                }

                // We DO need to fill these because we need to display the user's picture
                string urlPhoto = string.Empty;
                // A stored URL wins, then the Graph picture for a FacebookID. With neither, the
                // URL stays empty and no download happens.
                if (res.HasChild("ProfilePictureURL")) {
                    urlPhoto = res.Child("ProfilePictureURL").Value.ToString();
                } else if (userInfo.FacebookID != string.Empty) {
                    // Facebook picture url
                    urlPhoto = "http://graph.facebook.com/" + userInfo.FacebookID + "/picture?type=large";
                }

                Backend.Instance.StartCoroutine(LoadFollowerProfile(userInfo, urlPhoto));
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    private IEnumerator LoadFollowerProfile(UserInfo user, string url) {
        // if url is empty, then the display should display a blank picture
        if (url == string.Empty) {
            if (OnGetFollowerProfile != null) {
                OnGetFollowerProfile.Invoke(user);
            }

        } else {
            WWW www = new WWW(url);
            yield return (www);
            // On a download error the default texture is assigned.
            if (!string.IsNullOrEmpty(www.error)) {
                if (OnGetFollowerProfile != null) {
                    user.ProfilePicture = Backend.Instance.DefaultPhotoProfile.texture;
                    OnGetFollowerProfile.Invoke(user);
                }
            } else {
                user.ProfilePicture = www.texture;
                if (OnGetFollowerProfile != null) {
                    OnGetFollowerProfile.Invoke(user);
                }
            }

            www.Dispose();
        }
    }

    /// <summary>
    /// Same as GetFollowerProfile, but also reads Email and reports through OnGetExploreProfile.
    /// </summary>
    public void GetExploreProfile(string userID) {
        dataReference.Child("UserProfile").Child(userID).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                return;
            } else if (task.IsCompleted) {
                UserInfo userInfo = new UserInfo();

                DataSnapshot res = task.Result;

                // We don't need to fill these values because the app won't use it now, default value only
                userInfo.FirebaseID = userID;
                if (res.HasChild("Name")) {
                    userInfo.Name = res.Child("Name").Value.ToString();
                }
                if (res.HasChild("FacebookID")) {
                    userInfo.FacebookID = res.Child("FacebookID").Value.ToString();
                }
                if (res.HasChild("Email")) {
                    userInfo.Email = res.Child("Email").Value.ToString();
                }
                if (res.HasChild("Bio")) {
                    userInfo.Bio = res.Child("Bio").Value.ToString();
                }
                if (res.HasChild("Username")) {
                    userInfo.Username = res.Child("Username").Value.ToString();
                }
                // We DO need to fill these because we need to display the user's picture
                string urlPhoto = string.Empty;
                // The picture URL is chosen with the same precedence as in GetFollowerProfile.
                if (res.HasChild("ProfilePictureURL")) {
                    urlPhoto = res.Child("ProfilePictureURL").Value.ToString();
                } else if (userInfo.FacebookID != string.Empty) {
                    // Facebook picture url
                    urlPhoto = "http://graph.facebook.com/" + userInfo.FacebookID + "/picture?type=large";
                }

                Backend.Instance.StartCoroutine(LoadExploreProfile(userInfo, urlPhoto));
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    private IEnumerator LoadExploreProfile(UserInfo user, string url) {
        // if url is empty, then the display should display a blank picture
        if (url == string.Empty) {
            if (OnGetExploreProfile != null) {
                OnGetExploreProfile.Invoke(user);
            }

        } else {
            WWW www = new WWW(url);
            yield return (www);
            // On a download error the default texture is assigned before the event is raised.
            if (!string.IsNullOrEmpty(www.error)) {
                user.ProfilePicture = Backend.Instance.DefaultPhotoProfile.texture;
                if (OnGetExploreProfile != null) {
                    OnGetExploreProfile.Invoke(user);
                }

            } else {
                user.ProfilePicture = www.texture;
                if (OnGetExploreProfile != null) {
                    OnGetExploreProfile.Invoke(user);
                }
            }

            www.Dispose();
        }
    }

    // Save Profile Picture
    // this profile picture save, link will be stored in user profile with key ProfilePictureURL
    public void SaveProfilePicture(byte[] file, string userID) {
        // Uploads the bytes to profilepictures/{userID}.jpg, so a new upload replaces the user's
        // previous file.
        StorageReference reference = storageReference.Child("profilepictures");
        StorageReference newUserPhotoReference = reference.Child(userID + ".jpg");
        // Upload the file to the path
        newUserPhotoReference.PutBytesAsync(file).ContinueWith(task => {
            if (task.IsFaulted || task.IsCanceled) {
                Debug.Log(task.Exception.ToString());

            } else {
                StorageMetadata metadata = task.Result;
                // save result link to user profile
                SaveProfilePictureLink(userID, metadata.DownloadUrl.ToString());
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    // this profile picture save, link will be stored in user profile with key ProfilePictureURL
    void SaveProfilePictureLink(string userID, string url) {
        // OnProfilePictureUpdated is raised only after the database write completes; a failed
        // write raises nothing.
        dataReference.Child("UserProfile").Child(userID).Child("ProfilePictureURL").SetValueAsync(url).ContinueWith(task => {
            if (task.IsFaulted) {
                Debug.Log("gagal cuy");
                return;
            } else if (task.IsCompleted) {
                Debug.Log("saved");
                if (OnProfilePictureUpdated != null) {
                    OnProfilePictureUpdated();
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }
}
