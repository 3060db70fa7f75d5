using Facebook.Unity;
using Firebase.Auth;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

// The persistent service object: owns the data modules, the signed-in user and the sign-in flows,
// and runs the modules' coroutines.
public class Backend : MonoBehaviour {
    public static Backend Instance;

    public UserDataModule _UserDataModule;
    public GameDataModule _GameDataModule;
    public ExploreDataModule _ExploreDataModule;
    public RoomDataModule _RoomDataModule;

    public Sprite DefaultPhotoProfile;

    public UserDataModule.EmailEvent OnEmailEvent;
    public UserDataModule.FacebookEvent onGetFacebookFriend;
    public UserDataModule.FacebookEvent onGetFacebookUserInfo;

    public FirebaseUser CurrentUser {
        get { return FirebaseAuth.DefaultInstance.CurrentUser; }
    }

    // The same folder as DataManager.saveDataPath.
    public string saveDataPath {
        get { return DataManager.current.saveDataPath; }
    }

    void Awake() {
        // Set on every Awake, so a later Backend replaces an earlier one as Instance.
        Instance = this;
        // Kept across scene loads.
        DontDestroyOnLoad(gameObject);
        if (DefaultPhotoProfile == null) {
            // A blank 128 by 128 texture is used when no photo is set in the inspector.
            DefaultPhotoProfile = new Texture2D(128, 128).ConvertTexture2DToSprite();
        }
        FB.Init();
        _UserDataModule = new UserDataModule();
        _GameDataModule = new GameDataModule();
        _ExploreDataModule = new ExploreDataModule();
        _RoomDataModule = new RoomDataModule();
        // At launch the notification listener starts only for a user who is already signed in.
        // Each sign-in flow starts it once its sign-in succeeds.
        if (CurrentUser != null) {
            _ExploreDataModule.NotificationListener();
        }
    }

    public void SignUpWithEmail(string email, string password, string name, System.Action<string> onFailed) {
        // The continuation runs through the calling thread's synchronization context. Called from
        // Unity's main thread, it runs back there, where PlayerPrefs and the modules can be used.
        FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync(email, password).ContinueWith(task => {
            if (task.IsFaulted || task.IsCanceled) {
                onFailed(ErrorOf(task));
                return;
            }
            FirebaseUser user = task.Result;
            PlayerPrefs.SetString("FirebaseID", user.UserId);
            // The profile is written before it is read back.
            _UserDataModule.AddUserEmailProfile(user.UserId, email, name);
            _UserDataModule.GetUserProfile(user.UserId);
            _ExploreDataModule.NotificationListener();
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    public void SignInWithEmail(string email, string password, System.Action<string> onFailed) {
        FirebaseAuth.DefaultInstance.SignInWithEmailAndPasswordAsync(email, password).ContinueWith(task => {
            if (task.IsFaulted || task.IsCanceled) {
                onFailed(ErrorOf(task));
                return;
            }
            PlayerPrefs.SetString("FirebaseID", task.Result.UserId);
            _UserDataModule.GetUserProfile(task.Result.UserId);
            _ExploreDataModule.NotificationListener();
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    public void SignInWithFacebook(System.Action<string> onFailed) {
        FB.LogInWithReadPermissions(new List<string> { "public_profile", "email", "user_friends" }, result => {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error)) {
                // A cancelled login reports a fixed message instead of its empty error.
                onFailed(result.Cancelled ? "Facebook login cancelled." : result.Error);
                return;
            }
            AccessToken token = AccessToken.CurrentAccessToken;
            Credential credential = FacebookAuthProvider.GetCredential(token.TokenString);
            FirebaseAuth.DefaultInstance.SignInWithCredentialAsync(credential).ContinueWith(task => {
                if (task.IsFaulted || task.IsCanceled) {
                    onFailed(ErrorOf(task));
                    return;
                }
                PlayerPrefs.SetString("FirebaseID", task.Result.UserId);
                PlayerPrefs.SetString("FacebookID", token.UserId);
                _UserDataModule.InsertFacebookUser(token.UserId, task.Result.UserId);
                _ExploreDataModule.NotificationListener();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        });
    }

    public void SignOut() {
        FirebaseAuth.DefaultInstance.SignOut();
        PlayerPrefs.DeleteKey("FirebaseID");
        PlayerPrefs.DeleteKey("FacebookID");
        // Replaced with an empty UserInfo rather than null.
        _UserDataModule.CurrentUserInfo = new UserInfo();
        _UserDataModule.FBSignOut();
    }

    static string ErrorOf(Task task) {
        // A cancelled task carries no exception.
        if (task.Exception == null) return "Cancelled.";
        // GetBaseException unwraps the task's AggregateException to the innermost error.
        return task.Exception.GetBaseException().Message;
    }
}
