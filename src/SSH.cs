/*
 * Drives a login and command session with a network device over SSH. Connect sets up the
 * connection held by a Reader object (login, password, port, cipher, timeout) and waits for it to
 * become ready and show a prompt; Close disconnects it. AuthenticateOnRouter reads the latest
 * received text and matches it against known prompts and error strings. It answers with a user
 * name, a password or the enable command, then calls itself on the next reply until it reaches a
 * privileged prompt or an error result. RunCommand sends one line, waits for a reply and a prompt,
 * and trims echoed and banner text before returning it in a UDTResult. All methods share the
 * reader's flags and buffers and the sf frame set by Connect, so Connect must run before the
 * others.
 */
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Diagnostics;
using WelnoRel.SAMS.OAWrapperLayer;
using System.Threading;
using WelnoRel.SAMS.UDT;
using WelnoRel.SAMS.Common;
using System.Data.Common;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    /// <summary>
    /// Holds one session's settings, credentials and login-progress flags; its methods block the
    /// calling thread while they poll the reader.
    /// </summary>
    public class SSH
    {

        private  Socket s= null;
        /// <summary>
        /// Set once a reply containing '&gt;' is seen, meaning user mode was reached. After that,
        /// Password: prompts get the enable password, Username: prompts get msUserName, and '% Bad
        /// passwords' is reported as a wrong enable password.
        /// </summary>
        private bool mbTelnetConnected = false;
        /// <summary>
        /// Sent at a Password: prompt once a user name was required, user mode was reached or
        /// 'enable' was sent; RunCommand also masks it in the log.
        /// </summary>
        private string msEnablePasswd = null;
        /// <summary>
        /// Sent at a Password: prompt only while none of the progress flags is set; it is also the
        /// SSH password given in Connect.
        /// </summary>
        private string msTelnetPasswd = null;
        /// <summary>
        /// Used as the SSH login in Connect and re-sent at a Username: prompt before user mode; if
        /// it is blank there, authentication stops with -1.
        /// </summary>
        private string msTelnetUserName = null;
        private Reader reader = null;
        /// <summary>
        /// Set when 'enable' has been sent at a '#' prompt; the next '#' reply then counts as
        /// authenticated, and later Password: prompts get the enable password.
        /// </summary>
        bool r = false;
        private bool mbUserNameRequired = false;
        /// <summary>
        /// Signalled by the CheckTimerThread watcher when a prompt appears; the event-based command
        /// variants wait on it, and Connect replaces it.
        /// </summary>
        public ManualResetEvent manual = new ManualResetEvent(false);
        /// <summary>
        /// These strings are matched against the trimmed received text in AuthenticateOnRouter. The
        /// error texts may appear anywhere in it, while the Password:, Username: and '#' prompts
        /// must end it.
        /// </summary>
        private static string msNoEnablePasswdResponse = "% No password set";
        private static string msNoLinePasswdReponse = "Password required, but none set";
        private static string msEnableConsoleReponse = ">";
        private static string msSetPasswdRespose = "Password:";
        private static string msSetUserNameResponse = "Username:";
        private static string msBadPasswordResponse = "% Bad passwords";
        private static string msBadSecretResponse = "% Bad secrets";
        private static string msBadCredResponse = "% Authentication failed.";
        private static string msConnectedToEnable = "#";
        private static string msNoLoginServerRunning = "% No login server running";
        private static string msInvalidLogin = "% Login invalid";
        /// <summary>
        /// Host passed to the connection in Connect.
        /// </summary>
        public string IP="";
        /// <summary>
        /// "TripleDES", "AES128" and "Blowfish" pick that cipher; any other value, including the
        /// empty default, falls back to TripleDES.
        /// </summary>
        public string CAlgorithm = "";
        public string PAlgorithm = "DSA";
        private string msUserName = "";
        private string msUserPassword = "";
        public bool oChkPKE = false ;
        /// <summary>
        /// Passed to the connection's Port unchanged, so it must be set before Connect.
        /// </summary>
        public int port=0;
        public string psTelnetPasswd
        {
            set
            {
                msTelnetPasswd = value;
            }
        }
        public string psEnablePasswd
        {
            set
            {
                msEnablePasswd = value;
            }
        }
        public string psUserName
        {
            set
            {
                msUserName = value;
            }
        }
        public string psUserPasswd
        {
            set
            {
                msUserPassword = value;
            }
        }
        public string psTelnetUserName
        {
            set
            {
                msTelnetUserName = value;
            }
        }
        public string sIDFile = "";
        public enum SSHVersion { SSH1, SSH2 };
        public SSHVersion selectedSSHVer = SSHVersion.SSH1;
        /// <summary>
        /// Counts every AuthenticateOnRouter call, including recursive ones. It is only reset when
        /// the end-of-method check finds it above 18, so at most 18 calls take part in one login
        /// chain.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Once true, AuthenticateOnRouter stops taking new snapshots of the reader and
        /// reclassifies the stored msRecieveData.
        /// </summary>
        bool mbAuthenticatedSuccessFully = false;
        /// <summary>
        /// Loop condition for CheckTimerThread; setting it true makes a running watcher exit after
        /// its current 5-second sleep.
        /// </summary>
        bool mbTimerStopped = false;
        /// <summary>
        /// Trimmed snapshot of reader.ssReceivedData that AuthenticateOnRouter classifies.
        /// </summary>
        string msRecieveData = null;
        private static SSLib.SSHC.SSHConnection _conn;
        /// <summary>
        /// Frame captured in Connect and refreshed in some error branches; its file name, method
        /// and line fill UDTResult.Source, so methods that log need Connect to have run first.
        /// </summary>
        private System.Diagnostics.StackTrace st;
        System.Diagnostics.StackFrame sf;
        /// <summary>
        /// Builds a new Reader and event, applies credentials, port, automatic protocol selection,
        /// cipher and a timeout of 180, then connects to IP. It returns true only when
        /// reader._ready turns on within WaitforConnect's roughly 31 seconds and
        /// CheckTimerThreadNoThread finds a prompt or an empty buffer without flagging failure.
        /// Otherwise it logs 2107 when the reader never became ready, calls Close and returns
        /// false. Any exception also gives false.
        /// </summary>
        public bool Connect()
        {
            try
            {
                st = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                sf = st.GetFrame(0);

                reader = new Reader();
                manual = new ManualResetEvent(false);
                reader._conn.Login = this.msTelnetUserName;
                reader._conn.Password = msTelnetPasswd;
                reader._conn.Port = port;
                reader._conn.Protocol = WeOnlyDo.Client.SSH.SupportedProtocols.SSHAuto;
                if (this.CAlgorithm == "TripleDES")
                {
                    reader._conn.Encryption = WeOnlyDo.Client.SSH.EncryptionMethods.TripleDES;
                }
                else if (this.CAlgorithm == "AES128")
                {
                    reader._conn.Encryption = WeOnlyDo.Client.SSH.EncryptionMethods.AES128;
                }
                else if (this.CAlgorithm == "Blowfish")
                {
                    reader._conn.Encryption = WeOnlyDo.Client.SSH.EncryptionMethods.Blowfish;
                }
                else
                {
                    reader._conn.Encryption = WeOnlyDo.Client.SSH.EncryptionMethods.TripleDES;
                }
                reader._conn.Timeout = 180;
                try
                {
                    // Cleared before connecting so WaitforConnect only succeeds on readiness from
                    // this attempt.
                    reader._ready = false;
                    reader._conn.Connect(IP);
                    if (!WaitforConnect())
                    {
                        UDTResult udtResult = new UDTResult();
                        udtResult.RetVal = 2107;
                        udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                        udtResult.Message = "Not Connected to " + IP.ToString();
                        udtResult.WriteError();
                        Close();
                        return false;
                    }
                    reader.connectionfailed = false;
                    // Waits for the banner to end in a prompt. After 31 checks about 500 ms apart
                    // it sets connectionfailed, which becomes Close and false here.
                    CheckTimerThreadNoThread();
                    if (reader.connectionfailed)
                    {
                        Close();
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // The session is closed on any connection error; Close's own result does not
                    // change the false return.
                    if (Close())
                    {

                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                
                return false;
            }
        }
        /// <summary>
        /// Disconnects only while reader.closed is false, logs "Closed" with 2100 and returns true.
        /// An already closed reader gives false and nothing is logged. An exception during
        /// disconnect is logged the same way but returns false.
        /// </summary>
        public bool Close()
        {
            try
            {
                if (!reader.closed)
                {
                    reader._conn.Disconnect();
                    UDTResult udtResult = new UDTResult();
                    udtResult.RetVal = 2100;
                    udtResult.Source = "FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " + sf.GetFileLineNumber();
                    udtResult.Message = "Closed";
                    udtResult.WriteError();
                    return true;
                }
                return false;
            }
            catch
            {
                UDTResult udtResult = new UDTResult();
                udtResult.RetVal = 2100;
                udtResult.Source = "FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " + sf.GetFileLineNumber();
                udtResult.Message = "Closed";
                udtResult.WriteError();
                return false;
            }
        }

        /// <summary>
        /// Walks the login dialogue one reply at a time. It classifies the current text, answers a
        /// prompt through RunCommand, waits for data and then calls itself to handle the new reply.
        /// The caller gets the deepest call's result: 2000 with mbAuthenticatedSuccessFully set on
        /// success, or an error code (2100, 2103 to 2107, 2007 or -1) with a message.
        /// </summary>
        public UDTResult AuthenticateOnRouter()
        {
            UDTResult udtResult = new UDTResult();
            count++;
            // Because count is shared across the recursion, the 19th call in a chain returns 2107
            // at once; the caller's end check then resets the counter.
            if (count > 18)
            {
                udtResult.RetVal = 2107;
                udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                udtResult.Message = "Error#3.0.0.2: Invalid Credentials";
                return udtResult;

            }
            // Without a ready connection the else branch returns -1 with "Not Connected".
            if (reader._ready)
            {
                // After success the stored snapshot still ends in '#' with r set, so a later call
                // returns Authenticated again without reading new data.
                if (!this.mbAuthenticatedSuccessFully)
                {

                    msRecieveData = reader.ssReceivedData.Trim();
                }
                // The failure text is tested before the prompt endings, so a reply that reports
                // the failure and then prompts again is still treated as a failure.
                if (msRecieveData.IndexOf(msBadCredResponse) != -1)
                {
                    udtResult.RetVal = 2100;
                    udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                    udtResult.Message = "Error#3.0.0.2: Invalid Credentials";
                    return udtResult;
                }
                else if (msRecieveData.EndsWith("Connect failed"))
                {
                    udtResult.RetVal = -1;
                    udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                    udtResult.Message = "Error#3.0.0.3:: Connection Failed";
                    return udtResult;

                }
                else if (msRecieveData.EndsWith(msSetPasswdRespose))
                {

                    // The same Password: prompt gets different answers by progress: after a
                    // required user name, after user mode or after 'enable', it is the enable
                    // password; before all of these it is the line password.
                    if (this.mbUserNameRequired)
                    {
                        reader.dataReceived = false;
                        RunCommand(msEnablePasswd);
                        // RunCommand has already waited for a reply, so this wait normally returns
                        // at once; its result is ignored and the recursive call below decides from
                        // whatever text arrived.
                        if (!WaitforDataReceived())
                        {
                        }
                        // Records the reply to the enable password, which RunCommand later uses to
                        // strip an echoed enable error from the start of command output.
                        reader.error_start = reader.Text;
                    }
                    else if (mbTelnetConnected)
                    {
                        reader.dataReceived = false;
                        RunCommand(msEnablePasswd);
                        if (!WaitforDataReceived())
                        {
                        }

                        reader.error_start = reader.Text;
                    }
                    else if (r)
                    {
                        reader.dataReceived = false;
                        RunCommand(msEnablePasswd);
                        if (!WaitforDataReceived())
                        {
                        }
                        reader.error_start = reader.Text;

                    }
                    else
                    {

                        reader.dataReceived = false;
                        RunCommand(msTelnetPasswd);

                        if (!WaitforDataReceived())
                        {
                        }

                    }

                    // Classifies the reply to the password just sent; its result becomes this
                    // call's result.
                    udtResult = AuthenticateOnRouter();

                }
                else if (msRecieveData.IndexOf(msNoLinePasswdReponse) != -1)
                {
                    // No line password is configured on the device, so the dialogue stops with
                    // 2103; no Source is set on this result.
                    udtResult.RetVal = 2103;
                    udtResult.Message = "Error#3.0.0.7:Telnet Password Not Set On Cisco Router";
                    udtResult.WriteError();
                    return udtResult;

                }
                else if (msRecieveData.IndexOf(msNoEnablePasswdResponse) != -1)
                {
                    udtResult.RetVal = 2104;
                    udtResult.Message = "Error#3.0.0.8:Enable Password Not Set On Cisco Router";
                    udtResult.WriteError();
                    return udtResult;

                }
                else if (msRecieveData.EndsWith(msConnectedToEnable))
                {
                    // At the first '#' prompt 'enable' is sent once and r is set; the next '#'
                    // reply counts as privileged mode. For example, 'host#' with r false sends
                    // enable, and the following call sees 'host#' with r true and returns 2000.
                    if (!r)
                    {
                        r = true;
                        reader.dataReceived = false;
                        RunCommand("enable");
                        if (!WaitforDataReceived())
                        {
                        }
                    }
                    else
                    {
                        udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                        udtResult.Message = "Authenticated";
                        udtResult.WriteError();
                        udtResult.RetVal = 2000;
                        mbAuthenticatedSuccessFully = true;
                        return udtResult;

                    }

                    udtResult = AuthenticateOnRouter();

                }
                else if (msRecieveData.EndsWith(msSetUserNameResponse))
                {

                    if (msRecieveData.IndexOf(msBadCredResponse) != -1)
                    {
                        udtResult.RetVal = 2100;
                        udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                        udtResult.Message = "Error#3.0.0.9:Invalid Credentials";
                        udtResult.WriteError();
                        return udtResult;

                    }
                    else if (!mbTelnetConnected)
                    {
                        // A blank SSH login is not sent as an empty line; it ends the attempt with
                        // -1 and 3.0.0.10.
                        if (string.IsNullOrWhiteSpace(this.msTelnetUserName))
                        {
                            st = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                            sf = st.GetFrame(0);
                            udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                            udtResult.Message = "Error#3.0.0.10:Invalid Credentials";
                            udtResult.ExceptionType = "Error#3.0.0.10:Invalid Credentials";
                            udtResult.WriteError();
                            udtResult.RetVal = -1;
                            return udtResult;
                        }
                        reader.dataReceived = false;
                        RunCommand(msTelnetUserName);
                        if (!WaitforDataReceived())
                        {
                        }
                    }
                    else
                    {
                        // After user mode, the Username: prompt is answered with the value set
                        // through psUserName rather than the SSH login.
                        reader.dataReceived = false;
                        RunCommand(msUserName);
                        if (!WaitforDataReceived())
                        {
                        }
                    }
                    udtResult = AuthenticateOnRouter();
                }



                else if (msRecieveData.IndexOf(msBadPasswordResponse) != -1)
                {
                    udtResult.RetVal = 2100;
                    // The rejected password was the enable password if user mode had been reached,
                    // and otherwise the line password.
                    if (mbTelnetConnected)
                    {
                        udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                        udtResult.Message = "Error#3.0.0.13:Enable Password Incorrect";
                        udtResult.WriteError();
                    }
                    else
                    {
                        udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                        udtResult.Message = "Error#3.0.0.13:Telnet Password Incorrect";
                        udtResult.WriteError();
                    }
                    return udtResult;

                }
                else if (msRecieveData.IndexOf(msBadSecretResponse) != -1)
                {
                    // Each remaining device error maps to its own code: bad secret 2105, no login
                    // server 2106, authentication error -1, invalid login 2007. Refreshing sf
                    // makes Source point into this method instead of Connect.
                    udtResult.RetVal = 2105;
                    st = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                    sf = st.GetFrame(0);
                    udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                    udtResult.Message = "Error#3.0.0.14::Secret Password Incorrect";
                    udtResult.ExceptionType = "Error#3.0.0.14:Secret Password Incorrect";
                    udtResult.WriteError();
                    return udtResult;

                }
                else if (msRecieveData.IndexOf(msNoLoginServerRunning) != -1)
                {
                    udtResult.RetVal = 2106;
                    st = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                    sf = st.GetFrame(0);
                    udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                    udtResult.Message = "Error#3.0.0.15::No login Server Rnnning";
                    udtResult.ExceptionType = "Error#3.0.0.15:No login Server Rnnning";
                    udtResult.WriteError();
                    return udtResult;

                }
                else if (msRecieveData.IndexOf(@"% Error in authentication") != -1)
                {
                    udtResult.RetVal = -1;
                    st = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                    sf = st.GetFrame(0);
                    udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                    udtResult.Message = "Error#3.0.0.21:Error in authentication";
                    udtResult.ExceptionType = "Error#3.0.0.21:Error in authentication";
                    udtResult.WriteError();
                    return udtResult;

                }
                else if (msRecieveData.IndexOf(msInvalidLogin) != -1)
                {
                    udtResult.RetVal = 2007;
                    st = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                    sf = st.GetFrame(0);
                    udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                    udtResult.Message = "Error#3.0.0.16:InvalidLogin::login Invalid";
                    udtResult.ExceptionType = "Error#3.0.0.16:login Invalid";
                    udtResult.WriteError();
                    return udtResult;

                }
                if (msRecieveData.Length > 3 && udtResult.RetVal == 0)
                   if (msRecieveData.LastIndexOf('>')!=-1)
                    {

                        mbTelnetConnected = true;
                        reader.dataReceived = false;
                        RunCommand("enable");
                        if (!WaitforDataReceived())
                        {
                        }
                        udtResult = AuthenticateOnRouter();
                    }
                   else
                   {
                       if (msRecieveData.IndexOf("%") != -1)
                       {
                           udtResult.RetVal = -1;
                           st = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                           sf = st.GetFrame(0);
                           udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                           udtResult.Message = "Error#3.0.0.18:Connection Failed";
                           udtResult.ExceptionType = "Error#3.0.0.18:Connection Failed";
                           udtResult.WriteError();
                           return udtResult;

                       }
                   }

            }
            else
            {
                udtResult.RetVal = -1;
                st = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                sf = st.GetFrame(0);
                udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                udtResult.ExceptionType = "Error#3.0.0.20:Not Connected..";
                udtResult.Message = "Error#3.0.0.20:Not Connected..";
                udtResult.WriteError();
                return udtResult;

            }

            // Text that matched nothing and set no code gets one more recursive pass. If that pass
            // still leaves 0 without success, the result becomes -1, so an unfinished login is not
            // reported as 0.
            if (!mbAuthenticatedSuccessFully && udtResult.RetVal == 0)
            {
                udtResult = AuthenticateOnRouter();
                if (!mbAuthenticatedSuccessFully && udtResult.RetVal == 0)
                {
                    udtResult.RetVal = -1;
                }
            }

            // Checked again after the recursion unwinds: the first caller that sees count above 18
            // resets it to 0 and replaces the deeper result with 2107. Callers further up see 0
            // and pass that 2107 on.
            if (count > 18)
            {
                count = 0;
                udtResult.RetVal = 2107;
                st = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                sf = st.GetFrame(0);
                udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                udtResult.Message = "Error#3.0.0.19:Invalid Credential";
                udtResult.ExceptionType = "Error#3.0.0.19:Invalid Credential";
                udtResult.WriteError();
                return udtResult;
            }
            else
                return udtResult;
        }

        /// <summary>
        /// Watcher run on its own thread by the event-based command variants. Every 5 seconds it
        /// inspects reader.Text and signals manual when the text ends in a prompt ('&gt;' but not
        /// the bracketed More marker, '#', '#' followed by one character, login:, Username:,
        /// Password:) or is empty. On a paging marker it sends a space and keeps looping.
        /// </summary>
        private void CheckTimerThread()
        {
            while (!mbTimerStopped)
            {
                System.Threading.Thread.Sleep(5000);


                if (reader.Text.Trim().EndsWith(">") && !reader.Text.Trim().EndsWith("<--- More --->"))
                {
                    manual.Set();
                    return;
                }
                else if (reader.Text.Trim().EndsWith("#"))
                {
                    manual.Set();
                    return ;
                }

                else if (reader.Text.Trim().Length > 0)
                {
                    // Accepts a '#' prompt followed by one more character; for example 'sw1#a'
                    // loses its last character and then ends in '#'.
                    if (reader.Text.Trim().Substring(0, reader.Text.Trim().Length - 1).EndsWith("#"))
                    {
                        manual.Set();
                        return ;
                    }
                }
                // A space asks the device for the next page; the loop continues until a prompt
                // appears or mbTimerStopped is set.
                if (reader.Text.Trim().EndsWith("--More--") || reader.Text.Trim().EndsWith("<--- More --->"))
                {
                    string sTemp = " ";
                    reader._conn.Send(sTemp);
                }
                else if (reader.Text.Trim().EndsWith("login:"))
                {
                   manual.Set();
                   return ;
                }
                else if (reader.Text.Trim().EndsWith("Username:"))
                {
                    manual.Set();
                    return;
                }
                else if (reader.Text.Trim().EndsWith("Password:"))
                {
                    manual.Set();
                    return;
                }
                else if (reader.Text.Trim() == "")
                {
                    manual.Set();
                    return;
                }
            }
        }
        /// <summary>
        /// Blocking prompt wait used by Connect and RunCommand. It checks reader.Text before each
        /// 500 ms sleep and returns as soon as the text ends in a prompt or is empty. It answers
        /// paging markers with a space and a data wait, and after 31 checks without a prompt it
        /// sets reader.connectionfailed.
        /// </summary>
        private void CheckTimerThreadNoThread()
        {
            reader.connectionfailed = false;
            int iWaits = 0;
            while (true)
            {



                if (reader.Text.Trim().EndsWith(">") && !reader.Text.Trim().EndsWith("<--- More --->"))
                {
                    return;
                }
                else if (reader.Text.Trim().EndsWith("#"))
                {
                    return;
                }
               
                // Paging rounds count toward iWaits, and each may wait about 16 s for data, so a
                // listing of more than 30 pages ends with connectionfailed set.
                if (reader.Text.Trim().EndsWith("--More--") || reader.Text.Trim().EndsWith("<--- More --->"))
                {
                    string sTemp = " ";
                    reader.dataReceived = false;
                    reader._conn.Send(sTemp);
                    if (!WaitforDataReceived())
                    {
                    }
                }
                else if (reader.Text.Trim().EndsWith("login:"))
                {
                    return;
                }
                else if (reader.Text.Trim().EndsWith("Username:"))
                {
                    return;
                }
                else if (reader.Text.Trim().EndsWith("Password:"))
                {
                    return;
                }
                else if (reader.Text.Trim() == "")
                {
                    return;
                }
                // The pre-increment reaches 31 on the 31st check, after 30 sleeps of 500 ms, so
                // about 15 seconds plus any paging waits.
                if (++iWaits > 30)
                {
                    this.reader.connectionfailed = true;
                    return;
                }
                System.Threading.Thread.Sleep(500);
            }
        }
        /// <summary>
        /// Cleans a reply for the caller. It finds the first '#' within the first 50 characters or
        /// the first BEL (char 7) anywhere, whichever comes first, and drops the text up to and
        /// including it. The text is kept whole if it has exactly one '#' past index 0. Then every
        /// ' --More--' is removed. On an exception the input comes back unchanged; a null input
        /// gives null.
        /// </summary>
        public string GetValidString(string str)
        {
            try
            {
                char[] c = str.ToCharArray();
                int data = 0;
                for (int i = 0; i < c.Length; i++)
                {
                    if (c[i] == '#')
                    {
                        if (i < 50)
                        {
                            data = i;
                            break;
                        }
                    }
                    else if (c[i] == (char)7)
                    {
                        data = i;
                        break;
                    }

                }
                // A single '#' is taken as the closing prompt, so nothing is cut. For example,
                // 'a#cmd\r\nout\r\na#' has two, so the text is cut after index 1, leaving
                // 'cmd\r\nout\r\na#'. With no '#' but a BEL, the text after the BEL is kept.
                if (str.IndexOf("#") == str.LastIndexOf("#") && str.IndexOf("#") > 0)
                { }
                else if (data > 0)
                {
                    str = str.Substring(data + 1);
                }
               
                while (true)
                {
                    // Removes 9 characters, the length of ' --More--' including its leading space;
                    // the loop repeats until no occurrence is left.
                    int iTempIndex = str.IndexOf(" --More--");
                    if (iTempIndex == -1)
                    {
                        break;
                    }
                    else
                        str = str.Remove(iTempIndex, 9);
                }
                return str;
            }
            catch
            {
                return str;
            }
        }
        /// <summary>
        /// Empties the buffer so the next snapshot holds only new text; errors, for example before
        /// Connect has created the reader, are ignored.
        /// </summary>
        public void  ClearReaderReceivedData()
        {
            try
            {
                reader.ssReceivedData = "";
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Checks reader.dataReceived once a second and returns true as soon as it is set. It
        /// returns false after 16 checks and 16 one-second sleeps. Callers clear the flag before
        /// sending so that an earlier reply does not count.
        /// </summary>
        public bool WaitforDataReceived()
        {
            int count = 0;
            while (true)
            {
                if (count > 15)
                {
                    return false;
                }
                if (reader.dataReceived)
                {
                    return true;
                }
                else
                {
                    count++;
                    System.Threading.Thread.Sleep(1000);
                }

            }
      
        }
        /// <summary>
        /// Same polling for reader._ready: 31 checks one second apart, so false after about 31
        /// seconds.
        /// </summary>
        public bool WaitforConnect()
        {
            int count = 0;
            while (true)
            {
                if (count > 30)
                {
                    return false;
                }
                else
                {
                    if (reader._ready)
                    {
                        return true;
                    }
                }
                count++;
                System.Threading.Thread.Sleep(1000);
            }

        }
        /// <summary>
        /// Sends one line and returns the cleaned reply. Under a lock on this instance it logs the
        /// command, clears both reader buffers, appends a newline, sends, waits for data (2107 on
        /// timeout) and then waits for a prompt. RetVal 101 marks a reply, and Message holds the
        /// trimmed text. Any exception gives -1 with the raw reader.Text in the message.
        /// </summary>
        public UDTResult RunCommand(string cmd)
        {
            UDTResult udtResult = new UDTResult();
            // Masks by value comparison: any command equal to either password string is logged as
            // asterisks.
            string sLogCmd = (cmd == msEnablePasswd || cmd == msTelnetPasswd) ? "********" : cmd;
            try
            {
                lock (this)
                {

                    udtResult.RetVal = 2100;
                    udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                    udtResult.Message = "Running Command :" + sLogCmd;
                    udtResult.WriteError();
                    // Both buffers are cleared before sending so the prompt checks and trimming
                    // below see only this command's output.
                    reader.Text = "";
                    reader.ssReceivedData = "";
                    cmd += "\n";
                    reader.dataReceived = false;
                    reader._conn.Send(cmd);
                    if (!WaitforDataReceived())
                    {
                        udtResult.RetVal = 2107;
                        udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                        udtResult.Message = "Response timed-out for command " + sLogCmd + "\n";
                        udtResult.WriteError();
                        return udtResult;
                    }
                    CheckTimerThreadNoThread();
                    udtResult.RetVal = 101;
                    // Strips the recorded enable reply followed by that exact error line; 53 is
                    // the length of the error text, so the remainder starts right after it.
                    if (reader.ssReceivedData.StartsWith(reader.error_start + "enable^ERROR: % Invalid input detected at '^' marker."))
                    {
                        reader.ssReceivedData = reader.ssReceivedData.Substring(reader.error_start.Length + 53);
                    }
                    // Removes a leading block made of the help hint, a '>' prompt, 'enable', a
                    // masked Password: line and a '#' prompt echoing 'enable'. It is removed only
                    // when the match starts the text.
                    Regex r1 = new Regex(@"Type help or '\?' for a list of available commands.[a-z A-Z 0-9 - _ /]*> \r\n\r[a-z A-Z 0-9 - _ /]*>enable\r\nPassword:\**\r\n\r[a-z A-Z 0-9 - _ /]*#enable\r\nType help or '\?' for a list of available commands.");
                    Match m = r1.Match(reader.ssReceivedData);
                    if (m.Success)
                    {
                        if (reader.ssReceivedData.StartsWith(m.Value))
                        {
                            reader.ssReceivedData = reader.ssReceivedData.Substring(m.Value.Length);
                        }
                    }
                    // For replies longer than 50 characters, text before the last '#' within the
                    // first 50 is dropped and the '#' kept, so 'host#show ver...' becomes '#show
                    // ver...'. A '#' at index 0 keeps everything.
                    if (reader.ssReceivedData.Length > 50)
                    {
                        if (reader.ssReceivedData.Substring(0, 50).LastIndexOf('#')>0)
                        {
                            reader.ssReceivedData = reader.ssReceivedData.Substring(reader.ssReceivedData.Substring(0, 50).LastIndexOf('#'));
                        }
                    }
             
                    udtResult.Message = GetValidString(reader.ssReceivedData);
                    return udtResult;
                }
            }
            catch (Exception ex)
            {
                udtResult.RetVal = -1;
                udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                udtResult.Message = "Cisco Command is " + sLogCmd + ". " + reader.Text;
                udtResult.WriteError();
                return udtResult;
            }
        }
        /// <summary>
        /// Variant that waits on the event instead of polling. It resets manual, starts
        /// CheckTimerThread on a new thread, sends the line and waits up to 10 seconds. On a signal
        /// it calls CheckTimerThread on the calling thread, which sleeps at least 5 seconds and
        /// returns at a prompt, then trims like RunCommand but without the banner pattern. On
        /// timeout it returns 2100 with the raw text; any exception gives null.
        /// </summary>
        public UDTResult RunCommandCopy(string cmd)
        {
            try
            {
                lock (this)
                {
                    UDTResult udtResult = new UDTResult();
                    udtResult.RetVal = 2100;
                    udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                    udtResult.Message = "Running Command :" + cmd;
                    udtResult.WriteError();
                    reader.Text = "";
                    cmd += "\n";
                    // Pauses one second before sending while the reader reports closed.
                    if (reader.closed)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    // Resetting before the watcher starts keeps an earlier signal from releasing
                    // this wait.
                    manual.Reset();
                    mbTimerStopped = false;
                    new Thread(new ThreadStart(CheckTimerThread)).Start();
                    reader._conn.Send(cmd);
                    if (manual.WaitOne(10000, false))
                    {
                        CheckTimerThread();
                        udtResult.RetVal = 101;
                        if (reader.ssReceivedData.StartsWith(reader.error_start + "enable^ERROR: % Invalid input detected at '^' marker."))
                        {
                            reader.ssReceivedData = reader.ssReceivedData.Substring(reader.error_start.Length + 53);
                        }
                        if (reader.ssReceivedData.Length > 50)
                        {
                            if (reader.ssReceivedData.Substring(0, 50).LastIndexOf('#') > 0)
                            {
                                reader.ssReceivedData = reader.ssReceivedData.Substring(reader.ssReceivedData.Substring(0, 50).LastIndexOf('#'));
                            }
                        }
                        udtResult.Message = GetValidString(reader.ssReceivedData);
                        return udtResult;
                    }
                    // Lets the watcher thread exit after its next sleep, since no prompt arrived
                    // in time.
                    mbTimerStopped = true;
                    udtResult.RetVal = 2100;
                    udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                    udtResult.Message = reader.Text;
                    udtResult.WriteError();
                    return udtResult;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Event-based variant with a 20-second wait. It pauses one second, replaces manual with a
        /// fresh event, starts the watcher, sends and waits. On a signal it returns 101 with
        /// GetValidString applied to ssReceivedData and no prefix trimming; on timeout it returns
        /// 2100 with the raw text. Any exception gives null.
        /// </summary>
        public UDTResult oldRunCommandold(string cmd)
        {
            try
            {
                lock (this)
                {
                    UDTResult udtResult = new UDTResult();
                    udtResult.RetVal = 2100;
                    udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                    udtResult.Message = "Running Command :" + cmd;
                    udtResult.WriteError();
                    reader.Text = "";
                    System.Threading.Thread.Sleep(1000);
                    // The new event is created before the watcher starts, so the watcher signals
                    // the same object waited on below.
                    this.manual = new ManualResetEvent(false);
                    Thread expTimerThread = new Thread(new ThreadStart(CheckTimerThread));
                    mbTimerStopped = false;
                    expTimerThread.Start();
                    cmd += "\n";
                    reader._conn.Send(cmd);
                    if (this.manual.WaitOne(20000, false))
                    {
                        mbTimerStopped = true;
                        udtResult.RetVal = 101;
                        udtResult.Message = GetValidString(reader.ssReceivedData);
                        return udtResult;
                    }
                    mbTimerStopped = true;
                    udtResult = new UDTResult();
                    udtResult.RetVal = 2100;
                    udtResult.Source="FileName: "+ sf.GetFileName()+"\r\nMethod: "+ sf.GetMethod().Name + " \r\nLine#: " +    sf.GetFileLineNumber();
                    udtResult.Message = reader.Text;
                    udtResult.WriteError();
                    return udtResult;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

    }
}
