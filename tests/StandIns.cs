/*
 * These helpers build test data and run separate test programs: Start launches an executable from
 * the test output folder, and Order builds one order element in the XML layout the order server
 * reads. OrderServerFixture writes an account file and four orders to a fresh temporary folder,
 * starts OrderServer.exe with its port, those two paths and a latest version, and waits for its
 * first output line. xUnit creates the fixture once per test class that asks for it and disposes
 * it afterwards, which kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;

namespace Tests
{
    /// <summary>
    /// Starts a stand-in program from the test folder: directly on Windows, through Mono elsewhere.
    /// </summary>
    static class StandIns
    {
        public static Process Start(string exe, string arguments)
        {
            // Only Win32NT launches the executable directly; any other platform runs it through
            // mono.
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);
            // Under mono the path is quoted so that a folder name with spaces stays one argument.
            var info = new ProcessStartInfo(windows ? path : "mono", windows ? arguments : "\"" + path + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            return Process.Start(info);
        }

        /// <summary>
        /// PurchaseDate is daysAgo before now in sortable format, so window tests work whenever
        /// they run; each item's QuantityOrdered is its index + 1.
        /// </summary>
        public static XElement Order(string id, int daysAgo, params string[] skus)
        {
            return new XElement("Order",
                new XElement("OrderID", id),
                new XElement("OrderStatus", "New"),
                new XElement("PurchaseDate", DateTime.Now.AddDays(-daysAgo).ToString("s")),
                new XElement("LatestShipDate", DateTime.Now.AddDays(2).ToString("s")),
                new XElement("BuyerName", "Ann Buyer"),
                new XElement("BuyerEmail", "ann@example.com"),
                new XElement("SalesChannel", "Web"),
                new XElement("MarketPlace", "US"),
                new XElement("Fulfillment", "Merchant"),
                new XElement("OrderTotal", "25.50"),
                new XElement("ShippingMethod", "Priority"),
                new XElement("ShipmentServiceLevelCategory", "Standard"),
                new XElement("ShipServiceLevel", new XElement("ShippingType", "Domestic"), new XElement("ShippingMethod", "Std")),
                new XElement("ShippingAddress",
                    new XElement("ReceiverFirstName", "Ann"),
                    new XElement("ReceiverLastName", "Buyer"),
                    new XElement("AddressLine1", "12 Main St"),
                    new XElement("City", "Springfield"),
                    new XElement("StateOrRegion", "IL"),
                    new XElement("PostalCode", "62701"),
                    new XElement("CountryCode", "US")),
                new XElement("OrderItems", skus.Select((sku, i) => new XElement("OrderItem",
                    new XElement("OrderItemID", id + "-" + i),
                    new XElement("SellerSKU", sku),
                    new XElement("Title", "Item " + sku),
                    new XElement("QuantityOrdered", i + 1),
                    new XElement("CurrencyCode", "USD"),
                    new XElement("ItemPrice", "12.75")))));
        }
    }

    /// <summary>
    /// The order server stand-in on the port that App.config's OrderServerUrl names, with one
    /// known account and orders bought 1, 2, 10 and 1 days ago.
    /// </summary>
    public class OrderServerFixture : IDisposable
    {
        public const string User = "seller1", Password = "pw1", Seller = "S1", Market = "US";
        readonly Process server;

        public OrderServerFixture()
        {
            // A Guid in the folder name keeps the files of separate runs apart.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "orderserver-" + Guid.NewGuid())).FullName;
            // One account line with the four fields joined by '|', matching the constants above.
            File.WriteAllText(Path.Combine(dir, "accounts.txt"), string.Join("|", User, Password, Seller, Market));
            new XElement("Orders", StandIns.Order("111-0000001-0000001", 1, "BK-12", "BK-3"), StandIns.Order("111-0000002-0000002", 2, "CD-7"),
                StandIns.Order("111-0000003-0000003", 10, "BK-1"), StandIns.Order("111-0000004-0000004", 1, "DVD-2")).Save(Path.Combine(dir, "orders.xml"));
            server = StandIns.Start("OrderServer.exe", string.Format("18931 \"{0}\" \"{1}\" 2.5.0.0", Path.Combine(dir, "accounts.txt"), Path.Combine(dir, "orders.xml")));
            // Reading one line blocks until the server has written its first output, so the tests
            // start only after that.
            server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // The server is killed rather than stopped, and the temporary folder is left in place.
            server.Kill();
        }
    }
}
