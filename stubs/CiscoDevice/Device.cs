/*
 * Part of the Cisco device stand-in (see Program.cs): its settings, the command outputs of its data
 * folder, and the Telnet and SSH listeners on 127.0.0.1 that give each client a CliSession.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.DevTunnels.Ssh;
using Microsoft.DevTunnels.Ssh.Algorithms;
using Microsoft.DevTunnels.Ssh.Events;
using Microsoft.DevTunnels.Ssh.Messages;
using Microsoft.DevTunnels.Ssh.Tcp;

namespace CiscoDevice
{
    public sealed class Device : IDisposable
    {
        private const byte IAC = 255, WILL = 251, DONT = 254, SB = 250, SE = 240, ECHO = 1, SUPPRESSGOAHEAD = 3;

        public string Hostname = "Router";
        public string User = "";
        public string Password = "cisco";
        public string EnablePassword = "secret";
        public string DataFolder = "ios";
        /// <summary>A file of public keys, one "algorithm base64 [comment]" a line, that SSH accepts.</summary>
        public string AuthorizedKeysFile = null;

        /// <summary>Every line the device received in its command line, in order.</summary>
        public readonly ConcurrentQueue<string> Commands = new ConcurrentQueue<string>();
        private int miOpenSessions = 0;
        private TcpListener moTelnetListener;
        private SshServer moSshServer;

        public int OpenSessions
        {
            get { return miOpenSessions; }
        }

        internal void Log(string sLine)
        {
            Commands.Enqueue(sLine);
            Console.WriteLine(Hostname + ": " + sLine);
        }

        /// <summary>
        /// The text of the command's file in the data folder: the file named after the command,
        /// or else the one whose words the command's words begin (as "show run" stands for "show
        /// running-config"). '/' in a command stands as '_' in the file's name. Null when none
        /// fits.
        /// </summary>
        internal string CommandOutput(string sCommand)
        {
            string[] sWords = sCommand.Replace('/', '_').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string sFound = null;
            // Among several files whose names the command's words abbreviate, the first in ordinal
            // order is used here, while IOS answers an ambiguous abbreviation with "% Ambiguous
            // command". Only a file with exactly as many words as the command can match, so "show
            // run" finds "show running-config", but "sh" alone cannot stand for a two-word file.
            foreach (string sFile in Directory.GetFiles(DataFolder, "*.txt").OrderBy(f => f, StringComparer.Ordinal))
            {
                string[] sFileWords = Path.GetFileNameWithoutExtension(sFile).ToLowerInvariant().Split(' ');
                if (sFileWords.Length != sWords.Length)
                    continue;
                if (sFileWords.SequenceEqual(sWords))
                {
                    sFound = sFile;
                    break;
                }
                if (sFound == null && sFileWords.Zip(sWords, (f, w) => f.StartsWith(w)).All(b => b))
                    sFound = sFile;
            }
            if (sFound == null)
                return null;
            return File.ReadAllText(sFound).Replace("\r\n", "\n").TrimEnd('\n').Replace("\n", "\r\n");
        }

        /// <summary>
        /// Listens for Telnet on 127.0.0.1; returns the port (a free one when port is 0).
        /// </summary>
        public int StartTelnet(int iPort)
        {
            // Only the loopback address is served here, while a real device accepts Telnet on the
            // addresses of its interfaces.
            moTelnetListener = new TcpListener(IPAddress.Loopback, iPort);
            moTelnetListener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient oClient;
                    try
                    {
                        oClient = await moTelnetListener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Thread oThread = new Thread(() => ServeTelnet(oClient));
                    oThread.IsBackground = true;
                    oThread.Start();
                }
            });
            return ((IPEndPoint)moTelnetListener.LocalEndpoint).Port;
        }

        private void ServeTelnet(TcpClient oClient)
        {
            Interlocked.Increment(ref miOpenSessions);
            try
            {
                using (oClient)
                {
                    NetworkStream oStream = oClient.GetStream();
                    CliSession oSession = new CliSession(this, false);
                    Write(oStream, new byte[] { IAC, WILL, ECHO, IAC, WILL, SUPPRESSGOAHEAD });
                    Write(oStream, Encoding.ASCII.GetBytes(oSession.Greeting()));
                    byte[] bBuffer = new byte[4096];
                    int iState = 0, iRead;
                    while (!oSession.IsClosed && (iRead = oStream.Read(bBuffer, 0, bBuffer.Length)) > 0)
                    {
                        StringBuilder sbText = new StringBuilder();
                        for (int i = 0; i < iRead; i++)
                        {
                            byte b = bBuffer[i];
                            if (iState == 0 && b != IAC) sbText.Append((char)b);
                            else if (iState == 0) iState = 1;
                            else if (iState == 1 && b == IAC) { sbText.Append((char)b); iState = 0; }
                            else if (iState == 1) iState = b == SB ? 3 : (b >= WILL && b <= DONT ? 2 : 0);
                            else if (iState == 2) iState = 0;
                            else if (iState == 3 && b == IAC) iState = 4;
                            else if (iState == 4) iState = b == SE ? 0 : 3;
                        }
                        string sReply = oSession.Input(sbText.ToString());
                        if (sReply.Length > 0)
                            Write(oStream, Encoding.ASCII.GetBytes(sReply));
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                Interlocked.Decrement(ref miOpenSessions);
                Log("session closed");
            }
        }

        private static void Write(NetworkStream oStream, byte[] bData)
        {
            oStream.Write(bData, 0, bData.Length);
        }

        /// <summary>
        /// Listens for SSH on 127.0.0.1: password and keyboard-interactive authentication with the
        /// device's user and password, public keys from AuthorizedKeysFile; a shell channel starts
        /// at the user prompt.
        /// </summary>
        public void StartSsh(int iPort)
        {
            moSshServer = new SshServer(new SshSessionConfiguration(), new TraceSource("CiscoDevice"));
            // A new ECDSA host key is made each time the SSH listener starts, so a client that
            // remembers host keys sees a changed key after every run.
            moSshServer.Credentials = new SshServerCredentials(SshAlgorithms.PublicKey.ECDsaSha2Nistp256.GenerateKeyPair());
            moSshServer.SessionAuthenticating += OnSshAuthenticating;
            moSshServer.SessionOpened += (sender, oSession) =>
            {
                oSession.ChannelOpening += (s, e) =>
                {
                    SshChannel oChannel = e.Channel;
                    oChannel.Request += (s2, r) =>
                    {
                        // Only "pty-req" and "shell" requests are granted on a channel. An "exec"
                        // request for a single command is refused here, so a client must open a
                        // shell and type its commands.
                        r.IsAuthorized = r.RequestType == "pty-req" || r.RequestType == "shell";
                        if (r.RequestType == "shell")
                            ServeSsh(oChannel);
                    };
                };
            };
            _ = moSshServer.AcceptSessionsAsync(iPort, IPAddress.Loopback);
        }

        private void OnSshAuthenticating(object sender, SshAuthenticatingEventArgs e)
        {
            ClaimsPrincipal oUser = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, e.Username ?? "") }, "ssh"));
            bool bRightUser = e.Username == User || string.IsNullOrEmpty(User);
            switch (e.AuthenticationType)
            {
                case SshAuthenticationType.ClientPassword:
                    if (bRightUser && e.Password == Password)
                        e.AuthenticationTask = Task.FromResult(oUser);
                    break;
                case SshAuthenticationType.ClientInteractive:
                    if (e.InfoResponse == null)
                    {
                        e.InfoRequest = new AuthenticationInfoRequestMessage("Password authentication");
                        e.InfoRequest.AddPrompt("Password: ", false);
                        e.AuthenticationTask = Task.FromResult<ClaimsPrincipal>(null);
                    }
                    else if (bRightUser && e.InfoResponse.Responses.Count == 1 && e.InfoResponse.Responses[0] == Password)
                    {
                        e.AuthenticationTask = Task.FromResult(oUser);
                    }
                    break;
                case SshAuthenticationType.ClientPublicKeyQuery:
                case SshAuthenticationType.ClientPublicKey:
                    if (bRightUser && IsAuthorizedKey(e.PublicKey))
                        e.AuthenticationTask = Task.FromResult(e.AuthenticationType == SshAuthenticationType.ClientPublicKey ? oUser : new ClaimsPrincipal(new ClaimsIdentity()));
                    break;
            }
        }

        private bool IsAuthorizedKey(IKeyPair oKey)
        {
            if (AuthorizedKeysFile == null || !File.Exists(AuthorizedKeysFile))
                return false;
            foreach (string sLine in File.ReadAllLines(AuthorizedKeysFile))
            {
                string[] sParts = sLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (sParts.Length >= 2 && oKey.GetPublicKeyBytes(sParts[0]).ToBase64() == sParts[1])
                    return true;
            }
            return false;
        }

        private void ServeSsh(SshChannel oChannel)
        {
            Interlocked.Increment(ref miOpenSessions);
            CliSession oSession = new CliSession(this, true);
            object oLock = new object();
            int iEnded = 0;
            Action<string> send = sText =>
            {
                if (sText.Length > 0)
                    oChannel.SendAsync(Microsoft.DevTunnels.Ssh.Buffer.From(Encoding.ASCII.GetBytes(sText)), CancellationToken.None).Wait();
            };
            Action end = () =>
            {
                if (Interlocked.Exchange(ref iEnded, 1) != 0)
                    return;
                Interlocked.Decrement(ref miOpenSessions);
                Log("session closed");
            };
            oChannel.Closed += (s, e) => end();
            oChannel.DataReceived += (s, bData) =>
            {
                string sText = Encoding.ASCII.GetString(bData.Array, bData.Offset, bData.Count);
                oChannel.AdjustWindow((uint)bData.Count);
                Task.Run(() =>
                {
                    lock (oLock)
                    {
                        if (oSession.IsClosed)
                            return;
                        send(oSession.Input(sText));
                        if (oSession.IsClosed)
                        {
                            oChannel.CloseAsync(CancellationToken.None).Wait();
                            end();
                        }
                    }
                });
            };
            Task.Run(() =>
            {
                lock (oLock)
                {
                    send(oSession.Greeting());
                }
            });
        }

        public void Dispose()
        {
            if (moTelnetListener != null)
                moTelnetListener.Stop();
            if (moSshServer != null)
                moSshServer.Dispose();
        }
    }
}
