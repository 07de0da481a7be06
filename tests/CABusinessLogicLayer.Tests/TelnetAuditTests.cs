/*
 * Tests AuditN against the fixture's simulated devices over Telnet: each test connects with
 * Initialization, runs checks, then closes with finish. AuditCisco takes a colon-separated check
 * spec and a version filter, and returns a VulnerInfor whose pbIsVulnExist holds the verdict. In
 * these specs, 'A' and 'O' join several checks, and a leading '->' returns a command's output. If
 * the caller passes an ArrayList of collected texts, the checks read those texts instead of
 * sending commands. The Device collection makes xUnit share one DeviceFixture and keeps these
 * tests from running in parallel, so session and command counts on the fixture reflect a single
 * test.
 */
using System.Collections;
using System.Data;
using System.Linq;
using System.Threading;
using WelnoRel.SAMS.CABusinessLogicLayer;
using WelnoRel.SAMS.Common;
using WelnoRel.SAMS.UDT;
using Xunit;

namespace CABusinessLogicLayer.Tests
{
    [Collection("Device")]
    public class TelnetAuditTests
    {
        private readonly DeviceFixture moDevices;

        public TelnetAuditTests(DeviceFixture oDevices)
        {
            moDevices = oDevices;
        }

        /// <summary>
        /// Connects to the fixture's router with the fixture's credentials and fails the test
        /// unless Initialization returns 2000, the success code every connecting test here expects.
        /// The caller owns the returned object and must call finish on it.
        /// </summary>
        private AuditN ConnectRouter()
        {
            AuditN oAudit = new AuditN();
            UDTResult oResult = oAudit.Initialization("127.0.0.1", moDevices.RouterTelnet, DeviceFixture.Enable, DeviceFixture.Password, "", DeviceFixture.User);
            Assert.Equal(2000, oResult.RetVal);
            return oAudit;
        }

        [Fact]
        public void AuditCiscoChecksTheRunningConfigOverTelnet()
        {
            AuditN oAudit = ConnectRouter();

            // The spec gives command, block, device field, operator and text, separated by colons.
            // Here the block and device fields are empty, and "all" is passed as the version
            // filter.
            VulnerInfor oFound = oAudit.AuditCisco("show running-config:::=:ip http server", "all");
            VulnerInfor oMissing = oAudit.AuditCisco("show running-config:::=:ip ssh version 2", "all");
            // This is a not-equal check with a version filter. The router reports 12.3(4)T4, and
            // the test expects no finding.
            VulnerInfor oAbsentAndMissing = oAudit.AuditCisco("show running-config:::!=:service password-encryption", "12.3(1)T[train]");
            oAudit.finish();

            Assert.True(oFound.pbIsVulnExist);
            Assert.False(oMissing.pbIsVulnExist);
            Assert.False(oAbsentAndMissing.pbIsVulnExist);
            // The first check's result also carries the version and device type that the session
            // read from the router.
            Assert.Equal("12.3(4)T4", oFound.VIRouterInfo.psIOSVersion);
            Assert.Equal("IOS", oFound.VIRouterInfo.psCiscoDeviceType);
        }

        [Fact]
        public void WrongLoginsAndSecretsGiveTheirErrorCodes()
        {
            // Each bad credential gets its own AuditN, so each failed session is closed separately
            // by its own finish.
            AuditN oLogin = new AuditN(), oSecret = new AuditN(), oLinePassword = new AuditN();
            UDTResult oBadLogin = oLogin.Initialization("127.0.0.1", moDevices.RouterTelnet, DeviceFixture.Enable, "wrong", "", DeviceFixture.User);
            UDTResult oBadSecret = oSecret.Initialization("127.0.0.1", moDevices.RouterTelnet, "wrong", DeviceFixture.Password, "", DeviceFixture.User);
            // The firewall is reached with an empty user. A wrong password there gives 2100 and a
            // message different from the bad secret's.
            UDTResult oBadLinePassword = oLinePassword.Initialization("127.0.0.1", moDevices.FirewallTelnet, DeviceFixture.Enable, "wrong", "", "");
            // The port is not one of the fixture's devices, and the test expects 2107 from this
            // attempt.
            UDTResult oNoDevice = new AuditN().Initialization("127.0.0.1", 1, DeviceFixture.Enable, DeviceFixture.Password, "", DeviceFixture.User);
            oLogin.finish();
            oSecret.finish();
            oLinePassword.finish();

            Assert.Equal(2007, oBadLogin.RetVal);
            Assert.Equal(2105, oBadSecret.RetVal);
            Assert.Equal("Error#3.0.0.14::Secret Password Incorrect", oBadSecret.Message);
            Assert.Equal(2100, oBadLinePassword.RetVal);
            Assert.Equal("Error#3.0.0.13:Telnet Password Incorrect", oBadLinePassword.Message);
            Assert.Equal(2107, oNoDevice.RetVal);
        }

        [Fact]
        public void InitializationWithCiscoInformationCollectsTheDevicesTexts()
        {
            AuditN oUtility = new AuditN();
            // Passing true limits collection to the single show config text. The plain overload
            // collects three texts as rows 0 to 2, in the order asserted below.
            UDTResult oConfig = oUtility.Initialization(moDevices.Info(moDevices.RouterTelnet, false, DeviceFixture.User, DeviceFixture.Password), true);
            oUtility.finish();
            AuditN oAudit = new AuditN();
            UDTResult oAll = oAudit.Initialization(moDevices.Info(moDevices.RouterTelnet, false, DeviceFixture.User, DeviceFixture.Password));
            oAudit.finish();

            Assert.Equal(2000, oConfig.RetVal);
            Assert.Single(oConfig.DataTable.Rows);
            Assert.Equal("show config", oConfig.DataTable.Rows[0]["ScriptName"]);
            Assert.Contains("Using 1062 out of 29688 bytes", (string)oConfig.DataTable.Rows[0]["ScriptValue"]);
            Assert.Equal(new[] { "show config", "show running", "show version" }, oAll.DataTable.Rows.Cast<DataRow>().Select(r => (string)r["ScriptName"]));
            Assert.Contains("Current configuration : 1062 bytes", (string)oAll.DataTable.Rows[1]["ScriptValue"]);
            Assert.Contains("IOS (tm) 2500 Software", (string)oAll.DataTable.Rows[2]["ScriptValue"]);
        }

        [Fact]
        public void CombinedBlockAndCommandStringsFollowTheDevice()
        {
            AuditN oAudit = ConnectRouter();

            // 'A' needs every joined check: http server is present but ssh version 2 is not, so
            // the result is false. 'O' needs only one, so oAnyOf is true. oMixed is expected to be
            // true.
            VulnerInfor oAllOf = oAudit.AuditCisco("show running-config:::=:ip http serverAshow running-config:::=:ip ssh version 2", "all");
            VulnerInfor oAnyOf = oAudit.AuditCisco("show running-config:::=:ip ssh version 2Oshow running-config:::=:ip http server", "all");
            VulnerInfor oMixed = oAudit.AuditCisco("show running-config:::=:ip http serverAshow running-config:::=:ip cefOshow running-config:::=:telnet", "all");
            // A spec starting with '->' runs the command and puts its output in psVulnText, with
            // the verdict set to true.
            VulnerInfor oCommand = oAudit.AuditCisco("->show version", "all");
            // The block field limits the search to interface sections. The address text is
            // expected inside one of them and the other text is not.
            VulnerInfor oUpInterface = oAudit.AuditCisco("show running-config:interface::=:ip address 192.168.1.1", "all");
            VulnerInfor oDownInterface = oAudit.AuditCisco("show running-config:interface::=:ip directed-broadcast", "all");
            // A device field naming another device type turns the same text that oFound finds into
            // false. Likewise, the 12.4(1)[above] filter excludes the router's 12.3(4)T4.
            VulnerInfor oOtherDevice = oAudit.AuditCisco("show running-config::pix-only:=:ip http server", "all");
            VulnerInfor oOtherVersion = oAudit.AuditCisco("show running-config:::=:ip http server", "12.4(1)[above]");
            oAudit.finish();

            Assert.False(oAllOf.pbIsVulnExist);
            Assert.True(oAnyOf.pbIsVulnExist);
            Assert.True(oMixed.pbIsVulnExist);
            Assert.True(oCommand.pbIsVulnExist);
            Assert.Contains("Configuration register is 0x2102", oCommand.psVulnText);
            Assert.True(oUpInterface.pbIsVulnExist);
            Assert.False(oDownInterface.pbIsVulnExist);
            Assert.False(oOtherDevice.pbIsVulnExist);
            Assert.False(oOtherVersion.pbIsVulnExist);
        }

        [Fact]
        public void ScriptValuesGiveTheVerdictsWithoutRunningCommands()
        {
            AuditN oAudit = ConnectRouter();
            // Supplies the texts in Initialization's row order: index 0 for show config, 1 for
            // show running-config, and 2 for show version, which is left empty.
            ArrayList oScripts = new ArrayList { "Using 10 out of 29688 bytes\r\nip ssh version 2\r\n", "hostname Router\r\nip ssh version 2\r\n!\r\nline vty 0 4\r\n login\r\nend", "" };
            // Counts the commands the router has logged so far, so CommandsSince returns only
            // those sent by this test.
            int iSeen = moDevices.Router.Commands.Count;

            VulnerInfor oSsh = oAudit.AuditCisco("show running-config:::=:ip ssh version 2", "all", oScripts);
            VulnerInfor oHttp = oAudit.AuditCisco("show running-config:::=:ip http server", "all", oScripts);
            // show config reads index 0, which has ssh version 2, and the != check holds because
            // index 1 lacks http server, so the result is true. oOnlyOne fails on its second
            // check.
            VulnerInfor oBoth = oAudit.AuditCisco("show config:::=:ip ssh version 2Ashow running-config:::!=:ip http server", "all", oScripts);
            VulnerInfor oOnlyOne = oAudit.AuditCisco("show config:::=:ip ssh version 2Ashow running-config:::=:ip http server", "all", oScripts);
            // The line vty block runs to the end of the text, and the test expects it to contain
            // login.
            VulnerInfor oLastBlock = oAudit.AuditCisco("show running-config:line vty::=:login", "all", oScripts);
            // A spec with no fields gives false and records a GeneralInfoContainer in
            // arrExceptions instead of throwing.
            VulnerInfor oMalformed = oAudit.AuditCisco("show running-config", "all", oScripts);
            // Here '->' returns the stored running-config text itself, which is index 1, without
            // querying the device.
            VulnerInfor oCommand = oAudit.AuditCisco("->show running-config", "all", oScripts);
            string[] sCommands = DeviceFixture.CommandsSince(moDevices.Router, iSeen);
            oAudit.finish();

            Assert.True(oSsh.pbIsVulnExist);
            Assert.False(oHttp.pbIsVulnExist);
            Assert.True(oBoth.pbIsVulnExist);
            Assert.False(oOnlyOne.pbIsVulnExist);
            Assert.True(oLastBlock.pbIsVulnExist);
            Assert.False(oMalformed.pbIsVulnExist);
            Assert.Contains(oAudit.arrExceptions.Cast<GeneralInfoContainer>(), e => e.header == "Error in Auditing: show running-config");
            Assert.Equal((string)oScripts[1], oCommand.psVulnText);
            // No show command reached the router, so all seven checks read oScripts.
            Assert.DoesNotContain(sCommands, c => c.StartsWith("show"));
        }

        [Fact]
        public void PatchChecksUseTheConnectedDevicesVersion()
        {
            AuditN oAudit = ConnectRouter();

            // A comma list matches when one entry equals the router's 12.3(4)T4; 12.3(4)T3 alone
            // does not match.
            Assert.True(oAudit.PatchCompareIOSVer("12.2(8)T,12.3(4)T4"));
            Assert.False(oAudit.PatchCompareIOSVer("12.3(4)T3"));
            // The test expects 12.3(x)T4 to match the router's 12.3(4)T4, and 12.4(x)T4 not to
            // match.
            Assert.True(oAudit.CompareRouterSeries("12.1(1),12.3(x)T4"));
            Assert.False(oAudit.CompareRouterSeries("12.4(x)T4"));
            // With 12.3(4)T4 as the third argument, the found text gives true; with 12.4(1) it
            // gives false. The last call fails because ssh version 2 is absent.
            Assert.True(oAudit.PatchAuditing("show running-config:::=:ip http server", "all", "12.3(4)T4"));
            Assert.False(oAudit.PatchAuditing("show running-config:::=:ip http server", "all", "12.4(1)"));
            Assert.False(oAudit.PatchAuditing("show running-config:::=:ip ssh version 2", "12.3(4)T4", "12.3(4)T4"));
            oAudit.finish();
        }

        [Fact]
        public void FinishEndsTheDevicesSession()
        {
            // Waits out sessions left by earlier tests that share the fixture, so the count of one
            // that follows belongs to this connection.
            Assert.True(SpinWait.SpinUntil(() => moDevices.Router.OpenSessions == 0, 5000));
            AuditN oAudit = ConnectRouter();
            Assert.Equal(1, moDevices.Router.OpenSessions);

            oAudit.finish();

            // The device may close the session after finish returns, so the test waits instead of
            // checking at once.
            Assert.True(SpinWait.SpinUntil(() => moDevices.Router.OpenSessions == 0, 5000));
        }

        [Fact]
        public void ACLProcessReadsTheFirewallsZonesAndRules()
        {
            AuditN oFirewall = new AuditN();
            UDTResult oResult = oFirewall.Initialization(moDevices.Info(moDevices.FirewallTelnet, false, "", DeviceFixture.Password));
            Assert.Equal(2000, oResult.RetVal);
            // Row 1 holds the second collected text, which ACLProcess parses into a zones table
            // and a rules table.
            DataSet oAcl = oFirewall.ACLProcess((string)oResult.DataTable.Rows[1]["ScriptValue"], false);
            oFirewall.finish();
            AuditN oRouter = ConnectRouter();
            // On the router connection, the test expects null for a plain access list rather than
            // an empty DataSet.
            DataSet oNone = oRouter.ACLProcess("access-list 10 permit any", false);
            oRouter.finish();

            AssertFirewallAcl(oAcl);
            Assert.Null(oNone);
        }

        /// <summary>The asa data's zones and rules, as ACLProcess gives them over Telnet and over SSH.</summary>
        internal static void AssertFirewallAcl(DataSet oAcl)
        {
            // Table 0 has one row per zone. Each row's columns are joined with '|' and trimmed, so
            // the expected strings fix both column order and values.
            DataTable oZones = oAcl.Tables[0];
            Assert.Equal(new[] { "External|outside|203.0.113.2 255.255.255.0|0|outside_access_in", "Internal|inside|192.168.10.1 255.255.255.0|100|inside_access_in", "DMZ|dmz|172.16.20.1 255.255.255.0|50|dmz_access_in" },
                oZones.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray).Trim()));
            DataTable oRules = oAcl.Tables[1];
            Assert.Equal(4, oRules.Rows.Count);
            // Only the first seven columns of rule 0 are compared. Several destinations or
            // services arrive as one comma-separated string.
            Assert.Equal(new object[] { "0", "outside_access_in", "permit", "tcp", "any", "web-server-1, web-server-2, 172.16.20.12", "Destination: tcp www, Destination: tcp https" }, oRules.Rows[0].ItemArray.Take(7));
            Assert.Equal(new object[] { "1", "outside_access_in", "deny", "ip", "any", "any" }, oRules.Rows[1].ItemArray.Take(6));
            // Rules 2 and 3 are checked by the column names SourceAddress and Service rather than
            // by position.
            Assert.Equal("192.168.10.0 255.255.255.0", oRules.Rows[2]["SourceAddress"]);
            Assert.Equal("Destination: domain", oRules.Rows[3]["Service"]);
        }
    }
}
