/*
 * Static state shared between scenes: scene names used for navigation, the item chosen for
 * claiming, hidden locations, and single-player and offline flags.
 */
using System.Collections.Generic;
using UnityEngine;
using Geolocation;

public static class GameStatic
{
    public static string NextScene;
    public static string PreviousScene = "MainMenu";
    public static string CurrentScene = "MenuProfile";
    public static int TargetMenu = 0;
    public static string LoadingType;

    /// <summary>
    /// ClaimItem reads this in Start to decide which item is being claimed.
    /// </summary>
    public static ObjectLocationData ItemData;
    public static List<ObjectLocationData> HiddenLocation = new List<Geolocation.ObjectLocationData>();
    public static bool IsSinglePlayer = true;
    public static bool IsOffline = true;
}
