/*
 * Runs one TFTP transfer per instance, either as a server answering a read or write request or as
 * a client started through GetFile or PutFile. StartListener binds a UDP socket and blocks in
 * StartReceive, which passes each accepted datagram to ProcessDatagram; that method dispatches on
 * the opcode and keeps the single State field in step with the peer, replying through the
 * asynchronous Send. CheckStates must be called periodically from outside to expire stalled or
 * idle sessions. StopListener clears the loop flag and closes the socket and the session, which
 * ends the receive loop. Progress and errors are reported only as text through
 * TFTPServerProcessEvent, and access to State is serialized by CurrStatesLock.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Diagnostics;
using System.Threading;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
	#region TFTP server delegate & eventargs classes
	/// <summary>
	/// Signature for TFTPServerProcessEvent handlers; OnTFTPServerEvent passes null as sender, so
	/// handlers tell instances apart only by message text, most of which is prefixed with ident.
	/// </summary>
	public delegate void TFTPServerProcessEventHandler(object sender, TFTPServerProcessEventArgs e);
	#endregion

	/// <summary>
	/// This class implements the actual server TFTP algorithm.
	/// </summary>
	public class TFTPServerProcess
	{
		#region Incomming packet definitions
		/// <summary>
		/// Maximum Received packet size for
		/// </summary>
		private const int MaxRecvSize = 65468;


		/// <summary>
		/// Default block size if no TFTP option found
		/// </summary>
		private const int DefaultBlockSize = 512;
		#endregion

		#region Private členské proměnné
		/// <summary>
		/// The one session this instance tracks, or null until a request or GetFile/PutFile creates
		/// it; every opcode handler reads it and CheckStates expires it, mostly under
		/// CurrStatesLock.
		/// </summary>
		private TFTPState State;
		/// <summary>
		/// Local address to bind with port 0, so the OS chooses the port at Bind; the chosen port
		/// is stored in ListenerPort, while this endpoint and the states built from it keep port 0,
		/// which keeps the port comparison in CheckForExistingTID consistent.
		/// </summary>
		private IPEndPoint myEndpoint;
		private Socket mySocket;
		/// <summary>
		/// Host name or IP text given to GetFile or PutFile; in client mode StartReceive drops
		/// datagrams from any other address.
		/// </summary>
		private String ClientHost;
		public event TFTPServerProcessEventHandler TFTPServerProcessEvent;
		public readonly Guid ident = Guid.NewGuid();
		/// <summary>
		/// Counts CheckStates calls made while State is null; with Timeout 10 the counter reaches
		/// 11 on the eleventh idle call and the twelfth call stops the listener.
		/// </summary>
		private int TimeoutCounter = 0;
		/// <summary>
		/// Passed to each new TFTPState through CreateNewState.
		/// </summary>
		private int ResendInterval = 1;
		/// <summary>
		/// Passed to each new TFTPState and also the idle limit checked against TimeoutCounter in
		/// CheckStates.
		/// </summary>
		private int Timeout  = 10;
		/// <summary>
		/// Set when SendOptions actually sends an OACK; the WRQ handler then skips ACK 0 because
		/// the peer's reply to the OACK starts the transfer.
		/// </summary>
		private bool sentOACK = false;
		public bool AllowOptions = true;
		public bool AllowRRQ = true;
		public bool AllowWRQ = false;
		public bool AllowWRQOverwrite = false;
		/// <summary>
		/// Static, so the base folder written by the full constructor is shared by all instances.
		/// </summary>
		public static string pathman;
		/// <summary>
		/// Port the socket really bound to, read back after Bind; used only in log text.
		/// </summary>
		private int ListenerPort = 69;
		/// <summary>
		/// Receive loop condition in StartReceive, also exposed as IsListening; StopListener clears
		/// it.
		/// </summary>
		private bool Loop = false;
		/// <summary>
		/// When true, a new RRQ or WRQ from the peer of a live session aborts that session with the
		/// unknown error.
		/// </summary>
		public bool RRQWRQStateCheck = true;
		/// <summary>
		/// Set by GetFile and PutFile; it switches on address filtering in StartReceive and
		/// port-agnostic matching in CheckForExistingTID.
		/// </summary>
		private bool ClientMode = false;
		/// <summary>
		/// Tells a put from a get when the server's OACK arrives.
		/// </summary>
		private bool PutClientMode = false;
		/// <summary>
		/// Base folder for served and received files; requests outside it are refused, and PutFile
		/// replaces it with the local file's directory.
		/// </summary>
		private string FullPath = Directory.GetCurrentDirectory();
		#endregion

		#region Čtecí/Zapisovací zámek pro stavy
		/// <summary>
		/// Guards State; Monitor locks are reentrant, so the nested lock in StopListener is taken
		/// again by the thread that already holds it.
		/// </summary>
		private readonly object CurrStatesLock = new object();
		#endregion

		#region Chybnové zprávy
		/// <summary>
		/// Each ErrorN field is a complete prebuilt ERROR datagram, header and terminating zero
		/// included, sent unchanged by Send.
		/// </summary>
		public readonly byte[] Error1 = {0, 5, 0, 1, 70, 105, 108, 101, 32, 110, 111, 116, 32, 102, 111, 117, 110, 100, 46, 0}; //File not found.
		public readonly byte[] Error2 = {0, 5, 0, 2, 65, 99, 99, 101, 115, 115, 32, 118, 105, 111, 108, 97, 116, 105, 111, 110, 46, 0}; //Access violation.
		public readonly byte[] Error3 = {0, 5, 0, 3, 68, 105, 115, 107, 32, 102, 117, 108, 108, 32, 111, 114, 32, 97, 108, 108, 111, 99, 97, 116, 105, 111, 110, 32, 101, 120, 99, 101, 101, 100, 101, 100, 46, 0}; //Disk full or allocation exceeded.
		public readonly byte[] Error4 = {0, 5, 0, 4, 73, 108, 108, 101, 103, 97, 108, 32, 84, 70, 84, 80, 32, 111, 112, 101, 114, 97, 116, 105, 111, 110, 46, 0}; //Illegal TFTP operation.
		public readonly byte[] Error5 = {0, 5, 0, 5, 85, 110, 107, 110, 111, 119, 110, 32, 116, 114, 97, 110, 115, 102, 101, 114, 32, 73, 68, 46, 0}; //Unknown transfer ID.
		public readonly byte[] Error6 = {0, 5, 0, 6, 70, 105, 108, 101, 32, 97, 108, 114, 101, 97, 100, 121, 32, 101, 120, 105, 115, 116, 115, 46, 0}; //File already exists.
		public readonly byte[] Error7 = {0, 5, 0, 7, 78, 111, 32, 115, 117, 99, 104, 32, 117, 115, 101, 114, 46, 0}; //No such user.
		public readonly byte[] Error8 = {0, 5, 0, 8, 84, 114, 97, 110, 115, 102, 101, 114, 32, 116, 101, 114, 109, 105, 110, 97, 116, 101, 100, 32, 100, 117, 101, 32, 116, 111, 32, 111, 112, 116, 105, 111, 110, 32, 110, 101, 116, 105, 97, 116, 105, 111, 110, 46, 0}; //(Terminate transfer due to option negotiation.)
		/// <summary>
		/// Sent only through SendUnknownError.
		/// </summary>
		public readonly byte[] ErrorUnknown = {0, 5, 0, 0, 65, 110, 32, 117, 110, 107, 110, 107, 110, 111, 119, 110, 32, 101, 114, 114, 111, 114, 32, 111, 99, 99, 117, 114, 114, 101, 100, 46, 0};
		#endregion

		#region Implementace

		/// <summary>
		/// Default Listens on the first address of the local host for incomming requests.
		/// </summary>
		public TFTPServerProcess()
		{
			Random rnd = new Random();

			// Binds to the first address DNS returns for the local host name, so the address
			// family depends on resolver order; GetFile and PutFile later pick a remote address of
			// that same family.
			IPHostEntry ipHost = Dns.GetHostEntry(Dns.GetHostName());
            
			myEndpoint = new IPEndPoint(ipHost.AddressList[0],0);

		}//end constructor default

		/// <summary>
		/// Copies the access policy into fields and also into static pathman; ResendInterval and
		/// TimeoutInterval go into every TFTPState made by CreateNewState, and TimeoutInterval also
		/// limits idle CheckStates calls.
		/// </summary>
		public TFTPServerProcess(string FilePath, bool AllowRRQ, bool AllowWRQ,
			bool AllowWRQOverwrite, bool AllowTFTPOptions, bool CheckReadWriteState,
			int ResendInterval, int TimeoutInterval, IPAddress srvaddr)
		{
			Random rnd = new Random();
            
			myEndpoint = new IPEndPoint(srvaddr,0);
				
                
			FullPath = FilePath;
			pathman = FullPath;
			AllowOptions = AllowTFTPOptions;
			this.AllowRRQ = AllowRRQ;
			this.AllowWRQ = AllowWRQ;
			this.AllowWRQOverwrite = AllowWRQOverwrite;	
			this.RRQWRQStateCheck = CheckReadWriteState;
			this.ResendInterval = ResendInterval;
			this.Timeout = TimeoutInterval;
		}

        /// <summary>
        /// Stops the TFTP listener
        /// </summary>
        public void StopListener()
        {                      
            AddMsg(ident.ToString() + ": Process stopping Listening.");
            
            // Loop is cleared before the socket closes so that, when the blocked ReceiveFrom
            // fails, StartReceive skips error logging and leaves the loop instead of waiting
            // again.
            this.Loop = false;
			
            try
            {
                if(this.mySocket != null)
                {
                    this.mySocket.Close();
                }

            }catch(ObjectDisposedException nodee)
            {
                StackFrame sf = new StackFrame();

                MethodBase mb = sf.GetMethod();

                AddMsg("Caught socket object disposed exception in " + mb.Name);
                AddMsg("Socket exception: " + nodee.Message + "\n" + nodee.StackTrace);
            }


			// The session is closed but not set to null, so CheckStates keeps seeing it with
			// TransferState.Closed and calls StopListener again on later ticks.
			lock(CurrStatesLock)
			{
				if(State != null)
				{
					State.Close();
				}

			}

			AddMsg(ident.ToString() + ": TFTPServer Process Thread stopped listening on "
				+ myEndpoint.Address.ToString() + ":" + ListenerPort.ToString());
        }//end StopListener

		/// <summary>
		/// Ist der Destructor 
		/// </summary>
		~TFTPServerProcess()
		{
			// Finalizer; releases the session and socket if StopListener never ran.
			if(State != null)
			{
				State.Close();
				State = null;			
			}				
	
			if(mySocket != null)
			{
				try
				{
					// Shutdown on a UDP socket that was never connected may throw SocketException,
					// which is swallowed below so Close still gets a chance in the disposed case.
					mySocket.Shutdown(SocketShutdown.Both);
					mySocket.Close();

				}catch(ObjectDisposedException nodee)
				{
					StackFrame sf = new StackFrame();

					MethodBase mb = sf.GetMethod();

					AddMsg("Caught socket object disposed exception in " + mb.Name);
					AddMsg("Socket exception: " + nodee.Message + "\n" + nodee.StackTrace);
				}
				catch(SocketException)
				{
				}

			}//end if(mySocket != null)
		}//end destructor

		/// <summary>
		/// Close myself
		/// </summary>
		public void MyClose()
		{
			// Closes the socket without touching Loop or State, and expects StartListener to have
			// created the socket first.
			mySocket.Close();
			mySocket = null;
		}

		/// <summary>
		/// Create the a socket and bind it to the endpoint specified
		/// in the constructor, then waits for incomming datagrams.
		/// </summary>
		public void StartListener()
		{
			// Blocks the caller: StartReceive runs on this thread and returns only after Loop is
			// cleared.
			try
			{
				AddMsg(ident.ToString() + ": Creating Socket");

				//create datagram socket
				mySocket = new Socket(myEndpoint.Address.AddressFamily,
					SocketType.Dgram, ProtocolType.Udp);

				AddMsg(ident.ToString() + ": Binding Socket");

				//bind socket
				mySocket.Bind(myEndpoint);
                
				//where did the socket bind
				ListenerPort = ((IPEndPoint)mySocket.LocalEndPoint).Port;

				this.Loop = true;

				AddMsg(ident.ToString() + ": Process starting to Listen");
				
				
				AddMsg(ident.ToString() + ": TFTPServer Process Thread listening for requests on IP address "
					+ myEndpoint.Address.ToString() + " port " + myEndpoint.Port.ToString());

				// Runs the receive loop inline; GetFile and PutFile send through mySocket, so the
				// socket must exist before they are called.
				StartReceive();

			}catch(SocketException se)
			{
				// Any socket error leaves the instance not listening with its socket closed;
				// address-in-use gets its own message.
				Loop = false;
				if(mySocket != null)
					mySocket.Close();
				if(se.SocketErrorCode == SocketError.AddressAlreadyInUse)
				{
					AddMsg("Unable to start listening on " + myEndpoint.Address.ToString()
						+ " port " + myEndpoint.Port.ToString() +
						". There maybe another service listening on that port.");

				}else
				{
					StackFrame sf = new StackFrame();

					MethodBase mb = sf.GetMethod();

					AddMsg(ident.ToString() + ": Handled " + mb.Name + " socket exception: " + se.Message);
					AddMsg(ident.ToString() + ": Handled " + mb.Name + " socket exception at: " + se.StackTrace);
					Loop = false;
				}
			}
		}//end StartListener

		/// <summary>
		/// To be placed on a timer to check the state status.
		/// </summary>
		public void CheckStates()
		{
			// Runs one expiry tick: a closed session stops the listener, an open one is closed
			// with an error once its idle time passes TimeoutSeconds, and with no session the idle
			// counter advances until it passes Timeout.
			AddMsg(ident.ToString() + ": " + DateTime.Now.ToString() + "Process CheckStates timer callback started.");
			lock(CurrStatesLock)
			{
				if(State != null)
				{
					if(State.TransferState.Closed)
					{
						AddMsg(ident.ToString() + ": " + DateTime.Now.ToString() + " CheckStates timer calling stoplistener because the state is closed.");
						StopListener();
					}
					else
					{
						// Skips the check when the clock reads earlier than the session timestamp,
						// which would give a negative idle time.
						if(DateTime.Now.Ticks - State.Timestamp > 0)
						{																								
							// Idle time is whole seconds by integer division: a timestamp 10.9 s
							// old counts as 10, so with TimeoutSeconds 10 it is not yet expired,
							// while 11 s is.
							if( ((DateTime.Now.Ticks - State.Timestamp) / TimeSpan.TicksPerSecond) > State.TimeoutSeconds)
							{
								AddMsg("Timeout for " + State.TransferType + " request of file " + State.Filename + 
									" connection " + State.RemoteIPAddress.ToString() + ":" + State.RemotePortNumber.ToString());
								AddMsg("Timeout was " + ((DateTime.Now.Ticks - State.Timestamp) / TimeSpan.TicksPerSecond).ToString() + " seconds");
								// Marking the error before Close lets callers reading CurrState
								// see why the transfer ended.
								State.ErrorOccurred = true;
								State.ErrorMsg = "Timeout occured for " + State.TransferType + " request of file " + State.Filename + 
									" from " + State.RemoteIPAddress.ToString();
								State.Close();
							}
							else if(((DateTime.Now.Ticks - State.Timestamp) / TimeSpan.TicksPerSecond) > State.TimeoutSeconds && State.OriginalOpcode == (int)TFTPOpcodes.WRQ)
							{
								AddMsg("Resending ACK to " + State.RemoteIPAddress.ToString() + ":" + State.RemotePortNumber.ToString());
								IPEndPoint RemoteEndPoint = new IPEndPoint(IPAddress.Parse(this.State.RemoteIPAddress),this.State.RemotePortNumber);
								Send(RemoteEndPoint, new byte[]{0,(byte)TFTPOpcodes.ACK,this.State.BlockIDByte1,this.State.BlockIDByte2});
							}
						}//end if(DateTime.Now.Ticks - State.Timestamp > 0)
					}
				}
				else if(this.TimeoutCounter > this.Timeout)
				{
					AddMsg(ident.ToString() + ": Stopping listener because no active sessions for timeout peroid.");
					this.StopListener();
				}
				else
				{
					TimeoutCounter++;
				}

			
			}//end lock

			AddMsg(ident.ToString() + ": Process CheckStates timer callback finished " + DateTime.Now.ToString());
			
		}//end CheckStates

		/// <summary>
		/// Called from the thread procedure, implements the main loop
		/// waiting for requests to come in.
		/// </summary>
		private void StartReceive()
		{
			byte[] ReceivedBytes;
			EndPoint RemoteEndPoint;
			int NumBytesReceived;
			bool RecvSuccess;

			// One iteration per datagram until StopListener clears Loop.
			while(Loop)
			{
				RecvSuccess = false;
				// A fresh zeroed buffer per datagram means bytes past NumBytesReceived read as
				// zero, so fixed-offset reads such as index 1 or 3 on a short datagram see 0
				// rather than old data.
				ReceivedBytes = new byte[MaxRecvSize];
				// Placeholder that ReceiveFrom overwrites with the sender's endpoint.
				RemoteEndPoint = new IPEndPoint(IPAddress.Any,0);

				//Now the function Waits until you get Data
				AddMsg("Waiting for datagram...");
				NumBytesReceived = 0;
				
				try
				{
					NumBytesReceived = mySocket.ReceiveFrom(ReceivedBytes,ref RemoteEndPoint);

					RecvSuccess = true;

				}catch(Exception nodee)
				{
					// An Interrupted socket error, as when another thread closes the socket during
					// the wait, is ignored and the loop condition decides; any other exception
					// stops the listener.
					if(nodee.GetType().FullName != "System.Net.Sockets.SocketException" ||
						((SocketException)nodee).SocketErrorCode != SocketError.Interrupted)//not blocked
					{
						if(Loop)
						{
							AddMsg("An error occurred while trying receive a packet");
							AddMsg("Handled receive packet exception: " + nodee.Message);
							AddMsg("Handled receive packet exception at: " + nodee.StackTrace);
						}
						StopListener();
					}
                    
				}

				if(RecvSuccess)
				{
					IPEndPoint RemoteIPEndPoint = (IPEndPoint)RemoteEndPoint;

					AddMsg("Received datagram from " + RemoteIPEndPoint.Address.ToString() + ":" 
						+ RemoteIPEndPoint.Port.ToString());

					bool GoodClient = true;

					// In client mode only datagrams from ClientHost's addresses are processed;
					// others are dropped without reply.
					if(this.ClientMode)
					{
						AddMsg("Entered ClientMode");
						GoodClient = false;

						bool succes = false;

						try
						{
							// ClientHost is tried as a literal IP first; if parsing fails it is
							// resolved through DNS on every datagram and any matching address is
							// accepted, e.g. a name resolving to two addresses accepts replies
							// from either.
							IPAddress tmp = IPAddress.Parse(this.ClientHost);
							succes = true;

							if(RemoteIPEndPoint.Address.Equals(tmp))
								GoodClient = true;
						}
						catch
						{
							AddMsg("ClientHost \"" + ClientHost + "\" was not an IP address");
						}

						if(!succes)
						{
							IPAddress[] ips = Dns.GetHostAddresses(this.ClientHost);

							for(int x = 0; x < ips.Length; x++)
							{
								IPAddress ip = ips[x];
								if(ip.Equals(RemoteIPEndPoint.Address))
									GoodClient = true;
							}
						}
					}

					if(GoodClient)
					{
						this.ProcessDatagram(ReceivedBytes,NumBytesReceived,RemoteIPEndPoint);
					}

				}//end if RecvSuccess
			}//end loop
		}//end StartReceive

		/// <summary>
		/// Dispatches one datagram by opcode and updates State; it is public, so datagrams can also
		/// be fed in directly.
		/// </summary>
		public void ProcessDatagram(byte[] ReceivedBytes,int NumBytesReceived, IPEndPoint RemoteEndPoint)
		{
			// Only the low opcode byte is read; the high byte at index 0 is not checked.
			int Opcode = Convert.ToInt16(ReceivedBytes[1]);
			string RemoteEndPointString = RemoteEndPoint.Address.ToString() + ":" + RemoteEndPoint.Port.ToString();
			bool StateFnd = true;
			AddMsg(ident.ToString() + ": Found Opcode " + Opcode + " from " + RemoteEndPointString);
			lock(this.CurrStatesLock)
			{
				// Computed once per datagram; a match also refreshes the session timestamp that
				// CheckStates uses for expiry.
				StateFnd = this.CheckForExistingTID(RemoteEndPoint);
			}

			switch(Opcode)
			{
				#region RRQ
				case (int)TFTPOpcodes.RRQ:
					// A read request is handled only when reads are allowed and the datagram is at
					// most 516 bytes; either failure gets the access-violation error.
					if(this.AllowRRQ && NumBytesReceived <= 516)
					{
						lock(this.CurrStatesLock)
						{
							this.AddMsg(this.ident.ToString() + ": Processing RRQ from " + RemoteEndPointString);
							// FindOptions yields filename, mode, then option and value pairs, so
							// index 0 is the file and index 1 the mode.
							string[] FoundOptions = this.FindOptions(ReceivedBytes,
								NumBytesReceived);

							//Check the File Transfer state
							//if this is the first RRQ or it is a retransfer
							if(this.RRQWRQStateCheck && StateFnd)
							{
								this.AddMsg(this.ident.ToString() + ": Sending unknown error generated in RRQ because of TID check to " + RemoteEndPointString);
								//state exists other transfer is currently taking place
								//send unknown and reset
								this.SendUnknownError(RemoteEndPoint);
								this.State.Close();

							}
							else if(!StateFnd && FoundOptions[0] != "" && (FoundOptions[1] == "octet" || FoundOptions[1] == "netascii")
								&& this.IsInsideBaseFolder(FoundOptions[0]))
							{
								// Replaces any previous session, which at this point belongs to a
								// different peer.
								State = this.CreateNewState(RemoteEndPoint,Opcode,
									FoundOptions[0],
									FoundOptions[1],
									TFTPServerProcess.DefaultBlockSize);

								// SendOptions returns false only when parsing the requested
								// options threw.
								if(SendOptions(FoundOptions,this.State,RemoteEndPoint))
								{
									byte[] DataChunk = new byte[0];
									//Open the static buffer stream and send it to the 
									//remote host, set state to send next datagram					
									try
									{
										// Block 0,0 asks the state for the first chunk; the DATA
										// header is built by hand with bytes 0 and 2 left zero and
										// block number 1.
										DataChunk = this.State.GetData(0,0);

										byte[] Payload = new byte[DataChunk.Length + 4];
										DataChunk.CopyTo(Payload,4);
										Payload[1] = (byte)TFTPOpcodes.DATA;
										Payload[3] = 1;

										AddMsg(this.ident.ToString() + ": Sending first data to " + RemoteEndPointString);
										this.Send(RemoteEndPoint,Payload);
									}
									catch(IOException ioe)
									{
										this.State.ErrorOccurred = true;
										// The message text only chooses the log wording; both
										// cases send the file-not-found packet and close the
										// session.
										if(ioe.Message.ToLower().Contains("could not find"))
										{
											AddMsg(ioe.Message + " requested by " + RemoteEndPointString);
											this.State.ErrorMsg = ioe.Message + " requested by " + RemoteEndPointString;
										}
											
										else
										{
											AddMsg("A problem occurred during a read request from " + RemoteEndPointString);
											this.State.ErrorMsg = "A problem occurred during a read request from " + RemoteEndPointString;
										}
										AddMsg("Handled RRQ file exception: " + ioe.Message);
										AddMsg("Handled RRQ file exception: " + ioe.StackTrace);
                                        
										Send(RemoteEndPoint,Error1);
										this.State.Close();

									}

								}// end if(SendOptions(FoundOptions,this.State,RemoteEndPoint))
								else
								{
									AddMsg(ident.ToString() + ": Sending tftp error 8 generated in RRQ to " + RemoteEndPointString);
									Send(RemoteEndPoint,Error8);
									this.State.ErrorOccurred = true;
									this.State.ErrorMsg = "An error occured while processing TFTP options from " + RemoteEndPointString;
									this.State.Close();
								}

							}//end if state exists
							else
							{
								// Reached for a bad filename, mode or path, or an active session
								// from another peer when the state check is off.
								AddMsg(this.ident.ToString() + ": Sending unknown error generated in RRQ to " + RemoteEndPointString);
								//return new error, a problem occured at second statement in if
								if(this.State != null)
								{
									this.State.ErrorOccurred = true;
									this.State.ErrorMsg = "An unknown error occured while processing a write request from " + RemoteEndPointString;
								}
								this.SendUnknownError(RemoteEndPoint);
								if(this.State != null)
									this.State.Close();
							}
						}//end lock		
					}//end if
					else
					{
						// Also sent for oversized requests, not only when reads are disabled.
						Send(RemoteEndPoint,Error2);
					}

					break;
				#endregion

				#region WRQ
				// Mirrors RRQ: same size limit, duplicate check and filename, mode and path rules.
				case (int)TFTPOpcodes.WRQ:
																								//If we support WRQ
					if(this.AllowWRQ && NumBytesReceived <= 516)
					{
						lock(this.CurrStatesLock)
						{
							this.AddMsg(this.ident.ToString() + ": Processing WRQ from " + RemoteEndPointString);
							string[] FoundOptions = this.FindOptions(ReceivedBytes,
								NumBytesReceived);

							if(this.RRQWRQStateCheck && StateFnd)
							{
								this.AddMsg(this.ident.ToString() + ": Sending unknown error generated in WRQ to " + RemoteEndPointString);
								//state exists other transfer is currently taking place
								//send unknown and reset
								this.SendUnknownError(RemoteEndPoint);
								this.State.Close();
							}
							else if(!StateFnd && FoundOptions[0] != "" && (FoundOptions[1] == "octet" || FoundOptions[1] == "netascii")
								&& this.IsInsideBaseFolder(FoundOptions[0]))
							{
								State = this.CreateNewState(RemoteEndPoint,Opcode,
									FoundOptions[0],
									FoundOptions[1],
									TFTPServerProcess.DefaultBlockSize);


								if(this.SendOptions(FoundOptions,this.State,RemoteEndPoint))
								{
									// Without an OACK the client waits for ACK of block 0 before
									// sending data; after an OACK the OACK itself starts the
									// transfer.
									if(!this.sentOACK)
									{
										this.AddMsg(this.ident.ToString() + ": Sending ACK for WRQ to " + RemoteEndPointString);
										//OACK Not Sent send ACK 0
										Send(RemoteEndPoint,new byte[]{0,(byte)TFTPOpcodes.ACK,0,0});

									}//else we are waiting for the ack to come
								}
								else
								{
									// Same option-failure path as in RRQ.
									AddMsg(ident.ToString() + ": Sending tftp error 8 generated in RRQ to " + RemoteEndPointString);
									Send(RemoteEndPoint,Error8);
									this.State.ErrorOccurred = true;
									this.State.ErrorMsg = "An error occured while processing TFTP options from " + RemoteEndPointString;
									this.State.Close();
								}

							}//end if state exists
							else
							{														
								AddMsg(this.ident.ToString() + ": Sending unknown error generated in WRQ to " + RemoteEndPointString);
								//return new error, a problem occured at second statement in if
								if(this.State != null)
								{
									this.State.ErrorOccurred = true;
									this.State.ErrorMsg = "An unknown error occured while processing a write request from " + RemoteEndPointString;
								}
								this.SendUnknownError(RemoteEndPoint);
							}	
						}//end lock		
					}
					else
					{
						Send(RemoteEndPoint,Error2);
					}

					break;
				#endregion

				#region DATA
				case (int)TFTPOpcodes.DATA:
					AddMsg(this.ident.ToString() + ": Processing DATA for block " + ReceivedBytes[3].ToString() + " from " + RemoteEndPointString);
					//data
					//if found opcode and remoteip,remoteport,localip,localport combo
					//unknown transfer ID
					if(StateFnd)
					{
						// A payload up to the negotiated block size is accepted, e.g. up to 516
						// bytes with the default 512; larger packets are dropped silently.
						if(NumBytesReceived <= State.BlockSize + 4)
						{
							
							try
							{		
								//received first data packet for current option ack 
								if(ReceivedBytes[2] == 0 && ReceivedBytes[3] == 1 &&
									(this.State.BlocksizeOption || this.State.TimeoutOption ))
								{
									AddMsg(this.ident.ToString() + ": Got a data packet so options were accepted");
									lock(this.CurrStatesLock)
									{
										if(this.State.BlocksizeOption)
											this.State.BlocksizeOptionACK = true;
										if(this.State.TimeoutOption)
											this.State.TimeoutOptionACK = true;
									}
								}
									
								AddMsg(this.ident.ToString() + ": Starting to write DATA received form " + RemoteEndPointString);
								// Strips the 4-byte header; bytes past NumBytesReceived are never
								// copied.
								byte[] PayloadData = new byte[NumBytesReceived - 4];
								Array.ConstrainedCopy(ReceivedBytes,4,PayloadData,0,NumBytesReceived - 4);

								lock(this.CurrStatesLock)
								{
									//have to write all payload length totals BlockSize+Overhead
									this.State.WriteData(PayloadData,ReceivedBytes[2],ReceivedBytes[3]);
									this.State.BlockIDByte1 = ReceivedBytes[2];
									this.State.BlockIDByte2 = ReceivedBytes[3];
								}

								//send ack data
								AddMsg(this.ident.ToString() + ": Sending ACK for DATA to " + RemoteEndPointString);
								// Each block is acknowledged with its own two block-number bytes.
								Send(RemoteEndPoint,new byte[]{0,(byte)TFTPOpcodes.ACK,ReceivedBytes[2],ReceivedBytes[3]});
								
								lock(this.CurrStatesLock)
								{
									// A payload shorter than BlockSize ends the transfer: with
									// 512, a 304-byte datagram carries 300 bytes and finishes; a
									// file that is an exact multiple of the size ends with a
									// 4-byte empty block.
									if(NumBytesReceived - 4 < this.State.BlockSize)
									{
										//rough kbps
										long Length = (this.State.StopTransferTicks - this.State.StartTransferTicks) / TimeSpan.TicksPerSecond;
										long Speed;

										if(Length > 0)
											Speed = this.State.Filesize / Length;
										else
											Speed = this.State.Filesize;
										
										this.AddMsg("Successfully received file "
											+ this.State.Filename +
											" ("+ this.State.Filesize.ToString()+
											" bytes) from " + this.State.RemoteIPAddress
											+ " in " + Length.ToString() +
											" seconds (" + Speed.ToString() + " bytes/sec).");
										//A last packet is smaller than the agreed blocksize
										//close and stop listening
										TFTPServerProcess.manual.Set();
										stausquo = false;	
										this.State.Close();
										this.StopListener();
										
									}
								}//end lock
							}//end try
							catch(IOException ioe)
							{
								// A write failure sends the file-not-found packet and marks the
								// session failed.
								AddMsg("Handled DATA exception: " + ioe.Message);
								AddMsg("Handled DATA exception: " + ioe.StackTrace);
								Send(RemoteEndPoint,Error1);
								lock(this.CurrStatesLock)
								{
									this.State.ErrorOccurred = true;
									this.State.Close();
								}//end lock
							}//end catch

						}//end if greater in length than the blocksize
						else
						{
							AddMsg(RemoteEndPointString + " sent us more data than we expected, dropping packet.");
							//continue waiting for acks,data if we should receive one.
						}

					}
					else
					{
						// DATA from an unknown peer gets Unknown transfer ID; an existing session
						// for another peer is marked failed too.
						AddMsg(ident.ToString() + ": Sending ERR because we found no TID for " + RemoteEndPointString);
						lock(this.CurrStatesLock)
						{
							if(State != null)
							{
								this.State.ErrorOccurred = true;
								this.State.ErrorMsg = "Could not find an existing session for TFTP request";
							}
						}
						Send(RemoteEndPoint,Error5);
					}
					break;
				#endregion

				#region ACK
				case (int)TFTPOpcodes.ACK:
					//acknowledge
					AddMsg("Processing ACK for block " + ReceivedBytes[3].ToString() + " from " + RemoteEndPointString);
					if(StateFnd)
					{
						lock(this.CurrStatesLock)
						{
							// Once the state reports the final block was sent, this ACK completes
							// the read transfer.
							if(this.State.SentRecvLastBlock)
							{
								//rough kbps
								long Length = (this.State.StopTransferTicks - this.State.StartTransferTicks) / TimeSpan.TicksPerSecond;
								long Speed;

								if(Length > 0)
									Speed = this.State.Filesize / Length;
								else
									Speed = this.State.Filesize;

								this.AddMsg("Successfully sent file "
									+ this.State.Filename +
									" ("+ this.State.Filesize.ToString()+
									" bytes) to " + this.State.RemoteIPAddress
									+ " in " + Length.ToString() +
									" seconds (" + Speed.ToString() + " bytes/sec).");

								AddMsg("Removing state for " +
									State.RemoteIPAddress + ":" + State.RemotePortNumber);

								State.Close();
								StopListener();
							}
							else
							{
								//These are the options were acking to start transfer 									
								if(ReceivedBytes[2] == 0 && ReceivedBytes[3] == 0 &&
									(this.State.BlocksizeOption || this.State.TimeoutOption ))
								{
									AddMsg(this.ident.ToString() + ": Got an ACK so options were accepted");
									if(this.State.BlocksizeOption)
										this.State.BlocksizeOptionACK = true;
									if(this.State.TimeoutOption)
										this.State.TimeoutOptionACK = true;									

								}

								// The acknowledged block number tells the state which chunk to
								// send next.
								this.SendNextDataDatagram(ReceivedBytes,RemoteEndPoint,RemoteEndPointString);
							}//end else is not lastblock

						}//end lock
					}
					else
					{
						AddMsg(this.ident.ToString() + ": Sending error generated in ACK to " + RemoteEndPointString);
						Send(RemoteEndPoint,Error5);
						if(StateFnd)
						{
							lock(this.CurrStatesLock)
							{
								State.Close();
							}
						}
					}
					break;
				#endregion

				#region ERROR OUT
				// A peer error always stops the listener and marks the session failed.
				case (int)TFTPOpcodes.ERROR:
					lock(this.CurrStatesLock)
					{
						if(this.State != null)
							this.State.ErrorOccurred = true;

						//get the error string
						ArrayList ErrorChars = new ArrayList(5);
						// The message starts after the 4-byte header and ends at the first zero or
						// the datagram end, e.g. bytes "a", "b", 0 give "ab".
						for(int i = 4; i < NumBytesReceived; i++)
						{
							if(ReceivedBytes[i] != 0)
							{
								ErrorChars.Add(ReceivedBytes[i]);				
							}
							else
							{
								break;
							}
						}
				
						string ErrorString = System.Text.Encoding.ASCII.GetString((byte[])ErrorChars.ToArray(typeof(byte)));
						if(this.State != null)
							this.State.ErrorMsg = "Received TFTP error message \"" + ErrorString + "\" from " + RemoteEndPointString;
						this.AddMsg("Received TFTP error message \"" + ErrorString + "\" from " + RemoteEndPointString);
						this.StopListener();
						if(StateFnd)
						{
							this.State.Close();
						}
					}//end lock
					break;
				#endregion

				#region Options Acknowledge OACK
				case (int)TFTPOpcodes.OACK:
				{
					// FindOptions starts at byte 2, so for an OACK the array holds only option and
					// value pairs with no filename.
					string[] FoundOptions = this.FindOptions(ReceivedBytes,NumBytesReceived);
					//if we are accepting options and there is an option
					if(this.AllowOptions && FoundOptions.Length > 0)
					{
						try
						{
							//process TFTP options		
							for(int i = 0; i < FoundOptions.Length; i++)//an OACK holds options only
							{
								switch(FoundOptions[i].ToLower())
								{
									case "tsize":												
										lock(this.CurrStatesLock)
										{
											// State is the session GetFile or PutFile created
											// before sending the request.
											State.TransferSizeOption = true;
										}
										break;
									case "timeout":
										lock(this.CurrStatesLock)
										{
											State.TimeoutOptionACK = true;
										}
										break;
									case "blksize":
										lock(this.CurrStatesLock)
										{
											State.BlocksizeOptionACK = true;
										}
										break;
									case "multicast":
										break;
									case "sbroadcast":
										break;
									default:
										AddMsg("Found unknown option: " + FoundOptions[i]);
										break;
								}//end switch
								i++;//skip the option value
							}//end for
						}
						catch(Exception nodee)
						{
							AddMsg("A problem occurred when parsing the received packet");
							AddMsg("Handled exception in oack : " + nodee.Message);
							AddMsg("Handled oack exception: " + nodee.StackTrace);
						}
					}

					// After the server's OACK a put client sends block 1, while a get client
					// acknowledges block 0.
					if(this.ClientMode && this.PutClientMode)
					{
						//client did a put request
						//we need to send data
						byte[] PayloadOACK = new byte[4];
						this.SendNextDataDatagram(PayloadOACK,RemoteEndPoint,RemoteEndPointString);
					}
					else if(this.ClientMode)
					{
						//client did a get request, ACK block 0 to start the transfer
						Send(RemoteEndPoint,new byte[]{0,(byte)TFTPOpcodes.ACK,0,0});
					}
				}

				
					break;
				#endregion

				#region ERROR Default
				// Unknown opcodes get Illegal TFTP operation and end the listener.
				default:
					//should never get here.
					AddMsg(ident.ToString() + ": Sending error4 generated in default case " + RemoteEndPointString);
					Send(RemoteEndPoint,Error4);
					this.StopListener();
					break;
				#endregion
			}//end switch	
		
		}//end ProcessDatagram

		/// <summary>
		/// Sends the regulard data transfer. Called after an ACK, OACK is recv.d
		/// </summary>
		/// <param name="ReceivedBytes"></param>
		/// <param name="RemoteEndPoint"></param>
		/// <param name="EndPointString"></param>
		private void SendNextDataDatagram(byte[] ReceivedBytes,IPEndPoint RemoteEndPoint,string EndPointString)
		{
			try
			{										
				byte[] PayloadNext = this.State.GetData(ReceivedBytes[2],ReceivedBytes[3]);
				byte[] Payload = new byte[PayloadNext.Length + 4];
				PayloadNext.CopyTo(Payload,4);
				Payload[1] = (byte)TFTPOpcodes.DATA;
				Payload[2] = this.State.BlockIDByte1;
				Payload[3] = this.State.BlockIDByte2;
				
				AddMsg(ident.ToString() + ": Sending bytes to " + EndPointString);
				Send(RemoteEndPoint,Payload);
									
			}
			catch(IOException ioe)
			{
				AddMsg("A problem occurred while trying to read the file and send to " + EndPointString);
				AddMsg(ioe.Message);

				AddMsg("Handled ACK exception: " + ioe.Message);
				AddMsg("Handled ACK exception: " + ioe.StackTrace);
									
				// A read failure aborts the transfer and stops the listener.
				Send(RemoteEndPoint,Error1);
				State.Close();
				StopListener();
			}

		}//end this func
		#endregion

		#region Utility routines
		/// <summary>
		/// Sends message to the specified remote endpoint.
		/// </summary>
		/// <param name="RemoteEndPoint">Remote Endpoint to send the message to.</param>
		/// <param name="Data">The data to send.</param>
		private void Send(IPEndPoint RemoteEndPoint, byte[] Data)
		{
			try
			{
				// The socket is passed as the async state so SendCallback completes on the same
				// socket even if the field changes.
				mySocket.BeginSendTo( Data,
					0,
					Data.Length,
					SocketFlags.None,
					RemoteEndPoint,
					new AsyncCallback(SendCallback),
					mySocket);
			}
			catch(Exception nodee)
			{
				AddMsg("A problem occurred while trying to send a packet to " + RemoteEndPoint.Address.ToString() + ":" + RemoteEndPoint.Port.ToString());
				AddMsg("Handled exception in send : " + nodee.Message);
				AddMsg("Handled RRQ file exception: " + nodee.StackTrace);
			}


		}//end Send()

		private void SendUnknownError(IPEndPoint RemoteEndPoint)
		{	
			Send(RemoteEndPoint,ErrorUnknown);
		}

		/// <summary>
		/// Resolves filename against the base folder and accepts it only if the result stays under
		/// it, e.g. base C:\tftp with "..\x" gives C:\x and fails; the trailing separator keeps
		/// C:\tftpx from matching, and any path error returns false.
		/// </summary>
		private bool IsInsideBaseFolder(string filename)
		{
			try
			{
				string basePath = Path.GetFullPath(string.IsNullOrEmpty(FullPath) ? "." : FullPath);
				string target = Path.GetFullPath(Path.Combine(basePath, filename));
				if(!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
					basePath += Path.DirectorySeparatorChar;
				return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Checks whether a datagram belongs to the current session and refreshes its timestamp;
		/// callers hold CurrStatesLock.
		/// </summary>
		private bool CheckForExistingTID(IPEndPoint RemoteEndPoint)
		{
			bool StateFnd = false;
			if(State != null)
			{
				// In client mode the remote port is ignored and then adopted, because the server
				// answers from a new port rather than the one the request went to.
				if(this.ClientMode &&
					(RemoteEndPoint.Address.ToString() == State.RemoteIPAddress) &&
					(myEndpoint.Address.ToString() == State.LocalIPAddress) &&
					(myEndpoint.Port == State.LocalPortNumber))
				{
					//refresh the state's timestamp to prevent timeouts
					this.State.Timestamp = DateTime.Now.Ticks;
					StateFnd = true;
					State.RemotePortNumber = RemoteEndPoint.Port;
				}
				else if ((RemoteEndPoint.Address.ToString() == State.RemoteIPAddress) &&
					(RemoteEndPoint.Port ==  State.RemotePortNumber) &&
					(myEndpoint.Address.ToString() == State.LocalIPAddress) &&
					(myEndpoint.Port == State.LocalPortNumber))
				{
					//refresh the state's timestamp to prevent timeouts
					this.State.Timestamp = DateTime.Now.Ticks;
					StateFnd = true;
				}
			}

			return StateFnd;
		}




		/// <summary>
		/// Builds a session from the local endpoint and current settings; callers assign it to
		/// State.
		/// </summary>
		private TFTPState CreateNewState(IPEndPoint RemoteEndPoint, int CurrOpcode, string filename,
			string type, int BlockSize)
		{
			TFTPState state = new TFTPState(myEndpoint.Address, myEndpoint.Port,
				RemoteEndPoint.Address, RemoteEndPoint.Port, CurrOpcode, 
				filename, type, FullPath, AllowWRQOverwrite, 
				ResendInterval, Timeout, ClientMode,
				BlockSize);
			return state;
		}

		/// <summary>
		/// Completes an async send; ObjectDisposedException is swallowed because the socket may
		/// close before the send finishes, such as right after a final ACK.
		/// </summary>
		private void SendCallback(IAsyncResult result)
		{
			try
			{
				((Socket)result.AsyncState).EndSendTo(result);
			}
			catch(ObjectDisposedException){}
		}
		#endregion

		#region Option Utils
		/// <summary>
		/// This function based on the 2 byte 0 chars
		/// that the formt has for print out the options.
		/// </summary>
		/// <param name="ReceivedBytes"></param>
		/// <param name="NumReceivedBytes"></param>
		/// <returns>Array of option text</returns>
		private string[] FindOptions(byte[] ReceivedBytes,int NumReceivedBytes)
		{
			ArrayList FoundOption = new ArrayList(5);
			ArrayList FoundOptionChar = new ArrayList(10);		

			for(int i = 2; i < NumReceivedBytes;i++)
			{
				if(ReceivedBytes[i] == 0)
				{
					FoundOption.Add(System.Text.Encoding.ASCII.GetString((byte[])FoundOptionChar.ToArray(typeof(byte))));
					FoundOptionChar.Clear();
				}
				else
				{
					FoundOptionChar.Add(ReceivedBytes[i]);
				}
			}//end for

			return (string[])FoundOption.ToArray(typeof(string));
		}//end FindOptions()

		/// <summary>
		/// Builds and sends an OACK for accepted options and returns whether the request may go on;
		/// it reads the State field, which callers have just set to ChkState.
		/// </summary>
		private bool SendOptions( string[] FoundOptions, TFTPState ChkState, IPEndPoint RemoteEndPoint)
		{
			bool AckOptions = false;

			
			// More than two entries means options follow the filename and mode; otherwise the
			// transfer runs without them.
			if(this.AllowOptions && FoundOptions.Length > 2)
			{
				//Build options acknowledge packet OACK
				ArrayList OptionPacket = new ArrayList(20);
				try
				{
					OptionPacket.Add(Convert.ToByte(0));
					OptionPacket.Add((byte)TFTPOpcodes.OACK);
			
					//process input TFTP options		
					for(int i = 2; i < FoundOptions.Length; i++)//2 skips opcode
					{
						switch(FoundOptions[i].ToLower())
						{
							case "tsize":
								AddMsg("Found tsize option");			
								// tsize is echoed only when the state has a non-zero file size;
								// for a server write the client's value is stored as FileLength.
								if(State.Filesize > 0)//only accept for get
								{
									State.TransferSizeOption = true; //tsize option found

									OptionPacket.Add(Convert.ToByte('t'));
									OptionPacket.Add(Convert.ToByte('s'));
									OptionPacket.Add(Convert.ToByte('i'));
									OptionPacket.Add(Convert.ToByte('z'));
									OptionPacket.Add(Convert.ToByte('e'));
									OptionPacket.Add(Convert.ToByte(0));
									byte[] Option1 = System.Text.Encoding.ASCII.GetBytes(State.Filesize.ToString());						

									foreach(byte Ob in Option1)
									{
										OptionPacket.Add(Ob);
									}

									OptionPacket.Add(Convert.ToByte(0));
									if(!this.ClientMode && this.State.TransferType == "write")
										//real filesize in bytes					
										this.State.FileLength = Convert.ToInt32(FoundOptions[i + 1]);

									AddMsg("sending tsize = " + State.Filesize.ToString());
									AddMsg("Setup tsize reponse");
									AckOptions = true;
								}

								break;
							case "timeout":
								AddMsg("Found timeout option");
								int OptionValue = Convert.ToInt32(FoundOptions[i + 1]);
								AddMsg("Timeout = " + OptionValue.ToString());
								//RFC defines range from 1 to 255
								if(OptionValue >= 1 && OptionValue <= 255)
								{
									State.ResendIntervalSeconds = OptionValue;
									State.TimeoutOption = true;
									this.State.TimeoutOptionACK = true;

									OptionPacket.Add(Convert.ToByte('t'));
									OptionPacket.Add(Convert.ToByte('i'));
									OptionPacket.Add(Convert.ToByte('m'));
									OptionPacket.Add(Convert.ToByte('e'));
									OptionPacket.Add(Convert.ToByte('o'));
									OptionPacket.Add(Convert.ToByte('u'));
									OptionPacket.Add(Convert.ToByte('t'));
									OptionPacket.Add(Convert.ToByte(0));
									byte[] Option2 = System.Text.Encoding.ASCII.GetBytes(OptionValue.ToString());						

									foreach(byte Ob in Option2)
									{
										OptionPacket.Add(Ob);
									}

									OptionPacket.Add(Convert.ToByte(0));
									AddMsg("Setup timeout reponse");
									AckOptions = true;
								}
								break;
							case "blksize":
								AddMsg("Found blksize option");
								int BlkSizeOption = Convert.ToInt32(FoundOptions[i + 1]);
								AddMsg("Blksize option = " + BlkSizeOption.ToString());

								//RFC defines range from 8 to 65464 bytes
								if(BlkSizeOption >= 8 && BlkSizeOption <= 65464)
								{

									this.State.BlocksizeOption = true;
									this.State.BlocksizeOptionACK = true;
									this.State.BlockSize = BlkSizeOption;

									OptionPacket.Add(Convert.ToByte('b'));
									OptionPacket.Add(Convert.ToByte('l'));
									OptionPacket.Add(Convert.ToByte('k'));
									OptionPacket.Add(Convert.ToByte('s'));
									OptionPacket.Add(Convert.ToByte('i'));
									OptionPacket.Add(Convert.ToByte('z'));
									OptionPacket.Add(Convert.ToByte('e'));
									OptionPacket.Add(Convert.ToByte(0));
									byte[] Option3 = System.Text.Encoding.ASCII.GetBytes(BlkSizeOption.ToString());						

									foreach(byte Ob in Option3)
									{
										OptionPacket.Add(Ob);
									}

									OptionPacket.Add(Convert.ToByte(0));
									AddMsg("Setup blksize reponse");
									AckOptions = true;
								}
								break;
							case "multicast":
								AddMsg("Found multicast option");
								break;
							case "sbroadcast":
								AddMsg("Found sbroadcast option");
								break;
							default:
								AddMsg("Found unknown option: " + FoundOptions[i]);
								break;
						}//end switch
						i++;//skip the option value
					}//end for


					if(AckOptions)
					{
						AddMsg("Sending OACK to " + RemoteEndPoint.Address.ToString() + ":" +
							RemoteEndPoint.Port.ToString());
						Send(RemoteEndPoint,(byte[])OptionPacket.ToArray(typeof(byte)));
						this.sentOACK = true;
					}
					else
					{
						//no option accepted: the transfer goes on without options
						AckOptions = true;
					}
				}
				catch(Exception nodee)
				{
					AckOptions = false;
					this.sentOACK = false;
					//Options ack is false, not OAck found, custom error
					AddMsg("A problem occurred when parsing the received packet");
					AddMsg("Handled exception in send : " + nodee.Message);
					AddMsg("Handled RRQ file exception: " + nodee.StackTrace);				

				}//end catch
			}//end if is outer allowed options && options not null
			else
			{
				//rfc standard optional support for rrq option non support good
				AckOptions = true;
			}// end else doesnt allow options 

			return AckOptions;
		}
		#endregion
		#region ClientMode methods
		/// <summary>
		/// Sends an octet read request with tsize 0 if Filesize, blksize if TransferSize differs
		/// from 512 and timeout if Timeout is not 1, then waits for the server through the receive
		/// loop.
		/// </summary>
		public void GetFile(string Host, int Port, string Filename, bool Filesize, int Timeout, int TransferSize)
		{
			ClientMode = true;
			ClientHost = Host;
			// Uses the first resolved address of the local family; if none exists Array.Find gives
			// null and the IPEndPoint constructor throws.
			IPEndPoint ep = new IPEndPoint(Array.Find(Dns.GetHostAddresses(Host), a => a.AddressFamily == myEndpoint.AddressFamily),Port);

			ArrayList RRQ = new ArrayList(20);
			RRQ.Add(Convert.ToByte(0));
			RRQ.Add((byte)TFTPOpcodes.RRQ);

			byte [] FilenameArr = System.Text.Encoding.ASCII.GetBytes(Filename);

			foreach(byte Ob in FilenameArr)
			{
				RRQ.Add(Ob);
			}
			RRQ.Add( Convert.ToByte(0));

			RRQ.Add( Convert.ToByte( Convert.ToChar("o")));
			RRQ.Add( Convert.ToByte( Convert.ToChar("c")));
			RRQ.Add( Convert.ToByte( Convert.ToChar("t")));
			RRQ.Add( Convert.ToByte( Convert.ToChar("e")));
			RRQ.Add( Convert.ToByte( Convert.ToChar("t")));
			RRQ.Add( Convert.ToByte(0));

			if(Filesize)
			{
				RRQ.Add( Convert.ToByte( Convert.ToChar("t")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("s")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("i")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("z")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("e")));
				RRQ.Add( Convert.ToByte(0));
				RRQ.Add( Convert.ToByte( Convert.ToChar("0")));
				RRQ.Add( Convert.ToByte(0));
			}

			if(TransferSize != TFTPServerProcess.DefaultBlockSize)
			{
				RRQ.Add( Convert.ToByte( Convert.ToChar("b")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("l")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("k")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("s")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("i")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("z")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("e")));
				RRQ.Add( Convert.ToByte(0));
				foreach(char c in TransferSize.ToString())
					RRQ.Add( Convert.ToByte(c));
				RRQ.Add( Convert.ToByte(0));
			}

			if(Timeout != 1)
			{
				RRQ.Add( Convert.ToByte( Convert.ToChar("t")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("i")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("m")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("e")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("o")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("u")));
				RRQ.Add( Convert.ToByte( Convert.ToChar("t")));
				RRQ.Add( Convert.ToByte(0));
				foreach(char c in Timeout.ToString())
					RRQ.Add( Convert.ToByte(c));
				RRQ.Add( Convert.ToByte(0));
			}

			// The state uses the WRQ opcode because this side writes the received file, which also
			// enables the ACK resend branch of CheckStates.
			State = CreateNewState(ep,(int)TFTPOpcodes.WRQ,Filename,"octet",TransferSize);
			AddMsg("Sending get request for file " + Filename + " to " + Host + ":" + Port.ToString());
			Send(ep,(byte[])RRQ.ToArray(typeof(byte)));
		}

		/// <summary>
		/// Sends an octet write request for an existing local file, adding its real length as tsize
		/// when asked; a missing file is only logged.
		/// </summary>
		public void PutFile(string Host, int Port, string Filename, bool Filesize, int Timeout, int TransferSize)
		{
			string RealFilename = Filename;
			FileInfo fInfo = new FileInfo(Filename);
			
			if(fInfo.Exists)
			{
				// The directory part becomes FullPath so the state reads the file from there, and
				// only the bare name is sent to the server.
				int idx = Filename.LastIndexOf(Path.DirectorySeparatorChar);
				
				if(idx >= 0)
				{
					FullPath = Filename.Substring(0,idx);
					RealFilename = Filename.Substring(idx + 1);
				}

				ClientMode = true;
				this.PutClientMode = true;
				ClientHost = Host;
				IPEndPoint ep = new IPEndPoint(Array.Find(Dns.GetHostAddresses(Host), a => a.AddressFamily == myEndpoint.AddressFamily),Port);


				ArrayList WRQ = new ArrayList(20);
				WRQ.Add(Convert.ToByte(0));
				WRQ.Add((byte)TFTPOpcodes.WRQ);

				byte [] FilenameArr = System.Text.Encoding.ASCII.GetBytes(RealFilename);

				foreach(byte Ob in FilenameArr)
				{
					WRQ.Add(Ob);
				}
				WRQ.Add( Convert.ToByte(0));

				WRQ.Add( Convert.ToByte( Convert.ToChar("o")));
				WRQ.Add( Convert.ToByte( Convert.ToChar("c")));
				WRQ.Add( Convert.ToByte( Convert.ToChar("t")));
				WRQ.Add( Convert.ToByte( Convert.ToChar("e")));
				WRQ.Add( Convert.ToByte( Convert.ToChar("t")));
				WRQ.Add( Convert.ToByte(0));

				if(Filesize)
				{
					WRQ.Add( Convert.ToByte( Convert.ToChar("t")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("s")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("i")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("z")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("e")));
					WRQ.Add( Convert.ToByte(0));
					foreach(char c in fInfo.Length.ToString())
						WRQ.Add( Convert.ToByte(c));
					WRQ.Add( Convert.ToByte(0));
				}

				if(TransferSize != TFTPServerProcess.DefaultBlockSize)
				{
					WRQ.Add( Convert.ToByte( Convert.ToChar("b")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("l")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("k")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("s")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("i")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("z")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("e")));
					WRQ.Add( Convert.ToByte(0));
					foreach(char c in TransferSize.ToString())
						WRQ.Add( Convert.ToByte(c));
					WRQ.Add( Convert.ToByte(0));
				}
				if(Timeout != 1)
				{
					WRQ.Add( Convert.ToByte( Convert.ToChar("t")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("i")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("m")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("e")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("o")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("u")));
					WRQ.Add( Convert.ToByte( Convert.ToChar("t")));
					WRQ.Add( Convert.ToByte(0));
					foreach(char c in Timeout.ToString())
						WRQ.Add( Convert.ToByte(c));
					WRQ.Add( Convert.ToByte(0));
				}

				fInfo = null;
				// The state uses the RRQ opcode because this side reads the local file and sends
				// it.
				State = CreateNewState(ep,(int)TFTPOpcodes.RRQ,RealFilename,"octet",TransferSize);
				AddMsg("Sending put request for file " + RealFilename + " to " + Host);
				Send(ep,(byte[])WRQ.ToArray(typeof(byte)));
			}
			else
			{
				AddMsg("File " + Filename.ToString() + " does not exist.");
			}
		}
		#endregion

		#region Event handling

		/// <summary>
		/// Fires an event called TFTPServerProcessEvent. This event can be implemented by class
		/// to recieve information from the server thread.
		/// </summary>
		/// <param name="e">
		/// An EventArgs Object containing the message to be passed upwards to the object
		/// implementing this interface.
		/// </param>
		private void OnTFTPServerEvent(TFTPServerProcessEventArgs e)
		{

			if (TFTPServerProcessEvent != null)
			{
				// Sender is always null; handlers receive only the message.
				TFTPServerProcessEvent(null, e);
			}

		}//end OnServerComEvent

		private void AddMsg(string text)
		{
			OnTFTPServerEvent(new TFTPServerProcessEventArgs(text));
		}
		#endregion
		#region Public properties
		/// <summary>
		/// Property to check if instance is currently listening for
		/// an incomming request
		/// </summary>
		public bool IsListening
		{
			get{return this.Loop;}
		}

		public TFTPState CurrState
		{
			get{return this.State;}
		}

		/// <summary>
		/// Static signal set when a file is received completely, shared by every instance.
		/// </summary>
		public static ManualResetEvent manual =new ManualResetEvent(false);
		public static bool stausquo = true;
		public static int statusquo1 = 0;
		#endregion
		#region CONFIG
		/// <summary>
		/// Used by the administrator to determine the access policy for
		/// connecting users or updating users. It combines AllowWRQ,
		/// AllowWRQOverwrite, and AllowRRQ.
		/// </summary>
		private void FileAccess (string access)
		{
			// Maps a policy name to the three access flags; an unrecognized name leaves them
			// unchanged.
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
			}
		}
		#endregion
	}//end class	
}//end namespaces
