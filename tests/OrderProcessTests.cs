/*
 * Unit tests for order processing helpers: Code39 barcode encoding, SKU ordering, DAZzle address
 * verification codes, the two logging paths, order persistence and the settings password. Most
 * tests call one helper directly on orders built in memory; the log test reads the files that the
 * loggers leave in their folders. The settings test reaches the application's Settings class by
 * reflection through its Default property.
 */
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
            // Bar patterns of the start/stop character and of 'A', '1' and 'B', compared as whole
            // strings.
            const string star = "010000101100", a = "100001000010", one = "001000010001", b = "000101000010";
            var code39 = new Code39();

            // "A1": 10 + 1 = 11, the check character is 'B'; lowercase and '*' are dropped.
            Assert.Equal(star + a + one + b + star, code39.encode("A1", 1));
            Assert.Equal("*A1B*", code39.getHumanText());
            // A second argument of 0 adds no check character, and the characters that are not
            // encoded leave only "A1" between the stars.
            Assert.Equal(star + a + one + star, code39.encode("a*A1", 0));
        }

        [Fact]
        public void SKUComparer_SortsByPrefixOrNumericSuffix()
        {
            var skus = new[] { "CD-12", "BK-3", "XYZ", "AB-7" };
            // Prefix order is alphabetical by the whole SKU; Word order, descending here, gives
            // the reverse.
            Assert.Equal(new[] { "AB-7", "BK-3", "CD-12", "XYZ" }, Sort(skus, SKUSortType.Prefix, ListSortDirection.Ascending));
            Assert.Equal(new[] { "XYZ", "CD-12", "BK-3", "AB-7" }, Sort(skus, SKUSortType.Word, ListSortDirection.Descending));
            // A SKU without a numeric suffix goes to the end in both directions.
            Assert.Equal(new[] { "BK-3", "AB-7", "CD-12", "XYZ" }, Sort(skus, SKUSortType.Suffix, ListSortDirection.Ascending));
            Assert.Equal(new[] { "CD-12", "AB-7", "BK-3", "XYZ" }, Sort(skus, SKUSortType.Suffix, ListSortDirection.Descending));
        }

        static string[] Sort(string[] skus, SKUSortType type, ListSortDirection direction)
        {
            // Each SKU is put into a one-item order, because SKUComparer compares orders by their
            // items' SellerSKU.
            var orders = skus.Select(s => new Orders { OrderItems = { new OrderItem { SellerSKU = s } } }).ToList();
            var comparer = new SKUComparer { SKUSorttype = type, SortDirection = direction };
            // Comparer.Create adapts the comparer's Compare method so OrderBy can use it.
            return orders.OrderBy(o => o, Comparer<Orders>.Create(comparer.Compare)).Select(o => o.OrderItems[0].SellerSKU).ToArray();
        }

        /// <summary>
        /// Code 31 passes only with a numeric delivery point; an empty or "FAIL" point and "n/a"
        /// fail with different messages, and 22, 21 and 25 each have their own text. With code 25
        /// and no postal code, the postal code message wins. An empty or unknown code such as "E1"
        /// gives the generic message ending in a period. A null message leaves the text unchecked.
        /// </summary>
        [Theory]
        [InlineData("31", "123", "62701", false, null)]
        [InlineData("31", "", "62701", true, "Not a verifiable zip code or address")]
        [InlineData("31", "FAIL", "62701", true, "Not a verifiable zip code or address")]
        [InlineData("31", "n/a", "62701", true, "Address verification failed")]
        [InlineData("22", "22", "62701", true, "Address was not found; contact the addressee and verify whether address may be incorrect.")]
        [InlineData("21", "21", "62701", true, "Zip Code was not found; contact the addressee and verify whether address may be incorrect.")]
        [InlineData("25", "25", "62701", true, "Address may be incorrect; contact the addressee.")]
        [InlineData("25", "25", "", true, "Unable to verify the postal code of the destination address")]
        [InlineData("", "", "62701", true, "Address verification failed.")]
        [InlineData("E1", "123", "62701", true, "Address verification failed.")]
        public void AddressVerification_FollowsDazzleCodes(string code, string deliveryPoint, string postalCode, bool failed, string message)
        {
            var order = new Orders { ToReturnCode = code, ToDeliveryPoint = deliveryPoint, ShipPostalCode = postalCode };
            DazzleCommunicator.AddressVerification(order);
            Assert.Equal(failed, order.AddressVerificationFailed);
            if (message != null)
            {
                Assert.Equal(message, order.AddressErrorMessage);
            }
        }

        [Fact]
        public void Logs_LeaveTheirRecords()
        {
            string marker = Guid.NewGuid().ToString();
            // LogError writes both a dated Error log and an Errors XML file under the working
            // directory, and the test checks for the marker in each.
            Log.LogError("label print processor failed: " + marker, new InvalidOperationException("no printer"), "seller1");

            var errorLog = Path.Combine(StaticHolder.WorkingDirectory, ReallySimpleLog.GetFilenameYYYMMDD("Error", ".log"));
            Assert.Contains(marker, File.ReadAllText(errorLog));
            // Several Errors files may exist, so the one written last is taken.
            var errors = new DirectoryInfo(StaticHolder.WorkingDirectory).GetFiles("Errors*.xml").OrderBy(f => f.LastWriteTime).Last();
            string xml = ReadShared(errors.FullName);
            Assert.Contains(marker, xml);
            // The Class element records the class that called LogError, here this test class.
            Assert.Contains("<Class>" + typeof(OrderProcessTests).FullName + "</Class>", xml);

            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), marker)).FullName;
            // ReallySimpleLog is pointed at a fresh folder, so its dated MessageLog and
            // ExceptionLog files hold only this test's entries.
            ReallySimpleLog.SetLogFilePath(dir);
            ReallySimpleLog.WriteLog("Dazzle input file :" + marker);
            ReallySimpleLog.WriteLog(new ApplicationException("outer", new IOException("inner " + marker)));
            Assert.Contains(marker, File.ReadAllText(Path.Combine(dir, ReallySimpleLog.GetFilenameYYYMMDD("MessageLog", ".xml"))));
            string exceptions = File.ReadAllText(Path.Combine(dir, ReallySimpleLog.GetFilenameYYYMMDD("ExceptionLog", ".xml")));
            Assert.Contains("<Message>outer</Message>", exceptions);
            // The inner exception is written nested under an InnerException element of the outer
            // one.
            Assert.Contains("<InnerException>", exceptions);
        }

        static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the file be read while the logger still holds it open for
            // writing.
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
            // The predicate keeps New orders whatever their age, the recent shipped order is also
            // kept, and the confirmed order 60 days old is dropped.
            new OrdersSerializer(file, orders, o => o.Status == OrderStatus.New).SaveObject();

            // Loading starts from an empty list, so everything checked below came from the file.
            var loaded = new OrdersSerializer(file, new List<Orders>(), o => o.Status == OrderStatus.New).GetObject();
            Assert.Equal(new[] { "old-new", "recent-shipped" }, loaded.Select(o => o.OrderNumber));
            Assert.Equal(1.5m, loaded[0].WeightLB.Weight);
            // SelectedPackageIndex 4 and the Express method must come back as these display names,
            // so they are restored from the saved values.
            Assert.Equal("Medium Flat Rate Box", loaded[0].SelectedPackage.DisplayName);
            Assert.Equal("USPS Priority Mail Express", loaded[0].SelectedMailClass.DisplayName);
            Assert.Equal("BK-1", loaded[0].OrderItems.Single().SellerSKU);
        }

        [Fact]
        public void AccountPassword_IsStoredEncrypted()
        {
            // The settings that UserSettingsViewModel.Save writes to the user's settings file.
            var settingsType = typeof(DazzleCommunicator).Assembly.GetType("OrderProcess.Properties.Settings");
            var settings = (System.Configuration.ApplicationSettingsBase)settingsType.GetProperty("Default").GetValue(null);
            var password = settingsType.GetProperty("Password");
            password.SetValue(settings, "pw1");

            // The raw indexer shows the stored value, which must not contain the plain text, while
            // the Password property getter returns it decoded.
            Assert.DoesNotContain("pw1", (string)settings["Password"]);
            Assert.Equal("pw1", password.GetValue(settings));
        }
    }
}
