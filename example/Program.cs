/*
 * Runs one small scenario for each library. It builds a two-language text and a text with a bound
 * amount, then reads compressed access-rights XML into a manager and asks it for two rights. Last,
 * it serves a one-method REST interface over local HTTP and calls it through a generated client.
 * Each step prints its result to the console, and the server is stopped even if the call fails.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Core.AccessRights;
using Core.Networking.Rest;
using Core.Networking.Servers;
using Core.Resources;

namespace Core.Example
{
    [RestService(Name = "greeter")]
    public interface IGreeter
    {
        [RestGetMethod(Path = "hello/{name}")]
        string Hello([RestRouteFixedParam] string name);
    }

    public class Greeter : IGreeter
    {
        public string Hello(string name)
        {
            return "Hello, " + name + "!";
        }
    }

    /// <summary>
    /// A right needs only an id and a description. Rules are matched to it by Id, so the two ids
    /// asked for below pick the allow and the deny entries of the XML.
    /// </summary>
    public class Right : IAccessRight
    {
        public Right(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }

        public IMultiLangString Description
        {
            get { return new NonTranslatableString(Id); }
        }
    }

    /// <summary>
    /// Uses each of the three libraries once, as a caller would, and prints what it gets.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Core.Resources: one text in two languages, and one with a bound parameter.
            var english = new CultureInfo("en-GB");
            var german = new CultureInfo("de-DE");
            MultiLangString greeting = MultiLangString.Builder().Add(english, "Good morning").Add(german, "Guten Morgen").Create();
            Console.WriteLine("en-GB: " + greeting.GetText(english));
            Console.WriteLine("de-DE: " + greeting.GetText(german));
            IMultiLangString total = MultiLangString.Builder().Add(english, "Total: {0:N2}").Add(german, "Summe: {0:N2}").Create().BindParameters(1234.5m);
            Console.WriteLine("de-DE: " + total.GetText(german));

            // Core.AccessRights: rules as the server sends them, Base64 of gzip of the XML.
            const string rules = "<UserRights>"
                + "<AccessRight id='Sales.View'><Verifier id='AllowVerifier'/></AccessRight>"
                + "<AccessRight id='Sales.Delete'><Verifier id='DenyVerifier'/></AccessRight>"
                + "</UserRights>";
            AccessRightsParsingResult parsing;
            // The second argument is the clearance level used for rights that have no rule. Both
            // rights asked for below have rules, so it plays no part here.
            var manager = new SimpleAccessRightsManager(AccessRightsParser.ReadCompressedXml(Compress(rules), out parsing), 0);
            Console.WriteLine("Rules read: " + parsing);
            foreach (string id in new[] { "Sales.View", "Sales.Delete" })
            {
                try
                {
                    // Refusal is signalled only by SecurityException, so the next line runs just
                    // for a granted right and the return value is not needed.
                    manager.HasRight(new Right(id));
                    Console.WriteLine(id + ": granted");
                }
                catch (SecurityException e)
                {
                    Console.WriteLine(id + ": refused (" + e.Message + ")");
                }
            }

            // Core.Networking: a REST service served over HTTP on 127.0.0.1 and called through a proxy.
            int port = FreePort();
            var repository = new RestServiceRepository();
            repository.RegisterService<IGreeter>(() => new Greeter());
            var server = new SimpleHttpServer(port, HttpServerExtendedLoggingLevel.None);
            // The pattern is anchored at the start of the path, so only requests under /api/ reach
            // the REST handler. The client below uses the same /api base.
            server.OnReceivedHttpRequest += new RestHttpRequestHandler("^/api/", repository).ReceivedHttpRequest;
            server.StartServerLoop();
            try
            {
                IGreeter greeter = new RestServiceClientCreator().Create<IGreeter>("http://127.0.0.1:" + port + "/api");
                Console.WriteLine("REST: " + greeter.Hello("Ann"));
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// Produces the form the parser reads: UTF-8 bytes, then gzip, then Base64.
        /// </summary>
        private static string Compress(string xml)
        {
            using (var memory = new MemoryStream())
            {
                // Disposing the gzip stream writes its last block and footer, so ToArray must come
                // after this block or the archive is cut short.
                using (var gzip = new GZipStream(memory, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(xml);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(memory.ToArray());
            }
        }

        /// <summary>
        /// Binding port 0 makes the OS pick an unused port. The listener is stopped at once so that
        /// the HTTP server can bind that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
