/*
 * Runs the explore scene: the grid of featured project tiles, user search, a one-time tutorial,
 * and links to the detail, profile, creation and menu scenes. Init reuses projects already held by
 * the explore data module. If there are none, it subscribes to OnProjectRetrieved and requests the
 * featured list. Both paths end in ProjectRetrieveProgress, which builds one tile per frame and
 * then loads the thumbnails. Search replies arrive through OnGetSearchResult and replace any
 * earlier result rows. Most navigation methods reset FreshPageIDPagination to an empty string
 * before leaving the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using DG.Tweening;

/// <summary>
///  For Explore Page
/// </summary>
public class ExplorePage : MonoBehaviour {

    #region Main Explore Page
    [Header("Main Explore Page UI References")]

    public GameObject LoadingPanelMain;

    public Transform Content;
    public ExploreRoomObject[] Projects;
    public BaseMenuController ExploreMenuController;
    private int ThumbnailProgress;

    public ExploreProjectManager exploreProject;
    public ExploreDetailPage exploreDetail;

    /// <summary>
    /// Becomes true once every tile is built. RetrieveFeaturedProjects then calls RefreshCounts
    /// instead of requesting the list again.
    /// </summary>
    private bool DataRetrieved;
    #endregion

    #region Explore Page With Thumbnail
    public GameObject SmallExplorePrefab;
    public Transform ExploreParent;
    public ScrollRect ExploreScrollRect;
    #endregion Explore Page With Thumbnail

    /// <summary>
    /// Tiles built by ProjectRetrieveProgress. They are kept so thumbnails can be requested after
    /// all tiles exist.
    /// </summary>
    private List<ExploreRoomObject> DynamicObjects = new List<ExploreRoomObject>();

    #region Detail Page UI Reference
    [Header("Detail Page UI References")]
    public ExploreRoomObject DetailRoomObject;
    public GameObject LoadingPanelDetail;

    #region Creator Profile Page References
    public Image CreatorPictureImage;
    public TextMeshProUGUI CreatorName;
    #endregion
    #region Comment Feature
    public InputField CommentField;
    #endregion

    #endregion

    #region Comment Page UI Reference
    [Header("Comment Page UI References")]
    public GameObject LoadingPanelComment;
    public GameObject CommentObjectPrefab;
    public List<ExploreCommentObject> CommentObjects;
    public Transform CommentContent;
    #endregion

    #region Search
    [Header("Search")]
    public InputField SearchBar;
    public Transform SearchParent;
    public GameObject SearchObject;
    public GameObject SearchResultPanel;
    public List<SearchResultObject> SearchResults = new List<SearchResultObject>();
    #endregion

    #region New Detail Page
    [Header("New Detail Page")]
    public ExploreDetailPage DetailPage;
    #endregion

    [Header("Other UI")]
    public Confirmation ConfirmationPanel;

    [Header("Debug")]
    public string search;

    [SerializeField]
    private ExploreRoomObject exploreRoomObject;
    
    #region Tutorial UI
    public RectTransform Tutorial;
    public Image Overlay;
    #endregion
    
    // Use this for initialization
    void Start () {
        SearchResultPanel.SetActive(false);
        Init();

        // The key is written before the tutorial shows, so it appears only the first time this
        // scene starts on a device, or again after PlayerPrefs are cleared.
        if (!PlayerPrefs.HasKey("explore_tutorial")) {
            PlayerPrefs.SetInt("explore_tutorial", 1);
            ShowTutorial();
        }
    }

    private void Init()
    {
        SearchResultPanel.SetActive(false);
        Backend.Instance._ExploreDataModule.OnGetProjectComments += OnGetProjectComments;
        Backend.Instance._ExploreDataModule.OnGetSearchResult += OnGetSearchResult;
        // Reusing the cached list skips the network request when the user comes back to this
        // scene.
        if (Backend.Instance._ExploreDataModule.ExploreProjects != null &&
            Backend.Instance._ExploreDataModule.ExploreProjects.Count > 0)
        {
            StartCoroutine(ProjectRetrieveProgress(Backend.Instance._ExploreDataModule.ExploreProjects));
        }
        else
        {
            RetrieveFeaturedProjects();
        }
    }
    private void OnDestroy()
    {
        // Removed here as well, in case the scene closes before the project list arrives.
        Backend.Instance._ExploreDataModule.OnProjectRetrieved -= ProjectRetrieved;
        Backend.Instance._ExploreDataModule.OnGetProjectComments -= OnGetProjectComments;
        Backend.Instance._ExploreDataModule.OnGetSearchResult -= OnGetSearchResult;
    }

    #region Project Retrieval From Database
    public void RetrieveFeaturedProjects()
    {
        if (!DataRetrieved)
        {
            // The handler is added on each call. ProjectRetrieveProgress removes it when the first
            // list arrives.
            Backend.Instance._ExploreDataModule.OnProjectRetrieved += ProjectRetrieved;
            LoadingPanelMain.SetActive(true);
            Backend.Instance._ExploreDataModule.GetFeaturedProjects();
        }
        else {
            RefreshCounts();
        }
    }
    #endregion

    #region Search Feature
    public void SearchUser()
    {
        // An empty query is ignored. The text is sent as typed, without trimming.
        if (SearchBar.text.Length > 0)
        {
            Backend.Instance._ExploreDataModule.SearchUser(SearchBar.text);
        }
    }
    #endregion

    #region Project Page
    private void ProjectRetrieved(List<ExploreProject> projects)
    {
        StartCoroutine(ProjectRetrieveProgress(projects));        
    }

    private IEnumerator ProjectRetrieveProgress(List<ExploreProject> projects)
    {
        // Removing the handler first stops a later OnProjectRetrieved from starting a second
        // build. On the cached path no handler was added, and removing an absent delegate does
        // nothing.
        Backend.Instance._ExploreDataModule.OnProjectRetrieved -= ProjectRetrieved;

        for (int i = 0; i < projects.Count; i++)
        {
            // The clone is parented under ExploreParent. The ExploreRoomObject is searched for on
            // the clone and its children.
            GameObject newObj = Instantiate(SmallExplorePrefab, SmallExplorePrefab.transform.position, SmallExplorePrefab.transform.rotation, ExploreParent);
            newObj.SetActive(true);
            ExploreRoomObject exploreProject = newObj.GetComponentInChildren<ExploreRoomObject>();
            exploreProject.Data = projects[i];
            // Each tile asks for its own comment and like counts, then fills in its name and
            // description.
            exploreProject.GetCommentAndLike();
            
            exploreProject.GetName();
            exploreProject.SetDescription();
            DynamicObjects.Add(exploreProject);

            // Builds one tile per frame. For example, 20 projects take 20 frames before the
            // loading panel hides.
            yield return null;
        }

        LoadingPanelMain.SetActive(false);
        DataRetrieved = true;

        // Forces a garbage collection after the build and before any thumbnail loads begin.
        System.GC.Collect();

        for (int i = 0; i < DynamicObjects.Count; i++)
        {
            DynamicObjects[i].GetThumbnail();
        }
    }

    private void RefreshCounts()
    {

    }
    #endregion

    #region Detail Page
    /// <summary>
    /// The tile is stored on the backend, and ExploreDetailPage.Start reads it as
    /// SelectedRoomObject. PreviousScene lets the detail page's back button return here.
    /// </summary>
    public void LoadDetailPage(ExploreRoomObject exploreObject)
    {
        //we store this variable outside of this class to avoid exploring again after user went back to this scene
        //we don't need to query the database again
        if (Backend.Instance.CurrentUser != null)
        {
            Backend.Instance._ExploreDataModule.SelectedRoomObject = exploreObject;
            GameStatic.PreviousScene = SceneManager.GetActiveScene().name;
            SceneManager.LoadScene("DetailExplorePage");
        }
        else
        {
            ConfirmationPanel.ShowPanel("Sign in required.");
            ConfirmationPanel.SetButton(true);
        }
    }

    /// <summary>
    /// Only Data.ID comes from the thumbnail. The holder's other Data fields, such as name and
    /// description, keep the values they already had.
    /// </summary>
    public void LoadDetailPage(JsonThumbnail data)
    {
        Backend.Instance._ExploreDataModule.FreshPageIDPagination = "";
        exploreRoomObject.Data.ID = data.roomID;
        // The image's texture is cast to Texture2D and turned into a new sprite for the holder.
        exploreRoomObject.SetThumbnail(DramerenUtility.ConvertTexture2DToSprite((Texture2D)data.image.texture));
        exploreRoomObject.LikeCount.text = data.LikeCount.text;
        exploreRoomObject.CommentCount.text = data.CommentCount.text;

        LoadDetailPage(exploreRoomObject);
    }
    #endregion

    private void OnGetProfilePicture(Sprite sprite)
    {
    }

    #region Like Feature
    /// <summary>
    /// Liking from a tile goes through that tile's own LikeProject.
    /// </summary>
    public void LikePost(ExploreRoomObject exploreRoomObject)
    {
        if (Backend.Instance.CurrentUser != null)
        {
            exploreRoomObject.LikeProject();
        }
        else
        {
            ConfirmationPanel.ShowPanel("Sign in required.");
            ConfirmationPanel.SetButton(true);
        }
    }

    /// <summary>
    /// Liking from a thumbnail calls the backend directly with its roomID.
    /// </summary>
    public void LikePost(JsonThumbnail exploreObject)
    {
        if (Backend.Instance.CurrentUser != null)
        {
            Backend.Instance._ExploreDataModule.LikeProject(exploreObject.roomID);
        }
        else
        {
            ConfirmationPanel.ShowPanel("Sign in required.");
            ConfirmationPanel.SetButton(true);
        }
    }
    #endregion

    #region Comment Feature
    public void CommentPost()
    {
        if (Backend.Instance.CurrentUser != null)
        {
            // Unlike the detail page's CommentPost, this sends no notification to the host.
            Backend.Instance._ExploreDataModule.PostComment(DetailRoomObject.Data.ID, CommentField.text);
            CommentField.text = "";
        }
        else
        {
            ConfirmationPanel.ShowPanel("Sign in required.");
            ConfirmationPanel.SetButton(true);
        }
    }

    public void RetrieveComments()
    {
    }

    private void OnGetProjectComments(string projectID, List<ExploreComment> comments)
    {
    }
    #endregion

    #region Launch Creation
    /// <summary>
    /// Checks for no signed-in user. It stores the room ID and hands the target scene and loading
    /// style to LoadingScene through GameStatic.
    /// </summary>
    public void ViewCreation()
    {
        Backend.Instance._ExploreDataModule.FreshPageIDPagination = "";
        Backend.Instance._GameDataModule.SetCurrentRoomID(DetailRoomObject.Data.ID);
        GameStatic.LoadingType = "liftbox";
        GameStatic.NextScene = "CreationViewer";
        SceneManager.LoadScene("LoadingScene");
    }
    #endregion

    #region Search
    private void OnGetSearchResult(Dictionary<string, string> searchResult)
    {
        // Rows from the previous search are destroyed first, so results never pile up.
        for (int i = 0; i < SearchResults.Count; i++)
        {
            Destroy(SearchResults[i].gameObject);
        }

        SearchResults.Clear();
        SearchResultPanel.SetActive(true);
        // An empty result shows "Username not found" and hides the panel again.
        if (searchResult.Count == 0)
        {
            ConfirmationPanel.SetButton(true);
            ConfirmationPanel.ShowPanel("Username not found");
            SearchResultPanel.SetActive(false);
        }
        else
        {
            foreach(KeyValuePair<string, string> Entry in searchResult)
            {
                GameObject newSearchResult = Instantiate(SearchObject, SearchObject.transform.position, SearchObject.transform.rotation, SearchParent);
                newSearchResult.SetActive(true);
                SearchResultObject searchResultObject = newSearchResult.GetComponent<SearchResultObject>();
                // Each entry's key and value are passed to SetUsername in that order.
                searchResultObject.SetUsername(Entry.Key, Entry.Value);
                SearchResults.Add(searchResultObject);
            }
        }
    }

    public void SearchProfile(SearchResultObject searchResult)
    {
        Backend.Instance._ExploreDataModule.FreshPageIDPagination = "";
        // The profile scene gets the chosen user through SelectedUserID. PreviousScene is recorded
        // for its back button.
        Backend.Instance._ExploreDataModule.SelectedUserID = searchResult.UserID;
        GameStatic.PreviousScene = SceneManager.GetActiveScene().name;
        ChangeSceneMenu("UserProfilePage");
    }
    #endregion

    #region General Scene Methods

    public void ChangeSceneMenu(string sceneName)
    {
        // Every scene change made through this method resets the pagination marker first.
        Backend.Instance._ExploreDataModule.FreshPageIDPagination = "";
        SceneManager.LoadScene(sceneName);
    }

    public void CreateNewProject()
    {
        Backend.Instance._ExploreDataModule.FreshPageIDPagination = "";
        // Sets the "create" PlayerPrefs flag to 1 before MenuProfile loads.
        PlayerPrefs.SetInt("create", 1);
        ChangeSceneMenu("MenuProfile");
    }
    #endregion

    #region Show Hide Panel
    private void ShowTutorial()
    {
        // The tutorial is optional; with nothing assigned it is skipped, but the PlayerPrefs key
        // has already been set.
        if (this.Tutorial == null)
            return;

        this.Tutorial.gameObject.SetActive(true);
        // Slides the tutorial to anchored y 0 and fades the overlay to half opacity, both over 0.5
        // seconds with an ease-out curve.
        this.Tutorial.DOAnchorPosY(0, 0.5f).SetEase(Ease.OutQuad);

        this.Overlay.gameObject.SetActive(true);
        this.Overlay.DOFade(0.5f, 0.5f).SetEase(Ease.OutQuad);
    }

    public void ShowCanvasGroup(CanvasGroup canvasGroup)
    {
        // The object is activated before the fade starts, so the fade-in can be seen.
        canvasGroup.gameObject.SetActive(true);
        canvasGroup.DOFade(1f, 0.5f).SetEase(Ease.OutQuad);
    }

    public void HideCanvasGroup(CanvasGroup canvasGroup)
    {
        // The object is deactivated only when the fade finishes, so the fade-out stays visible.
        canvasGroup.DOFade(0, 0.5f).SetEase(Ease.OutQuad).OnComplete(() => { canvasGroup.gameObject.SetActive(false); });
    }

    public void HideTutorial()
    {
        // Slides the tutorial down to y -1000 and deactivates it when done. The overlay fades out
        // and is switched off in the same way.
        this.Tutorial.DOAnchorPosY(-1000, 0.5f).SetEase(Ease.OutQuad).OnComplete(() => 
                                                                                     { this.Tutorial.gameObject.SetActive(false); });
        this.Overlay.DOFade(0, 0.5f).SetEase(Ease.OutQuad).OnComplete(() => { this.Overlay.gameObject.SetActive(false); });
    }
    #endregion
}
