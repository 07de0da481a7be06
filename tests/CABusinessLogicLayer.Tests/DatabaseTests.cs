/*
 * Integration tests that run AuditN against a temporary SQLite audit database and the devices from
 * DeviceFixture. Each test instance creates its own database file, points SAMS_DB at it, loads the
 * schema and seeds two checks in group 5, one in group 6 and an ACL script for 6.2(1). Dispose
 * undoes all of this. One test runs the vulnerability audit over Telnet, and the other runs ACL
 * queries on the firewall and the router.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using WelnoRel.SAMS.CABusinessLogicLayer;
using Xunit;

namespace CABusinessLogicLayer.Tests
{
    /// <summary>
    /// A temporary audit database made from src/Schema.sql, named by SAMS_DB as a caller would.
    /// </summary>
    [Collection("Device")]
    public class DatabaseTests : IDisposable
    {
        private readonly DeviceFixture moDevices;
        /// <summary>
        /// xUnit builds a new instance for every test, so the GUID gives each test its own file.
        /// </summary>
        private readonly string msDatabase = Path.Combine(Path.GetTempPath(), "sams-" + Guid.NewGuid().ToString("N") + ".db");

        public DatabaseTests(DeviceFixture oDevices)
        {
            moDevices = oDevices;
            // SAMS_DB is set before any AuditN exists, so the audit code reads this file. Dispose
            // clears it again.
            Environment.SetEnvironmentVariable("SAMS_DB", "Data Source=" + msDatabase);
            Execute(File.ReadAllText("Schema.sql"));
            // Each check is a device command and the text to look for, joined by ':::=:', followed
            // by the versions it covers. The second row is limited to the 12.3(1)T train, and the
            // router's 12.3(4)T4 is on that train.
            Execute("INSERT INTO AuditProfileVulnerability VALUES (13, 5, 'show running-config:::=:ip http server', 'all');" +
                    "INSERT INTO AuditProfileVulnerability VALUES (13, 5, 'show interfaces FastEthernet0/0:::=:line protocol is down', '12.3(1)T[train]');" +
                    "INSERT INTO AuditProfileVulnerability VALUES (13, 6, 'show ip route:::=:10.0.0.0', 'all');" +
                    "INSERT INTO ACLParserScript VALUES ('6.2(1)', 'access-list ([^ ]+) extended (permit|deny)');");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SAMS_DB", null);
            // Pooled connections can keep the file open, so the pools are cleared before the
            // delete.
            SqliteConnection.ClearAllPools();
            File.Delete(msDatabase);
        }

        private void Execute(string sSql)
        {
            using (SqliteConnection oConnection = new SqliteConnection("Data Source=" + msDatabase))
            {
                oConnection.Open();
                using (SqliteCommand oCommand = new SqliteCommand(sSql, oConnection))
                    oCommand.ExecuteNonQuery();
            }
        }

        [Fact]
        public void StartVulnerAuditRunsTheProfilesChecksOnTheDevice()
        {
            AuditN oAudit = new AuditN();
            Assert.Equal(2000, oAudit.Initialization(moDevices.Info(moDevices.RouterTelnet, false, DeviceFixture.User, DeviceFixture.Password)).RetVal);
            // Initialization already sends commands, so this count limits the comparison to the
            // audit's own commands.
            int iSeen = moDevices.Router.Commands.Count;
            StringWriter oConsole = new StringWriter();
            TextWriter oBefore = Console.Out;
            // The audit reports through Console, so its output is captured. The finally restores
            // the real writer even if the audit throws.
            Console.SetOut(oConsole);
            try
            {
                oAudit.StartVulnerAudit();
            }
            finally
            {
                Console.SetOut(oBefore);
            }
            string[] sCommands = DeviceFixture.CommandsSince(moDevices.Router, iSeen);
            oAudit.finish();

            // Only the two group-5 checks reach the router, and the interface name arrives
            // lower-cased.
            Assert.Equal(new[] { "show running-config", "show interfaces fastethernet0/0" }, sCommands);
            string sLog = oConsole.ToString();
            // Carriage returns are dropped so the match holds with either line ending.
            Assert.Contains("i===0\nshow running-config:::=:ip http server\n", sLog.Replace("\r", ""));
            Assert.Contains("\nVulnerability exist\n", sLog.Replace("\r", ""));
            Assert.Contains("\nNo Vulnerability exist\n", sLog.Replace("\r", ""));
        }

        [Fact]
        public void AuditCiscoACLReturnsTheQueriedScriptsOnAFirewallOnly()
        {
            AuditN oFirewall = new AuditN();
            Assert.Equal(2000, oFirewall.Initialization(moDevices.Info(moDevices.FirewallTelnet, false, "", DeviceFixture.Password)).RetVal);
            VulnerInfor oFound = oFirewall.AuditCiscoACL("SELECT VCOSVRSN, TXACLSCRP FROM ACLParserScript WHERE VCOSVRSN = '6.2(1)'");
            VulnerInfor oNone = oFirewall.AuditCiscoACL("SELECT VCOSVRSN, TXACLSCRP FROM ACLParserScript WHERE VCOSVRSN = '9.9(9)'");
            // Both a query with no rows and a failing query give no vulnerability rather than an
            // exception.
            VulnerInfor oBroken = oFirewall.AuditCiscoACL("SELECT * FROM NoSuchTable");
            oFirewall.finish();
            AuditN oRouter = new AuditN();
            Assert.Equal(2000, oRouter.Initialization(moDevices.Info(moDevices.RouterTelnet, false, DeviceFixture.User, DeviceFixture.Password)).RetVal);
            VulnerInfor oOnRouter = oRouter.AuditCiscoACL("SELECT VCOSVRSN, TXACLSCRP FROM ACLParserScript");
            oRouter.finish();

            Assert.True(oFound.pbIsVulnExist);
            // Each column comes out as 'name := value', separated by ' | ', and the text ends with
            // a blank line.
            Assert.Equal("VCOSVRSN := 6.2(1) | TXACLSCRP := access-list ([^ ]+) extended (permit|deny) |  \n\n", oFound.psVulnText);
            Assert.False(oNone.pbIsVulnExist);
            Assert.False(oBroken.pbIsVulnExist);
            Assert.False(oOnRouter.pbIsVulnExist);
        }
    }
}
