/*
 * The Telnet twin of SSH.cs: connects to a Cisco device over a TCP socket, answers the Telnet
 * option negotiation (RFC 854/855) as a plain client does, logs in through the device's
 * Username:/Password:/enable dialogue and runs commands, with SSH.cs's prompts, return codes and
 * messages. A receiver thread collects the device's text without the Telnet commands.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WelnoRel.SAMS.UDT;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    /// <summary>
    /// Holds one session's socket, received text and login state; callers use ConnectToRouter, then
    /// AuthenticateOnRouter, then RunCommand, and CloseConnection last. The received text is shared
    /// with the receiver thread and is touched only under moLock.
    /// </summary>
    public class TelnetConnectionN
    {
        /// <summary>
        /// Telnet command bytes; WILL, WONT, DO and DONT are the consecutive values 251 to 254,
        /// which ReadTelnet's range test relies on.
        /// </summary>
        private const byte IAC = 255, DONT = 254, DO = 253, WONT = 252, WILL = 251, SB = 250, SE = 240;
        private const byte ECHO = 1, SUPPRESSGOAHEAD = 3;
        /// <summary>
        /// Milliseconds WaitForPrompt waits for each new piece of text, so every arrival restarts
        /// the wait rather than bounding the whole reply.
        /// </summary>
        private const int RESPONSETIMEOUT = 15000;

        private TcpClient moClient = null;
        private NetworkStream moStream = null;
        private readonly object moLock = new object();
        private StringBuilder msbReceived = new StringBuilder();
        private bool mbConnected = false;
        /// <summary>
        /// ReadTelnet's parser state, kept between reads so a command split across two socket reads
        /// is still taken out: 0 plain text, 1 after IAC, 2 after a verb awaiting its option, 3
        /// inside a subnegotiation, 4 after IAC inside one.
        /// </summary>
        private int miTelnetState = 0;
        private byte mbTelnetVerb = 0;

        private string msEnablePasswd = "";
        private string msTelnetPasswd = "";
        private string msTelnetUserName = "";
        private string msUserName = "";
        /// <summary>
        /// Set once a user-mode prompt ending in '&gt;' is seen; from then on Password: is answered
        /// with the enable password and Username: with msUserName.
        /// </summary>
        private bool mbTelnetConnected = false;
        /// <summary>
        /// Set when enable is sent from a '#' prompt; the next '#' then counts as authenticated,
        /// and a Password: prompt gets the enable password.
        /// </summary>
        private bool r = false;
        private bool mbAuthenticatedSuccessFully = false;
        /// <summary>
        /// Counts every AuthenticateOnRouter call on this object, recursive ones included; more
        /// than 18 ends the dialogue, and only the check at the end of that method clears it.
        /// </summary>
        private int count = 0;
        private static string msNoEnablePasswdResponse = "% No password set";
        private static string msNoLinePasswdReponse = "Password required, but none set";
        private static string msSetPasswdRespose = "Password:";
        private static string msSetUserNameResponse = "Username:";
        private static string msBadPasswordResponse = "% Bad passwords";
        private static string msBadSecretResponse = "% Bad secrets";
        private static string msBadCredResponse = "% Authentication failed.";
        private static string msConnectedToEnable = "#";
        private static string msNoLoginServerRunning = "% No login server running";
        private static string msInvalidLogin = "% Login invalid";

        public string psEnablePasswd
        {
            set { msEnablePasswd = value ?? ""; }
        }
        public string psTelnetPasswd
        {
            set { msTelnetPasswd = value ?? ""; }
        }
        public string psUserName
        {
            set { msUserName = value ?? ""; }
        }
        public string psTelnetUserName
        {
            set { msTelnetUserName = value ?? ""; }
        }

        /// <summary>
        /// Opens the Telnet session; RetVal 2000 once the device's first prompt has arrived.
        /// </summary>
        public UDTResult ConnectToRouter(string sHost, int iPort)
        {
            UDTResult udtResult = new UDTResult();
            udtResult.Source = "TelnetConnectionN.ConnectToRouter";
            try
            {
                moClient = new TcpClient();
                moClient.Connect(sHost, iPort);
                moStream = moClient.GetStream();
                mbConnected = true;
                // The receiver thread must run before the wait, since WaitForPrompt only wakes
                // when Receive appends text and pulses; as a background thread it does not keep
                // the process alive.
                Thread oReceiver = new Thread(new ThreadStart(Receive));
                oReceiver.IsBackground = true;
                oReceiver.Start();
                if (WaitForPrompt())
                {
                    udtResult.RetVal = 2000;
                    udtResult.Message = "Connected";
                    return udtResult;
                }
            }
            catch (SocketException)
            {
            }
            // Reached on a socket error or when no first prompt arrives in time; other exception
            // types from Connect are not caught here.
            udtResult.RetVal = 2107;
            udtResult.Message = "Not Connected to " + sHost;
            udtResult.WriteError();
            return udtResult;
        }

        /// <summary>
        /// Matches the text received since the last command against known replies in a fixed order,
        /// answers each prompt with the next credential and calls itself again until 2000, an error
        /// code, or count passes 18. Typical trace: Router&gt; sends enable, Password: sends the
        /// enable password, Router# sets r and sends enable again, and the next Router# returns
        /// 2000.
        /// </summary>
        public UDTResult AuthenticateOnRouter()
        {
            UDTResult udtResult = new UDTResult();
            udtResult.Source = "TelnetConnectionN.AuthenticateOnRouter";
            count++;
            if (count > 18)
                return Result(udtResult, 2107, "Error#3.0.0.2: Invalid Credentials", false);
            // Text left after the device closed the session is still examined; only a closed
            // session with nothing received gives this result.
            if (!mbConnected && ReceivedText().Trim() == "")
                return Result(udtResult, -1, "Error#3.0.0.20:Not Connected..", true);

            string msRecieveData = ReceivedText().Trim();
            if (msRecieveData.IndexOf(msBadCredResponse) != -1)
                return Result(udtResult, 2100, "Error#3.0.0.2: Invalid Credentials", false);
            else if (msRecieveData.EndsWith("Connect failed"))
                return Result(udtResult, -1, "Error#3.0.0.3:: Connection Failed", false);
            else if (msRecieveData.EndsWith(msSetPasswdRespose))
            {
                // The first Password: of the login dialogue gets the line password; once enable
                // has been sent, from '>' or from '#', it gets the enable password.
                RunCommand((mbTelnetConnected || r) ? msEnablePasswd : msTelnetPasswd);
                udtResult = AuthenticateOnRouter();
            }
            else if (msRecieveData.IndexOf(msNoLinePasswdReponse) != -1)
                return Result(udtResult, 2103, "Error#3.0.0.7:Telnet Password Not Set On Cisco Router", true);
            else if (msRecieveData.IndexOf(msNoEnablePasswdResponse) != -1)
                return Result(udtResult, 2104, "Error#3.0.0.8:Enable Password Not Set On Cisco Router", true);
            else if (msRecieveData.EndsWith(msConnectedToEnable))
            {
                if (r)
                {
                    mbAuthenticatedSuccessFully = true;
                    return Result(udtResult, 2000, "Authenticated", true);
                }
                r = true;
                RunCommand("enable");
                udtResult = AuthenticateOnRouter();
            }
            else if (msRecieveData.EndsWith(msSetUserNameResponse))
            {
                // With no line user name given, a Username: prompt before user mode ends the
                // dialogue with -1 instead of sending an empty line.
                if (!mbTelnetConnected && msTelnetUserName.Trim() == string.Empty)
                    return Result(udtResult, -1, "Error#3.0.0.10:Invalid Credentials", true);
                RunCommand(mbTelnetConnected ? msUserName : msTelnetUserName);
                udtResult = AuthenticateOnRouter();
            }
            else if (msRecieveData.IndexOf(msBadPasswordResponse) != -1)
                return Result(udtResult, 2100, mbTelnetConnected ? "Error#3.0.0.13:Enable Password Incorrect" : "Error#3.0.0.13:Telnet Password Incorrect", true);
            else if (msRecieveData.IndexOf(msBadSecretResponse) != -1)
                return Result(udtResult, 2105, "Error#3.0.0.14::Secret Password Incorrect", true);
            else if (msRecieveData.IndexOf(msNoLoginServerRunning) != -1)
                return Result(udtResult, 2106, "Error#3.0.0.15::No login Server Rnnning", true);
            else if (msRecieveData.IndexOf("% Error in authentication") != -1)
                return Result(udtResult, -1, "Error#3.0.0.21:Error in authentication", true);
            else if (msRecieveData.IndexOf(msInvalidLogin) != -1)
                return Result(udtResult, 2007, "Error#3.0.0.16:InvalidLogin::login Invalid", true);
            else if (msRecieveData.Length > 3 && msRecieveData.LastIndexOf('>') != -1)
            {
                mbTelnetConnected = true;
                RunCommand("enable");
                udtResult = AuthenticateOnRouter();
            }
            else if (msRecieveData.Length > 3 && msRecieveData.IndexOf("%") != -1)
                return Result(udtResult, -1, "Error#3.0.0.18:Connection Failed", true);
            else if (!mbConnected)
                return Result(udtResult, -1, "Error#3.0.0.20:Not Connected..", true);

            // RetVal 0 means no branch matched, so the buffer is examined again, possibly with
            // more text by then; a 2000 is passed on only together with
            // mbAuthenticatedSuccessFully.
            if (!mbAuthenticatedSuccessFully)
            {
                if (udtResult.RetVal == 0)
                    udtResult = AuthenticateOnRouter();
                if (!mbAuthenticatedSuccessFully && udtResult.RetVal == 2000)
                    udtResult.RetVal = -1;
            }
            if (count > 18)
            {
                count = 0;
                return Result(udtResult, 2107, "Error#3.0.0.19:Invalid Credential", true);
            }
            return udtResult;
        }

        /// <summary>
        /// Sends a command line and returns RetVal 101 with the device's text up to its next prompt,
        /// answering --More-- with a space; RetVal 2107 when the device does not answer in time.
        /// </summary>
        public UDTResult RunCommand(string cmd)
        {
            UDTResult udtResult = new UDTResult();
            udtResult.Source = "TelnetConnectionN.RunCommand";
            string sLogCmd = (cmd == msEnablePasswd || cmd == msTelnetPasswd) ? "********" : cmd;
            // lock(this) keeps whole command exchanges from overlapping; moLock guards only the
            // buffer and is released inside WaitForPrompt's Monitor.Wait so Receive can keep
            // appending.
            lock (this)
            {
                udtResult.RetVal = 2100;
                udtResult.Message = "Running Command :" + sLogCmd;
                udtResult.WriteError();
                try
                {
                    lock (moLock)
                    {
                        // Clearing before sending makes the examined text belong to this command,
                        // though text arriving between the clear and the send is kept too.
                        msbReceived.Length = 0;
                    }
                    Send(cmd + "\r\n");
                    if (!WaitForPrompt())
                    {
                        udtResult.RetVal = 2107;
                        udtResult.Message = "Response timed-out for command " + sLogCmd + "\n";
                        udtResult.WriteError();
                        return udtResult;
                    }
                    udtResult.RetVal = 101;
                    // Drops pager markers left in the text after WaitForPrompt answered them; the
                    // text still holds any echo of the command and ends with the prompt.
                    udtResult.Message = ReceivedText().Replace(" --More-- ", "").Replace("<--- More --->", "");
                }
                catch (Exception)
                {
                    udtResult.RetVal = -1;
                    udtResult.Message = "Cisco Command is " + sLogCmd + ". " + ReceivedText();
                    udtResult.WriteError();
                }
                return udtResult;
            }
        }

        public void CloseConnection()
        {
            // Clearing mbConnected makes a waiting WaitForPrompt give up at its next check, and
            // closing the client ends Receive's read loop.
            mbConnected = false;
            if (moClient != null)
                moClient.Close();
        }

        private UDTResult Result(UDTResult udtResult, int iRetVal, string sMessage, bool bLog)
        {
            udtResult.RetVal = iRetVal;
            udtResult.Message = sMessage;
            udtResult.ExceptionType = sMessage;
            if (bLog)
                udtResult.WriteError();
            return udtResult;
        }

        private string ReceivedText()
        {
            lock (moLock)
            {
                return msbReceived.ToString();
            }
        }

        private void Send(string sText)
        {
            byte[] bData = Encoding.ASCII.GetBytes(sText);
            moStream.Write(bData, 0, bData.Length);
        }

        /// <summary>
        /// Waits until the text ends with a prompt, answering --More-- with a space. False when no
        /// text arrives within the time-out or the device closed the session first.
        /// </summary>
        private bool WaitForPrompt()
        {
            // moLock is held for the whole loop; Monitor.Wait releases it while waiting, so
            // Receive can append and pulse.
            lock (moLock)
            {
                while (true)
                {
                    string sText = msbReceived.ToString().Trim();
                    // A pager marker is answered with a space and the loop waits for more text;
                    // once that arrives the text no longer ends with the marker.
                    if (sText.EndsWith("--More--") || sText.EndsWith("<--- More --->"))
                        Send(" ");
                    else if (sText.EndsWith(">") || sText.EndsWith("#") || sText.EndsWith("login:") || sText.EndsWith(msSetUserNameResponse) || sText.EndsWith(msSetPasswdRespose))
                        return true;
                    // Tested after the prompt check, so text received before the session closed
                    // still counts; false when Receive marked the session closed or no pulse came
                    // within the time-out.
                    if (!mbConnected || !Monitor.Wait(moLock, RESPONSETIMEOUT))
                        return false;
                }
            }
        }

        private void Receive()
        {
            byte[] bBuffer = new byte[65536];
            try
            {
                int iRead;
                while ((iRead = moStream.Read(bBuffer, 0, bBuffer.Length)) > 0)
                {
                    string sText = ReadTelnet(bBuffer, iRead);
                    lock (moLock)
                    {
                        msbReceived.Append(sText);
                        Monitor.PulseAll(moLock);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            // However the loop ends, waiters are woken so they see mbConnected false at once
            // instead of sitting out the time-out.
            lock (moLock)
            {
                mbConnected = false;
                Monitor.PulseAll(moLock);
            }
        }

        /// <summary>
        /// Takes the Telnet commands out of the received bytes and answers the option requests:
        /// the device may echo and suppress go-ahead, every other option is refused.
        /// </summary>
        private string ReadTelnet(byte[] bData, int iLength)
        {
            StringBuilder sbText = new StringBuilder();
            for (int i = 0; i < iLength; i++)
            {
                byte b = bData[i];
                switch (miTelnetState)
                {
                    case 0:
                        // NUL bytes are dropped, and each other byte becomes the char of the same
                        // code.
                        if (b == IAC)
                            miTelnetState = 1;
                        else if (b != 0)
                            sbText.Append((char)b);
                        break;
                    case 1:
                        // IAC IAC stands for one data byte 255.
                        if (b == IAC)
                        {
                            sbText.Append((char)b);
                            miTelnetState = 0;
                        }
                        else if (b >= WILL && b <= DONT)
                        {
                            mbTelnetVerb = b;
                            miTelnetState = 2;
                        }
                        else
                            miTelnetState = (b == SB) ? 3 : 0;
                        break;
                    case 2:
                        // Example: FF FB 01 (WILL ECHO) is answered FF FD 01 (DO ECHO); any other
                        // WILL gets DONT, every DO gets WONT, and WONT or DONT get no reply.
                        if (mbTelnetVerb == WILL)
                            moStream.Write(new byte[] { IAC, (b == ECHO || b == SUPPRESSGOAHEAD) ? DO : DONT, b }, 0, 3);
                        else if (mbTelnetVerb == DO)
                            moStream.Write(new byte[] { IAC, WONT, b }, 0, 3);
                        miTelnetState = 0;
                        break;
                    case 3:
                        if (b == IAC)
                            miTelnetState = 4;
                        break;
                    case 4:
                        // IAC SE ends the subnegotiation; IAC followed by anything else goes back
                        // to skipping.
                        miTelnetState = (b == SE) ? 0 : 3;
                        break;
                }
            }
            return sbText.ToString();
        }
    }
}
