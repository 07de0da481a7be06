/*
 * Tests TFTPServer in both roles. As a server, it runs StartListener on a background thread over a
 * temporary folder. As a client, a second instance on port 0 hands out the transfer process of
 * each GetFile or PutFile through TFTPServerTransferEvent. Each test picks a free loopback UDP
 * port, waits until the process's CurrState shows the transfer closed or failed, then compares
 * file bytes. xUnit builds a new instance per test, so each test gets fresh folders, and Dispose
 * deletes them.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WelnoRel.SAMS.CABusinessLogicLayer;
using Xunit;

namespace CABusinessLogicLayer.Tests
{
    public class TftpTests : IDisposable
    {
        private readonly string msServerFolder = Directory.CreateTempSubdirectory("tftp-server").FullName;
        private readonly string msClientFolder = Directory.CreateTempSubdirectory("tftp-client").FullName;
        /// <summary>
        /// A concurrent queue is used because pomessage runs on the listener thread while the test
        /// thread reads the messages.
        /// </summary>
        private readonly ConcurrentQueue<string> moServerMessages = new ConcurrentQueue<string>();

        public void Dispose()
        {
            Directory.Delete(msServerFolder, true);
            Directory.Delete(msClientFolder, true);
        }

        private static int FreeUdpPort()
        {
            // Binding to port 0 lets the system choose a free port; the client is disposed before
            // the port number is used.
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
            // Returns once the server listens or reports a message. The message case covers a
            // failed bind, which SecondServerOnAPortInUseSaysItCannotListen relies on.
            SpinWait.SpinUntil(() => oServer.IsListening || moServerMessages.Count > 0, 5000);
            return oServer;
        }

        /// <summary>The client side: a second TFTPServer whose transfer process is handed on by its event.</summary>
        private TFTPServer Client(Action<TFTPServerProcess> onProcess)
        {
            TFTPServer oClient = new TFTPServer(0, msClientFolder, "", "Read and Overwrite", true, true, 1, 5, "", IPAddress.Loopback);
            oClient.pomessage = sMessage => { };
            // Hands the transfer process to the caller so it can poll CurrState.
            oClient.TFTPServerTransferEvent += (sender, e) => onProcess(e.Process);
            return oClient;
        }

        /// <summary>A get as the first transfer of a fresh client; the file it wrote, once the transfer closed.</summary>
        private byte[] Get(int iPort, string sName, bool bFilesize, int iBlockSize, string sHost = "127.0.0.1")
        {
            string sLocal = Path.Combine(msClientFolder, sName);
            // Deleting the local copy first ensures the bytes read back come from this transfer.
            File.Delete(sLocal);
            TFTPServerProcess oProcess = null;
            Client(p => oProcess = p).GetFile(sHost, iPort, sName, bFilesize, 1, iBlockSize);
            Assert.True(SpinWait.SpinUntil(() => oProcess.CurrState.TransferState.Closed, 10000));
            return File.ReadAllBytes(sLocal);
        }

        /// <summary>A put of the content from a fresh client; the file the server wrote, once it has the content's length.</summary>
        private byte[] Put(int iPort, string sName, byte[] bContent, bool bFilesize, int iBlockSize)
        {
            string sLocal = Path.Combine(msClientFolder, sName);
            File.WriteAllBytes(sLocal, bContent);
            TFTPServerProcess oProcess = null;
            Client(p => oProcess = p).PutFile("127.0.0.1", iPort, sLocal, bFilesize, 1, iBlockSize);
            string sRemote = Path.Combine(msServerFolder, sName);
            Assert.True(SpinWait.SpinUntil(() => oProcess.CurrState.TransferState.Closed, 10000));
            // A closed client transfer does not show that the server has finished writing, so this
            // waits for the server's file to reach the full length.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(sRemote) && new FileInfo(sRemote).Length == bContent.Length, 5000));
            return File.ReadAllBytes(sRemote);
        }

        [Fact]
        public void GetFileFetchesTheServersFileByteForByte()
        {
            // With 512-byte blocks, 1300 bytes travel as 512, 512 and 276. The short last block
            // ends the transfer.
            byte[] bContent = Enumerable.Range(0, 1300).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(msServerFolder, "router.cfg"), bContent);
            int iPort = FreeUdpPort();
            TFTPServer oServer = StartServer(iPort, "Read and Write", "");

            // Twenty fresh clients in a row check that the server keeps serving after each
            // transfer ends.
            for (int i = 0; i < 20; i++)
                Assert.Equal(bContent, Get(iPort, "router.cfg", false, 512));
            // A host name instead of an address checks that the client resolves "localhost".
            Assert.Equal(bContent, Get(iPort, "router.cfg", false, 512, "localhost"));
            oServer.StopListener();
        }

        [Fact]
        public void TransfersWithOptionsUseTheAcknowledgedBlockSize()
        {
            // With the options flag and a 1024 block size, 2100 bytes travel as 1024, 1024 and 52,
            // but only if the server's option acknowledgment sets that size.
            byte[] bContent = Enumerable.Range(0, 2100).Select(i => (byte)(i * 5)).ToArray();
            int iPort = FreeUdpPort();
            TFTPServer oServer = StartServer(iPort, "Read and Write", "");

            Assert.Equal(bContent, Put(iPort, "flash.bin", bContent, true, 1024));
            Assert.Equal(bContent, Get(iPort, "flash.bin", true, 1024));
            oServer.StopListener();
        }

        [Fact]
        public void GetFileWithOptionsAcknowledgesTheOackOfAServerThatWaitsForIt()
        {
            byte[] bContent = Enumerable.Range(0, 2100).Select(i => (byte)(i * 11)).ToArray();
            File.WriteAllBytes(Path.Combine(msServerFolder, "ios.bin"), bContent);
            int iPort = FreeUdpPort();
            // Starts an external TFTP daemon serving the server folder on the chosen loopback
            // port, so GetFile meets a server that waits for the client to acknowledge its option
            // reply.
            Process oServer = Process.Start(new ProcessStartInfo("in.tftpd", "-L -a 127.0.0.1:" + iPort + " -u " + Environment.UserName + " -s " + msServerFolder));
            // /proc/net/udp lists local addresses in hex, with loopback written 0100007F and the
            // port as four hex digits. For example, port 6969 appears as 0100007F:1B39.
            SpinWait.SpinUntil(() => File.ReadAllText("/proc/net/udp").Contains("0100007F:" + iPort.ToString("X4")), 5000);
            try
            {
                for (int i = 0; i < 200; i++)
                    Assert.Equal(bContent, Get(iPort, "ios.bin", true, 1024));
            }
            finally
            {
                // Runs in finally so the daemon does not outlive a failed assertion.
                oServer.Kill();
                oServer.WaitForExit();
            }
        }

        [Fact]
        public void PutFileSendsTheClientsFileByteForByte()
        {
            // 700 bytes at 512 per block travel as 512 and 188. The second put repeats this with
            // options.
            byte[] bContent = Enumerable.Range(0, 700).Select(i => (byte)(i * 3)).ToArray();
            int iPort = FreeUdpPort();
            TFTPServer oServer = StartServer(iPort, "Read and Write", "");

            Assert.Equal(bContent, Put(iPort, "backup.cfg", bContent, false, 512));
            Assert.Equal(bContent, Put(iPort, "sized.cfg", bContent, true, 512));
            oServer.StopListener();
        }

        [Fact]
        public void AnErrorFromAPeerWithoutATransferLeavesTheServerServing()
        {
            File.WriteAllText(Path.Combine(msServerFolder, "router.cfg"), "hostname Router");
            int iPort = FreeUdpPort();
            TFTPServer oServer = StartServer(iPort, "Read Only", "");
            using (UdpClient oPeer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                oPeer.Client.ReceiveTimeout = 5000;
                // A write request: opcode 2, file name "x", then mode "octet", with each string
                // ending in a zero byte.
                byte[] bWrq = { 0, 2, (byte)'x', 0, (byte)'o', (byte)'c', (byte)'t', (byte)'e', (byte)'t', 0 };
                oPeer.Send(bWrq, bWrq.Length, new IPEndPoint(IPAddress.Loopback, iPort));
                IPEndPoint oProcess = null;
                // The read-only server refuses with opcode 5, an error. Receive fills oProcess
                // with the endpoint that answered.
                Assert.Equal(5, oPeer.Receive(ref oProcess)[1]);
                // Sends back an error packet (opcode 5, code 0, empty message) to an endpoint that
                // has no running transfer.
                oPeer.Send(new byte[] { 0, 5, 0, 0, 0 }, 5, oProcess);
            }
            // Gives the server time to handle that packet before the get checks that it still
            // serves.
            Thread.Sleep(500);

            Assert.Equal(Encoding.ASCII.GetBytes("hostname Router"), Get(iPort, "router.cfg", false, 512));
            oServer.StopListener();
        }

        [Fact]
        public void RefusedRequestsAnswerWithTftpErrors()
        {
            int iPort = FreeUdpPort();
            TFTPServer oServer = StartServer(iPort, "Read Only", "");
            TFTPServerProcess oGet = null;
            Client(p => oGet = p).GetFile("127.0.0.1", iPort, "missing.cfg", false, 1, 512);
            // A read-only server answers a get for a missing file with "File not found." and a put
            // with "Access violation.", and writes no file.
            Assert.True(SpinWait.SpinUntil(() => oGet.CurrState.ErrorMsg.Contains("File not found."), 10000));
            Assert.True(oGet.CurrState.ErrorOccurred);

            string sLocal = Path.Combine(msClientFolder, "new.cfg");
            File.WriteAllText(sLocal, "hostname Router");
            TFTPServerProcess oPut = null;
            Client(p => oPut = p).PutFile("127.0.0.1", iPort, sLocal, false, 1, 512);
            Assert.True(SpinWait.SpinUntil(() => oPut.CurrState.ErrorMsg.Contains("Access violation."), 10000));
            Assert.True(oPut.CurrState.ErrorOccurred);
            Assert.False(File.Exists(Path.Combine(msServerFolder, "new.cfg")));
            oServer.StopListener();
        }

        [Fact]
        public void RequestFromBlockedAddressIsNotServed()
        {
            File.WriteAllText(Path.Combine(msServerFolder, "router.cfg"), "hostname Router");
            int iPort = FreeUdpPort();
            // The blocked list is separated by semicolons and includes the client's own 127.0.0.1.
            TFTPServer oServer = StartServer(iPort, "Read and Write", "10.1.1.1;127.0.0.1");
            TFTPServerProcess oProcess = null;
            Client(p => oProcess = p).GetFile("127.0.0.1", iPort, "router.cfg", false, 1, 512);

            Assert.True(SpinWait.SpinUntil(() => moServerMessages.Contains("Blocking TFTP request from 127.0.0.1"), 5000));
            // The pause lets any late transfer appear before the test asserts that no file and no
            // bytes arrived.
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
            // StartServer returns on the second server's message, because that server never
            // listens.
            TFTPServer oSecond = StartServer(iPort, "Read and Write", "");

            Assert.False(oSecond.IsListening);
            Assert.Contains("Unable to start listening on 127.0.0.1 port " + iPort + ". There maybe another service listening on that port.", moServerMessages);
            oFirst.StopListener();
        }
    }
}
