/*
 * Holds two separate lists, item strings and integer limits, each starting empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryData
{
    public List<string> listInventoryItem = new List<string>();
    public List<int> limitInventoryItem = new List<int>();
}
