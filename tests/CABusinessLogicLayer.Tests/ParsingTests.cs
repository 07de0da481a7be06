/*
 * Checks the text parsers without any device. RouterInfo.ParseVersion is run on 'show version'
 * output from IOS, NX-OS, ASA and PIX. VersionComparision.CompareAllIOSVersion is run on version
 * lists with bracketed tags, and BooleanConditionChecker is checked for operator precedence.
 * Sample text comes from the ios and asa data files or is built inline with CRLF line ends.
 */
using System.IO;
using WelnoRel.SAMS.CABusinessLogicLayer;
using Xunit;

namespace CABusinessLogicLayer.Tests
{
    public class ParsingTests
    {
        private static RouterInfo Parse(string sText)
        {
            RouterInfo oInfo = new RouterInfo();
            oInfo.ParseVersion(sText);
            return oInfo;
        }

        [Fact]
        public void ParseVersionReadsAnIosRouter()
        {
            // The path is relative to the test's working directory and uses the same 'ios' folder
            // name the fixture's router is given.
            RouterInfo oInfo = Parse(File.ReadAllText("ios/show version.txt"));

            Assert.Equal("IOS", oInfo.psCiscoDeviceType);
            Assert.Equal("12.3(4)T4", oInfo.psIOSVersion);
            Assert.Equal("2500", oInfo.psHardWareVersion);
            Assert.Equal("2500", oInfo.psPlatformSeries);
            Assert.Equal("C2500-IS-L", oInfo.psIOSSoftwareName);
            Assert.Equal("\"flash:c2500-is-l.123-4.T4.bin\"", oInfo.psSystemImageFileName);
            Assert.Equal("2 weeks, 3 days, 4 hours, 5 minutes", oInfo.psUPTime);
            Assert.Equal("0x2102", oInfo.psConfigurationRegister);
            Assert.Equal("14336K/2048K", oInfo.psMemory);
            Assert.Equal("JAE07123456 (1234567890)", oInfo.msProcessorBoardID);
        }

        [Fact]
        public void ParseVersionReadsAnNxosSwitchsImageAndBoard()
        {
            // The text is joined with CRLF, as a device sends it. The last assertion parses it
            // again with LF only, so the image line must be found with either line end.
            string sText = string.Join("\r\n",
                "Cisco Nexus Operating System (NX-OS) Software",
                "Software",
                "  system:    version 5.2(1)",
                "  system image file is:   bootflash:///n7000-s1-dk9.5.2.1.bin",
                "  system compile time:    12/25/2010 12:00:00 [12/25/2010 12:00:00]",
                "Hardware",
                "  cisco Nexus7000 C7010 (10 Slot) Chassis (\"Supervisor module-1X\")",
                "  with 8260044 kB of memory.",
                "  Processor Board ID JAF1228BTAS",
                "  Device name: core1");

            RouterInfo oInfo = Parse(sText);

            Assert.Equal("bootflash:///n7000-s1-dk9.5.2.1.bin", oInfo.psSystemImageFileName);
            Assert.Equal("JAF1228BTAS", oInfo.msProcessorBoardID);
            Assert.Equal("bootflash:///n7000-s1-dk9.5.2.1.bin", Parse(sText.Replace("\r\n", "\n")).psSystemImageFileName);
        }

        [Fact]
        public void ParseVersionReadsAnAsaFirewall()
        {
            RouterInfo oInfo = Parse(File.ReadAllText("asa/show version.txt"));

            Assert.Equal("ASA", oInfo.psCiscoDeviceType);
            Assert.Equal("6.2(1)", oInfo.psIOSVersion);
            Assert.Equal("Cisco Adaptive Security Appliance Software", oInfo.psIOSSoftwareName);
            Assert.Equal("\"disk0:/asa821-k8.bin\"", oInfo.psSystemImageFileName);
            Assert.Equal("0x1", oInfo.psConfigurationRegister);
        }

        [Fact]
        public void ParseVersionReadsAPixFirewallAsTheDeviceSendsIt()
        {
            // The expected values are what the parser produces. The software name is not copied
            // from the text, and the platform series keeps its 'Hardware:' label.
            string sText = string.Join("\r\n",
                "Cisco PIX Firewall Version 6.3(5)",
                "Cisco PIX Device Manager Version 3.0(4)",
                "",
                "Compiled on Thu 04-Aug-05 21:40 by morlee",
                "",
                "pixfirewall up 25 days 4 hours",
                "",
                "Hardware:   PIX-515E, 64 MB RAM, CPU Pentium II 433 MHz",
                "Flash E28F128J3 @ 0x300, 16MB",
                "BIOS Flash AM29F400B @ 0xfffd8000, 32KB",
                "",
                "Serial Number: 480450123 (0x1ca30e4b)",
                "Configuration register is 0x2");

            RouterInfo oInfo = Parse(sText);

            Assert.Equal("PIX", oInfo.psCiscoDeviceType);
            Assert.Equal("6.3(5)", oInfo.psIOSVersion);
            Assert.Equal("Cisco Pix Firewall", oInfo.psIOSSoftwareName);
            Assert.Equal("Hardware:   PIX-515E", oInfo.psPlatformSeries);
        }

        /// <summary>
        /// Worked examples against 12.3(4)T4: 'all' matches anything. [above] matches 12.3(2)T but
        /// not 12.4(1), and [below] matches 12.4 but not 12.2. [train] matches 12.3(1)T but not
        /// 12.3(1)XA. In a comma list an untagged entry must equal the version, so T4 matches and
        /// T3 does not. A bare 12.3 and the unclosed '12.3(4' both give false.
        /// </summary>
        [Fact]
        public void CompareAllIOSVersionFollowsTheListsTags()
        {
            VersionComparision oComparision = new VersionComparision();
            string sCurrent = "12.3(4)T4";

            Assert.True(oComparision.CompareAllIOSVersion("all", sCurrent));
            Assert.True(oComparision.CompareAllIOSVersion("12.3(2)T[above]", sCurrent));
            Assert.False(oComparision.CompareAllIOSVersion("12.4(1)[above]", sCurrent));
            Assert.True(oComparision.CompareAllIOSVersion("12.4[below]", sCurrent));
            Assert.False(oComparision.CompareAllIOSVersion("12.2[below]", sCurrent));
            Assert.True(oComparision.CompareAllIOSVersion("12.3(1)T[train]", sCurrent));
            Assert.False(oComparision.CompareAllIOSVersion("12.3(1)XA[train]", sCurrent));
            Assert.True(oComparision.CompareAllIOSVersion("12.2(8)T[train], 12.3(4)T4", sCurrent));
            Assert.False(oComparision.CompareAllIOSVersion("12.2(8)T[train], 12.3(4)T3", sCurrent));
            Assert.False(oComparision.CompareAllIOSVersion("12.3", sCurrent));
            Assert.False(oComparision.CompareAllIOSVersion("12.3(4", sCurrent));
        }

        /// <summary>
        /// The release in parentheses compares as a number, not as text. So 12.3(9) is not above
        /// 12.3(25), 12.2(9)SE is below 12.2(25)SE, and 12.2(33)SE counts below 12.2(33a)SE.
        /// </summary>
        [Fact]
        public void CompareAllIOSVersionComparesReleasesAsNumbers()
        {
            VersionComparision oComparision = new VersionComparision();

            Assert.False(oComparision.CompareAllIOSVersion("12.3(25)[above]", "12.3(9)"));
            Assert.True(oComparision.CompareAllIOSVersion("12.2(25)SE[belowtrainID]", "12.2(9)SE"));
            Assert.True(oComparision.CompareAllIOSVersion("12.2(9)SE[train_later]", "12.2(25)SE"));
            Assert.True(oComparision.CompareAllIOSVersion("12.2(33a)SE[belowtrainID]", "12.2(33)SE"));
        }

        /// <summary>
        /// A [no] entry can override 'all': 12.3(1)[no] makes the list false for 12.3(4)T4, while
        /// 12.2(1)[no] leaves it true. An entry without brackets throws, with the entry named at
        /// the start of the message.
        /// </summary>
        [Fact]
        public void CompareAllIOSVersionVetoesAndReportsBadEntries()
        {
            VersionComparision oComparision = new VersionComparision();

            Assert.False(oComparision.CompareAllIOSVersion("12.3(1)[no],all", "12.3(4)T4"));
            Assert.True(oComparision.CompareAllIOSVersion("12.2(1)[no],all", "12.3(4)T4"));
            System.Exception oError = Assert.Throws<System.Exception>(() => oComparision.CompareAllIOSVersion("12.1(1)above", "12.3(4)T4"));
            Assert.StartsWith("Error in version 12.1(1)above.", oError.Message);
        }

        /// <summary>
        /// T and F are values, A is and, O is or, and and binds first. So TOFAF is T or (F and F),
        /// which is true, where strict left-to-right would give false. FOTAF is F or (T and F),
        /// which is false.
        /// </summary>
        [Fact]
        public void BooleanConditionCheckerBindsAndBeforeOr()
        {
            CiscoConditionalOperatorsControl oControl = new CiscoConditionalOperatorsControl();

            Assert.True(oControl.BooleanConditionChecker("TATOF"));
            Assert.True(oControl.BooleanConditionChecker("TOFAF"));
            Assert.False(oControl.BooleanConditionChecker("FOTAF"));
            Assert.True(oControl.BooleanConditionChecker("FATOT"));
            Assert.False(oControl.BooleanConditionChecker("TAFAT"));
        }
    }
}
