/*
 * Builds the admin's search screen. A dropdown picks between username and project-id search, a
 * search bar and a Search button feed AdminSceneController, and a three-page sliding menu holds
 * the search page, the found users and the found projects. A found user calls
 * SearchProjectByUserID on the controller. A project tile calls SelectProject. Both of these use
 * the prefabs shared with the explore scenes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class AdminScenes
    {
        // The admin's search: by username (then that user's projects) or by project id; a project opens in the viewer.
        [Scene("AdminScene")]
        static void AdminScene()
        {
            var canvas = Ui("Canvas").transform;
            var admin = Ui<AdminSceneController>("Admin", canvas);
            var t = admin.transform;
            admin.SearchFilter = Ui<Dropdown>("Filter", t);
            admin.SearchFilter.options = new List<Dropdown.OptionData> { new Dropdown.OptionData("Username"), new Dropdown.OptionData("Project ID") };
            admin.SearchBar = Field("SearchBar", t);
            Button("Search", t, "Search").onClick.AddPersistentListener(admin, "Search");
            Button("Back", t, "Back").onClick.AddPersistentListener(admin, "Back");
            admin.SearchTitle = Label("Title", t);
            // Created inactive.
            admin.Loading = Ui("Loading", t, false);
            var menus = admin.MenuController = Ui<BaseMenuController>("Menus", t);
            // The menu gets an empty array, not null, so it has no navigation buttons.
            menus.NavigationButton = new Button[0];
            menus.SlidingMenu = (RectTransform)Ui("Sliding", menus.transform).transform;
            menus.Menu = new[] { "SearchMenu", "Users", "Projects" }.Select(n => (RectTransform)Ui(n, menus.SlidingMenu).transform).ToArray();
            // Menu[1] ("Users") holds the found users and Menu[2] ("Projects") holds the project
            // tiles.
            admin.SearchParent = menus.Menu[1];
            admin.SearchResults = new List<SearchResultObject>();
            admin.SearchObject = ExploreScenes.Found(admin.SearchParent, admin, "SearchProjectByUserID");
            admin.ProjectParent = menus.Menu[2];
            // No like method is passed, so each tile's Like button falls back to the tile's own
            // LikeProject.
            admin.ProjectPrefab = ExploreScenes.Tile("Project", admin.ProjectParent, admin, "SelectProject").gameObject;
        }
    }
}
