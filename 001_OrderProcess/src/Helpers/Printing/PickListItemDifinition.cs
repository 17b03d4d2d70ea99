using System.Collections.Generic;
using Interface.Model;

namespace OrderProcess.Helpers.Printing
{
    /// <summary>
    /// The laid out height of each order's pick list entry, which PickListPrintProcessor pages by.
    /// </summary>
    public static class PickListItemDifinition
    {
        public static readonly List<KeyValuePair<Orders, double>> Heights = new List<KeyValuePair<Orders, double>>();
    }
}
