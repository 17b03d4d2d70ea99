// Stand-in for the order server that OrderProcess's OrdersService talks to: the seller's order
// source and the vendor's account service, on 127.0.0.1. It works from the files given at its
// start: an account list (one "user|password|seller|marketplace" line each) and an orders file
// (an Orders root with Order elements, as OrdersType.Load reads them).
//
//   OrderServer.exe PORT ACCOUNTS_FILE ORDERS_FILE LATEST_VERSION
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace OrderServer
{
    class Program
    {
        static string[] accounts;
        static string ordersFile;
        static string latestVersion;

        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: OrderServer PORT ACCOUNTS_FILE ORDERS_FILE LATEST_VERSION");
                return 1;
            }

            accounts = File.ReadAllLines(args[1]).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            ordersFile = args[2];
            latestVersion = args[3];

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", args[0]));
            listener.Start();
            Console.WriteLine("Order server listening on http://127.0.0.1:{0}/", args[0]);
            while (true)
            {
                var context = listener.GetContext();
                int status = 200;
                string answer;
                try
                {
                    answer = Answer(context.Request, ref status);
                }
                catch (Exception ex)
                {
                    status = 500;
                    answer = ex.Message;
                }

                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, status);
            }
        }

        static string Answer(HttpListenerRequest request, ref int status)
        {
            NameValueCollection form;
            using (var reader = new StreamReader(request.InputStream))
            {
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            }

            string path = request.Url.AbsolutePath.Trim('/');
            if (path == "version")
            {
                return latestVersion;
            }

            string account = string.Join("|", form["user"], form["password"], form["seller"], form["marketplace"]);
            if (!accounts.Contains(account))
            {
                status = 403;
                return "The account was refused: user id, password, seller id or marketplace is wrong.";
            }

            switch (path)
            {
                case "account":
                    return "OK";
                case "orders":
                    return Orders(int.Parse(form["days"]));
                case "confirm":
                    return Confirm((form["orders"] ?? "").Split('\n'));
                default:
                    status = 404;
                    return "Not found: " + path;
            }
        }

        /// <summary>
        /// Orders bought within the last days that were not confirmed yet.
        /// </summary>
        static string Orders(int days)
        {
            var since = DateTime.Now.AddDays(-days);
            var orders = XDocument.Load(ordersFile).Root.Elements("Order")
                .Where(o => XmlConvert.ToDateTime((string)o.Element("PurchaseDate"), XmlDateTimeSerializationMode.Local) >= since && string.IsNullOrEmpty((string)o.Element("TrackingNumber")));
            return new XDocument(new XElement("Orders", orders)).ToString();
        }

        /// <summary>
        /// Records each "orderId,trackingNumber" line of a known, unconfirmed order in the orders file
        /// and answers the accepted order ids, one a line.
        /// </summary>
        static string Confirm(string[] confirmations)
        {
            var doc = XDocument.Load(ordersFile);
            var accepted = new StringBuilder();
            foreach (var parts in confirmations.Select(c => c.Split(',')))
            {
                var order = doc.Root.Elements("Order").FirstOrDefault(o => (string)o.Element("OrderID") == parts[0]);
                if (order != null && parts.Length > 1 && parts[1].Length > 0 && string.IsNullOrEmpty((string)order.Element("TrackingNumber")))
                {
                    order.SetElementValue("TrackingNumber", parts[1]);
                    order.SetElementValue("OrderStatus", "Shipped");
                    accepted.AppendLine(parts[0]);
                }
            }

            doc.Save(ordersFile);
            return accepted.ToString();
        }
    }
}
