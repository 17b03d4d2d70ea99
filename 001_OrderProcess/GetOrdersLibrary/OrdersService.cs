/*
 * Sends each request as a form POST to the configured server address plus a path (orders, confirm,
 * account, version) and reads the answer as UTF-8 text. The account stored by SetAccount is sent
 * with GetOrders and ConfirmOrders, so it must be set before either of them;
 * CheckAccountStatusFromServer sends the credentials it is given instead. Except for
 * InstallNewVersion, the public methods catch every exception and turn it into text through
 * ServerMessage, which prefers the body of the server's error response. Progress is reported
 * through evtStatus.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Interface;
using Interface.Model;

namespace GetOrdersLibrary
{
    /// <summary>
    /// Talks over HTTP to the order server named by the app setting OrderServerUrl: the seller's
    /// order source and the vendor's account service.
    /// </summary>
    public class OrdersService : IOrdersService
    {
        string userID;
        string password;
        string sellerID;
        string marketPlaceID;

        public event delStatus evtStatus;

        public void SetAccount(string userID, string password, string sellerID, string marketPlaceID)
        {
            this.userID = userID;
            this.password = password;
            this.sellerID = sellerID;
            this.marketPlaceID = marketPlaceID;
        }

        public OrdersType GetOrders(int days, out string message)
        {
            try
            {
                RaiseStatus("Connecting to the order server...");
                var values = Account(userID, password, sellerID, marketPlaceID);
                values.Add("days", days.ToString(CultureInfo.InvariantCulture));
                string xml = Post("orders", values);
                RaiseStatus("Reading orders...");
                // A body that is not an Orders document throws here and ends in the catch.
                var orders = OrdersType.Parse(new StringReader(xml));
                message = string.Format("{0} orders downloaded.", orders.Orders.Count);
                RaiseStatus(message);
                return orders;
            }
            catch (Exception ex)
            {
                message = ServerMessage(ex);
                return null;
            }
        }

        public ConfirmResult ConfirmOrders(ref List<Orders> orders)
        {
            try
            {
                var values = Account(userID, password, sellerID, marketPlaceID);
                // The server gets one line per order in the form "number,tracking", e.g. order 123
                // with tracking T1 gives "123,T1".
                values.Add("orders", string.Join("\n", orders.Select(order => order.OrderNumber + "," + order.TrackingNumber)));

                // The answer lists the accepted order numbers one per line. Splitting on both CR
                // and LF, with empty entries dropped, reads LF and CRLF endings alike.
                var accepted = Post("confirm", values).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Orders missing from the answer, by exact ordinal match, leave the caller's list.
                // For example, sending A and B and getting back "A" keeps only A, which is then
                // marked confirmed. A failure before this line leaves the list untouched.
                orders = orders.Where(o => accepted.Contains(o.OrderNumber)).ToList();
                orders.ForEach(o => o.IsConfirmed = true);
                return new ConfirmResult { IsSuccess = true };
            }
            catch (Exception ex)
            {
                return new ConfirmResult { IsSuccess = false, ErrorMessage = ServerMessage(ex) };
            }
        }

        public bool CheckAccountStatusFromServer(string userID, string password, string sellerID, string marketPlaceID, ref string error)
        {
            try
            {
                // The answer body is ignored, so any non-error response means a valid account. The
                // fields set by SetAccount are not changed.
                Post("account", Account(userID, password, sellerID, marketPlaceID));
                return true;
            }
            catch (Exception ex)
            {
                error = ServerMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// True, with the server's latest version, when it is newer than the running one; a
        /// server that can't be reached finds no new version.
        /// </summary>
        public bool CheckNewVersion(Version currentVersion, ref Version newVersion)
        {
            try
            {
                // The trimmed body must parse as a Version such as "1.2.3"; a malformed one throws
                // into the catch.
                var latest = new Version(Post("version", new NameValueCollection()).Trim());
                if (latest > currentVersion)
                {
                    // newVersion is written only when the server's version is greater; otherwise
                    // the caller's value stays.
                    newVersion = latest;
                    return true;
                }
            }
            catch (Exception ex)
            {
                RaiseStatus(ServerMessage(ex));
            }
            return false;
        }

        /// <summary>
        /// Opens the server's download of the latest version.
        /// </summary>
        public void InstallNewVersion()
        {
            Process.Start(ServerUrl + "download");
        }

        static string ServerUrl
        {
            // The path is appended as is, so the setting needs its trailing slash.
            get { return ConfigurationManager.AppSettings["OrderServerUrl"]; }
        }

        static NameValueCollection Account(string userID, string password, string sellerID, string marketPlaceID)
        {
            return new NameValueCollection { { "user", userID }, { "password", password }, { "seller", sellerID }, { "marketplace", marketPlaceID } };
        }

        static string Post(string path, NameValueCollection values)
        {
            using (var client = new WebClient())
            {
                // An error status makes UploadValues throw WebException, which the callers pass to
                // ServerMessage.
                return Encoding.UTF8.GetString(client.UploadValues(ServerUrl + path, values));
            }
        }

        /// <summary>
        /// The text the server answered a refusal with, else the error's own message.
        /// </summary>
        static string ServerMessage(Exception ex)
        {
            var response = ex is WebException ? ((WebException)ex).Response : null;
            if (response == null)
            {
                return ex.Message;
            }

            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        void RaiseStatus(string status)
        {
            if (evtStatus != null)
            {
                evtStatus(status);
            }
        }
    }
}
