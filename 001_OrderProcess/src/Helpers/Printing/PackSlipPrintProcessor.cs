using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using OrderProcess.Helpers.Printing;
using OrderProcess.ViewModel;

namespace OrderProcess.Helpers
{
    /// <summary>
    /// Prints the packing slips of PackSlipPrintOrders, one order a page, through the print
    /// dialog.
    /// </summary>
    public class PackSlipPrintProcessor
    {
        readonly OrderViewModel viewModel;

        public PackSlipPrintProcessor(OrderViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public void PrintDocument()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var pages = viewModel.PackSlipPrintOrders.Select(order => new List<FrameworkElement> { new PackingSlipItemView { DataContext = order, FontSize = viewModel.PackSlipPrintFontSize } });
            dialog.PrintDocument(PrintPages.Layout(pages, dialog).DocumentPaginator, "Packing slips");
        }
    }

    /// <summary>
    /// Prints PickListPrintOrders through the print dialog, as many orders a page as their laid
    /// out heights (PickListItemDifinition.Heights) allow.
    /// </summary>
    public class PickListPrintProcessor
    {
        readonly OrderViewModel viewModel;

        public PickListPrintProcessor(OrderViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public void PrintDocument()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var pages = new List<List<FrameworkElement>>();
            double used = double.MaxValue;
            foreach (var order in viewModel.PickListPrintOrders)
            {
                double height = PickListItemDifinition.Heights.Where(k => k.Key == order).Select(k => k.Value).FirstOrDefault();
                if (used + height > dialog.PrintableAreaHeight)
                {
                    pages.Add(new List<FrameworkElement>());
                    used = 0;
                }
                pages.Last().Add(new PickListItemView { DataContext = order, FontSize = viewModel.PickListPrintFontSize });
                used += height;
            }
            dialog.PrintDocument(PrintPages.Layout(pages, dialog).DocumentPaginator, "Picking list");
        }
    }

    static class PrintPages
    {
        /// <summary>
        /// A document with one page for each list of views, stacked from the page's top.
        /// </summary>
        public static FixedDocument Layout(IEnumerable<List<FrameworkElement>> pages, PrintDialog dialog)
        {
            var document = new FixedDocument();
            foreach (var views in pages)
            {
                var panel = new StackPanel { Width = dialog.PrintableAreaWidth };
                views.ForEach(view => panel.Children.Add(view));
                var page = new FixedPage { Width = dialog.PrintableAreaWidth, Height = dialog.PrintableAreaHeight };
                page.Children.Add(panel);
                document.Pages.Add(new PageContent { Child = page });
            }
            return document;
        }
    }
}
