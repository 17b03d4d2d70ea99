/*
 * Waits on background workers for an XML output file to appear and become readable, then reads it
 * to fill either address-verification results or tracking numbers into a list of orders.
 * VerifyShippingAddress and LoadTrackingNumberForOrders both run ProcessData on a new
 * BackgroundWorker. ProcessData polls for the file and returns a Dazzle_S that records whether it
 * arrived. On completion, LoadDazzle or TrackingDazzle parses the file, updates each order and
 * raises Completed. Only address-verification workers are recorded in the static list that Stop
 * uses, so Stop cannot cancel tracking loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using GetOrdersLibrary;
using Interface.Model;
using OrderProcess.Helpers;

namespace OrderProcess.ViewModel
{
    /// <summary>
    /// DazzleCommunicator.cs 
    /// This file is used to create an object that waits for the XML output file written by Dazzle.
    /// The Dazzle XML is used to verify shipping addresses and to load tracking numbers for orders.
    /// </summary>
    public class DazzleCommunicator
    {
        #region Members

        /// <summary>
        /// Holds every address-verification worker started through any instance, so Stop can cancel
        /// them; LoadDazzle removes each one once it has finished.
        /// </summary>
        private static readonly List<Exec_S> Dazzlingorders = new List<Exec_S>();

        #endregion

        #region Public

        /// <summary>
        /// Raised after a confirmed file has been processed; TrackingDazzle raises it even when
        /// parsing throws. It is not raised when the wait ends unconfirmed, nor when a tracking
        /// file has no PackageResuts elements.
        /// </summary>
        public event EventHandler Completed;

        /// <summary>
        /// orders must hold at least one element, because ProcessData and the completion handlers
        /// read orders[0].
        /// </summary>
        public void VerifyShippingAddress(string dazzleOutputXmlFileName, List<Orders> orders)
        {
            var arg = new Dazzle_S
            {
                DazzleOutputXmlFileName = dazzleOutputXmlFileName,
                Orders = orders
            };

            var processor = new BackgroundWorker { WorkerSupportsCancellation = true };
            processor.DoWork += ProcessData;
            processor.RunWorkerCompleted += LoadDazzle;

            // The worker is registered before it starts, so Stop can reach it and LoadDazzle's
            // RemoveAll finds it when the worker finishes.
            Dazzlingorders.Add(new Exec_S() { Worker = processor, DazzleOutputXmlFileName = dazzleOutputXmlFileName });

            processor.RunWorkerAsync(arg);
        }

        public void LoadTrackingNumberForOrders(string dazzleOutputXmlFileName, List<Orders> orders)
        {
            // An empty orders list throws here before any worker starts.
            ReallySimpleLog.WriteLog(string.Format("Loading tracking number for file:{0}, Order: {1} ", dazzleOutputXmlFileName, orders[0].OrderNumber));
            var arg = new Dazzle_S
            {
                DazzleOutputXmlFileName = dazzleOutputXmlFileName,
                Orders = orders
            };

            var processor = new BackgroundWorker { WorkerSupportsCancellation = true };
            processor.DoWork += ProcessData;
            processor.RunWorkerCompleted += TrackingDazzle;

            processor.RunWorkerAsync(arg);
        }

        /// <summary>
        /// Because the list is static, this cancels every pending verification started through any
        /// instance.
        /// </summary>
        public void Stop()
        {
            foreach (Exec_S order in Dazzlingorders)
            {
                // CancelAsync sets CancellationPending, which ends ProcessData's wait unconfirmed.
                order.Worker.CancelAsync();
            }
        }

        public void Stop(string dazzleOutputXmlFileName)
        {

            // Find returns the earliest entry for the file name, so if two verifications share a
            // name, only that one is cancelled.
            Exec_S order = Dazzlingorders.Find(p => p.DazzleOutputXmlFileName == dazzleOutputXmlFileName);
            if (order != null)
            {
                order.Worker.CancelAsync();
            }

        }

        #endregion

        #region Implement

        private class Exec_S
        {
            public BackgroundWorker Worker;
            public string DazzleOutputXmlFileName;
        }

        /// <summary>
        /// Dazzle_S is a struct, so ProcessData changes its own copy, and the result reaches the
        /// handlers only through e.Result.
        /// </summary>
        private struct Dazzle_S
        {
            public string DazzleOutputXmlFileName;
            public List<Orders> Orders;
            public bool Confirmed;
            public string ExMessage;
        }

        private static void ProcessData(object sender, DoWorkEventArgs e)
        {
            var argument = (Dazzle_S)e.Argument;
            ReallySimpleLog.WriteLog(string.Format("Process Address Verification for file {0} for Order:{1} ", argument.DazzleOutputXmlFileName, argument.Orders[0].OrderNumber));
            try
            {
                bool fileExists;
                int cnt = 0;
                var worker = (BackgroundWorker)sender;
                // Example: a file that appears after three seconds leaves cnt at 3 and ends the
                // loop with fileExists true.
                do
                {
                    fileExists = File.Exists(argument.DazzleOutputXmlFileName);

                    if (!fileExists)
                    {
                        Thread.Sleep(1000);
                        cnt++;
                    }
                    // Reached after 300 one-second misses, about five minutes; the wait ends there
                    // unconfirmed.
                    if (cnt == 300)
                    {
                        ReallySimpleLog.WriteLog(string.Format("Dazzle Timeout waiting for output file {0}, Order:{1}", argument.DazzleOutputXmlFileName, argument.Orders[0].OrderNumber));
                        Log.LogError("Failed to receive address verification response. Please check your previous request and try again", new ApplicationException("Timeout waiting for Dazzle Output File"));
                        // The finally block still runs, so e.Result carries Confirmed false.
                        return;
                    }

                    // Once the file is there, polls each second until it can be opened
                    // exclusively with nonzero length.
                    if (fileExists)
                    {
                        // IsFileReady is checked once per second, and there is no limit on how
                        // long this inner wait lasts.
                        do
                            Thread.Sleep(1000);
                        while (!IsFileReady(argument.DazzleOutputXmlFileName));

                        DazzleDialog.Close();
                    }
                }
                while (!fileExists && !worker.CancellationPending);
                // A wait cancelled before the file came stays unconfirmed.
                argument.Confirmed = fileExists;
            }
            catch (Exception ex)
            {
                ReallySimpleLog.WriteLog(ex);
                argument.Confirmed = false;
                argument.ExMessage = ex.Message;
            }
            finally
            {
                // e.Result is set on every path, including the timeout return and exceptions.
                // ProcessData never sets e.Cancel, so a cancellation reaches the handlers as
                // Confirmed false rather than as Cancelled.
                e.Result = argument;
            }
        }

        private void TrackingDazzle(object sender, RunWorkerCompletedEventArgs e)
        {
            var argument = (Dazzle_S)e.Result;
            if (e.Cancelled)
            {
                ReallySimpleLog.WriteLog(string.Format("Operation cancelled file {0}, Order {1}", argument.DazzleOutputXmlFileName, argument.Orders[0].OrderNumber));
                return;
            }
            if (!argument.Confirmed)
            {
                ReallySimpleLog.WriteLog(string.Format("Failed getting trackingnumber file {0}, Order {1} Error {2}", argument.DazzleOutputXmlFileName, argument.Orders[0].OrderNumber, argument.ExMessage));
                return;
            }
            ReallySimpleLog.WriteLog(string.Format("Tracking number received for file {0}, Order {1}", argument.DazzleOutputXmlFileName, argument.Orders[0].OrderNumber));
            try
            {
                var doc = XDocument.Load(argument.DazzleOutputXmlFileName);
                // A file without PackageResuts elements ends processing silently, and Completed is
                // not raised.
                if (!doc.Descendants("PackageResuts").Any())
                    return;


                foreach (Orders order in argument.Orders)
                {
                    // The PackageResuts element is matched on its Reference attribute, using the
                    // invariant-culture order number: order 1234 matches Reference="1234". If no
                    // element matches, First throws into the catch below and the remaining orders
                    // are left unchanged.
                    string trackingCode = doc.Descendants("PackageResuts").First(n => n.Attribute("Reference").Value == order.OrderNumber.ToString(CultureInfo.InvariantCulture)).Descendants("TrackingCode").First().Value;
                    // Only a TrackingCode containing a hyphen is accepted. The stored number is
                    // then taken from TrackingID, not from TrackingCode.
                    if (trackingCode.Contains("-"))
                    {
                        string trackingId = doc.Descendants("PackageResuts").First(n => n.Attribute("Reference").Value == order.OrderNumber.ToString(CultureInfo.InvariantCulture)).Descendants("TrackingID").First().Value;
                        order.TrackingNumber = trackingId;
                        order.ErrorMessage = "";
                    }
                    else
                    {
                        order.ErrorMessage = "Invalid Tracking ID";
                    }
                    
                }

                // Only the first order is logged.
                ReallySimpleLog.WriteLog(string.Format("Tracking number loaded in the object {0}, {1}", argument.Orders[0].OrderNumber, argument.Orders[0].TrackingNumber));
            }
            catch (Exception ex)
            {
                ReallySimpleLog.WriteLog(ex);
                Log.LogError("Failed to process the address verification response. Please check your address and try again", ex);
            }

            if (Completed != null)
                Completed(this, EventArgs.Empty);
        }

        private void LoadDazzle(object sender, RunWorkerCompletedEventArgs e)
        {
            // The finished worker is removed before its result is examined, so Stop no longer sees
            // it whatever the outcome.
            Dazzlingorders.RemoveAll(p => p.Worker == sender);
            // As in TrackingDazzle, an unconfirmed wait (cancelled, timed out or failed) is only
            // logged, and Completed is not raised for it.
            var argument = (Dazzle_S)e.Result;
            if (!argument.Confirmed)
            {
                ReallySimpleLog.WriteLog(string.Format("Failed getting address verification file {0}, Order {1} Error {2}", argument.DazzleOutputXmlFileName, argument.Orders[0].OrderNumber, argument.ExMessage));
                return;
            }
            // No try wraps this parsing, so an exception from Load, or from First when no Package
            // has a matching ref, leaves the handler before Completed.
            var doc = XDocument.Load(argument.DazzleOutputXmlFileName);
            foreach (Orders order in argument.Orders)
            {
                // The return code is the matching Package's PackageResult, the delivery point its
                // ToDeliveryPoint.
                XElement package = doc.Descendants("Package").First(n => n.Attribute("ref").Value == order.OrderNumber.ToString(CultureInfo.InvariantCulture));
                XElement returnCode = package.Descendants("PackageResult").FirstOrDefault();
                XElement deliveryPoint = package.Descendants("ToDeliveryPoint").FirstOrDefault();
                order.ToReturnCode = returnCode != null ? returnCode.Value : "";
                order.ToDeliveryPoint = deliveryPoint != null ? deliveryPoint.Value : "";
                AddressVerification(order);
            }

            // Raised once per file, after every order was verified.
            if (Completed != null)
                Completed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each order starts out marked failed with a general-delivery message, and the return code
        /// and delivery point then decide what replaces it.
        /// </summary>
        public static void AddressVerification(Orders order)
        {
            order.AddressVerificationFailed = true;
            order.AddressErrorMessage = string.Format("Dazzle Error Code: {0}, Reference: , Description: {1}", order.ToReturnCode, "General Delivery is unavailable at this Delivery Post Office. Address may be incorrect; contact the addressee.");

            if (string.IsNullOrEmpty(order.ToReturnCode))
                order.AddressErrorMessage = "Address was received success.";
            // An empty or non-numeric code, or one outside the Int16 range, counts as 0 and falls
            // to the default failure message.
            short responseErrorCode;
            short.TryParse(order.ToReturnCode, out responseErrorCode);
            // Codes 25, 22 and 21 have their own messages; any other code up to 25, negatives
            // included, gets the generic failure text.
            if (responseErrorCode <= 25)
            {
                
                switch (responseErrorCode)
                {
                    case 25:
                        order.AddressErrorMessage = string.IsNullOrEmpty(order.ShipPostalCode) ?
                            "Unable to verify the postal code of the destination address" :
                            "Address may be incorrect; contact the addressee.";
                        break;

                    case 22:
                        order.AddressErrorMessage = "Address was not found; contact the addressee and verify whether address may be incorrect.";
                        break;
                    case 21:
                        order.AddressErrorMessage = "Zip Code was not found; contact the addressee and verify whether address may be incorrect.";
                        break;
                    default:
                        order.AddressErrorMessage = "Address verification failed.";
                        break;
                }
            }
            else
            {
                // Above 25 the delivery point decides: empty means an unverifiable address, and
                // any integer means success.
                if (string.IsNullOrEmpty(order.ToDeliveryPoint))
                {
                    order.AddressErrorMessage = "Not a verifiable zip code or address";
                    return;
                }

                int a;
                if (int.TryParse(order.ToDeliveryPoint, out a))
                {
                    // Example: code "31" with delivery point "12" clears
                    // AddressVerificationFailed, while AddressErrorMessage keeps the
                    // general-delivery text set at the top.
                    order.AddressVerificationFailed = false;
                }
                else
                {
                    // The text "fail", in any letter case, gets the unverifiable-address message;
                    // any other non-integer gets the generic one.
                    order.AddressErrorMessage = string.Compare(order.ToDeliveryPoint, "fail", StringComparison.CurrentCultureIgnoreCase) == 0 ? "Not a verifiable zip code or address" :
                                                 "Address verification failed";
                }
            }
        }

        public static bool IsFileReady(string sFilename)
        {
            try
            {
                // Opening with FileShare.None fails while another process still holds the file
                // open. Any exception, such as a missing file, returns false, and so does an empty
                // file.
                using (var inputStream = File.Open(sFilename, FileMode.Open, FileAccess.Read, FileShare.None))
                    return inputStream.Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
