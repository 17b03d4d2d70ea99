/*
 * Runs the DAZzle program the way the order screen does: an input XML is written, DAZzleONE.exe is
 * started on it, and a DazzleCommunicator waits for the output file and loads its results into the
 * orders. Each test takes a postfix from the current ticks, and every input and output file name
 * is derived from it, so runs do not read each other's files. Run starts the process before the
 * communicator begins waiting and then requires Completed to be raised exactly once within 60
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Interface.Model;
using OrderProcess.Helpers;
using OrderProcess.ViewModel;
using Shipment;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DAZzle runs as OrderViewModel makes them: the DAZzle stand-in started on an input file and
    /// DazzleCommunicator reading its output.
    /// </summary>
    public class DazzleTests
    {
        [Fact]
        public void LabelRun_LoadsTrackingIdOrMarksInvalidTrackingId()
        {
            var labelled = Order("112-1000000-0000001");
            var rejected = Order("112-1000000-0000002");
            // An empty postal code makes DAZzle reject this package, so its TrackingCode has no
            // '-' and its TrackingID is empty.
            rejected.ShipPostalCode = "";
            var orders = new List<Orders> { labelled, rejected };
            // Ticks change between runs, so every run gets its own input and output file names.
            long postfix = DateTime.Now.Ticks;
            string output = StaticHolder.DazzleOutputXmlFileName(postfix);
            // A label input as DazzleXmlWriter writes it; its label run reads OrderViewModel,
            // which does not load under Mono.
            new XElement("DAZzle", new XAttribute("Layout", StaticHolder.GetDazzleLayoutFilePath("ShipLabelTemplate3")), new XAttribute("OutputFile", output),
                new XAttribute("Start", "PRINTING"),
                orders.Select(o => new XElement("Package", new XElement("ReferenceID", o.OrderNumber),
                    new XElement("MailClass", "PRIORITY"), new XElement("WeightOz", 16), new XElement("ToPostalCode", o.ShipPostalCode))))
                .Save(StaticHolder.InputToDazzleXmlFileName(postfix));

            Run(postfix, communicator => communicator.LoadTrackingNumberForOrders(output, orders));

            // The expected tracking id is read from DAZzle's own output and matched by the
            // Reference attribute, so the test does not depend on how the number is built.
            var result = XDocument.Load(output).Descendants("PackageResuts").Single(p => (string)p.Attribute("Reference") == labelled.OrderNumber);
            Assert.Equal((string)result.Element("TrackingID"), labelled.TrackingNumber);
            Assert.Equal("", labelled.ErrorMessage);
            // The rejected order gets an error message and no tracking number, while the labelled
            // one ends with an empty message.
            Assert.Equal("Invalid Tracking ID", rejected.ErrorMessage);
            Assert.Null(rejected.TrackingNumber);
        }

        [Fact]
        public void AddressRun_VerifiesFullAddressAndFlagsMissingZipOrStreet()
        {
            var full = Order("112-3000000-0000001");
            var noZip = Order("112-3000000-0000002");
            // Four digits fail the 5 or 5+4 digit US ZIP rule, so DAZzle answers code 21.
            noZip.ShipPostalCode = "6270";
            var noStreet = Order("112-3000000-0000003");
            noStreet.ShipFirstAddress = "";
            var noHouseNumber = Order("112-3000000-0000004");
            // Street and ZIP are present, so the code is 31, but with no leading house number
            // DAZzle writes no ToDeliveryPoint, and the order still fails with the "not
            // verifiable" message.
            noHouseNumber.ShipFirstAddress = "Main St";
            var orders = new List<Orders> { full, noZip, noStreet, noHouseNumber };
            long postfix = DateTime.Now.Ticks;
            string output = StaticHolder.DazzleAddressVerificationOutputXmlFileName(postfix);
            // isgetTrackingNumber false makes the writer produce an address verification input
            // rather than a label run.
            new DazzleXmlWriter(StaticHolder.InputToDazzleXmlFileName(postfix), StaticHolder.DazzleLayoutFileName, output).Write(orders, isgetTrackingNumber: false);

            Run(postfix, communicator => communicator.VerifyShippingAddress(output, orders));

            Assert.False(full.AddressVerificationFailed);
            Assert.True(noZip.AddressVerificationFailed);
            Assert.Equal("Zip Code was not found; contact the addressee and verify whether address may be incorrect.", noZip.AddressErrorMessage);
            Assert.True(noStreet.AddressVerificationFailed);
            Assert.Equal("Address was not found; contact the addressee and verify whether address may be incorrect.", noStreet.AddressErrorMessage);
            Assert.True(noHouseNumber.AddressVerificationFailed);
            Assert.Equal("Not a verifiable zip code or address", noHouseNumber.AddressErrorMessage);

            // Stopped before DAZzle wrote its output, the wait ends and a file written later is not read.
            string late = StaticHolder.DazzleAddressVerificationOutputXmlFileName(postfix + 1);
            var stopped = new DazzleCommunicator();
            int loaded = 0;
            stopped.Completed += (s, e) => loaded++;
            // The wait is started on an output name that nothing writes yet and is stopped at
            // once.
            stopped.VerifyShippingAddress(late, orders);
            stopped.Stop(late);
            // The copy arrives two seconds after Stop, and the next sleep gives a wait that was
            // still running time to see it; loaded must stay 0.
            Thread.Sleep(2000);
            System.IO.File.Copy(output, late);
            Thread.Sleep(3000);
            Assert.Equal(0, loaded);
        }

        static Orders Order(string number)
        {
            // A complete US address with a one pound weight, so each test case differs from a good
            // order by one field.
            var order = new Orders
            {
                OrderNumber = number, ShippingMethod = ShippingMethodType.Priority, ReceiverFirstName = "Ann", ReceiverLastName = "Buyer",
                ShipFirstAddress = "12 Main St", ShipCity = "Springfield", ShipStateOrRegion = "IL", ShipPostalCode = "62701", CountryCode = "US"
            };
            order.WeightLB.Weight = 1m;
            return order;
        }

        /// <summary>
        /// Starts DAZzle on the input file, as RunDaZzleWithXML does, and lets the communicator
        /// wait for its output; returns once Completed was raised, once per output file.
        /// </summary>
        static void Run(long postfix, Action<DazzleCommunicator> wait)
        {
            // The path is quoted so a working folder with spaces still reaches DAZzle as one
            // argument.
            StandIns.Start("DAZzleONE.exe", "\"" + StaticHolder.InputToDazzleXmlFileName(postfix) + "\"");
            var communicator = new DazzleCommunicator();
            int completed = 0;
            // Interlocked is used because Completed may be raised on another thread than the one
            // spinning below.
            communicator.Completed += (s, e) => Interlocked.Increment(ref completed);
            wait(communicator);
            // SpinUntil returns as soon as one Completed is seen or after 60 seconds; the assert
            // then fails on a timeout, or on a second raise that happened before the check.
            SpinWait.SpinUntil(() => completed == 1, TimeSpan.FromSeconds(60));
            Assert.Equal(1, completed);
        }
    }
}
