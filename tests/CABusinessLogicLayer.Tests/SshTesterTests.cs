/*
 * Exercises the SSH tester class against the router's SSH port. It covers connecting,
 * authenticating and running a command, the non-Cisco SSH2 connect, public-key login with the
 * fixture's identity file, wrong login and enable passwords, and two testers connected at once.
 */
using WelnoRel.SAMS.UDT;
using Xunit;
using Tester = WelnoRel.SAMS.CABusinessLogicLayer.ForSSHTester.SSH;

namespace CABusinessLogicLayer.Tests
{
    [Collection("Device")]
    public class SshTesterTests
    {
        private readonly DeviceFixture moDevices;

        public SshTesterTests(DeviceFixture oDevices)
        {
            moDevices = oDevices;
        }

        /// <summary>
        /// Every tester targets the router with AES128, RSA and the right enable secret, and only
        /// the login password varies.
        /// </summary>
        private Tester NewTester(string sPassword)
        {
            Tester oTester = new Tester();
            oTester.IP = "127.0.0.1";
            oTester.port = moDevices.RouterSsh;
            oTester.CAlgorithm = "AES128";
            oTester.PAlgorithm = "RSA";
            oTester.psTelnetUserName = DeviceFixture.User;
            oTester.psTelnetPasswd = sPassword;
            oTester.psEnablePasswd = DeviceFixture.Enable;
            return oTester;
        }

        [Fact]
        public void TesterConnectsAuthenticatesRunsAndCloses()
        {
            Tester oTester = NewTester(DeviceFixture.Password);

            Assert.True(oTester.Connect());
            Assert.Equal(2000, oTester.AuthenticateOnRouter().RetVal);
            UDTResult oVersion = oTester.RunCommand("show version");
            Assert.Equal(101, oVersion.RetVal);
            Assert.Contains("Version 12.3(4)T4", oVersion.Message);
            Assert.True(oTester.Close());
        }

        [Fact]
        public void TesterConnectsToANonCiscoDeviceOverSsh2()
        {
            Tester oTester = NewTester(DeviceFixture.Password);
            oTester.selectedSSHVer = Tester.SSHVersion.SSH2;

            Assert.True(oTester.ConnectnonCisco());
            Assert.True(oTester.Close());

            Tester oWrong = NewTester("wrong");
            oWrong.selectedSSHVer = Tester.SSHVersion.SSH2;
            Assert.False(oWrong.ConnectnonCisco());
            // WaitOne(0) only tests the handle without waiting: after a refused login, manual is
            // already set.
            Assert.True(oWrong.manual.WaitOne(0));
        }

        [Fact]
        public void TesterLogsInWithAnIdentityFileAndNeedsOne()
        {
            // An empty password with public-key login works only when sIDFile points at the key in
            // the router's authorized_keys. Without it, Connect fails.
            Tester oTester = NewTester("");
            oTester.oChkPKE = true;
            oTester.sIDFile = moDevices.IdentityFile;
            Assert.True(oTester.Connect());
            Assert.Equal(2000, oTester.AuthenticateOnRouter().RetVal);
            Assert.True(oTester.Close());

            Tester oWithout = NewTester("");
            oWithout.oChkPKE = true;
            Assert.False(oWithout.Connect());
        }

        [Fact]
        public void TesterWithAWrongPasswordDoesNotConnect()
        {
            Tester oTester = NewTester("wrong");

            Assert.False(oTester.Connect());
            // After the refused Connect, manual is set and AuthenticateOnRouter does not report
            // success.
            Assert.True(oTester.manual.WaitOne(0));
            Assert.NotEqual(2000, oTester.AuthenticateOnRouter().RetVal);
        }

        [Fact]
        public void TesterReportsAWrongEnableSecret()
        {
            Tester oTester = NewTester(DeviceFixture.Password);
            oTester.psEnablePasswd = "wrong";

            Assert.True(oTester.Connect());
            // The login succeeds but the enable secret is refused, giving 2105, and Close still
            // succeeds.
            Assert.Equal(2105, oTester.AuthenticateOnRouter().RetVal);
            Assert.True(oTester.Close());
        }

        [Fact]
        public void TestersKeepTheirOwnConnections()
        {
            // Both testers connect at once. A third, failing tester and the first one's Close must
            // leave the second able to authenticate.
            Tester oFirst = NewTester(DeviceFixture.Password);
            Tester oSecond = NewTester(DeviceFixture.Password);
            Assert.True(oFirst.Connect());
            Assert.True(oSecond.Connect());

            Assert.False(NewTester("wrong").Connect());
            Assert.True(oFirst.Close());
            Assert.Equal(2000, oSecond.AuthenticateOnRouter().RetVal);
            Assert.True(oSecond.Close());
        }
    }
}
