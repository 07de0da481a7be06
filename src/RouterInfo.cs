/*
 * Extracts device details from the text of a Cisco-style version command into string fields, each
 * also exposed through a matching property. ParseVersion first reads the fields common to most
 * output formats. It then picks one branch by content: ASA output, then NX-OS output, otherwise
 * IOS or PIX output, and that branch may overwrite values found earlier. Each value comes from a
 * regular expression match followed by a fixed-offset substring or split, so a field changes only
 * when its pattern matches. Nothing is cleared between calls, and any exception ends parsing
 * silently.
 */
using System;
using System.Text.RegularExpressions;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    public class RouterInfo
    {
        #region delare variables
        public String msHardWareVersion;
        public String msPlatformSeries;
        public String msCiscoDeviceType;
        public String msIOSVersion;
        public String msIOSSoftwareName;
        public String msSystemImageFileName;
        public String msRomVersion;
        public String msProcessorBoardID;
        public String msUPTime;
        public String msConfigurationRegister;
        public String msBootedBy;
        public String msMemory;
        /// <summary>
        /// ParseVersion never assigns this field; it holds only what a caller stores through
        /// psShow_Line_Value.
        /// </summary>
        public String msShow_Line_Value;

        #endregion

        #region parse version
        /// <summary>
        /// Fields are not reset first, so a second call on the same instance keeps earlier values
        /// for any pattern that no longer matches. The whole body is inside a try block whose catch
        /// discards every exception. If an unexpected layout makes a Substring or Split index fail,
        /// fields assigned before the failure keep their new values and all later steps are
        /// skipped.
        /// </summary>
        public void ParseVersion(String ShVersion)
        {
            try
            {
               
              
                #region "assign values"
                Match Match1 = null;
                Regex rx = null;


                #region IOS version infomation
                //IOS version Information start //
                rx = new Regex(@"IOS [(]tm[)] [0-9]*");
                Match1 = rx.Match(ShVersion);
                if (Match1.Success)
                {
                    // Split() breaks on whitespace, so "IOS (tm) 2500" yields the parts "IOS",
                    // "(tm)" and "2500", and the third is kept.
                    msHardWareVersion = Match1.Value.ToString().Split()[2];
                }

                rx = new Regex(@"Configuration register is.*");
                Match1 = rx.Match(ShVersion);
                if (Match1.Success)
                {
                    // "Configuration register is " is 26 characters, so "Configuration register is
                    // 0x2102" gives "0x2102"; ".*" stops before the line's newline.
                    msConfigurationRegister = Match1.Value.ToString().Substring(26, Match1.Value.Length - 26);
                }

                rx = new Regex(@"uptime is.*");
                Match1 = rx.Match(ShVersion);
                if (Match1.Success)
                {
                    // Drops the 10 characters of "uptime is ", so "router uptime is 2 weeks, 3
                    // days" yields "2 weeks, 3 days".
                    msUPTime = Match1.Value.ToString().Substring(10, Match1.Value.Length - 10);
                }

                rx = new Regex(@"System image file is [^\,\r\n]+");
                Match1 = rx.Match(ShVersion);
                if (Match1.Success)
                {
                    // The match ends before the first comma or line end after the prefix, and removing the
                    // 21-character prefix "System image file is " leaves the file name with any
                    // quotes it had.
                    msSystemImageFileName = Match1.Value.ToString().Substring(21, Match1.Value.Length - 21);
                }

                rx = new Regex(@", booted via .*");
                Match1 = rx.Match(ShVersion);
                if (Match1.Success)
                {
                    // Removes the 12 characters of ", booted via", so the stored value begins with
                    // the space before the boot source.
                    msBootedBy = Match1.Value.ToString().Substring(12, Match1.Value.Length - 12);
                }


                rx = new Regex(@"Processor board ID[^\,\r\n]+");
                Match1 = rx.Match(ShVersion);
                if (Match1.Success)
                {
                    // Skips the 19 characters of "Processor board ID " to keep the ID text.
                    msProcessorBoardID = Match1.Value.ToString().Substring(19, Match1.Value.Length - 19);
                }

                rx = new Regex(@"[0-9]+K/[0-9]+K bytes of memory");
                Match1 = rx.Match(ShVersion);
                if (Match1.Success)
                {
                    // The final 16 characters are " bytes of memory", so "65536K/8192K bytes of
                    // memory" gives "65536K/8192K".
                    msMemory = Match1.Value.ToString().Substring(0, Match1.Value.Length - 16);
                }

                rx = new Regex(@"ROM.*Version[^\,]+");
                Match1 = rx.Match(ShVersion);
                if (Match1.Success)
                {
                    String strROM = Match1.Value.ToString();
                    int icount = strROM.IndexOf(',');
                    // Starts 9 characters past the first comma, just after ", Version", so "ROM:
                    // System Bootstrap, Version 12.1(3r)T2" gives " 12.1(3r)T2" with its leading
                    // space.
                    msRomVersion = strROM.Substring(icount + 9, strROM.Length - 9 - icount);
                }

                // If this text is present, the ASA branch runs; only when it is absent are the
                // NX-OS check and then the IOS/PIX checks tried.
                rx = new Regex(@"Cisco Adaptive Security Appliance Software*");
                Match1 = rx.Match(ShVersion);
                if (Match1.Success)
                {
                    // IOS version Information start //
                    rx = new Regex(@"Device Manager Version [^\,]*");
                    Match1 = rx.Match(ShVersion);
                    if (Match1.Success)
                    {
                        String IOSVersion = Match1.Value.ToString();
                        // The pattern excludes only commas, so the match can run past the end of
                        // the line. When a carriage return follows the prefix, the version is cut
                        // there; otherwise the first run of digits, dots and parentheses is used.
                        if (IOSVersion.ToString().IndexOf('\r') > 0)
                        {
                            // 23 is the length of "Device Manager Version ".
                            msIOSVersion = Match1.Value.ToString().Substring(23, IOSVersion.ToString().IndexOf('\r') - 23);
                        }
                        else
                        {
                            rx = new Regex(@"[0-9][0-9().]*");
                            Match1 = rx.Match(IOSVersion);
                            if (Match1.Success)
                            {
                                msIOSVersion = Match1.Value.ToString().Trim();
                            }
                        }
                    }
                    // ASA output always sets these two fixed values, whatever else matched.
                    msIOSSoftwareName = "Cisco Adaptive Security Appliance Software";
                    msCiscoDeviceType = "ASA";

                    rx = new Regex(@"Encryption hardware device :[^\,]*");
                    Match1 = rx.Match(ShVersion);
                    if (Match1.Success)
                    {
                        String strPS = Match1.Value.ToString();
                        if (strPS.ToString().IndexOf('\r') > 0)
                        {
                            // Skips the 29 characters of "Encryption hardware device :" and the
                            // space after it. The value ends at the carriage return or, on a
                            // single line, at the first run of three spaces.
                            msPlatformSeries = Match1.Value.ToString().Substring(29, strPS.ToString().IndexOf('\r') - 29);
                        }
                        else
                        {
                            msPlatformSeries = Match1.Value.ToString().Substring(29, strPS.ToString().IndexOf("   ") - 29);
                        }
                    }

                }
                else
                {
                    rx = new Regex(@"[(]NX-OS[)]+");
                    Match1 = rx.Match(ShVersion);
                    if (Match1.Success)
                    {
                        // Matching is case-sensitive, so "Cisco" is tried first and then "cisco".
                        // Split()[1] keeps the word that follows, so "cisco Nexus7000 C7010 (10
                        // Slot) Chassis" gives "Nexus7000".
                        rx = new Regex("Cisco.+Chassis");
                        Match1 = rx.Match(ShVersion);
                        if (Match1.Success)
                        {
                            msPlatformSeries = Match1.Value.ToString().Split()[1];
                        }
                        else
                        {
                            rx = new Regex("cisco.+Chassis");
                            Match1 = rx.Match(ShVersion);
                            if (Match1.Success)
                            {
                                msPlatformSeries = Match1.Value.ToString().Split()[1];
                            }
                        }

                        rx = new Regex(@"Device name:.*");
                        Match1 = rx.Match(ShVersion);
                        if (Match1.Success)
                        {
                            // Removing the 12 characters of "Device name:" leaves the host name.
                            // If the name contains "sw" in any case, the device is reported as a
                            // switch; otherwise it is reported as IOS.
                            msIOSSoftwareName = Match1.Value.ToString().Substring(12, Match1.Value.Length - 12);
                            if (msIOSSoftwareName.ToLower().Contains("sw"))
                            {
                                msIOSSoftwareName = "Cisco Switch";
                                msCiscoDeviceType = "SWITCH";
                            }
                            else
                            {
                                msCiscoDeviceType = "IOS";
                            }
                        }

                        // NX-OS states memory in kB, and this replaces any value found by the
                        // generic memory pattern above.
                        rx = new Regex(@"[0-9]+ kB of memory");
                        Match1 = rx.Match(ShVersion);
                        if (Match1.Success)
                        {
                            // Dropping the last 10 characters, " of memory", turns "32801164 kB of
                            // memory" into "32801164 kB".
                            msMemory = Match1.Value.ToString().Substring(0, Match1.Value.Length - 10);
                        }

                        rx = new Regex(@"system:.*version[^\,]+");
                        Match1 = rx.Match(ShVersion);
                        if (Match1.Success)
                        {
                            // Collapsing four spaces to one makes "system:    version 5.2(1)"
                            // split into "system:", "version" and "5.2(1)", and the third part is
                            // kept.
                            msHardWareVersion = Match1.Value.ToString().Replace("    ", " ").Split()[2];
                        }

                        rx = new Regex(@"BIOS:.*version[^\,]+");
                        Match1 = rx.Match(ShVersion);
                        if (Match1.Success)
                        {
                            String strBios = Match1.Value.ToString();
                            // The first run of digits, dots and parentheses in the BIOS line
                            // becomes the ROM version, replacing any ROM value found above.
                            rx = new Regex(@"[0-9][0-9().]*");
                            Match1 = rx.Match(strBios);
                            if (Match1.Success)
                            {
                                msRomVersion = Match1.Value.ToString().Trim();
                            }
                        }

                        rx = new Regex(@"Processor Board ID[^\,\r\n]+");
                        Match1 = rx.Match(ShVersion);
                        if (Match1.Success)
                        {
                            // Uses the same 19-character skip as the generic board ID, but matches
                            // the capitalised "Board".
                            msProcessorBoardID = Match1.Value.ToString().Substring(19, Match1.Value.Length - 19);
                        }

                        rx = new Regex(@"system image file is[^\,\r\n]+");
                        Match1 = rx.Match(ShVersion);
                        if (Match1.Success)
                        {
                            // Runs of three spaces are collapsed to one before the first 22
                            // characters are dropped; the match ends with its line.
                            msSystemImageFileName = Match1.Value.ToString().Replace("   ", " ").Substring(22).Trim();

                        }
                    }
                    else
                    {
                        // Only the first line containing "IOS" is searched for version, feature
                        // set and platform; the PIX and switch checks look at the whole output.
                        rx = new Regex(@"IOS.*");
                        Match1 = rx.Match(ShVersion);
                        if (Match1.Success)
                        {
                            String strIOS = Match1.Value.ToString();

                            // IOS version Information start //
                            rx = new Regex(@"\, Version [^\,]*");
                            Match1 = rx.Match(strIOS);
                            if (Match1.Success)
                            {
                                // Drops the 10 characters of ", Version " and keeps the text up
                                // to the next comma.
                                msIOSVersion = Match1.Value.ToString().Substring(10);
                            }
                            else
                            {
                                rx = new Regex(@"Cisco PIX Firewall Version [^\,]*");
                                Match1 = rx.Match(ShVersion);
                                if (Match1.Success)
                                {

                                    // Takes the text between "Version " and the carriage return
                                    // that ends that line.
                                    msIOSVersion = Match1.Value.ToString().Substring(Match1.Value.ToString().IndexOf("Version") + 8, Match1.Value.ToString().IndexOf('\r') - (Match1.Value.ToString().IndexOf("Version") + 8));
                                    msIOSSoftwareName = "Cisco Pix Firewall";
                                    msCiscoDeviceType = "PIX";
                                }
                            }

                            // Skipping "Software (" (10 characters) leaves the feature set up to
                            // the closing parenthesis.
                            rx = new Regex(@"Software \([^\)]+");
                            Match1 = rx.Match(strIOS);
                            if (Match1.Success)
                            {
                                msIOSSoftwareName = Match1.Value.ToString().Substring(10);
                            }

                            rx = new Regex(@"IOS.*Software");
                            Match1 = rx.Match(strIOS);
                            if (Match1.Success)
                            {
                                // From "IOS (tm) C2600 Software", removing the first 9 characters
                                // and then the trailing 8 of "Software" leaves "C2600" after
                                // trimming. Because ".*" is greedy, the match runs to the last
                                // "Software" on the line.
                                msPlatformSeries = Match1.Value.ToString().Substring(9).Substring(0, Match1.Value.ToString().Substring(9).Length - 8).Trim();
                                msCiscoDeviceType = "IOS";
                            }
                            else
                            {
                                rx = new Regex(@"Hardware:   PIX[^\,]*");
                                Match1 = rx.Match(ShVersion);
                                if (Match1.Success)
                                {
                                    // The whole matched text is stored, including its "Hardware:"
                                    // prefix.
                                    msPlatformSeries = Match1.Value.ToString();
                                }
                            }

                            // Any output containing "cisco WS" overrides the name, type and
                            // platform set above, and leaves the platform empty.
                            rx = new Regex(@"cisco WS-*");
                            Match1 = rx.Match(ShVersion);
                            if (Match1.Success)
                            {
                                msIOSSoftwareName = "Cisco Switch";
                                msCiscoDeviceType = "SWITCH";
                                msPlatformSeries = "";
                            }
                        }
                    }
                }
                #endregion
           
                #endregion "assign values"

            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region public variables
        /// <summary>
        /// Each property reads and writes its ms field directly, so a value set here survives a
        /// later ParseVersion call only if that call's pattern does not match.
        /// </summary>
        public String psHardWareVersion
        {
            set { msHardWareVersion = value; }
            get { return msHardWareVersion; }
        }
        public String psPlatformSeries
        {
            set { msPlatformSeries = value; }
            get { return msPlatformSeries; }
        }
        public String psIOSVersion
        {
            set { msIOSVersion = value; }
            get { return msIOSVersion; }
        }
        public String psIOSSoftwareName
        {
            set { msIOSSoftwareName = value; }
            get { return msIOSSoftwareName; }
        }
        public String psSystemImageFileName
        {
            set { msSystemImageFileName = value; }
            get { return msSystemImageFileName; }
        }
        public String psRomVersion
        {
            set { msRomVersion = value; }
            get { return msRomVersion; }
        }
        public String psProcessorBoardID
        {
            set { msProcessorBoardID = value; }
            get { return msProcessorBoardID; }
        }
        public String psUPTime
        {
            set { msUPTime = value; }
            get { return msUPTime; }
        }
        public String psConfigurationRegister
        {
            set { msConfigurationRegister = value; }
            get { return msConfigurationRegister; }
        }
        public String psBootedBy
        {
            set { msBootedBy = value; }
            get { return msBootedBy; }
        }
        public String psMemory
        {
            set { msMemory = value; }
            get { return msMemory; }
        }

        public String psCiscoDeviceType
        {
            set { msCiscoDeviceType = value; }
            get { return msCiscoDeviceType; }
        }
        public String psShow_Line_Value
        {
            get { return msShow_Line_Value; }
            set { msShow_Line_Value = value; }
        }
        #endregion
    }
}
