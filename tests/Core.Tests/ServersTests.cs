/*
 * Exercises the socket and HTTP servers. SocketStringPushServer sends framed strings to each
 * connected client, and SocketBuffer reassembles those frames however the bytes are chunked.
 * PushClient joins the two: it reads the socket into a SocketBuffer and only pulls more bytes
 * while no whole message is waiting. SimpleHttpServer passes each request through its handlers in
 * turn, turns unhandled paths and exceptions into error responses, and logs according to its
 * level. The HTTP test adds a CapturingLogger to the shared Log.Instance, removes it after the
 * server stops, and then checks the entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Core.Networking.Servers;
using Core.Networking.Servers.Entities;
using Core.Tools;
using Xunit;

namespace Core.Tests
{
    public class ServersTests
    {
        [Fact]
        public void PushServerSendsTheInitialAndEachPushedStringToEveryClient()
        {
            int port = TestNetwork.FreePort();
            var server = new SocketStringPushServer(port);
            server.StartServerLoop();
            // The initial string is sent to each client as it connects, including clients that
            // connect later.
            server.PushStringAndSetAsInitial("first ü");
            using (PushClient one = new PushClient(port), two = new PushClient(port))
            {
                Assert.Equal("first ü", one.Next());
                Assert.Equal("first ü", two.Next());

                server.PushString("second");
                Assert.Equal("second", one.Next());
                Assert.Equal("second", two.Next());

                // Closing one client must not stop pushes to the other. The using block closes it
                // again at the end.
                one.Dispose();
                for (int i = 0; i < 3; i++)
                {
                    server.PushString("third " + i);
                    Assert.Equal("third " + i, two.Next());
                }

                using (var late = new PushClient(port))
                {
                    // A late client receives the initial string first, not the strings pushed
                    // since.
                    Assert.Equal("first ü", late.Next());
                }

                server.Stop();
                // Stop closes the connection, so Receive returns 0 and Next returns null.
                Assert.Null(two.Next());
            }
        }

        [Fact]
        public void PushServerStopsWhileItsClientsReset()
        {
            // A reset caught just as Stop closes the socket must not end the process; the race
            // needs a number of rounds to show.
            for (int round = 0; round < 300; round++)
            {
                int port = TestNetwork.FreePort();
                var server = new SocketStringPushServer(port);
                server.StartServerLoop();
                server.PushStringAndSetAsInitial("hi");
                var clients = Enumerable.Range(0, 20).Select(i => new PushClient(port)).ToList();
                clients.ForEach(c => c.Next());
                // A zero linger time makes Close send a reset rather than a normal close, just
                // before the server stops.
                clients.ForEach(c => c.Reset());
                server.Stop();
            }
        }

        [Fact]
        public void SocketBufferReadsMessagesSplitOrTogether()
        {
            // The three frames include an empty message and a long one, fed in uneven chunks, so
            // messages are split across reads and several arrive in one read.
            byte[] stream = Frame("abc").Concat(Frame("")).Concat(Frame(new string('x', 10000))).ToArray();
            var buffer = new SocketBuffer();
            var messages = new List<string>();
            buffer.OnMessageReceived += m => messages.Add(Encoding.UTF8.GetString(m.Data));

            int offset = 0;
            foreach (int size in new[] { 3, 30, 1, 4000, 8000, stream.Length })
            {
                // Each chunk is capped by the buffer's free space and by the bytes left; the last
                // size, stream.Length, takes whatever remains.
                int count = Math.Min(Math.Min(size, buffer.Buffer.Length - buffer.ReadedBytes), stream.Length - offset);
                Array.Copy(stream, offset, buffer.Buffer, buffer.ReadedBytes, count);
                offset += count;
                // Marks the copied bytes as read, so the buffer can raise OnMessageReceived for
                // every frame now complete.
                buffer.AddReadedBytes(count);
            }
            // Confirms that the chunk sizes covered the whole stream, so a missing message cannot
            // come from bytes never fed.
            Assert.Equal(stream.Length, offset);
            Assert.Equal(new[] { "abc", "", new string('x', 10000) }, messages);
        }

        [Fact]
        public void HttpServerAnswersThroughItsHandlersAndLogsByLevel()
        {
            int port = TestNetwork.FreePort();
            // This level also logs request and response bodies, which the checks at the end rely
            // on.
            var server = new SimpleHttpServer(port, HttpServerExtendedLoggingLevel.PacketsDataDetailsIncludingResponseBody);
            var declined = new List<string>();
            // This handler records each URI and returns false, so the request goes on to the next
            // handler.
            server.OnReceivedHttpRequest += (ReceivedHttpRequest request, ref HttpServerResponse response) =>
            {
                declined.Add(request.RawRequestUri);
                return false;
            };
            server.OnReceivedHttpRequest += (ReceivedHttpRequest request, ref HttpServerResponse response) =>
            {
                switch (request.RawRequestUri)
                {
                    case "/echo":
                        response.Status = HttpStatusCode.Created;
                        response.Headers["X-Method"] = request.Method;
                        // A GET has no body, so GetBodyAsString returns the given default.
                        response.DataStream = new MemoryStream(Encoding.UTF8.GetBytes(request.GetBodyAsString("no body")));
                        return true;
                    case "/fail":
                        throw new InvalidOperationException("boom");
                    case "/teapot":
                        // The exception carries a whole response, and its status and phrase are
                        // sent as they are.
                        throw new HttpServerResponseException(new HttpServerResponse { Status = (HttpStatusCode)418, StatusPhrase = "I'm a teapot" });
                }
                // Paths no handler takes, such as /nothing, get a 404 whose text names the path.
                return false;
            };
            var log = new CapturingLogger();
            Log.Instance.AddLogger(log);
            server.StartServerLoop();
            try
            {
                using (var client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port) })
                {
                    HttpResponseMessage get = TestNetwork.Within(() => client.GetAsync("/echo").Result);
                    Assert.Equal(HttpStatusCode.Created, get.StatusCode);
                    Assert.Equal("GET", get.Headers.GetValues("X-Method").Single());
                    Assert.Equal("no body", get.Content.ReadAsStringAsync().Result);

                    HttpResponseMessage post = TestNetwork.Within(() => client.PostAsync("/echo", new StringContent("payload ü")).Result);
                    Assert.Equal("payload ü", post.Content.ReadAsStringAsync().Result);

                    HttpResponseMessage missing = TestNetwork.Within(() => client.GetAsync("/nothing").Result);
                    Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
                    Assert.Equal("NotFound (404) - Requested path: /nothing", missing.Content.ReadAsStringAsync().Result);

                    // An exception in a handler becomes a 500 and an ERROR log entry.
                    HttpResponseMessage fail = TestNetwork.Within(() => client.GetAsync("/fail").Result);
                    Assert.Equal(HttpStatusCode.InternalServerError, fail.StatusCode);
                    Assert.Equal("InternalServerError (500) - Requested path: /fail", fail.Content.ReadAsStringAsync().Result);
                    HttpResponseMessage teapot = TestNetwork.Within(() => client.GetAsync("/teapot").Result);
                    Assert.Equal(418, (int)teapot.StatusCode);
                    Assert.Equal("I'm a teapot", teapot.ReasonPhrase);
                }

                // A raw socket sends text that is not a request line. The server replies 400 and
                // closes the connection, which lets ReadToEnd finish.
                using (var garbage = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = garbage.GetStream();
                    byte[] bytes = Encoding.ASCII.GetBytes("garbage\r\n\r\n");
                    stream.Write(bytes, 0, bytes.Length);
                    string reply = TestNetwork.Within(() => new StreamReader(stream).ReadToEnd());
                    Assert.StartsWith("HTTP/1.1 400 Bad Request\r\n", reply);
                    Assert.EndsWith("\r\n\r\nBadRequest (400) - Requested path is empty", reply);
                }
            }
            finally
            {
                server.Stop();
                Log.Instance.RemoveLogger(log);
            }
            Assert.Contains("/echo", declined);
            // Each request's log entry lists its Accept header, here none, next to the URI.
            Assert.Contains(log.Entries, e => e.Contains("[Accept]: none") && e.Contains("Uri: /echo"));
            Assert.Contains(log.Entries, e => e.StartsWith("DEBUG: Request body: \npayload ü"));
            Assert.Contains(log.Entries, e => e.StartsWith("DEBUG: Response body: \nNotFound (404)"));
            Assert.Contains(log.Entries, e => e.StartsWith("ERROR: General error: boom"));
        }

        private static byte[] Frame(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            // A frame is the SocketMessageHeader for the data's length followed by the UTF-8
            // bytes.
            return new SocketMessageHeader(data.Length, 0).Header.Concat(data).ToArray();
        }

        /// <summary>
        /// A client of the push server that reads its messages through SocketBuffer.
        /// </summary>
        private sealed class PushClient : IDisposable
        {
            private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            private readonly SocketBuffer buffer = new SocketBuffer();
            private readonly ConcurrentQueue<string> messages = new ConcurrentQueue<string>();

            public PushClient(int port)
            {
                // A ten-second receive timeout turns a missing message into a failure instead of a
                // hang.
                socket.ReceiveTimeout = 10000;
                socket.Connect(IPAddress.Loopback, port);
                buffer.OnMessageReceived += m => messages.Enqueue(Encoding.UTF8.GetString(m.Data));
            }

            /// <summary>
            /// The next message, or null when the server closed the connection.
            /// </summary>
            public string Next()
            {
                string message;
                // Messages decoded by an earlier read are returned before the socket is read
                // again.
                while (!messages.TryDequeue(out message))
                {
                    // Reads into the free tail of the buffer, after the bytes it already holds.
                    int count = socket.Receive(buffer.Buffer, buffer.ReadedBytes, buffer.Buffer.Length - buffer.ReadedBytes, SocketFlags.None);
                    if (count == 0)
                    {
                        return null;
                    }
                    buffer.AddReadedBytes(count);
                }
                return message;
            }

            public void Reset()
            {
                socket.LingerState = new LingerOption(true, 0);
                socket.Close();
            }

            public void Dispose()
            {
                socket.Close();
            }
        }
    }
}
