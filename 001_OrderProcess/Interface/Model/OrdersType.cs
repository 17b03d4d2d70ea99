/*
 * Describes the order server's XML for XmlSerializer: an Orders root holding Order elements, each
 * with its buyer, shipping address, service level and items. Parse reads a document from any text
 * reader, as OrdersService.GetOrders does with the server's answer, and Load reads one from a
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Interface.Model
{
    /// <summary>
    /// Orders as the order server sends them: an Orders root with one Order element each.
    /// </summary>
    [XmlRoot("Orders")]
    public class OrdersType
    {
        /// <summary>
        /// Order elements sit directly under the root with no wrapper. When there are none, the
        /// initialized empty list remains.
        /// </summary>
        [XmlElement("Order")]
        public List<OrderType> Orders { get; set; } = new List<OrderType>();

        public static OrdersType Load(string path)
        {
            // The file is closed after parsing, also when deserialization throws.
            using (var reader = File.OpenText(path))
            {
                return Parse(reader);
            }
        }

        public static OrdersType Parse(TextReader reader)
        {
            // Malformed XML, a root other than Orders, or an unparsable value throws
            // InvalidOperationException to the caller.
            return (OrdersType)new XmlSerializer(typeof(OrdersType)).Deserialize(reader);
        }
    }

    public class OrderType
    {
        public string OrderID { get; set; }
        /// <summary>
        /// Enum values must be written with the member name exactly, e.g. Shipped, or
        /// deserialization fails.
        /// </summary>
        public OrderStatus OrderStatus { get; set; }
        /// <summary>
        /// Dates are read in XML Schema date-time format.
        /// </summary>
        public DateTime PurchaseDate { get; set; }
        public DateTime LatestShipDate { get; set; }
        public string BuyerName { get; set; }
        public string BuyerEmail { get; set; }
        public string SalesChannel { get; set; }
        public string MarketPlace { get; set; }
        public string Fulfillment { get; set; }
        public decimal OrderTotal { get; set; }
        public string TrackingNumber { get; set; }
        public ShippingMethodType ShippingMethod { get; set; }
        public string ShipmentServiceLevelCategory { get; set; }
        public ShipServiceLevelType ShipServiceLevel { get; set; }
        public AddressType ShippingAddress { get; set; }
        /// <summary>
        /// Items sit in an OrderItems wrapper with one OrderItem element each.
        /// </summary>
        [XmlArrayItem("OrderItem")]
        public List<OrderItemType> OrderItems { get; set; } = new List<OrderItemType>();
    }

    public class ShipServiceLevelType
    {
        public string ShippingType { get; set; }
        public string ShippingMethod { get; set; }
    }

    public class AddressType
    {
        public string ReceiverFirstName { get; set; }
        public string ReceiverLastName { get; set; }
        public string ReceiverPhoneNumber { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string City { get; set; }
        public string StateOrRegion { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }
    }

    public class OrderItemType
    {
        public string OrderItemID { get; set; }
        public string ItemID { get; set; }
        public string SellerSKU { get; set; }
        public string Title { get; set; }
        public int QuantityOrdered { get; set; }
        public string Condition { get; set; }
        public string ConditionNote { get; set; }
        public string ConditionSubType { get; set; }
        public string CurrencyCode { get; set; }
        public decimal ItemPrice { get; set; }
        public decimal ItemTax { get; set; }
        public decimal ShippingPrice { get; set; }
        public decimal ShippingTax { get; set; }
    }
}
