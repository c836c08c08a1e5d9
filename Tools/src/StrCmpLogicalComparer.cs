using System;
using System.Collections.Generic;

namespace Tools
{
    /// <summary>
    /// Compares strings the way a file explorer sorts names: case-insensitive, runs of digits
    /// compared by their numeric value ("file2" before "file10").
    /// </summary>
    public class StrCmpLogicalComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    string nx = x.Substring(si, i - si).TrimStart('0');
                    string ny = y.Substring(sj, j - sj).TrimStart('0');
                    if (nx.Length != ny.Length)
                        return nx.Length < ny.Length ? -1 : 1;
                    int c = string.CompareOrdinal(nx, ny);
                    if (c != 0)
                        return c;
                }
                else
                {
                    int c = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
                    if (c != 0)
                        return c;
                    i++;
                    j++;
                }
            }
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
