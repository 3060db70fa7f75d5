/*
 * Static path strings and download and room flags, shared between scripts without any instance.
 */
using UnityEngine;

struct CommonInfo
{
	public static string currentPath = null;
	public static string currentPrefab;
	public static bool isDownloadingDataFromServer;
	public static bool isDownloadingDataFromMaster;
	public static bool isAlreadyLoadFromMaster;
	public static bool isAlreadyJoinedRoom;
}
