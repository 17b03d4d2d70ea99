/*
 * Holds one order for the grid and for saving. Most shipping and status fields go through
 * Notifier.Set, so a bound view hears every change; the remaining auto-properties raise nothing.
 * Each order builds its own lists of mail class and package options and keeps a selection in each.
 * The package is also tracked by index, so it survives XML saving even though the option lists are
 * not saved. Setting ShippingMethod picks the mail class through DAZzle.ConvertToMailClass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Interface.Utils;

namespace Interface.Model
{
    /// <summary>
    /// One order as OrderProcess keeps it; the list of them is saved to orders.xml.
    /// </summary>
    public class Orders : Notifier
    {
        /// <summary>
        /// Backing fields for the notifying properties below.
        /// </summary>
        OrderStatus status;
        string trackingNumber;
        string errorMessage;
        bool addressVerificationFailed;
        string addressErrorMessage;
        OrderWeightValue weightLB;
        DazzleOption selectedMailClass;
        DazzleOption selectedPackage;
        /// <summary>
        /// A value of -1 means no package. The constructor sets 0, and the SelectedPackage setter
        /// keeps this in step with the package's list position.
        /// </summary>
        int selectedPackageIndex = -1;
        ShippingMethodType shippingMethod;
        string receiverFirstName;
        string receiverLastName;
        string shipFirstAddress;
        string shipSecondAddress;
        string shipCity;
        string shipStateOrRegion;
        string shipPostalCode;
        string countryCode;

        /// <summary>
        /// XmlSerializer runs this constructor before it fills in saved values, so the option lists
        /// already exist when a saved SelectedPackageIndex is applied.
        /// </summary>
        public Orders()
        {
            OrderItems = new List<OrderItem>();
            // Weight starts null, with pounds as the unit.
            WeightLB = new OrderWeightValue { Unit = "lb" };
            // The lists are built before the selections below, because SelectedPackageIndex
            // indexes into AvailablePackageList and would throw on a null list.
            MailClassList = DazzleOption.MailClasses();
            AvailablePackageList = DazzleOption.Packages();
            // Both selections default to the first entries: "First Class" and the "Parcel" package
            // at index 0.
            SelectedMailClass = MailClassList[0];
            SelectedPackageIndex = 0;
        }

        public string OrderNumber { get; set; }
        /// <summary>
        /// 1-based position of the order in the filtered grid.
        /// </summary>
        public string Number { get; set; }
        public int SellerID { get; set; }
        public string BuyerName { get; set; }
        public string BuyerEMail { get; set; }
        public DateTime PurchaseDate { get; set; }
        public DateTime LatestShipDate { get; set; }
        public DateTime? ShipDate { get; set; }
        public double OrderTotal { get; set; }
        public string OrderNote { get; set; }
        public SalesChannels SalesChannels { get; set; }
        public MarketPlaces MarketPlaces { get; set; }
        public FullFillments FullFillments { get; set; }
        public string ShippingTypes { get; set; }
        public string ShippingMethodsTypes { get; set; }
        public string ShipServiceLevelCategories { get; set; }
        public string ShipDistrict { get; set; }
        public string ShipCounty { get; set; }
        public string ShipThirdAddress { get; set; }
        public string ShipReceiverPhone { get; set; }
        public string ReceiverPhoneNumber { get; set; }
        public bool IsConfirmed { get; set; }
        public bool SignatureConfirmation { get; set; }
        public bool ShippingInsurance { get; set; }
        public decimal InsuranceAmount { get; set; }
        public decimal? PackageWeight { get; set; }
        /// <summary>
        /// Address check codes from DAZzle's verification output.
        /// </summary>
        public string ToReturnCode { get; set; }
        public string ToDeliveryPoint { get; set; }
        public List<OrderItem> OrderItems { get; set; }

        /// <summary>
        /// Each setter raises PropertyChanged even when the value is unchanged, since Set does not
        /// compare.
        /// </summary>
        public OrderStatus Status { get { return status; } set { Set(ref status, value); } }
        public string TrackingNumber { get { return trackingNumber; } set { Set(ref trackingNumber, value); } }
        public string ErrorMessage { get { return errorMessage; } set { Set(ref errorMessage, value); } }
        public bool AddressVerificationFailed { get { return addressVerificationFailed; } set { Set(ref addressVerificationFailed, value); } }
        public string AddressErrorMessage { get { return addressErrorMessage; } set { Set(ref addressErrorMessage, value); } }
        public OrderWeightValue WeightLB { get { return weightLB; } set { Set(ref weightLB, value); } }
        public string ReceiverFirstName { get { return receiverFirstName; } set { Set(ref receiverFirstName, value); } }
        public string ReceiverLastName { get { return receiverLastName; } set { Set(ref receiverLastName, value); } }
        public string ShipFirstAddress { get { return shipFirstAddress; } set { Set(ref shipFirstAddress, value); } }
        public string ShipSecondAddress { get { return shipSecondAddress; } set { Set(ref shipSecondAddress, value); } }
        public string ShipCity { get { return shipCity; } set { Set(ref shipCity, value); } }
        public string ShipStateOrRegion { get { return shipStateOrRegion; } set { Set(ref shipStateOrRegion, value); } }
        public string ShipPostalCode { get { return shipPostalCode; } set { Set(ref shipPostalCode, value); } }
        public string CountryCode { get { return countryCode; } set { Set(ref countryCode, value); } }

        /// <summary>
        /// An order shipped outside the US.
        /// </summary>
        public bool IsIntl
        {
            // A null or empty code counts as domestic. The comparison is ordinal and
            // case-sensitive, so only exactly "US" is domestic.
            get { return !string.IsNullOrEmpty(CountryCode) && CountryCode != "US"; }
        }

        /// <summary>
        /// Setting the method also picks the mail class DAZzle ships it with, when the list has
        /// one.
        /// </summary>
        public ShippingMethodType ShippingMethod
        {
            get { return shippingMethod; }
            set
            {
                Set(ref shippingMethod, value);
                // The match is on DAZzle's word. For example, Priority gives "PRIORITY" and
                // selects "USPS Priority Mail". OLYMPIC and GlobalEMSMethod give words that no
                // option holds, so FirstOrDefault returns null and the current mail class stays,
                // though it is still reassigned and announced.
                SelectedMailClass = MailClassList.FirstOrDefault(m => m.DazzleFormat == DAZzle.ConvertToMailClass(value)) ?? SelectedMailClass;
            }
        }

        /// <summary>
        /// Not saved; the constructor rebuilds the list when an order is loaded.
        /// </summary>
        [XmlIgnore]
        public List<DazzleOption> MailClassList { get; set; }

        /// <summary>
        /// Unlike the package, the mail class is saved as its own DisplayName and DazzleFormat.
        /// After a reload it is a new object with the same content, not one of MailClassList's
        /// instances.
        /// </summary>
        public DazzleOption SelectedMailClass { get { return selectedMailClass; } set { Set(ref selectedMailClass, value); } }

        [XmlIgnore]
        public List<DazzleOption> AvailablePackageList { get; set; }

        /// <summary>
        /// Saved by its index, so the package stays one of AvailablePackageList after a reload.
        /// </summary>
        [XmlIgnore]
        public DazzleOption SelectedPackage
        {
            get { return selectedPackage; }
            set
            {
                Set(ref selectedPackage, value);
                // DazzleOption does not override Equals, so IndexOf compares by reference. An
                // option from another order's list, or null, gives -1.
                selectedPackageIndex = AvailablePackageList.IndexOf(value);
            }
        }

        public int SelectedPackageIndex
        {
            get { return selectedPackageIndex; }
            set
            {
                // The index is stored as given, even when it is out of range.
                selectedPackageIndex = value;
                // An index outside the list selects null, e.g. 6 with six packages. The change is
                // announced under the name SelectedPackage; SelectedPackageIndex itself raises
                // nothing.
                Set(ref selectedPackage, value >= 0 && value < AvailablePackageList.Count ? AvailablePackageList[value] : null, "SelectedPackage");
            }
        }

        public void SetPackageDefaultValue(decimal packageWeight)
        {
            // PackageWeight is a plain auto-property, so this raises no change notification.
            PackageWeight = packageWeight;
        }
    }

    /// <summary>
    /// A weight and its unit ("lb" or "oz").
    /// </summary>
    public class OrderWeightValue : Notifier
    {
        decimal? weight;
        string unit;

        /// <summary>
        /// Weight stays null until it is entered; the Orders constructor sets Unit to "lb".
        /// </summary>
        public decimal? Weight { get { return weight; } set { Set(ref weight, value); } }
        public string Unit { get { return unit; } set { Set(ref unit, value); } }
    }

    /// <summary>
    /// A mail class or package as the grid shows it and as DAZzle names it.
    /// </summary>
    public class DazzleOption
    {
        public string DisplayName { get; set; }
        public string DazzleFormat { get; set; }

        /// <summary>
        /// Lets a bound list show the display name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        public static List<DazzleOption> MailClasses()
        {
            return Make("First Class", "FIRST", "USPS GroundAdvantage", "GROUNDADVANTAGE", "USPS Priority Mail", "PRIORITY",
                "USPS Priority Mail Express", "EXPRESS", "USPS Parcel Select", "PARCELSELECT", "USPS Media Mail", "MEDIAMAIL");
        }

        public static List<DazzleOption> Packages()
        {
            return Make("Parcel", "PARCEL", "Flat Rate Envelope", "FLATRATEENVELOPE", "Padded Flat Rate Envelope", "FLATRATEPADDEDENVELOPE",
                "Small Flat Rate Box", "SMALLFLATRATEBOX", "Medium Flat Rate Box", "FLATRATEBOX", "Large Flat Rate Box", "LARGEFLATRATEBOX");
        }

        static List<DazzleOption> Make(params string[] pairs)
        {
            // The arguments alternate display name and DAZzle word, so n arguments make n / 2
            // options and an odd last one is ignored. For example, Packages()[4] is "Medium Flat
            // Rate Box" with "FLATRATEBOX". Each call creates new objects, so every order has its
            // own instances.
            return Enumerable.Range(0, pairs.Length / 2).Select(i => new DazzleOption { DisplayName = pairs[2 * i], DazzleFormat = pairs[2 * i + 1] }).ToList();
        }
    }

    public class OrderItem
    {
        /// <summary>
        /// The order the item belongs to; not saved, LoadOrders links it again.
        /// </summary>
        [XmlIgnore]
        public Orders Parent { get; set; }
        public string SellerSKU { get; set; }
        public int Quantity { get; set; }
        public string Title { get; set; }
        public string ItemID { get; set; }
        public string OrderItemID { get; set; }
        public string Condition { get; set; }
        public string ConditionNote { get; set; }
        public string CoditionSubType { get; set; }
        public CurrencyCodes CurrencyCodes { get; set; }
        public double ItemPrice { get; set; }
        public double ItemTax { get; set; }
        public double ShippingPrice { get; set; }
        public double ShippingTax { get; set; }
        /// <summary>
        /// Print-time numbering: Num runs across a pick list, the index display within an order.
        /// </summary>
        public int Num { get; set; }
        public bool IsOrderItemIndexVisible { get; set; }
        public string OrderItemIndexDisplay { get; set; }
    }

    public class LookupValue
    {
        public Guid Id { get; set; }
        public string Value { get; set; }
    }

    public class SalesChannels : LookupValue { }

    public class MarketPlaces : LookupValue { }

    public class FullFillments : LookupValue { }

    public class CurrencyCodes : LookupValue { }

    public abstract class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, e.g. "ShipCity" from the ShipCity
        /// setter.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // turn it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
