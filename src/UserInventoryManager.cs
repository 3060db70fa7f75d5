using System.Collections.Generic;
using UnityEngine;

// The user's wallet, the item catalogue and the inventory limits (-1: not limited), with change notifications.
public class UserInventoryManager : MonoBehaviour
{
    public delegate void ContainerLimitEvent(string itemName, string status);
    public delegate void InventoryEvent();
    public static UserInventoryManager current;
    public static ContainerLimitEvent updateContainerLimit;

    public UserProfileDummy newUser = new UserProfileDummy();
    public ItemData itemData = new ItemData();
    public List<string> _listInventoryItem = new List<string>();
    public List<int> _limitInventoryItem = new List<int>();

    void Awake()
    {
        current = this;
    }

    public int countItemLimit(string itemName)
    {
        int index = _listInventoryItem.IndexOf(itemName);
        return index < 0 ? -1 : _limitInventoryItem[index];
    }

    public int checkPriceCoin(string itemName)
    {
        int index = itemData.idItem.IndexOf(itemName);
        return index < 0 ? 0 : itemData.Coin[index];
    }

    public int checkPriceDiamond(string itemName)
    {
        int index = itemData.idItem.IndexOf(itemName);
        return index < 0 ? 0 : itemData.Diamond[index];
    }

    // Tells the badges of every limited item to show its count again.
    public void UpdateAllLimitCreation()
    {
        foreach (string item in _listInventoryItem.ToArray())
        {
            if (updateContainerLimit != null)
            {
                updateContainerLimit(item, string.Empty);
            }
        }
    }
}
