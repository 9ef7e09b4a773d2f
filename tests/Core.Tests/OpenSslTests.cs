/*
 * Runs TLS round trips between the library's client and server contexts on local ports, with
 * certificates made fresh for each test. The constructor writes PEM files into a per-test
 * temporary folder: a self-signed CA; a server, an expired and a client certificate signed by that
 * CA, each with a plain and a password-encrypted key; and a second CA that signs nothing. Echo
 * starts a one-off echo server for each call. The tests cover certificate loading, trust, expiry,
 * client-certificate checks, and the blocking server that hands accepted streams to its caller.
 * Dispose deletes the folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Core.Networking;
using Core.Networking.OpenSsl;
using Core.Networking.OpenSsl.Exceptions;
using Xunit;

namespace Core.Tests
{
    public class OpenSslTests : IDisposable
    {
        /// <summary>
        /// Contains a non-ASCII letter. Issue encrypts with it and the tests decrypt with it, so a
        /// load succeeds only if both sides turn the text into the same bytes.
        /// </summary>
        private const string KeyPassword = "pässword";
        /// <summary>
        /// A new Guid for each instance, and xunit builds one instance per test, so tests never
        /// share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "core-tls-" + Guid.NewGuid().ToString("N"));
        private readonly X509Certificate2 ca;
        private readonly ECDsa caKey;

        public OpenSslTests()
        {
            Directory.CreateDirectory(folder);
            OpenSslInitializer.Instance.InitOpenSsl();
            caKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            ca = MakeCa("Test CA", caKey, "ca");
            // Validity windows are relative to now: server and client run from yesterday to
            // tomorrow, while the expired certificate ended two days ago.
            Issue("server", ca, caKey, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            Issue("expired", ca, caKey, DateTimeOffset.Now.AddDays(-10), DateTimeOffset.Now.AddDays(-2));
            Issue("client", ca, caKey, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // Its key is dropped and only its certificate is written, so a client that trusts it
            // can verify no certificate these tests serve.
            MakeCa("Other CA", ECDsa.Create(ECCurve.NamedCurves.nistP256), "other");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void EchoServerAnswersAVerifiedClientAndTheBlockingServerHandsOutTheStream()
        {
            using (var server = new OpenSslServerContext())
            using (var client = ClientContext("ca"))
            {
                Assert.True(server.LoadCertificate(File("server.crt"), File("server.key")));
                // Here the client trusts ca.crt loaded as a file. The trusting context below gets
                // the same CA as bytes instead.
                Assert.Equal("hello", Echo(server, client, "hello"));
                using (var trusting = new OpenSslClientContext())
                {
                    Assert.True(trusting.AddTrustedCaCert(System.IO.File.ReadAllBytes(File("ca.crt"))));
                    Assert.Equal("trusted", Echo(server, trusting, "trusted"));
                }

                int port = TestNetwork.FreePort();
                var blockingServer = new OpenSslBlockingServer(server, port);
                blockingServer.StartServerLoop();
                try
                {
                    using (var stream = new OpenSslStream("127.0.0.1", port.ToString(CultureInfo.InvariantCulture), client))
                    {
                        // Sent before the server side calls GetConnection, so the data waits on
                        // the connection until the accepted stream reads it.
                        Write(stream, "ping");
                        using (NetStreamBase accepted = TestNetwork.Within(() => blockingServer.GetConnection()))
                        {
                            Assert.True(accepted.SetReceiveTimeout(5000));
                            Assert.Equal("ping", Read(accepted, 4));
                            // Runs a full collection, with finalizers, in the middle of the
                            // exchange. The write and read after it show that the accepted stream
                            // and its connection survive this.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            Write(accepted, "pong");
                            Assert.Equal("pong", Read(stream, 4));
                        }
                    }

                    // Disposing the server's stream closes the connection, seen under TLS.
                    using (var tcp = new TcpClient("127.0.0.1", port))
                    using (var tls = new SslStream(tcp.GetStream(), false, (sender, certificate, chain, errors) => true))
                    {
                        // The callback accepts any certificate, whatever the name, so the plain
                        // .NET client connects without trusting the test CA.
                        tls.AuthenticateAsClient("localhost");
                        TestNetwork.Within(() => blockingServer.GetConnection()).Dispose();
                        // Read returning 0 means the TLS stream ended. Poll waits up to 5,000,000
                        // microseconds (5 s), and Receive returning 0 shows that the TCP
                        // connection itself was closed.
                        Assert.Equal(0, tls.Read(new byte[1], 0, 1));
                        Assert.True(tcp.Client.Poll(5000000, SelectMode.SelectRead));
                        Assert.Equal(0, tcp.Client.Receive(new byte[1]));
                    }
                }
                finally
                {
                    blockingServer.Stop();
                }
            }
        }

        [Fact]
        public void ServerContextLoadsPemBytesAndEncryptedKeysBothWays()
        {
            using (var fromBytes = new OpenSslServerContext())
            using (var withPassword = new OpenSslServerContext())
            using (var passwordFirst = new OpenSslServerContext())
            using (var wrongPassword = new OpenSslServerContext())
            using (var client = ClientContext("ca"))
            {
                Assert.True(fromBytes.LoadCertificate(System.IO.File.ReadAllBytes(File("server.crt")), System.IO.File.ReadAllBytes(File("server.key"))));
                Assert.Equal("bytes", Echo(fromBytes, client, "bytes"));

                Assert.True(withPassword.LoadCertificateWithPassword(File("server.crt"), File("server.enc.key"), KeyPassword));
                Assert.Equal("file", Echo(withPassword, client, "file"));

                // With the password set first, the plain LoadCertificate can decrypt the encrypted
                // key from memory.
                passwordFirst.SetPrivateKeyPassword(KeyPassword);
                Assert.True(passwordFirst.LoadCertificate(System.IO.File.ReadAllBytes(File("server.crt")), System.IO.File.ReadAllBytes(File("server.enc.key"))));
                Assert.Equal("memory", Echo(passwordFirst, client, "memory"));

                // A wrong password makes the load return false rather than throw.
                Assert.False(wrongPassword.LoadCertificateWithPassword(File("server.crt"), File("server.enc.key"), "wrong"));
            }
        }

        [Fact]
        public void PeerCertificateAndAlertFailuresRaiseTheirExceptions()
        {
            using (var server = new OpenSslServerContext())
            using (var expiredServer = new OpenSslServerContext())
            using (var otherCaClient = ClientContext("other"))
            using (var client = ClientContext("ca"))
            using (var clientWithCertificate = ClientContext("ca"))
            {
                server.LoadCertificate(File("server.crt"), File("server.key"));
                // This client trusts only the other CA, so verification of the server's
                // certificate fails.
                Assert.Throws<InvalidPeerCertifcateException>(() => Echo(server, otherCaClient, "x"));

                expiredServer.LoadCertificate(File("expired.crt"), File("expired.key"));
                var expired = Assert.Throws<InvalidPeerCertifcateException>(() => Echo(expiredServer, client, "x"));
                // The fail reason separates expiry from an untrusted issuer.
                Assert.Equal(VerifyPeerCertifacteFailReason.CertificateHasExpired, expired.VerifyFailReason);

                // From here on the server requires a client certificate signed by ca.crt. A client
                // without one fails the handshake with an alert, while one holding client.crt
                // passes.
                server.EnableClientCertificateCheck(File("ca.crt"));
                Assert.Throws<OpenSslAlertException>(() => Echo(server, client, "x"));
                Assert.True(clientWithCertificate.LoadCertificate(File("client.crt"), File("client.key")));
                Assert.Equal("signed", Echo(server, clientWithCertificate, "signed"));

                // A client refused in the handshake is not handed out; the next one is.
                int port = TestNetwork.FreePort();
                string portText = port.ToString(CultureInfo.InvariantCulture);
                var blockingServer = new OpenSslBlockingServer(server, port);
                blockingServer.StartServerLoop();
                try
                {
                    // The OpenSslStream constructor itself throws, so the handshake is complete,
                    // or has failed, before the constructor returns.
                    Assert.Throws<OpenSslAlertException>(() => new OpenSslStream("127.0.0.1", portText, client));
                    using (var stream = new OpenSslStream("127.0.0.1", portText, clientWithCertificate))
                    {
                        Write(stream, "next");
                        using (NetStreamBase accepted = TestNetwork.Within(() => blockingServer.GetConnection()))
                        {
                            Assert.Equal("next", Read(accepted, 4));
                        }
                    }
                }
                finally
                {
                    blockingServer.Stop();
                }
            }
        }

        /// <summary>
        /// Each call listens on a new port with its own server, so one failed handshake cannot
        /// disturb the next call.
        /// </summary>
        private string Echo(OpenSslServerContext serverContext, OpenSslClientContext clientContext, string text)
        {
            int port = TestNetwork.FreePort();
            var server = new DummyOpenSslServer(serverContext, port, stream =>
            {
                using (stream)
                {
                    var buffer = new byte[256];
                    int count;
                    // Echoes each chunk as it arrives and flushes it, until the client closes and
                    // Read returns 0.
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        stream.Write(buffer, 0, count);
                        stream.Flush();
                    }
                }
            });
            server.StartServerLoop();
            try
            {
                return TestNetwork.Within(() =>
                {
                    using (var stream = new OpenSslStream("127.0.0.1", port.ToString(CultureInfo.InvariantCulture), clientContext))
                    {
                        Write(stream, text);
                        // Reads the UTF-8 byte count of the text, not its character count, so
                        // multi-byte text is read whole.
                        return Read(stream, Encoding.UTF8.GetByteCount(text));
                    }
                });
            }
            catch (AggregateException e)
            {
                // Within reports failures wrapped in AggregateException. Rethrowing the inner
                // exception lets Assert.Throws, which matches the exact type, see the library's
                // exception.
                throw e.InnerException;
            }
            finally
            {
                server.Stop();
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private static string Read(Stream stream, int length)
        {
            var buffer = new byte[length];
            int read = 0;
            int count;
            // Stream.Read may return fewer bytes than asked for, so this loops. On 0, the end of
            // the stream, it returns what it has, so a short reply fails the assert instead of
            // hanging. For "hello" arriving as 2 then 3 bytes, read goes 0, 2, 5.
            while (read < length && (count = stream.Read(buffer, read, length - read)) > 0)
            {
                read += count;
            }
            return Encoding.UTF8.GetString(buffer, 0, read);
        }

        private OpenSslClientContext ClientContext(string caName)
        {
            var client = new OpenSslClientContext();
            // Trust is limited to the named CA file and server verification is on, so "ca" accepts
            // server.crt and "other" refuses it.
            Assert.True(client.LoadVerifyLocationFile(File(caName + ".crt")));
            client.SetVerifyServerCert(true);
            return client;
        }

        private string File(string name)
        {
            return Path.Combine(folder, name);
        }

        private X509Certificate2 MakeCa(string name, ECDsa key, string fileName)
        {
            var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256);
            // Marks the certificate as a CA with no path-length limit, as a critical extension.
            // Together with the key usage below, this lets it sign the issued certificates.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            // Valid from 30 days ago to 30 days ahead, a span that covers the window of every
            // certificate it signs, including the expired one.
            X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-30), DateTimeOffset.Now.AddDays(30));
            System.IO.File.WriteAllText(File(fileName + ".crt"), certificate.ExportCertificatePem());
            return certificate;
        }

        private void Issue(string name, X509Certificate2 issuer, ECDsa issuerKey, DateTimeOffset notBefore, DateTimeOffset notAfter)
        {
            ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
            var generator = X509SignatureGenerator.CreateForECDsa(issuerKey);
            // The 16 bytes of a new Guid give each certificate its own serial number.
            byte[] serial = Guid.NewGuid().ToByteArray();
            X509Certificate2 certificate = request.Create(issuer.SubjectName, generator, notBefore, notAfter, serial);
            System.IO.File.WriteAllText(File(name + ".crt"), certificate.ExportCertificatePem());
            System.IO.File.WriteAllText(File(name + ".key"), key.ExportPkcs8PrivateKeyPem());
            // Encrypted PKCS#8 under KeyPassword, using AES-256-CBC, SHA-256 and 10000 iterations.
            System.IO.File.WriteAllText(File(name + ".enc.key"), key.ExportEncryptedPkcs8PrivateKeyPem(KeyPassword,
                new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 10000)));
        }
    }
}
