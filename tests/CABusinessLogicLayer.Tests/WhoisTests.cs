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
            Task oServer = Task.Run(() =>
            {
                using (TcpClient oClient = oListener.AcceptTcpClient())
                using (StreamReader oReader = new StreamReader(oClient.GetStream()))
                using (StreamWriter oWriter = new StreamWriter(oClient.GetStream()))
                {
                    string sDomain = oReader.ReadLine();
                    oWriter.Write("Domain Name: " + sDomain.ToUpperInvariant() + "\nRegistrar: Example Registrar\n\nStatus: active\n");
                }
            });

            string sReply = new Whois().WhoisServer("127.0.0.1", "example.com");
            oServer.Wait();
            oListener.Stop();

            Assert.Equal("Domain Name: EXAMPLE.COM\r\nRegistrar: Example Registrar\r\n\r\nStatus: active\r\n", sReply);
            Assert.Equal("Could not open a connection to the Who-Is server.", new Whois().WhoisServer("127.0.0.1", "example.com"));
        }
    }
}
