/*
 * Runs a one-shot whois responder on loopback port 43 and checks that WhoisServer returns its
 * whole reply and closes the connection. After the listener stops, the test expects the fixed
 * error text instead of an exception.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using WelnoRel.SAMS.CABusinessLogicLayer;
using Xunit;

namespace CABusinessLogicLayer.Tests
{
    public class WhoisTests
    {
        [Fact]
        public void WhoisServerReturnsTheWholeReplyThenTheErrorWhenNothingListens()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 43);
            oListener.Start();
            Task<int> oServer = Task.Run(() =>
            {
                using (TcpClient oClient = oListener.AcceptTcpClient())
                {
                    StreamReader oReader = new StreamReader(oClient.GetStream());
                    StreamWriter oWriter = new StreamWriter(oClient.GetStream());
                    string sDomain = oReader.ReadLine();
                    // Lines are sent with bare \n, and the expected reply has \r\n, so the client
                    // rebuilds each line with CRLF.
                    oWriter.Write("Domain Name: " + sDomain.ToUpperInvariant() + "\nRegistrar: Example Registrar\n\nStatus: active\n");
                    oWriter.Flush();
                    oClient.Client.Shutdown(SocketShutdown.Send);
                    oClient.Client.ReceiveTimeout = 5000;
                    // Receive returns 0 once the client closes its side, which the test asserts.
                    return oClient.Client.Receive(new byte[1]);
                }
            });

            string sReply = new Whois().WhoisServer("127.0.0.1", "example.com");
            oListener.Stop();

            Assert.Equal("Domain Name: EXAMPLE.COM\r\nRegistrar: Example Registrar\r\n\r\nStatus: active\r\n", sReply);
            Assert.Equal(0, oServer.Result);
            Assert.Equal("Could not open a connection to the Who-Is server.", new Whois().WhoisServer("127.0.0.1", "example.com"));
        }
    }
}
