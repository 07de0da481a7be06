/*
 * The small types that the TFTP server and its transfer processes share: the delegates of their
 * events, the event arguments, the container of one transfer's thread, the TFTP opcodes of RFC 1350
 * and RFC 2347, and the tracking record of one transfer.
 */
using System;
using System.Threading;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    public delegate void message(string psMessage);

    public delegate void TFTPServerEventHandler(object sender, TFTPServerEventArgs e);

    public delegate void TFTPServerTransferEventHandler(object sender, TFTPServerTransferEventArgs e);

    public class TFTPServerTransferEventArgs : EventArgs
    {
        private TFTPServerProcess moProcess;

        /// <summary>
        /// Hands on the transfer process that was just created, so a caller can follow its state.
        /// </summary>
        public TFTPServerTransferEventArgs(TFTPServerProcess oProcess)
        {
            moProcess = oProcess;
        }

        public TFTPServerProcess Process
        {
            get { return moProcess; }
        }
    }

    public class TFTPServerProcessContainer
    {
        public TFTPServerProcess process;
        public Thread thread;
        public ThreadStart threadStart;
    }

    public enum TFTPOpcodes
    {
        RRQ = 1,
        WRQ = 2,
        DATA = 3,
        ACK = 4,
        ERROR = 5,
        OACK = 6
    }

    /// <summary>
    /// What a caller can see of one transfer while it runs and after it ends.
    /// </summary>
    public class TFTPTransferState
    {
        public int Opcode;
        public string RemoteAddress;
        public int RemotePort;
        public string Filename;
        public bool Opened = true;
        public bool Closed = false;
        public bool ErrorOccurred = false;
        public string ErrorMsg = "";
        public long BytesTransfered = 0;
        public long FileLength = 0;

        public TFTPTransferState(int iOpcode, string sRemoteAddress, int iRemotePort, string sFilename)
        {
            Opcode = iOpcode;
            RemoteAddress = sRemoteAddress;
            RemotePort = iRemotePort;
            Filename = sFilename;
        }
    }
}
