using UnityEngine;

// The purchase the store panel is about to make.
public class StoreManager : MonoBehaviour
{
    public static int priceCoin;
    public static int priceDiamond;
    public static string itemName;
    public static int itemCount;
}
