/*
 * Runs the REST layer end to end over loopback HTTP. IShopService declares its routes, query and
 * body parameters with attributes, and ShopService implements it. RestServer registers the service
 * in a RestServiceRepository behind a SimpleHttpServer whose handler takes paths under /api/.
 * Clients are proxies built from an interface by RestServiceClientCreator, so each call sends its
 * arguments through that handler to a ShopService made by the registered factory, and comes back
 * as a result, a RestServiceException or a WebException. CheckingObserver records each server
 * call, the request encoding and the JWT claims, and rejects tokens with a bad signature. xUnit
 * shares one RestServer across the test class, so the tests take a count before their own calls
 * and read only the entries added after it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Core.Networking.Rest;
using Core.Networking.Rest.Security;
using Core.Networking.Servers;
using Core.Networking.Servers.Entities;
using Core.Types;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Core.Tests
{
    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Holds Decimal2 amounts, one of them nullable, to show how the JSON decimal format writes a
    /// number and a null.
    /// </summary>
    public class Priced
    {
        public Decimal2 Amount { get; set; }
        public Decimal2? Discount { get; set; }
    }

    /// <summary>
    /// The name is the service's URL segment, so calls go to /api/shop.
    /// </summary>
    [RestService(Name = "shop")]
    public interface IShopService
    {
        [RestGetMethod(Path = "items/{id}")]
        Item GetItem([RestRouteFixedParam] int id, [RestQueryParam(Name = "lang")] string language, int count = 1);

        [RestPostMethod(Path = "items")]
        Item AddItem([RestBodyParam] Item item);

        [RestPutMethod(Path = "items/{id}")]
        Item Rename([RestRouteFixedParam] int id, [RestBodyParam] string name);

        [RestDeleteMethod(Path = "items/{id}")]
        void Remove([RestRouteFixedParam] int id);

        /// <summary>
        /// This method forces XML for both request and response; the others use JSON.
        /// </summary>
        [RestPostMethod(Path = "xml", RequestFormat = WebMessageFormat.ForceXml, ResponseFormat = WebMessageFormat.ForceXml)]
        Item EchoXml([RestBodyParam] Item item);

        [RestPostMethod(Path = "double")]
        Decimal2 Double([RestBodyParam] Decimal2 value);

        /// <summary>
        /// LegacyAsStringValue writes Decimal2 values as JSON strings such as "12.50"; NumericPrice
        /// below writes them as numbers.
        /// </summary>
        [RestGetMethod(Path = "price", JsonDecimalFormat = JsonDecimalFormat.LegacyAsStringValue)]
        Priced Price(Decimal2 amount);

        [RestGetMethod(Path = "price/numeric")]
        Priced NumericPrice(Decimal2 amount);

        /// <summary>
        /// These methods have no Path, so their URL segment is the method name, as the observer's
        /// entry for Missing shows.
        /// </summary>
        [RestGetMethod]
        byte[] Bytes();

        [RestGetMethod]
        string Missing();

        [RestGetMethod]
        string Slow();
    }

    /// <summary>
    /// A client-only interface under the same service name. Unknown has no server method, and
    /// GetItem sends text where the server expects an int, so the server answers both calls with
    /// 400.
    /// </summary>
    [RestService(Name = "shop")]
    public interface IShopClientWithMore
    {
        [RestGetMethod(Path = "nothing/here")]
        string Unknown();

        [RestGetMethod(Path = "items/{id}")]
        Item GetItem([RestRouteFixedParam] string id);
    }

    public class ShopService : IShopService
    {
        /// <summary>
        /// Static, because instances come from the factory given to the repository; the test looks
        /// up removed ids here.
        /// </summary>
        public static readonly ConcurrentQueue<int> Removed = new ConcurrentQueue<int>();

        public Item GetItem(int id, string language, int count)
        {
            return new Item { Id = id, Name = language + " x" + count };
        }

        public Item AddItem(Item item)
        {
            return new Item { Id = item.Id + 1, Name = item.Name + " added" };
        }

        public Item Rename(int id, string name)
        {
            return new Item { Id = id, Name = name };
        }

        public void Remove(int id)
        {
            Removed.Enqueue(id);
        }

        public Item EchoXml(Item item)
        {
            // This exception reaches the client as a RestServiceException with status 500 and this
            // message.
            if (item.Id < 0) throw new InvalidOperationException("Negative id");
            return new Item { Id = item.Id * 2, Name = item.Name };
        }

        public Decimal2 Double(Decimal2 value)
        {
            return (Decimal2)(value * 2);
        }

        public Priced Price(Decimal2 amount)
        {
            return new Priced { Amount = amount };
        }

        public Priced NumericPrice(Decimal2 amount)
        {
            return new Priced { Amount = amount };
        }

        public byte[] Bytes()
        {
            return new byte[] { 0, 1, 2, 255 };
        }

        public string Missing()
        {
            // The status given here travels to the client, so the proxy throws with 404 and this
            // message.
            throw new RestServiceException("No such thing", HttpStatusCode.NotFound);
        }

        public string Slow()
        {
            // Sleeps two seconds, longer than the impatient client's Timeout of 300, so that
            // client fails with a WebException.
            Thread.Sleep(2000);
            return "late";
        }
    }

    /// <summary>
    /// Records each call and checks a bearer token when there is one: a bad HS256 signature is
    /// answered with 401.
    /// </summary>
    public class CheckingObserver : IServerCallObserver
    {
        /// <summary>
        /// Shared with the JWT test, whose valid client signs with this value.
        /// </summary>
        public const string Secret = "a secret of the test";
        public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<JObject> Claims = new ConcurrentQueue<JObject>();
        /// <summary>
        /// Holds the Content-Encoding of each request, or none, so the tests can tell which calls
        /// were compressed.
        /// </summary>
        public readonly ConcurrentQueue<string> Encodings = new ConcurrentQueue<string>();

        public void BeforeCall(string urlServiceName, string urlMethodName, ReceivedHttpRequest receivedHttpRequest)
        {
            Calls.Enqueue("before " + urlServiceName + " " + urlMethodName);
            string encoding;
            Encodings.Enqueue(receivedHttpRequest.Headers.TryGetValue("Content-Encoding", out encoding) ? encoding : "none");
            string authorization;
            if (!receivedHttpRequest.Headers.TryGetValue("Authorization", out authorization))
            {
                return;
            }
            // The token is header.payload.signature in base64url, and the signature is computed
            // again over the first two parts.
            string[] parts = authorization.Substring("Bearer ".Length).Split('.');
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Secret)))
            {
                byte[] signature = hmac.ComputeHash(Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]));
                // A signature mismatch or an alg other than HS256 is answered with 401, and no
                // claims are recorded.
                if (Base64Url(signature) != parts[2] || Decode(parts[0])["alg"].ToString() != "HS256")
                {
                    throw new RestServiceException("Bad token", HttpStatusCode.Unauthorized);
                }
            }
            Claims.Enqueue(Decode(parts[1]));
        }

        public void AfterCall(string urlServiceName, string urlMethodName, object result, HttpServerResponse httpResponse)
        {
            Calls.Enqueue("after " + urlServiceName + " " + urlMethodName + " " + (int)httpResponse.Status);
        }

        private static JObject Decode(string part)
        {
            string base64 = part.Replace('-', '+').Replace('_', '/');
            // Base64url drops its padding, and this restores it to a multiple of four. A part of
            // 22 characters gets (4 - 22 % 4) % 4 = 2 '=' signs; a part of 24 gets none.
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='))));
        }

        private static string Base64Url(byte[] bytes)
        {
            // Standard base64 without padding, with + and / replaced, to compare against the
            // token's signature part.
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }

    public sealed class RestServer : IDisposable
    {
        public readonly CheckingObserver Observer = new CheckingObserver();
        public readonly string Uri;
        private readonly SimpleHttpServer server;

        public RestServer()
        {
            int port = TestNetwork.FreePort();
            // The base URI ends in /api, so the paths the client builds match the handler's ^/api/
            // pattern.
            Uri = "http://127.0.0.1:" + port + "/api";
            var repository = new RestServiceRepository();
            // The observer is attached at registration, so it sees every call to this service,
            // whether it succeeds or fails.
            repository.RegisterService<IShopService>(() => new ShopService(), Observer);
            server = new SimpleHttpServer(port, HttpServerExtendedLoggingLevel.None);
            // The REST handler is attached before the loop starts, so the first request already
            // finds it.
            server.OnReceivedHttpRequest += new RestHttpRequestHandler("^/api/", repository).ReceivedHttpRequest;
            server.StartServerLoop();
        }

        public void Dispose()
        {
            server.Stop();
        }
    }

    /// <summary>
    /// One RestServer is shared by all tests here, along with its observer queues.
    /// </summary>
    public class RestTests : IClassFixture<RestServer>
    {
        private readonly RestServer server;
        private readonly IShopService shop;

        public RestTests(RestServer server)
        {
            this.server = server;
            shop = new RestServiceClientCreator().Create<IShopService>(server.Uri);
        }

        [Fact]
        public void ProxyCallsGoOverHttpToTheRegisteredService()
        {
            Item item = shop.GetItem(7, "de", 3);
            Assert.Equal(7, item.Id);
            Assert.Equal("de x3", item.Name);
            // Spaces, a slash, & and = in the query value come back intact, so they are escaped on
            // the way; count takes its default of 1.
            Assert.Equal("a b/c&d=e x1", shop.GetItem(8, "a b/c&d=e").Name);

            Assert.Equal("pen added", shop.AddItem(new Item { Id = 1, Name = "pen" }).Name);
            Assert.Equal("ink ü", shop.Rename(4, "ink ü").Name);
            shop.Remove(42);
            // Removed is static, so this also sees ids removed by other tests; Contains checks
            // only for 42.
            Assert.Contains(42, ShopService.Removed);
            Item xml = shop.EchoXml(new Item { Id = 21, Name = "<xml>" });
            Assert.Equal(42, xml.Id);
            Assert.Equal("<xml>", xml.Name);
            Assert.Equal((Decimal2)2.5m, shop.Double((Decimal2)1.25m));
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, shop.Bytes());

            Assert.Equal((Decimal2)12.5m, shop.Price((Decimal2)12.5m).Amount);
            // Reads the raw body with HttpClient to see the wire form: the legacy format sends
            // Amount as the string "12.50".
            string raw = TestNetwork.Within(() => new HttpClient().GetStringAsync(server.Uri + "/shop/price?amount=12.5").Result);
            Assert.Contains("\"Amount\":\"12.50\"", raw);
            Assert.Equal((Decimal2)0.5m, shop.NumericPrice((Decimal2)0.5m).Amount);
            raw = TestNetwork.Within(() => new HttpClient().GetStringAsync(server.Uri + "/shop/price/numeric?amount=12.5").Result);
            // The numeric format writes 12.5 as 12.50 with two decimals, and the unset Discount as
            // null.
            Assert.Equal("{\"Amount\":12.50,\"Discount\":null}", raw);

            // A second proxy compresses its requests with gzip, and the server still decodes the
            // body.
            var gzipParams = new RestServiceClientCreatorParams { Compression = CompressionAlgorithm.Gzip };
            var gzipShop = new RestServiceClientCreator().Create<IShopService>(server.Uri, gzipParams);
            Assert.Equal("zip added", gzipShop.AddItem(new Item { Name = "zip" }).Name);
        }

        [Fact]
        public void FailuresArriveAsRestServiceExceptionsOrWebExceptions()
        {
            RestServiceException missing = Assert.Throws<RestServiceException>(() => shop.Missing());
            Assert.Equal(HttpStatusCode.NotFound, missing.HttpStatusCode);
            Assert.Equal("No such thing", missing.Message);

            var more = new RestServiceClientCreator().Create<IShopClientWithMore>(server.Uri);
            RestServiceException unknown = Assert.Throws<RestServiceException>(() => more.Unknown());
            Assert.Equal(HttpStatusCode.BadRequest, unknown.HttpStatusCode);
            Assert.Equal("Method not found or wrong parameters", unknown.Message);
            // A non-numeric id for the int route segment is also answered with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Assert.Throws<RestServiceException>(() => more.GetItem("seven")).HttpStatusCode);

            // Even through the XML format, the server's exception message and status 500 reach the
            // client.
            RestServiceException xmlFailure = Assert.Throws<RestServiceException>(() => shop.EchoXml(new Item { Id = -1 }));
            Assert.Equal(HttpStatusCode.InternalServerError, xmlFailure.HttpStatusCode);
            Assert.Equal("Negative id", xmlFailure.Message);

            var impatient = new RestServiceClientCreator().Create<IShopService>(server.Uri, new RestServiceClientCreatorParams { Timeout = 300 });
            Assert.Throws<WebException>(() => impatient.Slow());
        }

        [Fact]
        public void TemplateTurnsCallsIntoResultsAndNextCallParametersApplyOnce()
        {
            Item item;
            // Execute runs the call, puts its return value into item and reports success in the
            // returned Result.
            Assert.True(RestServiceClientTemplate.Execute(() => shop.GetItem(1, "x"), out item, c => { }).Success);
            Assert.Equal("x x1", item.Name);

            RestServiceClientTemplate.Result handled = null;
            RestServiceClientTemplate.Result result = RestServiceClientTemplate.Execute(() => shop.Missing(),
                c => c.OnHttpErrorStatusCode(HttpStatusCode.NotFound, r => handled = r));
            Assert.Equal(RestServiceClientTemplate.Result.CallResult.RestServiceException, result.Value);
            Assert.Same(result, handled);
            Assert.Equal("No such thing", result.ErrorMessage);

            // This proxy points at a port where no server was started, so the call ends as a
            // WebException result.
            var nowhere = new RestServiceClientCreator().Create<IShopService>("http://127.0.0.1:" + TestNetwork.FreePort() + "/api");
            Assert.Equal(RestServiceClientTemplate.Result.CallResult.WebException, RestServiceClientTemplate.Execute(() => nowhere.Bytes()).Value);

            // The change covers only the next call: the first AddItem is sent with gzip and the
            // second without, as the encodings show.
            RestServiceClientNextCallParamsContext.ChangeParametersForNextCall((type, method, parameters) => parameters.Compression = CompressionAlgorithm.Gzip);
            int before = server.Observer.Encodings.Count;
            shop.AddItem(new Item { Name = "a" });
            shop.AddItem(new Item { Name = "b" });
            Assert.Equal(new[] { "gzip", "none" }, server.Observer.Encodings.Skip(before).ToArray());
        }

        [Fact]
        public void JwtObserverSignsEachCallWithTheConfiguredClaims()
        {
            // user is a fixed claim, method is computed for each call from the service, method and
            // request, and exp comes from ExpiryTime.
            var config = JWTConfigBuilder.Create(CheckingObserver.Secret)
                .AddClaim("user", "ann")
                .AddClaim("method", (service, method, request) => method)
                .AddTokenValidityClaims(new JWTConfigBuilder.TokenValidityTimes { ExpiryTime = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc) })
                .Build();
            // The JWT observer is given to the proxy, so it adds the token to each of its
            // requests.
            var signed = new RestServiceClientCreator().Create<IShopService>(server.Uri, AppendJWTToRequestClientCallObserver.Create(config));

            int before = server.Observer.Claims.Count;
            Assert.Equal(3, signed.GetItem(3, "en").Id);
            JObject claims = server.Observer.Claims.Skip(before).Single();
            Assert.Equal("ann", (string)claims["user"]);
            // The method claim is the method's path template, not the filled-in URL.
            Assert.Equal("items/{id}", (string)claims["method"]);
            // exp is the configured ExpiryTime in Unix seconds.
            Assert.Equal(1893456000, (int)claims["exp"]);

            // Signed with a different secret, so the server's recomputed signature does not match
            // and the call fails with 401.
            var forged = new RestServiceClientCreator().Create<IShopService>(server.Uri,
                AppendJWTToRequestClientCallObserver.Create(JWTConfigBuilder.Create("another secret").Build()));
            Assert.Equal(HttpStatusCode.Unauthorized, Assert.Throws<RestServiceException>(() => forged.Bytes()).HttpStatusCode);
        }

        [Fact]
        public void ServerObserverSeesEachCallBeforeAndAfter()
        {
            shop.Remove(5);
            Assert.Throws<RestServiceException>(() => shop.Missing());
            string[] recorded = server.Observer.Calls.ToArray();
            // Remove is logged under its path template items/{id}, and its after entry carries
            // status 200. Missing still gets an after entry, with 404, once it has thrown.
            Assert.Contains("before shop items/{id}", recorded);
            Assert.Contains("after shop items/{id} 200", recorded);
            Assert.Contains("after shop Missing 404", recorded);
        }
    }
}
