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
    /// Prints pages of views through the print dialog; each page stacks its views from the top.
    /// </summary>
    public abstract class PrintProcessor
    {
        protected readonly OrderViewModel viewModel;
        readonly string title;

        protected PrintProcessor(OrderViewModel viewModel, string title)
        {
            this.viewModel = viewModel;
            this.title = title;
        }

        public void PrintDocument()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var document = new FixedDocument();
            foreach (var views in Pages(dialog.PrintableAreaHeight))
            {
                var panel = new StackPanel { Width = dialog.PrintableAreaWidth };
                views.ForEach(view => panel.Children.Add(view));
                var page = new FixedPage { Width = dialog.PrintableAreaWidth, Height = dialog.PrintableAreaHeight };
                page.Children.Add(panel);
                document.Pages.Add(new PageContent { Child = page });
            }
            dialog.PrintDocument(document.DocumentPaginator, title);
        }

        protected abstract IEnumerable<List<FrameworkElement>> Pages(double pageHeight);
    }

    /// <summary>
    /// Prints the packing slips of PackSlipPrintOrders, one order a page.
    /// </summary>
    public class PackSlipPrintProcessor : PrintProcessor
    {
        public PackSlipPrintProcessor(OrderViewModel viewModel)
            : base(viewModel, "Packing slips")
        {
        }

        protected override IEnumerable<List<FrameworkElement>> Pages(double pageHeight)
        {
            return viewModel.PackSlipPrintOrders.Select(order => new List<FrameworkElement> { new PackingSlipItemView { DataContext = order, FontSize = viewModel.PackSlipPrintFontSize } });
        }
    }

    /// <summary>
    /// Prints PickListPrintOrders, as many orders a page as their laid out heights
    /// (PickListItemDifinition.Heights) allow.
    /// </summary>
    public class PickListPrintProcessor : PrintProcessor
    {
        public PickListPrintProcessor(OrderViewModel viewModel)
            : base(viewModel, "Picking list")
        {
        }

        protected override IEnumerable<List<FrameworkElement>> Pages(double pageHeight)
        {
            var pages = new List<List<FrameworkElement>>();
            double used = double.MaxValue;
            foreach (var order in viewModel.PickListPrintOrders)
            {
                double height = PickListItemDifinition.Heights.Where(k => k.Key == order).Select(k => k.Value).FirstOrDefault();
                if (used + height > pageHeight)
                {
                    pages.Add(new List<FrameworkElement>());
                    used = 0;
                }
                pages.Last().Add(new PickListItemView { DataContext = order, FontSize = viewModel.PickListPrintFontSize });
                used += height;
            }
            return pages;
        }
    }
}
