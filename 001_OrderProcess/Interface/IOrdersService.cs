using System;
using System.Collections.Generic;
using Interface.Model;

namespace Interface
{
    /// <summary>
    /// Progress text raised while the order service works.
    /// </summary>
    public delegate void delStatus(string status);

    /// <summary>
    /// The seller's order source and the vendor's account service, as OrderProcess uses them.
    /// </summary>
    public interface IOrdersService
    {
        event delStatus evtStatus;

        void SetAccount(string userID, string password, string sellerID, string marketPlaceID);

        /// <summary>
        /// Orders bought within the last days; null with the reason in message on failure.
        /// </summary>
        OrdersType GetOrders(int days, out string message);

        /// <summary>
        /// Sends each order's tracking number; IsConfirmed is set on the orders the server
        /// accepted, and the list is replaced by those orders.
        /// </summary>
        ConfirmResult ConfirmOrders(ref List<Orders> orders);

        bool CheckAccountStatusFromServer(string userID, string password, string sellerID, string marketPlaceID, ref string error);

        bool CheckNewVersion(Version currentVersion, ref Version newVersion);

        void InstallNewVersion();
    }

    public class ConfirmResult
    {
        public bool IsSuccess { get; set; }

        public string ErrorMessage { get; set; }
    }
}
