/*
 * The result that every call of the audit layer hands back: a return code (2000 authenticated or
 * done, 101 command ran, 2100 and up errors, -1 failure), its message and where it came from, and
 * the rows or values a call collected.
 */
using System;
using System.Collections;
using System.Data;

namespace WelnoRel.SAMS.UDT
{
    public class UDTResult
    {
        public int RetVal;
        public string Message = "";
        public string Source = "";
        public string ExceptionType = "";
        public DataTable DataTable;
        public ArrayList MArrayList;

        /// <summary>
        /// Logs the entry to the console, as the rest of the layer logs.
        /// </summary>
        public void WriteError()
        {
            Console.WriteLine("RetVal: " + RetVal + "\r\nMessage: " + Message + "\r\nSource: " + Source);
        }
    }
}
