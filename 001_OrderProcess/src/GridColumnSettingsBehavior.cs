/*
 * Saves and restores DataGrid column widths and visibility, matching columns by header text. Once
 * the grid is loaded and its Items view holds a row, SetLoadedColumnSettings reads the stored
 * ColumnData list and applies it to the columns and the header context menu. It then watches each
 * column's ActualWidth and Visibility. A visibility change updates the list and saves at once;
 * width changes only mark the column, and the save happens on the next preview mouse-up on the
 * grid, which also sends "SwitchToolTip" to AutoToolTipHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using OrderProcess.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace OrderProcess {
    public class GridColumnSettingsBehavior : Behavior<DataGrid> {
        #region Private Fields

        /// <summary>
        /// Holds one entry per header name; it is replaced by the list SettingsSt.GetObject returns
        /// when settings are applied, and edited in place by the change handlers before each
        /// SaveObject.
        /// </summary>
        private List<ColumnData> ColumnDatas = new List<ColumnData>();
        private string SettingsPath = "OrdersGridColumns.xml";
        private XmlSerializer<List<ColumnData>> SettingsSt;
        private bool IsManipulating;
        private DataGridColumn ManipulatingColumn;
        private bool firstInit = true;

        #endregion Private Fields

        #region Protected Methods

        protected override void OnAttached() {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObjectOnLoaded;
            SettingsSt = new XmlSerializer<List<ColumnData>>(SettingsPath, ColumnDatas);
        }

        private void AssociatedObjectOnLoaded(object sender, RoutedEventArgs e) {
            var collectionProp = DependencyPropertyDescriptor.FromProperty(DataGrid.ItemsSourceProperty, typeof(DataGrid));
            // Removing before adding keeps at most one ItemsSource subscription even if Loaded
            // fires more than once.
            collectionProp.RemoveValueChanged(AssociatedObject, SetSettingsAfterCollectionLoaded);
            collectionProp.AddValueChanged(AssociatedObject, new EventHandler(SetSettingsAfterCollectionLoaded));
        }

        private void SetSettingsAfterCollectionLoaded(object sender, EventArgs e) {
            // The grid's Items view follows any ItemsSource, or none; while it is empty the
            // settings wait for the first change that brings a row.
            CollectionView collectionView = AssociatedObject.Items;
            if (collectionView.Count > 0) SetLoadedColumnSettings();
            else
                ((System.Collections.Specialized.INotifyCollectionChanged)collectionView).CollectionChanged += collectionView_CollectionChanged;
        }

        private void collectionView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            var collView = sender as CollectionView;
            // firstInit lets this path apply settings only once; the CollectionChanged
            // subscription stays, so later row changes do nothing here.
            if ((collView).Count > 0 && firstInit) {
                firstInit = false;
                0.1.InvokeAfterSec(() => SetLoadedColumnSettings());
            }
        }

        private void SetLoadedColumnSettings() {
            ColumnDatas = SettingsSt.GetObject();
            var currentColumnData = AssociatedObject.Columns.Select(c => new ColumnData {
                Name = GetColumnFullName(c),
                Width = c.ActualWidth,
                IsVisible = c.Visibility == Visibility.Visible ? true : false
            });
            // Saved entries win: current columns whose name is already stored are dropped, then
            // the stored entries are appended. With columns A, B, C and saved B (120 wide,
            // hidden), A and C keep their present values and B gets 120 and Collapsed.
            currentColumnData = currentColumnData.ExceptBy(ColumnDatas, c => c.Name).ToList();
            currentColumnData = currentColumnData.Concat(ColumnDatas).ToList();
            foreach (var column in AssociatedObject.Columns) {
                var columnData = currentColumnData.First(c => c.Name == GetColumnFullName(column));
                column.Width = columnData.Width;
                var visibility = columnData.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                if (visibility != column.Visibility) {
                    column.Visibility = visibility;
                    // The column chooser is the context menu on the first column header; its item
                    // is found by case-insensitive containment, so a menu header "date" matches a
                    // column "Order Date".
                    var dataGridColumnHeader = AssociatedObject.GetVisualDescendants().OfType<DataGridColumnHeader>().First();
                    var cntMenu = ContextMenuService.GetContextMenu(dataGridColumnHeader);
                    var mi = cntMenu.Items.Cast<MenuItem>().First(mi_ => column.Header.ToString().ToLower().Contains(mi_.Header.ToString().ToLower()));
                    mi.IsChecked = columnData.IsVisible;
                }
            }
            // The watchers are hooked only after the stored values are applied, so applying them
            // does not fire onColumnVisibilityChanged and save.
            var widthProp = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            var visibilityProp = DependencyPropertyDescriptor.FromProperty(DataGridColumn.VisibilityProperty, typeof(DataGridColumn));
            foreach (var column in AssociatedObject.Columns) {
                widthProp.AddValueChanged(column, onColumnWidthChanged);
                visibilityProp.AddValueChanged(column, onColumnVisibilityChanged);
            }
        }

        private void onColumnWidthChanged(object sender, EventArgs e) {
            IsManipulating = true;
            ManipulatingColumn = sender as DataGridColumn;
            // Any ActualWidth change, including one caused by layout rather than a drag, arms the
            // handler; remove-then-add keeps one handler, so a drag firing many width changes ends
            // in one save on mouse-up.
            if (sender != null) {
                Mouse.RemovePreviewMouseUpHandler(AssociatedObject, onPreviewMouseUp);
                Mouse.AddPreviewMouseUpHandler(AssociatedObject, onPreviewMouseUp);
            }
        }

        private void onColumnVisibilityChanged(object sender, EventArgs e) {
            var column = sender as DataGridColumn;
            var columnName = GetColumnFullName(column);
            // Upsert by header name, storing both the current width and visibility, then save.
            if (ColumnDatas.Any(cd => cd.Name == columnName)) {
                var columnData = ColumnDatas.First(cd => cd.Name == columnName);
                columnData.Width = column.ActualWidth;
                columnData.IsVisible = column.Visibility == Visibility.Visible ? true : false;
            }
            else {
                var columnData = new ColumnData();
                columnData.Name = columnName;
                columnData.Width = column.ActualWidth;
                columnData.IsVisible = column.Visibility == Visibility.Visible ? true : false;
                ColumnDatas.Add(columnData);
            }
            SettingsSt.SaveObject();
        }

        private void onPreviewMouseUp(object sender, MouseButtonEventArgs e) {
            if (IsManipulating) {
                IsManipulating = false;
                if (ColumnDatas.Any(c => c.Name == GetColumnFullName(ManipulatingColumn))) {
                    var columnData = ColumnDatas.First(c => c.Name == GetColumnFullName(ManipulatingColumn));
                    columnData.Width = ManipulatingColumn.ActualWidth;
                }
                else {
                    var columnData = new ColumnData();
                    columnData.Name = GetColumnFullName(ManipulatingColumn);
                    columnData.Width = ManipulatingColumn.ActualWidth;
                    // A column first recorded through a resize is stored as visible.
                    columnData.IsVisible = true;
                    ColumnDatas.Add(columnData);
                }
                SettingsSt.SaveObject();
                // Lets every AutoToolTipHelper re-check whether its text still fits the resized
                // cells.
                Messenger.Default.Send("SwitchToolTip");
            }
        }

        private string GetColumnFullName(DataGridColumn c) {
            // Columns without a header all map to the key "", so they share one saved entry.
            return c.Header == null ? "" : c.Header.ToString();
        }

        public void ColumnNameChanged(string _old, string _new) {
            // Only the first entry with the old name is renamed and saved; if none matches,
            // nothing is saved.
            if (ColumnDatas.Any(cd => cd.Name == _old)) {
                var columnData = ColumnDatas.First(cd => cd.Name == _old);
                columnData.Name = _new;
                SettingsSt.SaveObject();
            }
        }

        #endregion Protected Methods
    }

    public class ColumnData {
        #region Public Properties

        public string Name { get; set; }

        public double Width { get; set; }

        public bool IsVisible { get; set; }

        #endregion Public Properties
    }
}
