// A user filter script, compiled at start (FilterManagerList): matches the COB-IDs listed in
// COBID (hex, separated by commas). The CAN bus log window's "Filter COBID" command creates it
// by the name resource filter.COBID gives and sets its COBID property.
using System;
using System.Collections;
using System.Globalization;

[Serializable]
public class COBIDFilter : CanUserFilter.IFilterCan
{
    private string cobid = "0";

    public string Name
    {
        get { return "COBID " + cobid; }
    }

    public string COBID
    {
        get { return cobid; }
        set { cobid = value; }
    }

    public bool Filter(int cobid, byte[] data, Hashtable userData)
    {
        foreach (string id in this.cobid.Split(','))
        {
            int value;
            if (int.TryParse(id.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value) && value == cobid)
                return true;
        }
        return false;
    }
}
