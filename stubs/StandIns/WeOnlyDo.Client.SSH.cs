/*
 * Stand-in for the commercial SSH client component WeOnlyDo.Client.SSH, which can't be had here:
 * only the members that src/SSH.cs and CAHelper's Reader use. The SSH work is handed to the NuGet
 * package SSH.NET (through ShellSession). The licence key is the component vendor's; the stand-in
 * stores it and checks nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using StandIns;

namespace WeOnlyDo.Client
{
    public class SSH
    {
        public enum SupportedProtocols { SSHAuto }

        public enum EncryptionMethods { TripleDES, AES128, Blowfish }

        public enum States { Disconnected, Connecting, Connected, Disconnecting }

        public class ConnectedArgs : EventArgs
        {
            public Exception Error;
        }

        public class DataReceivedArgs : EventArgs
        {
        }

        public class StateChangedArgs : EventArgs
        {
            public States NewState;
        }

        public delegate void ConnectedDelegate(object Sender, ConnectedArgs Args);
        public delegate void DisconnectedDelegate(object Sender, EventArgs Args);
        public delegate void DataReceivedDelegate(object Sender, DataReceivedArgs Args);
        public delegate void StateChangedDelegate(object Sender, StateChangedArgs Args);

        public event ConnectedDelegate ConnectedEvent;
        public event DisconnectedDelegate DisconnectedEvent;
        public event DataReceivedDelegate DataReceivedEvent;
        public event StateChangedDelegate StateChangedEvent;

        private ShellSession moSession;
        private readonly List<byte> mbReceived = new List<byte>();
        private readonly System.Threading.ManualResetEventSlim moFirstData = new System.Threading.ManualResetEventSlim(false);

        public string LicenseKey { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public SupportedProtocols Protocol { get; set; }
        public EncryptionMethods Encryption { get; set; }
        /// <summary>Seconds.</summary>
        public int Timeout { get; set; } = 60;
        public int Port { get; set; } = 22;

        /// <summary>
        /// Connects with password authentication and starts a shell. The outcome comes by the
        /// events: the state goes Connecting, then Connected once the shell's first output has
        /// arrived (or Disconnected on failure), and ConnectedEvent carries the error, if any.
        /// </summary>
        public void Connect(string host)
        {
            RaiseState(States.Connecting);
            try
            {
                moSession = new ShellSession(host, Port, Login, Password, null, ShellSession.CipherNames[(int)Encryption], null, Timeout);
            }
            catch (Exception exc)
            {
                moSession = null;
                ConnectedEvent?.Invoke(this, new ConnectedArgs { Error = exc });
                RaiseState(States.Disconnected);
                return;
            }
            moFirstData.Reset();
            moSession.OpenShell(0, OnShellData, OnShellClosed, null);
            moFirstData.Wait(TimeSpan.FromSeconds(Timeout));
            RaiseState(States.Connected);
            ConnectedEvent?.Invoke(this, new ConnectedArgs());
        }

        /// <summary>
        /// The bytes received since the last call.
        /// </summary>
        public byte[] ReceiveData()
        {
            lock (mbReceived)
            {
                byte[] bData = mbReceived.ToArray();
                mbReceived.Clear();
                return bData;
            }
        }

        public void Send(string data)
        {
            moSession.Send(Encoding.ASCII.GetBytes(data));
        }

        public void Disconnect()
        {
            ShellSession oSession = moSession;
            if (oSession == null)
                return;
            RaiseState(States.Disconnecting);
            if (oSession.Close())
                OnShellClosed();
        }

        public void Disconnect(string reason)
        {
            Disconnect();
        }

        private void OnShellData(byte[] bData, int iCount)
        {
            lock (mbReceived)
            {
                for (int i = 0; i < iCount; i++)
                    mbReceived.Add(bData[i]);
            }
            DataReceivedEvent?.Invoke(this, new DataReceivedArgs());
            moFirstData.Set();
        }

        private void OnShellClosed()
        {
            moSession = null;
            RaiseState(States.Disconnected);
            DisconnectedEvent?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseState(States newState)
        {
            StateChangedEvent?.Invoke(this, new StateChangedArgs { NewState = newState });
        }
    }
}
