using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace CSWinDiag
{
    /// <summary>
    /// TLS checks against a cloud endpoint on port 443. The server's certificate is accepted
    /// whatever its state, so the handshake and the chain can be reported even when it is not
    /// trusted; CheckCertificateChain reports that state.
    /// </summary>
    public class CSNetworkChecks
    {
        public string CheckTLS12(string host)
        {
            try
            {
                using (TcpClient tcpClient = new TcpClient(host, 443))
                using (SslStream sslStream = new SslStream(tcpClient.GetStream(), false, (sender, certificate, chain, errors) => true))
                {
                    // Only TLS 1.2 is offered, so success here shows the endpoint accepts it.
                    // Revocation checking is off.
                    sslStream.AuthenticateAsClient(host, null, SslProtocols.Tls12, false);
                    // CipherStrength is in bits.
                    return host + ": " + sslStream.SslProtocol + ", cipher strength " + sslStream.CipherStrength;
                }
            }
            catch (Exception ex)
            {
                return host + ": (EXCEPTION): " + ex.Message;
            }
        }

        /// <summary>
        /// The lambda writes into chainText, so whatever it gathered before a failure still appears
        /// in the exception text. If the connection itself fails, the result is "host: (EXCEPTION):
        /// message" on one line.
        /// </summary>
        public string CheckCertificateChain(string host)
        {
            string chainText = host + ":";
            try
            {
                RemoteCertificateValidationCallback readChain = (sender, certificate, chain, errors) =>
                {
                    // The callback runs inside AuthenticateAsClient, before the handshake
                    // finishes, so the chain is read even when the handshake later fails.
                    foreach (X509ChainElement element in chain.ChainElements)
                    {
                        chainText = chainText + Environment.NewLine + " Subject: " + element.Certificate.Subject
                            + Environment.NewLine + " Issuer: " + element.Certificate.Issuer
                            + Environment.NewLine + " Expires: " + element.Certificate.NotAfter;
                    }
                    // errors is a set of policy flags, for example RemoteCertificateChainErrors
                    // for a self-signed certificate, followed by each element status.
                    chainText = chainText + Environment.NewLine + " Chain status: " + errors;
                    foreach (X509ChainStatus status in chain.ChainStatus)
                    {
                        chainText = chainText + ", " + status.Status;
                    }
                    // Returning true lets the handshake continue whatever the chain state, so the
                    // report always gets to this point.
                    return true;
                };
                using (TcpClient tcpClient = new TcpClient(host, 443))
                using (SslStream sslStream = new SslStream(tcpClient.GetStream(), false, readChain))
                {
                    // Only TLS 1.2 is offered and revocation is not checked. A server without TLS
                    // 1.2 ends in the exception branch.
                    sslStream.AuthenticateAsClient(host, null, SslProtocols.Tls12, false);
                }
                return chainText;
            }
            catch (Exception ex)
            {
                return chainText + " (EXCEPTION): " + ex.Message;
            }
        }
    }
}
