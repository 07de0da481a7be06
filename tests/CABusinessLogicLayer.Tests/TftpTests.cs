using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WelnoRel.SAMS.CABusinessLogicLayer;
using Xunit;

namespace CABusinessLogicLayer.Tests
{
    public class TftpTests : IDisposable
    {
        private readonly string msServerFolder = Directory.CreateTempSubdirectory("tftp-server").FullName;
        private readonly string msClientFolder = Directory.CreateTempSubdirectory("tftp-client").FullName;
        private readonly ConcurrentQueue<string> moServerMessages = new ConcurrentQueue<string>();

        public void Dispose()
        {
            Directory.Delete(msServerFolder, true);
            Directory.Delete(msClientFolder, true);
        }

        private static int FreeUdpPort()
        {
            using (UdpClient oClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)oClient.Client.LocalEndPoint).Port;
        }

        /// <summary>A server started as a caller starts it: StartListener on its own thread.</summary>
        private TFTPServer StartServer(int iPort, string sAccess, string sBlockedIPs)
        {
            TFTPServer oServer = new TFTPServer(iPort, msServerFolder, "", sAccess, true, true, 1, 5, sBlockedIPs, IPAddress.Loopback);
            oServer.pomessage = sMessage => moServerMessages.Enqueue(sMessage);
            Thread oThread = new Thread(oServer.StartListener);
            oThread.IsBackground = true;
            oThread.Start();
            SpinWait.SpinUntil(() => oServer.IsListening || moServerMessages.Count > 0, 5000);
            return oServer;
        }

        /// <summary>The client side: a second TFTPServer whose transfer process is handed on by its event.</summary>
        private TFTPServer Client(Action<TFTPServerProcess> onProcess)
        {
            TFTPServer oClient = new TFTPServer(0, msClientFolder, "", "Read and Overwrite", true, true, 1, 5, "", IPAddress.Loopback);
            oClient.pomessage = sMessage => { };
            oClient.TFTPServerTransferEvent += (sender, e) => onProcess(e.Process);
            return oClient;
        }

        [Fact]
        public void GetFileFetchesTheServersFileByteForByte()
        {
            byte[] bContent = Enumerable.Range(0, 1300).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(msServerFolder, "router.cfg"), bContent);
            int iPort = FreeUdpPort();
            TFTPServer oServer = StartServer(iPort, "Read and Write", "");
            TFTPServerProcess oProcess = null;
            TFTPServer oClient = Client(p => oProcess = p);

            oClient.GetFile("127.0.0.1", iPort, "router.cfg", false, 1, 512);

            string sLocal = Path.Combine(msClientFolder, "router.cfg");
            Assert.True(SpinWait.SpinUntil(() => oProcess.CurrState.TransferState.Closed, 10000));
            Assert.Equal(bContent, File.ReadAllBytes(sLocal));
            oServer.StopListener();
        }

        [Fact]
        public void PutFileSendsTheClientsFileByteForByte()
        {
            byte[] bContent = Enumerable.Range(0, 700).Select(i => (byte)(i * 3)).ToArray();
            string sLocal = Path.Combine(msClientFolder, "backup.cfg");
            File.WriteAllBytes(sLocal, bContent);
            int iPort = FreeUdpPort();
            TFTPServer oServer = StartServer(iPort, "Read and Write", "");
            TFTPServerProcess oProcess = null;
            TFTPServer oClient = Client(p => oProcess = p);

            oClient.PutFile("127.0.0.1", iPort, sLocal, false, 1, 512);

            string sRemote = Path.Combine(msServerFolder, "backup.cfg");
            Assert.True(SpinWait.SpinUntil(() => oProcess.CurrState.TransferState.Closed, 10000));
            Assert.True(SpinWait.SpinUntil(() => File.Exists(sRemote) && new FileInfo(sRemote).Length == bContent.Length, 5000));
            Assert.Equal(bContent, File.ReadAllBytes(sRemote));
            oServer.StopListener();
        }

        [Fact]
        public void RefusedRequestsAnswerWithTftpErrors()
        {
            int iPort = FreeUdpPort();
            TFTPServer oServer = StartServer(iPort, "Read Only", "");
            TFTPServerProcess oGet = null;
            Client(p => oGet = p).GetFile("127.0.0.1", iPort, "missing.cfg", false, 1, 512);
            Assert.True(SpinWait.SpinUntil(() => oGet.CurrState.ErrorOccurred, 10000));
            Assert.Contains("File not found.", oGet.CurrState.ErrorMsg);

            string sLocal = Path.Combine(msClientFolder, "new.cfg");
            File.WriteAllText(sLocal, "hostname Router");
            TFTPServerProcess oPut = null;
            Client(p => oPut = p).PutFile("127.0.0.1", iPort, sLocal, false, 1, 512);
            Assert.True(SpinWait.SpinUntil(() => oPut.CurrState.ErrorOccurred, 10000));
            Assert.Contains("Access violation.", oPut.CurrState.ErrorMsg);
            Assert.False(File.Exists(Path.Combine(msServerFolder, "new.cfg")));
            oServer.StopListener();
        }

        [Fact]
        public void RequestFromBlockedAddressIsNotServed()
        {
            File.WriteAllText(Path.Combine(msServerFolder, "router.cfg"), "hostname Router");
            int iPort = FreeUdpPort();
            TFTPServer oServer = StartServer(iPort, "Read and Write", "10.1.1.1;127.0.0.1");
            TFTPServerProcess oProcess = null;
            Client(p => oProcess = p).GetFile("127.0.0.1", iPort, "router.cfg", false, 1, 512);

            Assert.True(SpinWait.SpinUntil(() => moServerMessages.Contains("Blocking TFTP request from 127.0.0.1"), 5000));
            Thread.Sleep(500);
            Assert.False(File.Exists(Path.Combine(msClientFolder, "router.cfg")));
            Assert.Equal(0, oProcess.CurrState.TransferState.BytesTransfered);
            oServer.StopListener();
        }

        [Fact]
        public void SecondServerOnAPortInUseSaysItCannotListen()
        {
            int iPort = FreeUdpPort();
            TFTPServer oFirst = StartServer(iPort, "Read and Write", "");
            TFTPServer oSecond = StartServer(iPort, "Read and Write", "");

            Assert.False(oSecond.IsListening);
            Assert.Contains("Unable to start listening on 127.0.0.1 port " + iPort + ". There maybe another service listening on that port.", moServerMessages);
            oFirst.StopListener();
        }
    }
}
