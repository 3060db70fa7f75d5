/*
 * Builds an inventory item either from a database dictionary, where each missing key keeps its
 * default, or from a map object's location data.
 */
using System.Collections.Generic;
using Geolocation;

// An item of the user's inventory (user-inventory/{uid}/{StartingItems|ClaimedItems|PurchasedItems}/{ID}).
[System.Serializable]
public class ItemDB
{
    public enum ItemRarity
    {
        Common,
        Rare,
        Ultra_Rare
    }

    public string ID = "";
    public string Name = "";
    public ItemRarity Rarity;
    public int Limit;

    public static ItemDB ConvertFromDictionary(Dictionary<string, object> dict)
    {
        ItemDB item = new ItemDB();
        // A null dictionary yields an item with empty ID and Name, Common rarity and Limit 0.
        if (dict == null) return item;
        if (dict.ContainsKey("ID")) item.ID = dict["ID"].ToString();
        if (dict.ContainsKey("Name")) item.Name = dict["Name"].ToString();
        // Rarity is stored as the enum's integer: 0 Common, 1 Rare, 2 Ultra_Rare.
        if (dict.ContainsKey("Rarity")) item.Rarity = (ItemRarity)System.Convert.ToInt32(dict["Rarity"]);
        if (dict.ContainsKey("Limit")) item.Limit = System.Convert.ToInt32(dict["Limit"]);
        return item;
    }

    // A claimed map item can be used once.
    public static ItemDB ConvertFromGeolocationData(ObjectLocationData data)
    {
        return new ItemDB { ID = data.ID, Name = data.Name, Rarity = data.ObjectRarity, Limit = 1 };
    }
}
