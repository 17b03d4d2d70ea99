/*
 * View model for the account and packing settings. Init loads the fields from the application
 * Settings, and every credential setter re-runs ValidateModel so ValidationMessage always reflects
 * the current values. Save first runs the local checks, then a server account check through
 * OrderService. Only when both pass does it write the fields back to Settings and push the package
 * weight to every loaded order. OrderService must be assigned before Save or
 * ValidateModelFromAccountActivePage is called.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Interface;
using OrderProcess.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace OrderProcess.ViewModel
{
    public class UserSettingsViewModel : ObservableObject
    {
        public string UserID
        {
            get
            {
                
                return userID;
            }
            set
            {
            
                userID = value;
                RaisePropertyChanged<string>(() => this.UserID);
                // During Init the fields are set one by one, so the message briefly names a later
                // field that is still empty until all four are assigned.
                ValidateModel();
            }
          
        }
        /// <summary>
        /// Local checks run first, so the server is only queried once all four required fields are
        /// present.
        /// </summary>
        internal bool ValidateModelFromAccountActivePage()
        {
            if (!ValidateModel())
                return false;

            string err = "";
            // The server writes its reason into err by reference, and that text replaces
            // ValidationMessage on failure.
            if (!this.OrderService.CheckAccountStatusFromServer(UserID, Password, SellerID, MarketPlaceID, ref err))
            {
                this.ValidationMessage = err;
                return false;
            }
            return true;
        }

        public   string Password
        {
            get
            {
                

                return password;
            }
            set
            {
            
                password = value;
                RaisePropertyChanged<string>(() => this.Password);
                ValidateModel();
            }
         
        }
        public string SellerID
        {
            get
            {
              

                return sellerID;
            }
            set
            {
                sellerID = value;
                RaisePropertyChanged<string>(() => this.SellerID);
               this.ValidateModel();
            }
           
        }
        
        public string MarketPlaceID
        {
            get
            {
                

                return marketPlaceID;
            }
            set
            { 
                
                marketPlaceID = value;
                RaisePropertyChanged<string>(() => this.MarketPlaceID);
              this.ValidateModel();
            }
          
        }
        /// <summary>
        /// Not validated, unlike the four credential fields.
        /// </summary>
        public string SelectedAccountType
        {
            get
            {
                return accountType;
            }
            set
            {
                accountType = value;
                RaisePropertyChanged<string>(() => this.SelectedAccountType);
                
            }

        }
        public decimal PackageWeight
        {
            get
            {
                return packageWeight;
            }
            set
            {
                packageWeight = value;
                RaisePropertyChanged<decimal>(() => this.PackageWeight);

            }

        }

        /// <summary>
        /// Raises no change notification, so a binding will not refresh when Init or InitWithModel
        /// changes it.
        /// </summary>
        public int Days
        {
            get
            {
                return days;
            }
            set
            {
                days = value;
            }


        }

        public string ValidationMessage
        {
            get
            {
                return validationMessage;
            }
            set
            {
                validationMessage = value;
               

                this.RaisePropertyChanged<string>(() => this.ValidationMessage);
            }
        }
      public IOrdersService OrderService
        {
            get
            {
                return orderService;
            }
            set
            {
                orderService = value;
            }
        }
        #region Methods

        public void Init()
        {
            // Upgrade runs only while the flag is set; clearing and saving the flag stops it
            // repeating on later starts.
            if (Settings.Default.IsUpdateRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.IsUpdateRequired = false;
                Settings.Default.Save();
            }

            this.UserID = Settings.Default.UserID;
            this.Password = Settings.Default.Password;
            this.SellerID = Settings.Default.SellerID;
            this.MarketPlaceID = Settings.Default.MarketPlaceID;
            this.SelectedAccountType = Settings.Default.AccountType;
            this.PackageWeight = Settings.Default.PackageWeight;
            int days = 0;
            // Stored text that is not an integer, such as "" or "abc", yields 1, while "7" yields
            // 7.
            this.Days = int.TryParse(Settings.Default.Days, out days) ? days : 1;
        }

        /// <summary>
        /// Saves only settings that pass ValidateModelFromAccountActivePage, and tells whether
        /// they did.
        /// </summary>
        public bool Save()
        {
            if (!ValidateModelFromAccountActivePage())
                return false;

            Settings.Default.UserID = this.UserID;
            Settings.Default.Password = this.Password;
            Settings.Default.SellerID = SellerID;
            Settings.Default.MarketPlaceID = MarketPlaceID;
            // Written with the invariant culture so the int.TryParse in Init reads it back.
            Settings.Default.Days = this.Days.ToString(CultureInfo.InvariantCulture);
            Settings.Default.AccountType = this.SelectedAccountType;
            Settings.Default.PackageWeight = this.PackageWeight;
            // Each order currently held by the shared OrderViewModel gets the new default weight,
            // even before Settings are saved to disk.
            foreach (Interface.Model.Orders order in ViewModelLocator.OrderViewModel.Orders)
                order.SetPackageDefaultValue(Settings.Default.PackageWeight);

            Settings.Default.Save();
            return true;
        }

        /// <summary>
        /// Copies through the setters, so validation and notifications run; OrderService is not
        /// copied.
        /// </summary>
        public void InitWithModel(UserSettingsViewModel m)
        {
            this.UserID = m.UserID;
            this.Password = m.Password;
            this.SellerID = m.SellerID;
            this.MarketPlaceID = m.MarketPlaceID;
            this.Days = m.Days;
            this.SelectedAccountType = m.SelectedAccountType;
            this.PackageWeight = m.PackageWeight;
        }

        public bool HasValue()
        {
            // The placeholder test ignores case, so "Your User ID" also counts as no value.
            // SellerID and MarketPlaceID are not checked here.
            return (!string.IsNullOrEmpty(UserID) && UserID.ToLower() != "your user id"
                && !string.IsNullOrEmpty(Password));
        }

        public List<string> AccountTypes
        {
            get
            {
                // A new list is built on each read.
                return new List<string>() { "Professional", "Standard"  };
            }
        }

        private bool ValidateModel()
        {
            // The message is cleared first, then the checks run in a fixed order and stop at the
            // first empty field. For example, UserID "a" with an empty SellerID gives "Seller Id
            // cannot be empty", even if Password is empty too.
            this.ValidationMessage = "";

            if (string.IsNullOrEmpty(UserID))
            {
                this.ValidationMessage = "User Id cannot be empty";
                return false;
            }

            if (string.IsNullOrEmpty(SellerID))
            {
                this.ValidationMessage = "Seller Id cannot be empty";
                return false;
            }

            if (string.IsNullOrEmpty(Password))
            {
                this.ValidationMessage = "Password cannot be empty";
                return false;
            }

            if (string.IsNullOrEmpty(MarketPlaceID))
            {
                this.ValidationMessage = "Marketplace cannot be empty";
                return false;
            }

            return true;
        }
        #endregion
        string userID;
        string password;
        string sellerID;
        string marketPlaceID;
        string accountType;
        decimal packageWeight;
        string validationMessage;
        int days;
        IOrdersService orderService;
    }
}
