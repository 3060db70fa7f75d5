/*
 * Carries one item id and an integer limit; the id starts null and the limit zero.
 */
using UnityEngine;

public class updateInventoryData
{
    public string idItem;
    public int limit;
}
