/*
 * Stores item fields as separate lists, one per field, each starting empty; nothing in this class
 * keeps their lengths or orders in step, so matching entries by index relies on whoever fills
 * them.
 */
using System.Collections.Generic;
public class ItemData
{
    public List<string> idItem = new List<string>();
    public List<int> Availability = new List<int>();
    public List<string> Description = new List<string>();
    public List<string> DisplayName = new List<string>();
    public List<int> Rarity = new List<int>();
    public List<int> RequireLevel = new List<int>();
    public List<int> Type = new List<int>();
    public List<int> Coin = new List<int>();
    public List<int> Diamond = new List<int>();
    public List<bool> Infinite = new List<bool>();
}
