/*
 * Serializable container of three string lists named r, g and b, each starting empty.
 */
using System.Collections.Generic;

[System.Serializable]
public class ColorSwatchesData 
{
    public List<string> r = new List<string>();
    public List<string> g = new List<string>();
    public List<string> b = new List<string>();

}
