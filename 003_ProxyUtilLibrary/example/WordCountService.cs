/*
 * Hosts a one-method SOAP word count service on a loopback HttpListener and pairs it with the
 * client proxy that calls it. The proxy's attributes and the host's hand-built XML must agree on
 * the same namespace and wrapped literal shape, because the host only reads the text element and
 * writes a CountWordsResponse with a CountWordsResult. The constructor starts listening and then
 * starts a background thread that serves one request at a time until GetContext throws
 * HttpListenerException or the listener stops. FreePort is used both for the real host and for an
 * address where nothing listens.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Linq;

namespace ProxyUtilExample
{
    /// <summary>
    /// Client proxy of the one-method word count web service, in the form a web reference
    /// generates.
    /// </summary>
    [WebServiceBinding(Name = "WordCountSoap", Namespace = WordCountHost.ServiceNamespace)]
    public class WordCountProxy : SoapHttpClientProtocol
    {
        /// <summary>
        /// Wrapped literal style puts the argument in a text element inside a CountWords element in
        /// the service namespace, which is the element Serve looks up as Ns + "text"; the
        /// SOAPAction is the namespace followed by the method name.
        /// </summary>
        [SoapDocumentMethod(WordCountHost.ServiceNamespace + "CountWords", RequestNamespace = WordCountHost.ServiceNamespace, ResponseNamespace = WordCountHost.ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int CountWords(string text)
        {
            // Invoke returns the result and any out values as an array; index 0 is the return
            // value, read from CountWordsResult.
            return (int)Invoke("CountWords", new object[] { text })[0];
        }
    }

    /// <summary>
    /// Hosts the word count web service on 127.0.0.1: it reads the SOAP request and answers with
    /// the number of words in its text.
    /// </summary>
    public class WordCountHost : IDisposable
    {
        /// <summary>
        /// A const, so the attributes on the proxy can use it as well as the XNamespace fields
        /// below.
        /// </summary>
        public const string ServiceNamespace = "http://example.local/wordcount/";
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ns = ServiceNamespace;
        readonly HttpListener listener = new HttpListener();

        public string Url { get; private set; }

        public WordCountHost(int port)
        {
            Url = string.Format("http://127.0.0.1:{0}/WordCount.asmx", port);
            // The prefix is the port's root, so every path on the port is served, including
            // /WordCount.asmx.
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            // IsBackground keeps this thread from holding the process open after Main returns.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }

                var request = XDocument.Load(context.Request.InputStream);
                // Single throws unless the request has exactly one text element in the service
                // namespace.
                var text = (string)request.Descendants(Ns + "text").Single();
                // A null separator array splits on any whitespace, and RemoveEmptyEntries drops
                // the gaps: "one  two " gives 2, and an empty text gives 0.
                int count = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
                var response = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XElement(Soap + "Body", new XElement(Ns + "CountWordsResponse", new XElement(Ns + "CountWordsResult", count)))));
                context.Response.ContentType = "text/xml; charset=utf-8";
                // Disposing the writer flushes it and closes the response stream, which completes
                // the HTTP response.
                using (var writer = new StreamWriter(context.Response.OutputStream))
                {
                    response.Save(writer);
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// A port of 127.0.0.1 that nothing listens on now.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is then read back from
            // LocalEndpoint.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            // The port is released before returning, so nothing listens on it until a caller binds
            // it, and another process could take it in between.
            socket.Stop();
            return port;
        }
    }
}
