/*
 * Drives an SSH session to a router and answers its login prompts. Connect reads the public fields
 * (IP, port, algorithm names, SSH version and an optional identity file), opens a TCP socket, runs
 * the SSH handshake with a Reader as event receiver, and opens a shell channel. RunCommand sends
 * one line over that channel and blocks on the shared ManualResetEvent `manual`. CheckTimerThread
 * sets that event once reader.Text ends in a prompt. AuthenticateOnRouter repeatedly inspects that
 * text, answers username and password prompts, and sends "enable", calling itself until it
 * succeeds, hits an error text or passes its call limit. Connect must run first, because the later
 * methods use reader._pf and the stack frame sf that it sets.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using SSLib.SSHC;
using SSLib.PKI;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Data;
using System.Data.Common;
using WelnoRel.SAMS.UDT;
using WelnoRel.SAMS.BusinessLogicLayer;

namespace WelnoRel.SAMS.CABusinessLogicLayer.ForSSHTester
{
    /// <summary>
    /// Summary description for SSH.
    /// </summary>
    public class SSH
    {
        /// <summary>
        /// This public method receives password for telnet
        /// </summary>
        public string psTelnetPasswd 
        {
            // Write-only. Both connect methods pass the value as the SSH password, and
            // AuthenticateOnRouter sends it at the first "Password:" prompt.
            set
            {
                msTelnetPasswd = value;
            }
        }
        /// <summary>
        /// This public method receives password for enable
        /// </summary>
        public string psEnablePasswd
        {
            // Write-only. AuthenticateOnRouter sends it at a "Password:" prompt once a '>' prompt
            // has been seen or "enable" has already been sent.
            set
            {
                msEnablePasswd = value;
            }
        }
        /// <summary>
        /// This public method receives user name
        /// </summary>
        public string psUserName
        {
            // Write-only. AuthenticateOnRouter sends it at a "Username:" prompt only after a '>'
            // prompt has been seen.
            set
            {
                msUserName = value;
            }
        }
        /// <summary>
        /// This public method receives user password
        /// </summary>
        public string psUserPasswd
        {
            set
            {
                msUserPassword = value;
            }
        }
        /// <summary>
        /// This public method receives telnet user name
        /// </summary>
        public string psTelnetUserName
        {
            // Write-only. Both connect methods pass it as the SSH user name, and
            // AuthenticateOnRouter sends it at a "Username:" prompt before any '>' prompt has been
            // seen.
            set
            {
                msTelnetUserName = value;
            }
        }

        /// <summary>
        /// This method connects to non cisco router
        /// </summary>
        /// <returns>Returns true oe false</returns>
        public bool ConnectnonCisco()
        {
            // Runs the SSH handshake with interactive-password authentication and returns true
            // once SSHConnection.Connect completes without throwing. Unlike Connect, it opens no
            // shell channel and calls Disconnect on the socket right after the handshake, so this
            // path does not set reader._pf. Any exception returns false.
            CipherAlgorithm[] calg;
            PublicKeyAlgorithm[] palg;
            SSHConnectionParameter cp;
            Thread th;
            try
            {
                // Captures this method's frame into the shared sf field, which every later
                // UDTResult.Source string reads until another capture replaces it. File and line
                // values depend on debug symbols being available.
                st=new StackTrace(new StackFrame(true));
                sf=st.GetFrame(0);
                calg = new CipherAlgorithm[1];
                palg = new PublicKeyAlgorithm[1];
                // Enum.Parse throws if CAlgorithm or PAlgorithm is not a member name of its enum.
                // That sends control to the outer catch, which returns false.
                calg[0] = (CipherAlgorithm) Enum.Parse(typeof(CipherAlgorithm),CAlgorithm);
                palg[0] = (PublicKeyAlgorithm) Enum.Parse(typeof(PublicKeyAlgorithm),PAlgorithm);
                cp = new SSHConnectionParameter();
                cp.UserName = this.msTelnetUserName;
                cp.Password = this.msTelnetPasswd;
                // Any selectedSSHVer other than SSH2, including the SSH1 default, selects SSH_1.
                if(selectedSSHVer == SSHVersion.SSH2)
                {
                    cp.Protocol = SSHProtocol.SSH_2;
                }
                else
                {
                    cp.Protocol = SSHProtocol.SSH_1;
                }
        
                cp.AuthenticationType = AuthenticationType.InteractivePassword;
                cp.WindowSize = 4096;
                cp.PreferableCipherAlgorithms = calg;
                cp.PreferableHostKeyAlgorithms = palg;
                reader = new Reader();
                // A fresh unsignaled event is created before the watcher thread starts, so the
                // thread polls it. reader is created first because the thread reads reader.Text.
                manual = new ManualResetEvent(false);
                th = new System.Threading.Thread(new System.Threading.ThreadStart(this.CheckTimerThread));
                th.Start();
                this.s = new Socket(AddressFamily.InterNetwork,SocketType.Stream,System.Net.Sockets.ProtocolType.Tcp);
                // IPAddress.Parse throws on malformed text, and Connect throws if nothing accepts
                // on IP and port. Both cases end in the outer catch with a false result.
                this.s.Connect(new IPEndPoint(IPAddress.Parse(this.IP),this.port));
                try
                {
                    // The cast throws InvalidCastException unless Reader implements
                    // ISSHConnectionEventReceiver.
                    _conn = SSHConnection.Connect(cp,(ISSHConnectionEventReceiver) this.reader,s); 
                    this.s.Disconnect(false);
                }
                catch(Exception ex)
                {
                    // The socket is disconnected before the exception is rethrown. The outer catch
                    // then closes it and returns false.
                    this.s.Disconnect(false);
                    throw;
                }
                // Setting the event makes the watcher thread's loop stop at its next check.
                this.manual.Set();
                return true;
            }
            catch(Exception ex)
            {
                string msg=ex.Message;
                // The event is set on failure as well, so the watcher thread stops polling. manual
                // cannot be null here because the field has an initializer.
                this.manual.Set();
                if(this.s!=null)
                    this.s.Close();
                return false;
            }
        }

        /// <summary>
        /// This method connects to cisco router
        /// </summary>
        /// <returns>Returns true oe false</returns>
        public bool Connect()
        {
            // Builds the same parameters as ConnectnonCisco and adds a choice of identity-file
            // authentication. It then opens a shell channel and waits up to 5 seconds for the
            // watcher thread to see a prompt. It returns true only if a prompt arrives in time; a
            // timeout or any exception returns false.
            CipherAlgorithm[] calg;
            PublicKeyAlgorithm[] palg;
            SSHConnectionParameter cp;
            Thread th;
            UDTResult ObjResult;
            try
            {
                st=new StackTrace(new StackFrame(true));
                sf=st.GetFrame(0);
                calg = new CipherAlgorithm[1];
                palg = new PublicKeyAlgorithm[1];
                calg[0] = (CipherAlgorithm) Enum.Parse(typeof(CipherAlgorithm),CAlgorithm);
                palg[0] = (PublicKeyAlgorithm) Enum.Parse(typeof(PublicKeyAlgorithm),PAlgorithm);
                cp = new SSHConnectionParameter();
                cp.UserName = this.msTelnetUserName;
                cp.Password = this.msTelnetPasswd;
                if(selectedSSHVer == SSHVersion.SSH2)
                {
                    cp.Protocol = SSHProtocol.SSH_2;
                }
                else
                {
                    cp.Protocol = SSHProtocol.SSH_1;
                }

                // oChkPKE selects identity-file authentication, which needs a nonempty sIDFile.
                // Otherwise InvalidInputException reaches the outer catch and Connect returns
                // false.
                if(this.oChkPKE)
                {
                    cp.AuthenticationType = AuthenticationType.IdentityFile;
                    if(this.sIDFile.Length==0)
                        throw new InvalidInputException(InputErrorCode.INVALID_IDFILE,"No ID file specified");
                    cp.IdentityFile = this.sIDFile;

                }
                else
                {
                    cp.AuthenticationType = AuthenticationType.InteractivePassword;

                }
                cp.WindowSize = 4096;
                cp.PreferableCipherAlgorithms = calg;
                cp.PreferableHostKeyAlgorithms = palg;
                this.reader = new Reader();
                manual = new ManualResetEvent(false);
                th = new System.Threading.Thread(new System.Threading.ThreadStart(this.CheckTimerThread));
                th.Start();
                this.s = new Socket(AddressFamily.InterNetwork,SocketType.Stream,System.Net.Sockets.ProtocolType.Tcp);
                this.s.Connect(new IPEndPoint(IPAddress.Parse(this.IP),this.port));
                try
                {
                    _conn = SSHConnection.Connect(cp,(ISSHConnectionEventReceiver) this.reader,s); 
                    // The Reader receives the connection so it can act on it from its own
                    // callbacks.
                    this.reader._conn = _conn;
                    ObjResult = new UDTResult();
                    ObjResult.RetVal =2100;
                    ObjResult.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                    ObjResult.Message ="Connected";
                    ObjResult.WriteError();
                }
                catch(Exception ex)
                {
                    string msg=ex.Message;
                    throw;
                }      
                // The shell channel is stored both here and in reader._pf. RunCommand and the
                // watcher thread transmit through reader._pf, so they can only send after this
                // line.
                this.ch = _conn.OpenShell((ISSHChannelEventReceiver) this.reader);
                this.reader._pf = this.ch;
                SSHConnectionInfo info = _conn.ConnectionInfo;
                // WaitOne returns true if the watcher thread set the event within 5000 ms after
                // the text ended in ">", "#", "login:", "Username:" or "Password:". For example, a
                // banner ending in "Username:" after 2 seconds gives true. On a timeout, the
                // following Set stops the watcher thread.
                if(this.manual.WaitOne(5000,false))
                {
                    this.manual.Set();
                    return true;
                }
                        
                this.manual.Set();
                return false;
            }
            catch(Exception ex)
            {
                string msg=ex.Message;
                this.manual.Set();
                if(this.s!=null)
                    this.s.Close();
                return false;
            }
        }

        /// <summary>
        /// This method closes the connection to the router if its not already notclosed
        /// </summary>
        /// <returns>Returns true or false</returns>
        public bool Close()
        {
            // Closes the SSH connection and returns true only when this call did the closing; a
            // connection that is already closed gives false. If _conn was never assigned, the
            // IsClosed check throws, and the catch logs "Closed" and returns false.
            UDTResult ObjResult;
            try
            {
                if(!_conn.IsClosed)
                {
                    _conn.Close();
                    ObjResult = new UDTResult();
                    ObjResult.RetVal =2100;
                    ObjResult.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                    ObjResult.Message ="Closed";
                    ObjResult.WriteError();
                    return true;
                }
                return false;
            }
            catch
            {
                ObjResult = new UDTResult();
                ObjResult.RetVal =2100;
                ObjResult.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                ObjResult.Message ="Closed";
                ObjResult.WriteError();
                return false;
            }
        }

        /// <summary>
        /// This method authenticates on the router
        /// </summary>
        /// <returns>Returns a class of type UDTResult</returns>
        public UDTResult AuthenticateOnRouter()
        {
            // A recursive state machine over the router's latest output. Error texts are checked
            // before prompt endings. Each prompt is answered through RunCommand, and the next call
            // inspects the reply. A "#" ending seen after "enable" was sent ends with RetVal 2000.
            // Error texts return their own codes. More than 18 calls give 2107.
            UDTResult obj;

            obj = new UDTResult();
            // count is an instance field that only the final count > 18 branch resets. For
            // example, the 19th nested call returns 2107 at once. The caller that made it then
            // sees count > 18, resets count to 0 and returns 2107 with the "Invalid Credential"
            // message, and the frames above it pass that result up.
            count++;
            if(count > 18)
            {
                obj.RetVal = 2107;
                obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                obj.Message = "Error#3.0.0.2: Invalid Credentials";
                return obj;
            }
            else if(this.reader._ready)
            {
                // After a successful authentication, the stored text is no longer refreshed, so
                // later calls re-evaluate the last text instead of new output.
                if(!this.mbAuthenticatedSuccessFully)
                    this.msRecieveData = this.reader.Text.Trim();

                // The authentication-failed text is checked first and matches anywhere in the
                // text. "Connect failed" matches only at the end.
                if(this.msRecieveData.IndexOf(msBadCredResponse)!=-1)
                {
                    obj.RetVal = 2100;
                    obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                    obj.Message = "Error#3.0.0.2: Invalid Credentials";
                    return obj;
                }
                else if(this.msRecieveData.EndsWith("Connect failed"))
                {
                    obj.RetVal = -1;
                    obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                    obj.Message = "Error#3.0.0.3:: Connection Failed";
                    return obj;
                }
                else
                    if(this.msRecieveData.EndsWith(msSetPasswdRespose))
                {
                    // At a "Password:" prompt, the enable password is sent if a username was
                    // required, a '>' prompt was seen, or "enable" was already sent (r); otherwise
                    // the telnet password is sent. For example: "Password:" gets the telnet
                    // password, the reply "Router>" leads to "enable", and the next "Password:"
                    // gets the enable password.
                    if(this.mbUserNameRequired)
                    {
                        this.RunCommand(this.msEnablePasswd);
                    }
                    else if(this.mbTelnetConnected)
                    {
                        this.RunCommand(this.msEnablePasswd);
                    }
                    else if(r)
                    {
                        this.RunCommand(this.msEnablePasswd);
                    }
                    else
                    {
                        this.RunCommand(this.msTelnetPasswd);
                    }
                    obj = this.AuthenticateOnRouter();
                }
                else
                {

                    // Router texts reporting a missing line or enable password return at once,
                    // with no retry.
                    if((this.msRecieveData.IndexOf(msNoLinePasswdReponse))!=-1)
                    {
                        obj.RetVal = 2103;                        
                        obj.Message = "Error#3.0.0.7:Telnet Password Not Set On Cisco Router";
                        obj.WriteError();                     
                        return obj;
                    }
                    else if((this.msRecieveData.IndexOf(msNoEnablePasswdResponse))!=-1)
                    {
                        obj.RetVal = 2104;                                        
                        obj.Message = "Error#3.0.0.8:Enable Password Not Set On Cisco Router";
                        obj.WriteError();                     
                        return obj;
                    }
                    else if(this.msRecieveData.EndsWith(msConnectedToEnable))
                    {
                        if(!r)
                        {
                            r = true;
                            this.RunCommand("enable");
                        }
                        else
                        {
                            obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                            obj.Message="Authenticated";
                            obj.WriteError();                     
                            obj.RetVal=2000;
                            this.mbAuthenticatedSuccessFully = true;
                            return obj;
                        }

                        obj = this.AuthenticateOnRouter();
                    }
                    else
                        if(this.msRecieveData.EndsWith(msSetUserNameResponse))
                    {
                        // An authentication-failed text inside a reply that ends in "Username:"
                        // means the previous attempt was rejected, so the method stops instead of
                        // answering again.
                        if(this.msRecieveData.IndexOf(msBadCredResponse)!=-1)
                        {
                            obj.RetVal = 2100;
                            obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                            obj.Message = "Error#3.0.0.9:Invalid Credentials";
                            obj.WriteError();                     
                            return obj;
                        }
                        // Before any '>' prompt, the telnet user name is sent, and an empty or
                        // whitespace name fails with -1. If psTelnetUserName was never set, the
                        // field is null and Trim throws. This method has no catch, so that
                        // exception reaches the caller.
                        if(!this.mbTelnetConnected)
                        {
                            if(this.msTelnetUserName.Trim()==string.Empty)
                            {
                                // Recapturing the frame replaces the shared sf, so later Source
                                // strings from any method point into this method.
                                st=new StackTrace(new StackFrame(true));
                                sf=st.GetFrame(0);
                                obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                                obj.Message="Error#3.0.0.10:Invalid Credentials";
                                obj.ExceptionType="Error#3.0.0.10:Invalid Credentials";      
                                obj.WriteError();
                                obj.RetVal=-1;
                                return obj;
                            }
                            this.RunCommand(this.msTelnetUserName);
                        }
                        else
                        {
                            this.RunCommand(this.msUserName);                            
                        }
                        obj = this.AuthenticateOnRouter();
                    }
                    else
                    {
                        // None of the prompt endings matched, so the known error texts are checked
                        // in order, and each match returns immediately. A bad-password text is
                        // reported as an enable password error if a '>' prompt was already seen,
                        // and as a telnet password error otherwise.
                        if(this.msRecieveData.IndexOf(msBadPasswordResponse)!=-1)
                        {
                            obj.RetVal = 2100;
                            if(this.mbTelnetConnected)
                            {
                                obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                                obj.Message = "Error#3.0.0.13:Enable Password Incorrect";                            
                                obj.WriteError();
                            }
                            else
                            {
                                obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                                obj.Message = "Error#3.0.0.13:Telnet Password Incorrect";
                                obj.WriteError();
                            }
                            return obj;
                        }
                        else if(this.msRecieveData.IndexOf(msBadSecretResponse)!=-1)
                        {
                            obj.RetVal = 2105;
                            st=new StackTrace(new StackFrame(true));
                            sf=st.GetFrame(0);
                            obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                            obj.Message = "Error#3.0.0.14:"+":"+"Secret Password Incorrect";
                            obj.ExceptionType="Error#3.0.0.14:Secret Password Incorrect";
                            obj.WriteError();
                            return obj;   
                        }
                        else if(this.msRecieveData.IndexOf(msNoLoginServerRunning)!=-1)
                        {
                            obj.RetVal = 2106;
                            st=new StackTrace(new StackFrame(true));
                            sf=st.GetFrame(0);
                            obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                            obj.Message = "Error#3.0.0.15:"+":"+"No login Server Rnnning";
                            obj.ExceptionType="Error#3.0.0.15:No login Server Rnnning";                      
                            obj.WriteError();
                            return obj;                            
                        }
                        else if(this.msRecieveData.IndexOf("% Error in authentication")!=-1)                        
                        {
                            obj.RetVal = -1;
                            st=new StackTrace(new StackFrame(true));
                            sf=st.GetFrame(0);
                            obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                            obj.Message = "Error#3.0.0.21:Error in authentication";
                            obj.ExceptionType="Error#3.0.0.21:Error in authentication";
                            obj.WriteError();
                            return obj;
                        }
                        else if(this.msRecieveData.IndexOf(msInvalidLogin)!=-1)
                        {
                            obj.RetVal = 2007;
                            st=new StackTrace(new StackFrame(true));
                            sf=st.GetFrame(0);
                            obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                            obj.Message = "Error#3.0.0.16:InvalidLogin::login Invalid";
                            obj.ExceptionType="Error#3.0.0.16:login Invalid";
                            obj.WriteError();
                            return obj;                            
                        }

                        // The else binds to the inner if. For text longer than 3 characters, a '>'
                        // anywhere is taken as the user-mode prompt, which sets mbTelnetConnected
                        // and sends "enable", as with "Router>". Failing that, a '%' anywhere is
                        // reported as a connection failure. Shorter text falls through with RetVal
                        // unchanged.
                        if(this.msRecieveData.Length > 3)
                            if(this.msRecieveData.LastIndexOf('>') != -1)
                        {
                            this.mbTelnetConnected = true;
                            this.RunCommand("enable");
                            obj = this.AuthenticateOnRouter();
                        }
                        else if(this.msRecieveData.IndexOf("%") != -1)
                        {
                            obj.RetVal = -1;
                            st=new StackTrace(new StackFrame(true));
                            sf=st.GetFrame(0);
                            obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                            obj.Message = "Error#3.0.0.18:Connection Failed";
                            obj.ExceptionType="Error#3.0.0.18:Connection Failed";
                            obj.WriteError();
                            return obj;
                        }
                    }
                }
                // When no branch assigned a code (RetVal still 0), one more pass reads reader.Text
                // again. If that pass also leaves 0, the result becomes -1.
                if(!this.mbAuthenticatedSuccessFully && obj.RetVal == 0)
                {
                    obj = this.AuthenticateOnRouter();
                    if(!this.mbAuthenticatedSuccessFully && obj.RetVal == 0)
                    {
                        obj.RetVal = -1;
                    }
                }
                if (count > 18)
                {
                    count = 0;
                    obj.RetVal = 2107;
                    st=new StackTrace(new StackFrame(true));
                    sf=st.GetFrame(0);
                    obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                    obj.Message = "Error#3.0.0.19:Invalid Credential";
                    obj.ExceptionType="Error#3.0.0.19:Invalid Credential";
                    obj.WriteError();
                    return obj;
                }
                else
                    return obj;
            }
            else
            {
                obj.RetVal = -1;
                st=new StackTrace(new StackFrame(true));
                sf=st.GetFrame(0);
                obj.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                obj.ExceptionType="Error#3.0.0.20:Not Connected..";
                obj.Message = "Error#3.0.0.20:Not Connected..";
                obj.WriteError();
                return obj;
            }
        }

        /// <summary>
        /// This method holds the users writing session with the router to wait for response from the router
        /// </summary>
        private void CheckTimerThread()
        {
            // Polls once a second until the event is set. It reads the field manual on each pass
            // rather than a captured copy, so after RunCommand replaces the event, any thread
            // still running watches the new one.
            while(!this.manual.WaitOne(0))
            {
                // The sleep comes before the first check, so a prompt is detected no sooner than
                // one second after the thread starts.
                System.Threading.Thread.Sleep(1000);
                // Each ending tested here (">", "#", "login:", "Username:", "Password:") sets the
                // event and ends the thread. That releases the WaitOne in Connect or RunCommand
                // early.
                if(reader.Text.Trim().EndsWith(">"))
                {
                    this.manual.Set();
                    return;
                }
                if(reader.Text.Trim().EndsWith("#"))
                {
                    this.manual.Set();
                    return;
                }
                // A "--More--" pager prompt gets a space sent back and does not end the loop, so
                // long output keeps coming until a real prompt appears.
                if(reader.Text.Trim().EndsWith("--More--"))
                {
                    String str = " ";
                    reader._pf.Transmit(System.Text.Encoding.ASCII.GetBytes(str));  //continue to output
                }
                if(reader.Text.Trim().EndsWith("login:"))
                {
                    this.manual.Set();
                    return;
                }
                if(reader.Text.Trim().EndsWith("Username:"))
                {
                    this.manual.Set();
                    return;
                }

                if(reader.Text.Trim().EndsWith("Password:"))
                {
                    this.manual.Set();
                    return;
                }
            }
        }

        /// <summary>
        /// This method sets valid response received from router 
        /// </summary>
        /// <param name="str">This variable receives response from router</param>
        /// <returns>Returns valid response in string format</returns>
        public string GetValidString(string str)
        {
            // Returns the part of str after the first backspace, carriage return or line feed
            // (character codes 8, 13, 10). If none is found, index stays -1 and Substring(0)
            // returns the whole string. For example, "show ver\r\nRouter#" has '\r' at index 8 and
            // gives "\nRouter#". A null str throws inside the try, and the catch returns null.
            try
            {
                char[] ch=str.ToCharArray();
                int index=-1;
                for(int i=0;i<ch.Length;i++)
                {
                    if(ch[i]==8)
                    {
                        index=i;
                        break;
                    }
                    if(ch[i]==13)
                    {
                        index=i;
                        break;
                    }
                    if(ch[i]==10)
                    {
                        index=i;
                        break;
                    }
                }
                str=str.Substring(index+1);
                return str;
            }
            catch
            {
                return str;
            }
        }


        /// <summary>
        /// This method is used to write a command on the router
        /// </summary>
        /// <param name="cmd">This variable receives the command</param>
        /// <returns>Return a object type of UDTResult</returns>
        public UDTResult RunCommand(string cmd)
        {
            // The lock serializes calls on this instance. It logs the command, clears reader.Text,
            // sends the command plus "\n", and waits up to 10 seconds for the watcher thread to
            // see a prompt. On a prompt it returns RetVal 101 with the text after the first line
            // break; on a timeout it returns 2100 with the raw text. Any exception returns null.
            UDTResult res;
            string urname,upasswd;
            try
            {
                lock(this)
                {
                    res = new UDTResult();
                    res.RetVal =2100;
                    res.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                    // A command equal to either password is logged masked. The user name and any
                    // other text are logged as given.
                    bool isSecret = cmd==this.msEnablePasswd || cmd==this.msTelnetPasswd;
                    res.Message="Running Command :"+(isSecret ? "********" : cmd);
                    res.WriteError();
                    // Clearing the text before sending makes the watcher thread match only the
                    // reply. Otherwise the previous prompt still in the text would end the wait at
                    // once.
                    this.reader.Text="";
                
                    System.Threading.Thread.Sleep(1000);
                    // Each command gets a new unsignaled event and its own watcher thread, started
                    // before the command is transmitted.
                    manual = new ManualResetEvent(false);
                    urname=null;
                    upasswd=null;
                    int retrycount = 0;
                    System.Threading.Thread th = new System.Threading.Thread(new System.Threading.ThreadStart(this.CheckTimerThread));                    
                    th.Start();

                    cmd= cmd + "\n";
                
            
                    byte[] b= new byte[1];
                    int readed =0;

                    // ASCII encoding replaces any non-ASCII character with '?' before
                    // transmission.
                    byte[] a = ASCIIEncoding.ASCII.GetBytes(cmd);
                    this.reader._pf.Transmit(a);

                    // A prompt within 10000 ms gives RetVal 101 and a message with the leading
                    // echo stripped by GetValidString.
                    if(manual.WaitOne(10000,false))
                    {
                        this.manual.Set();                        
                        res.RetVal=101;
                        res.Message=GetValidString(this.reader.Text);
                    }
                    else
                    {
                        this.manual.Set();                                        
                        res = new UDTResult();
                        res.RetVal =2100;
                        res.Source="FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " +sf.GetFileLineNumber();
                        res.Message=reader.Text;
                        res.WriteError();
                    }                
                    return res;
                }
            }
            catch(Exception ex)
            {
                    // This includes a null sf or reader._pf when called before Connect.
                    // AuthenticateOnRouter ignores the return value either way.
                    return null;
            }
        
        }

        private Socket s=null;
        /// <summary>
        /// Set once a '&gt;' prompt has been seen. It switches the "Username:" answer to msUserName
        /// and the "Password:" answer to the enable password.
        /// </summary>
        private bool mbTelnetConnected=false;
        private string msEnablePasswd=null;
        private string msTelnetPasswd=null;
        private string msTelnetUserName=null;
        private SSHChannel ch = null;
        private Reader reader=null;
        /// <summary>
        /// Set when "enable" is sent at a "#" prompt. The next "#" ending then counts as success,
        /// and later "Password:" prompts get the enable password.
        /// </summary>
        private bool r = false;
        private bool mbUserNameRequired = false;
        /// <summary>
        /// Router reply texts that AuthenticateOnRouter matches, either anywhere in the text with
        /// IndexOf or at its end with EndsWith.
        /// </summary>
        private static string msNoEnablePasswdResponse = "% No password set";
        private static string msNoLinePasswdReponse = "Password required, but none set";
        private static string msEnableConsoleReponse=">";
        private static string msSetPasswdRespose="Password:";
        private static string msSetUserNameResponse="Username:";
        private static string msBadPasswordResponse="% Bad passwords";
        private static string msBadSecretResponse="% Bad secrets";
        private static string msBadCredResponse="% Authentication failed.";
        private static string msConnectedToEnable="#";
        private static string msNoLoginServerRunning="% No login server running";
        private static string msInvalidLogin="% Login invalid";

        /// <summary>
        /// Shared between the caller waiting in Connect or RunCommand and the watcher threads. It
        /// is replaced by each connect or command call.
        /// </summary>
        public ManualResetEvent manual= new ManualResetEvent(false);
        /// <summary>
        /// Parsed by IPAddress.Parse and used with an InterNetwork socket, so it must hold IPv4
        /// address text.
        /// </summary>
        public string IP="";
        /// <summary>
        /// Names parsed with Enum.Parse into the single preferred cipher and host-key algorithm.
        /// </summary>
        public string CAlgorithm="";
        public string PAlgorithm="DSA";
        private string msUserName="";
        private string msUserPassword="";
        public enum SSHVersion { SSH1, SSH2 };
        public bool oChkPKE=false;
        /// <summary>
        /// Must be set before connecting, because the endpoint is built from it as is.
        /// </summary>
        public int port = 0;
        public string sIDFile="";
        /// <summary>
        /// Counts AuthenticateOnRouter calls, including nested ones; more than 18 ends
        /// authentication with 2107.
        /// </summary>
        private int count = 0;
        private bool mbAuthenticatedSuccessFully = false;
        /// <summary>
        /// Null until AuthenticateOnRouter first finds reader._ready true. It keeps the last text
        /// read before success.
        /// </summary>
        private string msRecieveData = null;
        private SSHConnection _conn;
        public SSHVersion selectedSSHVer=SSHVersion.SSH1;
        private StackTrace st;
        /// <summary>
        /// The frame from the most recent capture. Every Source string reads it, so its file and
        /// line refer to wherever it was last captured.
        /// </summary>
        private StackFrame sf;
    }
    /// <summary>
    /// Thrown by Connect when identity-file authentication has no file. It carries an
    /// InputErrorCode and keeps its text in sMessage, which is not passed to the base Exception
    /// constructor.
    /// </summary>
    internal class InvalidInputException : Exception
    {
        private InputErrorCode iecErrorCode;
        public string sMessage;

        public InvalidInputException(InputErrorCode ErrorCode,string sMessage)
        {
            this.sMessage = sMessage;
            iecErrorCode = ErrorCode;
        }
        public InputErrorCode  ErrorCode
        {
            get
            {
                return iecErrorCode;
            }
            set
            {
                iecErrorCode = value;
            }
        }
    }
}
