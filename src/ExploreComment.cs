/*
 * Serializable data holder for one comment: IDs, commenter name, message, timestamps and commenter
 * photo.
 */
using UnityEngine;
using System;

[Serializable]
public class ExploreComment
{
    public string ID;
    public string UserID;
    public string Name;
    public string Message;
    public string CreatedTime;
    public string LastEditTime;
    public Sprite CommenterPhoto;
}
