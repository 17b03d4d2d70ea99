/*
 * Writes a list of Orders to an XML label file at a path fixed at construction, and separately
 * maps a parsed OrdersType graph into Orders objects. The constructor captures the path, customer
 * name and seller id, plus the view model's test-print flag, which it also stores in the
 * application settings and saves. Export picks one of two builders from its isIntl argument: one
 * puts a Shipment element per order under a schema root, the other a ShipTo element per order. The
 * finished element is saved to the captured path. ToOrders and LoadOrders are static and take no
 * part in exporting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using OrderProcess.ViewModel;


using Interface.Model;
using Interface.Utils;

namespace Shipment.Util
{
    /// <summary>
    /// Every field is readonly and set only in the constructor, so writing to another path or under
    /// another seller id needs a new exporter.
    /// </summary>
    class LabelXmlExporter
    {
        readonly string _print_path;
        readonly string _customername;
        readonly string _ecco_sellerid;
        /// <summary>
        /// Holds the literal text "YES" or "NO" that goes into the TEST_LABEL attribute of the
        /// international root.
        /// </summary>
        readonly string _testlabel;
        public LabelXmlExporter(string printPath, string customername, string seller_id)
        {

            _print_path = "";
            _customername = "";
            _ecco_sellerid = "";
            _testlabel = "NO";

             // The log line runs before any check, so a null printPath still shows up in the log.
             OrderProcess.ReallySimpleLog.WriteLog(
                         String.Format(@"LabelXmlExporter : {0}, {1}, {2}, {3}", printPath,
                                                                                   customername,
                                                                                   seller_id,
                                                                                   ViewModelLocator.OrderViewModel.IsTestPrint));
             // The flag is saved to the settings before the null check, so the save happens even
             // when the constructor then throws.
             OrderProcess.Properties.Settings.Default.TestLabel = ViewModelLocator.OrderViewModel.IsTestPrint;

             OrderProcess.Properties.Settings.Default.Save();
            if (printPath == null)
            {
                throw new ArgumentNullException("printPath");
            }
            _print_path = printPath;
            _customername = customername;
            _ecco_sellerid = seller_id;
            // Maps the view model's bool to attribute text: true gives "YES", false gives "NO".
            _testlabel = ViewModelLocator.OrderViewModel.IsTestPrint ? "YES" : "NO";
           

        }

        /// <summary>
        /// selectedItems must hold at least one order, because the log line and both builders read
        /// selectedItems[0]. On an empty list that indexer throws ArgumentOutOfRangeException
        /// before any file is written.
        /// </summary>
        public void Export(List<Orders> selectedItems, bool isIntl)
        {
            OrderProcess.ReallySimpleLog.WriteLog(String.Format("Export {0}, {1}", selectedItems[0].OrderNumber,isIntl));
            // isIntl selects the full Shipment layout with customs and insurance data, or the
            // short ShipTo layout.
            var input = isIntl ? BuildInternationalXml(selectedItems) : BuildDomesticXml(selectedItems);

            if (input != null)
            {
                // XElement.Save writes the whole tree to _print_path and replaces any file already
                // at that path.
                input.Save(_print_path);
               

            }
        }

     
        /// <summary>
        /// Root attributes carry the customer name, seller id, fixed flag values and TEST_LABEL.
        /// The XElement constructor enumerates the Select result at once, so BuildShipment runs
        /// once per order, in list order, before this method returns.
        /// </summary>
        private XElement BuildInternationalXml(IList<Orders> selectedItems)
        {
            OrderProcess.ReallySimpleLog.WriteLog(String.Format("BuildInternationalXml {0}", selectedItems[0].OrderNumber));
            return
                new XElement("schema", new XAttribute("CUSTOMERNAME", _customername),
                                       new XAttribute("ECCOSELLERID", _ecco_sellerid),
                                       new XAttribute("FLAG","NEW_ORD"),
                                       new XAttribute("INVENTORYFLAG","N"),
                                       new XAttribute("VERSION","2.0"),
                                       new XAttribute("INTERNATIONAL","Y"),
                                       new XAttribute("TEST_LABEL",_testlabel),
                                       selectedItems.Select(BuildShipment));
        }


     
        //get xml format
        private XElement BuildDomesticXml(IList<Orders> selectedItems)
        {
            // Unlike the international root, this one has no CUSTOMERNAME, INTERNATIONAL or
            // TEST_LABEL attribute, and each order becomes a ShipTo element.
            OrderProcess.ReallySimpleLog.WriteLog(String.Format("BuildDomesticXml {0}", selectedItems[0].OrderNumber));
            return
                new XElement("schema", new XAttribute("ECCOSELLERID",_ecco_sellerid ),
                                       new XAttribute("FLAG","NEW_ORD"),
                                       new XAttribute("INVENTORYFLAG","N"),
                                       new XAttribute("VERSION","2.0"),
                                       selectedItems.Select(BuildShipTo));
        }

        /// <summary>
        /// Converts the item weight to pounds and adds the package weight. A unit containing "lb"
        /// (a case-sensitive match) keeps the value as it is; any other unit is divided by 16.
        /// Example: Weight 24 with unit "oz" gives 1.5, and adding PackageWeight 0.5 gives 2.
        /// </summary>
        private static decimal? GetTotalWeight(Orders item)
        {
            var weight = item.WeightLB.Unit.Contains("lb") ? item.WeightLB.Weight : item.WeightLB.Weight / 16;
            return weight + item.PackageWeight;
        }

        /// <summary>
        /// Returns an empty collection when the input is null. Otherwise it builds one Orders per
        /// OrderType, copying buyer, address, service-level and total fields. Each OrderItemType
        /// becomes an OrderItem whose Parent points back at its order.
        /// </summary>
        public static ObservableCollection<Orders> ToOrders(OrdersType ordersType)
        {
            var orders = new ObservableCollection<Orders>();
            if (ordersType == null)
            {
                return orders;
            }
            foreach (OrderType order in ordersType.Orders)
            {
                var item = new Orders { BuyerName = order.BuyerName, BuyerEMail = order.BuyerEmail, OrderNumber = order.OrderID };
                // The source status is turned into text and parsed by name, so both enums need
                // matching member names; a name missing from OrderStatus makes Enum.Parse throw
                // ArgumentException.
                item.Status = (OrderStatus)Enum.Parse(typeof(OrderStatus), order.OrderStatus.ToString());
                item.SellerID = 1;
                item.PurchaseDate = order.PurchaseDate;
                item.ShipCity = order.ShippingAddress.City;
                item.ShipFirstAddress = order.ShippingAddress.AddressLine1 ?? "";
                item.ShipSecondAddress = order.ShippingAddress.AddressLine2 ?? "";
                item.ShipThirdAddress = order.ShippingAddress.AddressLine3 ?? "";
                item.OrderNote = "";
                // Each lookup object gets a new Guid, so two orders with the same channel,
                // marketplace or fulfilment value still hold separate objects.
                item.SalesChannels = new SalesChannels { Id = Guid.NewGuid(), Value = order.SalesChannel.ToString() };
                item.OrderTotal = (double)order.OrderTotal;
                item.LatestShipDate = order.LatestShipDate;
                item.TrackingNumber = order.TrackingNumber;
                item.ShippingTypes = order.ShipServiceLevel.ShippingType;
                item.ShippingMethodsTypes = order.ShipServiceLevel.ShippingMethod;
                item.MarketPlaces = new MarketPlaces { Id = Guid.NewGuid(), Value = order.MarketPlace.ToString() };
                item.FullFillments = new FullFillments { Value = order.Fulfillment.ToString(), Id = Guid.NewGuid() };
                item.ShippingMethod = order.ShippingMethod;
                item.ShipServiceLevelCategories = order.ShipmentServiceLevelCategory;
                item.ShipPostalCode = order.ShippingAddress.PostalCode;
                item.CountryCode = order.ShippingAddress.CountryCode;
                item.ShipDistrict = "";
                item.TrackingNumber = "";
                item.ShipReceiverPhone = "";
                item.ShipCounty = "";
                item.ReceiverFirstName = order.ShippingAddress.ReceiverFirstName ?? "";
                item.ReceiverLastName = order.ShippingAddress.ReceiverLastName ?? "";
                item.ReceiverPhoneNumber = order.ShippingAddress.ReceiverPhoneNumber ?? "";
                // A null state becomes an empty string. BuildShipment calls ToUpper on this field,
                // which would throw on null.
                item.ShipStateOrRegion = order.ShippingAddress.StateOrRegion ?? "";
                foreach (OrderItemType orderItem in order.OrderItems)
                {
                    var newItem = new OrderItem
                                      {
                                          SellerSKU = orderItem.SellerSKU,
                                          Quantity = orderItem.QuantityOrdered,
                                          Title = orderItem.Title,
                                          ItemID = orderItem.ItemID,
                                          OrderItemID = orderItem.OrderItemID,
                                          Condition = orderItem.Condition,
                                          ConditionNote = orderItem.ConditionNote,
                                          CoditionSubType = orderItem.ConditionSubType,
                                          CurrencyCodes = new CurrencyCodes { Id = Guid.NewGuid(), Value = orderItem.CurrencyCode },
                                          ItemTax = (double)orderItem.ItemTax,
                                          ShippingPrice = (double)orderItem.ShippingPrice,
                                          ShippingTax = (double)orderItem.ShippingTax,
                                          ItemPrice = (double)orderItem.ItemPrice,
                                          Parent = item
                                      };
                    item.OrderItems.Add(newItem);
                }
                orders.Add(item);
            }
            return orders;
        }

        /// <summary>
        /// Parses the file at path with OrdersType.Load and passes the result to ToOrders.
        /// </summary>
        public static void LoadOrders(string path)
        {
            var ordersType = OrdersType.Load(path);
            ToOrders(ordersType);
        }

          //received EccoOrder generate xml format

        private static XElement BuildShipTo(Orders item)
        {
            // Builds the short per-order record. The receiver's first and last names are joined
            // with one space into Name3, and Company is always empty. Country holds the country
            // code only when the order's own IsIntl is true; otherwise it is an empty string.
            return new XElement("ShipTo",
                                            new XAttribute("ORDERID", item.OrderNumber),
                                            new XElement("Name3", string.Format("{0} {1}", item.ReceiverFirstName, item.ReceiverLastName)),
                                            new XElement("Company", ""),
                                            new XElement("Line1", item.ShipFirstAddress),
                                            new XElement("Line2", item.ShipSecondAddress),
                                            new XElement("Line3", item.ShipThirdAddress),
                                            new XElement("City", item.ShipCity),
                                            new XElement("StateProv", item.ShipStateOrRegion),
                                            item.IsIntl ? new XElement("Country", item.CountryCode) : new XElement("Country", string.Empty),
                                            new XElement("PostalCode", item.ShipPostalCode),
                                           
                                            new XElement("E-Mail", item.BuyerEMail));
        }

        /// <summary>
        /// Weight always comes from GetTotalWeight in pounds, which matches the fixed WeightUnit
        /// "LB". InsuranceFlag and the ValueOfGoods Flag both follow ShippingInsurance, and
        /// NonMailServices follows SignatureConfirmation. Each is written as "Y" or "N".
        /// </summary>
        private static XElement BuildShipment(Orders item)
        {
            // XElement skips null content, and that is how the conditional parts drop out.
            // DangerousGoods is left out for the two named shipping methods, and IntlCurrencyCode
            // appears only when item.IsIntl is true. Each of the five customs elements appears
            // when the order is international or when the upper-cased state matches one of the
            // three codes listed beside it. Because these checks read item.IsIntl and not Export's
            // isIntl, an order whose IsIntl is false gets an empty CountryCode even in this
            // layout.
            return
                new XElement("Shipment",
                                      new XAttribute("ORDERID", item.OrderNumber),
                                      new XElement("ShippingMethod", DAZzle.ConvertToMailClass(item.ShippingMethod)),
                                      new XElement("PackageType", item.SelectedPackage.DazzleFormat),
                                    new XElement("WeightUnit", "LB"),
                                    new XElement("Weight", GetTotalWeight(item)),
                                    new XElement("PackageWeight", item.PackageWeight),
                                    new XElement("ShipDate",item.ShipDate),
                                    new XElement("OrderDate", item.PurchaseDate),
                                    new XElement("IntlNonDelivery", "Return"),
                                      new XElement("InsuranceFlag", item.ShippingInsurance ? "Y" : "N"),
                                      new XElement("ValueOfGoods", new XAttribute("Flag", item.ShippingInsurance ? "Y" : "N"),
                                                                   new XAttribute("NonMailServices", item.SignatureConfirmation ? "Y" : "N"),
                                                                   new XAttribute("CashOnDelivery", "N"),
                                                                   item.ShippingMethod==Interface.Model.ShippingMethodType.OLYMPIC||item.ShippingMethod==Interface.Model.ShippingMethodType.GlobalEMSMethod?  null:new XAttribute("DangerousGoods", "NONE")),
                                      new XElement("ValueOfGoodsAmount", item.InsuranceAmount),
                                      item.IsIntl || item.ShipStateOrRegion.ToUpper()=="NJ"||item.ShipStateOrRegion.ToUpper()=="FL"||item.ShipStateOrRegion.ToUpper()=="NV"?new XElement("IntlDescriptionofContents", "Commercial Sample"):null,
                                      item.IsIntl || item.ShipStateOrRegion.ToUpper()=="PA"||item.ShipStateOrRegion.ToUpper()=="CO"||item.ShipStateOrRegion.ToUpper()=="OH"?new XElement("GoodsDescription", item.OrderItems.First().Title):null,
                                      item.IsIntl || item.ShipStateOrRegion.ToUpper()=="IN"||item.ShipStateOrRegion.ToUpper()=="CT"||item.ShipStateOrRegion.ToUpper()=="CA"?new XElement("IntlNumberofPackages", item.OrderItems.First().Quantity) : null,
                                       item.IsIntl ||item.ShipStateOrRegion.ToUpper()=="TN"||item.ShipStateOrRegion.ToUpper()=="TX"||item.ShipStateOrRegion.ToUpper()=="UT"?new XElement("CustomsValue", item.OrderItems.Sum(i => i.ItemPrice).ToString("F")) : null,
                                       item.IsIntl ||item.ShipStateOrRegion.ToUpper()=="VA"||item.ShipStateOrRegion.ToUpper()=="WA"||item.ShipStateOrRegion.ToUpper()=="WI"?new XElement("IntlCustomsValue", item.OrderItems.First().ItemPrice.ToString("F")) : null,
                                      item.IsIntl ? new XElement("IntlCurrencyCode", item.OrderItems.First().CurrencyCodes.Value) : null,
                                     new XElement("Item", item.OrderItems.First().Title),
                                     new XElement("CustomerRefNo1", item.OrderNumber),
                                      new XElement("Attention", string.Format("{0} {1}", item.ReceiverFirstName, item.ReceiverLastName)),
                                      new XElement("Line1", item.ShipFirstAddress),
                                      new XElement("Line2", item.ShipSecondAddress),
                                      new XElement("Line3", item.ShipThirdAddress),
                                      new XElement("City", item.ShipCity),
                                      new XElement("StateProvCode", item.ShipStateOrRegion),
                                      new XElement("CountryCode", item.IsIntl ? item.CountryCode : string.Empty),
                                      new XElement("PostalCode", item.ShipPostalCode),
        
                                      new XElement("UPSStandardWayBillNo"),
                                      new XElement("E-Mail",item.BuyerEMail));
        }
    }
}
