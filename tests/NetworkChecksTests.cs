using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using CSWinDiag;
using Xunit;

namespace CSWinDiag.Tests
{
    public class NetworkChecksTests
    {
        // A self-signed certificate for localhost, made with openssl for this test's own server.
        static X509Certificate2 MakeLocalhostCertificate()
        {
            string folder = TestFolders.UseNewFolder();
            // The key is exported with an empty password, matching the "" passed when loading the
            // file below.
            Process openssl = Process.Start(new ProcessStartInfo("sh", "-c \"openssl req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=localhost -days 2"
                + " && openssl pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1\"")
                { WorkingDirectory = folder, UseShellExecute = false });
            // Waits so cert.pfx exists before it is loaded.
            openssl.WaitForExit();
            return new X509Certificate2(Path.Combine(folder, "cert.pfx"), "");
        }

        [Fact]
        public async Task ChecksReportConnectionTlsAndChainOfTheServerTheyReach()
        {
            X509Certificate2 certificate = MakeLocalhostCertificate();
            // The checks connect only to port 443, so the test server must listen there on
            // loopback.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 443);
            listener.Start();
            Task server = Task.Run(() =>
            {
                // One accept per check, in the order the checks run: plain connect, TLS 1.2,
                // chain.
                for (int i = 0; i < 3; i++)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (SslStream sslStream = new SslStream(client.GetStream()))
                    {
                        try
                        {
                            // The plain TCP check sends no handshake, so this throws for it and
                            // the catch keeps the loop going for the next client.
                            sslStream.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                            // Blocks until the client closes, so the client completes its
                            // handshake before the server disposes the stream.
                            sslStream.ReadByte();
                        }
                        catch (Exception) { }
                    }
                }
            });
            try
            {
                Assert.Matches("^localhost: Connected: True, SendBufferSize: [0-9]+, ReceiveBufferSize: [0-9]+$", new SensorHealthBasics().TestOSToCloudConnection("localhost"));
                Assert.Matches("^localhost: Tls12, cipher strength [0-9]+$", new CSNetworkChecks().CheckTLS12("localhost"));
                string chain = new CSNetworkChecks().CheckCertificateChain("localhost");
                Assert.Contains(" Subject: CN=localhost" + Environment.NewLine + " Issuer: CN=localhost", chain);
                // The self-signed certificate is not trusted, yet the handshake completes and the
                // chain is still reported.
                Assert.Contains(" Chain status: RemoteCertificateChainErrors", chain);
                // Awaiting ensures the server served all three connections.
                await server;
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void EndpointThatDoesNotResolveGivesOneErrorLinePerCheck()
        {
            string host = GlobalConstants.CSEUCloud;

            foreach (string result in new[] { new SensorHealthBasics().TestOSToCloudConnection(host), new CSNetworkChecks().CheckTLS12(host), new CSNetworkChecks().CheckCertificateChain(host) })
            {
                // All three must fail at the connection and report the same "host: (EXCEPTION): "
                // prefix.
                Assert.StartsWith(host + ": (EXCEPTION): ", result);
                // Nothing was gathered before the failure, so each result stays on one line.
                Assert.DoesNotContain(Environment.NewLine, result);
            }
        }
    }
}
