/*
 * Drives a WPF order-processing screen. LoadOrders runs after a short delay. It reads saved orders
 * from orders.xml, builds the filtered ListCollectionView the grid binds to, and may start a
 * background fetch of new orders from the orders service. Most commands act on SelectedOrders,
 * which SelectionsChangedCommand keeps current. When nothing is selected, most of them fall back
 * to Orders, and several filter those by the current Status. Shipping labels and address checks
 * write an XML file, start DAZzleONE on it, and let a DazzleCommunicator read the output back into
 * the orders. OrdersCV and OrdersSerializer exist only after LoadOrders, so commands that touch
 * them depend on it having run.
 */
namespace OrderProcess.ViewModel
{
    using GalaSoft.MvvmLight.Command;
    using GetOrdersLibrary;
    using Interface;
    using Interface.Model;
    using Microsoft.Win32;
    using OrderProcess.Helpers;
    using OrderProcess.Properties;
    using OrderProcess.Views;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Data;
    using Shipment;

    /// <summary>
    /// Each bound property calls the inherited RaisePropertyChanged after it changes. Commands are
    /// created on their first get and cached in the matching field, so RaiseCanExecuteChanged
    /// always reaches the instance the view holds.
    /// </summary>
    public class OrderViewModel : ObservableObject
    {
        /// <summary>
        /// Set from outside. It becomes the Owner of every dialog these commands open.
        /// </summary>
        public Window MainWindow;
        /// <summary>
        /// Folder roots that are joined with dazzleExeRelativePath. That relative path starts with
        /// a backslash, so plain concatenation gives a full path.
        /// </summary>
        string programFilesX86Path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        string dazzleExeRelativePath = @"\DAZzleONE\DAZzleONE.exe";
        /// <summary>
        /// Null until LoadOrders creates it. SaveObject is called after edits, retrievals and
        /// confirmations, and from AutoSaveOrders.
        /// </summary>
        public OrdersSerializer OrdersSerializer;
        /// <summary>
        /// Created in the constructor. The account is pushed to it there, again before every
        /// retrieval, and after the account dialog is accepted.
        /// </summary>
        public IOrdersService _ordersService;
        /// <summary>
        /// Starts from the TestLabel setting, but PrintShippingLabelExecute overwrites it on every
        /// run from its command parameter.
        /// </summary>
        bool isTestPrint;

        int packSlipPrintFontSize = 14;
        int pickListPrintFontSize = 14;
        bool gridIndicatorVisible;
        bool isError;
        bool isInfo;
        string uiMessage;
        string shippingDate;
        bool isStandartAccount;
        List<ContextMenuIemModel> contextMenuItems = new List<ContextMenuIemModel>();
        RelayCommand retrieveOrder;
        /// <summary>
        /// True from the start of RetrieveOrderExecute until GetOrdersCompleted. While true,
        /// CanRetrieveOrder disables the retrieve command so fetches cannot overlap.
        /// </summary>
        bool isRetrievingOrders;
        RelayCommand<object> printPackingSlip;
        RelayCommand<object> printShippingLabel;
        /// <summary>
        /// Orders of the current label run. It is cleared only after the last DAZzle group
        /// completes, and SearchExecute treats membership as already printed.
        /// </summary>
        List<Orders> labelPrintOrders = new List<Orders>();
        RelayCommand<object> printPickingList;
        RelayCommand editAddressCommand;
        RelayCommand<object> selectionsChangedCommand;
        RelayCommand changeStatusCommand;
        RelayCommand confirmCommand;
        RelayCommand<object> readScaleValueCommand;
        RelayCommand checkAddressCommand;
        RelayCommand<object> searchCommand;
        RelayCommand accountSettingsCommand;
        RelayCommand<object> filterOrdersCommand;
        RelayCommand shippingOptionsCommand;
        RelayCommand saveXMLCommand;
        RelayCommand parseOutputXMLCommand;
        RelayCommand helpCommand;
        UserSettingsViewModel userSettingsViewModel;
        /// <summary>
        /// Master list behind Orders. OrdersCV wraps this same list, so additions appear in the
        /// grid after a Refresh.
        /// </summary>
        List<Orders> allOrders;
        ListCollectionView ordersCV;
        List<Orders> packSlipPrintOrders;
        List<Orders> pickListPrintOrders;
        /// <summary>
        /// Replaced with a fresh list on each selection change. SearchExecute also clears it and
        /// fills it with the scanned order.
        /// </summary>
        List<Orders> selectedOrders = new List<Orders>();
        Version currentVersion;
        List<string> shippingDates;
        /// <summary>
        /// Index of ShippingDate in ShippingDates: 0 is today, 1 is tomorrow. It is -1 if the value
        /// is not in the list.
        /// </summary>
        int dateAdvance;
        /// <summary>
        /// Current grid filter. The print and label commands also use it to choose orders when
        /// nothing is selected.
        /// </summary>
        OrderStatus status;

        /// <summary>
        /// Order matters here. Init must run before the account-type comparison. Setting
        /// IsStandartAccount re-queries four commands, and their getters create them on demand.
        /// MakeDateList fills ShippingDates before anything reads ShippingDate. Invoke schedules
        /// LoadOrders through InvokeAfterSec, and LoadOrders uses _ordersService, which is only
        /// assigned below, so it relies on running after these lines.
        /// </summary>
        public OrderViewModel()
        {
            this.IsTestPrint = Settings.Default.TestLabel;
            this.Status = OrderStatus.All;
            this.UserSettingsViewModel = new UserSettingsViewModel();
            this.UserSettingsViewModel.Init();
            // The second account type in the list ("Standard") is the standard account. The same
            // comparison is repeated after the account settings dialog.
            this.IsStandartAccount = this.UserSettingsViewModel.SelectedAccountType == this.UserSettingsViewModel.AccountTypes[1];
            MakeDateList();
            Invoke();
            this._ordersService = new GetOrdersLibrary.OrdersService();
            this._ordersService.SetAccount(Settings.Default.UserID, Settings.Default.Password, Settings.Default.SellerID, Settings.Default.MarketPlaceID);
            // Status text from the service reaches UIMessage only while IsInfo is true, which is
            // during a retrieval.
            this._ordersService.evtStatus += new delStatus(this._ordersService_evtStatus);
        }

        /// <summary>
        /// Resolves the executable in order. First comes the saved DazzlePath setting when it is
        /// non-empty, even if that file is gone. Next comes the 64-bit Program Files path if the
        /// file exists there. Last comes the x86 path, returned without a check. Callers check
        /// File.Exists and prompt for a file when it fails.
        /// </summary>
        string DazzleExePath
        {
            get
            {
                if (string.IsNullOrEmpty(Settings.Default.DazzlePath))
                {
                    if (File.Exists(DazzleExeDefaultX64Path))
                    {
                        return DazzleExeDefaultX64Path;
                    }
                    return programFilesX86Path + dazzleExeRelativePath;
                }
                return Settings.Default.DazzlePath;
            }
            // The chosen path is saved at once, so it survives a restart.
            set { Settings.Default.DazzlePath = value; Settings.Default.Save(); }
        }

        string DazzleExeDefaultX64Path
        {
            get { return programFilesPath + dazzleExeRelativePath; }
        }

        public bool IsTestPrint
        {
            get { return isTestPrint; }
            set
            {
                this.isTestPrint = value;
                this.RaisePropertyChanged(vm => vm.IsTestPrint);
            }
        }

        /// <summary>
        /// Each change is written to settings and saved. LoadOrders assigns the saved value back,
        /// which saves the same value again.
        /// </summary>
        public int PackSlipPrintFontSize
        {
            get { return packSlipPrintFontSize; }
            set
            {
                this.packSlipPrintFontSize = value;
                this.RaisePropertyChanged(vm => vm.PackSlipPrintFontSize);
                Settings.Default.PackSlipFontSize = value;
                Settings.Default.Save();
            }
        }

        public int PickListPrintFontSize
        {
            get { return pickListPrintFontSize; }
            set
            {
                this.pickListPrintFontSize = value;
                this.RaisePropertyChanged(vm => vm.PickListPrintFontSize);
                Settings.Default.PickListFontSize = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Plain properties with no change notification. Bindings see new values only where a
        /// notification is raised by hand, as LoadOrders does for OrdersCV.
        /// </summary>
        public UserSettingsViewModel UserSettingsViewModel
        {
            get { return userSettingsViewModel; }
            set { this.userSettingsViewModel = value; }
        }

        public List<Orders> Orders
        {
            get { return allOrders; }
            set { allOrders = value; }
        }

        public ListCollectionView OrdersCV
        {
            get { return ordersCV; }
            set { ordersCV = value; }
        }

        public List<Orders> PackSlipPrintOrders
        {
            get { return packSlipPrintOrders; }
            set { packSlipPrintOrders = value; }
        }

        public List<Orders> PickListPrintOrders
        {
            get { return pickListPrintOrders; }
            set { pickListPrintOrders = value; }
        }

        public List<Orders> SelectedOrders
        {
            get { return selectedOrders; }
            set { selectedOrders = value; }
        }

        /// <summary>
        /// Busy indicator. It is shown while the scale is read and while an address check waits for
        /// DAZzle output.
        /// </summary>
        public bool GridIndicatorVisible
        {
            get { return gridIndicatorVisible; }
            set
            {
                gridIndicatorVisible = value;
                RaisePropertyChanged("GridIndicatorVisible");
            }
        }

        /// <summary>
        /// Derived from IsError and IsInfo. Both setters raise it, so the message bar follows
        /// either flag.
        /// </summary>
        public bool ShowUIMessage
        {
            get { return this.IsError || this.IsInfo; }
        }

        /// <summary>
        /// Raises only on a real change, unlike IsInfo, which raises on every set.
        /// </summary>
        public bool IsError
        {
            get { return isError; }
            set
            {
                if (isError != value)
                {
                    isError = value;
                    this.RaisePropertyChanged(vm => vm.IsError);
                    this.RaisePropertyChanged(vm => vm.ShowUIMessage);
                }
            }
        }

        public bool IsInfo
        {
            get { return isInfo; }
            set
            {
                isInfo = value;
                this.RaisePropertyChanged(vm => vm.IsInfo);
                this.RaisePropertyChanged(vm => vm.ShowUIMessage);
            }
        }

        public string UIMessage
        {
            get { return uiMessage; }
            set
            {
                uiMessage = value;
                this.RaisePropertyChanged(vm => vm.UIMessage);
            }
        }

        public Version CurrentVersion
        {
            get { return currentVersion; }
            set { currentVersion = value; }
        }

        public List<string> ShippingDates
        {
            get { return shippingDates; }
            set { shippingDates = value; }
        }

        /// <summary>
        /// Falls back to the first entry, today, when nothing was chosen. This needs ShippingDates
        /// to be filled. Choosing the third entry sets DateAdvance to 2.
        /// </summary>
        public string ShippingDate
        {
            get
            {
                if (shippingDate == null)
                {
                    shippingDate = ShippingDates[0];
                }
                return shippingDate;
            }
            set
            {
                shippingDate = value;
                this.RaisePropertyChanged(vm => vm.ShippingDate);
                this.DateAdvance = ShippingDates.IndexOf(value);
            }
        }

        public int DateAdvance
        {
            get { return dateAdvance; }
            set { dateAdvance = value; }
        }

        /// <summary>
        /// A standard account enables SaveXMLCommand and ParseOutputXMLCommand. Any other account
        /// enables PrintShippingLabel and CheckAddressCommand. All four are re-queried on every
        /// set.
        /// </summary>
        public bool IsStandartAccount
        {
            get { return isStandartAccount; }
            set
            {
                this.isStandartAccount = value;
                this.RaisePropertyChanged(vm => vm.IsStandartAccount);
                this.PrintShippingLabel.RaiseCanExecuteChanged();
                this.SaveXMLCommand.RaiseCanExecuteChanged();
                this.ParseOutputXMLCommand.RaiseCanExecuteChanged();
                this.CheckAddressCommand.RaiseCanExecuteChanged();
            }
        }

        public List<ContextMenuIemModel> ContextMenuItems
        {
            get { return contextMenuItems; }
            set
            {
                contextMenuItems = value;
                this.RaisePropertyChanged(vm => vm.ContextMenuItems);
                this.RaisePropertyChanged(vm => vm.ContextMenuIsEnabled);
            }
        }

        /// <summary>
        /// True only for a non-empty selection. It is re-raised from the ContextMenuItems setter,
        /// from SelectionsChangedExecute and from ClearUIMessage.
        /// </summary>
        public bool ContextMenuIsEnabled
        {
            get { return this.SelectedOrders != null && this.SelectedOrders.Count > 0; }
        }

        public RelayCommand RetrieveOrder
        {
            get { return retrieveOrder ?? (retrieveOrder = new RelayCommand(RetrieveOrderExecute, CanRetrieveOrder)); }
        }
        /// <summary>
        /// The flag is set and CanExecute re-queried before the worker starts, so the button is
        /// disabled at once. IsInfo is set to true so service status events show in UIMessage.
        /// GetOrdersDoWork runs in the background and GetOrdersCompleted runs afterwards.
        /// LoadOrders also calls this directly.
        /// </summary>
        void RetrieveOrderExecute()
        {
            this.isRetrievingOrders = true;
            RetrieveOrder.RaiseCanExecuteChanged();
            this.IsInfo = true;
            Extenssions.AsyncMethodExecuter(GetOrdersDoWork, GetOrdersCompleted);
        }
        bool CanRetrieveOrder() { return !this.isRetrievingOrders; }

        public RelayCommand<object> PrintPackingSlip
        {
            get { return printPackingSlip ?? (printPackingSlip = new RelayCommand<object>(PrintPackingSlipExecute)); }
        }
        /// <summary>
        /// Takes the selection, or else the orders whose Status equals the current filter. It sorts
        /// them by Number, the 1-based grid position assigned on refresh. int.Parse throws if
        /// Number is not numeric.
        /// </summary>
        void PrintPackingSlipExecute(object c)
        {
            if (this.SelectedOrders.Any())
            {
                this.PackSlipPrintOrders = this.SelectedOrders.OrderBy(o => int.Parse(o.Number)).ToList();
            }
            else
            {
                this.PackSlipPrintOrders = this.Orders.Where(o => o.Status == Status).OrderBy(o => int.Parse(o.Number)).ToList();
            }

            if (!this.PackSlipPrintOrders.Any())
            {
                return;
            }

            // Sets each line's position label for the slip. For three lines: "1/3", "2/3" and
            // "3/3". The label is visible only when an order has more than one line.
            foreach (var item in PackSlipPrintOrders)
            {
                foreach (var it in item.OrderItems)
                {
                    it.IsOrderItemIndexVisible = item.OrderItems.Count > 1;
                    it.OrderItemIndexDisplay = string.Format("{0}/{1}", item.OrderItems.IndexOf(it) + 1, item.OrderItems.Count);
                }
            }

            // The dialog binds to this view model. Its OnPrint callback builds a
            // PackSlipPrintProcessor around this view model.
            new PackingSlipPrintView() { Owner = this.MainWindow, DataContext = this, OnPrint = this.PackSlipOnPrint }.ShowDialog();
        }

        public RelayCommand<object> PrintShippingLabel
        {
            get { return printShippingLabel ?? (printShippingLabel = new RelayCommand<object>(PrintShippingLabelExecute, CanPrintShippingLabel)); }
        }
        // Not inlined, so the error log names this method as the caller of Log.LogError.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void PrintShippingLabelExecute(object c)
        {
            // Logs the raw command parameter, so test and real label runs can be told apart in the
            // log.
            ReallySimpleLog.WriteLog(string.Format("IsTest command parameter:{0} \r\n\r\n", c == null ? string.Empty : c));

            // A null parameter means a test print. The "For Testing" menu entry passes none, while
            // the normal entry and SearchExecute pass "donotremove". A test print uses only the
            // first selected order.
            this.IsTestPrint = c == null;
            if (this.SelectedOrders.Any())
            {
                if (this.IsTestPrint)
                {
                    this.labelPrintOrders = new List<Orders>() { this.SelectedOrders.First() };
                }
                else
                {
                    this.labelPrintOrders = this.SelectedOrders.ToList();
                }
            }
            else if (this.Orders.Where(o => o.Status == Status).Any())
            {
                this.labelPrintOrders = this.Orders.Where(o => o.Status == Status).ToList();
            }

            if (!this.labelPrintOrders.Any())
            {
                return;
            }

            // One order with a null or zero weight stops the whole run, since GetValueOrDefault
            // turns null into 0.
            if (this.labelPrintOrders.Any(o => o.WeightLB.Weight.GetValueOrDefault() == 0))
            {
                this.IsError = true;
                this.UIMessage = "Some orders' weight is 0. Please add order weight then continue";
                return;
            }
            else
            {
                this.IsError = false;
            }

            // If the executable is missing, the user is asked to pick it. The choice is saved
            // through the DazzleExePath setter. Cancelling ends the run with the error message
            // left showing.
            if (!File.Exists(DazzleExePath))
            {
                this.IsError = true;
                this.UIMessage = "DazzleONE Path didn't set. Would you like to select it manually?";
                var dialog = new OpenFileDialog() { DefaultExt = ".exe" };
                var result = dialog.ShowDialog();
                if (result.GetValueOrDefault())
                {
                    DazzleExePath = dialog.FileName;
                }
                else
                {
                    return;
                }

            }

            try
            {
                Stack<IGrouping<string, Orders>> groups;
                // The tests run in order. An order whose trimmed region is one of the three ground
                // names goes to the ground group. Otherwise international orders come next, then
                // first-class orders. Everything else is "Priority". These keys must match the
                // keys of groupMap in RunDazzleForOneGroup.
                Func<Orders, string> GetGroupKey = o =>
                    o.ShipStateOrRegion.Trim() == "GROUND_REGION_1" || o.ShipStateOrRegion.Trim() == "GROUND_REGION_2" || o.ShipStateOrRegion.Trim() == "GROUND_REGION_3"
                        ? "__GROUND__"
                        : o.IsIntl ? "__INTL__" : o.ShippingMethod == ShippingMethodType.First_Class ? "__FIRSTCLASS__" : "Priority";

                // GroupBy keeps groups in first-seen order. Reversing them before the Stack pushes
                // them puts the first group on top. For groups A, B, C, the reversed list is C, B,
                // A, and Pop returns A, then B, then C.
                groups = new Stack<IGrouping<string, Orders>>(
                    this.labelPrintOrders.GroupBy(o => GetGroupKey(o)).Reverse().ToList());
                // Only the first group starts here. Each later group starts from the previous
                // group's Completed handler, outside this try block.
                RunDazzleForOneGroup(groups.Pop(), groups);
            }
            catch (Exception ex)
            {
                Log.LogError("label print processor failed:", ex, Settings.Default.UserID);
                ReallySimpleLog.WriteLog(ex);
                this.IsError = true;
                this.UIMessage = ex.Message;
            }
        }

        /// <summary>
        /// Runs one label group through DAZzle. It writes that group's input XML with the layout
        /// from groupMap, asking for tracking numbers, and starts DAZzle on it. It then has a
        /// DazzleCommunicator load tracking numbers from the matching output file. A key missing
        /// from groupMap throws KeyNotFoundException.
        /// </summary>
        private void RunDazzleForOneGroup(IGrouping<string, Orders> orderGroup, Stack<IGrouping<string, Orders>> groups)
        {
            var groupMap = new Dictionary<string, string>() {
                {"__INTL__", "ShipLabelTemplate1"},
                {"__FIRSTCLASS__", "ShipLabelTemplate4"},
                {"__GROUND__", "ShipLabelTemplate2"},
                {"Priority", "ShipLabelTemplate3"}
                };
            // Tick count used as a file-name postfix. The input and output names of one run match,
            // and later runs get new names.
            var postfix = DateTime.Now.Ticks;
            var dazzleXmlWriter = new DazzleXmlWriter(StaticHolder.InputToDazzleXmlFileName(postfix), StaticHolder.GetDazzleLayoutFilePath(groupMap[orderGroup.Key]), StaticHolder.DazzleOutputXmlFileName(postfix));
            dazzleXmlWriter.Write(orderGroup.ToList(), isgetTrackingNumber: true);
            RunDaZzleWithXML(StaticHolder.InputToDazzleXmlFileName(postfix));

            var communicator = new DazzleCommunicator();
            // The handler is attached before LoadTrackingNumberForOrders is called, so a Completed
            // raised during that call is not missed. It starts the next group, or finishes the run
            // after the last one.
            communicator.Completed += (s, e) =>
            {
                if (groups.Any())
                {
                    RunDazzleForOneGroup(groups.Pop(), groups);
                }
                else
                {
                    // Work on the collection view is sent to the UI dispatcher, because the view
                    // belongs to the UI thread. labelPrintOrders is cleared only here, after the
                    // last group.
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.OrdersCV.CommitEdit();
                        this.OrdersCV.Refresh();
                        this.labelPrintOrders.Clear();
                    }));
                }
            };

            communicator.LoadTrackingNumberForOrders(StaticHolder.DazzleOutputXmlFileName(postfix), orderGroup.ToList());

        }

        bool CanPrintShippingLabel(object c) { return !this.IsStandartAccount; }

        public RelayCommand<object> PrintPickingList
        {
            get { return printPickingList ?? (printPickingList = new RelayCommand<object>(PrintPickingListExecute)); }
        }
        /// <summary>
        /// Chooses and sorts orders the same way as the packing slip, with line labels like "(2 of
        /// 3)".
        /// </summary>
        void PrintPickingListExecute(object c)
        {
            if (this.SelectedOrders.Any())
            {
                this.PickListPrintOrders = this.SelectedOrders.OrderBy(o => int.Parse(o.Number)).ToList();
            }
            else
            {
                this.PickListPrintOrders = this.Orders.Where(o => o.Status == Status).OrderBy(o => int.Parse(o.Number)).ToList();
            }

            if (!this.PickListPrintOrders.Any())
            {
                return;
            }

            foreach (var item in PickListPrintOrders)
            {
                foreach (var it in item.OrderItems)
                {
                    it.IsOrderItemIndexVisible = item.OrderItems.Count > 1;
                    it.OrderItemIndexDisplay = string.Format("({0} of {1})", item.OrderItems.IndexOf(it) + 1, item.OrderItems.Count);
                }
            }

            int i = 0;
            // Numbers every line across all chosen orders with one running counter. Orders with 2
            // and 3 lines get Num 1 to 5. The prefix ++ makes the first number 1.
            this.PickListPrintOrders.SelectMany(o => o.OrderItems).ToList().ForEach(p => p.Num = ++i);
            new PickingListPrintView() { DataContext = this, OnPrint = this.PickListOnPrint, Owner = this.MainWindow }.ShowDialog();
        }

        public RelayCommand EditAddressCommand
        {
            get { return editAddressCommand ?? (editAddressCommand = new RelayCommand(EditAddressExecute)); }
        }
        /// <summary>
        /// Edits only the first selected order. The context menu offers this only when exactly one
        /// New order is selected, and First throws on an empty selection. Orders are saved after
        /// the dialog closes, whatever its result.
        /// </summary>
        void EditAddressExecute()
        {
            var editAddressWindow = new EditAddressView();
            editAddressWindow.Owner = this.MainWindow;
            var viewmodel = new EditAddressViewModel(this.SelectedOrders.First());
            editAddressWindow.DataContext = viewmodel;
            ClearUIMessage();
            editAddressWindow.ShowDialog();
            this.OrdersSerializer.SaveObject();
        }

        public RelayCommand<object> SelectionsChangedCommand
        {
            get { return selectionsChangedCommand ?? (selectionsChangedCommand = new RelayCommand<object>(SelectionsChangedExecute)); }
        }
        /// <summary>
        /// The parameter is expected to be the grid's selected items as an IList of Orders, and
        /// Cast throws on any other item type. On an empty selection the old menu items are kept,
        /// but ContextMenuIsEnabled turns false.
        /// </summary>
        void SelectionsChangedExecute(object c)
        {
            this.SelectedOrders = (c as IList).Cast<Orders>().ToList();
            if (this.SelectedOrders.Any())
            {
                this.ContextMenuItems = GetContextMenu();
            }
            else
            {
                this.RaisePropertyChanged(vm => vm.ContextMenuIsEnabled);
            }
        }

        public RelayCommand ChangeStatusCommand
        {
            get { return changeStatusCommand ?? (changeStatusCommand = new RelayCommand(ChangeStatusExecute)); }
        }
        /// <summary>
        /// Toggles the status: New becomes Shipped, Shipped becomes New, and Confirmed becomes New
        /// with IsConfirmed cleared. Picking No in the warning leaves every order unchanged. The
        /// view refresh is delayed 0.2 s, while saving happens at once.
        /// </summary>
        void ChangeStatusExecute()
        {
            if (this.SelectedOrders.Any(c => c.Status == OrderStatus.Confirmed)
                && MessageBox.Show("There are already confirmed orders were selected, this operation will clear these order's tracking number after this\r\nDo you want to continue?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            foreach (var item in this.SelectedOrders)
            {
                if (item.Status == OrderStatus.New)
                {
                    item.Status = OrderStatus.Shipped;
                }
                else if (item.Status == OrderStatus.Shipped)
                {
                    item.Status = OrderStatus.New;
                }
                else if (item.Status == OrderStatus.Confirmed)
                {
                    item.Status = OrderStatus.New;
                    item.IsConfirmed = false;
                }
            }

            Extenssions.InvokeAfterSec(0.2, RefreshOrdersView);
            this.OrdersSerializer.SaveObject();
        }

        public RelayCommand ConfirmCommand
        {
            get { return confirmCommand ?? (confirmCommand = new RelayCommand(ConfirmExecute)); }
        }
        /// <summary>
        /// Candidates are New orders that already have a tracking number. They come from the
        /// selection, or else from all orders regardless of the grid filter. An empty result shows
        /// an error, and the service is not called.
        /// </summary>
        void ConfirmExecute()
        {
            List<Orders> orders;
            if (this.SelectedOrders.Any())
            {
                orders = this.SelectedOrders.Where(o => o.Status == OrderStatus.New && !string.IsNullOrEmpty(o.TrackingNumber)).ToList();
            }
            else
            {
                orders = this.Orders.Where(o => o.Status == OrderStatus.New && !string.IsNullOrEmpty(o.TrackingNumber)).ToList();
            }

            if (!orders.Any())
            {
                this.IsError = true;
                this.UIMessage = "There are no orders can be confirmed";
                return;
            }

            // ConfirmOrders runs on a worker thread. Its result goes in e.Result, and
            // ConfirmCompleted receives it with the original candidate list.
            Extenssions.AsyncMethodExecuter(e =>
            {
                var ordersToConfirm = orders.Where(o => !string.IsNullOrEmpty(o.TrackingNumber)).ToList();
                e.Result = this._ordersService.ConfirmOrders(ref ordersToConfirm);
            }, e => ConfirmCompleted(e, orders));
        }

        public RelayCommand<object> ReadScaleValueCommand
        {
            get { return readScaleValueCommand ?? (readScaleValueCommand = new RelayCommand<object>(ReadScaleValueExecute)); }
        }
        /// <summary>
        /// The parameter is the order whose weight is read. Only the first scale found is used. The
        /// indicator is shown until the read ends in success or failure.
        /// </summary>
        void ReadScaleValueExecute(object c)
        {
            var order = c as Orders;
            var scaleReader = new ScaleReader();
            Scale scale = null;
            var scales = scaleReader.FindScales();
            if (scales.Length > 0)
            {
                scale = scales[0];
            }

            if (scale == null)
            {
                this.IsError = true;
                this.UIMessage = "No scales found";
                return;
            }

            this.GridIndicatorVisible = true;
            scaleReader.Connect(scale.DevicePath);
            ScaleReport report;

            // The loop reads until the scale reports ounces or pounds, 50 reads at most. A null
            // report retries at once without sleeping; a report in any other unit waits 100 ms and
            // tries again.
            int reads = 0;
            do
            {
                report = scaleReader.ReadValue();
                if (report == null)
                {
                    continue;
                }

                if (report.Unit == WeightUnit.UnitOunce || report.Unit == WeightUnit.UnitPound)
                {
                    break;
                }

                Thread.Sleep(100);

            } while (++reads < 50);
            // reads reaches 50 only when the loop runs out. A successful break leaves before the
            // increment, and continue still goes through the increment.
            if (reads == 50)
            {
                scaleReader.Disconnect();
                this.GridIndicatorVisible = false;
                this.IsError = true;
                this.UIMessage = "The scale reported no weight in ounces or pounds";
                return;
            }
            // The reported weight is stored as it is. Only an ounce or pound reading gets past the
            // loop, so the unit here becomes "OZ" or "LB".
            order.WeightLB.Weight = (decimal)report.Weight;
            switch (report.Unit)
            {
                case WeightUnit.UnitAvoirTon:
                    order.WeightLB.Unit = "T";
                    break;
                case WeightUnit.UnitCarats:
                    order.WeightLB.Unit = "CAR";
                    break;
                case WeightUnit.UnitGrains:
                    order.WeightLB.Unit = "GR";
                    break;
                case WeightUnit.UnitGram:
                    order.WeightLB.Unit = "G";
                    break;
                case WeightUnit.UnitKilogram:
                    order.WeightLB.Unit = "KG";
                    break;
                case WeightUnit.UnitMetricTon:
                    order.WeightLB.Unit = "T";
                    break;
                case WeightUnit.UnitMilligram:
                    order.WeightLB.Unit = "MG";
                    break;
                case WeightUnit.UnitOunce:
                    order.WeightLB.Unit = "OZ";
                    break;
                case WeightUnit.UnitPennyweights:
                    order.WeightLB.Unit = "DWT";
                    break;
                case WeightUnit.UnitPound:
                    order.WeightLB.Unit = "LB";
                    break;
                case WeightUnit.UnitTaels:
                    order.WeightLB.Unit = "TAEL";
                    break;
                case WeightUnit.UnitTroyOunce:
                    order.WeightLB.Unit = "TPZ";
                    break;
                default:
                    break;
            }

            // SetWeightColumnUnit then converts this reading, and every other order, to the unit
            // of the weight column. For example, 2 LB under an "Oz" header becomes 32 oz.
            scaleReader.Disconnect();
            SetWeightColumnUnit();
            this.GridIndicatorVisible = false;
        }

        public RelayCommand CheckAddressCommand
        {
            get { return checkAddressCommand ?? (checkAddressCommand = new RelayCommand(CheckAddressExecute, CanCheckAddress)); }
        }
        /// <summary>
        /// Verifies addresses through DAZzle for non-standard accounts. It takes the selected New
        /// orders, or all New orders when no selected order is New. Its XML asks for no tracking
        /// numbers and uses the fixed address-verification layout. The indicator stays on until the
        /// communicator reports Completed. AfterOrdersRetrieved also calls it.
        /// </summary>
        void CheckAddressExecute()
        {
            if (this.IsStandartAccount)
            {
                return;
            }

            var orders = this.SelectedOrders.Where(c => c.Status == OrderStatus.New).ToList();
            if (!orders.Any())
            {
                orders = this.Orders.Where(c => c.Status == OrderStatus.New).ToList();
            }

            if (!orders.Any())
            {
                this.IsError = true;
                this.UIMessage = "There are no orders with a shipped status";
                return;
            }

            if (!File.Exists(DazzleExePath))
            {
                this.IsError = true;
                this.UIMessage = "DazzleONE Path didn't set. Would you like to select it manually?";
                var dialog = new OpenFileDialog() { DefaultExt = ".exe" };
                var result = dialog.ShowDialog();
                if (result.GetValueOrDefault())
                {
                    DazzleExePath = dialog.FileName;
                }
                else
                {
                    return;
                }

            }

            var postfix = DateTime.Now.Ticks;
            var dazzleXmlWriter = new DazzleXmlWriter(StaticHolder.InputToDazzleXmlFileName(postfix), StaticHolder.DazzleLayoutFileName, StaticHolder.DazzleAddressVerificationOutputXmlFileName(postfix));
            dazzleXmlWriter.Write(orders, isgetTrackingNumber: false);

            RunDaZzleWithXML(StaticHolder.InputToDazzleXmlFileName(postfix));

            this.GridIndicatorVisible = true;
            var communicator = new DazzleCommunicator();
            communicator.Completed += (s, e) => { this.GridIndicatorVisible = false; };
            communicator.VerifyShippingAddress(StaticHolder.DazzleAddressVerificationOutputXmlFileName(postfix), orders);
        }
        bool CanCheckAddress() { return !IsStandartAccount; }

        public RelayCommand<object> SearchCommand
        {
            get { return searchCommand ?? (searchCommand = new RelayCommand<object>(SearchExecute)); }
        }
        /// <summary>
        /// Handles a scanned or typed order number. A New order found by OrderNumber becomes the
        /// only selected order and is printed at once as a real (non-test) label. A missing weight
        /// is read from the scale first.
        /// </summary>
        void SearchExecute(object c)
        {
            if (c == null)
            {
                return;
            }

            Orders targetOrder;
            ClearUIMessage();

            var txt = c.ToString();
            targetOrder = this.Orders.FirstOrDefault(o => o.OrderNumber == txt);
            if (targetOrder != null)
            {
                if (this.labelPrintOrders.Contains(targetOrder))
                {
                    this.IsError = true;
                    this.UIMessage = "This order has already printed";
                    return;
                }

                if (targetOrder.Status == OrderStatus.New)
                {
                    // The cast to int truncates, so a weight of 0.5 also counts as zero and
                    // triggers a scale read. If the read fails, the print that follows stops at
                    // its zero-weight check.
                    if ((int)targetOrder.WeightLB.Weight.GetValueOrDefault() == 0)
                    {
                        ReadScaleValueExecute(targetOrder);
                    }

                    this.SelectedOrders.Clear();
                    this.SelectedOrders.Add(targetOrder);
                    PrintShippingLabelExecute("donotremove");
                }
                else
                {
                    this.IsError = true;
                    this.UIMessage = string.Format("The order :{0} has the status :{1}", targetOrder.OrderNumber, targetOrder.Status.ToString());
                }
            }
            else
            {
                this.IsError = true;
                this.UIMessage = "Wrong Inventory Number number,Please Scan Again";
            }
        }

        public RelayCommand AccountSettingsCommand
        {
            get { return accountSettingsCommand ?? (accountSettingsCommand = new RelayCommand(AccountSettingsExecute)); }
        }
        /// <summary>
        /// Edits a deep clone, so Cancel leaves the live settings untouched. On OK, the new
        /// credentials go to the service and are saved, the live view model is updated, and the
        /// account type is re-evaluated. LoadOrders opens this when no settings exist yet.
        /// </summary>
        void AccountSettingsExecute()
        {
            ClearUIMessage();
            var tempVewModel = this.UserSettingsViewModel.DeepClone();
            tempVewModel.OrderService = this._ordersService;
            var userAccountWindow = new UserAccountWindow() { DataContext = tempVewModel };
            userAccountWindow.Owner = this.MainWindow;
            var result = userAccountWindow.ShowDialog();
            if (result.GetValueOrDefault())
            {
                this._ordersService.SetAccount(tempVewModel.UserID, tempVewModel.Password, tempVewModel.SellerID, tempVewModel.MarketPlaceID);
                tempVewModel.Save();
                this.UserSettingsViewModel.InitWithModel(tempVewModel);
                this.IsStandartAccount = tempVewModel.SelectedAccountType == tempVewModel.AccountTypes[1];
            }
        }

        public RelayCommand<object> FilterOrdersCommand
        {
            get { return filterOrdersCommand ?? (filterOrdersCommand = new RelayCommand<object>(FilterOrdersExecute)); }
        }
        /// <summary>
        /// A null parameter clears the filter and sets Status to All. Any other value sets Status
        /// through SetStatus and filters by the enum's name.
        /// </summary>
        void FilterOrdersExecute(object c)
        {
            var tag = c != null ? c.ToString() : null;
            ClearUIMessage();
            SetStatus(tag);
            if (tag == null)
            {
                OrdersCV.Filter = null;
            }
            else
            {
                this.OrdersCV.Filter = o => ((o as Orders).Status).ToString() == c.ToString();
            }

            this.OrdersCV.CommitEdit();
            this.OrdersCV.Refresh();

            // Renumbers visible orders by their position in the filtered view, starting at "1".
            // The print commands sort on this Number.
            foreach (var item in this.OrdersCV.Cast<Orders>().ToList())
            {
                item.Number = (this.OrdersCV.Cast<Orders>().ToList().IndexOf(item) + 1).ToString();
            }
        }
        /// <summary>
        /// Parsing ignores case. An unknown name makes Enum.Parse throw ArgumentException.
        /// </summary>
        public void SetStatus(string filter)
        {
            if (filter != null)
            {
                this.Status = (OrderStatus)Enum.Parse(typeof(OrderStatus), filter, true);

            }
            else
            {
                this.Status = OrderStatus.All;
            }
        }

        OrderStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        public RelayCommand ShippingOptionsCommand
        {
            get { return shippingOptionsCommand ?? (shippingOptionsCommand = new RelayCommand(ShippingOptionsExecute)); }
        }
        /// <summary>
        /// Works on a deep clone of the first selected order. On OK, only signature confirmation,
        /// insurance and insurance amount are copied back.
        /// </summary>
        void ShippingOptionsExecute()
        {
            var order = this.SelectedOrders.FirstOrDefault();
            var tempOrder = order.DeepClone();
            ClearUIMessage();

            var shippingOptionsWindow = new ShippingOptionsWindow();
            shippingOptionsWindow.DataContext = tempOrder;
            shippingOptionsWindow.Owner = this.MainWindow;
            var result = shippingOptionsWindow.ShowDialog();
            if (result.GetValueOrDefault())
            {
                order.SignatureConfirmation = tempOrder.SignatureConfirmation;
                order.ShippingInsurance = tempOrder.ShippingInsurance;
                order.InsuranceAmount = tempOrder.InsuranceAmount;
            }
        }

        public RelayCommand SaveXMLCommand
        {
            get { return saveXMLCommand ?? (saveXMLCommand = new RelayCommand(SaveXMLExecute, CanSaveXML)); }
        }
        /// <summary>
        /// Writes all orders, whatever the grid filter, as comma-separated rows through
        /// CreateTxtFile. The chosen path is saved as the next default. Enabled only for standard
        /// accounts.
        /// </summary>
        void SaveXMLExecute()
        {
            ClearUIMessage();

            var dialog = new SaveFileDialog();
            dialog.Filter = "Text Files(*.txt)|*.txt|All(*.*)|*";

            if (!string.IsNullOrEmpty(Settings.Default.DefaultExportPath))
            {
                dialog.InitialDirectory = Settings.Default.DefaultExportPath;
                dialog.FileName = Path.GetFileName(Settings.Default.DefaultExportPath);
            }

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                Settings.Default.DefaultExportPath = dialog.FileName;
                Settings.Default.Save();
                CreateTxtFile(dialog.FileName, this.Orders);
            }
        }
        bool CanSaveXML()
        {
            return this.IsStandartAccount;
        }

        public RelayCommand ParseOutputXMLCommand
        {
            get { return parseOutputXMLCommand ?? (parseOutputXMLCommand = new RelayCommand(ParseOutputXMLExecute, CanParseOutputXML)); }
        }
        /// <summary>
        /// Imports a "|"-separated result file through ReadTxtFile. The path is saved before
        /// reading, so it is remembered even when parsing fails, and any failure shows the full
        /// exception text.
        /// </summary>
        void ParseOutputXMLExecute()
        {
            ClearUIMessage();

            var dialog = new OpenFileDialog();
            dialog.Filter = "Text Files(*.txt)|*.txt|All(*.*)|*";

            if (!string.IsNullOrEmpty(Properties.Settings.Default.DefaultImportPath))
            {
                dialog.InitialDirectory = Settings.Default.DefaultImportPath;
                dialog.FileName = Path.GetFileName(Settings.Default.DefaultImportPath);
            }

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                try
                {
                    Settings.Default.DefaultImportPath = dialog.FileName;
                    Settings.Default.Save();
                    ReadTxtFile(dialog.FileName);
                }
                catch (Exception ex)
                {
                    this.IsError = true;
                    this.UIMessage = ex.ToString();
                }
            }
        }
        bool CanParseOutputXML()
        {
            return this.IsStandartAccount;
        }

        public RelayCommand HelpCommand
        {
            get { return helpCommand ?? (helpCommand = new RelayCommand(HelpExecute)); }
        }
        /// <summary>
        /// Opens the product help site through the shell.
        /// </summary>
        void HelpExecute() { ClearUIMessage(); Process.Start(StaticHolder.ProductHelpSite); }
        /// <summary>
        /// Service status text is shown only while IsInfo is true. GetOrdersDoWork and
        /// GetOrdersCompleted turn IsInfo off when a fetch fails or returns orders.
        /// </summary>
        void _ordersService_evtStatus(string c)
        {
            if (this.IsInfo)
            {
                this.UIMessage = c;
            }
        }

        /// <summary>
        /// Builds eight entries: today, tomorrow, and then days 2 to 7 with their weekday name. The
        /// list is built once in the constructor, so it does not roll over to a new day.
        /// </summary>
        private void MakeDateList()
        {
            ShippingDates = new List<string>();
            for (int i = 0; i < 8; i++)
            {
                if (i == 0)
                {
                    ShippingDates.Add(string.Format("{0}(Today)", DateTime.Now.ToShortDateString()));
                }
                else if (i == 1)
                {
                    ShippingDates.Add(string.Format("{0}(Tomorrow)", DateTime.Now.AddDays(i).ToShortDateString()));
                }
                else
                {
                    ShippingDates.Add(string.Format("{0} - {1}", DateTime.Now.AddDays(i).ToShortDateString(), DateTime.Now.AddDays(i).DayOfWeek));
                }
            }
        }

        private void Invoke()
        {
            Extenssions.InvokeAfterSec(1, LoadOrders);
        }

        // Not inlined, so the error log names this method as the caller of Log.LogError.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnUnhandledException(Exception ex)
        {
            this.IsError = true;
            this.UIMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            Log.LogError("OnUNhandledException", ex, Settings.Default.UserID);
        }

        /// <summary>
        /// Starts DAZzle on the input file and does not wait for it to exit. Results come back only
        /// through DazzleCommunicator. The quotes keep a path with spaces as one argument.
        /// </summary>
        public void RunDaZzleWithXML(string inputToDazzleXmlFileName)
        {
            ReallySimpleLog.WriteLog("Dazzle input file :" + inputToDazzleXmlFileName);
            var process = new Process()
            {
                EnableRaisingEvents = false,
                StartInfo =
                {
                    FileName =  DazzleExePath,
                    Arguments = "\"" + inputToDazzleXmlFileName + "\"",
                }
            };

            process.Start();
        }

        /// <summary>
        /// Writes a header row, then one row per order. The switch maps column positions to fields,
        /// so titles and cases must stay in the same order. A title without a case gives that
        /// column no value in the row.
        /// </summary>
        public void CreateTxtFile(string filePath, List<Orders> orders)
        {
            using (CsvFileWriter writer = new CsvFileWriter(filePath))
            {
                CsvRow row = new CsvRow();
                List<string> titles = new List<string> { "Order #", "First Name", "Last Name", "EMail", "State", "City", "Zip", "County", "First Address", "Second Address", "Third Address" };
                foreach (var title in titles)
                {
                    row.Add(title);
                }

                writer.WriteRow(row);
                foreach (var order in orders)
                {
                    row = new CsvRow();
                    for (int i = 0; i < titles.Count; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                row.Add(order.OrderNumber);
                                break;
                            case 1:
                                row.Add(order.ReceiverFirstName);
                                break;
                            case 2:
                                row.Add(order.ReceiverLastName);
                                break;
                            case 3:
                                row.Add(order.BuyerEMail);
                                break;
                            case 4:
                                row.Add(order.ShipStateOrRegion);
                                break;
                            case 5:
                                row.Add(order.ShipCity);
                                break;
                            case 6:
                                row.Add(order.ShipPostalCode);
                                break;
                            case 7:
                                row.Add(order.ShipCounty);
                                break;
                            case 8:
                                row.Add(order.ShipFirstAddress);
                                break;
                            case 9:
                                row.Add(order.ShipSecondAddress);
                                break;
                            case 10:
                                row.Add(order.ShipThirdAddress);
                                break;
                        }
                    }

                    writer.WriteRow(row);
                }
            }
        }

        /// <summary>
        /// The first row is the header, and only its column 7 is kept to detect ounces. Each later
        /// row is matched to an order by the text after the first comma in column 4, so "X, 123"
        /// gives "123". Column 12 is the tracking number, column 7 the weight and column 9 "mail
        /// class, package". Rows for unknown orders are skipped. A short row throws, and the caller
        /// shows the error.
        /// </summary>
        public void ReadTxtFile(string filePath)
        {
            using (CsvFileReader reader = new CsvFileReader(filePath, "|"))
            {
                CsvRow row = new CsvRow();
                bool isTitleRow = true;
                string weightHeader = "";
                while (reader.ReadRow(row))
                {
                    if (!isTitleRow)
                    {
                        var orderNum = row[4].Split(',')[1].Trim();
                        var trackingNum = row[12];
                        var targetOrder = this.Orders.FirstOrDefault(o => o.OrderNumber == orderNum);
                        if (targetOrder != null)
                        {
                            targetOrder.TrackingNumber = trackingNum;
                            targetOrder.ErrorMessage = "";
                            decimal weightNum = decimal.Parse(row[7]);
                            if (weightHeader.ToLower().Contains("ounce"))
                            {
                                // Weights in ounces are converted to pounds, so 24 becomes 1.5 lb.
                                weightNum /= 16;
                            }

                            targetOrder.WeightLB = new OrderWeightValue { Weight = weightNum, Unit = "lb" };
                            var mailClassText = "";
                            var packageType = "";
                            if (row[9].Split(',').Count() > 0)
                            {
                                mailClassText = row[9].Split(',')[0].Trim();
                            }

                            if (row[9].Split(',').Count() > 1)
                            {
                                packageType = row[9].Split(',')[1].Trim();
                            }

                            // The mail class changes only when its text matches a DisplayName in
                            // the order's list. The package is checked only after that, and its
                            // index is stored with it.
                            if (!string.IsNullOrEmpty(mailClassText) && targetOrder.MailClassList.Any(mc => mc.DisplayName == mailClassText))
                            {
                                targetOrder.SelectedMailClass = targetOrder.MailClassList.FirstOrDefault(mc => mc.DisplayName == mailClassText);
                                if (!string.IsNullOrEmpty(packageType) && targetOrder.AvailablePackageList.Any(pl => pl.DisplayName == packageType))
                                {
                                    targetOrder.SelectedPackage = targetOrder.AvailablePackageList.FirstOrDefault(pl => pl.DisplayName == packageType);
                                    targetOrder.SelectedPackageIndex = targetOrder.AvailablePackageList.IndexOf(targetOrder.SelectedPackage);
                                }
                            }
                        }
                    }
                    else
                    {
                        weightHeader = row[7];
                    }

                    isTitleRow = false;
                }
            }
        }

        /// <summary>
        /// Builds the menu from the statuses of the whole selection. All New gives the print and
        /// confirm items, plus edit, shipping options and test print when exactly one order is
        /// selected. All Shipped, or all Confirmed, gives a Mark as New item. A mixed selection
        /// gives an empty menu. It is only called with a non-empty selection.
        /// </summary>
        List<ContextMenuIemModel> GetContextMenu()
        {
            List<ContextMenuIemModel> result = new List<ContextMenuIemModel>();
            if (this.SelectedOrders.All(c => c.Status == OrderStatus.New))
            {
                if (this.SelectedOrders.Count == 1)
                {
                    result.Add(new ContextMenuIemModel() { Text = "Edit Shipping Address", Command = this.EditAddressCommand });
                    result.Add(new ContextMenuIemModel() { Text = "Shipping Options", Command = this.ShippingOptionsCommand });
                    result.Add(new ContextMenuIemModel() { Text = "Print Picking List", Command = this.PrintPickingList });
                    result.Add(new ContextMenuIemModel() { Text = "Print Packing List", Command = this.PrintPackingSlip });
                    result.Add(new ContextMenuIemModel() { Text = "Print Shipping Labels", Command = this.PrintShippingLabel, CommandParameter = "donotremove" });
                    result.Add(new ContextMenuIemModel() { Text = "Confirm orders", Command = this.ConfirmCommand });
                    result.Add(new ContextMenuIemModel() { Text = "Print Shipping Labels(For Testing)", Command = this.PrintShippingLabel });
                }
                else
                {
                    result.Add(new ContextMenuIemModel() { Text = "Print Picking List", Command = this.PrintPickingList });
                    result.Add(new ContextMenuIemModel() { Text = "Print Packing List", Command = this.PrintPackingSlip });
                    result.Add(new ContextMenuIemModel() { Text = "Print Shipping Labels", Command = this.PrintShippingLabel, CommandParameter = "donotremove" });
                    result.Add(new ContextMenuIemModel() { Text = "Confirm orders", Command = this.ConfirmCommand });
                }

                result.Add(new ContextMenuIemModel() { Text = "Mark order (As Shipped)", Command = this.ChangeStatusCommand });
            }

            if (this.SelectedOrders.All(c => c.Status == OrderStatus.Shipped))
            {
                result.Add(new ContextMenuIemModel() { Text = "Mark order(As New)", Command = this.ChangeStatusCommand });
            }

            if (this.SelectedOrders.All(c => c.Status == OrderStatus.Confirmed))
            {
                result.Add(new ContextMenuIemModel() { Text = "Mark order (As New)", Command = this.ChangeStatusCommand });
            }

            return result;
        }
        /// <summary>
        /// Sends the "ClearUIMessage" message and re-raises ContextMenuIsEnabled.
        /// </summary>
        void ClearUIMessage()
        {
            this.SendMessage("ClearUIMessage");
            this.RaisePropertyChanged(vm => vm.ContextMenuIsEnabled);
        }

        void SetWeightColumnUnit()
        {
            // Units are rewritten to match the weight column header: "Oz" turns lb entries into
            // oz, and "Lbs" turns oz entries into lb. Orders whose unit already matches are left
            // alone.
            if (Settings.Default.WeightColumnHeader.ToLower().Contains("oz") && this.Orders.Any(x => x.WeightLB.Unit.ToLower().Contains("lb")))
            {
                foreach (var item in this.Orders.Where(c => c.WeightLB.Unit.ToLower().Contains("lb")))
                {
                    item.WeightLB.Unit = "oz";
                    // For example, 1.5 lb becomes 24 oz.
                    item.WeightLB.Weight = item.WeightLB.Weight * 16;
                }
            }

            if (Settings.Default.WeightColumnHeader.ToLower().Contains("lbs") && this.Orders.Any(x => x.WeightLB.Unit.ToLower().Contains("oz")))
            {
                foreach (var item in this.Orders.Where(c => c.WeightLB.Unit.ToLower().Contains("oz")))
                {
                    item.WeightLB.Unit = "lb";
                    // For example, 24 oz becomes 1.5 lb.
                    item.WeightLB.Weight = item.WeightLB.Weight / 16;
                }
            }

            // Every order then gets its package defaults from the PackageWeight setting.
            foreach (var item in this.Orders)
            {
                item.SetPackageDefaultValue(Settings.Default.PackageWeight);
            }
        }
        /// <summary>
        /// Runs on a worker thread. The account is re-applied from settings before each fetch of
        /// the configured number of days. A null result leaves c.Result null, so GetOrdersCompleted
        /// returns early and the service's message stays shown.
        /// </summary>
        void GetOrdersDoWork(DoWorkEventArgs c)
        {
            this._ordersService.SetAccount(Settings.Default.UserID, Settings.Default.Password, Settings.Default.SellerID, Settings.Default.MarketPlaceID);
            string message;
            var result = this._ordersService.GetOrders(this.UserSettingsViewModel.Days, out message);
            if (result != null)
            {
                c.Result = result;
                this.IsError = false;
            }
            else
            {
                this.IsInfo = false;
                this.IsError = true;
                this.UIMessage = message;
            }
        }
        /// <summary>
        /// Re-enables retrieval first, even when the fetch failed. It adds only orders whose
        /// OrderNumber is not already loaded. With 101 and 102 loaded and 102 and 103 fetched, only
        /// 103 is added. It then converts units, refreshes and renumbers the view, saves, and after
        /// 300 ms runs AfterOrdersRetrieved.
        /// </summary>
        void GetOrdersCompleted(RunWorkerCompletedEventArgs c)
        {
            isRetrievingOrders = false;
            RetrieveOrder.RaiseCanExecuteChanged();
            if (c.Result == null)
            {
                return;
            }

            var orders = DazzleXmlWriter.ToOrders(c.Result as OrdersType);
            if (orders.Any())
            {
                this.IsInfo = false;
                foreach (var item in orders)
                {
                    if (this.Orders.All(o => o.OrderNumber.ToString() != item.OrderNumber.ToString()))
                    {
                        this.Orders.Add(item);
                    }
                }

                SetWeightColumnUnit();

                this.OrdersCV.CommitEdit();
                this.OrdersCV.Refresh();
                foreach (var item in this.OrdersCV.Cast<Orders>().ToList())
                {
                    item.Number = (this.OrdersCV.Cast<Orders>().ToList().IndexOf(item) + 1).ToString();
                }

                this.OrdersSerializer.SaveObject();
                Extenssions.InvokeAfterMilSec(300, AfterOrdersRetrieved);
            }
            else
            {
                this.IsInfo = true;
                this.UIMessage = "No new orders.";
            }
        }
        /// <summary>
        /// The automatic address check is skipped while a debugger is attached.
        /// </summary>
        void AfterOrdersRetrieved()
        {
            ClearUIMessage();
            if (!Debugger.IsAttached)
            {
                CheckAddressExecute();
            }
        }
        void PackSlipOnPrint() { var processor = new PackSlipPrintProcessor(this); processor.PrintDocument(); }
        void PickListOnPrint() { var processor = new PickListPrintProcessor(this); processor.PrintDocument(); }
        /// <summary>
        /// IsError follows the service result. On success, only orders the service marked
        /// IsConfirmed move to Confirmed, so a partly confirmed batch updates only those orders.
        /// </summary>
        void ConfirmCompleted(RunWorkerCompletedEventArgs c, List<Orders> orders)
        {
            var result = c.Result as ConfirmResult;
            this.IsError = !result.IsSuccess;
            if (result.IsSuccess)
            {
                orders.Where(o => o.IsConfirmed).ToList().ForEach(o => o.Status = OrderStatus.Confirmed);
                this.OrdersCV.CommitEdit();
                this.OrdersCV.Refresh();
                this.OrdersSerializer.SaveObject();
            }
            else
            {
                this.UIMessage = result.ErrorMessage;
            }
        }
        /// <summary>
        /// Commits, refreshes, and clears the message 0.05 s later.
        /// </summary>
        void RefreshOrdersView()
        {
            this.OrdersCV.CommitEdit();
            this.OrdersCV.Refresh();
            Extenssions.InvokeAfterSec(0.05, ClearUIMessage);
        }
        /// <summary>
        /// Loads saved orders and prepares the view. A fetch starts when any loaded order is New.
        /// SelectedMailClass is set to the entry of MailClassList with the same DisplayName, and
        /// First throws if none matches. Each item's Parent is set to its order. Then come the
        /// filtered view, auto-save scheduling, the version check (which can install and shut
        /// down), the account prompt or server check, and font sizes.
        /// </summary>
        void LoadOrders()
        {
            this.OrdersSerializer = new OrdersSerializer("orders.xml", new List<Orders>(), o => o.Status == OrderStatus.New);
            this.Orders = this.OrdersSerializer.GetObject();
            SetWeightColumnUnit();
            if (Orders.Any(o => o.Status == OrderStatus.New))
            {
                RetrieveOrderExecute();
            }

            foreach (var item in this.Orders)
            {
                item.SelectedMailClass = item.MailClassList.First(m => m.DisplayName == item.SelectedMailClass.DisplayName);
                item.OrderItems.ForEach(it => it.Parent = item);
            }

            this.OrdersCV = new ListCollectionView(this.Orders);
            // The view starts filtered to the current Status, which OrderViewWindow_Loaded sets to
            // New.
            this.OrdersCV.Filter = o => (o as Orders).Status == Status;
            this.RaisePropertyChanged(vm => vm.OrdersCV);
            Extenssions.InvokeAfterEachSec(5, AutoSaveOrders);

            Version newVersion = null;
            if (this._ordersService.CheckNewVersion(this.CurrentVersion, ref newVersion))
            {
                if (MessageBox.Show(string.Format("new version released :{0}\r\nWould you like to get update now?", newVersion), StaticHolder.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    this._ordersService.InstallNewVersion();
                    Application.Current.Shutdown();
                }
            }

            if (!this.UserSettingsViewModel.HasValue())
            {
                AccountSettingsExecute();
            }
            else
            {
                string error = "";

                // check the account's status
                if (!this._ordersService.CheckAccountStatusFromServer(this.UserSettingsViewModel.UserID, this.UserSettingsViewModel.Password, this.UserSettingsViewModel.SellerID, this.UserSettingsViewModel.MarketPlaceID, ref error))
                {
                    this.IsError = true;
                    this.UIMessage = error;
                }
            }

            this.PackSlipPrintFontSize = Settings.Default.PackSlipFontSize;
            this.PickListPrintFontSize = Settings.Default.PickListFontSize;
        }
        /// <summary>
        /// Saves all orders. It is handed to InvokeAfterEachSec with a 5-second interval.
        /// </summary>
        bool AutoSaveOrders()
        {
            this.OrdersSerializer.SaveObject();
            return false;
        }
    }
}
