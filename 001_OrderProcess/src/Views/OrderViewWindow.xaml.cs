/*
 * Code-behind for the main order window. At load it binds the grid to the shared order view model,
 * sets the title and first filter, and tidies old log and order files. Weight and service header
 * clicks replace the grid view's CustomSort with comparers. Each weight sort also steps a
 * four-state counter that switches the SKU mode between prefix and suffix. The weight-unit header
 * switches every order between pounds and ounces and saves the choice in settings. On closing, the
 * view model's serializer saves the order data, and messenger strings clear the grid selection or
 * the message line.
 */
namespace OrderProcess.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using GalaSoft.MvvmLight.Messaging;
    using Helpers;
    using Interface;
    using Interface.Model;
    using OrderProcess.ViewModel;
    using Properties;
    using Xceed.Wpf.Toolkit;

    /// <summary>
    /// Main application window
    /// </summary>
    public partial class OrderViewWindow : Window
    {
        public OrderViewWindow()
        {
            this.InitializeComponent();
            // All the setup waits for Loaded; closing only needs the serializer that the view
            // model may hold by then.
            this.Loaded += this.OrderViewWindow_Loaded;
            this.Closing += this.OrderViewWindow_Closing;
        }

        private void OrderViewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // read the version of program:
            FileVersionInfo ver = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            OrderProcess.ViewModel.ViewModelLocator.OrderViewModel.CurrentVersion = new Version(ver.ProductVersion);

            this.Title = string.Format("{0} - Version {1}", StaticHolder.ProductName, ver.ProductVersion);

            // target_Clicked casts DataContext to OrderViewModel, so it relies on this assignment.
            DataContext = ViewModelLocator.OrderViewModel;

            ViewModelLocator.OrderViewModel.MainWindow = this;

            // This is only the starting mode; the first weight sort sets Prefix, because the
            // counter starts at 0.
            this.sKUSort = SKUSortType.Suffix;

            // Set filter to unshipped
            List<RadioButton> r = filtersPanel.GetVisualDescendants().OfType<RadioButton>().ToList();
            // The first RadioButton in visual order is taken as the unshipped filter; indexing
            // throws if the panel holds none.
            r[0].IsChecked = true;

            ViewModelLocator.OrderViewModel.SetStatus("New");

            // The log path is set before CleaningCleanup, which writes its start entry and any
            // exception to the log.
            ReallySimpleLog.SetLogFilePath(StaticHolder.WorkingDirectory);

            CleaningCleanup();

            // Every string message sent on the default messenger reaches ClearSelection, which
            // acts only on two known values.
            Messenger.Default.Register<string>(this, ClearSelection);

            DependencyPropertyDescriptor item = DependencyPropertyDescriptor.FromProperty(DataGrid.ItemsSourceProperty, typeof(DataGrid));

            // Each new order collection assigned to the grid re-runs the weight sort, which also
            // flips its direction and advances the SKU counter.
            item.AddValueChanged(this.dg, this.OrdersChanged);
            // Restores the unit header last saved by ChangeWeightUnit, so the header matches the
            // unit stored on the orders.
            this.WeightUnitColumn.Header = Settings.Default.WeightColumnHeader;
        }

        /// <summary>
        /// At window closing
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void OrderViewWindow_Closing(object sender, CancelEventArgs e)
        {
            // The serializer may not exist yet. Closing is never cancelled here, so the save runs
            // once per close.
            if (ViewModelLocator.OrderViewModel.OrdersSerializer != null)
            {
                // here we do serrialize the data model also wehn an error happend
                ViewModelLocator.OrderViewModel.OrdersSerializer.SaveObject();
            }
        }

        /// <summary>
        /// orders changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void OrdersChanged(object sender, EventArgs e)
        {
            this.HandleSortingForWeight(this.WeightColumn);
        }

        /// <summary>
        /// Filter the orders by pressing return key in searchbox
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter with an empty box does nothing; otherwise the text is selected, so typing
            // replaces it.
            if (e.Key == Key.Return && this.txtSearch.Text.Length > 0)
            {
                this.txtSearch.Focus();
                this.txtSearch.Select(0, this.txtSearch.Text.Length); // select the newly placed text
                ViewModelLocator.OrderViewModel.SearchCommand.Execute(this.txtSearch.Text);
            }
        }

        /// <summary>
        /// text search when the text has the format of an order number
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing that matches an order-number shape searches at once, with no Enter needed.
            string searchText             = this.txtSearch.Text;
            List<string> searchSplitArray = searchText.Split('-').ToList();
            // The text needs three dash-separated parts of lengths 3, 7 and 7, e.g.
            // "123-1234567-1234567" (19 characters); any characters count, not only digits.
            if (searchSplitArray.Any() && searchSplitArray.Count == 3)
            {
                if (searchSplitArray[0].Length == 3
                    && searchSplitArray[1].Length == 7
                    && searchSplitArray[2].Length == 7)
                {
                    this.txtSearch.Focus();
                    this.txtSearch.Select(0, this.txtSearch.Text.Length); // select the newly placed text
                    ViewModelLocator.OrderViewModel.SearchCommand.Execute(this.txtSearch.Text);
                }
            }
        }

        /// <summary>
        /// SKU mode handed to SKUComparer by HandleSortingForWeight.
        /// </summary>
        SKUSortType sKUSort;
        /// <summary>
        /// Cycles 0→1→2→3→0 on each weight sort: 0 and 1 pick Prefix, 2 and 3 pick Suffix.
        /// </summary>
        int skuCaseOrder = 0;

        /// <summary>
        /// sorting of created grid of datagrid
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void dg_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // The selection is dropped before any re-sort.
            this.dg.ClearSelection();
            // Matches only a header holding "↑". The label is set from the current direction, and
            // the event is left unhandled, so the grid's own sort still runs.
            if (e.Column.Header.ToString().Contains("↑"))
            {
                if (e.Column.SortDirection == ListSortDirection.Ascending)
                {
                    e.Column.Header = "SKU ↓";
                }
                else
                {
                    e.Column.Header = "SKU ↑";
                }
                this.WeightColumn.Header = "Wgt";
            }

            // Sorting for weight
            if (e.Column.Header.ToString().Contains("Wgt"))
            {
                this.HandleSortingForWeight(e.Column);
                e.Handled = true;
            }

            // Sorting for service
            if (e.Column.Header.ToString() == "Service")
            {
                // Ascending becomes Descending; Descending or no direction yet becomes Ascending,
                // so the first click sorts ascending.
                ListSortDirection direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                e.Column.SortDirection = direction;
                // The cast requires the default view of ItemsSource to be a ListCollectionView,
                // the kind WPF creates for list sources.
                ListCollectionView cv = (ListCollectionView)CollectionViewSource.GetDefaultView(this.dg.ItemsSource);
                cv.CustomSort = new ShipServiceComparer { SortDirection = direction };

                this.WeightColumn.Header = "Wgt";
                // Headers of the other sortable columns go back to their resting labels.
                this.SKUColumn.Header    = "SKU ↑";
                e.Handled                = true;
            }
        }

        /// <summary>
        /// Handle the sorting for weight
        /// </summary>
        /// <param name="c">column</param>
        private void HandleSortingForWeight(DataGridColumn c)
        {
            // Same flip as the service sort: unsorted or descending gives ascending.
            ListSortDirection direction = c.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            c.SortDirection = direction;

            // Example: with the counter at 1 the mode is Prefix, and the counter becomes 2, so the
            // next call picks Suffix.
            if (this.skuCaseOrder == 0 || this.skuCaseOrder == 1)
            {
                // Prefix 
                this.sKUSort = SKUSortType.Prefix;
                this.SKUColumn.Header = "SKU ↑";
            }

            if (this.skuCaseOrder == 2 || this.skuCaseOrder == 3)
            {
                // Suffix
                this.sKUSort = SKUSortType.Suffix;
                this.SKUColumn.Header = "SKU ↓";
            }

            // Wraps the counter after 3, so four calls give Prefix, Prefix, Suffix, Suffix; the
            // direction flips on every call.
            if (this.skuCaseOrder < 3)
            {
                this.skuCaseOrder++;
            }
            else
            {
                this.skuCaseOrder = 0;
            }

            ListCollectionView cv = (ListCollectionView)CollectionViewSource.GetDefaultView(this.dg.ItemsSource);
            // The new comparer replaces any earlier CustomSort, and the service comparer too.
            cv.CustomSort = new SKUComparer { SKUSorttype = this.sKUSort, SortDirection = direction };
            this.WeightColumn.Header = "Wgt";
        }

        /// <summary>
        /// Change weight unit
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void ChangeWeightUnit(object sender, RoutedEventArgs e)
        {
            this.dg.ClearSelection();
            // Only a click raised by a column header is handled; other senders just lose the
            // selection.
            if (sender is DataGridColumnHeader dataGridColumnHeader)
            {
                var oldValue = dataGridColumnHeader.Column.Header.ToString();

                // Example: 2.5 Lbs becomes 40 Oz (times 16), and 40 Oz divided by 16 gives back
                // 2.5. A header with neither word stays as it is but is still saved.
                if (dataGridColumnHeader.Column.Header.ToString().ToLower().Contains("lbs"))
                {
                    dataGridColumnHeader.Column.Header = "Oz";
                    foreach (var order in ViewModelLocator.OrderViewModel.Orders)
                    {
                        order.WeightLB.Unit = "Oz";
                        order.WeightLB.Weight *= 16;
                    }
                }
                else if (dataGridColumnHeader.Column.Header.ToString().ToLower().Contains("oz"))
                {
                    dataGridColumnHeader.Column.Header = "Lbs";
                    foreach (var order in ViewModelLocator.OrderViewModel.Orders)
                    {
                        order.WeightLB.Unit = "Lbs";
                        order.WeightLB.Weight /= 16;
                    }
                }

                // The header is saved, so the next load restores the same unit label.
                Settings.Default.WeightColumnHeader = dataGridColumnHeader.Column.Header.ToString();
                Settings.Default.Save();

                var behaviors  = Interaction.GetBehaviors(this.dg);
                // First throws if no GridColumnSettingsBehavior is attached to the grid. The
                // behavior gets the old and new header, so it can follow the rename.
                var columnsBehavior = behaviors.First(c => c is GridColumnSettingsBehavior) as GridColumnSettingsBehavior;
                columnsBehavior.ColumnNameChanged(oldValue, Settings.Default.WeightColumnHeader);
            }
        }

        /// <summary>
        /// Handle Weight changes
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void DecimalUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The sender must be a DecimalUpDown whose DataContext is an Orders row.
            var dcu = sender as DecimalUpDown;
            var m   = dcu.DataContext as Orders;

            // A cleared box gives a null NewValue and keeps the old weight; parsing uses the
            // current culture.
            if (e.NewValue != null)
            {
                m.WeightLB.Weight = decimal.Parse(e.NewValue.ToString());
            }
        }

        /// <summary>
        /// target Clicked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void target_Clicked(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as OrderViewModel).IsError = false;
            (this.DataContext as OrderViewModel).IsInfo  = false;
        }

        /// <summary>
        /// Handle selection changed on combobox package
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void ComboBoxPackage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            Orders o     = cmb.DataContext as Orders;

            // When the selection becomes null, the order's SelectedPackage is put back, so the box
            // never shows an empty package.
            if (cmb.SelectedItem == null)
            {
                cmb.SelectedItem = o.SelectedPackage;
            }
        }

        /// <summary>
        /// Decide if details button to be visible
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void BtnDetails_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement b = sender as FrameworkElement;
            Orders o           = b.DataContext as Orders;

            // The button shows only for orders with more than one item. Hidden keeps its space in
            // the row, so columns stay aligned.
            if (o.OrderItems.Count > 1)
            {
                b.Visibility = Visibility.Visible;
            }
            else
            {
                b.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// True after a click that opened a row's details; false after one that closed them or
        /// found no row.
        /// </summary>
        bool handlingOrder = false;

        /// <summary>
        /// Main window details button clicked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void btnDetails_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            // The row is found by walking up from the clicked element; a click outside a row
            // changes nothing.
            DataGridRow row     = fe.GetVisualAncestors().OfType<DataGridRow>().FirstOrDefault();
            // Each row opens or closes its own details.
            this.handlingOrder  = row != null && row.DetailsVisibility != Visibility.Visible;
            if (row != null)
            {
                if (this.handlingOrder)
                {
                    row.DetailsVisibility = Visibility.Visible;
                }
                else
                {
                    row.DetailsVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Set visibility of datagrid columns based on selected menu item
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem        = sender as MenuItem;
            // Finds the first column whose header holds the menu item's header, ignoring case;
            // First throws if none matches.
            DataGridColumn dgCl = this.dg.Columns.First(c => c.Header.ToString().ToLower().Contains(menuItem.Header.ToString().ToLower()));
            if (menuItem.IsChecked)
            {
                dgCl.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden leaves the column's width in place instead of collapsing it.
                dgCl.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// This method is cleans the the backup directory
        /// </summary>
        private static void CleaningCleanup()
        {
            // Each step runs in order inside one try; any failure, such as a file already in the
            // backup folder, is logged and stops the steps after it.
            ReallySimpleLog.WriteLog("Start Cleaning"); 
            try
            {
                // step 1 move old log files to backup:
                var logs = Directory.EnumerateFiles(StaticHolder.WorkingDirectory).Where(c => Path.GetExtension(c) == ".log").Where(c => (DateTime.Now - File.GetCreationTime(c)).Days > 0).ToList();
                foreach (var log in logs)
                {
                    File.Move(log, Path.Combine(StaticHolder.BackupFolder, Path.GetFileName(log)));
                }

                // step2 move saved but not processed orders to backup after one day, and errors rows:
                Func<string, bool> isOldOrderFile = c =>
                {
                    if (Path.GetExtension(c) != ".json")
                    {
                        return false;
                    }

                    var name = Path.GetFileName(c);
                    // Order files qualify only as .json with "Current", "Error" or "tmp" in the
                    // name and at least 24 hours old. Example: created at 23:00, checked at 10:00
                    // the next day, gives 11 hours, so the file stays.
                    return name != null
                           && (name.Contains("Current") || name.Contains("Error") || name.Contains("tmp"))
                           && (DateTime.Now - File.GetCreationTime(c)).Days > 0;
                };

                var files = Directory.EnumerateFiles(StaticHolder.WorkingDirectory).Where(isOldOrderFile).ToList();
                // The calendar-date test adds nothing here, since a file 24 hours old already has
                // an earlier date.
                foreach (var file in files.Where(c => File.GetCreationTime(c).Date < DateTime.Now.Date))
                {
                    var fileName = Path.GetFileName(file);
                    if (fileName != null)
                    {
                        File.Move(file, Path.Combine(StaticHolder.BackupFolder, fileName));
                    }
                }

                // step 3: Delete backed up order files older than 30 days
                var filesToDel = Directory.EnumerateFiles(StaticHolder.BackupFolder).Where(isOldOrderFile).ToList();
                // Uses calendar dates: a backup is deleted once 31 or more days separate its
                // creation date from today.
                foreach (var file in filesToDel.Where(c => (DateTime.Now.Date - File.GetCreationTime(c).Date).Days > 30))
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                ReallySimpleLog.WriteLog(ex);
            }
        }

        /// <summary>
        /// Handle the loading of a row
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void dg_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        /// <summary>
        /// Clear the select when data refreshed, and the message line when the view model clears it
        /// </summary>
        /// <param name="m">Msg</param>
        private void ClearSelection(string m)
        {
            // Other message strings are ignored.
            if (m == "refreshOrders")
            {
                this.dg.ClearSelection();
            }
            else if (m == "ClearUIMessage")
            {
                // Null arguments are fine, because target_Clicked reads neither.
                this.target_Clicked(null, null);
            }
        }

        /// <summary>
        /// Clear the selection when clicking on empty area of title
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void topMenuEmptyArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.dg.ClearSelection();
        }

        /// <summary>
        /// Mouse right button down
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void dg_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Finds the element under the pointer so the row under a right-click can be found.
            FrameworkElement element = this.dg.InputHitTest(e.GetPosition(this.dg)) as FrameworkElement;

            if (element != null)
            {
                DataGridRow row = element.GetVisualAncestors().OfType<DataGridRow>().FirstOrDefault();
                if (row != null)
                {
                    // The row under the pointer is selected only when no realized row is selected,
                    // so an existing selection survives for the context menu.
                    if (this.dg.GetVisualDescendants().OfType<DataGridRow>().All(c => c.IsSelected == false))
                    {
                        row.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Mouse left button down
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void dg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any left press that reaches the grid handler clears its whole selection.
            if (sender != null)
            {
                var dg = sender as DataGrid;
                if (dg != null)
                {
                    dg.ClearSelection();
                }
            }
        }
    }
}
