/*
 * Sends a domain name to a Whois server on TCP port 43 and returns the server's whole reply as
 * text, or a short error message string in place of an exception.
 */
using System;
using System.Net.Sockets;
using System.IO;


namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    public class Whois
    {
        private TcpClient tcpWhois;
        private NetworkStream nsWhois;
        private BufferedStream bfWhois;
        private StreamWriter swSend;
        private StreamReader srReceive;

        public Whois()
        {
        }

        /// <summary>
        /// Failures come back as message text rather than being thrown, so a caller cannot tell a
        /// failed lookup from a real reply by type alone.
        /// </summary>
        public string WhoisServer(string server, string domain)
        {
            try
            {
                try
                {
                    tcpWhois = new TcpClient(server, 43);
                    nsWhois = tcpWhois.GetStream();
                    bfWhois = new BufferedStream(nsWhois);
                }
                catch
                {
                    return "Could not open a connection to the Who-Is server.";
                }
                swSend = new StreamWriter(bfWhois);
                swSend.WriteLine(domain);
                swSend.Flush();

                try
                {
                    srReceive = new StreamReader(bfWhois);

                    String s;
                    String result = "";
                    // ReadLine yields null only at end of stream, so the loop runs until the
                    // server closes the connection; the lines are rejoined with CRLF.
                    while ((s = srReceive.ReadLine()) != null)
                    {
                        result = result + s + "\r\n";
                    }
                    return result;
                }
                catch
                {
                    return "Could not read data from the Who-Is server.";
                }
            }
            catch (Exception oExp)
            {
                return oExp.ToString();
            }
            finally
            {
                if (tcpWhois != null)
                {
                    tcpWhois.Close();
                }
            }
        }

    }
}
