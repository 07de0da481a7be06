/*
 * Audits a network device over a Telnet or SSH session. An Initialization overload connects,
 * authenticates, gathers configuration and version text and hands the version text to
 * moRouterInfo; the audit methods then test rule strings against command output. AuditCisco sends
 * strings with uppercase 'O' or 'A' separators to MultipleIdenrtifyStrParse, "->" commands to
 * CommitInformationStrParse and everything else to SingleIdentifyStrParse; overloads that take an
 * ArrayList answer the config, running and version commands from that list instead of the device.
 * Command output is cached in marrListOfCommands, failures are gathered in arrExceptions, and
 * moRouterInfo.msShow_Line_Value carries matched text out with each result. ACLProcess parses
 * access-list configuration text into two tables, and finish closes whichever connection was
 * opened.
 */
using System;
using System.Collections.Generic;
using WelnoRel.SAMS.UDT;
using WelnoRel.SAMS.OAWrapperLayer;
using System.Collections;
using System.Data;
using System.Threading;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    /// <summary>
    /// One instance holds the state of one device session. Its fields carry the connection, the
    /// parsed router info and the command cache from call to call, so Initialization, the audit
    /// calls and finish have to run on the same instance. Every command-running method sends to
    /// moSSHConnectionN when that field is set and to moTelnetConnectionN otherwise.
    /// </summary>
    public class AuditN
    {
        /// <summary>
        /// Holds the result that the Initialization overloads build up and return. It is reassigned
        /// only on the paths that reach the device, so when an SSH Connect fails the caller gets
        /// whatever this field held before.
        /// </summary>
        UDTResult oUDTResult = new UDTResult();
        /// <summary>
        /// Receives the "show version" text through ParseVersion. The device-type filters read
        /// msCiscoDeviceType, the version gates read psIOSVersion, the patch checks read
        /// msIOSVersion, and the show-line logic writes msShow_Line_Value. Each VulnerInfor result
        /// points at it through VIRouterInfo.
        /// </summary>
        RouterInfo moRouterInfo = new RouterInfo();
        /// <summary>
        /// Only one of these two connection fields is created by a given Initialization path. The
        /// null test on moSSHConnectionN decides which one every later command goes through.
        /// </summary>
        TelnetConnectionN moTelnetConnectionN = null;
        SSH moSSHConnectionN = null;
        /// <summary>
        /// Used by the version gates in SingleIdentifyStrParse and MultipleIdenrtifyStrParse. When
        /// CompareAllIOSVersion returns false for the stored psIOSVersion, those methods report no
        /// vulnerability without running any command.
        /// </summary>
        VersionComparision moVersionComparision = new VersionComparision();

        /// <summary>
        /// Public list of Common.GeneralInfoContainer entries, each with a header and details.
        /// Command failures and caught audit exceptions are added here instead of being thrown, so
        /// callers read this list after auditing to see what went wrong.
        /// </summary>
        public ArrayList arrExceptions= new ArrayList();
        /// <summary>
        /// Cache of Common.CiscoCommand entries pairing a command string (psCommand) with its
        /// output (psOutput). It is searched before a command is sent, and duplicates can build up
        /// because lookups keep the last match. The ArrayList overloads never add to it.
        /// </summary>
        ArrayList marrListOfCommands = new ArrayList();


        /// <summary>
        /// Telnet-only setup from separate arguments. It connects, authenticates, then runs "show
        /// version" and passes the text to moRouterInfo.ParseVersion. The result returned to the
        /// caller comes from the connect or authenticate step, not from the version command.
        /// </summary>
        public UDTResult Initialization(string sHost, int iPort, string sEnablePasswd, string sTelnetPasswd, string sEnableUserName, string sTelnetUserName)
        {
            moTelnetConnectionN = new TelnetConnectionN();
            moTelnetConnectionN.psEnablePasswd = sEnablePasswd;
            moTelnetConnectionN.psTelnetPasswd = sTelnetPasswd;
            moTelnetConnectionN.psUserName = sEnableUserName;
            moTelnetConnectionN.psTelnetUserName = sTelnetUserName;


            // Each stage runs only when the previous one returned RetVal 2000. A failed connect
            // skips authentication, and the connect result is returned unchanged.
            oUDTResult = moTelnetConnectionN.ConnectToRouter(sHost, iPort);
            if (oUDTResult.RetVal == 2000)
            {
                oUDTResult = moTelnetConnectionN.AuthenticateOnRouter();
                if (oUDTResult.RetVal == 2000)
                {
                    string strVersion = "";
                    // A RetVal of 101 from RunCommand is the value every method here treats as
                    // command success. Any other value leaves moRouterInfo unparsed and records
                    // the message in arrExceptions, but the method still returns the successful
                    // authentication result.
                    UDTResult oUDTResultVersion = moTelnetConnectionN.RunCommand("show version");
                    if (oUDTResultVersion.RetVal == 101)
                    {
                        strVersion = oUDTResultVersion.Message;
                        moRouterInfo.ParseVersion(strVersion);

                    }
                    else
                    {
                        Common.GeneralInfoContainer objGenInfo = new Common.GeneralInfoContainer();
                        objGenInfo.header = "Error in Running Command Initialization";
                        objGenInfo.details = oUDTResultVersion.Message;
                        arrExceptions.Add(objGenInfo);
                    }

                }
            }

            // The caller has to look at RetVal here and at arrExceptions separately, because a
            // failed version parse does not change RetVal.
            return oUDTResult;

        }


        /// <summary>
        /// Chooses Telnet or SSH from pbIsSSH. After authenticating, it runs only the config
        /// command and returns its text in three forms: a one-row DataTable, MArrayList and, on the
        /// Telnet path, Message. This overload never calls ParseVersion, so the device-type and
        /// version checks elsewhere see moRouterInfo in whatever state it was already in.
        /// </summary>
        public UDTResult Initialization(Common.CiscoInformation moCiscoInformation ,bool isUtility)
        {
            if (!moCiscoInformation.pbIsSSH)
            {
                moTelnetConnectionN = new TelnetConnectionN();
                moTelnetConnectionN.psEnablePasswd = moCiscoInformation.psEnablePasswd;
                moTelnetConnectionN.psTelnetPasswd = moCiscoInformation.psTelnetPasswd;
                moTelnetConnectionN.psUserName = moCiscoInformation.psEnableUserName;
                moTelnetConnectionN.psTelnetUserName = moCiscoInformation.psTelnetUserName;


                oUDTResult = moTelnetConnectionN.ConnectToRouter(moCiscoInformation.psCiscoIP, moCiscoInformation.psCiscoPort);
                if (oUDTResult.RetVal == 2000)
                {
                    oUDTResult = moTelnetConnectionN.AuthenticateOnRouter();
                    if (oUDTResult.RetVal == 2000)
                    {
                        // The config output goes into the table whatever its RetVal, so a failed
                        // command leaves its error text as the ScriptValue.
                        UDTResult showconfiguration = moTelnetConnectionN.RunCommand("Show Config");
                        oUDTResult.DataTable = new DataTable();

                        // The ScriptName/ScriptValue column pair holds one row per command, with
                        // the command name as the key and the raw device output as the value.
                        oUDTResult.DataTable.Columns.Add("ScriptName");
                        oUDTResult.DataTable.Columns.Add("ScriptValue");

                        DataRow dr = oUDTResult.DataTable.NewRow();
                        dr["ScriptName"] = "show config";
                        dr["ScriptValue"] = showconfiguration.Message;

                        oUDTResult.DataTable.Rows.Add(dr);
                        oUDTResult.MArrayList = new ArrayList();
                        oUDTResult.MArrayList.Add(showconfiguration.Message);
                        oUDTResult.Message = showconfiguration.Message;
                    }

                }
            }
            else
            {
                // The SSH object takes the cipher and another algorithm setting from psCAlgo and
                // psPAlgo. The login reuses the Telnet user name and password fields together with
                // the enable password.
                moSSHConnectionN = new SSH();
                moSSHConnectionN.IP = moCiscoInformation.psCiscoIP;
                moSSHConnectionN.CAlgorithm = moCiscoInformation.psCAlgo;
                moSSHConnectionN.PAlgorithm = moCiscoInformation.psPAlgo;
                moSSHConnectionN.psEnablePasswd = moCiscoInformation.psEnablePasswd;
                moSSHConnectionN.psTelnetPasswd = moCiscoInformation.psTelnetPasswd;
                moSSHConnectionN.psTelnetUserName = moCiscoInformation.psTelnetUserName;
                moSSHConnectionN.port = moCiscoInformation.psCiscoPort;
                // Connect returns a bool rather than a UDTResult. On false nothing below runs, and
                // the stale oUDTResult field is what gets returned.
                if (moSSHConnectionN.Connect())
                {
                    oUDTResult = moSSHConnectionN.AuthenticateOnRouter();

                    if (oUDTResult.RetVal == 2000)
                    {
                        UDTResult showconfiguration = moSSHConnectionN.RunCommand("show config");
                        oUDTResult.DataTable = new DataTable();

                        oUDTResult.DataTable.Columns.Add("ScriptName");
                        oUDTResult.DataTable.Columns.Add("ScriptValue");

                        DataRow dr = oUDTResult.DataTable.NewRow();
                        dr["ScriptName"] = "show config";
                        dr["ScriptValue"] = showconfiguration.Message;

                        oUDTResult.DataTable.Rows.Add(dr);
                        oUDTResult.MArrayList = new ArrayList();
                        oUDTResult.MArrayList.Add(showconfiguration.Message);
                    }

                
                }
            }
            return oUDTResult;
        }


        /// <summary>
        /// The full setup used before auditing. It connects on either transport, authenticates,
        /// collects config, running and version output into the ScriptName/ScriptValue table, sets
        /// Message to the config text, and parses the version into moRouterInfo. The Telnet path
        /// adds a version row to the table; the SSH path does not.
        /// </summary>
        public UDTResult Initialization(Common.CiscoInformation moCiscoInformation)
        {
            if (!moCiscoInformation.pbIsSSH)
            {
                moTelnetConnectionN = new TelnetConnectionN();
                moTelnetConnectionN.psEnablePasswd = moCiscoInformation.psEnablePasswd;
                moTelnetConnectionN.psTelnetPasswd = moCiscoInformation.psTelnetPasswd;
                moTelnetConnectionN.psUserName = moCiscoInformation.psEnableUserName;
                moTelnetConnectionN.psTelnetUserName = moCiscoInformation.psTelnetUserName;


                oUDTResult = moTelnetConnectionN.ConnectToRouter(moCiscoInformation.psCiscoIP, moCiscoInformation.psCiscoPort);
                if (oUDTResult.RetVal == 2000)
                {
                    oUDTResult = moTelnetConnectionN.AuthenticateOnRouter();
                    if (oUDTResult.RetVal == 2000)
                    {
                        UDTResult showconfiguration = moTelnetConnectionN.RunCommand("Show Config");
                        oUDTResult.DataTable = new DataTable();

                        oUDTResult.DataTable.Columns.Add("ScriptName");
                        oUDTResult.DataTable.Columns.Add("ScriptValue");

                        DataRow dr = oUDTResult.DataTable.NewRow();
                        dr["ScriptName"] = "show config";
                        dr["ScriptValue"] = showconfiguration.Message;

                        oUDTResult.DataTable.Rows.Add(dr);
                        oUDTResult.MArrayList = new ArrayList();
                        oUDTResult.MArrayList.Add(showconfiguration.Message);
                        oUDTResult.Message = showconfiguration.Message;



                        // The running-config row is added only when the command succeeds, so on
                        // Telnet the table holds one to three rows.
                        UDTResult showrunning = moTelnetConnectionN.RunCommand("Show Running");
                        if (showrunning.RetVal == 101)
                        {
                            dr = oUDTResult.DataTable.NewRow();
                            dr["ScriptName"] = "show running";
                            dr["ScriptValue"] = showrunning.Message;

                            oUDTResult.DataTable.Rows.Add(dr);
                        }
                        // The version text feeds ParseVersion, which the later device-type and
                        // version checks depend on. On failure the error goes to arrExceptions and
                        // RetVal stays at the authentication value.
                        UDTResult oUDTResultVersion = moTelnetConnectionN.RunCommand("show version");
                        if (oUDTResultVersion.RetVal == 101)
                        {
                            string strVersion = oUDTResultVersion.Message;
                            moRouterInfo.ParseVersion(strVersion);


                            dr = oUDTResult.DataTable.NewRow();
                            dr["ScriptName"] = "show version";
                            dr["ScriptValue"] = oUDTResultVersion.Message;

                            oUDTResult.DataTable.Rows.Add(dr);
                        }
                        else
                        {
                            Common.GeneralInfoContainer objGenInfo = new Common.GeneralInfoContainer();
                            objGenInfo.header = "Error in Running Command Initialization";
                            objGenInfo.details = oUDTResultVersion.Message;
                            arrExceptions.Add(objGenInfo);
                        }
                    }

                }
            }
            else
            {
                // Mirrors the Telnet branch but sends lowercase command text. The row order in the
                // table is always config, then running.
                moSSHConnectionN = new SSH();
                moSSHConnectionN.IP = moCiscoInformation.psCiscoIP;
                moSSHConnectionN.CAlgorithm = moCiscoInformation.psCAlgo;
                moSSHConnectionN.PAlgorithm = moCiscoInformation.psPAlgo;
                moSSHConnectionN.psEnablePasswd = moCiscoInformation.psEnablePasswd;
                moSSHConnectionN.psTelnetPasswd = moCiscoInformation.psTelnetPasswd;
                moSSHConnectionN.psTelnetUserName = moCiscoInformation.psTelnetUserName;
                moSSHConnectionN.port = moCiscoInformation.psCiscoPort;
                if (moSSHConnectionN.Connect())
                {
                    oUDTResult = moSSHConnectionN.AuthenticateOnRouter();

                    if (oUDTResult.RetVal == 2000)
                    {
                        UDTResult showconfiguration = moSSHConnectionN.RunCommand("show config");
                        oUDTResult.DataTable = new DataTable();

                        oUDTResult.DataTable.Columns.Add("ScriptName");
                        oUDTResult.DataTable.Columns.Add("ScriptValue");

                        DataRow dr = oUDTResult.DataTable.NewRow();
                        dr["ScriptName"] = "show config";
                        dr["ScriptValue"] = showconfiguration.Message;

                        oUDTResult.DataTable.Rows.Add(dr);
                        oUDTResult.MArrayList = new ArrayList();
                        oUDTResult.MArrayList.Add(showconfiguration.Message);


                        // On SSH the running-config row is added whatever RetVal the command
                        // returned.
                        UDTResult showrunning = moSSHConnectionN.RunCommand("show running");


                        dr = oUDTResult.DataTable.NewRow();
                        dr["ScriptName"] = "show running";
                        dr["ScriptValue"] = showrunning.Message;

                        oUDTResult.DataTable.Rows.Add(dr);

                        // Pauses the thread for 2000 milliseconds (two seconds) before the version
                        // command, which adds two seconds to every SSH initialization.
                        Thread.Sleep(2000);
                        oUDTResult.Message = showconfiguration.Message;
                        // On SSH the version text is parsed but not added to the table, so the SSH
                        // table always holds exactly two rows.
                        UDTResult oUDTResultVersion = moSSHConnectionN.RunCommand("show version");
                        if (oUDTResultVersion.RetVal == 101)
                        {
                            string strVersion = oUDTResultVersion.Message;
                            moRouterInfo.ParseVersion(strVersion);
                        }
                        else
                        {
                            Common.GeneralInfoContainer objGenInfo = new Common.GeneralInfoContainer();
                            objGenInfo.header = "Error in Running Command Initialization";
                            objGenInfo.details = oUDTResultVersion.Message;
                            arrExceptions.Add(objGenInfo);
                        }
                    }
                }
            }
            return oUDTResult;
        }

        /// <summary>
        /// Closes the Telnet connection when one exists and otherwise the SSH one. An
        /// Initialization overload must have created one of them first, since the SSH field is used
        /// without a null test.
        /// </summary>
        public void finish()
        {
            if (moTelnetConnectionN != null)
                moTelnetConnectionN.CloseConnection();
            else 
                moSSHConnectionN.Close();
        }


        /// <summary>
        /// Parses access-list configuration text into a DataSet. Table 0 summarises zone,
        /// interface, address, security level and access group; table 1 lists rules with action,
        /// protocol, addresses, service, log and status. isSSh selects between regexes that expect
        /// "\r\n" line breaks and looser index scans for text whose line breaks may be missing. It
        /// returns null when the device type does not qualify or when any step throws.
        /// </summary>
        public DataSet ACLProcess(string scriptValue, bool isSSh)
        {
            // Captures the frame of this method at entry, with file information. The catch block
            // reports the file, method and line of this capture point rather than the line that
            // threw; file name and line number come back empty or zero when debug symbols are not
            // available.
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
            System.Diagnostics.StackFrame sf = st.GetFrame(0);
            UDTResult oUDTResult = new UDTResult();
            try
            {
                // Only "PIX" and "ASA" get past this check. Only the "ASA" case below builds
                // tables, so "PIX" falls through to the final return of null.
                if (moRouterInfo.msCiscoDeviceType != "PIX" && moRouterInfo.msCiscoDeviceType != "ASA")
                {
                    return null;
                }
                string scriptvalueeditedmore = scriptValue;
                //check for show running is not done yet.. in the begining while connecting on telnet show running | include more is passed.
                scriptvalueeditedmore = scriptvalueeditedmore.Replace("<--- More --->", "");

                // Summary table with one row per access-group binding found for an interface. An
                // interface without any access-group line adds no row.
                DataTable dtReportSummary = new DataTable();
                dtReportSummary.Columns.Add("Zone");
                dtReportSummary.Columns.Add("interface");
                dtReportSummary.Columns.Add("IPs");
                dtReportSummary.Columns.Add("SecurityLevel");
                dtReportSummary.Columns.Add("AccessGroup");

                // Rule table filled row by row from access-list lines. Later writes use names such
                // as "Sno", "rulestatus" and "service", which DataTable column lookup resolves
                // case-insensitively to SNo, RuleStatus and Service because each name is unique
                // ignoring case.
                DataTable aclDetails = new DataTable();
                aclDetails.Columns.Add("SNo");
                aclDetails.Columns.Add("Interface");
                aclDetails.Columns.Add("Action");
                aclDetails.Columns.Add("Protocol");
                aclDetails.Columns.Add("SourceAddress");
                aclDetails.Columns.Add("DestinationAddress");
                aclDetails.Columns.Add("Service");
                aclDetails.Columns.Add("LogStatus");
                aclDetails.Columns.Add("RuleStatus");

                // zonelist, interfacelist, IPlist and securitylevellist stay parallel. Every
                // section with a security-level match adds exactly one entry to each, so the same
                // position describes the same interface. accessgrouplist is only appended to.
                List<string> zonelist = new List<string>();
                List<string> interfacelist = new List<string>();
                List<string> IPlist = new List<string>();
                List<string> securitylevellist = new List<string>();
                List<string> accessgrouplist = new List<string>();

                bool isASA = false;
                if (moRouterInfo.msCiscoDeviceType == "ASA")
                {
                    isASA = true;
                }

                if (isASA)
                {
                    string[] splitedinterfaces = null;
                    // The configuration is cut at every '!' so that each interface stanza is
                    // examined on its own. Sections without a security-level line add nothing to
                    // the lists.
                    splitedinterfaces = scriptvalueeditedmore.Split('!');
                    foreach (string interfaces in splitedinterfaces)
                    {
                        string cinterface = interfaces;
                        System.Text.RegularExpressions.Regex zoneregex;
                        // With Telnet output the security-level line must sit on its own indented
                        // line between "\r\n" pairs. With SSH output it may appear anywhere in the
                        // section.
                        if (!isSSh)
                        {
                            zoneregex = new System.Text.RegularExpressions.Regex("\r\n" + " security-level [0-9]*" + "\r\n");
                        }
                        else
                        {
                            zoneregex = new System.Text.RegularExpressions.Regex("security-level [0-9]*");
                            scriptvalueeditedmore = scriptvalueeditedmore.Replace("<--- More --->", "");
                        }
                        System.Text.RegularExpressions.Match zonematch = null;
                        zonematch = zoneregex.Match(cinterface);
                        if (zonematch.Success)
                        {
                            string tmp = "";
                            if (zonematch.Value.StartsWith("\r\n ") || zonematch.Value.StartsWith("security-level"))
                            {
                                // Pulls the level number out of the match. Telnet "\r\n
                                // security-level 50\r\n" becomes "security-level 50\r\n" after
                                // dropping three characters, then "50\r\n" as token 1, then "50"
                                // once the trailing two characters are cut. SSH "security-level
                                // 50" becomes "urity-level 50", whose token 1 is "50".
                                tmp = zonematch.Value.ToString().Substring(3).Split(' ')[1].ToString();
                                if (!isSSh)
                                {
                                    tmp = tmp.Substring(0, tmp.Length-2);
                                }
                            }

                            // Level 0 is labelled External with the fixed name "outside", level
                            // 100 is labelled Internal with "inside", and any other level is
                            // treated as DMZ. For DMZ the interface name is read from the nameif
                            // line.
                            if (zonematch.Value.Contains("security-level 0"))
                            {
                                zonelist.Add("External");
                                interfacelist.Add("outside");
                                securitylevellist.Add("0");
                            }
                            else if (zonematch.Value.Contains("security-level 100"))
                            {
                                zonelist.Add("Internal");
                                interfacelist.Add("inside");
                                securitylevellist.Add("100");
                            }
                            else
                            {
                                zonelist.Add("DMZ");
                                if (!isSSh)
                                {
                                    // Telnet match "\r\n nameif NAME\r\n" splits on spaces into
                                    // "\r\n", "nameif" and "NAME\r\n"; the third token, without
                                    // its line break, is the name.
                                    zoneregex = new System.Text.RegularExpressions.Regex("\r\n nameif [a-zA-Z0-9_/\\-]*/*\r\n");
                                }
                                else
                                {
                                    zoneregex = new System.Text.RegularExpressions.Regex("nameif [a-zA-Z0-9_/\\-]*/*(?!security)");
                                }
                                zonematch = zoneregex.Match(cinterface);
                                if (zonematch.Success)
                                {
                                    string[] arrinterface = zonematch.Value.Split(' ');
                                    if (!isSSh)
                                    {
                                       interfacelist.Add(arrinterface[2].ToString().Replace("\r\n", ""));
                                    }
                                    else
                                    {
                                        // Without line breaks the name can run straight into the
                                        // following keyword, for example "dmzsecurity". In that
                                        // case the 8-character "security" tail is cut off, leaving
                                        // "dmz".
                                        if (arrinterface[1].ToString().EndsWith("security"))
                                        {
                                            interfacelist.Add(arrinterface[1].ToString().Substring(0, arrinterface[1].ToString().Length - 8));
                                        }
                                        else
                                        {
                                            interfacelist.Add(arrinterface[1].ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    // A DMZ section without a nameif line still adds "Unknown",
                                    // which keeps the parallel lists aligned.
                                    interfacelist.Add("Unknown");
                                }
                                securitylevellist.Add(tmp);
                            }
                            // The address regex takes an optional word followed by dotted numbers.
                            // An empty string is added when nothing matches, which keeps IPlist
                            // aligned with the other lists.
                            if (!isSSh)
                            {
                                zoneregex = new System.Text.RegularExpressions.Regex("\r\n ip address [a-zA-Z]*[0-9.]* *[0-9.]*");
                            }
                            else
                            {
                                zoneregex = new System.Text.RegularExpressions.Regex("ip address [a-zA-Z]*[0-9.]* *[0-9.]*");
                            }
                            zonematch = zoneregex.Match(cinterface);
                            if (zonematch.Success)
                            {
                                // Drops the fixed prefix: "\r\n ip address " is 14 characters and
                                // "ip address " is 11, so what remains is the address text and any
                                // mask after it.
                                if (zonematch.Value.StartsWith("\r\n "))
                                {
                                    IPlist.Add(zonematch.Value.Substring(14));
                                }
                                else
                                {
                                    IPlist.Add(zonematch.Value.Substring(11));
                                }
                            }
                            else
                            {
                                IPlist.Add("");
                            }
                        }
                    }

                    // count1 follows the position in interfacelist so that the parallel lists can
                    // be read at the same index while the access-group lines for that interface
                    // are added.
                    int count1 = 0;
                    foreach (string if_name in interfacelist)
                    {
                        string cinterface = if_name;
                        // The interface name is placed straight into the pattern, and the whole
                        // configuration is searched. Every "access-group NAME in interface IF"
                        // match becomes one summary row, so one interface can produce several
                        // rows.
                        System.Text.RegularExpressions.Regex grpnoregex = new System.Text.RegularExpressions.Regex("access-group [0-9a-zA-Z_/\\-]* in interface " + cinterface);
                        System.Text.RegularExpressions.Match grpnomatch = null;
                        grpnomatch = grpnoregex.Match(scriptvalueeditedmore);
                        while (grpnomatch.Success)
                        {
                            string grpno = grpnomatch.Value;
                            if (grpno.StartsWith("\r\n"))
                            {
                                grpno = grpno.Substring(2);
                            }
                            // Token 1 of "access-group NAME in interface IF" is the group name,
                            // which goes both into accessgrouplist and into the row's AccessGroup
                            // column.
                            string[] arrgpno = grpno.Split(' ');
                            accessgrouplist.Add(arrgpno[1].ToString());
                            DataRow dr = dtReportSummary.NewRow();

                            dr["Zone"] = zonelist[count1].ToString();
                            dr["Interface"] = interfacelist[count1].ToString();
                            dr["IPs"] = IPlist[count1].ToString();
                            dr["SecurityLevel"] = securitylevellist[count1].ToString();
                            dr["AccessGroup"] = arrgpno[1].ToString();
                            dtReportSummary.Rows.Add(dr);
                            grpnomatch = grpnomatch.NextMatch();
                        }
                        count1++;
                    }

                    // analyzing the output
                    DataTable objecttable = new DataTable();

                    // objecttable holds service groups (name, type, protocol, port) and
                    // objecttable1 holds network groups (name, member). Both serve only as lookup
                    // tables for the rule parsing below and are not returned.
                    DataTable objecttable1 = new DataTable();

                    objecttable.Columns.Add("GroupName");
                    objecttable.Columns.Add("GroupType");
                    objecttable.Columns.Add("ServiceName");
                    objecttable.Columns.Add("PortName");

                    objecttable1.Columns.Add("GroupName");
                    objecttable1.Columns.Add("ObjectName");

                    System.Text.RegularExpressions.Regex objnoregex = null;
                    System.Text.RegularExpressions.Match objnomatch = null;

                    if (!isSSh)
                    {
                        // Matches a network group header line followed by any run of "
                        // network-object host X" lines. Members written in other forms end the
                        // match, so only host members are collected on this path.
                        objnoregex = new System.Text.RegularExpressions.Regex("object-group network [0-9a-zA-Z_/-]*\r\n( network-object host [0-9a-zA-Z._/-]*\r*\n*)*");
                        objnomatch = objnoregex.Match(scriptvalueeditedmore);
                        while (objnomatch.Success)
                        {
                            string[] splittedobj = objnomatch.Value.Split(new char[] { '\r', '\n' });
                            string[] grpname = splittedobj[0].ToString().Trim().Split(new char[] { ' ' });
                            string objgrpname = grpname[2].ToString();
                            for (int i = 1; i < splittedobj.Length; i++)
                            {
                                if (splittedobj[i].ToString().Trim() != "")
                                {
                                    string[] temp = splittedobj[i].ToString().Trim().Split(new char[] { ' ' });
                                    DataRow dr2 = objecttable1.NewRow();
                                    dr2["GroupName"] = objgrpname;
                                    dr2["ObjectName"] = temp[2].ToString();
                                    objecttable1.Rows.Add(dr2);
                                }
                            }
                            objnomatch = objnomatch.NextMatch();
                        }
                    }
                    else
                    {
                        // Walks the text by position, because line breaks may be missing and the
                        // regex cannot rely on them. Each group runs from its "object-group
                        // network " keyword to the next "object-group " keyword, or to the next
                        // "access-list" when no further group follows.
                        int objgroup_index = 0;
                        int objgroup_end_index = 0;
                        string objgroup_netobj_txt = "";
                        string netobj_txt = "";

                        objgroup_index = scriptvalueeditedmore.IndexOf("object-group network ");

                        // Only positive positions are processed, and the loop ends when the
                        // next-group search gives -1 or 0.
                        while (objgroup_index > 0)
                        {
                            // The search starts one character in so that the current keyword is
                            // not found again. Adding 1 turns the relative offset into a length
                            // from objgroup_index. A -1 result becomes 0, which sends control to
                            // the access-list fallback.
                            objgroup_end_index = scriptvalueeditedmore.Substring(objgroup_index + 1).IndexOf("object-group ") + 1;
                            if (objgroup_end_index <= 0)
                            {
                                objgroup_end_index = scriptvalueeditedmore.Substring(objgroup_index + 1).IndexOf("access-list");
                            }
                            // This reduces to a test that the end offset is not negative. When it
                            // is negative, objgroup_netobj_txt keeps the text of the previous
                            // group.
                            if (objgroup_index + objgroup_end_index >= objgroup_index)
                            {
                                objgroup_netobj_txt = scriptvalueeditedmore.Substring(objgroup_index, objgroup_end_index);
                            }

                            int prevstartpos = 0;
                            int netobjlen = 0;
                            int netobj_txt_index = 0;

                            // A group whose text has no network-object, or has one only at
                            // position 0, sets prevstartpos to -1 and skips the member loop.
                            netobj_txt_index = objgroup_netobj_txt.IndexOf("network-object");

                            string[] grpname = null;
                            string objgrpname = "";


                            if (netobj_txt_index > 0)
                            {
                                // The text before the first member, trimmed and split, reads
                                // "object-group network NAME", so token 2 is the group name.
                                grpname = objgroup_netobj_txt.Substring(0, netobj_txt_index).Trim().Split(' ');
                                objgrpname = grpname[2].ToString();
                            }
                            else
                            {
                                prevstartpos = -1;
                            }
                            // Each pass cuts out one member, running from one "network-object" to
                            // just before the next. Example: with the header "object-group network
                            // G" followed by "\r\n ", the first keyword is at 25; if the next one
                            // is at 50, the search from 26 returns 24, the length is 25, and the
                            // slice "network-object host H1\r\n " gives H1 as token 2.
                            while (prevstartpos >= 0)
                            {
                                prevstartpos = netobj_txt_index;
                                // Once the position has run past the text, the -1 marker ends the
                                // loop after this pass without cutting another slice.
                                if (prevstartpos >= objgroup_netobj_txt.Length)
                                {
                                    prevstartpos = -1;
                                }
                                if (prevstartpos >= 0 && netobj_txt_index < objgroup_netobj_txt.Length)
                                {
                                    netobj_txt_index = objgroup_netobj_txt.Substring(prevstartpos + 1).IndexOf("network-object");
                                }
                                else
                                {
                                    netobj_txt_index = prevstartpos;
                                }

                                // The last member has no following keyword, so its slice runs to
                                // the end of the group text.
                                if (netobj_txt_index < 0)
                                {
                                    netobjlen = objgroup_netobj_txt.Length - prevstartpos;
                                }
                                else
                                {
                                    netobjlen = netobj_txt_index + 1;
                                }
                                if (prevstartpos > 0 && netobjlen > 0)
                                {
                                    // Pager markers and "\r\n" are removed before splitting. Token
                                    // 2 is stored, which is the address for host members and the
                                    // third word for other forms.
                                    netobj_txt = objgroup_netobj_txt.Substring(prevstartpos, netobjlen);
                                    netobj_txt = netobj_txt.Replace("<--- More --->", "");
                                    netobj_txt = netobj_txt.Replace("\r\n", "");
                                    string[] temp1 = netobj_txt.Split(' ');


                                    DataRow dr2 = objecttable1.NewRow();
                                    dr2["GroupName"] = objgrpname;
                                    dr2["ObjectName"] = temp1[2].ToString();
                                    objecttable1.Rows.Add(dr2);

                                    // Moves to the absolute position of the next "network-object"
                                    // keyword, which the next pass takes as its start.
                                    netobj_txt_index = prevstartpos + netobjlen;
                                }
                            }
                            // Finds the next network group after the current one and turns its
                            // relative offset into an absolute position. A result of 0 or -1 ends
                            // the outer loop.
                            int objgroup_index1 = scriptvalueeditedmore.Substring(objgroup_index + 1).IndexOf("object-group network ");

                            if (objgroup_index1 > 0)
                            {
                                objgroup_index = objgroup_index + objgroup_index1 + 1;
                            }
                            else
                            {
                                objgroup_index = objgroup_index1;
                            }

                        }
                    }


                    System.Text.RegularExpressions.Regex svcregex = null;
                    System.Text.RegularExpressions.Match svcMatch = null;
                    if (!isSSh)
                    {
                        // Matches a service group header with an optional protocol word, followed
                        // by runs of port-object and service-object lines of the form "KEYWORD
                        // [proto] eq PORT". The pattern allows spaces, '\r' and '\0' between
                        // lines.
                        svcregex = new System.Text.RegularExpressions.Regex("object-group service [0-9a-zA-Z_/-]* *[0-9a-zA-Z_/-]*\r\n(( *\r*\0* *port-object *[0-9a-zA-Z_/-]* eq [0-9a-zA-Z_/-]* *\r*\n* *\r*\0*)*( *\r*\0* *service-object *[0-9a-zA-Z_/-]* eq [0-9a-zA-Z_/-]* *\r*\n* *\r*\0*)*)*");

                        svcMatch = null;

                        svcMatch = svcregex.Match(scriptvalueeditedmore);
                        while (svcMatch.Success)
                        {
                            // Strips the "\r\0" pairs so that the split on '\r' and '\n' leaves
                            // one entry per line, with blank entries in between.
                            string netobj_txt = svcMatch.Value.ToString().Replace("\r\0", "");
                            string[] splittedsvcs = netobj_txt.Split(new char[] { '\r', '\n' });
                            string[] grpname1 = splittedsvcs[0].ToString().Trim().Split(' ');
                            string grpname = "";
                            string service = "";
                            string grptype = "";
                            string ports = "";
                            // In the header "object-group service NAME [PROTO]", token 2 is the
                            // group name and an optional token 3 is the starting protocol. Member
                            // lines that name no protocol keep the last one seen in this group.
                            if (grpname1.Length > 3)
                            {
                                service = grpname1[3].ToString();
                            }
                            grpname = grpname1[2].ToString();
                            for (int i = 1; i < splittedsvcs.Length; i++)
                            {
                                if (splittedsvcs[i].ToString().Trim() != "")
                                {
                                    string[] temp = splittedsvcs[i].ToString().Trim().Split(' ');
                                    grptype = temp[0].ToString().Trim();
                                    // Four or more tokens, as in "service-object tcp eq 80", give
                                    // protocol tcp and port 80. Three tokens, as in "port-object
                                    // eq 443", give port 443 and keep the current protocol. Both
                                    // keywords follow the same rule.
                                    if (grptype == "service-object")
                                    {
                                        if (temp.Length > 3)
                                        {
                                            service = temp[1].ToString().Trim();
                                            ports = temp[3].ToString().Trim();
                                        }
                                        else
                                        {
                                            ports = temp[2].ToString().Trim();
                                        }
                                    }
                                    else if (grptype == "port-object")
                                    {
                                        if (temp.Length > 3)
                                        {
                                            service = temp[1].ToString().Trim();
                                            ports = temp[3].ToString().Trim();
                                        }
                                        else
                                        {
                                            ports = temp[2].ToString().Trim();
                                        }
                                    }

                                    // Each non-blank member line adds one row. Lines with some
                                    // other first word still add a row with that word as GroupType
                                    // and the protocol and port values left from before.
                                    DataRow dr = objecttable.NewRow();
                                    dr["GroupName"] = grpname;
                                    dr["GroupType"] = grptype;
                                    dr["ServiceName"] = service;
                                    dr["PortName"] = ports;
                                    objecttable.Rows.Add(dr);
                                }
                            }
                            svcMatch = svcMatch.NextMatch();
                        }
                    }
                    else
                    {
                        int objgroup_index = 0;
                        int objgroup_end_index = 0;
                        int objgroup_netobj_txt_index = 0, objgroup_svcobj_txt_index = 0;
                        string objgroup_netobj_txt = "";
                        string netobj_txt = "";
                        string service = "";
                        string grptype = "";
                        string ports = "";

                        // SSH variant of the service group parse. Each group runs to the next
                        // "\nobject-group", or to the next "access-list" when no further group
                        // exists or an access-list comes first. Members start at either
                        // "port-object" or "service-object".
                        objgroup_index = scriptvalueeditedmore.IndexOf("object-group service");
                        while (objgroup_index > 0)
                        {
                            // Searching for "\nobject-group" ties the end to a keyword at the
                            // start of a line. The +1 turns the offset into a length from
                            // objgroup_index.
                            objgroup_end_index = scriptvalueeditedmore.Substring(objgroup_index + 1).IndexOf("\nobject-group") + 1;
                            if (objgroup_end_index <= 0 || scriptvalueeditedmore.Substring(objgroup_index + 1, objgroup_end_index).Contains("access-list"))
                            {
                                objgroup_end_index = scriptvalueeditedmore.Substring(objgroup_index + 1).IndexOf("access-list");
                            }
                            if (objgroup_index + objgroup_end_index >= objgroup_index)
                            {
                                objgroup_netobj_txt = scriptvalueeditedmore.Substring(objgroup_index, objgroup_end_index);
                            }

                            int prevstartpos = 0;
                            int netobjlen = 0;
                            // The first occurrence of each member keyword is found. Whichever
                            // comes first marks the end of the header, whose tokens give the group
                            // name and optional protocol, as in the Telnet path.
                            objgroup_netobj_txt_index = objgroup_netobj_txt.IndexOf("port-object");
                            objgroup_svcobj_txt_index = objgroup_netobj_txt.IndexOf("service-object");
                            string[] grpname1 = null;
                            service = "";
                            string grpname = "";
                            grptype = "";
                            if (objgroup_netobj_txt_index < 0)
                            {
                                grpname1 = objgroup_netobj_txt.Substring(0, objgroup_svcobj_txt_index).Trim().Split(' ');
                            }
                            else if (objgroup_svcobj_txt_index < 0)
                            {
                                grpname1 = objgroup_netobj_txt.Substring(0, objgroup_netobj_txt_index).Trim().Split(' ');
                            }
                            else
                            {
                                if (objgroup_netobj_txt_index < objgroup_svcobj_txt_index)
                                {
                                    grpname1 = objgroup_netobj_txt.Substring(0, objgroup_netobj_txt_index).Trim().Split(' ');
                                }
                                else
                                {
                                    grpname1 = objgroup_netobj_txt.Substring(0, objgroup_svcobj_txt_index).Trim().Split(' ');
                                }
                            }
                            if (grpname1.Length > 3)
                            {
                                service = grpname1[3].ToString().Trim();
                            }
                            grpname = grpname1[2].ToString().Trim();

                            // Each pass takes the nearer of the two pending keyword positions as
                            // the start of the next member. It then searches past it for the next
                            // of each kind and turns those offsets into absolute positions.
                            while (prevstartpos >= 0)
                            {
                                if(objgroup_netobj_txt_index < 0 && objgroup_svcobj_txt_index<0)
                                {
                                    prevstartpos = objgroup_netobj_txt_index;
                                }
                                else if (objgroup_netobj_txt_index < 0)
                                {
                                    prevstartpos = objgroup_svcobj_txt_index;
                                }
                                else if (objgroup_svcobj_txt_index < 0)
                                {
                                    prevstartpos = objgroup_netobj_txt_index;
                                }
                                else
                                {
                                    if (objgroup_netobj_txt_index < objgroup_svcobj_txt_index)
                                    { prevstartpos = objgroup_netobj_txt_index; }
                                    else
                                    {
                                        prevstartpos = objgroup_svcobj_txt_index; 
                                    }
                                }
                                if (prevstartpos >= 0)
                                {
                                    objgroup_netobj_txt_index = objgroup_netobj_txt.Substring(prevstartpos + 1).IndexOf("port-object");
                                    objgroup_svcobj_txt_index = objgroup_netobj_txt.Substring(prevstartpos + 1).IndexOf("service-object");
                                    if (objgroup_netobj_txt_index >= 0)
                                    {
                                        objgroup_netobj_txt_index = prevstartpos + objgroup_netobj_txt_index + 1;
                                    }
                                    if (objgroup_svcobj_txt_index >= 0)
                                    {
                                        objgroup_svcobj_txt_index = objgroup_svcobj_txt_index + prevstartpos + 1;
                                    }
                                }
                                else
                                {
                                    objgroup_netobj_txt_index = prevstartpos;
                                    objgroup_svcobj_txt_index = prevstartpos;
                                }

                                // When no keyword follows, the member runs to the end of the group
                                // text. When only one kind follows, the member runs up to that
                                // keyword.
                                if (objgroup_netobj_txt_index < 0 && objgroup_svcobj_txt_index < 0)
                                {
                                    netobjlen = objgroup_netobj_txt.Length - prevstartpos;
                                }
                                else if (objgroup_netobj_txt_index < 0)
                                {
                                    netobjlen = objgroup_svcobj_txt_index - prevstartpos;
                                }
                                else if (objgroup_svcobj_txt_index < 0)
                                {
                                    netobjlen = objgroup_netobj_txt_index - prevstartpos;
                                }
                                // Members are parsed by the same token-count rule as on the Telnet
                                // path. Pager markers and "\r\n" are removed first, and token 0
                                // decides whether the line is a service-object or a port-object.
                                if (prevstartpos > 0)
                                {
                                    netobj_txt = objgroup_netobj_txt.Substring(prevstartpos, netobjlen);
                                    netobj_txt = netobj_txt.Replace("<--- More --->", "");
                                    netobj_txt = netobj_txt.Replace("\r\n", "");
                                    string[] temp1 = netobj_txt.Trim().Split(' ');

                                    grptype = temp1[0].ToString();

                                    if (grptype == "service-object")
                                    {
                                        if (temp1.Length > 3)
                                        {
                                            service = temp1[1].ToString().Trim();
                                            ports = temp1[3].ToString().Trim();
                                        }
                                        else
                                        {
                                            ports = temp1[2].ToString().Trim();
                                        }
                                    }
                                    else if (grptype == "port-object")
                                    {
                                        if (temp1.Length > 3)
                                        {
                                            service = temp1[1].ToString().Trim();
                                            ports = temp1[3].ToString().Trim();
                                        }
                                        else
                                        {
                                            ports = temp1[2].ToString().Trim();
                                        }
                                    }

                                    DataRow dr = objecttable.NewRow();
                                    dr["GroupName"] = grpname;
                                    dr["GroupType"] = grptype;
                                    dr["ServiceName"] = service;
                                    dr["PortName"] = ports;
                                    objecttable.Rows.Add(dr);


                                    // This advance matters only for the loop test. The next pass
                                    // recomputes prevstartpos from the keyword positions, and the
                                    // -1 set when none remain ends the loop.
                                    prevstartpos = prevstartpos + netobjlen;
                                }

                            }
                            // Moves on to the next "object-group service" occurrence. A relative
                            // result of 0 or -1 ends the walk.
                            int objgroup_index1 = scriptvalueeditedmore.Substring(objgroup_index + 1).IndexOf("object-group service");

                            if (objgroup_index1 > 0)
                            {
                                objgroup_index = objgroup_index + objgroup_index1 + 1;
                            }
                            else
                            {
                                objgroup_index = objgroup_index1;
                            }

                        }
                    }


                    // aclsrno numbers every access-list line found, including lines that add no
                    // row. neededindex is the cursor into the rule's tokens, declared once for
                    // both transports and not reset between rules.
                    int aclsrno = 0;
                    int neededindex = 0;
                    if (!isSSh)
                    {

                        // The character class covers letters, digits, '.', '_', '/', '-', space,
                        // '^' and carriage return. A match therefore runs to the line feed or to
                        // the first character outside that set.
                        System.Text.RegularExpressions.Regex aclregex = new System.Text.RegularExpressions.Regex("access-list [0-9a-zA-Z._/\\- ^\r]*");

                        System.Text.RegularExpressions.Match aclMatch = null;
                        aclMatch = aclregex.Match(scriptvalueeditedmore);

                        while (aclMatch.Success)
                        {
                            string name = aclMatch.Value;
                            string[] temp = name.Split(' ');

                            DataRow dr = aclDetails.NewRow();
                            // Token 1 of "access-list NAME ..." is the list name, which is stored
                            // in the Interface column. SNo comes from aclsrno, so numbers skipped
                            // by remark or other lines leave gaps.
                            dr["Sno"] = aclsrno;
                            dr["Interface"] = temp[1].ToString().Trim();
                            // RuleStatus is set only for lines ending in "inactive" and stays
                            // empty otherwise.
                            if (aclMatch.Value.ToString().EndsWith("inactive"))
                            {
                                dr["rulestatus"] = "inactive";
                            }
                            if (aclMatch.Value.ToString().Contains("permit") || aclMatch.Value.ToString().Contains("deny"))
                            {
                                // Rule fields are read from "extended" onward. Token 1 is the
                                // action, token 2 is the protocol or the word object-group, and
                                // the address fields follow.
                                System.Text.RegularExpressions.Regex tempregex = new System.Text.RegularExpressions.Regex("extended [0-9a-zA-Z._/\\- ^\r]*");
                                System.Text.RegularExpressions.Match actionMatch = null;
                                actionMatch = tempregex.Match(aclMatch.Value.ToString());
                                if (actionMatch.Success)
                                {
                                    string actionname = actionMatch.Value.ToString();
                                    string[] parts = actionname.Split(' ');
                                    dr["Action"] = parts[1].ToString().Trim();
                                    // A protocol given as object-group is expanded through
                                    // objecttable into "proto port" pairs joined by ", ", and the
                                    // source then starts at token 4. A plain protocol word puts
                                    // the source at token 3.
                                    if (parts[2].ToString().Trim() == "object-group")
                                    {
                                        string serv = "";
                                        DataRow[] drs = objecttable.Select("GroupName = '" + parts[3].ToString() + "'");
                                        foreach (DataRow dr2 in drs)
                                        {
                                            if (serv == "")
                                            {
                                                serv = (dr2["ServiceName"].ToString() + " " + dr2["PortName"].ToString());
                                            }
                                            else
                                            {
                                                serv = serv + ", " + dr2["ServiceName"].ToString() + " " + dr2["PortName"].ToString();
                                            }
                                        }
                                        dr["Protocol"] = serv;
                                        neededindex = 4;
                                    }
                                    else if (parts[2].ToString().Trim() == "host")
                                    {
                                    }
                                    else
                                    {
                                        dr["Protocol"] = parts[2].ToString().Trim();
                                        neededindex = 3;
                                    }
                                    // Source forms: any text containing "any" gives "any";
                                    // object-group expands to its members from objecttable1 and
                                    // skips two tokens; "host X" keeps both words; any other form
                                    // is an address, with or without a mask.
                                    if (parts[neededindex].ToString().Trim().Contains("any"))
                                    {
                                        dr["SourceAddress"] = "any";
                                        neededindex++;

                                    }
                                    else if (parts[neededindex].ToString().Trim() == "object-group")
                                    {
                                        string serv = "";
                                        DataRow[] drs = objecttable1.Select("GroupName='" + parts[neededindex + 1].ToString() + "'");
                                        foreach (DataRow dr2 in drs)
                                        {
                                            if (serv == "")
                                            {
                                                serv = (dr2["ObjectName"].ToString());
                                            }
                                            else
                                            {
                                                serv = serv + ", " + dr2["ObjectName"].ToString();
                                            }
                                        }
                                        dr["SourceAddress"] = serv;
                                        neededindex = neededindex + 2;


                                    }
                                    else if (parts[neededindex].ToString().Trim() == "host")
                                    {
                                        dr["SourceAddress"] = (parts[neededindex].ToString() + " " + parts[neededindex + 1].ToString().Trim());
                                        neededindex = neededindex + 2;


                                    }
                                    else
                                    {
                                        if (parts[neededindex + 1].ToString().Contains("."))
                                        {
                                            string[] temparr = parts[neededindex + 1].ToString().Split('.');
                                            if (temparr.Length == 4 && parts[neededindex + 1].ToString().StartsWith("255"))
                                            {
                                                dr["SourceAddress"] = (parts[neededindex].ToString() + " " + parts[neededindex + 1].ToString());
                                                neededindex = neededindex + 2;

                                            }
                                            else
                                            {
                                                dr["SourceAddress"] = (parts[neededindex].ToString());
                                                neededindex = neededindex + 1;

                                            }

                                        }
                                        else
                                        {
                                            dr["SourceAddress"] = (parts[neededindex].ToString());
                                            neededindex = neededindex + 1;
                                        }


                                    }
                                    // Service is cleared for each rule. An "eq" right after the
                                    // source gives the source port, either as a single word or
                                    // expanded from a service group, each prefixed "Source: ".
                                    dr["Service"] = "";
                                    if (parts[neededindex].ToString().Trim() == "eq")
                                    {
                                        if (parts[neededindex + 1].ToString() == "object-group")
                                        {
                                            string serv = "";
                                            DataRow[] drs = objecttable.Select("GroupName = '" + parts[neededindex + 2].ToString() + "'");
                                            foreach (DataRow dr2 in drs)
                                            {
                                                if (serv == "")
                                                {
                                                    serv = "Source: " + dr2["ServiceName"].ToString() + " " + dr2["PortName"].ToString();
                                                }
                                                else
                                                {
                                                    serv = serv + ", Source: " + dr2["ServiceName"].ToString() + " " + dr2["PortName"].ToString();
                                                }
                                            }
                                            dr["service"] = serv;
                                            neededindex = neededindex + 3;
                                        }
                                        else
                                        {
                                            dr["Service"] = "Source: " + parts[neededindex + 1].ToString();
                                            neededindex = neededindex + 2;
                                        }
                                    }

                                    // Destination uses the same forms as the source, except that
                                    // "host" is checked before object-group. Trace for "extended
                                    // permit tcp any host H eq www": protocol tcp at 2, "any" at
                                    // 3, "host H" at 4–5, leaving "eq www" at 6–7.
                                    if (parts[neededindex].ToString().Trim().Contains("any"))
                                    {
                                        dr["DestinationAddress"] = "any";
                                        neededindex++;

                                    }
                                    else if (parts[neededindex].ToString().Trim() == "host")
                                    {
                                        dr["DestinationAddress"] = (parts[neededindex].ToString() + " " + parts[neededindex + 1].ToString());
                                        neededindex = neededindex + 2;


                                    }
                                    else if (parts[neededindex].ToString().Trim() == "object-group")
                                    {
                                        string serv = "";
                                        DataRow[] drs = objecttable1.Select("GroupName='" + parts[neededindex + 1].ToString() + "'");
                                        foreach (DataRow dr2 in drs)
                                        {
                                            if (serv == "")
                                            {
                                                serv = (dr2["ObjectName"].ToString());
                                            }
                                            else
                                            {
                                                serv = serv + ", " + dr2["ObjectName"].ToString();
                                            }
                                        }
                                        dr["DestinationAddress"] = serv;
                                        neededindex = neededindex + 2;


                                    }
                                    else
                                    {
                                        if (parts[neededindex + 1].ToString().Contains("."))
                                        {
                                            string[] temparr = parts[neededindex + 1].ToString().Split('.');
                                            if (temparr.Length == 4 && parts[neededindex + 1].ToString().StartsWith("255"))
                                            {
                                                dr["DestinationAddress"] = (parts[neededindex].ToString() + " " + parts[neededindex + 1].ToString());
                                                neededindex = neededindex + 2;

                                            }
                                            else
                                            {
                                                dr["DestinationAddress"] = (parts[neededindex].ToString());
                                                neededindex = neededindex + 1;
                                            }

                                        }
                                        else
                                        {
                                            dr["DestinationAddress"] = (parts[neededindex].ToString());
                                            neededindex = neededindex + 1;
                                        }


                                    }
                                    // Trailing tokens, when any remain, give the destination port.
                                    // "eq www" gives "Destination: www", and a service group
                                    // expands into entries prefixed "Destination: ", appended to
                                    // any source port already stored.
                                    if (parts.Length > neededindex)
                                    {
                                        if (parts[neededindex].ToString().Trim() == "eq")
                                        {
                                            if (parts[neededindex + 1].ToString() == "object-group")
                                            {
                                                string serv = "";
                                                DataRow[] drs = objecttable.Select("GroupName = '" + parts[neededindex + 2].ToString() + "'");
                                                foreach (DataRow dr2 in drs)
                                                {
                                                    if (serv == "")
                                                    {
                                                        serv = "Destination: " + dr2["ServiceName"].ToString() + " " + dr2["PortName"].ToString();
                                                    }
                                                    else
                                                    {
                                                        serv = serv + ", Destination: " + dr2["ServiceName"].ToString() + " " + dr2["PortName"].ToString();
                                                    }
                                                }
                                                if (dr["service"].ToString().Trim() == "")
                                                {
                                                    dr["service"] = serv;
                                                }
                                                else
                                                {
                                                    dr["service"] = dr["service"] + ", " + serv;
                                                }
                                                neededindex = neededindex + 3;
                                            }
                                            else
                                            {
                                                if (dr["service"].ToString().Trim() == "")
                                                {
                                                    dr["Service"] = "Destination: " + parts[neededindex + 1].ToString();
                                                }
                                                else
                                                {
                                                    dr["Service"] = dr["Service"] + "Destination: " + parts[neededindex + 1].ToString();
                                                }
                                                neededindex = neededindex + 2;
                                            }
                                        }
                                        else if (parts[neededindex] == "object-group")
                                        {
                                            string serv = "";
                                            DataRow[] drs = objecttable.Select("GroupName='" + parts[neededindex + 1].ToString() + "'");
                                            foreach (DataRow dr2 in drs)
                                            {
                                                if (serv == "")
                                                {
                                                    serv = "Destination: " + dr2["ServiceName"].ToString() + " " + dr2["PortName"].ToString();

                                                }
                                                else
                                                {
                                                    serv = serv + ", Destination: " + dr2["ServiceName"].ToString() + " " + dr2["PortName"].ToString();

                                                }
                                            }
                                            if (dr["Service"].ToString().Trim() == "")
                                            {
                                                dr["Service"] = serv;
                                            }
                                            else
                                            {
                                                dr["Service"] = dr["Service"] + ", " + serv;
                                            }
                                        }
                                    }
                                }


                                // Rows are added only for lines containing permit or deny, so
                                // remark lines and similar ones leave no row but still use up a
                                // sequence number.
                                aclDetails.Rows.Add(dr);
                            }
                            aclMatch = aclMatch.NextMatch();
                            aclsrno++;
                        }
                    }
                    else
                    {
                        int aclpart_index = 0;
                        int aclpart_end_index = 0;

                        // SSH variant without a line-based regex. Each rule runs from one
                        // "access-list " to the next, or to "pager lines" when that comes first. A
                        // pager-lines end marks the final rule.
                        aclpart_index = scriptvalueeditedmore.IndexOf("access-list ");
                        while (aclpart_index > 0)
                        {
                            // pagerend is set when "pager lines" is nearer than the next rule or
                            // no further rule exists. The walk then stops after the current rule.
                            bool pagerend = false;
                            aclpart_end_index = scriptvalueeditedmore.Substring(aclpart_index + 1).IndexOf("access-list ");
                            if (scriptvalueeditedmore.Substring(aclpart_index+1).IndexOf("pager lines")<0)
                            {
                                aclpart_end_index  = scriptvalueeditedmore.Substring(aclpart_index + 1).IndexOf("access-list ");
                            }
                            else if (scriptvalueeditedmore.Substring(aclpart_index + 1).IndexOf("access-list ") < 0)
                            {
                                aclpart_end_index = scriptvalueeditedmore.Substring(aclpart_index + 1).IndexOf("pager lines");
                                pagerend = true;
                            }
                            else
                            {
                                if (scriptvalueeditedmore.Substring(aclpart_index+1).IndexOf("pager lines") < aclpart_end_index)
                                {
                                    pagerend = true;
                                    aclpart_end_index = scriptvalueeditedmore.Substring(aclpart_index + 1).IndexOf("pager lines");
                                }
                            }
                            if (aclpart_end_index<0)
                            {
                                aclpart_end_index = scriptvalueeditedmore.Substring(aclpart_index + 1).IndexOf("pager lines");
                            }
                            // The end offset is relative to aclpart_index + 1, so a length of end
                            // + 1 covers the rule up to just before the next keyword.
                            string aclrule = scriptvalueeditedmore.Substring(aclpart_index, aclpart_end_index + 1);
                            string[] temp = aclrule.Split(' ');
                            DataRow dr2 = aclDetails.NewRow();
                            dr2["Sno"] = aclsrno;
                            dr2["Interface"] = temp[1].ToString().Trim();
                            if (aclrule.EndsWith("inactive"))
                            {
                                dr2["rulestatus"] = "inactive";
                            }
                            // As on the Telnet path, only permit or deny rules produce a row. A
                            // rule without " extended " still gets a row holding only SNo,
                            // Interface and possibly RuleStatus.
                            if (aclrule.Contains("permit") || aclrule.Contains("deny"))
                            {
                                string aclpart = "";
                                if (aclrule.Contains(" extended "))
                                {
                                    // Cuts from "extended" onward, so the token positions match
                                    // the Telnet parse: action at 1, protocol at 2, addresses
                                    // after that.
                                    aclpart = aclrule.Substring(aclrule.IndexOf(" extended ") + 1);
                                    string[] parts = aclpart.Split(' ');
                                    dr2["Action"] = parts[1].ToString().Trim();
                                    if (parts[2].ToString().Trim() == "object-group")
                                    {
                                        string serv = "";
                                        DataRow[] drs = objecttable.Select("GroupName = '" + parts[3].ToString() + "'");
                                        foreach (DataRow dr3 in drs)
                                        {
                                            if (serv == "")
                                            {
                                                serv = (dr3["ServiceName"].ToString() + " " + dr3["PortName"].ToString());
                                            }
                                            else
                                            {
                                                serv = serv + ", " + dr3["ServiceName"].ToString() + " " + dr3["PortName"].ToString();
                                            }
                                        }
                                        dr2["Protocol"] = serv;
                                        neededindex = 4;
                                    }
                                    else if (parts[2].ToString().Trim() == "host")
                                    {
                                    }
                                    else
                                    {
                                        dr2["Protocol"] = parts[2].ToString().Trim();
                                        neededindex = 3;
                                    }
                                    if (parts[neededindex].ToString().Trim().Contains("any"))
                                    {
                                        dr2["SourceAddress"] = "any";
                                        neededindex++;

                                    }
                                    else if (parts[neededindex].ToString().Trim() == "object-group")
                                    {
                                        string serv = "";
                                        DataRow[] drs = objecttable1.Select("GroupName='" + parts[neededindex + 1].ToString() + "'");
                                        foreach (DataRow dr3 in drs)
                                        {
                                            if (serv == "")
                                            {
                                                serv = (dr3["ObjectName"].ToString());
                                            }
                                            else
                                            {
                                                serv = serv + ", " + dr3["ObjectName"].ToString();
                                            }
                                        }
                                        dr2["SourceAddress"] = serv;
                                        neededindex = neededindex + 2;


                                    }
                                    else if (parts[neededindex].ToString().Trim() == "host")
                                    {
                                        dr2["SourceAddress"] = (parts[neededindex].ToString() + " " + parts[neededindex + 1].ToString().Trim());
                                        neededindex = neededindex + 2;


                                    }
                                    else
                                    {
                                        if (parts[neededindex + 1].ToString().Contains("."))
                                        {
                                            string[] temparr = parts[neededindex + 1].ToString().Split('.');
                                            if (temparr.Length == 4 && parts[neededindex + 1].ToString().StartsWith("255"))
                                            {
                                                dr2["SourceAddress"] = (parts[neededindex].ToString() + " " + parts[neededindex + 1].ToString());
                                                neededindex = neededindex + 2;

                                            }
                                            else
                                            {
                                                dr2["SourceAddress"] = (parts[neededindex].ToString());
                                                neededindex = neededindex + 1;

                                            }

                                        }
                                        else
                                        {
                                            dr2["SourceAddress"] = (parts[neededindex].ToString());
                                            neededindex = neededindex + 1;
                                        }


                                    }
                                    dr2["Service"] = "";
                                    if (parts[neededindex].ToString().Trim() == "eq")
                                    {
                                        if (parts[neededindex + 1].ToString() == "object-group")
                                        {
                                            string serv = "";
                                            DataRow[] drs = objecttable.Select("GroupName = '" + parts[neededindex + 2].ToString() + "'");
                                            foreach (DataRow dr3 in drs)
                                            {
                                                if (serv == "")
                                                {
                                                    serv = "Source: " + dr3["ServiceName"].ToString() + " " + dr3["PortName"].ToString();
                                                }
                                                else
                                                {
                                                    serv = serv + ", Source: " + dr3["ServiceName"].ToString() + " " + dr3["PortName"].ToString();
                                                }
                                            }
                                            dr2["service"] = serv;
                                            neededindex = neededindex + 3;
                                        }
                                        else
                                        {
                                            dr2["Service"] = "Source: " + parts[neededindex + 1].ToString();
                                            neededindex = neededindex + 2;
                                        }
                                    }

                                    if (parts[neededindex].ToString().Trim().Contains("any"))
                                    {
                                        dr2["DestinationAddress"] = "any";
                                        neededindex++;

                                    }
                                    else if (parts[neededindex].ToString().Trim() == "host")
                                    {
                                        dr2["DestinationAddress"] = (parts[neededindex].ToString() + " " + parts[neededindex + 1].ToString());
                                        neededindex = neededindex + 2;


                                    }
                                    else if (parts[neededindex].ToString().Trim() == "object-group")
                                    {
                                        string serv = "";
                                        DataRow[] drs = objecttable1.Select("GroupName='" + parts[neededindex + 1].ToString() + "'");
                                        foreach (DataRow dr3 in drs)
                                        {
                                            if (serv == "")
                                            {
                                                serv = (dr3["ObjectName"].ToString());
                                            }
                                            else
                                            {
                                                serv = serv + ", " + dr3["ObjectName"].ToString();
                                            }
                                        }
                                        dr2["DestinationAddress"] = serv;
                                        neededindex = neededindex + 2;


                                    }
                                    else
                                    {
                                        if (parts[neededindex + 1].ToString().Contains("."))
                                        {
                                            string[] temparr = parts[neededindex + 1].ToString().Split('.');
                                            if (temparr.Length == 4 && parts[neededindex + 1].ToString().StartsWith("255"))
                                            {
                                                dr2["DestinationAddress"] = (parts[neededindex].ToString() + " " + parts[neededindex + 1].ToString());
                                                neededindex = neededindex + 2;

                                            }
                                            else
                                            {
                                                dr2["DestinationAddress"] = (parts[neededindex].ToString());
                                                neededindex = neededindex + 1;
                                            }

                                        }
                                        else
                                        {
                                            dr2["DestinationAddress"] = (parts[neededindex].ToString());
                                            neededindex = neededindex + 1;
                                        }


                                    }
                                    if (parts.Length > neededindex)
                                    {
                                        if (parts[neededindex].ToString().Trim() == "eq")
                                        {
                                            if (parts[neededindex + 1].ToString() == "object-group")
                                            {
                                                string serv = "";
                                                DataRow[] drs = objecttable.Select("GroupName = '" + parts[neededindex + 2].ToString() + "'");
                                                foreach (DataRow dr3 in drs)
                                                {
                                                    if (serv == "")
                                                    {
                                                        serv = "Destination: " + dr3["ServiceName"].ToString() + " " + dr3["PortName"].ToString();
                                                    }
                                                    else
                                                    {
                                                        serv = serv + ", Destination: " + dr3["ServiceName"].ToString() + " " + dr3["PortName"].ToString();
                                                    }
                                                }
                                                if (dr2["service"].ToString().Trim() == "")
                                                {
                                                    dr2["service"] = serv;
                                                }
                                                else
                                                {
                                                    dr2["service"] = dr2["service"] + ", " + serv;
                                                }
                                                neededindex = neededindex + 3;
                                            }
                                            else
                                            {
                                                if (dr2["service"].ToString().Trim() == "")
                                                {
                                                    dr2["Service"] = "Destination: " + parts[neededindex + 1].ToString();
                                                }
                                                else
                                                {
                                                    // When a source port is already present, the
                                                    // destination part is appended after a ", "
                                                    // separator.
                                                    dr2["Service"] = dr2["Service"] + ", Destination: " + parts[neededindex + 1].ToString();
                                                }
                                                neededindex = neededindex + 2;
                                            }
                                        }
                                        else if (parts[neededindex] == "object-group")
                                        {
                                            string serv = "";
                                            DataRow[] drs = objecttable.Select("GroupName='" + parts[neededindex + 1].ToString() + "'");
                                            foreach (DataRow dr3 in drs)
                                            {
                                                if (serv == "")
                                                {
                                                    serv = "Destination: " + dr3["ServiceName"].ToString() + " " + dr3["PortName"].ToString();

                                                }
                                                else
                                                {
                                                    serv = serv + ", Destination: " + dr3["ServiceName"].ToString() + " " + dr3["PortName"].ToString();

                                                }
                                            }
                                            if (dr2["Service"].ToString().Trim() == "")
                                            {
                                                dr2["Service"] = serv;
                                            }
                                            else
                                            {
                                                dr2["Service"] = dr2["Service"] + ", " + serv;
                                            }
                                        }
                                    }
                                }


                                aclDetails.Rows.Add(dr2);
                            }
                            aclsrno++;
                            // Moves to the start of the next rule. A pager end sets the position
                            // to 0, which the loop test treats as finished.
                            aclpart_index = aclpart_index + aclpart_end_index + 1;
                            if (pagerend)
                            {
                                aclpart_index = 0;
                            }
                        }
                    }


                    // Only the summary table and the rule table are returned, in that order; the
                    // object-group tables stay local.
                    DataSet dsCiscoACL = new DataSet();
                    dsCiscoACL.Tables.Add(dtReportSummary);
                    dsCiscoACL.Tables.Add(aclDetails);


                    return dsCiscoACL;

                }
            }
            catch (Exception exception)
            {
                // The exception message and the captured location are written out through
                // WriteError, and the method then falls through to return null.
                oUDTResult.Message = exception.Message;
                oUDTResult.Source = "FileName: " + sf.GetFileName() + "\r\nMethod: " + sf.GetMethod().Name + " \r\nLine#: " + sf.GetFileLineNumber();
                oUDTResult.WriteError();
            }
            return null;
        }
        /// <summary>
        /// Evaluates one rule string against live command output. After the version and device-type
        /// gates, a "-&gt;" command counts as vulnerable when its output is non-empty. Other
        /// commands are searched block by block under the given keyword, or matched with a regex
        /// when no keyword is given, and an optional show-line extracts the matching line into
        /// moRouterInfo.msShow_Line_Value.
        /// </summary>
        public VulnerInfor SingleIdentifyStrParse(string sIdentificationString, string sAllVersionFromDb)
        {

            Common.CiscoCommand cmdout = new Common.CiscoCommand();
            VulnerInfor operrors = new VulnerInfor();
            bool bver = false;
            string[] mystring = null;
            //this splits the commands and the rel of the xml into each useful component
            char[] splitter = { ':' };
            string outpt = null;
            string toFind = null;
            int index = 0;
            int operatorLocation = 0;
            UDTResult oUDTResult = new UDTResult();
            // this checks to see if this vulnerability applies to this ios otherwiuse we dont run it
            operrors.VIRouterInfo = moRouterInfo;
            // The version gate runs before the rule is even split, so out-of-range devices never
            // receive a command.
            bver = moVersionComparision.CompareAllIOSVersion(sAllVersionFromDb, moRouterInfo.psIOSVersion);
            if (bver == false)
            {
                operrors.pbIsVulnExist = false;
                return operrors;
            }
            // The limit of five keeps any further colons inside the last field. For example, "show
            // running-config:interface:show-line:!=:no ip x" gives the command, block keyword,
            // flags, operator and search text at indexes 0 to 4, all trimmed and lowercased.
            // Strings with fewer fields fail when the higher indexes are read.
            mystring = sIdentificationString.Split(splitter, 5);

            for (int i = 0; i < mystring.Length; i++)
            {
                mystring[i] = mystring[i].Trim().ToLower();
            }
            // Flags longer than one character can restrict the rule to a device type. "pix-only"
            // needs "PIX", "asa-only" needs "ASA", "switch-only" needs "SWITCH", and "ios-only"
            // accepts "IOS" or "SWITCH".
            if (mystring[2].Length > 1)
            {
                if (mystring[2].ToString().Contains("pix-only") && moRouterInfo.msCiscoDeviceType != "PIX")
                {
                    operrors.pbIsVulnExist = false;
                    return operrors;
                }
                if (mystring[2].ToString().Contains("asa-only") && moRouterInfo.msCiscoDeviceType != "ASA")
                {
                    operrors.pbIsVulnExist = false;
                    return operrors;
                }
                if (mystring[2].ToString().Contains("ios-only") && moRouterInfo.msCiscoDeviceType != "IOS" && moRouterInfo.msCiscoDeviceType != "SWITCH")
                {
                    operrors.pbIsVulnExist = false;
                    return operrors;
                }
                if (mystring[2].ToString().Contains("switch-only") && moRouterInfo.msCiscoDeviceType != "SWITCH")
                {
                    operrors.pbIsVulnExist = false;
                    return operrors;
                }
            }

            if (mystring[0].ToString().Trim().StartsWith("->"))
            {
                // outpt is always null here, so an arrow command is sent on every call. The cache
                // is written to below but never read on this path.
                if (outpt == null)
                {
                    if (moSSHConnectionN != null)
                    {
                        // Clears the SSH reader's received data before sending, so the output does
                        // not include text left over from an earlier command.
                        moSSHConnectionN.ClearReaderReceivedData();
                        oUDTResult = moSSHConnectionN.RunCommand(mystring[0].Substring(2));
                    }
                    else
                        oUDTResult = moTelnetConnectionN.RunCommand(mystring[0].Substring(2));
                    // On success the output is cached under the command string including its "->",
                    // and psVulnText is set to the output with backspace characters stripped from
                    // both ends.
                    if (oUDTResult.RetVal == 101)
                    {
                        outpt = oUDTResult.Message;
                        cmdout.psOutput = outpt;
                        cmdout.psCommand = mystring[0];
                        marrListOfCommands.Add(cmdout);
                        operrors.psVulnText = outpt.Trim(new char[] { '\x0008' });
                    }
                    else
                    {
                        // RetVal -1 is logged to Common.AuditLog.ErrorLog and thrown as "Error
                        // connecting to remote machine". AuditCisco rethrows messages containing
                        // "Error connecting", so a lost connection stops the audit instead of
                        // being recorded.
                        if (oUDTResult.RetVal == -1)
                        {
                            Common.AuditLog.ErrorLog.Add(oUDTResult.Message);
                            throw new Exception("Error connecting to remote machine");
                        }

                        // Any other failure is recorded in arrExceptions and returns a result
                        // whose pbIsVulnExist has not been set here.
                        Common.GeneralInfoContainer objGenInfo = new Common.GeneralInfoContainer();
                        objGenInfo.header = "Error in Running Command: " + mystring[0];
                        objGenInfo.details = oUDTResult.Message;
                        arrExceptions.Add(objGenInfo);
                        return operrors;
                    }

                }

                // Null characters become spaces, so output made only of padding still counts as
                // empty.
                outpt = outpt.ToLower().Replace('\0',' ');

                // Empty output, or output that is a single backspace, clears the show-line value
                // and reports no vulnerability. Any other output is reported as vulnerable and
                // stored, trimmed, as the show-line value.
                if (outpt.Trim() == "" || outpt == "\x0008")
                {
                    operrors.pbIsVulnExist = false;
                    Console.WriteLine("Vulnerability does not exist");
                    moRouterInfo.msShow_Line_Value = "";
                }
                else
                {
                    operrors.pbIsVulnExist = true;
                    Console.WriteLine("Vulnerability exist");
                    moRouterInfo.msShow_Line_Value = outpt.Trim();
                }
                return operrors;
            }
            else
            {
                //checking to if already ran that command
                if (marrListOfCommands.Count != 0)
                {
                    // Reuses output from any earlier run of the same command, lowercased, with no
                    // arrow prefix. With duplicate entries the last one wins.
                    for (int i = 0; i < marrListOfCommands.Count; i++)
                    {
                        if (((Common.CiscoCommand)marrListOfCommands[i]).psCommand == mystring[0])
                        {
                            outpt = ((Common.CiscoCommand)marrListOfCommands[i]).psOutput;
                        }
                    }
                }

                if (outpt == null)
                {
                    if (moSSHConnectionN != null)
                    {
                        moSSHConnectionN.ClearReaderReceivedData();
                        oUDTResult = moSSHConnectionN.RunCommand(mystring[0]);
                    }
                    else
                        oUDTResult = moTelnetConnectionN.RunCommand(mystring[0]);
                    if (oUDTResult.RetVal == 101)
                    {
                        outpt = oUDTResult.Message;
                        cmdout.psOutput = outpt;
                        cmdout.psCommand = mystring[0];
                        marrListOfCommands.Add(cmdout);
                    }
                    else
                    {
                        if (oUDTResult.RetVal == -1)
                        {
                            Common.AuditLog.ErrorLog.Add(oUDTResult.Message);
                            throw new Exception("Error connecting to remote machine");
                        }

                        Common.GeneralInfoContainer objGenInfo = new Common.GeneralInfoContainer();
                        objGenInfo.header = "Error in Running Command: " + mystring[0];
                        objGenInfo.details = oUDTResult.Message;
                        arrExceptions.Add(objGenInfo);
                        return operrors;
                    }

                }

                // Lowercasing lets the lowercased search fields match output whatever its case.
                outpt = outpt.ToLower();
                if (mystring[1].Length > 1)
                {
                    // Block mode: each occurrence of the keyword starts a block that ends at the
                    // next qualifying '!' or at the end of the output. The next search resumes
                    // from that end, so each block is examined once.
                    toFind = mystring[1];
                    while (true)
                    {
                        index = outpt.IndexOf(toFind, operatorLocation);
                        if (index == -1)
                        {
                            break;
                        }
                        operatorLocation = index;
                        // A '!' ends the block unless the character two places after it is a
                        // space. When no '!' remains, the block runs to the end of the output.
                        while (true)
                        {
                            operatorLocation =outpt.IndexOf("!", operatorLocation + 2);
                            if (operatorLocation == -1)
                            {
                                operatorLocation = outpt.Length;
                                break;
                            }
                            if (outpt.Substring(operatorLocation + 2, 1) != " ")
                                break;
                        }

                        // ProcessOptions can reject a block, for instance an interface that is
                        // down, which counts as not vulnerable and moves on to the next block.
                        // With "=", the first block containing the text gives true and stops. With
                        // "!=", the first block lacking it gives true and stops. Otherwise the
                        // last examined block decides.
                        if (ProcessOptions(outpt, toFind, index))
                        {
                            // The search is limited to the block. For a keyword at 100 and a block
                            // end at 160, the count of 60 covers characters 100 to 159.
                            index = outpt.IndexOf(mystring[4], index, operatorLocation - index);
                            //does not contain and !=
                            if (index == -1 && (mystring[3] == "!="))
                            {
                                operrors.pbIsVulnExist = true;
                                Console.WriteLine("Vulnerability exist");
                                break;
                            }
                            else if (index != -1 && (mystring[3] == "!="))
                            {
                                operrors.pbIsVulnExist = false;
                                Console.WriteLine("No Vulnerability exist");
                            }
                            //does not contain and =
                            else if (index == -1 && (mystring[3] == "="))
                            {
                                operrors.pbIsVulnExist = false;
                                Console.WriteLine("No Vulnerability exixt");
                                //...so the string that we are looking for is not something that applies to this vulnerability
                                //we need to run the loop again, just in case we find something that is for us....unless we have found it.  
                            }
                            //does contain and =
                            else if (index != -1 && (mystring[3] == "="))
                            {
                                operrors.pbIsVulnExist = true;
                                Console.WriteLine("Vulnerability exit");
                                break;
                            }
                        }
                        else
                        {
                            operrors.pbIsVulnExist = false;
                            Console.WriteLine("No Vulnerability exist");
                            //...so the string that we are looking for is not something that applies to this vulnerability
                            //we need to run the loop again, just in case we find something that is for us....unless we have found it.  
                        }
                    }

                }
                // Without a block keyword, field 4 is used as a regular expression over the whole
                // lowercased output. For example, the pattern "no ip x" gives res true when that
                // text appears anywhere.
                if (mystring[1].Length < 2)
                {
                    bool res = false;
                    System.Text.RegularExpressions.Regex expCheck = new System.Text.RegularExpressions.Regex(mystring[4]);
                    if (expCheck.IsMatch(outpt))
                    {
                        res = true;
                    }
                    index = outpt.IndexOf(mystring[4]);

                    // Empty output reports no vulnerability before the operator is considered. An
                    // operator other than "=" or "!=" leaves the flag unset.
                    if (outpt.Trim() == "")
                    {
                        operrors.pbIsVulnExist = false;
                        Console.WriteLine("No Vulnerability exist");
                    }
                    else if ((!res) && (mystring[3] == "!="))
                    {
                        operrors.pbIsVulnExist = true;
                        Console.WriteLine("Vulnerability exist");
                    }
                    else if ((res) && (mystring[3] == "!="))
                    {
                        operrors.pbIsVulnExist = false;
                        Console.WriteLine("No Vulnerability exist");
                    }
                    else if ((!res) && (mystring[3] == "="))
                    {
                        operrors.pbIsVulnExist = false;
                        Console.WriteLine("No Vulnerability exist");
                    }
                    else if ((res) && (mystring[3] == "="))
                    {
                        operrors.pbIsVulnExist = true;
                        Console.WriteLine("Vulnerability exist");
                    }
                }
                // The show-line value is cleared for every non-arrow rule, so a value is present
                // only when this rule asks for show-line and its text is found.
                moRouterInfo.msShow_Line_Value = "";
                if (mystring[2].Trim().Length > 1)
                {
                    if (mystring[2].Contains("show-line"))
                    {
                        string strShow_Line_Data = outpt;

                        // Extracts the whole output line containing the search text. For output
                        // "abc\r\nno ip x\r\nzz", the text is at 5, the last line break before it
                        // is at 3, the slice after that break up to the next break has length 9,
                        // and the value becomes the 7 characters "no ip x".
                        if (strShow_Line_Data.Contains(mystring[4].Trim().ToString()))
                        {
                            int indexOfSubString = 0;

                            indexOfSubString = strShow_Line_Data.IndexOf(mystring[4].ToString().Trim());
                            if (indexOfSubString == -1)
                            {
                                moRouterInfo.msShow_Line_Value = "";
                            }
                            else if (indexOfSubString == 0)
                            {
                                // When the text starts the output, the value runs from position 0
                                // up to the first "\r\n".
                                strShow_Line_Data = strShow_Line_Data.Substring(strShow_Line_Data.IndexOf(mystring[4].ToString().Trim()));
                                strShow_Line_Data = strShow_Line_Data.Substring(0, strShow_Line_Data.IndexOf("\r\n"));
                                moRouterInfo.msShow_Line_Value = strShow_Line_Data;
                            }
                            else
                            {

                                string preceeding_string_before_substring_found = strShow_Line_Data.Substring(0, indexOfSubString);
                                int lastindex_of_newline_before_index = preceeding_string_before_substring_found.LastIndexOf("\r\n");
                                string result_string = "";
                                int result_string_length = 0;

                                // When the text sits on the first line but not at its start, only
                                // a length is computed, and the show-line value stays empty.
                                if (lastindex_of_newline_before_index < 0)
                                {
                                    result_string_length = strShow_Line_Data.IndexOf("\r\n");
                                }
                                else
                                {
                                    result_string = strShow_Line_Data.Substring(lastindex_of_newline_before_index);
                                    if (result_string.IndexOf("\r\n")<0)
                                    {
                                        result_string_length = strShow_Line_Data.Length -1;
                                    }
                                    else
                                    {
                                        result_string_length = result_string.Substring(2).IndexOf("\r\n")+2;
                                    }                                    
                                    moRouterInfo.msShow_Line_Value = strShow_Line_Data.Substring(lastindex_of_newline_before_index + 2, result_string_length-2);
                                }
                            }
                            //show chaff will return the keyword for this vulnerability...we need to search through the results of it 
                            //for the "ip" for this vulnerability and then store the result in a global variable so we can search through
                            //that later if we need to. 
                        }
                    }
                }
                return operrors;
            }
        }
        /// <summary>
        /// Same evaluation as the two-argument overload, except that commands containing "show
        /// config", "show running" or "show version" take their output from sScriptValue at index
        /// 0, 1 or 2 instead of the device. Output from this overload is never cached.
        /// </summary>
        public VulnerInfor SingleIdentifyStrParse(string sIdentificationString, string sAllVersionFromDb,ArrayList sScriptValue)
        {

            Common.CiscoCommand cmdout = new Common.CiscoCommand();
            VulnerInfor operrors = new VulnerInfor();
            bool bver = false;
            string[] mystring = null;
            //this splits the commands and the rel of the xml into each useful component
            char[] splitter = { ':' };
            string outpt = null;
            string toFind = null;
            int index = 0;
            int operatorLocation = 0;
            UDTResult oUDTResult = new UDTResult();
            // this checks to see if this vulnerability applies to this ios otherwiuse we dont run it
            operrors.VIRouterInfo = moRouterInfo;
            bver = moVersionComparision.CompareAllIOSVersion(sAllVersionFromDb, moRouterInfo.psIOSVersion);
            if (bver == false)
            {
                operrors.pbIsVulnExist = false;
                return operrors;
            }
            mystring = sIdentificationString.Split(splitter, 5);

            for (int i = 0; i < mystring.Length; i++)
            {
                mystring[i] = mystring[i].Trim().ToLower();
            }
            if (mystring[2].Length > 1)
            {
                if (mystring[2].ToString().Contains("pix-only") && moRouterInfo.msCiscoDeviceType != "PIX")
                {
                    operrors.pbIsVulnExist = false;
                    return operrors;
                }
                if (mystring[2].ToString().Contains("asa-only") && moRouterInfo.msCiscoDeviceType != "ASA")
                {
                    operrors.pbIsVulnExist = false;
                    return operrors;
                }
                if (mystring[2].ToString().Contains("ios-only") && moRouterInfo.msCiscoDeviceType != "IOS" && moRouterInfo.msCiscoDeviceType != "SWITCH")
                {
                    operrors.pbIsVulnExist = false;
                    return operrors;
                }
                if (mystring[2].ToString().Contains("switch-only") && moRouterInfo.msCiscoDeviceType != "SWITCH")
                {
                    operrors.pbIsVulnExist = false;
                    return operrors;
                }
            }

            if (mystring[0].ToString().Trim().StartsWith("->"))
            {
                if (outpt == null)
                {
                    if (moSSHConnectionN != null)
                    {
                        // Because the tests use Contains, "show running-config" also maps to index
                        // 1. The config test comes first, and any other command still goes to the
                        // device.
                        if (mystring[0].Substring(2).Contains("show config"))
                        {
                            oUDTResult.Message = sScriptValue[0].ToString();
                            oUDTResult.RetVal = 101;
                        }
                        else if (mystring[0].Substring(2).Contains("show running"))
                        {
                            oUDTResult.Message = sScriptValue[1].ToString();
                            oUDTResult.RetVal = 101;
                        }
                        else if (mystring[0].Substring(2).Contains("show version"))
                        {
                            oUDTResult.Message = sScriptValue[2].ToString();
                            oUDTResult.RetVal = 101;
                        }
                        else
                        {
                            moSSHConnectionN.ClearReaderReceivedData();
                            oUDTResult = moSSHConnectionN.RunCommand(mystring[0].Substring(2));
                        }
                    }
                    else
                    {
                        if (mystring[0].Substring(2).Contains("show config"))
                        {
                            oUDTResult.Message = sScriptValue[0].ToString();
                            oUDTResult.RetVal = 101;
                        }
                        else if (mystring[0].Substring(2).Contains("show running"))
                        {
                            oUDTResult.Message = sScriptValue[1].ToString();
                            oUDTResult.RetVal = 101;
                        }
                        else if (mystring[0].Substring(2).Contains("show version"))
                        {
                            oUDTResult.Message = sScriptValue[2].ToString();
                            oUDTResult.RetVal = 101;
                        }
                        else
                        {
                            oUDTResult = moTelnetConnectionN.RunCommand(mystring[0].Substring(2));
                        }
                    }
                    // cmdout is filled but not appended to marrListOfCommands, so later lookups
                    // never see output fetched in this overload.
                    if (oUDTResult.RetVal == 101)
                    {
                        outpt = oUDTResult.Message;
                        cmdout.psOutput = outpt;
                        cmdout.psCommand = mystring[0];
                        operrors.psVulnText = outpt.Trim(new char[] { '\x0008' });
                    }
                    else
                    {
                        if (oUDTResult.RetVal == -1)
                        {
                            Common.AuditLog.ErrorLog.Add(oUDTResult.Message);
                            throw new Exception("Error connecting to remote machine");
                        }

                        Common.GeneralInfoContainer objGenInfo = new Common.GeneralInfoContainer();
                        objGenInfo.header = "Error in Running Command: " + mystring[0];
                        objGenInfo.details = oUDTResult.Message;
                        arrExceptions.Add(objGenInfo);
                        return operrors;
                    }

                }

                outpt = outpt.ToLower().Replace('\0', ' ');

                if (outpt.Trim() == "" || outpt == "\x0008")
                {
                    operrors.pbIsVulnExist = false;
                    Console.WriteLine("Vulnerability does not exist");
                    moRouterInfo.msShow_Line_Value = "";
                }
                else
                {
                    operrors.pbIsVulnExist = true;
                    Console.WriteLine("Vulnerability exist");
                    moRouterInfo.msShow_Line_Value = outpt.Trim();
                }
                return operrors;
            }
            else
            {
                //checking to if already ran that command
                if (marrListOfCommands.Count != 0)
                {
                    for (int i = 0; i < marrListOfCommands.Count; i++)
                    {
                        if (((Common.CiscoCommand)marrListOfCommands[i]).psCommand == mystring[0])
                        {
                            outpt = ((Common.CiscoCommand)marrListOfCommands[i]).psOutput;
                        }
                    }
                }

                if (outpt == null)
                {
                    if (moSSHConnectionN != null)
                    {
                        // Substring(0) is the whole command string. The same index mapping as the
                        // arrow path applies, and the command goes to the device only when none of
                        // the three names match.
                        if (mystring[0].Substring(0).Contains("show config"))
                        {
                            oUDTResult.Message = sScriptValue[0].ToString();
                            oUDTResult.RetVal = 101;
                        }
                        else if (mystring[0].Substring(0).Contains("show running"))
                        {
                            oUDTResult.Message = sScriptValue[1].ToString();
                            oUDTResult.RetVal = 101;
                        }
                        else if (mystring[0].Substring(0).Contains("show version"))
                        {
                            oUDTResult.Message = sScriptValue[2].ToString();
                            oUDTResult.RetVal = 101;
                        }
                        else
                        {
                            moSSHConnectionN.ClearReaderReceivedData();
                            oUDTResult = moSSHConnectionN.RunCommand(mystring[0]);
                        }
                    }
                    else
                    {
                        if (mystring[0].Substring(0).Contains("show config"))
                        {
                            oUDTResult.Message = sScriptValue[0].ToString();
                            oUDTResult.RetVal = 101;
                        }
                        else if (mystring[0].Substring(0).Contains("show running"))
                        {
                            oUDTResult.Message = sScriptValue[1].ToString();
                            oUDTResult.RetVal = 101;
                        }
                        else if (mystring[0].Substring(0).Contains("show version"))
                        {
                            oUDTResult.Message = sScriptValue[2].ToString();
                            oUDTResult.RetVal = 101;
                        }
                        else
                        {
                            oUDTResult = moTelnetConnectionN.RunCommand(mystring[0]);
                        }
                    }
                    if (oUDTResult.RetVal == 101)
                    {
                        outpt = oUDTResult.Message;
                        cmdout.psOutput = outpt;
                        cmdout.psCommand = mystring[0];
                    }
                    else
                    {
                        if (oUDTResult.RetVal == -1)
                        {
                            Common.AuditLog.ErrorLog.Add(oUDTResult.Message);
                            throw new Exception("Error connecting to remote machine");
                        }

                        Common.GeneralInfoContainer objGenInfo = new Common.GeneralInfoContainer();
                        objGenInfo.header = "Error in Running Command: " + mystring[0];
                        objGenInfo.details = oUDTResult.Message;
                        arrExceptions.Add(objGenInfo);
                        return operrors;
                    }

                }

                outpt = outpt.ToLower();
                if (mystring[1].Length > 1)
                {
                    toFind = mystring[1];
                    while (true)
                    {
                        index = outpt.IndexOf(toFind, operatorLocation);
                        if (index == -1)
                        {
                            break;
                        }
                        operatorLocation = index;
                        while (true)
                        {
                            operatorLocation = outpt.IndexOf("!", operatorLocation + 2);
                            if (operatorLocation == -1)
                            {
                                operatorLocation = outpt.Length;
                                break;
                            }
                            if (outpt.Substring(operatorLocation + 2, 1) != " ")
                                break;
                        }

                        if (ProcessOptions(outpt, toFind, index))
                        {
                            index = outpt.IndexOf(mystring[4], index, operatorLocation - index);
                            //does not contain and !=
                            if (index == -1 && (mystring[3] == "!="))
                            {
                                operrors.pbIsVulnExist = true;
                                Console.WriteLine("Vulnerability exist");
                                break;
                            }
                            else if (index != -1 && (mystring[3] == "!="))
                            {
                                operrors.pbIsVulnExist = false;
                                Console.WriteLine("No Vulnerability exist");
                            }
                            //does not contain and =
                            else if (index == -1 && (mystring[3] == "="))
                            {
                                operrors.pbIsVulnExist = false;
                                Console.WriteLine("No Vulnerability exixt");
                                //...so the string that we are looking for is not something that applies to this vulnerability
                                //we need to run the loop again, just in case we find something that is for us....unless we have found it.  
                            }
                            //does contain and =
                            else if (index != -1 && (mystring[3] == "="))
                            {
                                operrors.pbIsVulnExist = true;
                                Console.WriteLine("Vulnerability exit");
                                break;
                            }
                        }
                        else
                        {
                            operrors.pbIsVulnExist = false;
                            Console.WriteLine("No Vulnerability exist");
                            //...so the string that we are looking for is not something that applies to this vulnerability
                            //we need to run the loop again, just in case we find something that is for us....unless we have found it.  
                        }
                    }

                }
                if (mystring[1].Length < 2)
                {
                    bool res = false;
                    System.Text.RegularExpressions.Regex expCheck = new System.Text.RegularExpressions.Regex(mystring[4]);
                    if (expCheck.IsMatch(outpt))
                    {
                        res = true;
                    }
                    index = outpt.IndexOf(mystring[4]);

                    if (outpt.Trim() == "")
                    {
                        operrors.pbIsVulnExist = false;
                        Console.WriteLine("No Vulnerability exist");
                    }
                    else if ((!res) && (mystring[3] == "!="))
                    {
                        operrors.pbIsVulnExist = true;
                        Console.WriteLine("Vulnerability exist");
                    }
                    else if ((res) && (mystring[3] == "!="))
                    {
                        operrors.pbIsVulnExist = false;
                        Console.WriteLine("No Vulnerability exist");
                    }
                    else if ((!res) && (mystring[3] == "="))
                    {
                        operrors.pbIsVulnExist = false;
                        Console.WriteLine("No Vulnerability exist");
                    }
                    else if ((res) && (mystring[3] == "="))
                    {
                        operrors.pbIsVulnExist = true;
                        Console.WriteLine("Vulnerability exist");
                    }
                }
                moRouterInfo.msShow_Line_Value = "";
                if (mystring[2].Trim().Length > 1)
                {
                    if (mystring[2].Contains("show-line"))
                    {
                        string strShow_Line_Data = outpt;

                        if (strShow_Line_Data.Contains(mystring[4].Trim().ToString()))
                        {
                            int indexOfSubString = 0;

                            indexOfSubString = strShow_Line_Data.IndexOf(mystring[4].ToString().Trim());
                            if (indexOfSubString == -1)
                            {
                                moRouterInfo.msShow_Line_Value = "";
                            }
                            else if (indexOfSubString == 0)
                            {
                                strShow_Line_Data = strShow_Line_Data.Substring(strShow_Line_Data.IndexOf(mystring[4].ToString().Trim()));
                                strShow_Line_Data = strShow_Line_Data.Substring(0, strShow_Line_Data.IndexOf("\r\n"));
                                moRouterInfo.msShow_Line_Value = strShow_Line_Data;
                            }
                            else
                            {

                                string preceeding_string_before_substring_found = strShow_Line_Data.Substring(0, indexOfSubString);
                                int lastindex_of_newline_before_index = preceeding_string_before_substring_found.LastIndexOf("\r\n");
                                string result_string = "";
                                int result_string_length = 0;

                                if (lastindex_of_newline_before_index < 0)
                                {
                                    result_string_length = strShow_Line_Data.IndexOf("\r\n");
                                }
                                else
                                {
                                    result_string = strShow_Line_Data.Substring(lastindex_of_newline_before_index);
                                    if (result_string.IndexOf("\r\n") < 0)
                                    {
                                        result_string_length = strShow_Line_Data.Length - 1;
                                    }
                                    else
                                    {
                                        result_string_length = result_string.Substring(2).IndexOf("\r\n") + 2;
                                    }
                                    moRouterInfo.msShow_Line_Value = strShow_Line_Data.Substring(lastindex_of_newline_before_index + 2, result_string_length - 2);
                                }
                            }
                            //show chaff will return the keyword for this vulnerability...we need to search through the results of it 
                            //for the "ip" for this vulnerability and then store the result in a global variable so we can search through
                            //that later if we need to. 
                        }
                    }
                }
                return operrors;
            }
        }

        /// <summary>
        /// Decides whether a block found under sBlock should be evaluated. Only the "interface"
        /// keyword is checked; every other keyword returns true. Loopback interfaces, and
        /// interfaces whose show output says the line protocol is down or the interface is
        /// administratively down, return false.
        /// </summary>
        public bool ProcessOptions(string sOutput, string sBlock, int sPosition)
        {
            if (sBlock == "interface")
            {
                // The block text runs from sPosition up to the first '!'. Its first line, before
                // '\r', is the interface header, already lowercased by the caller.
                string output = sOutput.Substring(sPosition).Trim();
                string[] mysplit = output.Split(new char[] { '!' });
                string inter = mysplit[0];
                mysplit = inter.Split(new char[] { '\r' });

                if (inter.Trim().ToLower().StartsWith("interface loopback"))
                    return false;
                string opt = null;
                // Builds a command such as "Show interface X" from the header and looks it up in
                // the cache. The key keeps the capital S, so it only matches entries stored by
                // this method.
                string show = "Show " + mysplit[0].Trim();

                if (marrListOfCommands.Count != 0)
                {
                    for (int i = 0; i < marrListOfCommands.Count; i++)
                    {
                        if (((Common.CiscoCommand)marrListOfCommands[i]).psCommand == show)
                        {
                            opt = ((Common.CiscoCommand)marrListOfCommands[i]).psOutput;
                        }
                    }
                }
                if (opt == null)
                {
                    UDTResult oUDTResult1 = new UDTResult();
                    Common.CiscoCommand cmdout = new Common.CiscoCommand();
                    if (moSSHConnectionN != null)
                    {
                        moSSHConnectionN.ClearReaderReceivedData();
                        oUDTResult1 = moSSHConnectionN.RunCommand(show);
                    }
                    else
                        oUDTResult1 = moTelnetConnectionN.RunCommand(show);
                    // A failed show command is recorded in arrExceptions and the block is still
                    // evaluated (true), rather than being skipped.
                    if (oUDTResult1.RetVal == 101)
                    {
                        opt = oUDTResult1.Message;
                        cmdout.psOutput = opt;
                        cmdout.psCommand = show;
                        marrListOfCommands.Add(cmdout);
                    }
                    else
                    {
                        Common.GeneralInfoContainer objGenInfo = new Common.GeneralInfoContainer();
                        objGenInfo.header = "Error in Running Command Options: " + show;
                        objGenInfo.details = oUDTResult1.Message;
                        arrExceptions.Add(objGenInfo);
                        return true;
                    }

                }
                opt = opt.ToLower();
                // Lowercasing makes the two status phrases match whatever case the device used.
                if (opt.ToLower().Contains("line protocol is down") || opt.ToLower().Contains("is administratively down"))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Evaluates a compound rule whose parts are separated by uppercase 'O' (or) and 'A' (and).
        /// The sub-rule text must therefore not contain those capital letters. Each part goes to
        /// CommitInformationStrParse or SingleIdentifyStrParse, and the results are combined: mixed
        /// strings through CiscoConditionalOperatorsControl, single-operator strings by a
        /// short-circuit loop.
        /// </summary>
        public VulnerInfor MultipleIdenrtifyStrParse(string sMultipleIdentificationString, string sAllVersionFromDb)
        {
            VulnerInfor overdata = new VulnerInfor();
            bool bver = false;
            // Only the compound string's version list is checked here. The parts are evaluated
            // with "all" in place of sAllVersionFromDb.
            bver = moVersionComparision.CompareAllIOSVersion(sAllVersionFromDb, moRouterInfo.psIOSVersion);
            if (bver == false)
            {
                overdata.pbIsVulnExist = false;
                overdata.VIRouterInfo = moRouterInfo;
                return overdata;
            }
            VulnerInfor[] operrors = null;
            string[] mystring = null;


            char[] operators = new char[1];
            // For a mixed string such as "xAyOz", the split gives x, y and z, and operators
            // becomes 'A', 'O', plus one unused slot.
            if (sMultipleIdentificationString.IndexOf("O") != -1 && sMultipleIdentificationString.IndexOf("A") != -1)
            {
                overdata.pbIsVulnExist = true;
                char[] character = { 'O', 'A' };
                char[] ch = character;
                int fromIndex = 0;

                mystring = sMultipleIdentificationString.Split(ch);
                operators = new char[mystring.Length];
                for (int j = 0; j < mystring.Length - 1; j++)
                {
                    // Each pass finds the next separator after the previous one, so operators
                    // keeps the order of the separators in the string.
                    fromIndex = sMultipleIdentificationString.IndexOfAny(ch, fromIndex + 1);
                    operators[j] = System.Convert.ToChar(sMultipleIdentificationString.Substring(fromIndex, 1));
                }
            }
            else if (!(sMultipleIdentificationString.IndexOf("O") == -1))
            {
                // With only 'O' the flag is preset to true before the parts are evaluated.
                overdata.pbIsVulnExist = true;
                mystring = sMultipleIdentificationString.Split('O');
            }
            else
            {
                mystring = sMultipleIdentificationString.Split('A');
            }
            string sTemp = "";
            int i = 0;

            operrors = new VulnerInfor[mystring.Length];
            for (i = 0; i < mystring.Length; i++)
            {
                // An arrow part without ':' is a plain command whose success alone counts. Any
                // other part is a full five-field rule.
                if (mystring[i].Trim().StartsWith("->") && mystring[i].Trim().IndexOf(':') == -1)
                {
                    operrors[i] = CommitInformationStrParse(mystring[i]);
                }
                else
                {
                    operrors[i] = SingleIdentifyStrParse(mystring[i], "all");
                }
            }
            // Builds a truth string for BooleanConditionChecker. For "xAyOz" with results true,
            // false, true it reads "TAFOT": the first result, then each operator followed by the
            // next result. The empty final slot of operators is skipped.
            if (sMultipleIdentificationString.IndexOf('A') != -1 && sMultipleIdentificationString.IndexOf('O') != -1)
            {
                CiscoConditionalOperatorsControl mycond = new CiscoConditionalOperatorsControl();
                sTemp = "";
                sTemp = (operrors[0].pbIsVulnExist == true) ? "T" : "F";

                for (i = 0; i < operrors.Length; i++)
                {
                    if (operators[i].ToString() == "A" || operators[i].ToString() == "O")
                        sTemp = sTemp + (operators[i].ToString()) + ((operrors[i + 1].pbIsVulnExist == true) ? "T" : "F");
                }
                if (sTemp != "")
                    overdata.pbIsVulnExist = mycond.BooleanConditionChecker(sTemp);
            }
            else
            {
                //if all operrors are true then it sets the master vulnerror to true
                for (i = 0; i < operrors.Length; i++)
                {
                    // With only 'O', the first true part sets the result and its router info and
                    // stops the loop.
                    if (sMultipleIdentificationString.IndexOf('O') != -1 && operrors[i].pbIsVulnExist == true)
                    {
                        overdata.pbIsVulnExist = true;
                        overdata.VIRouterInfo = operrors[i].VIRouterInfo;
                        break;
                    }
                    // With only 'A', each true part sets true and the loop continues; the first
                    // false part sets false and stops. The result is therefore true only when
                    // every part is true.
                    if (sMultipleIdentificationString.IndexOf('A') != -1 && operrors[i].pbIsVulnExist == true)
                    {
                        overdata.pbIsVulnExist = true;
                        overdata.VIRouterInfo = operrors[i].VIRouterInfo;
                    }
                    if (sMultipleIdentificationString.IndexOf('A') != -1 && operrors[i].pbIsVulnExist == false)
                    {
                        overdata.pbIsVulnExist = false;
                        overdata.VIRouterInfo = operrors[i].VIRouterInfo;
                        break;
                    }

                }
            }

            // When no branch set VIRouterInfo, the first part's router info is used.
            if (overdata.VIRouterInfo == null)
            {
                overdata.VIRouterInfo = operrors[0].VIRouterInfo;
            }

            return overdata;
        }
        /// <summary>
        /// Same combination logic as the two-argument overload. sScriptValue is passed down to each
        /// part so that config, running and version commands are answered from that list.
        /// </summary>
        public VulnerInfor MultipleIdenrtifyStrParse(string sMultipleIdentificationString, string sAllVersionFromDb, ArrayList sScriptValue)
        {
            VulnerInfor overdata = new VulnerInfor();
            bool bver = false;
            bver = moVersionComparision.CompareAllIOSVersion(sAllVersionFromDb, moRouterInfo.psIOSVersion);
            if (bver == false)
            {
                overdata.pbIsVulnExist = false;
                overdata.VIRouterInfo = moRouterInfo;
                return overdata;
            }
            VulnerInfor[] operrors = null;
            string[] mystring = null;


            char[] operators = new char[1];
            if (sMultipleIdentificationString.IndexOf("O") != -1 && sMultipleIdentificationString.IndexOf("A") != -1)
            {
                overdata.pbIsVulnExist = true;
                char[] character = { 'O', 'A' };
                char[] ch = character;
                int fromIndex = 0;

                mystring = sMultipleIdentificationString.Split(ch);
                operators = new char[mystring.Length];
                for (int j = 0; j < mystring.Length - 1; j++)
                {
                    fromIndex = sMultipleIdentificationString.IndexOfAny(ch, fromIndex + 1);
                    operators[j] = System.Convert.ToChar(sMultipleIdentificationString.Substring(fromIndex, 1));
                }
            }
            else if (!(sMultipleIdentificationString.IndexOf("O") == -1))
            {
                overdata.pbIsVulnExist = true;
                mystring = sMultipleIdentificationString.Split('O');
            }
            else
            {
                mystring = sMultipleIdentificationString.Split('A');
            }
            string sTemp = "";
            int i = 0;

            operrors = new VulnerInfor[mystring.Length];
            for (i = 0; i < mystring.Length; i++)
            {
                if (mystring[i].Trim().StartsWith("->") && mystring[i].Trim().IndexOf(':') == -1)
                {
                    operrors[i] = CommitInformationStrParse(mystring[i], sScriptValue);
                }
                else
                {
                    operrors[i] = SingleIdentifyStrParse(mystring[i], "all", sScriptValue);
                }
            }
            if (sMultipleIdentificationString.IndexOf('A') != -1 && sMultipleIdentificationString.IndexOf('O') != -1)
            {
                CiscoConditionalOperatorsControl mycond = new CiscoConditionalOperatorsControl();
                sTemp = "";
                sTemp = (operrors[0].pbIsVulnExist == true) ? "T" : "F";

                for (i = 0; i < operrors.Length; i++)
                {
                    if (operators[i].ToString() == "A" || operators[i].ToString() == "O")
                        sTemp = sTemp + (operators[i].ToString()) + ((operrors[i + 1].pbIsVulnExist == true) ? "T" : "F");
                }
                if (sTemp != "")
                    overdata.pbIsVulnExist = mycond.BooleanConditionChecker(sTemp);
            }
            else
            {
                //if all operrors are true then it sets the master vulnerror to true
                for (i = 0; i < operrors.Length; i++)
                {
                    if (sMultipleIdentificationString.IndexOf('O') != -1 && operrors[i].pbIsVulnExist == true)
                    {
                        overdata.pbIsVulnExist = true;
                        overdata.VIRouterInfo = operrors[i].VIRouterInfo;
                        break;
                    }
                    if (sMultipleIdentificationString.IndexOf('A') != -1 && operrors[i].pbIsVulnExist == true)
                    {
                        overdata.pbIsVulnExist = true;
                        overdata.VIRouterInfo = operrors[i].VIRouterInfo;
                    }
                    if (sMultipleIdentificationString.IndexOf('A') != -1 && operrors[i].pbIsVulnExist == false)
                    {
                        overdata.pbIsVulnExist = false;
                        overdata.VIRouterInfo = operrors[i].VIRouterInfo;
                        break;
                    }

                }
            }

            if (overdata.VIRouterInfo == null)
            {
                overdata.VIRouterInfo = operrors[0].VIRouterInfo;
            }

            return overdata;
        }

        /// <summary>
        /// Runs a plain command and reports the vulnerability as present whenever the command
        /// succeeds, with the output in psVulnText. The content of the output is not examined.
        /// Output is cached under the command without its arrow.
        /// </summary>
        public VulnerInfor CommitInformationStrParse(string sIdentificationString)
        {
            Common.CiscoCommand command = new Common.CiscoCommand();
            string outpt = null;

            // The cache is searched with the string as passed in, while the store below uses the
            // arrow-stripped form. Arrow-prefixed input therefore never finds its earlier output.
            if (marrListOfCommands.Count != 0)
            {
                for (int i = 0; i < marrListOfCommands.Count; i++)
                {
                    if (((Common.CiscoCommand)marrListOfCommands[i]).psCommand == sIdentificationString)
                    {
                        outpt = ((Common.CiscoCommand)marrListOfCommands[i]).psOutput;
                    }
                }
            }
            VulnerInfor moVulnerInfo = new VulnerInfor();
            //this means it does not matter what version we are on only if we are on pix or ios
            //so we need to make sure we are on one of those
            if (sIdentificationString.Contains(":"))
            {
                // The device-type flags are checked only when the string contains ':'. Strings
                // passed from MultipleIdenrtifyStrParse never contain one, so they skip these
                // checks.
                if (sIdentificationString.Contains("pix-only") && moRouterInfo.msCiscoDeviceType != "PIX")
                {
                    moVulnerInfo.pbIsVulnExist = false;
                    return moVulnerInfo;
                }
                if (sIdentificationString.Contains("asa-only") && moRouterInfo.msCiscoDeviceType != "ASA")
                {
                    moVulnerInfo.pbIsVulnExist = false;
                    return moVulnerInfo;

                }
                if (sIdentificationString.Contains("ios-only") && moRouterInfo.msCiscoDeviceType != "IOS" && moRouterInfo.msCiscoDeviceType != "SWITCH")
                {
                    moVulnerInfo.pbIsVulnExist = false;
                    return moVulnerInfo;

                }
                if (sIdentificationString.Contains("switch-only") && moRouterInfo.msCiscoDeviceType != "SWITCH")
                {
                    moVulnerInfo.pbIsVulnExist = false;
                    return moVulnerInfo;

                }
            }

            //THIS WILL ALWAYS SAY TRUE IF WE CONNECT THE NEXT TIME

            if (outpt == null)
            {
                command = new Common.CiscoCommand();
                // The "->" prefix is removed only when the trimmed string starts with it.
                if (sIdentificationString.Trim().StartsWith("->"))
                {
                    sIdentificationString = sIdentificationString.Substring(2);
                }
                UDTResult oUDTResult1 = new UDTResult();
                if (moSSHConnectionN != null)
                    oUDTResult1 = moSSHConnectionN.RunCommand(sIdentificationString);
                else
                    oUDTResult1 = moTelnetConnectionN.RunCommand(sIdentificationString);
                if (oUDTResult1.RetVal == 101)
                {
                    outpt = oUDTResult1.Message;
                    command.psOutput = outpt;
                    command.psCommand = sIdentificationString;
                    marrListOfCommands.Add(command);
                }
                else
                {
                    // RetVal -1 is thrown as the connection error that AuditCisco rethrows. Other
                    // failures are recorded in arrExceptions and return a result whose flag is not
                    // set here.
                    if (oUDTResult1.RetVal == -1)
                    {
                        Common.AuditLog.ErrorLog.Add(oUDTResult1.Message);
                        throw new Exception("Error connecting to remote machine");
                    }

                    Common.GeneralInfoContainer objGenInfo = new Common.GeneralInfoContainer();
                    objGenInfo.header = "Error in Running Command Information";
                    objGenInfo.details = oUDTResult1.Message;
                    arrExceptions.Add(objGenInfo);
                    return moVulnerInfo;

                }

            }
            //this means that it was found and we correctly a proper tag.
            moVulnerInfo.pbIsVulnExist = true;
            // Reached after a cache hit or a successful run. The same moRouterInfo object is
            // attached.
            moVulnerInfo.VIRouterInfo = moRouterInfo;
            moVulnerInfo.psVulnText = outpt.Trim(new char[] { '\x0008' });
            return moVulnerInfo;

        }
        /// <summary>
        /// Same as the one-argument overload, except that config, running and version commands are
        /// answered from sScriptValue at index 0, 1 or 2, and successful output is not added to the
        /// cache.
        /// </summary>
        public VulnerInfor CommitInformationStrParse(string sIdentificationString, ArrayList sScriptValue)
        {
            Common.CiscoCommand command = new Common.CiscoCommand();
            string outpt = null;

            if (marrListOfCommands.Count != 0)
            {
                for (int i = 0; i < marrListOfCommands.Count; i++)
                {
                    if (((Common.CiscoCommand)marrListOfCommands[i]).psCommand == sIdentificationString)
                    {
                        outpt = ((Common.CiscoCommand)marrListOfCommands[i]).psOutput;
                    }
                }
            }
            VulnerInfor moVulnerInfo = new VulnerInfor();
            //this means it does not matter what version we are on only if we are on pix or ios
            //so we need to make sure we are on one of those
            if (sIdentificationString.Contains(":"))
            {
                if (sIdentificationString.Contains("pix-only") && moRouterInfo.msCiscoDeviceType != "PIX")
                {
                    moVulnerInfo.pbIsVulnExist = false;
                    return moVulnerInfo;
                }
                if (sIdentificationString.Contains("asa-only") && moRouterInfo.msCiscoDeviceType != "ASA")
                {
                    moVulnerInfo.pbIsVulnExist = false;
                    return moVulnerInfo;

                }
                if (sIdentificationString.Contains("ios-only") && moRouterInfo.msCiscoDeviceType != "IOS" && moRouterInfo.msCiscoDeviceType != "SWITCH")
                {
                    moVulnerInfo.pbIsVulnExist = false;
                    return moVulnerInfo;

                }
                if (sIdentificationString.Contains("switch-only") && moRouterInfo.msCiscoDeviceType != "SWITCH")
                {
                    moVulnerInfo.pbIsVulnExist = false;
                    return moVulnerInfo;

                }
            }

            //THIS WILL ALWAYS SAY TRUE IF WE CONNECT THE NEXT TIME

            if (outpt == null)
            {
                command = new Common.CiscoCommand();
                if (sIdentificationString.Trim().StartsWith("->"))
                {
                    sIdentificationString = sIdentificationString.Substring(2);
                }
                UDTResult oUDTResult1 = new UDTResult();
                if (moSSHConnectionN != null)
                {
                    if (sIdentificationString.Contains("show config"))
                    {
                        oUDTResult1.Message = sScriptValue[0].ToString();
                        oUDTResult1.RetVal = 101;
                    }
                    else if (sIdentificationString.Contains("show running"))
                    {
                        oUDTResult1.Message = sScriptValue[1].ToString();
                        oUDTResult1.RetVal = 101;
                    }
                    else if (sIdentificationString.Contains("show version"))
                    {
                        oUDTResult1.Message = sScriptValue[2].ToString();
                        oUDTResult1.RetVal = 101;
                    }
                    else
                    {
                        oUDTResult1 = moSSHConnectionN.RunCommand(sIdentificationString);
                    }
                }
                else
                {
                    if (sIdentificationString.Contains("show config"))
                    {
                        oUDTResult1.Message = sScriptValue[0].ToString();
                        oUDTResult1.RetVal = 101;
                    }
                    else if (sIdentificationString.Contains("show running"))
                    {
                        oUDTResult1.Message = sScriptValue[1].ToString();
                        oUDTResult1.RetVal = 101;
                    }
                    else if (sIdentificationString.Contains("show version"))
                    {
                        oUDTResult1.Message = sScriptValue[2].ToString();
                        oUDTResult1.RetVal = 101;
                    }
                    else
                    {
                        oUDTResult1 = moTelnetConnectionN.RunCommand(sIdentificationString);
                    }
                }
                if (oUDTResult1.RetVal == 101)
                {
                    outpt = oUDTResult1.Message;
                    command.psOutput = outpt;
                    command.psCommand = sIdentificationString;
                }
                else
                {
                    if (oUDTResult1.RetVal == -1)
                    {
                        Common.AuditLog.ErrorLog.Add(oUDTResult1.Message);
                        throw new Exception("Error connecting to remote machine");
                    }

                    Common.GeneralInfoContainer objGenInfo = new Common.GeneralInfoContainer();
                    objGenInfo.header = "Error in Running Command Information";
                    objGenInfo.details = oUDTResult1.Message;
                    arrExceptions.Add(objGenInfo);
                    return moVulnerInfo;

                }

            }
            //this means that it was found and we correctly a proper tag.
            moVulnerInfo.pbIsVulnExist = true;
            moVulnerInfo.VIRouterInfo = moRouterInfo;
            moVulnerInfo.psVulnText = outpt.Trim(new char[] { '\x0008' });
            return moVulnerInfo;

        }
        /// <summary>
        /// Fetches a vulnerability list and evaluates each row against the connected device. Return
        /// values are discarded, so what remains is in the command cache, arrExceptions and
        /// moRouterInfo.msShow_Line_Value.
        /// </summary>
        public void StartVulnerAudit()
        {
            DataTable dtVulner = null;


            WelnoRel.SAMS.OAWrapperLayer.Vulnerability objVulnerability = new WelnoRel.SAMS.OAWrapperLayer.Vulnerability();
            UDTResult oUDTResult = objVulnerability.GetAuditProfileVulnerabilityList(13, 5);

            dtVulner = oUDTResult.DataTable;
            for (int i = 0; i < dtVulner.Rows.Count; i++)
            {
                // VCVLSTRG holds the rule string and TXVLVRSN holds the version list handed to the
                // version gate.
                string sIdentificationString = dtVulner.Rows[i]["VCVLSTRG"].ToString();
                string sVersions = dtVulner.Rows[i]["TXVLVRSN"].ToString();
                Console.WriteLine("i===" + i);
                Console.WriteLine(sIdentificationString);

                // Strings with uppercase 'O' or 'A' go to the compound parser. Other strings
                // containing "->" are skipped here, since only non-arrow rules go to
                // SingleIdentifyStrParse.
                if (sIdentificationString.IndexOf("O") != -1 || sIdentificationString.IndexOf("A") != -1)
                {
                    MultipleIdenrtifyStrParse(sIdentificationString, sVersions);
                }
                else
                {
                    if (sIdentificationString.IndexOf("->") == -1)
                    {
                        SingleIdentifyStrParse(sIdentificationString, sVersions);
                    }
                }
            }
        }
        /// <summary>
        /// For "ASA" or "PIX" devices, loads the ACL parser data for rsQueryString through
        /// AuditT.getACLScriptData and flattens it into text. When rows come back, it reports the
        /// vulnerability as present with that text. Other device types report false and get no
        /// router info.
        /// </summary>
        public VulnerInfor AuditCiscoACL(string rsQueryString)
        {
            VulnerInfor operrors = new VulnerInfor();

            if (moRouterInfo.msCiscoDeviceType == "ASA" || moRouterInfo.msCiscoDeviceType == "PIX")
            {
                UDTResult oUDTResult = new UDTResult();
                //Step-1. Get ACL Parser Script from database based on OS Version.
                AuditT objAuditT = new AuditT();
                // Only RetVal 2000 with at least one row counts as found. An empty table or any
                // other RetVal reports false.
                oUDTResult = objAuditT.getACLScriptData(rsQueryString);
                string rsResultsACL = "";
                if (oUDTResult.RetVal == 2000)
                {
                    //this means Database is not having any aclparser so no need to check further. Lets return false to exit from here.
                    if (oUDTResult.DataTable.Rows.Count > 0)
                    {

                        // Each row becomes "Column := value | " for every column, followed by "
                        // \n\n". A row with A=1 and B=2 gives "A := 1 | B := 2 |  \n\n". The text
                        // goes both to psVulnText and to msShow_Line_Value.
                        foreach (DataRow dr in oUDTResult.DataTable.Rows)
                        {
                            foreach (DataColumn dc in oUDTResult.DataTable.Columns)
                            {
                                rsResultsACL = rsResultsACL + dc.ColumnName + " := " + dr[dc.ColumnName].ToString() + " | ";
                            }
                            rsResultsACL = rsResultsACL + " \n\n";
                        }
                        operrors.psVulnText = rsResultsACL;
                        moRouterInfo.msShow_Line_Value = rsResultsACL;
                        operrors.pbIsVulnExist = true;
                    }
                    else
                    {
                        operrors.pbIsVulnExist = false;
                    }
                }
                else
                {
                    operrors.pbIsVulnExist = false;
                }
                operrors.VIRouterInfo = moRouterInfo;

            }
            else
            {
                operrors.pbIsVulnExist = false;
            }
            return operrors;
        }
        /// <summary>
        /// Entry point for one rule against the live device. It routes to the compound, arrow or
        /// single parser and turns any exception other than a connection failure into an
        /// arrExceptions entry, returning the result object created at the start.
        /// </summary>
        public VulnerInfor AuditCisco(string rsIdentificationString, string rsVersions)
        {
            VulnerInfor operrors = new VulnerInfor();
            
            try
            {
                //this tells us if we have multiple identification strings
                //if so, pass it to this handlerit
                if (rsIdentificationString.IndexOf("O") != -1 || rsIdentificationString.IndexOf("A") != -1)
                {
                    // The test for uppercase 'O' or 'A' comes first, so an arrow command
                    // containing either capital letter is parsed as a compound rule.
                    operrors = MultipleIdenrtifyStrParse(rsIdentificationString, rsVersions);
                }
                else
                {
                    // if we have show running or similar basis then handle here.
                    if (rsIdentificationString.IndexOf("->") != -1)
                    {
                        // An arrow found anywhere sends the rule here, and the first two
                        // characters are removed. "->show run" becomes "show run". The version
                        // list is not consulted on this path.
                        VulnerInfor info = CommitInformationStrParse(rsIdentificationString.Remove(0, 2));
                        operrors = info;
                    }
                    else
                    {
                        operrors = SingleIdentifyStrParse(rsIdentificationString, rsVersions);
                    }
                }
            }
            catch (Exception err)
            {
                // Connection errors thrown by the parsers carry "Error connecting" and are passed
                // up so the caller can end the session. Every other exception is recorded and
                // swallowed.
                if (err.Message.Contains("Error connecting"))
                    throw err;
                Common.GeneralInfoContainer objGenInfo = new Common.GeneralInfoContainer();
                objGenInfo.header = "Error in Auditing: " + rsIdentificationString;
                objGenInfo.details = err.Message;
                arrExceptions.Add(objGenInfo);
            }

           
            return operrors;
        }

        /// <summary>
        /// Same routing as the two-argument AuditCisco. rsScriptValues is handed to each parser so
        /// that config, running and version commands come from that list.
        /// </summary>
        public VulnerInfor AuditCisco(string rsIdentificationString, string rsVersions, ArrayList rsScriptValues)
        {
            VulnerInfor operrors = new VulnerInfor();

            try
            {
                //this tells us if we have multiple identification strings
                //if so, pass it to this handlerit
                if (rsIdentificationString.IndexOf("O") != -1 || rsIdentificationString.IndexOf("A") != -1)
                {
                    operrors = MultipleIdenrtifyStrParse(rsIdentificationString, rsVersions, rsScriptValues);
                }
                else
                {
                    // if we have show running or similar basis then handle here.
                    if (rsIdentificationString.IndexOf("->") != -1)
                    {
                        VulnerInfor info = CommitInformationStrParse(rsIdentificationString.Remove(0, 2), rsScriptValues);
                        operrors = info;
                    }
                    else
                    {
                        operrors = SingleIdentifyStrParse(rsIdentificationString, rsVersions, rsScriptValues);
                    }
                }
            }
            catch (Exception err)
            {
                if (err.Message.Contains("Error connecting"))
                    throw err;
                Common.GeneralInfoContainer objGenInfo = new Common.GeneralInfoContainer();
                objGenInfo.header = "Error in Auditing: " + rsIdentificationString;
                objGenInfo.details = err.Message;
                arrExceptions.Add(objGenInfo);
            }


            return operrors;
        }


        /// <summary>
        /// A patch applies only when all three checks pass in order: series match, then exact
        /// version match, then the rule text evaluated with "all" as its version list. A failed
        /// check skips the checks after it.
        /// </summary>
        public bool PatchAuditing(string sIdentificationString, string sAffectedSeries, string sAllVersionFromDb)
        {

            string sTemp;

            sTemp = "all";

            //this checks to see if this patch can be applied to this router solely based on
            //the series of router that we are putting it on.
            bool bRel = false;

            bRel = CompareRouterSeries(sAffectedSeries);
            if (bRel)
                bRel = PatchCompareIOSVer(sAllVersionFromDb);
            if (bRel)
                bRel = compareTextForPatch(sIdentificationString, sTemp);
            if (bRel)
                return true;
            else return bRel;
        }
        /// <summary>
        /// Exact match of msIOSVersion against the comma-separated list, with no trimming. For
        /// "A,B", version B matches, but in "A, B" the second entry is " B" and does not.
        /// </summary>
        public bool PatchCompareIOSVer(string sAffectedVersion)
        {
            bool result = false;
            string[] arraydata = sAffectedVersion.Split(',');

            for (int i = 0; i < arraydata.Length; i++)
            {
                if (arraydata[i] == moRouterInfo.msIOSVersion)
                {
                    result =true;
                }
            }
            return result;
            
        }
        /// <summary>
        /// Compares each comma-separated entry against msIOSVersion. An 'x' in an entry masks the
        /// character at the same position of a copy of the version. Entries are tried in order, and
        /// the first match returns true.
        /// </summary>
        public bool CompareRouterSeries(string sAffectedSeries)
        {
            string[] sarray = sAffectedSeries.Split(',');
            string sTemp1;
            string sTemp2;
            for (int i = 0; i < sarray.Length; i++)
            {
                sTemp1 = sarray[i];
                sTemp2 = moRouterInfo.msIOSVersion;

                // Example: entry "12.x(4)" against version "12.3(4)" turns the copy into "12.x(4)"
                // and matches. Masking stops at the shorter of the two lengths.
                if (sTemp1.IndexOf("x") != -1)
                {
                    for (int j = 0; j < sTemp1.Length && j < sTemp2.Length; j++)
                    {
                        if (sTemp1.Substring(j, 1) == "x")
                        {
                            sTemp2 = sTemp2.Remove(j, 1);
                            sTemp2 = sTemp2.Insert(j, "x");
                        }
                    }
                }


                // An entry containing "all" matches any version and wins before any other test. An
                // entry containing "not" is compared only by its text before the first '['.
                if (sTemp1.IndexOf("all") != -1)
                {
                    return true;
                }
                else if (sTemp1.IndexOf("not") != -1)
                {
                    if (sTemp2 == sTemp1.Substring(0, sTemp1.IndexOf("[")))
                    {
                        return true;
                    }
                }
                else if (sTemp2 == sTemp1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The text "all" accepts any device. Otherwise the rule is evaluated like an audit rule,
        /// compound or single, with sVersion as its version list, and its vulnerability flag
        /// becomes the answer.
        /// </summary>
        public bool compareTextForPatch(string sIdentificationString, string sVersion)
        {
            
            VulnerInfor operrors = new VulnerInfor();

            if (sIdentificationString == "all")
            {
                return true;
            }
            else
            {
                // The non-short-circuit '|' evaluates both tests, which only read the string, and
                // routes any string with an uppercase 'O' or 'A' to the compound parser.
                if (!((sIdentificationString.IndexOf("O") == -1)) | !(sIdentificationString.IndexOf("A") == -1))
                {
                    operrors = MultipleIdenrtifyStrParse(sIdentificationString, sVersion);
                }
                else
                {
                    operrors = SingleIdentifyStrParse(sIdentificationString, sVersion);
                }
                return operrors.pbIsVulnExist;
            }

        }
        #region Helper Function
       /// <summary>
       /// Looks through marrListOfCommands for cached output of "show running-config", keeping the
       /// last match in a local variable.
       /// </summary>
       public void GerPasswords()
       {
            
            
           string outpt = null;

           if (marrListOfCommands.Count != 0)
           {
               for (int i = 0; i < marrListOfCommands.Count; i++)
               {
                   if (((Common.CiscoCommand)marrListOfCommands[i]).psCommand == "show running-config")
                   {
                       outpt = ((Common.CiscoCommand)marrListOfCommands[i]).psOutput;
                   }
               }
           }
       }
        #endregion
    }
}
