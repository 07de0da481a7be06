/*
 * Event arguments that wrap one string, set once in the constructor and never changed afterward.
 */
using System;
using System.Net.Sockets;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
	public class TFTPServerProcessEventArgs : EventArgs 
	{
		private string DisplayString;

		public TFTPServerProcessEventArgs(string EventString)
		{
			DisplayString = EventString;
		}

		public string EventString
		{ get { return DisplayString; } }

		/// <summary>
		/// Reads the same field as EventString, so both properties always agree.
		/// </summary>
		public string Message
		{ get { return DisplayString; } }
	}
}
