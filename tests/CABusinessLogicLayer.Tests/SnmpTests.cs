/*
 * Tests ManagerSession and ManagerItem against a real snmpd started for this test class. The
 * fixture picks a free UDP port, writes a configuration with known system-group values and starts
 * the agent in the foreground with its own log and pid files. It then polls sysDescr for up to 10
 * seconds until the agent answers, and Dispose kills the agent and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WelnoRel.SAMS.CABusinessLogicLayer;
using Xunit;

namespace CABusinessLogicLayer.Tests
{
    /// <summary>
    /// Debian's snmpd, started on a free loopback UDP port with a configuration of its own.
    /// </summary>
    public sealed class SnmpAgentFixture : IDisposable
    {
        public readonly int Port;
        private readonly Process moAgent;
        private readonly string msFolder = Directory.CreateTempSubdirectory("snmpd").FullName;

        public SnmpAgentFixture()
        {
            // The OS gives the probe socket a free port, and the socket is closed again before
            // snmpd binds that port.
            using (UdpClient oProbe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                Port = ((IPEndPoint)oProbe.Client.LocalEndPoint).Port;
            string sConfig = Path.Combine(msFolder, "snmpd.conf");
            File.WriteAllText(sConfig, "rocommunity public 127.0.0.1\nsysdescr Lab Router 2500\nsyslocation Server Room 1\nsyscontact noc@example.com\nsysname lab-router\nsysservices 72\n");
            // -C together with -c makes snmpd read only this configuration, not the system's.
            moAgent = Process.Start(new ProcessStartInfo("snmpd", "-f -Lf " + Path.Combine(msFolder, "snmpd.log") + " -C -c " + sConfig + " -p " + Path.Combine(msFolder, "snmpd.pid") + " udp:127.0.0.1:" + Port)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            ManagerSession oSession = new ManagerSession("127.0.0.1", Port, "public");
            SpinWait.SpinUntil(() =>
            {
                try
                {
                    oSession.Get1(new[] { oSession.VarBind(SnmpTests.SysDescr) });
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }, 10000);
        }

        public void Dispose()
        {
            moAgent.Kill();
            // Waiting for exit keeps the agent from still holding its log and pid files when the
            // folder is deleted.
            moAgent.WaitForExit();
            Directory.Delete(msFolder, true);
        }
    }

    public class SnmpTests : IClassFixture<SnmpAgentFixture>
    {
        /// <summary>
        /// These are sysDescr.0 and sysName.0 of the MIB-II system group.
        /// </summary>
        public static readonly uint[] SysDescr = { 1, 3, 6, 1, 2, 1, 1, 1, 0 };
        public static readonly uint[] SysName = { 1, 3, 6, 1, 2, 1, 1, 5, 0 };
        private readonly SnmpAgentFixture moAgent;

        public SnmpTests(SnmpAgentFixture oAgent)
        {
            moAgent = oAgent;
        }

        [Fact]
        public void ManagerItemReadsTheSystemGroup()
        {
            ManagerSession oSession = new ManagerSession("127.0.0.1", moAgent.Port, "public");

            // Given one OID, the item also reads other system objects: the location, an uptime
            // held as uint, the name, and sysServices 72 as a long.
            ManagerItem oItem = new ManagerItem(oSession, SysDescr);

            Assert.Equal("Lab Router 2500", oItem.Value.Value);
            Assert.Equal(SysDescr, oItem.Oid);
            Assert.Equal("Server Room 1", oItem.ValueLoc.Value);
            Assert.IsType<uint>(oItem.ValueLastBoot.Value);
            Assert.Equal("lab-router", oItem.Value2.Value);
            Assert.Equal(72L, oItem.Value3.Value);
        }

        [Fact]
        public void ManagerItemReadsAnObjectAndTheNextOne()
        {
            ManagerSession oSession = new ManagerSession("127.0.0.1", moAgent.Port, "public");

            // With the extra argument the item also reads the next object. After sysName.0 the
            // agent's next object is sysLocation.0.
            ManagerItem oItem = new ManagerItem(oSession, SysName, 0);

            Assert.Equal("lab-router", oItem.Value.Value);
            Assert.Equal("Server Room 1", oItem.Value1.Value);
        }

        [Fact]
        public void ManagerItemWithoutAnAnswerHasNoValues()
        {
            // The agent stays silent for the unconfigured 'private' community, and nothing answers
            // on port 9. ManagerItem leaves Value null in both cases, while a bare Get1 throws
            // TimeoutException.
            ManagerItem oWrongCommunity = new ManagerItem(new ManagerSession("127.0.0.1", moAgent.Port, "private"), SysDescr);
            ManagerItem oNoAgent = new ManagerItem(new ManagerSession("127.0.0.1", 9, "public"), SysDescr);

            Assert.Null(oWrongCommunity.Value.Value);
            Assert.Null(oNoAgent.Value.Value);
            Assert.Throws<TimeoutException>(() => new ManagerSession("127.0.0.1", 9, "public").Get1(new[] { new ManagerSession("127.0.0.1", 9, "public").VarBind(SysDescr) }));
        }
    }
}
