/*
 * Holds a player's items in three source lists (starting, purchased, claimed) and one combined
 * list. Each Add method appends to its source list and to Items, so Items gains every added item
 * in the order added, duplicates included. The Use methods find the first equal item in their
 * source list and spend one unit of its Limit.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Inventory
{
    private List<ItemDB> _StartingItems = new List<ItemDB>();
    private List<ItemDB> _PurchasedItems = new List<ItemDB>();
    private List<ItemDB> _ClaimedItems = new List<ItemDB>();
    private List<ItemDB> _Items = new List<ItemDB>();

    /// <summary>
    /// The getters return the lists themselves, so callers change the inventory directly.
    /// </summary>
    public List<ItemDB> StartingItems
    {
        get { return _StartingItems; }
    }

    public List<ItemDB> PurchasedItems
    {
        get { return _PurchasedItems; }
    }

    public List<ItemDB> ClaimedItems
    {
        get { return _ClaimedItems; }
    }

    public List<ItemDB> Items
    {
        get { return _Items; }
    }

    public void AddBasicItem(ItemDB item)
    {
        _StartingItems.Add(item);
        _Items.Add(item);
    }

    public void AddPurchasedItem(ItemDB item)
    {
        _PurchasedItems.Add(item);
        _Items.Add(item);
    }

    public void AddClaimedItem(ItemDB item)
    {
        _ClaimedItems.Add(item);
        _Items.Add(item);
    }

    public bool UsePurchasedItem(ItemDB item)
    {
        ItemDB itm = _PurchasedItems.Find(x => x.Equals(item));
        // While Limit is above zero, it is decreased and true is returned; at zero or below,
        // nothing changes and false is returned.
        if (itm.Limit > 0)
        {
            itm.Limit--;

            return true;
        }
        else
            return false;
    }

    public bool UseClaimedItem(ItemDB item)
    {
        ItemDB itm = _ClaimedItems.Find(x => x.Equals(item));
        // Same rule as UsePurchasedItem, applied to claimed items.
        if (itm.Limit > 0)
        {
            itm.Limit--;

            return true;
        }
        else
            return false;
    }
}
