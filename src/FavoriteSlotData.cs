/*
 * Serializable favourite-slot record: component names in a list, with material names, prefab
 * addresses and component categories in arrays.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class FavoriteSlotData
{
    public List<string> componentName = new List<string>();
    public string[] materialName;
    public string[] prefabAddress;
    public string[] categoryComponent;
}
