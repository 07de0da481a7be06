/*
 * Wraps an SSH client so that shell output builds up as one string with escape sequences removed,
 * and keeps flags that other code polls to tell whether the session is connected, ready or closed.
 * The constructor wires four client events. Only the state-change handler sets the ready and
 * closed flags from the client's state, while the data handler cleans each received chunk and
 * appends it. Text and ssReceivedData keep growing for the object's lifetime and are never cleared
 * here. The On* methods are callbacks that log to the console or adjust the same fields.
 */
using System;
using System.Text;
using System.Net.Sockets;
using WelnoRel.SAMS.CABusinessLogicLayer;
using WelnoRel.SAMS.Common;
using WelnoRel.SAMS.BusinessLogicLayer;
using System.Data;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Win32;

using WeOnlyDo.Client;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    internal class Reader
    {
        public WeOnlyDo.Client.SSH _conn;
        public bool _ready;
        /// <summary>
        /// Set false while a chunk is being processed and true once Text holds it, so code polling
        /// the flag can wait for fresh output.
        /// </summary>
        public bool dataReceived = false;

        public void ReaderReady()
        {
            _ready = true;
        }

        public void ReaderClose()
        {
            _conn.Disconnect();
        }

        /// <summary>
        /// Starts true and is cleared only when the client reports the Connected state.
        /// </summary>
        public bool closed = true;
        public string Text = "";
        public string error_start = "";
        public string ssReceivedData = "";
        public bool connectionfailed = false;

        public Reader()
        {
            dataReceived = false;
            _ready = false;
            _conn = new WeOnlyDo.Client.SSH();
            _conn.LicenseKey = "YOUR-LICENSE-KEY";
            _conn.ConnectedEvent += new WeOnlyDo.Client.SSH.ConnectedDelegate(Ssh_ConnectedEvent);
            _conn.DisconnectedEvent += new WeOnlyDo.Client.SSH.DisconnectedDelegate(Ssh_DisconnectedEvent);
            _conn.DataReceivedEvent += new WeOnlyDo.Client.SSH.DataReceivedDelegate(Ssh_DataReceivedEvent);
            _conn.StateChangedEvent += new WeOnlyDo.Client.SSH.StateChangedDelegate(Ssh_StateChangedEvent);
        }

        delegate void ConnectedCallback(System.Object Sender, WeOnlyDo.Client.SSH.ConnectedArgs args);
        private void Ssh_ConnectedEvent(System.Object Sender, WeOnlyDo.Client.SSH.ConnectedArgs args)
        {
            if (args.Error == null)
            {
            }
            else
            {
                connectionfailed = true;
            }
        }

        delegate void DisconnectedCallback(System.Object Sender, System.EventArgs Args);
        private void Ssh_DisconnectedEvent(System.Object Sender, System.EventArgs Args)
        {
        }

        private void Ssh_DataReceivedEvent(System.Object Sender, WeOnlyDo.Client.SSH.DataReceivedArgs Args)
        {
            dataReceived = false;
            byte[] receiveddata = _conn.ReceiveData();
            // Sized at twice the input because an escape sequence can emit a two-byte line break;
            // j counts the bytes actually written.
            byte[] tempdata = new byte[receiveddata.Length * 2];
            int index = 0;
            int j = 0;
            while (index < receiveddata.Length)
            {
                // An escape byte (27) starts a skip over bytes up to and including the first ASCII
                // letter. When that letter is 109, a CR LF pair (13, 10) is emitted.
                if (receiveddata[index] == 27)
                {
                    while (index < receiveddata.Length && !((receiveddata[index] > 64 && receiveddata[index] < 91) || (receiveddata[index] > 96 && receiveddata[index] < 123))) { index++; }
                    if (index < receiveddata.Length && receiveddata[index] == 109)
                    {
                        tempdata[j] = 13;
                        j++;
                        tempdata[j] = 10;
                        j++;
                    }
                    index++;
                }
                else if (receiveddata[index] == 8 || receiveddata[index] == 0) { index++; }
                else
                {
                    tempdata[j] = receiveddata[index];
                    index++;
                    j++;
                }
            }
            ssReceivedData = ssReceivedData + new string(System.Text.Encoding.ASCII.GetChars(tempdata, 0, j));
            Text = ssReceivedData;
            dataReceived = true;
        }


        /// <summary>
        /// Matches on the state's name as text. Any state outside the four named ones clears ready
        /// and sets closed, while Connecting and Disconnecting clear ready but leave closed as it
        /// was.
        /// </summary>
        private void Ssh_StateChangedEvent(System.Object Sender, WeOnlyDo.Client.SSH.StateChangedArgs Args)
        {
            if (Args.NewState.ToString() == "Disconnected")
            {
                _ready = false;
                closed = true;
            }
            else if (Args.NewState.ToString() == "Connected")
            {
                ReaderReady();
                closed = false;
            }
            else if (Args.NewState.ToString() == "Connecting")
            {
                _ready = false;
            }
            else if (Args.NewState.ToString() == "Disconnecting")
            {
                _ready = false;
            }
            else
            {
                _ready = false;
                closed = true;
            }
        }



        public void OnData(byte[] data, int offset, int length)
        {
            // Appends to Text only, so the next received chunk resets Text to ssReceivedData and
            // drops anything added here.
            Text += Encoding.ASCII.GetString(data, offset, length);
        }
        public void OnDebugMessage(bool always_display, byte[] data)
        {
            Console.WriteLine("DEBUG: " + Encoding.ASCII.GetString(data));
        }
        public void OnIgnoreMessage(byte[] data)
        {
            Console.WriteLine("Ignore: " + Encoding.ASCII.GetString(data));
        }
        public void OnAuthenticationPrompt(string[] msg)
        {
            Console.WriteLine("Auth Prompt " + msg[0]);
        }
        public void OnError(Exception error, string msg)
        {
            Console.WriteLine("ERROR: " + msg);
        }
        public void OnChannelClosed()
        {
            Console.WriteLine("Channel closed");
            _conn.Disconnect("");
        }
        public void OnExtendedData(int type, byte[] data)
        {
            Console.WriteLine("EXTENDED DATA");
        }
        public void OnConnectionClosed()
        {
            Console.WriteLine("Connection closed");
        }
        public void OnUnknownMessage(byte type, byte[] data)
        {
            Console.WriteLine("Unknown Message " + type);
        }

        public void OnChannelReady()
        {
            // Sets ready without touching closed, unlike the Connected state path.
            _ready = true;

        }

        public void OnChannelError(Exception error, string msg)
        {
            Console.WriteLine("Channel ERROR: " + msg);
        }
        public void OnMiscPacket(byte type, byte[] data, int offset, int length)
        {
        }


    }

    internal class InvalidInputException : Exception
    {
        private InputErrorCode iecErrorCode;
        public string sMessage;

        /// <summary>
        /// The message is stored only in sMessage and is not passed to the base Exception, so
        /// Message keeps its default text.
        /// </summary>
        public InvalidInputException(InputErrorCode ErrorCode, string sMessage)
        {
            this.sMessage = sMessage;
            iecErrorCode = ErrorCode;
        }

        public InputErrorCode ErrorCode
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
