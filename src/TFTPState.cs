/*
 * Holds the state of a single TFTP file transfer: both endpoints, the original opcode, the open
 * file streams, a two-byte block counter and the negotiated options. For an upload, WriteData
 * appends each new data block to the file. For a download, GetData returns the next block from the
 * file each time the current block is acknowledged, and repeats the previous block otherwise. Once
 * the last block is handled, Close releases the streams, and each step is mirrored into a
 * TFTPTransferState for outside observers. TFTPServerEventArgs only carries a display string to an
 * event handler.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
	/// <summary>
	/// Every file access goes through GetFilePath, so reads and writes stay inside the folder held
	/// in Path.
	/// </summary>
	public class TFTPState
	{
		/// <summary>
		/// StartTime is set at construction and set again when the file is first opened; StopTime
		/// stays 0 until Close runs.
		/// </summary>
		private long StartTime = DateTime.Now.Ticks, StopTime = 0L;
		private string RecvFilename, LocalAddress;
		private int LocalPort;
		private string RemoteAddress;
		private int RemotePort;
		private int OrigOpcode;
		/// <summary>
		/// The stream is opened lazily by the first WriteData or GetData call; only one of BR and
		/// BW is ever created on it.
		/// </summary>
		private FileStream FS = null;
		private BinaryReader BR = null;
		private BinaryWriter BW = null;
		public long FileLength = 0;
		public long Timestamp = DateTime.Now.Ticks;
		/// <summary>
		/// Keeps the last block GetData returned, so a request that does not match the current
		/// block ID gets the same bytes again.
		/// </summary>
		private byte[] LastBytes;

		public TFTPTransferState TransferState;

		#region TFTP Protocol Defaults
		private int ResendInterval = 1;
		private int Timeout = 10;
		/// <summary>
		/// The value stored here only takes effect through BlockSize once BlocksizeOptionACK is
		/// set; until then 512 is used.
		/// </summary>
		private int RecvBlkSize = 512;
		private string Mode = "octet";
		private string Path = Directory.GetCurrentDirectory();
		public bool SentRecvLastBlock = false;
		/// <summary>
		/// The block number is kept as high byte (1) and low byte (2), so it spans 0 to 65535.
		/// </summary>
		public byte BlockIDByte1 = 0, BlockIDByte2 = 0;
		/// <summary>
		/// With CreateNew, opening fails if the target file already exists; the full constructor
		/// switches this to Create when overwrite is allowed.
		/// </summary>
		private FileMode FileWriteMode = FileMode.CreateNew;

		public bool TimeoutOption=false;
		public bool TransferSizeOption=false;
		public bool BlocksizeOption=false;
		public bool TimeoutOptionACK=false;
		public bool BlocksizeOptionACK=false;

		private bool ClientMode = false;
		#endregion /*TFTP Protocol Defaults*/

		/// <summary>
		/// Gives a transfer that uses the current directory, 512-byte blocks and no overwrite.
		/// </summary>
		public TFTPState(IPAddress vLocalAddress, int vLocalPort, IPAddress vRemoteAddress, int vRemotePort, int vOpcode, string vFilename, string vMode)
		{
			this.LocalAddress = vLocalAddress.ToString();
			this.LocalPort = vLocalPort;
			this.RemotePort = vRemotePort;
			this.RemoteAddress = vRemoteAddress.ToString();			
			this.OrigOpcode = vOpcode;
			// Replaces each "..\" and anything up to a drive's ":\" with a single backslash; for
			// example, "C:\boot\x.bin" becomes "\boot\x.bin".
			Regex re = new Regex(@"\.\.\\|.*:\\");
			this.RecvFilename = re.Replace(vFilename, "\\");
			this.Mode = vMode;			

			// create event class for external apps to track the conversation
			this.TransferState = new TFTPTransferState(vOpcode, this.RemoteAddress, this.RemotePort, vFilename);
			this.TransferState.Opened = false;
		}

		// use specify a Path for reading/writing
		public TFTPState(IPAddress vLocalAddress, int vLocalPort, IPAddress vRemoteAddress, int vRemotePort, int vOpcode, string vFilename, string vMode, string vPath)
		{
			this.LocalAddress = vLocalAddress.ToString();
			this.LocalPort = vLocalPort;
			this.RemotePort = vRemotePort;
			this.RemoteAddress = vRemoteAddress.ToString();			
			this.OrigOpcode = vOpcode;
			Regex re = new Regex(@"\.\.\\|.*:\\");
			this.RecvFilename = re.Replace(vFilename, "\\");
			this.Mode = vMode;
			
			// If the folder does not exist, the current directory is kept.
			if(Directory.Exists(vPath))
				this.Path = vPath;

			// create event class for external apps to track the conversation
			this.TransferState = new TFTPTransferState(vOpcode, this.RemoteAddress, this.RemotePort, vFilename);
			this.TransferState.Opened = false;
		}

		// Used for setting all the protocol internals
		public TFTPState(IPAddress vLocalAddress, int vLocalPort, IPAddress vRemoteAddress, int vRemotePort, int vOpcode, string vFilename, string vMode, 
			string vPath, bool vAllowOverwrite, int vResendTime, int vTimeout, bool vClientMode, int vBlockSize)
		{
			this.LocalAddress = vLocalAddress.ToString();
			this.LocalPort = vLocalPort;
			this.RemotePort = vRemotePort;
			this.RemoteAddress = vRemoteAddress.ToString();			
			this.OrigOpcode = vOpcode;
			Regex re = new Regex(@"\.\.\\|.*:\\");
			this.RecvFilename = re.Replace(vFilename, "\\");
			this.Mode = vMode;			
			
			if(Directory.Exists(vPath))
				this.Path = vPath;

			if(vAllowOverwrite)
				this.FileWriteMode = FileMode.Create;

			// Uses the property setter, so values outside 1 to 255 leave the default of 1.
			this.ResendIntervalSeconds = vResendTime;
			this.Timeout = vTimeout;

			this.ClientMode = vClientMode;

			// The requested block size is only stored in client mode, and it is still subject to
			// the 8 to 65464 range in the setter.
			if(this.ClientMode) this.BlockSize=vBlockSize;

			// create event class for external apps to track the conversation
			this.TransferState = new TFTPTransferState(vOpcode, this.RemoteAddress, this.RemotePort, vFilename);
		}

		// Clear the event class, if it still exists
		~TFTPState()
		{
			this.TransferState = null;
		}

		// Close all state'df file I/O streams
		public void Close()
		{
			// Closes the reader and writer before the stream they wrap, then sets all three to
			// null so a later call does nothing.
			if(BR!=null) { BR.Close(); }
			if(BW!=null) { BW.Close(); }
			if(FS!=null) { FS.Close(); }
			BW = null;
			FS = null;
			BR = null;
			this.StopTime = DateTime.Now.Ticks;

			if(this.TransferState!=null)
			{
				this.TransferState.Closed = true;
				this.TransferState.Opened = false;
			}
		}

		// Writes data from a PUTS
		public void WriteData(byte[] DataBytes, byte RecvBlockIDByte1, byte RecvBlockIDByte2)
		{
			// A block is written only when its low ID byte differs from the stored one; a repeated
			// block only refreshes Timestamp. With no tsize option, FileLength grows by each
			// block's length.
			if( Convert.ToInt16(RecvBlockIDByte2) != this.BlockIDByte2)
			{
				if(this.FS == null || this.BW == null)
				{
					this.FS = new FileStream(GetFilePath(), FileWriteMode);
					this.BW = new BinaryWriter(FS);
					this.StartTime = DateTime.Now.Ticks;
				}
			
				BW.Write(DataBytes);
				// only set it here, if the app did not specify it in the tsize option
				if(!TransferSizeOption) FileLength += DataBytes.Length;

				// update external tracking class
				TransferState.BytesTransfered += DataBytes.Length;
				this.BlockIDByte2 = RecvBlockIDByte2;
				this.BlockIDByte1 = RecvBlockIDByte1;
			}
			Timestamp = DateTime.Now.Ticks;
		}

		// Reads data for a GETS
		public byte[] GetData(byte RecvBlockIDByte1, byte RecvBlockIDByte2)
		{
			byte[] ReadBytes = new Byte[0];

			// A request whose ID matches the current counter means the current block was
			// acknowledged, so the counter moves on with a carry: low byte 255 wraps to 0 and the
			// high byte rises, so 0x00FF becomes 0x0100.
			if(RecvBlockIDByte1 == this.BlockIDByte1 && RecvBlockIDByte2 == this.BlockIDByte2)
			{
				if(this.BlockIDByte2==255)
				{
					this.BlockIDByte1++;
					this.BlockIDByte2 = 0;
				}
				else
				{
					this.BlockIDByte2++;
				}

				#region Read Block Section
				if(this.FS == null && this.BR == null)
				{
					this.FS = new FileStream(GetFilePath(), FileMode.Open, FileAccess.Read, FileShare.Read);
					this.FileLength = FS.Length;
					this.BR = new BinaryReader(FS);
					this.StartTime = DateTime.Now.Ticks;
					// update event class
					this.TransferState.FileLength = FileLength;				
				}

				// If the file length is an exact multiple of the block size, the final block is
				// empty. For a 1024-byte file with 512-byte blocks, blocks 1 and 2 are full and
				// block 3 has 0 bytes.
				if(this.BR.BaseStream.Position == this.FileLength)
				{
					// send 0 bytes, last ack
					LastBytes = ReadBytes;
					SentRecvLastBlock = true;
					Close();
				}
				else if(this.BR.BaseStream.Position + this.BlockSize > this.FileLength)
				{
					// read the rest of file
					int ReadMax = Convert.ToInt32(this.FileLength - Convert.ToInt32(this.BR.BaseStream.Position));
					// For a 700-byte file, block 2 reads the remaining 700 - 512 = 188 bytes, then
					// the transfer is marked complete and the streams are closed.
					ReadBytes = BR.ReadBytes(ReadMax);
					// update tracking class
					TransferState.BytesTransfered += ReadMax;                    
					LastBytes = ReadBytes;
					SentRecvLastBlock = true;					
					Close();
				}
				else
				{
					// read the next block-size amount
					// update event class
					TransferState.BytesTransfered += this.BlockSize;
					ReadBytes = BR.ReadBytes(this.BlockSize);
					// track it
					LastBytes = ReadBytes;
				}
				#endregion
			}
			else
			{
				ReadBytes = LastBytes;
			}

			Timestamp = DateTime.Now.Ticks;
			return ReadBytes;
		}

		// Resolves the requested file name below the transfer folder
		private string GetFilePath()
		{
			// Both paths are made absolute. The target must start with the base folder plus a
			// separator, compared without case, or an UnauthorizedAccessException is thrown.
			string basePath = System.IO.Path.GetFullPath(this.Path);
			string fullPath = System.IO.Path.GetFullPath(this.Path + System.IO.Path.DirectorySeparatorChar + this.RecvFilename);
			string prefix = basePath.EndsWith(System.IO.Path.DirectorySeparatorChar) ? basePath : basePath + System.IO.Path.DirectorySeparatorChar;
			if(!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				throw new UnauthorizedAccessException("Access to the path '" + this.RecvFilename + "' is denied.");
			return fullPath;
		}

		#region External State Class Exposures
		public string RemoteIPAddress
		{
			get
			{
				return RemoteAddress;
			}
		}

		public string LocalIPAddress
		{
			get
			{
				return LocalAddress;
			}
		}

		public int LocalPortNumber
		{
			get
			{
				return LocalPort;
			}
		}

		public int RemotePortNumber
		{
			get
			{
				return RemotePort;
			}
			set
			{
				// Outside client mode, new values are ignored and the port given at construction
				// is kept.
				if(ClientMode) RemotePort = value;
			}
		}

		public int OriginalOpcode
		{
			get
			{
				return OrigOpcode;
			}
		}

		public string Filename
		{
			get
			{
				return RecvFilename;
			}
		}

		public string TransferType
		{
			get
			{
				// Any opcode not in the switch is reported as "unknown".
				string q = "unknown";

				switch(this.OriginalOpcode)
				{
					case (int)TFTPOpcodes.RRQ:	q = "read";
						break;
					case (int)TFTPOpcodes.WRQ: q = "write";
						break;
					case (int)TFTPOpcodes.DATA: q = "data";
						break;
					case (int)TFTPOpcodes.ACK: q = "ACK";
						break;
					case (int)TFTPOpcodes.ERROR: q = "error";
						break;
				}
				return q;
			}
		}

		public long Filesize
		{
			get
			{
				// If no length has been recorded yet, the size is read from the file on disk. This
				// can throw if the name resolves outside the folder, and it returns 0 if the file
				// does not exist.
				if(this.FileLength > 0)
				{
					return FileLength;
				}
				else
				{
					FileInfo FI = new FileInfo(GetFilePath());
					if(FI.Exists)
						return FI.Length;
					else
						return 0;
				}
			}
		}

		public long StartTransferTicks
		{
			get
			{
				return StartTime;
			}
		}

		public long StopTransferTicks
		{
			get
			{
				return StopTime;
			}
		}

		public int ResendIntervalSeconds
		{
			get
			{
				// The stored interval is only reported once TimeoutOptionACK is set; otherwise 1
				// second is used.
				if(ResendInterval>0 && this.TimeoutOptionACK)
					return ResendInterval;
				else
					return 1;
			}
			set
			{
				// Values outside 1 to 255 are ignored and the old value is kept.
				if(value >= 1 && value <= 255)
					ResendInterval = value;
			}
		}

		public int TimeoutSeconds
		{
			get
			{
				return Timeout;
			}
			set
			{
				if(value >= 1 && value <= 255)
					Timeout = value;
			}
		}

		public int BlockSize
		{
			get
			{
				// The negotiated size only applies after BlocksizeOptionACK is set, and GetData
				// uses it to size each read.
				if(BlocksizeOptionACK && RecvBlkSize>=8 && RecvBlkSize<=65464)
					return RecvBlkSize;
				else
					return 512;
			}
			set
			{
				if(value >= 8 && value <= 65464)
					RecvBlkSize = value;
			}
		}

		public bool ErrorOccurred
		{
			get
			{
				return TransferState.ErrorOccurred;
			}
			set
			{
				TransferState.ErrorOccurred = value;
			}
		}

		public string ErrorMsg
		{
			get
			{
				return TransferState.ErrorMsg;
			}
			set
			{
				TransferState.ErrorMsg = value;
			}
		}

		#endregion
	}

	/// <summary>
	/// Event arguments for TFTPServerEventHandler
	/// </summary>
	public class TFTPServerEventArgs : EventArgs
	{
		// the string of what to display
		private string DisplayString;

		/// <summary>
		/// Passes a string to the event handler about file transfers, logged events, or transactions
		/// </summary>
		public TFTPServerEventArgs(string EventString)
		{
			this.DisplayString = EventString;
		}

		public string EventString
		{
			get
			{
				return DisplayString;
			}
		} 
	}
}
