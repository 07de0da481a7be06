/*
 * Stand-in plumbing shared by the two SSH client stand-ins of this folder (WeOnlyDo.Client.SSH and
 * SSLib.SSHC): an SSH2 session with a shell through the NuGet package SSH.NET, whose output a
 * reader thread hands on as it arrives.
 */
using System;
using System.Threading;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace StandIns
{
    internal sealed class ShellSession
    {
        /// <summary>SSH.NET's names of the ciphers TripleDES, AES128 and Blowfish, in that order.</summary>
        internal static readonly string[] CipherNames = { "3des-cbc", "aes128-ctr", "blowfish-cbc" };

        private readonly SshClient moClient;
        private ShellStream moShell;
        private int miClosed = 0;

        /// <summary>
        /// Connects and authenticates with the identity file when one is given, else with the
        /// password (password or keyboard-interactive). The preferred cipher and host key
        /// algorithm go first where SSH.NET offers them; the others stay allowed. Throws when the
        /// connection or the authentication fails.
        /// </summary>
        public ShellSession(string sHost, int iPort, string sUser, string sPassword, string sIdentityFile,
            string sPreferredCipher, string sPreferredHostKey, int iTimeoutSeconds)
        {
            AuthenticationMethod[] oMethods;
            if (!string.IsNullOrEmpty(sIdentityFile))
            {
                oMethods = new AuthenticationMethod[] { new PrivateKeyAuthenticationMethod(sUser, new PrivateKeyFile(sIdentityFile)) };
            }
            else
            {
                KeyboardInteractiveAuthenticationMethod oInteractive = new KeyboardInteractiveAuthenticationMethod(sUser);
                oInteractive.AuthenticationPrompt += delegate (object sender, AuthenticationPromptEventArgs e)
                {
                    foreach (AuthenticationPrompt oPrompt in e.Prompts)
                        oPrompt.Response = sPassword;
                };
                oMethods = new AuthenticationMethod[] { new PasswordAuthenticationMethod(sUser, sPassword ?? ""), oInteractive };
            }
            ConnectionInfo oInfo = new ConnectionInfo(sHost, iPort, sUser, oMethods);
            if (sPreferredCipher != null && oInfo.Encryptions.ContainsKey(sPreferredCipher))
                oInfo.Encryptions.SetPosition(sPreferredCipher, 0);
            if (sPreferredHostKey != null && oInfo.HostKeyAlgorithms.ContainsKey(sPreferredHostKey))
                oInfo.HostKeyAlgorithms.SetPosition(sPreferredHostKey, 0);
            if (iTimeoutSeconds > 0)
                oInfo.Timeout = TimeSpan.FromSeconds(iTimeoutSeconds);
            moClient = new SshClient(oInfo);
            moClient.Connect();
        }

        public bool IsClosed
        {
            get { return miClosed != 0 || !moClient.IsConnected; }
        }

        /// <summary>
        /// Opens the shell and reads it on a background thread: each piece of output goes to
        /// onData, and onClosed runs once when the shell or the session ends.
        /// </summary>
        public void OpenShell(int iBufferSize, Action<byte[], int> onData, Action onClosed, Action<Exception> onError)
        {
            moShell = moClient.CreateShellStream("vt100", 80, 24, 800, 600, iBufferSize > 0 ? iBufferSize : 4096);
            Thread oReader = new Thread(delegate ()
            {
                byte[] bBuffer = new byte[65536];
                try
                {
                    int iRead;
                    while ((iRead = moShell.Read(bBuffer, 0, bBuffer.Length)) > 0)
                        onData(bBuffer, iRead);
                }
                catch (Exception exc)
                {
                    if (miClosed == 0 && onError != null)
                        onError(exc);
                }
                if (Interlocked.Exchange(ref miClosed, 1) == 0)
                {
                    moClient.Disconnect();
                    onClosed();
                }
            });
            oReader.IsBackground = true;
            oReader.Start();
        }

        public void Send(byte[] bData)
        {
            moShell.Write(bData, 0, bData.Length);
            moShell.Flush();
        }

        /// <summary>
        /// Ends the session; true when it was still open.
        /// </summary>
        public bool Close()
        {
            if (Interlocked.Exchange(ref miClosed, 1) != 0)
                return false;
            if (moShell != null)
                moShell.Dispose();
            moClient.Disconnect();
            moClient.Dispose();
            return true;
        }
    }
}
