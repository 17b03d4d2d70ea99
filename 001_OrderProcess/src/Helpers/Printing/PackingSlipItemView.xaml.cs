/*
 * Code-behind for one packing-slip item, with two routed-event handlers that style TextBlocks from
 * their bound data. The count handler reads the parent order from the nearest ItemsControl
 * ancestor's DataContext. It labels the item's position when the order has several items, and
 * otherwise hides the label's whole panel. The highlight handler marks items whose quantity
 * exceeds one.
 */
using Interface.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace OrderProcess.Helpers.Printing
{
    public partial class PackingSlipItemView : UserControl
    {
      
        public PackingSlipItemView()
        {
            InitializeComponent();
          
        }

        private void DisplayMultipleItemCountOfOrderItem(object sender, RoutedEventArgs e)
        {
            // First() throws if no ItemsControl encloses the sender, and the cast leaves order
            // null if that DataContext is not an Orders.
            var order = (sender as FrameworkElement).GetVisualAncestors().OfType<ItemsControl>().First().DataContext as Interface.Model.Orders;
            if(order.OrderItems.Count > 1)
            {
                var tbkOrderCount = sender as TextBlock;
                var orderItem = tbkOrderCount.DataContext as OrderItem;
                // IndexOf gives a zero-based position, so the second of three items reads "#2 of
                // 3".
                tbkOrderCount.Text = string.Format("#{0} of {1}", order.OrderItems.IndexOf(orderItem) + 1, order.OrderItems.Count);
             
            }
            else
            {
                // Collapses every child of the parent panel, the sender included, so a single-item
                // order shows no count row at all.
                foreach(var c in ((sender as FrameworkElement).Parent as Panel).Children.Cast<FrameworkElement>())
                {
                    c.Visibility = Visibility.Collapsed;
                }
              
            }
        }

        private void HighLightItem(object sender, RoutedEventArgs e)
        {
            var orderItem = (sender as FrameworkElement).DataContext as OrderItem;

            // Only quantities above one get the white-on-dark-teal look; other items keep whatever
            // brushes the markup gave them.
            if (orderItem.Quantity > 1)
            {
                (sender as TextBlock).Foreground = new SolidColorBrush(Colors.White);
                (sender as TextBlock).Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 70, 70));
            }
        }


    }
}
