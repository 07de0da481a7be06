/*
 * Plain holders shared by the audit layer and its callers: the device to connect to, a header and
 * details pair for the exceptions list, a command with its output, and the audit's error log.
 */
using System.Collections;

namespace WelnoRel.SAMS.Common
{
    public class CiscoInformation
    {
        public string psCiscoIP = "";
        public int psCiscoPort = 23;
        public string psEnablePasswd = "";
        public string psTelnetPasswd = "";
        public string psEnableUserName = "";
        public string psTelnetUserName = "";
        public string psCAlgo = "";
        public string psPAlgo = "DSA";
        public bool pbIsSSH = false;
    }

    public class GeneralInfoContainer
    {
        public string header;
        public string details;
    }

    public class CiscoCommand
    {
        public string psCommand;
        public string psOutput;
    }

    public class AuditLog
    {
        public static ArrayList ErrorLog = new ArrayList();
    }
}
