using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Interface.Model;
using OrderProcess;
using OrderProcess.Helpers;
using OrderProcess.ViewModel;
using OrderProcess.Views;
using Xunit;

namespace Tests
{
    public class OrderProcessTests
    {
        [Fact]
        public void Barcode_EncodesCode39WithAndWithoutCheckCharacter()
        {
            var code39 = new Code39();
            string star = code39.encode("", 0).Substring(0, 12);
            string a = code39.encode("A", 0).Substring(12, 12);
            string one = code39.encode("1", 0).Substring(12, 12);
            string b = code39.encode("B", 0).Substring(12, 12);

            // "A1": 10 + 1 = 11, the check character is 'B'; lowercase and '*' are dropped.
            Assert.Equal(star + a + one + b + star, code39.encode("A1", 1));
            Assert.Equal("*A1B*", code39.getHumanText());
            Assert.Equal(star + a + one + star, code39.encode("a*A1", 0));

            // LargeBarcode draws Barcodes.EncodedData: narrow 't', wide 'w'.
            var barcodes = new Barcodes { Data = "A1", CheckDigit = Barcodes.YesNoEnum.No, BarcodeType = Barcodes.BarcodeEnum.Code39 };
            barcodes.encode();
            Assert.Equal((star + a + one + star).Replace('0', 't').Replace('1', 'w'), barcodes.EncodedData);
        }

        [Fact]
        public void SKUComparer_SortsByPrefixOrNumericSuffix()
        {
            var skus = new[] { "CD-12", "BK-3", "XYZ", "AB-7" };
            Assert.Equal(new[] { "AB-7", "BK-3", "CD-12", "XYZ" }, Sort(skus, SKUSortType.Prefix, ListSortDirection.Ascending));
            Assert.Equal(new[] { "XYZ", "CD-12", "BK-3", "AB-7" }, Sort(skus, SKUSortType.Word, ListSortDirection.Descending));
            // A SKU without a numeric suffix goes to the end in both directions.
            Assert.Equal(new[] { "BK-3", "AB-7", "CD-12", "XYZ" }, Sort(skus, SKUSortType.Suffix, ListSortDirection.Ascending));
            Assert.Equal(new[] { "CD-12", "AB-7", "BK-3", "XYZ" }, Sort(skus, SKUSortType.Suffix, ListSortDirection.Descending));
        }

        static string[] Sort(string[] skus, SKUSortType type, ListSortDirection direction)
        {
            var orders = skus.Select(s => new Orders { OrderItems = { new OrderItem { SellerSKU = s } } }).ToList();
            var comparer = new SKUComparer { SKUSorttype = type, SortDirection = direction };
            return orders.OrderBy(o => o, Comparer<Orders>.Create(comparer.Compare)).Select(o => o.OrderItems[0].SellerSKU).ToArray();
        }

        [Theory]
        [InlineData("31", "123", false, null)]
        [InlineData("31", "", true, "Not a verifiable zip code or address")]
        [InlineData("31", "FAIL", true, "Not a verifiable zip code or address")]
        [InlineData("31", "n/a", true, "Address verification failed")]
        [InlineData("22", "22", true, "Address was not found; contact the addressee and verify whether address may be incorrect.")]
        [InlineData("21", "21", true, "Zip Code was not found; contact the addressee and verify whether address may be incorrect.")]
        [InlineData("25", "25", true, "Address may be incorrect; contact the addressee.")]
        [InlineData("10", "10", true, "Address verification failed.")]
        [InlineData("", "", true, "Address verification failed.")]
        public void AddressVerification_FollowsDazzleCodes(string code, string deliveryPoint, bool failed, string message)
        {
            var order = new Orders { ToReturnCode = code, ToDeliveryPoint = deliveryPoint, ShipPostalCode = "62701" };
            DazzleCommunicator.AddressVerification(order);
            Assert.Equal(failed, order.AddressVerificationFailed);
            if (message != null)
            {
                Assert.Equal(message, order.AddressErrorMessage);
            }

            order = new Orders { ToReturnCode = "25", ToDeliveryPoint = "25" };
            DazzleCommunicator.AddressVerification(order);
            Assert.Equal("Unable to verify the postal code of the destination address", order.AddressErrorMessage);
        }

        [Fact]
        public void Logs_LeaveTheirRecords()
        {
            string marker = Guid.NewGuid().ToString();
            Log.LogError("label print processor failed: " + marker, new InvalidOperationException("no printer"), "seller1");

            var errorLog = Path.Combine(StaticHolder.WorkingDirectory, ReallySimpleLog.GetFilenameYYYMMDD("Error", ".log"));
            Assert.Contains(marker, File.ReadAllText(errorLog));
            var errors = new DirectoryInfo(StaticHolder.WorkingDirectory).GetFiles("Errors*.xml").OrderBy(f => f.LastWriteTime).Last();
            string xml = ReadShared(errors.FullName);
            Assert.Contains(marker, xml);
            Assert.Contains("<Class>" + typeof(OrderProcessTests).FullName + "</Class>", xml);

            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), marker)).FullName;
            ReallySimpleLog.SetLogFilePath(dir);
            ReallySimpleLog.WriteLog("Dazzle input file :" + marker);
            ReallySimpleLog.WriteLog(new ApplicationException("outer", new IOException("inner " + marker)));
            Assert.Contains(marker, File.ReadAllText(Path.Combine(dir, ReallySimpleLog.GetFilenameYYYMMDD("MessageLog", ".xml"))));
            string exceptions = File.ReadAllText(Path.Combine(dir, ReallySimpleLog.GetFilenameYYYMMDD("ExceptionLog", ".xml")));
            Assert.Contains("<Message>outer</Message>", exceptions);
            Assert.Contains("<InnerException>", exceptions);
        }

        static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void OrdersSerializer_SavesOpenAndRecentOrders()
        {
            string file = Guid.NewGuid() + ".xml";
            var orders = new List<Orders>
            {
                new Orders { OrderNumber = "old-new", Status = OrderStatus.New, PurchaseDate = DateTime.Now.AddDays(-60), ShippingMethod = ShippingMethodType.Express, SelectedPackageIndex = 4, OrderItems = { new OrderItem { SellerSKU = "BK-1" } } },
                new Orders { OrderNumber = "recent-shipped", Status = OrderStatus.Shipped, PurchaseDate = DateTime.Now.AddDays(-3) },
                new Orders { OrderNumber = "old-confirmed", Status = OrderStatus.Confirmed, PurchaseDate = DateTime.Now.AddDays(-60) }
            };
            orders[0].WeightLB.Weight = 1.5m;
            new OrdersSerializer(file, orders, o => o.Status == OrderStatus.New).SaveObject();

            var loaded = new OrdersSerializer(file, new List<Orders>(), o => o.Status == OrderStatus.New).GetObject();
            Assert.Equal(new[] { "old-new", "recent-shipped" }, loaded.Select(o => o.OrderNumber));
            Assert.Equal(1.5m, loaded[0].WeightLB.Weight);
            Assert.Equal("Medium Flat Rate Box", loaded[0].SelectedPackage.DisplayName);
            Assert.Equal("USPS Priority Mail Express", loaded[0].SelectedMailClass.DisplayName);
            Assert.Equal("BK-1", loaded[0].OrderItems.Single().SellerSKU);
        }

        [Fact]
        public void DeepClone_CopiesOrderWithItemsIndependently()
        {
            var order = new Orders { OrderNumber = "1", SignatureConfirmation = true, OrderItems = { new OrderItem { SellerSKU = "BK-1" } } };
            order.OrderItems[0].Parent = order;
            bool raised = false;
            order.PropertyChanged += (s, e) => raised = true;

            var copy = order.DeepClone();
            copy.ShippingInsurance = true;
            copy.WeightLB.Weight = 3;
            copy.OrderItems[0].SellerSKU = "BK-2";

            Assert.True(copy.SignatureConfirmation);
            Assert.False(order.ShippingInsurance);
            Assert.Null(order.WeightLB.Weight);
            Assert.Equal("BK-1", order.OrderItems[0].SellerSKU);
            Assert.Same(copy, copy.OrderItems[0].Parent);
            Assert.False(raised);
        }

        [Fact]
        public void CsvFiles_WriteQuotedAndReadDelimitedRows()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            using (var writer = new CsvFileWriter(path))
            {
                writer.WriteRow(new CsvRow { "112-1", "Ann", "12 Main St, Apt 2", "say \"hi\"" });
            }
            Assert.Equal("112-1,Ann,\"12 Main St, Apt 2\",\"say \"\"hi\"\"\"", File.ReadAllText(path).TrimEnd());

            File.WriteAllText(path, "Order|Ref|Weight (ounces)\n1|\"Label, 112-1\"|24\n");
            var rows = new List<string[]>();
            using (var reader = new CsvFileReader(path, "|"))
            {
                var row = new CsvRow();
                while (reader.ReadRow(row))
                {
                    rows.Add(row.ToArray());
                }
            }
            Assert.Equal(new[] { "Order", "Ref", "Weight (ounces)" }, rows[0]);
            Assert.Equal(new[] { "1", "Label, 112-1", "24" }, rows[1]);
        }
    }
}
