/*
 * Serializable data holder for one listed project: IDs, title, description, thumbnail string,
 * host, name and like and comment totals.
 */
using UnityEngine;
using System;

[Serializable]
public class ExploreProject
{
    public string ID;
    public string Title;
    public string Description;
    public string Thumbnail;
    public string HostID;
    public string Name;
    public long LikeCount;
    public long CommentCount;
}
