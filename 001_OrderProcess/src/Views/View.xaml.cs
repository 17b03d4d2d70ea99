/*
 * Supplies sort comparers and the window classes for editing a shipping address. SKUComparer and
 * ShipServiceComparer order Orders objects through the non-generic IComparer, by the first item's
 * seller SKU or by a ranked shipping service name. ToolWindow removes the system menu once the
 * native handle exists and then calls its OnLoad hook. EditAddressView overrides that hook and
 * sends OK through its Closing event, where the address view model may verify the address before
 * writing it back to the order.
 */
using System;
using System.Collections;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Interface.Model;
using OrderProcess.Converters;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using OrderProcess.ViewModel;

namespace OrderProcess.Views
{
    /// <summary>
    /// Sorts Orders by the SellerSKU of the first order item, which must exist; Word mode compares
    /// the text before the first dash, otherwise the number after the last dash.
    /// </summary>
    public class SKUComparer : IComparer
    {
        public SKUSortType SKUSorttype { get; set; }

        public System.ComponentModel.ListSortDirection SortDirection { get; set; }

        public int Compare(object x, object y)
        {
            var xSku = (x as Orders).OrderItems.First().SellerSKU;
            var ySku = (y as Orders).OrderItems.First().SellerSKU;
            if (SKUSorttype == SKUSortType.Word)
            {
                // For example, "ABC-12-7" gives "ABC", and a SKU with no dash keeps all its text;
                // the words are compared with culture-sensitive string.CompareTo.
                var xWord = new string(xSku.TakeWhile(c => c != '-').ToArray());
                var yWord = new string(ySku.TakeWhile(c => c != '-').ToArray());
                if (SortDirection == ListSortDirection.Ascending)
                    return xWord.CompareTo(yWord);
                else
                    return yWord.CompareTo(xWord);
            }
           
            int xDash = xSku.LastIndexOf('-');
            int yDash = ySku.LastIndexOf('-');
            // Substring from the last dash still holds the dash, so Skip(1) drops it: "ABC-12-7"
            // gives "7"; no dash gives an empty suffix, which never parses.
            string xSuffix = xDash < 0 ? string.Empty : new string(xSku.Substring(xDash).Skip(1).ToArray());
            string ySuffix = yDash < 0 ? string.Empty : new string(ySku.Substring(yDash).Skip(1).ToArray());
            if (SortDirection == ListSortDirection.Ascending)
            {   //a SKU without a numeric suffix goes to the end.
                long num;
                if (!long.TryParse(xSuffix, out num))
                    return 1;
                if (!long.TryParse(ySuffix, out num))
                    return -1;

                // Both TryParse checks passed, so Parse cannot fail here; "A-3" against "B-10"
                // compares 3 with 10 and returns -1.
                long i = long.Parse(xSuffix);
                long j = long.Parse(ySuffix);
                return i.CompareTo(j);
            }
            else
            {
                // Descending keeps the same checks so unparsable suffixes still go to the end
                // rather than the front.
                long num;
                if (!long.TryParse(xSuffix, out num))
                    return 1;
                if (!long.TryParse(ySuffix, out num))
                    return -1;

                // Swapping the operands reverses only the order of the parsed numbers, so "A-3"
                // against "B-10" returns 1.
                long i = long.Parse(ySuffix);
                long j = long.Parse(xSuffix);
                return i.CompareTo(j);
            }
        }
    }

    /// <summary>
    /// Ranks orders by the display name ShipServiceDisplayConverter gives them, using the fixed
    /// table below; names must match a key exactly, or the dictionary indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public class ShipServiceComparer : IComparer
    {       
        private Dictionary<string, int> lstRankOfShipService = new Dictionary<string, int>() { { "First Class",1},{"USPS GroundAdvantage", 2}, { "USPS Priority Mail", 3 }, { "USPS Priority Mail Express", 4 }, { "USPS ShippingPriority", 5 }, { "USPS Parcel Select", 6 }, { "USPS Media Mail", 7 } };
       
        public ListSortDirection SortDirection { get; set; }

        public int Compare(object x, object y)
        {
            Orders o1 = x as Orders;
            Orders o2 = y as Orders;

            // Convert receives the whole order rather than one property, with null target type,
            // parameter and culture.
            ShipServiceDisplayConverter converter = new ShipServiceDisplayConverter();
            string str1 = converter.Convert(o1, null, null, null).ToString();
            string str2 = converter.Convert(o2, null, null, null).ToString();
            int rank1 = lstRankOfShipService[str1];
            int rank2 = lstRankOfShipService[str2];
            if (SortDirection == ListSortDirection.Ascending)
                return rank1.CompareTo(rank2);
            else
                return rank2.CompareTo(rank1);
        }
    }

    public class ToolWindow : Window
    {
        /// <summary>
        /// GWL_STYLE selects the window style for GetWindowLong and SetWindowLong; WS_SYSMENU is
        /// the system-menu style bit.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x00080000;
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public ToolWindow()
            : base()
        {
            this.Loaded += new RoutedEventHandler(ToolWindow_Loaded);
            this.Unloaded += new RoutedEventHandler(ToolWindow_Unloaded);
        }

        void ToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists once Loaded fires, so the style change runs here rather
            // than in the constructor; clearing WS_SYSMENU removes the title-bar system menu and
            // its close button.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);

            WindowStyle = System.Windows.WindowStyle.ToolWindow;

            // Subclasses do their setup through this hook after the style change; OnUnload is the
            // matching hook on Unloaded.
            OnLoad();
        }

        void ToolWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            OnUnload();
        }

        protected virtual void OnLoad() { }
        protected virtual void OnUnload() { }
    }

    /// <summary>
    /// Interaction logic for EditAddressView.xaml
    /// </summary>
    public partial class EditAddressView : ToolWindow
    {
        /// <summary>
        /// Set only by the OK button; tells the Closing handler whether to save the edited address.
        /// </summary>
        bool _isok = false;
        public EditAddressView()
        {
            InitializeComponent();
            Closing += new CancelEventHandler(EditAddressView_Closing);
        }

        protected override void OnLoad()
        {
            // Verification is offered only when the order view model reports IsStandartAccount as
            // false.
            btnVerify.IsEnabled = !ViewModelLocator.OrderViewModel.IsStandartAccount;
        }

        void EditAddressView_Closing(object sender, CancelEventArgs e)
        {
            var addressVm = this.DataContext as EditAddressViewModel;
            if (_isok)
            {
                if (addressVm.IsNeedVerify)
                {
                    // Cancelling keeps the window open while verification runs; clearing _isok
                    // lets the Close inside the callback pass through this handler without
                    // verifying or saving a second time.
                    e.Cancel = true;
                    _isok = false;
                    addressVm.VerifyAddress(() => 
                    {
                        addressVm.UpdateOrderAddress();
                        this.Close();
                    });
                    return;
                }
                else
                {
                    // With no verification needed, both view-model updates run before the window
                    // finishes closing.
                    addressVm.UpdateCloneObject();
                    addressVm.UpdateOrderAddress();
                }
            }
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            _isok = true;
            this.Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // _isok stays false here and for any other way of closing the window, so the Closing
            // handler writes nothing.
            _isok = false;
            this.Close();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            var addressVm = this.DataContext as EditAddressViewModel;
            // Builds a plain-text address block with one line per group that has data; City
            // "Austin", State "TX" and no zip give "Austin, TX " with a trailing space.
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(addressVm.FirstName) || !string.IsNullOrEmpty(addressVm.LastName))
            {
                sb.AppendFormat("{0} {1}" + Environment.NewLine, addressVm.FirstName, addressVm.LastName);
            }
            if (!string.IsNullOrEmpty(addressVm.Street))
            {
                sb.Append(addressVm.Street + Environment.NewLine);
            }
            if (!string.IsNullOrEmpty(addressVm.SuiteNum))
            {
                sb.Append(addressVm.SuiteNum + Environment.NewLine);
            }

            if (!string.IsNullOrEmpty(addressVm.City) || !string.IsNullOrEmpty(addressVm.State) || !string.IsNullOrEmpty(addressVm.ZipCode))
            {
                sb.AppendFormat("{0}, {1} {2}" + Environment.NewLine, addressVm.City, addressVm.State, addressVm.ZipCode);
            }

            if (!string.IsNullOrEmpty(addressVm.Country))
            {
                sb.Append(addressVm.Country + Environment.NewLine);
            }
            // The finished string goes to the clipboard as text.
            Clipboard.SetDataObject(sb.ToString());
        }

        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            var addressVm = this.DataContext as EditAddressViewModel;
            // A null callback runs the check without writing the address back or closing the
            // window.
            addressVm.VerifyAddress(null);
        }
    }
}
