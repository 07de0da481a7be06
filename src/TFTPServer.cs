using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
	/// <summary>Trivial File Transfer Protocol (TFTP).</summary>
    /// <remarks>
    /// <para> TFTP is a simple protocol to transfer files, and therefore was 
    /// named the Trivial File Transfer Protocol or TFTP. It has been 
    /// implemented on top of the Internet User Datagram protocol (UDP or 
    /// Datagram) and it may therefore be used to move files between machines 
    /// on different networks implementing UDP. This TFTP server can be 
    /// accessed for reading and writing from remote TFTP clients, and can 
    /// also act as a client to get and put files.</para>
    /// <para>For each request the TFTP server receives from a client a new 
    /// state is added to the list CurrStates.  This new state is a separate 
    /// thread that processes all information for that TFTP request (RRQ or 
    /// WRQ).  All accesses to CurrStates are synchronized as this list is 
    /// used in the CheckStates method, which gets called by a timer every 
    /// second to check if states need to be resent, or removed, due to 
    /// dropped TFTP packets, or completed file transfers.</para>
	/// </remarks>
	public class TFTPServer
	{
        /// <summary>Delegate used for TFTPServerProcess events.</summary>
        /// <remarks>All TFTPServerProcess event methods conform to this prototype.</remarks>
		public delegate void TFTPServerProcessHandler(Object o, TFTPServerProcessEventArgs e);
		public message pomessage
		{
			set
			{
				momessage = value;
			}
			get
			{
				return momessage;
			}
		}

		// tftp message as defined in section 5 of RFC 1350.
		// decimal values in comments are ascii values.
		// fields marked as FIELD are user defined.
		// fields marked with NUL is represented as a byte with 0 as it's value.

		// Type   Op #     Format without header

		//        2 bytes    string   1 byte     string   1 byte
		//        ------------------------------------------------
		// RRQ   |  01   |  Filename  |   0  |    Mode    |   0  |
		// WRQ   |  02   |  Filename  |   0  |    Mode    |   0  |
		//        ------------------------------------------------

		//        2 bytes    2 bytes       n bytes
		//        ---------------------------------
		// DATA  |  03   |   Block #  |    Data    |
		//        ---------------------------------

		//        2 bytes    2 bytes
		//        -------------------
		// ACK   |  04   |   Block #  |
		//        --------------------

		//        2 bytes  2 bytes        string    1 byte
		//        ----------------------------------------
		// ERROR |  05   |  ErrorCode |   ErrMsg   |   0  |
		//        ----------------------------------------

		// Error Codes

		// Value     Meaning

		// 0         Not defined, see error message (if any).
		// 1         File not found.
		// 2         Access violation.
		// 3         Disk full or allocation exceeded.
		// 4         Illegal TFTP operation.
		// 5         Unknown transfer ID.
		// 6         File already exists.
		// 7         No such user.
		// 8         Transfer terminated due to option negitiation.

		private message momessage;
        private string LoggingMethodOptions = Assembly.GetExecutingAssembly().GetName().Name;

        // all client states are added to this list CurrStates
        private List<TFTPServerProcessContainer> CurrStates = new List<TFTPServerProcessContainer>(10);

        private IPEndPoint myEndpoint;
        private Socket mySocket;
        // timer to check state times for resends and removal
        private Timer CheckTimer;

        private string ClientHost;

		// Seconds before retry
        private int ResendInterval = 1;
        private int Timeout = 10;
        public bool AllowOptions = true;
        public bool AllowRRQ = true;
        public bool AllowWRQ = true;
        public bool AllowWRQOverwrite = true;
        private int ListenerPort = 69;
        private bool Loop = false;
        public bool RRQWRQStateCheck = true;

        public static string IPServer;
        
        // if (client/server) is (server/client) allow this transfer.
		private bool ClientMode = false;
		private string FullPath = Directory.GetCurrentDirectory();

		// vars that affect internal operation.

		// increase size of recieved byte buffer if in an environment
		// that uses a larger UDP packet.
		// this limits the size of the UDP packet
		// otherwise a exception occurs
		// this is purely a server-side option
        private const int MaxRecvSize = 65468;
        private readonly object CurrStatesLock = new object();
		// error messages
		public readonly byte[] Error1 = new byte[] { 0, 5, 0, 1, 70, 105, 108, 101, 32, 110, 111, 116, 32, 102, 111, 117, 110, 100, 46, 0 };
		public readonly byte[] Error2 = new byte[] { 0, 5, 0, 2, 65, 99, 99, 101, 115, 115, 32, 118, 105, 111, 108, 97, 116, 105, 111, 110, 46, 0 };
		public readonly byte[] Error3 = new byte[] { 0, 5, 0, 3, 68, 105, 115, 107, 32, 102, 117, 108, 108, 32, 111, 114, 32, 97, 108, 108, 111, 99, 97, 116, 105, 111, 110, 32, 101, 120, 99, 101, 101, 100, 101, 100, 46, 0 };
		public readonly byte[] Error4 = new byte[] { 0, 5, 0, 4, 73, 108, 108, 101, 103, 97, 108, 32, 84, 70, 84, 80, 32, 111, 112, 101, 114, 97, 116, 105, 111, 110, 46, 0 };
		public readonly byte[] Error5 = new byte[] { 0, 5, 0, 5, 85, 110, 107, 110, 111, 119, 110, 32, 116, 114, 97, 110, 115, 102, 101, 114, 32, 73, 68, 46, 0 };
		public readonly byte[] Error6 = new byte[] { 0, 5, 0, 6, 70, 105, 108, 101, 32, 97, 108, 114, 101, 97, 100, 121, 32, 101, 120, 105, 115, 116, 115, 46, 0 };
		public readonly byte[] Error7 = new byte[] { 0, 5, 0, 7, 78, 111, 32, 115, 117, 99, 104, 32, 117, 115, 101, 114, 46, 0 };
		public readonly byte[] Error8 = new byte[] { 0, 5, 0, 8, 84, 114, 97, 110, 115, 102, 101, 114, 32, 116, 101, 114, 109, 105, 110, 97, 116, 101, 100, 32, 100, 117, 101, 32, 116, 111, 32, 111, 112, 116, 105, 111, 110, 32, 110, 101, 116, 105, 97, 116, 105, 111, 110, 46, 0 };
		public readonly byte[] ErrorUnknown = new byte[] { 0, 5, 0, 0, 65, 110, 32, 117, 110, 107, 110, 107, 110, 111, 119, 110, 32, 101, 114, 114, 111, 114, 32, 111, 99, 99, 117, 114, 114, 101, 100, 46, 0 };
        private IPAddress[] BadIPs;

		// Event stuff
        /// <summary>Occurs when this TFTPServer fires a TFTPServerEvent.</summary>
        /// <remarks>All TFTPServerEvent methods take the following form: 
        /// <para>void ListenerEventHandler(object sender, TFTPServerEventArgs e)</para></remarks>
		public event TFTPServerEventHandler TFTPServerEvent;
        /// <summary>
        /// Occurs when this TFTPServer fires a TFTPServerTransferEvent.
        /// </summary>
        /// <remarks>All TFTPServerTransferEvent methods take the following form: 
		/// <para>void ListenerEventHandler(object sender, TFTPServerTransferEventArgs e)</para>
		/// <para>Fired when a new transfer process is created</para></remarks>
		public event TFTPServerTransferEventHandler TFTPServerTransferEvent;

		// constructors
        /// <summary>Default constructor.</summary>
        /// <remarks>
        /// <list type="bullet">
        ///    <item>Sets the UDPListenerPort to 69.</item>
        ///    <item>Sets the FilesPath to the execution directory.</item>
        /// </list>
        /// </remarks>
        public TFTPServer()
		{
			SetIPAddr();

            AddMsg(myEndpoint.ToString());
		}

        /// <summary>Constructor.</summary>
        /// <remarks>Sets the FilesPath property to the specified value.</remarks>
        public TFTPServer(string FilePath)
		{
			if (Directory.Exists(FilePath))
				FullPath = FilePath;

			SetIPAddr();

            AddMsg(myEndpoint.ToString());
		}

        /// <summary>Constructor.</summary>
        /// <remarks>Sets the UDPListenerPort property to the specified value.</remarks>
        public TFTPServer(int UDP_Port)
		{
			ListenerPort = UDP_Port;
			
            SetIPAddr();
		}

        /// <summary>Constructor.</summary>
        /// <remarks>Sets the ListenerIPAddress property to the specified value.</remarks>
        public TFTPServer(IPAddress IPAddr)
		{
            SetIPAddr(IPAddr);
		}

        /// <summary>Constructor.</summary>
        /// <remarks>Sets the UDPListenerPort and ListenerIPAddress properties to the specified values.</remarks>
        public TFTPServer(int UDP_Port, IPAddress IPAddr)
		{
            ListenerPort = UDP_Port;

            SetIPAddr(IPAddr);
		}

        /// <summary>Constructor.</summary>
        /// <remarks>Sets the UDPListenerPort and FilesPath properties to the specified values.</remarks>
        public TFTPServer(int UDP_Port, string FilePath)
		{
			ListenerPort = UDP_Port;
			
			if (Directory.Exists(FilePath))
				FullPath = FilePath;

			SetIPAddr();

            AddMsg(myEndpoint.ToString());
		}

        /// <summary>Constructor.</summary>
        /// <remarks>Sets the UDPListenerPort, ListenerIPAddress and FilesPath properties to the specified values.</remarks>
        public TFTPServer(int UDP_Port, IPAddress IPAddr, string FilePath)
		{
            ListenerPort = UDP_Port;

            if (Directory.Exists(FilePath))
				FullPath = FilePath;

            SetIPAddr(IPAddr);
		}

        public TFTPServer(int UDP_Port, string FilePath, string DisplayLevel, string FileAccess, bool AllowTFTPOptions, bool CheckReadWriteState, int ResendInterval, int TimeoutInterval, string IPs)
        {
            this.ListenerPort = UDP_Port;
            this.ListenerPortNumber = UDP_Port;
            SetIPAddr();
            this.Path = FilePath;
            this.AllowOptions = AllowTFTPOptions;

            this.FileAccess(FileAccess);

            this.RRQWRQStateCheck = CheckReadWriteState;

            ResendIntervalSeconds = ResendInterval;
            TimeoutSeconds = TimeoutInterval;

            BlockedIPs = IPs;
           
        }

        public TFTPServer(int UDP_Port, string FilePath, string DisplayLevel, string FileAccess, bool AllowTFTPOptions, bool CheckReadWriteState, int ResendInterval, int TimeoutInterval, string IPs, IPAddress IPAddr)
        {
            this.ListenerPort = UDP_Port;
            this.ListenerPortNumber = UDP_Port;
            SetIPAddr(IPAddr);
            this.Path = FilePath;
            this.AllowOptions = AllowTFTPOptions;

            this.FileAccess(FileAccess);

            this.RRQWRQStateCheck = CheckReadWriteState;

            ResendIntervalSeconds = ResendInterval;
            TimeoutSeconds = TimeoutInterval;

            BlockedIPs = IPs;
        }
        
        ~TFTPServer()
        {
            if (CheckTimer != null)
                CheckTimer.Dispose();

            try
            {
                if (mySocket != null)
                    mySocket.Shutdown(SocketShutdown.Receive);
            } 
            catch (ObjectDisposedException){}
            catch (SocketException){}

            CurrStates.Clear();
        }

        public void StopListener()
        {
            AddMsg("Stopping Listening...");

            this.Loop = false;

            if (CheckTimer != null)
                CheckTimer.Dispose();

            try
            {
                if (mySocket != null)
                {
                    mySocket.Close();
                }
            }
            catch (ObjectDisposedException exc)
            {
                AddMsg("Caught socket object disposed exception");
                AddMsg("Socket exception: " + exc.Message);
            }

            lock (CurrStatesLock)
            {
                for (int i = 0; i < CurrStates.Count; i++)
                {
                    CurrStates[i].process.StopListener();
                    CurrStates[i].process.MyClose();
                }

                CurrStates.Clear();
            }

            momessage.Invoke("Stopped Listening");
        }

        public void StartListener()
        {
            try
            {
                AddMsg("Creating Socket");
                mySocket = new Socket(myEndpoint.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

                AddMsg("Binding Socket");
                mySocket.Bind(myEndpoint);

                StartCheckTimer();

                Loop = true;

                IPServer = myEndpoint.Address.ToString();

                AddMsg("Starting to Listen");
                momessage.Invoke("Listening for requests on IP address " + myEndpoint.Address.ToString() + " port " + myEndpoint.Port.ToString());
                StartReceive();
                
            }
            catch (SocketException exc)
            {
                Loop = false;

                if (exc.SocketErrorCode == SocketError.AddressAlreadyInUse)
                    momessage.Invoke("Unable to start listening on " + myEndpoint.Address.ToString() + " port " + myEndpoint.Port.ToString() + ". There maybe another service listening on that port.");
                else
                {
                    AddMsg("Handled StartListener socket exception: " + exc.Message);
                    AddMsg("Handled StartListener socket exception at: " + exc.StackTrace);
                    Loop = false;
                }

            }

        }

        private void StartCheckTimer()
        {
            if (CheckTimer != null)
                CheckTimer.Dispose();
            CheckTimer = new Timer(new TimerCallback(CheckStates), null, 1000, 1000);
         }

        private void CheckStates(Object state)
        {
            //called every second by the check timer
			// check states and remove/resend as needed

			// if a state is still listening then check it for timeout or last 
			// sent packet required for timeout on last ack
			// if state is finished remove it from the list
			AddMsg(DateTime.Now.ToString() + " Server CheckStates timer callback started...");

            lock (CurrStatesLock)
            {
                if (CurrStates.Count > 0)
                {
                    List<int> removeIndexs = new List<int>(CurrStates.Count);
                    for (int i = 0; i < CurrStates.Count; i++)
                    {
                        if ((CurrStates[i].process != null) && (CurrStates[i].process.IsListening == true))
                        {
                            // call CheckStates method
                            CurrStates[i].process.CheckStates();
                        }
                        else
                        {
                            removeIndexs.Add(i);
                        }
                    }

                    for (int i = removeIndexs.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            AddMsg("Removing state at index " + removeIndexs[i].ToString());


                            if (CurrStates[removeIndexs[i]].process != null)
                            {
                                CurrStates[removeIndexs[i]].process.MyClose();
                            }

                            if (CurrStates[removeIndexs[i]].thread != null)
                                CurrStates[removeIndexs[i]].thread.Interrupt();
                            
                                CurrStates[removeIndexs[i]].threadStart = null;
                                CurrStates[removeIndexs[i]].process = null;
                                CurrStates[removeIndexs[i]].thread = null;

                                CurrStates.RemoveAt(removeIndexs[i]);

                            AddMsg("CheckStates Count after " + CurrStates.Count.ToString());
                        }
                        catch
                        {
                            AddMsg("An error occurred while trying to remove a state");
                        }
                    }
                }
            }
            AddMsg("...Server CheckStates timer callback finished " + DateTime.Now.ToString());
        }

        private void StartReceive()
        {
            while (Loop == true)
            {
                bool recvSuccess = false;

                byte[] ReceivedBytes = new byte[MaxRecvSize];
                EndPoint RemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

                AddMsg("Waiting for datagram...");

                int NumBytesReceived = 0;

                try
                {
                    // Blocking call
                    NumBytesReceived = mySocket.ReceiveFrom(ReceivedBytes, ref RemoteEndPoint);
                    recvSuccess = true;
                }
                catch (Exception exc)
                {
                    if (Loop == true)
                    {
                        AddMsg("An error occurred while trying receive a packet");

                        AddMsg("Handled receive packet exception: " + exc.Message);
                        AddMsg("Handled receive packet exception at: " + exc.StackTrace);
                    }
                }

                if (recvSuccess == true)
                {
                    IPEndPoint myEndpoint = (IPEndPoint)RemoteEndPoint;
                    AddMsg("Received datagram from " + myEndpoint.Address.ToString() + ":" + myEndpoint.Port.ToString());
                    bool clientMatch = true;

                    //in client mode only accept datagrams from the client host
                    if (ClientMode == true)
                    {
                        AddMsg("Entered ClientMode");

                        clientMatch = false;

                        IPAddress cAddr;
                        bool isIP = false;

                        isIP = IPAddress.TryParse(ClientHost, out cAddr);

                        if ((cAddr != null) && (isIP == true))
                        {
                            if (myEndpoint.Address.Equals(cAddr))
                                clientMatch = true;
                        }

                        if (isIP == false)
                        {
                            IPAddress[] remAddrList = Dns.GetHostAddresses(ClientHost);

                            foreach (IPAddress addr in remAddrList)
                            {
                                if (myEndpoint.Address.Equals(addr))
                                    clientMatch = true;
                            }
                        }
                    }

                    bool blockAddr = false;

                    if (BadIPs != null && BadIPs.Length > 0)
                    {
                        AddMsg("Checking to see if IP is in list of bad IPs");

                        foreach (IPAddress addr in BadIPs)
                        {
                            if (myEndpoint.Address.Equals(addr))
                                blockAddr = true;
                        }

                        AddMsg("Finished bad IP check");
                    }

                    if (clientMatch == true)
                    {
                        if (blockAddr == false)
                        {
                            ProcessDatagram(ReceivedBytes, NumBytesReceived, myEndpoint);
                        }
                        else
                        {
                            momessage.Invoke("Blocking TFTP request from " + myEndpoint.Address.ToString());
                        }
                    }
                }
            }
        }

        private void ProcessDatagram(byte[] ReceivedBytes, int NumBytesReceived, IPEndPoint RemoteEndPoint)
        {

            int opcode = Convert.ToInt16(ReceivedBytes[1]);

            string RemoteEndPointString = RemoteEndPoint.Address.ToString() + ":" + RemoteEndPoint.Port.ToString();
            AddMsg("Found Opcode " + opcode.ToString() + " from " + RemoteEndPointString);

            switch(opcode)
            {
                case (int)TFTPOpcodes.RRQ:
                case (int)TFTPOpcodes.WRQ:
                    {
                        // initial packet
                        // This is an RRQ or WRQ - add new state to CurrStates list
                        TFTPServerProcessContainer myProcessContainer = new TFTPServerProcessContainer();
                        myProcessContainer.process = new TFTPServerProcess(FullPath, AllowRRQ, AllowWRQ, AllowWRQOverwrite, AllowOptions, RRQWRQStateCheck, ResendInterval, Timeout, myEndpoint.Address);
                        myProcessContainer.threadStart = new ThreadStart(myProcessContainer.process.StartListener);
                        myProcessContainer.thread = new Thread(myProcessContainer.threadStart);
                        myProcessContainer.thread.Name = "TFTP Server Process Thread: " + myProcessContainer.process.ident.ToString();
                        myProcessContainer.thread.IsBackground = true;
                        myProcessContainer.thread.Start();

                        lock (CurrStatesLock)
                        {
                            CurrStates.Add(myProcessContainer);
                        }

                        for (int i = 0; i <= 5; i++)
                        {
                            if (myProcessContainer.process.IsListening == true)
                            {
                                myProcessContainer.process.ProcessDatagram(ReceivedBytes, NumBytesReceived, RemoteEndPoint);
                                OnTFTPServerTransferEvent(new TFTPServerTransferEventArgs(myProcessContainer.process));
                                i = 10;
                            }
                            else
                            {
                                Thread.Sleep(100);
                            }

                        }
                        break;
                    }
                default:				// invalid opcode -- should be 1 or 2
                    // Attempt to send to address and port
                    AddMsg("Sending error4 generated in default case " + RemoteEndPointString);
                    Send(RemoteEndPoint, this.Error4);
                    break;
            }
        }

        public void TFTPProcessEventListener(Object sender, TFTPServerProcessEventArgs e)
        {
            AddMsg(e.EventString);
        }

        private void Send(IPEndPoint RemoteEndPoint, byte[] Data)
        {
            try
            {
                mySocket.BeginSendTo(Data, 0, Data.Length, SocketFlags.None, RemoteEndPoint, new AsyncCallback(SendCallback), mySocket);
            }
            catch (Exception exc)
            {
                momessage.Invoke("A problem occurred while trying to send a packet to " + RemoteEndPoint.Address.ToString() + ":" + RemoteEndPoint.Port.ToString());

                AddMsg("Handled exception in send : " + exc.Message);
                AddMsg("Handled RRQ file exception: " + exc.StackTrace);
            }
        }

        private void SendUnknownError(IPEndPoint RemoteEndPoint)
        {
            Send(RemoteEndPoint, this.ErrorUnknown);
        }

        private void SendCallback(IAsyncResult result)
        {
            Socket mysocketinner = (Socket)result.AsyncState;

            mysocketinner.EndSendTo(result);
        }

        public void GetFile(string Host, int Port, string Filename, bool Filesize, int Timeout, int TransferSize)
        {
            TFTPServerProcessContainer myProcessContainer = new TFTPServerProcessContainer();

            myProcessContainer.process = new TFTPServerProcess(FullPath, AllowRRQ, AllowWRQ, AllowWRQOverwrite, AllowOptions, RRQWRQStateCheck, ResendInterval, Timeout, myEndpoint.Address);

            OnTFTPServerTransferEvent(new TFTPServerTransferEventArgs(myProcessContainer.process));

            myProcessContainer.process.TFTPServerProcessEvent += new TFTPServerProcessEventHandler(TFTPProcessEventListener);

            ClientMode = true;

            ClientHost = Host;

            // try to start first state
            IPEndPoint RemoteEndPoint = new IPEndPoint(Array.Find(Dns.GetHostAddresses(Host), a => a.AddressFamily == myEndpoint.AddressFamily), Port);

            myProcessContainer.threadStart = new ThreadStart(myProcessContainer.process.StartListener);

            myProcessContainer.thread = new Thread(myProcessContainer.threadStart);

            myProcessContainer.thread.Name = "TFTP Server Process Thread";
            myProcessContainer.thread.IsBackground = true;

            myProcessContainer.thread.Start();

            lock (CurrStatesLock)
            {
                CurrStates.Add(myProcessContainer);
            }

            for (int i = 0; i <= 5; i++)
            {
                if (myProcessContainer.process.IsListening == true)
                {
                    myProcessContainer.process.GetFile(Host, Port, Filename, Filesize, Timeout, TransferSize);
                    i = 10;
                    StartCheckTimer();
                }
                else
                {
                    Thread.Sleep(100);
                }
            }
        }
        
        public void PutFile(string Host, int Port, string Filename, bool Filesize, int Timeout, int TransferSize)
        {
            TFTPServerProcessContainer myProcessContainer = new TFTPServerProcessContainer();

            TFTPServerProcess myProcesses = new TFTPServerProcess(FullPath, AllowRRQ, AllowWRQ, AllowWRQOverwrite, AllowOptions, RRQWRQStateCheck, ResendInterval, Timeout, myEndpoint.Address);
            myProcessContainer.process = myProcesses;

            OnTFTPServerTransferEvent(new TFTPServerTransferEventArgs(myProcesses));

            myProcesses.TFTPServerProcessEvent += new TFTPServerProcessEventHandler(TFTPProcessEventListener);

            ClientMode = true;

            ClientHost = Host;

            // try to start first state
            IPEndPoint RemoteEndPoint = new IPEndPoint(Array.Find(Dns.GetHostAddresses(Host), a => a.AddressFamily == myEndpoint.AddressFamily), Port);

            myProcessContainer.threadStart = new ThreadStart(myProcessContainer.process.StartListener);

            myProcessContainer.thread = new Thread(myProcessContainer.threadStart);

            myProcessContainer.thread.Name = "TFTP Server Process Thread";
            myProcessContainer.thread.IsBackground = true;

            myProcessContainer.thread.Start();

            lock (CurrStatesLock)
            {
                CurrStates.Add(myProcessContainer);
            }

            for (int i = 0; i <= 5; i++)
            {
                if (myProcessContainer.process.IsListening == true)
                {
                    myProcessContainer.process.PutFile(Host, Port, Filename, Filesize, Timeout, TransferSize);
                    i = 10;
                    StartCheckTimer();
                }
                else
                {
                    Thread.Sleep(100);
                }
            }
        }

        private void OnTFTPServerEvent(TFTPServerEventArgs e)
        {
            if (TFTPServerEvent != null)
                TFTPServerEvent(null, e);
        }

        private void OnTFTPServerTransferEvent(TFTPServerTransferEventArgs e)
        {
            if (TFTPServerTransferEvent != null)
                TFTPServerTransferEvent(null, e);
        }

        private struct ProcessStruct
        {
            public Thread thread;
            public TFTPServerProcess process;
            public ThreadStart threadStart;

            public ProcessStruct(ref Thread thread_, ref ThreadStart threadStart_, ref TFTPServerProcess process_)
            {
                this.thread = thread_;
                this.process = process_;
                this.threadStart = threadStart_;
            }
        }


        private void SetIPAddr()
        {
            try
            {
                // get ip address that this pc is listening to
                IPHostEntry localMachineInfo = Dns.GetHostEntry(Dns.GetHostName());

                foreach (IPAddress addr in localMachineInfo.AddressList)
                {
                    if (addr.AddressFamily == AddressFamily.InterNetwork)
                    {
                        myEndpoint = new IPEndPoint(addr, ListenerPort);
                    }
                }
            }
            catch (SocketException)
            {
                // Socket exceptions here are caused by not having an ethernet 
                // connection for modem users.
                this.myEndpoint = new IPEndPoint(IPAddress.Any, this.ListenerPort);
            }

            AddMsg(myEndpoint.ToString());
        }

        private void SetIPAddr(IPAddress IPAddr)
        {
            try
            {
                if (IPAddress.Any == IPAddr)
                {
                    myEndpoint = new IPEndPoint(IPAddress.Any, this.ListenerPort);
                }
                else
                {

                    IPHostEntry localMachineInfo = Dns.GetHostEntry(Dns.GetHostName());

                    bool isset = false;
                    for (int i = 0; i < localMachineInfo.AddressList.Length; i++)
                    {
                        if (localMachineInfo.AddressList[i].Equals(IPAddr))
                        {
                            isset = true;
                            myEndpoint = new IPEndPoint(localMachineInfo.AddressList[i], ListenerPort);
                            AddMsg("SetIPAddr found match and setting to " + localMachineInfo.AddressList[i].ToString());
                        }
                    }

                    if (!isset)
                        myEndpoint = new IPEndPoint(IPAddr, ListenerPort);

                }
            }
            catch (SocketException)
            {
                myEndpoint = new IPEndPoint(IPAddress.Any, this.ListenerPort);
            }

            AddMsg(myEndpoint.ToString());
        }
		
        /// <summary>States if this TFTPServer is listening.</summary>
        /// <returns>Boolean</returns>
		public bool IsListening
		{
			get {return Loop;}	// status of listening loop
		}

        /// <summary>Gets or sets the FilesPath property.</summary>
        /// <returns>String&#160;The full pathname</returns>
        public string Path
		{
			get	{return FullPath;}
			set {if (Directory.Exists(value)) FullPath = value;}
		}

		// logging method
		private void AddMsg(string str)
		{
		}
        /// <summary>Gets and sets the ListenerIPAddress Property.</summary>
        /// <remarks>If this TFTPServer IsListening, the set method has no effect.</remarks>
		public IPAddress[] ListenerIPAddresses
		{
			get
			{
                if (myEndpoint != null)
                {
                    IPAddress[] addrs = { myEndpoint.Address };
                    return addrs;
                }

                return new IPAddress[0];
			}
			set
			{
                if (!IsListening)
                    SetIPAddr(value[0]);
			}
		}

        /// <summary>Gets and sets the ListenerPort property.</summary>
        /// <remarks>Set property stops this TFTPServer if it already IsListening.</remarks>
        public int ListenerPortNumber
		{
            get { return myEndpoint.Port; }
			set
			{
                ListenerPort = value;

                if (!IsListening)
                    SetIPAddr();
                else
                {
                    StopListener();
                    SetIPAddr();
                }
			}
		}

        /// <summary>Gets the NumberSessions property.</summary>
        /// <returns>The number of current transfer states</returns>
		public int NumberSessions
		{
            get { return CurrStates.Count; }
		}
		private void FileAccess(string access)
		{
			switch (access)
			{
				case "No Access":
					this.AllowRRQ = false;
					this.AllowWRQ = false;
					this.AllowWRQOverwrite = false;
					break;
				case "Read Only":
					this.AllowRRQ = true;
					this.AllowWRQ = false;
					this.AllowWRQOverwrite = false;
					break;
				case "Write":
					this.AllowRRQ = false;
					this.AllowWRQ = true;
					this.AllowWRQOverwrite = false;
					break;
				case "Read and Write":
					this.AllowRRQ = true;
					this.AllowWRQ = true;
					this.AllowWRQOverwrite = false;
					break;
				case "Read and Overwrite":
					this.AllowRRQ = true;
					this.AllowWRQ = true;
					this.AllowWRQOverwrite = true;
					break;
                default:
                    break;
			}
		}

        /// <summary>Gets and sets the ResendIntervalSeconds property.</summary>
        /// <remarks>Values outside 1 to 255 are ignored.</remarks>
        public int ResendIntervalSeconds
		{
			get	{return ResendInterval;}
			set 
			{
				if (value >= 1 && value <= 255)
					ResendInterval = value;
			}
		}

        /// <summary>Gets and sets the TimeoutSeconds property.</summary>
        /// <remarks>Values outside 1 to 255 are ignored.</remarks>
        public int TimeoutSeconds
		{
			get {return Timeout;}
			set 
			{
				if (value >= 1 && value <= 255)
					Timeout = value;
			}
		}

        /// <summary>Gets and sets the BlockedIPs property.</summary>
        /// <remarks>This is a semicolon seperated list of IP addresses that will be
        /// blocked from using this TFTP server.</remarks>
        public string BlockedIPs
        {
            get
            {
                string blocked = "";

                if (BadIPs != null)
                {
                    for (int i = 0; i < BadIPs.Length; i++)
                    {
                        if (BadIPs[i] != null)
                        {
                            blocked += BadIPs[i].ToString();

                            if (i != (BadIPs.Length - 1))
                                blocked += ";";
                        }
                    }
                }

                return blocked;
            }
            set
            {
                int count = 0;
                string[] ips = value.Split(';');

                IPAddress[] addrs = new IPAddress[ips.Length];

                foreach (string i in ips)
                {
                    IPAddress newAddr;
                    if (IPAddress.TryParse(i, out newAddr) == true)
                    {
                        addrs[count] = newAddr;
                        count++;
                    }
                }

                BadIPs = addrs;
            }
        }

	}

}
