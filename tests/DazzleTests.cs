using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Interface.Model;
using OrderProcess.Helpers;
using OrderProcess.ViewModel;
using VHUsCI6tEJHad8sZQm;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DAZzle runs as OrderViewModel makes them: the input written by gJjpMXQH9CipL0Q68y, the
    /// DAZzle stand-in started on it, and DazzleCommunicator reading its output.
    /// </summary>
    public class DazzleTests
    {
        [Fact]
        public void LabelRun_SetsTrackingNumbersForEachTemplateGroup()
        {
            var priority = new List<Orders> { Order("112-1000000-0000001", ShippingMethodType.Priority, 1.2m), Order("112-1000000-0000002", ShippingMethodType.Priority, 20m) };
            var firstClass = new List<Orders> { Order("112-1000000-0000003", ShippingMethodType.First_Class, 0.4m) };

            Run(priority, StaticHolder.GetDazzleLayoutFilePath("ShipLabelTemplate3"), true);
            Run(firstClass, StaticHolder.GetDazzleLayoutFilePath("ShipLabelTemplate4"), true);

            var all = priority.Concat(firstClass).ToList();
            Assert.All(all, o => Assert.Matches(@"^\d{22}$", o.TrackingNumber));
            Assert.All(all, o => Assert.Equal("", o.ErrorMessage));
            Assert.Equal(3, all.Select(o => o.TrackingNumber).Distinct().Count());
        }

        [Fact]
        public void LabelRun_OrderDazzleCannotLabelGetsInvalidTrackingId()
        {
            var noWeight = Order("112-2000000-0000001", ShippingMethodType.Priority, 0m);
            var noZip = Order("112-2000000-0000002", ShippingMethodType.Priority, 2m);
            noZip.ShipPostalCode = "";

            Run(new List<Orders> { noWeight, noZip }, StaticHolder.GetDazzleLayoutFilePath("ShipLabelTemplate3"), true);

            Assert.All(new[] { noWeight, noZip }, o => Assert.Equal("Invalid Tracking ID", o.ErrorMessage));
            Assert.All(new[] { noWeight, noZip }, o => Assert.Null(o.TrackingNumber));
        }

        [Fact]
        public void AddressRun_VerifiesFullAddressAndFlagsMissingZipOrStreet()
        {
            var full = Order("112-3000000-0000001", ShippingMethodType.Priority, 1m);
            var noZip = Order("112-3000000-0000002", ShippingMethodType.Priority, 1m);
            noZip.ShipPostalCode = "6270";
            var noStreet = Order("112-3000000-0000003", ShippingMethodType.Priority, 1m);
            noStreet.ShipFirstAddress = "";

            Run(new List<Orders> { full, noZip, noStreet }, StaticHolder.DazzleLayoutFileName, false);

            Assert.False(full.AddressVerificationFailed);
            Assert.True(noZip.AddressVerificationFailed);
            Assert.Equal("Zip Code was not found; contact the addressee and verify whether address may be incorrect.", noZip.AddressErrorMessage);
            Assert.True(noStreet.AddressVerificationFailed);
            Assert.Equal("Address was not found; contact the addressee and verify whether address may be incorrect.", noStreet.AddressErrorMessage);
        }

        static Orders Order(string number, ShippingMethodType method, decimal pounds)
        {
            var order = new Orders
            {
                OrderNumber = number, ShippingMethod = method, ReceiverFirstName = "Ann", ReceiverLastName = "Buyer",
                ShipFirstAddress = "12 Main St", ShipCity = "Springfield", ShipStateOrRegion = "IL", ShipPostalCode = "62701", CountryCode = "US"
            };
            order.WeightLB.Weight = pounds;
            return order;
        }

        /// <summary>
        /// One DAZzle run, as RunDazzleForOneGroup (labels) or CheckAddressExecute (addresses)
        /// makes it; returns once the communicator raised Completed for every order it expects.
        /// </summary>
        static void Run(List<Orders> orders, string layout, bool labels)
        {
            long postfix = DateTime.Now.Ticks;
            string output = labels ? StaticHolder.DazzleOutputXmlFileName(postfix) : StaticHolder.DazzleAddressVerificationOutputXmlFileName(postfix);
            new gJjpMXQH9CipL0Q68y(StaticHolder.InputToDazzleXmlFileName(postfix), layout, output).RkTOzNOcAl(orders, isgetTrackingNumber: labels);
            StandIns.Start("DAZzleONE.exe", "\"" + StaticHolder.InputToDazzleXmlFileName(postfix) + "\"");

            var communicator = new DazzleCommunicator();
            int completed = 0;
            communicator.Completed += (s, e) => Interlocked.Increment(ref completed);
            if (labels)
            {
                communicator.LoadTrackingNumberForOrders(output, orders);
            }
            else
            {
                communicator.VerifyShippingAddress(output, orders);
            }

            // A label run raises Completed once, an address run once per order.
            int expected = labels ? 1 : orders.Count;
            SpinWait.SpinUntil(() => completed == expected, TimeSpan.FromSeconds(60));
            Assert.Equal(expected, completed);
        }
    }
}
