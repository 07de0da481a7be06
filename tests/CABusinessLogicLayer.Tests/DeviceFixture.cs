/*
 * Sets up one router and one firewall on loopback for the Device test collection. Each device
 * answers on a Telnet port and an SSH port, and both are removed on Dispose together with the
 * temporary key folder. A fresh P-256 key pair is made per run. The private half goes to
 * IdentityFile as PEM, and the public half goes into an authorized_keys line given only to the
 * router. Info turns a port and credentials into the CiscoInformation that AuditN takes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using CiscoDevice;
using WelnoRel.SAMS.Common;
using Xunit;

namespace CABusinessLogicLayer.Tests
{
    /// <summary>
    /// The device stand-in, in-process on 127.0.0.1: a router (ios data, user admin) and a firewall
    /// (asa data, line password only), each over Telnet and SSH. The router's SSH accepts the public
    /// key of IdentityFile.
    /// </summary>
    public sealed class DeviceFixture : IDisposable
    {
        public const string User = "admin", Password = "cisco", Enable = "secret";
        public readonly Device Router, Firewall;
        public readonly int RouterTelnet, RouterSsh, FirewallTelnet, FirewallSsh;
        public readonly string IdentityFile;
        private readonly string msFolder = Directory.CreateTempSubdirectory("device").FullName;

        public DeviceFixture()
        {
            IdentityFile = Path.Combine(msFolder, "id_ecdsa");
            using (System.Security.Cryptography.ECDsa oKey = System.Security.Cryptography.ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                File.WriteAllText(IdentityFile, oKey.ExportECPrivateKeyPem());
                // The public parameters are re-encoded in SSH's key format so the authorized_keys
                // line can carry them as base64.
                Microsoft.DevTunnels.Ssh.Algorithms.ECDsa.KeyPair oPublic = new Microsoft.DevTunnels.Ssh.Algorithms.ECDsa.KeyPair("ecdsa-sha2-nistp256");
                oPublic.ImportParameters(oKey.ExportParameters(false));
                File.WriteAllText(Path.Combine(msFolder, "authorized_keys"), "ecdsa-sha2-nistp256 " + oPublic.GetPublicKeyBytes("ecdsa-sha2-nistp256").ToBase64() + " tester\n");
            }
            Router = new Device { Hostname = "Router", User = User, Password = Password, EnablePassword = Enable, DataFolder = "ios", AuthorizedKeysFile = Path.Combine(msFolder, "authorized_keys") };
            Firewall = new Device { Hostname = "ciscoasa", User = "", Password = Password, EnablePassword = Enable, DataFolder = "asa" };
            // The number StartTelnet returns is the port tests dial.
            RouterTelnet = Router.StartTelnet(0);
            FirewallTelnet = Firewall.StartTelnet(0);
            RouterSsh = StartSsh(Router);
            FirewallSsh = StartSsh(Firewall);
        }

        /// <summary>
        /// Device.StartSsh takes a fixed port, so a free one is found by letting the OS give a port
        /// to a probe listener and releasing it. Connections are then tried for up to 5 seconds
        /// until the server listens, and the port is returned either way.
        /// </summary>
        private static int StartSsh(Device oDevice)
        {
            TcpListener oProbe = new TcpListener(IPAddress.Loopback, 0);
            oProbe.Start();
            int iPort = ((IPEndPoint)oProbe.LocalEndpoint).Port;
            oProbe.Stop();
            oDevice.StartSsh(iPort);
            SpinWait.SpinUntil(() =>
            {
                try
                {
                    using (new TcpClient("127.0.0.1", iPort)) return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }, 5000);
            return iPort;
        }

        public CiscoInformation Info(int iPort, bool bSsh, string sUser, string sPassword)
        {
            // The enable user stays empty and the enable secret is always the fixture's, so tests
            // vary only the login and transport.
            return new CiscoInformation
            {
                psCiscoIP = "127.0.0.1", psCiscoPort = iPort, pbIsSSH = bSsh, psTelnetUserName = sUser, psTelnetPasswd = sPassword,
                psEnableUserName = "", psEnablePasswd = Enable, psCAlgo = "AES128", psPAlgo = "RSA"
            };
        }

        /// <summary>Lines the device received after the first skip ones.</summary>
        public static string[] CommandsSince(Device oDevice, int iSkip)
        {
            return oDevice.Commands.Skip(iSkip).ToArray();
        }

        public void Dispose()
        {
            Router.Dispose();
            Firewall.Dispose();
            Directory.Delete(msFolder, true);
        }
    }

    /// <summary>
    /// Binds the name 'Device' to one shared DeviceFixture, so every class marked with it uses the
    /// same devices and none of them run in parallel with each other.
    /// </summary>
    [CollectionDefinition("Device")]
    public class DeviceCollection : ICollectionFixture<DeviceFixture>
    {
    }
}
