/*
 * These tests run OrdersService against the order server process that OrderServerFixture starts
 * once for the class, so every test shares that server's accounts, orders and recorded shipments.
 * Each test fetches, converts, confirms or checks versions through the service and compares the
 * results with the orders the fixture wrote. Confirming orders changes what later GetOrders calls
 * return, and the first test asserts nothing about order 111-0000004-0000004, so its checks hold
 * whichever test runs first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GetOrdersLibrary;
using Interface.Model;
using Shipment;
using Xunit;

namespace Tests
{
    public class OrdersServiceTests : IClassFixture<OrderServerFixture>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own service while the
        /// server stays shared.
        /// </summary>
        readonly OrdersService service = new OrdersService();

        public OrdersServiceTests()
        {
            // The account has to be set before GetOrders, and these constants are the one account
            // written to the server's accounts.txt.
            service.SetAccount(OrderServerFixture.User, OrderServerFixture.Password, OrderServerFixture.Seller, OrderServerFixture.Market);
        }

        [Fact]
        public void GetOrders_ReturnsOrdersBoughtWithinDays()
        {
            var statuses = new List<string>();
            service.evtStatus += statuses.Add;
            string message;
            // With a 5-day window, orders bought 1 and 2 days ago come back, and the one bought 10
            // days ago is left out.
            OrdersType orders = service.GetOrders(5, out message);

            var ids = orders.Orders.Select(o => o.OrderID).ToList();
            Assert.Contains("111-0000001-0000001", ids);
            Assert.Contains("111-0000002-0000002", ids);
            Assert.DoesNotContain("111-0000003-0000003", ids);
            Assert.Contains(message, statuses);

            // The program's next step: DazzleXmlWriter.ToOrders (LabelXmlExporter.ToOrders).
            var order = DazzleXmlWriter.ToOrders(orders).Single(o => o.OrderNumber == "111-0000001-0000001");
            Assert.Equal(OrderStatus.New, order.Status);
            Assert.Equal("12 Main St", order.ShipFirstAddress);
            // Empty rather than null because the fixture's order has no AddressLine2, and a new
            // order has no tracking number yet.
            Assert.Equal("", order.ShipSecondAddress);
            Assert.Equal("Springfield", order.ShipCity);
            Assert.Equal("", order.TrackingNumber);
            Assert.Equal(ShippingMethodType.Priority, order.ShippingMethod);
            // The SKUs stay in document order; StandIns.Order sets QuantityOrdered to index + 1,
            // so the second item has quantity 2.
            Assert.Equal(new[] { "BK-12", "BK-3" }, order.OrderItems.Select(i => i.SellerSKU));
            Assert.All(order.OrderItems, i => Assert.Same(order, i.Parent));
            Assert.Equal(2, order.OrderItems[1].Quantity);
            // A null order set converts to an empty sequence instead of throwing.
            Assert.Empty(DazzleXmlWriter.ToOrders(null));
        }

        [Fact]
        public void RefusedAccount_GivesFalseOrNullWithServerMessage()
        {
            string error = "";
            // The server's refusal text comes back through the ref error string.
            Assert.False(service.CheckAccountStatusFromServer(OrderServerFixture.User, "wrong", OrderServerFixture.Seller, OrderServerFixture.Market, ref error));
            Assert.Contains("refused", error);
            Assert.True(service.CheckAccountStatusFromServer(OrderServerFixture.User, OrderServerFixture.Password, OrderServerFixture.Seller, OrderServerFixture.Market, ref error));

            // This account is not in accounts.txt, so GetOrders returns null and gives the refusal
            // as its message.
            service.SetAccount("someone", "pw", "S9", "US");
            string message;
            Assert.Null(service.GetOrders(5, out message));
            Assert.Contains("refused", message);
        }

        [Fact]
        public void ConfirmOrders_SetsIsConfirmedOnEveryAcceptedOrder()
        {
            // The server has no order with this number, so it should be neither confirmed nor kept
            // in the list.
            var unknown = new Orders { OrderNumber = "999-0000000-0000000", TrackingNumber = "9400100000000000000002" };
            var older = new Orders { OrderNumber = "111-0000003-0000003", TrackingNumber = "9400100000000000000003" };
            var recent = new Orders { OrderNumber = "111-0000004-0000004", TrackingNumber = "9400100000000000000004" };
            var orders = new List<Orders> { unknown, older, recent };

            // The list is passed by ref so that afterwards it holds only the accepted orders, in
            // their original order.
            var result = service.ConfirmOrders(ref orders);

            Assert.True(result.IsSuccess);
            Assert.False(unknown.IsConfirmed);
            Assert.True(older.IsConfirmed);
            Assert.True(recent.IsConfirmed);
            Assert.Equal(new[] { older, recent }, orders);
            // The server recorded both tracking numbers, so neither order is sent again.
            string message;
            // A 30-day window also covers the order bought 10 days ago, so its absence comes from
            // confirmation and not from its age.
            var ids = service.GetOrders(30, out message).Orders.Select(o => o.OrderID).ToList();
            Assert.Contains("111-0000001-0000001", ids);
            Assert.DoesNotContain(older.OrderNumber, ids);
            Assert.DoesNotContain(recent.OrderNumber, ids);
        }

        [Fact]
        public void CheckNewVersion_ComparesWithServersLatest()
        {
            Version newVersion = null;
            Assert.True(service.CheckNewVersion(new Version(2, 4), ref newVersion));
            Assert.Equal(new Version(2, 5, 0, 0), newVersion);

            newVersion = null;
            // An equal version gives false and leaves newVersion as it was.
            Assert.False(service.CheckNewVersion(new Version(2, 5, 0, 0), ref newVersion));
            Assert.Null(newVersion);
        }
    }
}
