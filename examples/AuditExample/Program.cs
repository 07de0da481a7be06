/*
 * Audits one device: connects over Telnet or SSH, prints the device's version fields and the
 * verdict of one identification string, and closes.
 *   AuditExample HOST PORT telnet|ssh USER PASSWORD ENABLE "command:block:flags:operator:value"
 */
using System;
using WelnoRel.SAMS.CABusinessLogicLayer;
using WelnoRel.SAMS.Common;
using WelnoRel.SAMS.UDT;

namespace AuditExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly seven arguments are required; exit code 2 marks wrong usage, 1 a failed
            // login and 0 a finished audit.
            if (args.Length != 7)
            {
                Console.Error.WriteLine("usage: AuditExample HOST PORT telnet|ssh USER PASSWORD ENABLE IDENTIFICATION-STRING");
                return 2;
            }
            // Only the exact word ssh selects SSH, so any other third argument, telnet included,
            // leaves pbIsSSH false; int.Parse throws on a non-numeric port before any connection
            // is tried.
            CiscoInformation oDevice = new CiscoInformation
            {
                psCiscoIP = args[0],
                psCiscoPort = int.Parse(args[1]),
                pbIsSSH = args[2] == "ssh",
                psTelnetUserName = args[3],
                psTelnetPasswd = args[4],
                psEnablePasswd = args[5]
            };
            AuditN oAudit = new AuditN();
            UDTResult oResult = oAudit.Initialization(oDevice);
            // Initialization must return 2000 before AuditCisco is called; any other code,
            // connection errors included, ends the run with that code and its message.
            if (oResult.RetVal != 2000)
            {
                Console.WriteLine("Not authenticated: " + oResult.RetVal + " " + oResult.Message);
                return 1;
            }
            // The seventh argument goes to AuditCisco unchanged, and the returned verdict carries
            // both the device's version fields and the yes or no printed last.
            VulnerInfor oVerdict = oAudit.AuditCisco(args[6], "all");
            RouterInfo oInfo = oVerdict.VIRouterInfo;
            Console.WriteLine("Device type:   " + oInfo.psCiscoDeviceType);
            Console.WriteLine("Version:       " + oInfo.psIOSVersion);
            Console.WriteLine("Hardware:      " + oInfo.psHardWareVersion);
            Console.WriteLine("Image file:    " + oInfo.psSystemImageFileName);
            Console.WriteLine("Uptime:        " + oInfo.psUPTime);
            Console.WriteLine("Vulnerable:    " + (oVerdict.pbIsVulnExist ? "yes" : "no") + "  (" + args[6] + ")");
            oAudit.finish();
            return 0;
        }
    }
}
