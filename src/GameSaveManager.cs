/*
 * Serializable save snapshot of scene objects, held as separate lists of positions, rotations,
 * sizes, material names, names and view IDs, plus a save-time string.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[System.Serializable]
public class GameSaveManager
{
    public List<Vector3> positionObject;
    public List<Vector3> rotationObject;
    public List<Vector3> sizeObject;
    public List<string> materialNameObject;
    public List<string> nameObject;
    public List<int> viewID;
    public string SaveTime;
    
}
