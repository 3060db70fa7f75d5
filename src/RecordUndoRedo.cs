/*
 * Serializable undo/redo record: object names, material names, positions, rotations, sizes and
 * integer modes, each in its own list, all starting empty.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RecordUndoRedo
{
    public List<string> objectName = new List<string>();
    public List<string> materialNameObject = new List<string>();
    public List<Vector3> positionObject = new List<Vector3>();
    public List<Vector3> rotationObject = new List<Vector3>();
    public List<Vector3> sizeObject = new List<Vector3>();
    public List<int> mode = new List<int>();
}
