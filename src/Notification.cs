/*
 * Serializable data holder for one notification: message, image, time, sender, related project and
 * seen flag.
 */
using UnityEngine;
using System;

[Serializable]
public class Notification
{
    public string ID;
    public string Message;
    public Sprite NotifImage;
    public string MessageTime;
    public string Username;
    public string UserID;
    public string ProjectID;
    public bool Seen;
}
