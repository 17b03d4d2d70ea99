/*
 * Records the rendered height of each pick-list item for the order bound to it, in the shared
 * PickListItemDifinition.Heights list of order/height pairs, and refreshes that entry on every
 * size change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Interface.Model;

namespace OrderProcess.Helpers.Printing
{
    public partial class PickListItemView : UserControl
    {
        public PickListItemView()
        {
            InitializeComponent();
            this.SizeChanged += new SizeChangedEventHandler(PickListItemView_SizeChanged);
        }

        void PickListItemView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A DataContext that is not an Orders is ignored, so nothing is recorded for it.
            var item = this.DataContext as Orders;
            if (item != null)
            {
                if (PickListItemDifinition.Heights.Any(k => k.Key == item))
                {
                    // Removing the old pair before adding keeps at most one height per order, so
                    // the latest layout height replaces any earlier one.
                    PickListItemDifinition.Heights.Remove(PickListItemDifinition.Heights.First(k => k.Key == item));
                }
                PickListItemDifinition.Heights.Add(new KeyValuePair<Orders, double>(item, this.ActualHeight));
            }
        }
    }
}
