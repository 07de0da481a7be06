/*
 * Runs AuditN and the SSH class over SSH against the shared router and firewall. The tests cover
 * the initial script rows, config checks on a single open session, the firewall ACL, wrong login
 * and enable passwords, and a command that must end when the session closes.
 */
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelnoRel.SAMS.CABusinessLogicLayer;
using WelnoRel.SAMS.Common;
using WelnoRel.SAMS.UDT;
using Xunit;

namespace CABusinessLogicLayer.Tests
{
    [Collection("Device")]
    public class SshAuditTests
    {
        private readonly DeviceFixture moDevices;

        public SshAuditTests(DeviceFixture oDevices)
        {
            moDevices = oDevices;
        }

        [Fact]
        public void AuditOverSshReadsTheDeviceAndChecksItsConfig()
        {
            // Sessions from earlier tests must close first, so the count of 1 asserted later
            // belongs to this audit alone.
            Assert.True(SpinWait.SpinUntil(() => moDevices.Router.OpenSessions == 0, 5000));
            AuditN oAudit = new AuditN();
            UDTResult oResult = oAudit.Initialization(moDevices.Info(moDevices.RouterSsh, true, DeviceFixture.User, DeviceFixture.Password));

            Assert.Equal(2000, oResult.RetVal);
            // Initialization returns one row per script, 'show config' then 'show running', each
            // holding the device output in ScriptValue.
            Assert.Equal(new[] { "show config", "show running" }, oResult.DataTable.Rows.Cast<DataRow>().Select(r => (string)r["ScriptName"]));
            Assert.Contains("Using 1062 out of 29688 bytes", (string)oResult.DataTable.Rows[0]["ScriptValue"]);
            Assert.Contains("Current configuration : 1062 bytes", (string)oResult.DataTable.Rows[1]["ScriptValue"]);
            // Both checks reuse the session that Initialization opened, and finish closes it.
            VulnerInfor oFound = oAudit.AuditCisco("show running-config:::=:ip http server", "all");
            VulnerInfor oMissing = oAudit.AuditCisco("show running-config:::=:ip ssh version 2", "all");
            Assert.True(oFound.pbIsVulnExist);
            Assert.False(oMissing.pbIsVulnExist);
            Assert.Equal("12.3(4)T4", oFound.VIRouterInfo.psIOSVersion);
            Assert.Equal(1, moDevices.Router.OpenSessions);

            oAudit.finish();
            Assert.True(SpinWait.SpinUntil(() => moDevices.Router.OpenSessions == 0, 5000));
        }

        [Fact]
        public void UtilityInitializationOverSshGivesTheShowConfigRow()
        {
            AuditN oAudit = new AuditN();
            UDTResult oResult = oAudit.Initialization(moDevices.Info(moDevices.FirewallSsh, true, "pix", DeviceFixture.Password), true);
            oAudit.finish();

            Assert.Equal(2000, oResult.RetVal);
            Assert.Equal("show config", oResult.DataTable.Rows[0]["ScriptName"]);
            Assert.Contains("access-group outside_access_in in interface outside", (string)oResult.DataTable.Rows[0]["ScriptValue"]);
        }

        [Fact]
        public void ACLProcessReadsTheFirewallOverSsh()
        {
            AuditN oFirewall = new AuditN();
            UDTResult oResult = oFirewall.Initialization(moDevices.Info(moDevices.FirewallSsh, true, "pix", DeviceFixture.Password));
            Assert.Equal(2000, oResult.RetVal);
            // The second row's output feeds ACLProcess, and the expected tables are the same as
            // over Telnet.
            DataSet oAcl = oFirewall.ACLProcess((string)oResult.DataTable.Rows[1]["ScriptValue"], true);
            oFirewall.finish();

            TelnetAuditTests.AssertFirewallAcl(oAcl);
        }

        [Fact]
        public void WrongSshPasswordDoesNotAuthenticate()
        {
            // A wrong login password gives some code other than 2000. The right login with a wrong
            // enable secret gives 2105.
            UDTResult oResult = new AuditN().Initialization(moDevices.Info(moDevices.RouterSsh, true, DeviceFixture.User, "wrong"));

            Assert.NotEqual(2000, oResult.RetVal);

            CiscoInformation oWrongEnable = moDevices.Info(moDevices.RouterSsh, true, DeviceFixture.User, DeviceFixture.Password);
            oWrongEnable.psEnablePasswd = "wrong";
            AuditN oAudit = new AuditN();
            Assert.Equal(2105, oAudit.Initialization(oWrongEnable).RetVal);
            oAudit.finish();
        }

        [Fact]
        public void SshCommandsEndWhenTheOutputOrTheSessionEnds()
        {
            // The class is driven directly: Connect, then AuthenticateOnRouter, then commands.
            // RunCommandCopy returns 101 with the output in Message.
            SSH oSsh = new SSH();
            oSsh.IP = "127.0.0.1";
            oSsh.port = moDevices.RouterSsh;
            oSsh.CAlgorithm = "AES128";
            oSsh.psTelnetUserName = DeviceFixture.User;
            oSsh.psTelnetPasswd = DeviceFixture.Password;
            oSsh.psEnablePasswd = DeviceFixture.Enable;
            Assert.True(oSsh.Connect());
            Assert.Equal(2000, oSsh.AuthenticateOnRouter().RetVal);
            UDTResult oCopy = oSsh.RunCommandCopy("show version");
            Assert.Equal(101, oCopy.RetVal);
            Assert.Contains("Version 12.3(4)T4", oCopy.Message);

            // 'exit' makes the router end the session. The call runs on a task with a 40-second
            // limit, so the test fails instead of hanging if RunCommand never returns.
            Assert.True(Task.Run(() => oSsh.RunCommand("exit")).Wait(40000));
            oSsh.Close();
        }
    }
}
