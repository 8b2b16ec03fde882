/*
 * Orders strings so that runs of digits compare by numeric value, so "a9" sorts before "a10".
 * Split results are cached per string until Dispose, and the last constructed instance is
 * published through a static field that Dispose clears.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
 
/// <summary>
/// Compares strings taking in account numbers, is case sensitive
/// </summary>
public class NaturalComparer : Comparer<string>, IDisposable
{
    public static NaturalComparer instance;

    private Dictionary<string, string[]> table;
    private Regex re;

    public NaturalComparer()
    {
        instance = this;

        table = new Dictionary<string, string[]>();
        re = new Regex(@"([0-9]+)");
    }

    public void Dispose()
    {
        instance = null;

        table.Clear();
        table = null;
    }
 
    /// <summary>
    /// compare strings
    /// </summary>
    public override int Compare(string x, string y)
    {
        // A null against a non-null string throws from the dictionary lookup; two nulls return 0
        // here.
        if (x == y)
            return 0;
 
        string[] xParts, yParts;
 
        if (!table.TryGetValue(x, out xParts))
        {
            // Spaces are dropped before splitting, and the capture group keeps the digit runs in
            // the result: "a10b" becomes "a", "10", "b".
            xParts = re.Split(x.Replace(" ", string.Empty));
            table.Add(x, xParts);
        }
        if (!table.TryGetValue(y, out yParts))
        {
            yParts = re.Split(y.Replace(" ", string.Empty));
            table.Add(y, yParts);
        }
 
        for (int i = 0; i < xParts.Length && i < yParts.Length; i++)
        {
            int partOrder = xParts[i] != yParts[i] ? PartCompare(xParts[i], yParts[i]) : 0;
            if (partOrder != 0)
                return partOrder;
        }
        // When all shared parts match, the string with more parts sorts first, so "a1" comes
        // before "a".
        if (yParts.Length > xParts.Length)
            return 1;
        else if (xParts.Length > yParts.Length)
            return -1;
        else
            return 0;
    }
 
    private static int PartCompare(string left, string right)
    {
        int x, y;
        // Digit runs too long for an int fail to parse and fall back to plain string comparison.
        if (!int.TryParse(left, out x))
            return left.CompareTo(right);
 
        if (!int.TryParse(right, out y))
            return left.CompareTo(right);
 
        return x.CompareTo(y);
    }
}
