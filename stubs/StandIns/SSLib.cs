/*
 * Stand-in for the SSH library SSLib (namespaces SSLib.SSHC and SSLib.PKI), which can't be had
 * here: only the members that src/ForSSHTester/SSH.cs and its Reader use. The SSH work is handed to
 * the NuGet package SSH.NET (through ShellSession), which speaks only SSH2, so SSH_1 connects with
 * SSH2 too.
 */
using System;
using System.Net;
using System.Net.Sockets;
using SSLib.PKI;
using StandIns;

namespace SSLib.PKI
{
    public enum PublicKeyAlgorithm { DSA, RSA }
}

namespace SSLib.SSHC
{
    public enum CipherAlgorithm { TripleDES, AES128, Blowfish }

    public enum SSHProtocol { SSH_1, SSH_2 }

    public enum AuthenticationType { InteractivePassword, IdentityFile }

    public class SSHConnectionParameter
    {
        public string UserName;
        public string Password;
        public SSHProtocol Protocol;
        public AuthenticationType AuthenticationType;
        public int WindowSize;
        public CipherAlgorithm[] PreferableCipherAlgorithms;
        public PublicKeyAlgorithm[] PreferableHostKeyAlgorithms;
        public string IdentityFile;
    }

    public interface ISSHConnectionEventReceiver
    {
        void OnConnectionClosed();
        void OnError(Exception error, string msg);
    }

    public interface ISSHChannelEventReceiver
    {
        void OnData(byte[] data, int offset, int length);
        void OnChannelReady();
        void OnChannelClosed();
        void OnChannelError(Exception error, string msg);
    }

    public class SSHConnectionInfo
    {
    }

    public class SSHChannel
    {
        private readonly ShellSession moSession;

        internal SSHChannel(ShellSession oSession)
        {
            moSession = oSession;
        }

        public void Transmit(byte[] data)
        {
            moSession.Send(data);
        }
    }

    public class SSHConnection
    {
        private static readonly string[] HostKeyNames = { "ssh-dss", "rsa-sha2-256" };

        private readonly ShellSession moSession;
        private readonly SSHConnectionParameter moParameter;
        private readonly ISSHConnectionEventReceiver moReceiver;

        private SSHConnection(SSHConnectionParameter param, ISSHConnectionEventReceiver receiver, ShellSession oSession)
        {
            moParameter = param;
            moReceiver = receiver;
            moSession = oSession;
        }

        /// <summary>
        /// Logs in to the SSH server at the socket's remote end point, with the password
        /// (keyboard-interactive or password) or the identity file. Throws when that fails.
        /// </summary>
        public static SSHConnection Connect(SSHConnectionParameter param, ISSHConnectionEventReceiver receiver, Socket s)
        {
            IPEndPoint oRemote = (IPEndPoint)s.RemoteEndPoint;
            string sIdentityFile = param.AuthenticationType == AuthenticationType.IdentityFile ? param.IdentityFile : null;
            string sCipher = param.PreferableCipherAlgorithms != null && param.PreferableCipherAlgorithms.Length > 0 ? ShellSession.CipherNames[(int)param.PreferableCipherAlgorithms[0]] : null;
            string sHostKey = param.PreferableHostKeyAlgorithms != null && param.PreferableHostKeyAlgorithms.Length > 0 ? HostKeyNames[(int)param.PreferableHostKeyAlgorithms[0]] : null;
            ShellSession oSession = new ShellSession(oRemote.Address.ToString(), oRemote.Port, param.UserName, param.Password, sIdentityFile, sCipher, sHostKey, 0);
            return new SSHConnection(param, receiver, oSession);
        }

        public SSHConnectionInfo ConnectionInfo
        {
            get { return new SSHConnectionInfo(); }
        }

        public bool IsClosed
        {
            get { return moSession.IsClosed; }
        }

        /// <summary>
        /// Opens a shell; its output, readiness, end and errors reach the receiver.
        /// </summary>
        public SSHChannel OpenShell(ISSHChannelEventReceiver receiver)
        {
            if (moSession.IsClosed)
                throw new InvalidOperationException("The connection is closed");
            moSession.OpenShell(moParameter.WindowSize,
                delegate (byte[] bData, int iCount) { receiver.OnData(bData, 0, iCount); },
                delegate () { receiver.OnChannelClosed(); moReceiver.OnConnectionClosed(); },
                delegate (Exception exc) { receiver.OnChannelError(exc, exc.Message); });
            receiver.OnChannelReady();
            return new SSHChannel(moSession);
        }

        public void Close()
        {
            moSession.Close();
        }
    }
}
