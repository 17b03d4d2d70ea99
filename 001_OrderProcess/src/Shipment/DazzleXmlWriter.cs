using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Interface.Model;
using Interface.Utils;
using OrderProcess.ViewModel;
using Shipment.Util;

namespace Shipment
{
    /// <summary>
    /// Writes the input file DAZzle is started with: the layout, the output file DAZzle writes its
    /// results to, and one package per order.
    /// </summary>
    public class DazzleXmlWriter
    {
        readonly string inputFileName;
        readonly string layoutFileName;
        readonly string outputFileName;

        public DazzleXmlWriter(string inputToDazzleXmlFileName, string layoutFileName, string dazzleOutputXmlFileName)
        {
            this.inputFileName = inputToDazzleXmlFileName;
            this.layoutFileName = layoutFileName;
            this.outputFileName = dazzleOutputXmlFileName;
        }

        /// <summary>
        /// A label run prints the packages, as a test print or not and on the chosen shipping
        /// date, and asks for their tracking numbers; otherwise DAZzle only verifies the addresses.
        /// </summary>
        public void Write(List<Orders> orders, bool isgetTrackingNumber)
        {
            new XDocument(new XElement("DAZzle",
                new XAttribute("Layout", layoutFileName),
                new XAttribute("OutputFile", outputFileName),
                new XAttribute("Start", isgetTrackingNumber ? "PRINTING" : "VERIFY"),
                new XAttribute("Prompt", "NO"),
                isgetTrackingNumber ? TestAttribute() : null,
                orders.Select((order, i) => new XElement("Package", new XAttribute("ID", i + 1),
                    new XElement("ReferenceID", order.OrderNumber),
                    isgetTrackingNumber ? DateAdvanceElement() : null,
                    new XElement("MailClass", DAZzle.ConvertToMailClass(order.ShippingMethod)),
                    new XElement("PackageType", order.SelectedPackage.DazzleFormat),
                    new XElement("WeightOz", WeightOz(order).ToString(CultureInfo.InvariantCulture)),
                    new XElement("Services", new XAttribute("SignatureConfirmation", order.SignatureConfirmation ? "ON" : "OFF"), new XAttribute("InsuredMail", order.ShippingInsurance ? "ON" : "OFF")),
                    new XElement("Value", order.InsuranceAmount.ToString(CultureInfo.InvariantCulture)),
                    new XElement("Description", order.OrderItems.Select(item => item.Title).FirstOrDefault()),
                    new XElement("ToName", (order.ReceiverFirstName + " " + order.ReceiverLastName).Trim()),
                    new XElement("ToAddress1", order.ShipFirstAddress),
                    new XElement("ToAddress2", order.ShipSecondAddress),
                    new XElement("ToAddress3", order.ShipThirdAddress),
                    new XElement("ToCity", order.ShipCity),
                    new XElement("ToState", order.ShipStateOrRegion),
                    new XElement("ToPostalCode", order.ShipPostalCode),
                    new XElement("ToCountry", order.CountryCode),
                    new XElement("ToEMail", order.BuyerEMail))))).Save(inputFileName);
        }

        /// <summary>
        /// A label run is a test print or not, as OrderViewModel.IsTestPrint says.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static XAttribute TestAttribute()
        {
            return new XAttribute("Test", ViewModelLocator.OrderViewModel.IsTestPrint ? "YES" : "NO");
        }

        /// <summary>
        /// Days from today to the shipping date chosen in the main window.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static XElement DateAdvanceElement()
        {
            return new XElement("DateAdvance", ViewModelLocator.OrderViewModel.DateAdvance);
        }

        /// <summary>
        /// Orders from a download, as LabelXmlExporter.ToOrders converts them.
        /// </summary>
        public static ObservableCollection<Orders> ToOrders(OrdersType ordersType)
        {
            return LabelXmlExporter.ToOrders(ordersType);
        }

        /// <summary>
        /// The order's weight in ounces with the package weight (pounds) added.
        /// </summary>
        static decimal WeightOz(Orders order)
        {
            decimal weight = order.WeightLB.Weight.GetValueOrDefault();
            decimal pounds = order.WeightLB.Unit.ToLower().Contains("lb") ? weight : weight / 16;
            return (pounds + order.PackageWeight.GetValueOrDefault()) * 16;
        }
    }
}
