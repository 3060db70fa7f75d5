/*
 * Fills profile widgets with the backend's current user data and with level data computed on the
 * device. Awake builds the EXP table, turns the EXP field into a level plus the remainder within
 * it, and subscribes to backend events for the profile picture, follower and following counts, and
 * room data. OnDestroy removes the same four handlers. SetUIProfile writes name, level, coins,
 * photo and bio, resets the creation count and starts the EXP bar tween. After that, each
 * room-data event raises the count by one.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DigitalRuby.Tween;

public class UserProfile : MonoBehaviour
{
    public Text NameUI, LevelUI, CoinUI;
    public Image EXPUI;
    public Image Photo;

    [Header("Detail Page")]
    public Text DetailPageName;
    public Text DetailPageUsername, DetailPageBio;
    public TextMeshProUGUI CreationCount;
    public TextMeshProUGUI FollowersCount;
    public TextMeshProUGUI FollowingCount;
    public Image DetailPagePhoto;
    /// <summary>
    /// Counts room-data events received since the last SetUIProfile call.
    /// </summary>
    int RoomCount;

    [Header("Dummy")]
    public string Name;
    public float EXP, MaxEXP, Coin;
    public int Level;
    [SerializeField] int[] EXPTable;

    public Sprite DefaultPhoto;

    void Awake()
    {
        // The table has to be built first, because SetLevel walks it.
        SetEXPTable();
        SetLevel();
        Backend.Instance._UserDataModule.OnProfilePictureUpdated += UpdateProfilePicture;
        Backend.Instance._ExploreDataModule.OnGetFollowerCount += SetFollowerCount;
        Backend.Instance._ExploreDataModule.OnGetFollowingCount += SetFollowingCount;
        Backend.Instance._RoomDataModule.OnGetRoomDataEvent += GetRoomCount;
    }

    private void OnDestroy()
    {
        Backend.Instance._ExploreDataModule.OnGetFollowerCount -= SetFollowerCount;
        Backend.Instance._ExploreDataModule.OnGetFollowingCount -= SetFollowingCount;

        Backend.Instance._RoomDataModule.OnGetRoomDataEvent -= GetRoomCount;

        Backend.Instance._UserDataModule.OnProfilePictureUpdated -= UpdateProfilePicture;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void UpdateProfilePicture()
    {
        Texture2D tex = Backend.Instance._UserDataModule.CurrentUserInfo.ProfilePicture;

        if (tex != null)
        {
            Rect rect = new Rect(0, 0, tex.width, tex.height);
            // The pivot at (0,0) puts the sprite origin at its bottom-left corner, at 1 pixel per
            // unit, and one sprite is shared by the header image and the detail-page image.
            Sprite sprite = Sprite.Create(tex, rect, new Vector2(0, 0), 1);
            Photo.sprite = sprite;
            DetailPagePhoto.sprite = sprite;
        }
    }

    

    void SetEXPTable()
    {
        // Each entry is the sum of the two before it. At i=1, index1 is -1 and falls back to
        // index2 = 0, giving 100+100. The table therefore reads 100, 200, 300, 500, 800, 1300 and
        // so on for 20 levels.
        EXPTable = new int[20];

        for (int i = 0; i < 20; i++)
        {
            int index1 = i - 2;
            int index2 = i - 1;
            if (index1 < 0)
            {
                index1 = index2;
            }
            if (index2 < 0)
            {
                EXPTable[i] = 100;
            }
            else
            {
                EXPTable[i] = EXPTable[index1] + EXPTable[index2];
            }
        }
    }

    void SetLevel()
    {

        float tempEXP = EXP;
        int tempLevel = 1;
        for (int i = 0; i < EXPTable.Length; i++)
        {
            float tempEXPTable = EXPTable[i];
            // Uses strict greater-than. EXP 350 subtracts 100 and 200, then 50 against 300 fails,
            // giving Level 3, EXP 50, MaxEXP 300. EXP equal to an entry stays at that level with a
            // full bar. If EXP exceeds the whole table, the loop ends without assigning anything,
            // and the serialized values remain.
            if ((tempEXP - tempEXPTable) > 0)
            {
                tempEXP = tempEXP - tempEXPTable;
                tempLevel++;
            }
            else
            {
                MaxEXP = tempEXPTable;
                EXP = tempEXP;
                Level = tempLevel;
                break;
            }
        }
    }
    public void SetUIProfile()
    {
        NameUI.text = Backend.Instance._UserDataModule.CurrentUserInfo.Name;
        LevelUI.text = "Level " + Level;
        // N0 with the invariant culture rounds to a whole number and groups thousands with commas,
        // so 12345.6 shows as 12,346.
        CoinUI.text = Coin.ToString("N0", CultureInfo.InvariantCulture);

        Texture2D tex = Backend.Instance._UserDataModule.CurrentUserInfo.ProfilePicture;

        if (tex != null)
        {
            Rect rect = new Rect(0, 0, tex.width, tex.height);
            Sprite pic = Sprite.Create(tex, rect, new Vector2(0, 0), 1);
            Photo.sprite = pic;
            DetailPagePhoto.sprite = pic;
        }

        SetEXP();

        // Reset here so that GetRoomCount, called once per room-data event, rebuilds the count
        // from zero.
        RoomCount = 0;
        CreationCount.text = RoomCount.ToString();
        DetailPageName.text = Backend.Instance._UserDataModule.CurrentUserInfo.Name;
        DetailPageUsername.text = Backend.Instance._UserDataModule.CurrentUserInfo.Username;
        DetailPageBio.text = Backend.Instance._UserDataModule.CurrentUserInfo.Bio;
    }

    void SetFollowerCount(int count)
    {
        FollowersCount.text = DramerenUtility.ShortenedNumeric(count);
    }

    void SetFollowingCount(int count)
    {
        FollowingCount.text = DramerenUtility.ShortenedNumeric(count);
    }

    void GetRoomCount(RoomDB room)
    {
        RoomCount++;
        CreationCount.text = RoomCount.ToString();
    }

    void SetEXP()
    {
        if (MaxEXP < EXP)
        {
            // If EXP is larger than MaxEXP, the denominator becomes twice EXP, so the bar shows
            // half full instead of overflowing.
            MaxEXP = 2f * EXP;
        }
        float amount = (EXP / MaxEXP);
        // Animates the fill from its current amount to the new ratio over one second.
        TweenFactory.Tween("exp", EXPUI.fillAmount, amount, 1f, TweenScaleFunctions.CubicEaseInOut, (ITween<float> t) =>
        {
            EXPUI.fillAmount = t.CurrentValue;
        }, null);
    }
}
