/*
 * A product record holding a list of diamond amounts.
 */
using System.Collections.Generic;

public class InAppProduct
{
    public List<int> diamond = new List<int>();
}
