using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AdminSceneController : MonoBehaviour
{
    /// <summary>
    /// Back moves USERPROJECT to USERNAME, and USERNAME or PROJECTID to SEARCH. In SEARCH it does
    /// nothing.
    /// </summary>
    public enum MenuState {SEARCH, USERNAME, PROJECTID, USERPROJECT}

    public Dropdown SearchFilter;
    public InputField SearchBar;
    public BaseMenuController MenuController;

    public GameObject Loading;

    [Header("Username")]
    public List<SearchResultObject> SearchResults;
    public GameObject SearchObject;
    public Transform SearchParent;

    [Header("Project")]
    public GameObject ProjectPrefab;
    public Transform ProjectParent;
    private List<ExploreProject> ProjectData = new List<ExploreProject>();

    private ExploreDataModule module;
    public List<ExploreRoomObject> Projects = new List<ExploreRoomObject>();

    public Text SearchTitle;
    public MenuState CurrentState = MenuState.SEARCH;
    // Start is called before the first frame update
    void Start()
    {
        // Offline means no user is signed in.
        GameStatic.IsOffline = Backend.Instance.CurrentUser == null;
        module = Backend.Instance._ExploreDataModule;
        module.OnGetSearchResult += OnGetSearchResult;
        module.OnProjectRetrieved += OnGetProjectDetail;
        module.OnThumbnailRetrieved += ThumbnailRetrieved;
    }

    /// <summary>
    /// Unsubscribing keeps the shared module from calling into a destroyed controller.
    /// </summary>
    private void OnDestroy()
    {
        module.OnGetSearchResult -= OnGetSearchResult;
        module.OnProjectRetrieved -= OnGetProjectDetail;
        module.OnThumbnailRetrieved -= ThumbnailRetrieved;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Search()
    {
        // Filter value 0 searches usernames and 1 searches project IDs. Any other value does
        // nothing.
        switch (SearchFilter.value)
        {
            case 0:
                SearchTitle.text = "Search username : " + "\"" + SearchBar.text+"\"";
                module.SearchUser(SearchBar.text);
                MenuController.ChangeMenu(1);
                Loading.SetActive(true);

                CurrentState = MenuState.USERNAME;
                break;

            case 1:
                SearchTitle.text = "Search project ID : " + "\"" + SearchBar.text + "\"";
                module.SearchProjectID(SearchBar.text);
                MenuController.ChangeMenu(2);
                Loading.SetActive(true);

                CurrentState = MenuState.PROJECTID;
                break;
        }
    }

    #region Search Username

    /// <summary>
    /// Old result rows are destroyed before new ones are built. An empty result leaves the list
    /// empty and hides Loading.
    /// </summary>
    private void OnGetSearchResult(Dictionary<string, string> searchResult)
    {
        Loading.SetActive(false);
        for(int i = 0; i < SearchResults.Count; i++)
        {
            Destroy(SearchResults[i].gameObject);
        }
        SearchResults.Clear();

        foreach (KeyValuePair<string,string> pair in searchResult)
        {
            GameObject go = Instantiate(SearchObject, SearchObject.transform.position, SearchObject.transform.rotation, SearchParent);
            go.SetActive(true);
            SearchResultObject searchObject = go.GetComponent<SearchResultObject>();
            searchObject.SetUsername(pair.Key, pair.Value);
            SearchResults.Add(searchObject);
        }
    }
    #endregion

    #region Search Project

    private void OnGetProjectDetail(List<ExploreProject> projects)
    {
        // ProjectData and Projects stay index-aligned. ThumbnailRetrieved looks up the ID in one
        // list and sets the sprite in the other.
        ProjectData = projects;
        Loading.SetActive(false);
        for (int i = 0; i < Projects.Count; i++)
        {
            Destroy(Projects[i].gameObject);
        }
        Projects.Clear();

        for (int i = 0; i < projects.Count; i++)
        {
            GameObject go = Instantiate(ProjectPrefab, ProjectPrefab.transform.position, ProjectPrefab.transform.rotation, ProjectParent);
            go.SetActive(true);
            ExploreRoomObject projectObject = go.GetComponent<ExploreRoomObject>();
            projectObject.Data = projects[i];
            if (!string.IsNullOrEmpty(projects[i].Thumbnail))
            {
                // Projects without a thumbnail path are not requested. Loaded sprites arrive later
                // through ThumbnailRetrieved.
                module.LoadThumbnail(projects[i].ID, projects[i].Thumbnail);
            }
            projectObject.GetProfilePicture();
            projectObject.Description.text = projectObject.Data.Title;
            Projects.Add(projectObject);
        }
    }

    private void ThumbnailRetrieved(string projectID, Sprite sprite)
    {
        int targetIdx = -1;
        for (int i = 0; i < ProjectData.Count; i++)
        {
            if (ProjectData[i].ID == projectID)
            {
                targetIdx = i;
                break;
            }
        }
        // A thumbnail whose ID is not in the current list is dropped, for example one left over
        // from an earlier search. With duplicate IDs, only the first match gets the sprite.
        if (targetIdx < 0)
        {
            return;
        }
        Projects[targetIdx].Thumbnail.sprite = sprite;
    }

    public void SearchProjectByUserID(SearchResultObject userObject)
    {
        module.GetProjectByUser(userObject.UserID);
        MenuController.ChangeMenu(2);
        Loading.SetActive(true);

        SearchTitle.text = "Projects by : " + "\"" + userObject.Username.text +"\"";
        CurrentState = MenuState.USERPROJECT;
    }

    #endregion

    public void Back()
    {
        Debug.Log("heh" + CurrentState);
        switch (CurrentState)
        {
            case MenuState.PROJECTID:
                MenuController.ChangeMenu(0);
                CurrentState = MenuState.SEARCH;
                SearchTitle.text = string.Empty;
                break;

            case MenuState.USERNAME:
                MenuController.ChangeMenu(0);
                CurrentState = MenuState.SEARCH;
                SearchTitle.text = string.Empty;
                break;

            case MenuState.USERPROJECT:
                MenuController.ChangeMenu(1);
                CurrentState = MenuState.USERNAME;
                // The title is rebuilt from the current search bar text, which may differ from the
                // text actually searched.
                SearchTitle.text = "Search username : " + "\"" + SearchBar.text + "\"";
                break;
        }
    }

    public void SelectProject(ExploreRoomObject roomObj)
    {
        // The room ID is stored first, and the loading scene then opens CreationViewer.
        Backend.Instance._GameDataModule.SetCurrentRoomID(roomObj.Data.ID);
        GameStatic.PreviousScene = "AdminScene";
        GameStatic.NextScene = "CreationViewer";
        SceneManager.LoadScene("LoadingScene");
    }
}
