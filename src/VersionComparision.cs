/*
 * Decides whether a router's IOS version string matches a comma-separated list of
 * vulnerable-version entries, each of which may carry a bracketed rule tag such as [above],
 * [below], [train] or [no]. CompareAllIOSVersion is the entry point: it first tries
 * regular-expression matching, then splits the list, strips each entry's tag and hands the entry
 * to the matching private comparer, returning true at the first hit. Most comparers call
 * VersionParser to split both versions into major, minor, release, interim, train and rebuild
 * parts and compare those parts, release numbers as numbers and the rest as strings.
 * CompareIOSVersion and CompareIOSVersionbelow extract the parts themselves, using regexes held in
 * the shared oRegex and oMatch fields.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// VersionComparision class
/// This class is used to compare the version of two cisco router
/// based on the type compare key word
/// The current version of Cisco router should be somewhere so within the range
/// of the key word time
/// </summary>
namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    public class VersionComparision
    {

        /// <summary>
        /// Parts of one parsed version. Each field stays null when its regex finds nothing, except
        /// TrainIdentifier, which becomes an empty string for a version without brackets and
        /// without trailing letters.
        /// </summary>
        public struct IOSStructure
        { 
            public string MajorRelease;
            public string MinorRelease;
            public string ReleaseNumber;
            public string InterimReleaseNumber;
            public string TrainIdentifier;
            public string Rebuild;

        }

        /// <summary>
        /// Scratch state used only by the [above] and [below] comparers, which are instance
        /// methods; each call to them overwrites both fields.
        /// </summary>
        private Regex oRegex;
        private Match oMatch;

        /// <summary>
        /// The IOS version comes with a set of identifiers to differentiate different combinations of the IOS release and platform. The general format takes the form of:

        ///SYSTEM IMAGE NAME - EXAMPLE: cs ent-k9

        /// Major release (11)
        /// Minor release (1)
        /// Maintenance release (recompile of minor release based on several pthes) (2)
        /// Rebuild of maintenance release (2)
        /// Interim Release, train identifier (T, E, I, B etc)(TA)
        /// Release ID (1)
        /// Release number within interim release (4)
        /// </summary>
        /// <param name="version">Current IOS version, i.e 11.1(2)CA, 12.0(24)S2, 12.2(40)SE2, etc.</param>
        /// <returns>VersionStructure</returns>
        public static IOSStructure VersionParser(string version)
        {
            Match oMat;
            Regex oReg;
            IOSStructure sReturnVal;
            
            // Bracketed versions get the full parse, while others such as 12.4T yield only major,
            // minor and train. Traced for 12.2(40)SE2: major 12, minor 2, release 40, interim null
            // because no lowercase letter comes before the closing bracket, train SE, rebuild 2.
            if (version.Contains("("))
            {
                // Major release
                // The major release consists of one or two digits followed by a period
                sReturnVal = new IOSStructure();
                oReg = new Regex(@"[0-9]*[.]");
                oMat = oReg.Match(version);
                if (oMat.Success)
                {
                    // Removes the period from the match, so for 11.1(2)CA the text 11. becomes 11.
                    sReturnVal.MajorRelease = oMat.ToString().Remove(oMat.ToString().IndexOf("."), 1);
                }

                // Minor release
                // The minor release could consist of one, two or maybe more digits, and a period is attached to the first digit
                // If the number is only one bit, the pattern should be modified
                oReg = new Regex(@"[.][0-9]*");
                oMat = oReg.Match(version);
                if (oMat.Success)
                {
                    sReturnVal.MinorRelease = oMat.ToString().Remove(oMat.ToString().IndexOf("."), 1);
                }

                // Release number
                // Interim release number
                oReg = new Regex(@"[(]+[0-9]+");
                oMat = oReg.Match(version);
                if (oMat.Success)
                {
                    // Keeps the digits right after the opening bracket, so (40 becomes 40; a
                    // bracket followed by a non-digit leaves ReleaseNumber null.
                    sReturnVal.ReleaseNumber = oMat.ToString().Remove(oMat.ToString().IndexOf("("), 1);
                }

                // Lowercase letters directly before the closing bracket, as in 12.2(33a) giving a;
                // uppercase letters or digits in that position leave InterimReleaseNumber null.
                oReg = new Regex(@"[a-z]+[)]+");
                oMat = oReg.Match(version);
                if (oMat.Success)
                {
                    sReturnVal.InterimReleaseNumber = oMat.ToString().Remove(oMat.ToString().IndexOf(")"), 1);
                }

                // Train Identifier
                // The train identifier could be 2 or 3 or more capital cases
                oReg = new Regex(@"[)][A-Z/a-z]+");

                // Letters after a closing bracket, with the slash also admitted by the character
                // class; 11.1(2)CA gives CA, and a version that ends at the bracket leaves the
                // train null.
                oMat = oReg.Match(version);
                if (oMat.Success)
                {
                    sReturnVal.TrainIdentifier = oMat.ToString().Remove(oMat.ToString().IndexOf(")"), 1);
                }

                // Rebuild
                // The rebuild often used with the following format:
                // I(2a)
                // The rebuild of maintenance release indicated by the number after the ")"
                oReg = new Regex(@"[0-9]+$");
                // Anchored at the end, so only trailing digits count: 12.2(40)SE2 gives 2, while
                // 12.2(33a) and 11.1(2)CA leave Rebuild null.
                oMat = oReg.Match(version);
                if (oMat.Success)
                {
                    sReturnVal.Rebuild = oMat.ToString();
                }
                return sReturnVal;
            }
            else
            {
                // Versions without a release number in brackets
                sReturnVal = new IOSStructure();
                oReg = new Regex(@"[0-9]*[.]");
                oMat = oReg.Match(version);
                if (oMat.Success)
                {
                    sReturnVal.MajorRelease = oMat.ToString().Remove(oMat.ToString().IndexOf("."), 1);
                }

                oReg = new Regex(@"[.][0-9]*");
                oMat = oReg.Match(version);
                if (oMat.Success)
                {
                    sReturnVal.MinorRelease = oMat.ToString().Remove(oMat.ToString().IndexOf("."), 1);
                }

                oReg = new Regex(@"[A-Za-z]*$");
                // Zero or more letters at the end always matches, so 12.4 gets an empty
                // TrainIdentifier rather than null, and 12.4T gets T; release, interim and rebuild
                // stay null on this path.
                oMat = oReg.Match(version);
                if (oMat.Success)
                {
                    sReturnVal.TrainIdentifier = oMat.ToString();
                }

                return sReturnVal;
            }
        }

        /// <summary>
        /// Compare two IOS version
        /// Returns true if the major release, minor release and train identifier are the same
        /// </summary>
        /// <param name="sVulnerVersion">Vulnerable IOS version</param>
        /// <param name="sCurrentIOSVersion">Current IOS version</param>
        /// <returns>bool value</returns>
        private static bool CompareIOSVersionTrain(string sVulnerVersion, string sCurrentIOSVersion)
        {
            IOSStructure iosVulnerVersion = VersionParser(sVulnerVersion);
            IOSStructure iosCurrentIOSVersion = VersionParser(sCurrentIOSVersion);

            // The parser gives an empty train for a version without brackets and null for a
            // bracketed one without letters. Folding empty into null lets 12.4 and 12.4(3) count
            // as the same train.
            if (iosVulnerVersion.TrainIdentifier == "")
            {
                iosVulnerVersion.TrainIdentifier = null;
            }

            if (iosCurrentIOSVersion.TrainIdentifier == "")
            {
                iosCurrentIOSVersion.TrainIdentifier = null;
            }
            // Release, interim and rebuild are ignored, so any build on the same major, minor and
            // train matches; for example, 12.2(18)SE matches 12.2(40)SE2.
            if ((iosVulnerVersion.MajorRelease == iosCurrentIOSVersion.MajorRelease &&
                iosVulnerVersion.MinorRelease == iosCurrentIOSVersion.MinorRelease &&
                (iosCurrentIOSVersion.TrainIdentifier == iosVulnerVersion.TrainIdentifier)))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Compare two IOS version including the release number
        /// </summary>
        /// <param name="sVulnerVersion"></param>
        /// <param name="sCurrentIOSVersion"></param>
        /// <returns></returns>
        private static bool CompareIOSVersionReleaseID(string sVulnerVersion, string sCurrentIOSVersion)
        {
            IOSStructure iosVulnerVersion = VersionParser(sVulnerVersion);
            IOSStructure iosCurrentIOSVersion = VersionParser(sCurrentIOSVersion);

            // Unlike CompareIOSVersionTrain, trains are not normalised here, so an empty train
            // never equals a null one. Release numbers are compared as text, and interim and
            // rebuild are ignored.
            if ((iosVulnerVersion.MajorRelease == iosCurrentIOSVersion.MajorRelease &&
                iosVulnerVersion.MinorRelease == iosCurrentIOSVersion.MinorRelease &&
                (iosCurrentIOSVersion.TrainIdentifier == iosVulnerVersion.TrainIdentifier) &&
                iosCurrentIOSVersion.ReleaseNumber == iosVulnerVersion.ReleaseNumber))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Return ture if the IOS is in below this release train with the smaller rebuild number or interim number
        /// Return false without match 
        /// This method compare recent train version. Such as
        /// Current Version -- 12.2(18)XY
        /// Vulnerable Version -- 12.2(33a)
        /// Distinct different with the method of CompareIOSVersionBelowThisTrainID()
        /// </summary>
        /// <param name="sVulnerVersion">Vulnerable IOS version</param>
        /// <param name="sCurrentIOSVersion">Current IOS version</param>
        /// <returns>bool value</returns>
        private bool CompareIOSVersionTrainLater(string sVulnerVersion, string sCurrentIOSVersion)
        {
            IOSStructure iosVulnerVersion = VersionParser(sVulnerVersion);
            IOSStructure iosCurrentIOSVersion = VersionParser(sCurrentIOSVersion);

            if ((iosVulnerVersion.MajorRelease == iosCurrentIOSVersion.MajorRelease &&
                iosVulnerVersion.MinorRelease == iosCurrentIOSVersion.MinorRelease &&
                (iosCurrentIOSVersion.TrainIdentifier == iosVulnerVersion.TrainIdentifier)))
            {
                // Release numbers are compared as numbers, a missing one as 0. A vulnerable
                // release below the current one means the current build is later in the train,
                // so 18 against 33 gives true.
                if (Convert.ToInt32(iosVulnerVersion.ReleaseNumber).CompareTo(Convert.ToInt32(iosCurrentIOSVersion.ReleaseNumber)) < 0)
                    return true;
                else if (iosVulnerVersion.ReleaseNumber == iosCurrentIOSVersion.ReleaseNumber)
                {
                    if (iosVulnerVersion.InterimReleaseNumber== iosCurrentIOSVersion.InterimReleaseNumber)
                    {
                        try
                        {
                            // With the same release and interim, the vulnerable rebuild must sort
                            // before the current one. A null vulnerable rebuild throws and the
                            // catch counts it as a match, so vulnerable 12.2(33)SE against current
                            // 12.2(33)SE2 gives true.
                            if ((iosVulnerVersion.Rebuild).CompareTo(iosCurrentIOSVersion.Rebuild) < 0)
                                return true;
                            else
                                return false;
                        }
                        catch
                        {
                            return true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // When the interim letters differ, the result is true if the
                            // vulnerable one sorts first. A null vulnerable interim throws and is
                            // counted as a match, while a null current interim falls through to
                            // false.
                            if ((iosVulnerVersion.InterimReleaseNumber).CompareTo(iosCurrentIOSVersion.InterimReleaseNumber) < 0)
                                return true;
                        }
                        catch
                        {
                            return true;
                        }
                    }
                }
                // Reached when the vulnerable release is above the current one, or when the
                // rebuild or interim check did not decide true.
                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Return ture if the IOS is in below this release train with the smaller rebuild number or interim number
        /// Return false without match 
        /// </summary>
        /// <param name="sVulnerVersion">Vulnerable IOS version</param>
        /// <param name="sCurrentIOSVersion">Current IOS version</param>
        /// <returns>bool value</returns>
        private static bool CompareIOSVersionBelowTrainID(string sVulnerVersion, string sCurrentIOSVersion)
        {
            IOSStructure iosVulnerVersion = VersionParser(sVulnerVersion);
            IOSStructure iosCurrentIOSVersion = VersionParser(sCurrentIOSVersion);

            if ((iosVulnerVersion.MajorRelease == iosCurrentIOSVersion.MajorRelease &&
                iosVulnerVersion.MinorRelease == iosCurrentIOSVersion.MinorRelease &&
                (iosCurrentIOSVersion.TrainIdentifier == iosVulnerVersion.TrainIdentifier)))
            {
                // Decides whether the current version is older than the vulnerable one inside the
                // same train. Equal release numbers fall through to the interim and rebuild
                // checks; otherwise the current version is below when the vulnerable release is
                // above it, so vulnerable 12.2(40)SE against current 12.2(35)SE gives true.
                if (iosCurrentIOSVersion.ReleaseNumber == iosVulnerVersion.ReleaseNumber)
                {
                    if (iosCurrentIOSVersion.InterimReleaseNumber == iosVulnerVersion.InterimReleaseNumber)
                    {
                        try
                        {
                            // A current rebuild that sorts before the vulnerable one means an
                            // earlier build. A null current rebuild throws and is counted as a
                            // match, so current 12.2(40)SE against vulnerable 12.2(40)SE2 gives
                            // true.
                            if ((iosCurrentIOSVersion.Rebuild).CompareTo(iosVulnerVersion.Rebuild) < 0)
                                return true;
                        }
                        catch
                        {
                            return true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // A null current interim throws and, as in the rebuild branch above,
                            // counts as an earlier build.
                            if ((iosCurrentIOSVersion.InterimReleaseNumber).CompareTo(iosVulnerVersion.InterimReleaseNumber) < 0)
                                return true;
                        }
                        catch
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Compared as numbers, a missing release as 0, so a null current release
                        // counts as below.
                        if (Convert.ToInt32(iosVulnerVersion.ReleaseNumber).CompareTo(Convert.ToInt32(iosCurrentIOSVersion.ReleaseNumber)) > 0)
                            return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Return ture if the IOS is in below this release train with the smaller rebuild number or interim number
        /// Return false without match 
        /// The major, minor, train and release number have to be the same
        /// </summary>
        /// <param name="sVulnerVersion">Vulnerable IOS version</param>
        /// <param name="sCurrentIOSVersion">Current IOS version</param>
        /// <returns>bool value</returns>
        private static bool CompareIOSVersionBelowthisTrainID(string sVulnerVersion, string sCurrentIOSVersion)
        {
            IOSStructure iosVulnerVersion = VersionParser(sVulnerVersion);
            IOSStructure iosCurrentIOSVersion = VersionParser(sCurrentIOSVersion);

            // Major, minor, train and release must all be equal before interim or rebuild can
            // decide. So current 12.2(35)SE against vulnerable 12.2(40)SE is not a match here,
            // unlike in CompareIOSVersionBelowTrainID.
            if ((iosVulnerVersion.MajorRelease == iosCurrentIOSVersion.MajorRelease &&
                iosVulnerVersion.MinorRelease == iosCurrentIOSVersion.MinorRelease &&
                (iosCurrentIOSVersion.TrainIdentifier == iosVulnerVersion.TrainIdentifier))&&
                iosCurrentIOSVersion.ReleaseNumber == iosVulnerVersion.ReleaseNumber )
            {
                // With equal interims, the current rebuild must sort before the vulnerable one;
                // otherwise the current interim must sort first. In both branches a null current
                // value throws and the catch returns true.
                if (iosCurrentIOSVersion.InterimReleaseNumber == iosVulnerVersion.InterimReleaseNumber)
                {
                    try
                    {
                        if ((iosCurrentIOSVersion.Rebuild).CompareTo(iosVulnerVersion.Rebuild) < 0)
                            return true;
                    }
                    catch
                    {
                        return true;
                    }
                }
                else
                {
                    try
                    {
                        if ((iosCurrentIOSVersion.InterimReleaseNumber).CompareTo(iosVulnerVersion.InterimReleaseNumber) < 0)
                            return true;
                    }
                    catch
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Compare two given Sring
        /// </summary>
        /// <param name="sVulnerVersion"></param>
        /// <param name="sCurrentIOSVersion"></param>
        /// <returns></returns>
        private bool CompareIOSVersionbelow(string sVulnerVersion, string sCurrentIOSVersion)
        {
            sCurrentIOSVersion = sCurrentIOSVersion.Trim();

            string[] sMajorMinorRelease = new string[2];

            
            // The middle period is not escaped, so it matches any single character; the pattern
            // takes leading digits, one character and the following digits, and 12.2(40)SE gives
            // 12.2.
            oRegex = new Regex(@"[0-9]*.[0-9]*");
            oMatch = oRegex.Match(sVulnerVersion);
            if (oMatch.Success)
            {
                Console.WriteLine(oMatch.ToString());
                sMajorMinorRelease[0] = oMatch.ToString();
            }

            oMatch = oRegex.Match(sCurrentIOSVersion);
            if (oMatch.Success)
            {
                Console.WriteLine(oMatch.ToString());
                sMajorMinorRelease[1] = oMatch.ToString();
            }

            // The major.minor texts are compared as strings and give true only when the current
            // text sorts before the vulnerable one, as with current 12.2 against vulnerable 12.4.
            // Equal texts give false, and the rest of the version is never consulted.
            if (sMajorMinorRelease[1].CompareTo(sMajorMinorRelease[0]) < 0)
            {
                return true;
            }
            else if (sMajorMinorRelease[1].CompareTo(sMajorMinorRelease[0]) > 0)
            {
                return false;
            }

            return false;

        }

        /// <summary>
        /// Compare two given Sring
        /// </summary>
        /// <param name="sVulnerVersion"></param>
        /// <param name="sCurrentIOSVersion"></param>
        /// <returns></returns>
        private bool CompareIOSVersion(string sVulnerVersion, string sCurrentIOSVersion)
        {
            // Returns true when the current version is at or above the vulnerable one, walking
            // major.minor, release number, interim letters, train and build digits in that order;
            // the first part that differs decides. At each level, a part present only in the
            // current version counts as above, and one present only in the vulnerable version
            // counts as below.
            sCurrentIOSVersion = sCurrentIOSVersion.Trim();

            string sTempCommonVul;
            string[] sMajorMinorRelease = new string[2];
            string[] sMaintenanceRelease = new string[2];
            string[] iosIntermediaryLabel = new string[2];
            string[] iosBuildNumber = new string[2];
            string[] releaseNumberToCompare = new string[2];

            // 11.[1](2)
            oRegex = new Regex(@"[0-9]*.[0-9]*");

            // Uses the same any-character pattern as CompareIOSVersionbelow, so 12.2(25)SE gives
            // 12.2.
            oMatch = oRegex.Match(sVulnerVersion);
            if (oMatch.Success)
            {
                Console.WriteLine(oMatch.ToString());
                sMajorMinorRelease[0] = oMatch.ToString();
            }

            oMatch = oRegex.Match(sCurrentIOSVersion);
            if (oMatch.Success)
            {
                Console.WriteLine(oMatch.ToString());
                sMajorMinorRelease[1] = oMatch.ToString();
            }

            // 11.1[(2)]
            if (sMajorMinorRelease[1].CompareTo(sMajorMinorRelease[0]) < 0)
            {
                return false;
            }
            else if (sMajorMinorRelease[1].CompareTo(sMajorMinorRelease[0]) > 0)
            {
                return true;
            }
            else
            {
                // 11.1([(2)]) 
                // The release ID should be the integer
                oRegex = new Regex(@"[(]+[0-9]+");
                oMatch = oRegex.Match(sVulnerVersion);
                if (oMatch.Success)
                {
                    // Takes the bracketed digits without the bracket, so 12.2(25)SE gives 25; the
                    // value is left null when the text has no bracketed number.
                    sMaintenanceRelease[0] = oMatch.ToString().Remove(oMatch.ToString().IndexOf("("), 1);
                    Console.WriteLine(oMatch.ToString());
                }

                oMatch = oRegex.Match(sCurrentIOSVersion);
                if (oMatch.Success)
                {
                    sMaintenanceRelease[1] = oMatch.ToString().Remove(oMatch.ToString().IndexOf("("), 1);
                    Console.WriteLine(oMatch.ToString());
                }

                // The current version has a release number and the vulnerable entry has none, so
                // current 12.4(3) against vulnerable 12.4 counts as above.
                if (sMaintenanceRelease[0] == null
                    && sMaintenanceRelease[1] != null)
                {
                    return true;
                }
                else if (sMaintenanceRelease[1] == null
                    && sMaintenanceRelease[0] != null)
                {
                    return false;
                }
                else
                {
                    // If both are null or both are equal, the check falls through to the interim
                    // letters. Otherwise release numbers are compared as numbers, so current 25
                    // against vulnerable 9 gives true.
                    if (sMaintenanceRelease[1] != null)
                    {
                        if (Convert.ToInt32(sMaintenanceRelease[1]).CompareTo(Convert.ToInt32(sMaintenanceRelease[0])) < 0)
                        {
                            return false;
                        }
                        else if (Convert.ToInt32(sMaintenanceRelease[1]).CompareTo(Convert.ToInt32(sMaintenanceRelease[0])) > 0)
                        {
                            return true;
                        }
                    }

                    //Once two value is the real interresting interim release labels - Train Identifier
                    //The identifier letters for the first release in an interim release 
                    // 11.1([)A])
                    oRegex = new Regex(@"[a-z]+[)]+");
                    oMatch = oRegex.Match(sVulnerVersion);
                    if (oMatch.Success)
                    {
                        Console.WriteLine(oMatch.ToString());
                        iosIntermediaryLabel[0] = oMatch.ToString().Remove(oMatch.ToString().IndexOf(")"), 1);
                    }

                    oMatch = oRegex.Match(sCurrentIOSVersion);
                    if (oMatch.Success)
                    {
                        Console.WriteLine(oMatch.ToString());
                        iosIntermediaryLabel[1] = oMatch.ToString().Remove(oMatch.ToString().IndexOf(")"), 1);
                    }

                    // Applies the same present-or-absent rule to the lowercase letters before the
                    // closing bracket, so current 12.2(33a) against vulnerable 12.2(33) counts as
                    // above.
                    if (iosIntermediaryLabel[0] == null
                     && iosIntermediaryLabel[1] != null)
                    {
                        return true;
                    }
                    else if (iosIntermediaryLabel[1] == null
                        && iosIntermediaryLabel[0] != null)
                    {
                        return false;
                    }
                    else
                    {
                        if (iosIntermediaryLabel[1] != null)
                        {
                            if (iosIntermediaryLabel[1].CompareTo(iosIntermediaryLabel[0]) < 0)
                            {
                                return false;
                            }
                            else if (iosIntermediaryLabel[1].CompareTo(iosIntermediaryLabel[0]) > 0)
                            {
                                return true;
                            }
                        }

                        // 11.1([)A]) - Train Identifier
                        // The architecture
                        // Code train for IOS releases
                        // The identifier letters for the first release in an interim release
                        oRegex = new Regex(@"[)][A-Z/a-z]+");
                        // Takes the train letters after the bracket. The comparison is textual,
                        // and equal or both-absent trains fall through to the build digits.
                        oMatch = oRegex.Match(sVulnerVersion);
                        if (oMatch.Success)
                        {
                            releaseNumberToCompare[0] = oMatch.ToString().Remove(oMatch.ToString().IndexOf(")"), 1);
                            Console.WriteLine(oMatch.ToString());
                        }

                        oMatch = oRegex.Match(sCurrentIOSVersion);
                        if (oMatch.Success)
                        {
                            releaseNumberToCompare[1] = oMatch.ToString().Remove(oMatch.ToString().IndexOf(")"), 1);
                            Console.WriteLine(oMatch.ToString());
                        }

                        if (releaseNumberToCompare[0] == null
                            && releaseNumberToCompare[1] != null)
                        {
                            return true;
                        }
                        else if (releaseNumberToCompare[1] == null
                            && releaseNumberToCompare[0] != null)
                        {
                            return false;
                        }
                        else
                        {
                            if (releaseNumberToCompare[1] != null)
                            {
                                if (releaseNumberToCompare[1].CompareTo(releaseNumberToCompare[0]) < 0)
                                {
                                    return false;
                                }
                                else if (releaseNumberToCompare[1].CompareTo(releaseNumberToCompare[0]) > 0)
                                {
                                    return true;
                                }
                            }

                            // build identifier
                            // numeral - release number
                            oRegex = new Regex(@"[)][A-Z/a-z]+[0-9]+");
                            // The build digits are what remains of the )letters+digits match after
                            // its )letters prefix is removed, so 12.2(40)SE1 gives 1.
                            oMatch = oRegex.Match(sVulnerVersion);
                            if (oMatch.Success)
                            {
                                sTempCommonVul = oMatch.ToString();

                                oRegex = new Regex(@"[)][A-Z/a-z]+");
                                oMatch = oRegex.Match(sVulnerVersion);
                                if (oMatch.Success)
                                {
                                    iosBuildNumber[0] = oMatch.ToString();
                                    iosBuildNumber[0] = sTempCommonVul.Remove(sTempCommonVul.IndexOf(oMatch.ToString()), oMatch.Length);
                                    
                                }
                                Console.WriteLine(iosBuildNumber[0]);
                            }

                            // For the current version, the prefix to remove is taken from the
                            // vulnerable text. Trains are equal by this point, and a current match
                            // needs a train, so that prefix also occurs here: current ")SE2" minus
                            // ")SE" gives 2.
                            oRegex = new Regex(@"[)][A-Z/a-z]+[0-9]+");
                            oMatch = oRegex.Match(sCurrentIOSVersion);
                            if (oMatch.Success)
                            {
                                sTempCommonVul = oMatch.ToString();

                                oRegex = new Regex(@"[)][A-Z/a-z]*");
                                oMatch = oRegex.Match(sVulnerVersion);
                                if (oMatch.Success)
                                {

                                    iosBuildNumber[1] = oMatch.ToString();
                                    iosBuildNumber[1] = sTempCommonVul.Remove(sTempCommonVul.IndexOf(oMatch.ToString()), oMatch.Length);

                                }
                                Console.WriteLine(oMatch.ToString());
                            }
                            // Build digits follow the same present-or-absent rule, so current
                            // 12.2(40)SE2 against vulnerable 12.2(40)SE counts as above.
                            if (iosBuildNumber[0] == null
                             && iosBuildNumber[1] != null)
                            {
                                return true;
                            }
                            else if (iosBuildNumber[1] == null
                                && iosBuildNumber[0] != null)
                            {
                                return false;
                            }
                            else
                            {
                                if (iosBuildNumber[1] != null)
                                {
                                    if (iosBuildNumber[1].CompareTo(iosBuildNumber[0]) < 0)
                                    {
                                        return false;
                                    }
                                    else if (iosBuildNumber[1].CompareTo(iosBuildNumber[0]) > 0)
                                    {
                                        return true;
                                    }
                                }

                                // Reached when every part is equal or absent on both sides, so an
                                // identical version such as 12.2(40)SE2 against itself counts as
                                // at or above.
                                return true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compare two given sring
        /// </summary>
        /// <param name="sVulnerVersion"></param>
        /// <param name="sCurrentIOSVersion"></param>
        /// <returns></returns>
        private bool CompareIOSVersionnew(string sVulnerVersion, string sCurrentIOSVersion)
        {
            sVulnerVersion = sVulnerVersion.Trim();
            sCurrentIOSVersion = sCurrentIOSVersion.Trim();

            // Only an exact match after trimming both sides returns true, and every ordering
            // branch gives false, so a [this] entry means exactly this version.
            if (sVulnerVersion.CompareTo(sCurrentIOSVersion) == 0)
            {
                return true;
            }
            else if (sVulnerVersion.CompareTo(sCurrentIOSVersion) < 0)
            {
                return false;
            }
            else if (sVulnerVersion.CompareTo(sCurrentIOSVersion) > 0)
            {
                return false;
            }
            else
                return false;
        }
        #region "New Method"
        /// <summary>
        /// This method is used to compare the different IOS version
        /// The version string will be parsed to a series of versions
        /// </summary>
        /// <param name="sAllVersionFromDB"></param>
        /// <param name="sCurrentIOSVersion"></param>
        /// <returns></returns>
        public bool CompareAllIOSVersion(string sAllVersionFromDB, string sCurrentIOSVersion)
        {
            // Newlines are removed before splitting, so a list spread over several lines still
            // splits on commas. Entries are not trimmed here; each branch trims after it strips
            // its tag.
            string sAllVersion = sAllVersionFromDB.Replace("\n", "").Trim();
            
            string[] sAffectVersion = sAllVersion.Split(new char[] { ',' });
            // For lists under 100 entries, the raw text, newlines included, is first tried as one
            // regular expression that must match the whole current version. Text that is not a
            // valid pattern is left to the entries below.
            if (sAffectVersion.Length < 100)
            {
                try
                {
                    Regex oRegex = new Regex("^(?:" + sAllVersionFromDB + ")$");
                    if (oRegex.IsMatch(sCurrentIOSVersion))
                    {
                        return true;
                    }
                }
                catch (ArgumentException)
                {
                }
            }
            
            bool sTempFlag = false;
            int i = 0;
            try
            {
                // Tags are found by substring in a fixed order, so a longer tag must be tested
                // before any shorter tag it contains: belowtrainID and belowthistrainID before
                // below, belowthistrainID before this, and train_later before train.
                for (i = 0; i < sAffectVersion.Length; i++)
                {
                    if (sAffectVersion[i].Trim() == "all")
                    {
                        return true;
                    }
                    //利用正则表达式匹配
                    if (sAffectVersion.Length > 100)
                    {
                        //利用正则表达式的匹配
                        Regex oRegex = new Regex(sAffectVersion[i].ToString());
                        // Only lists of more than 100 entries take this path, where each entry is
                        // its own pattern instead of being read for tags; a list of exactly 100
                        // takes neither regex path. The emptiness check stops a blank entry, which
                        // as a pattern matches anything, from returning true.
                        if (oRegex.IsMatch(sCurrentIOSVersion) && sAffectVersion[i].ToString().Trim() != "")
                        {
                            return true;
                        }
                    }


                    else if (sAffectVersion[i].IndexOf("above") != -1)
                    {
                        // Remove cuts from the tag to the end of the entry. An entry that holds
                        // the word but not the exact bracketed tag makes LastIndexOf return -1, so
                        // Remove throws and the handler below reports that entry.
                        sAffectVersion[i] = sAffectVersion[i].Remove(sAffectVersion[i].LastIndexOf("[above]"));
                        sTempFlag = CompareIOSVersion(sAffectVersion[i].Trim(), sCurrentIOSVersion.Trim());
                        if (sTempFlag)
                            return true;
                    }


                    else if (sAffectVersion[i].IndexOf("no") != -1)
                    {
                        // A [no] entry acts as a veto: when it contains the current version's
                        // major.minor, such as 12.2 from 12.2(40)SE, the method returns false at
                        // once and later entries are never checked.
                        sAffectVersion[i] = sAffectVersion[i].Remove(sAffectVersion[i].LastIndexOf("[no]"));
                        string sTempTrainId = sCurrentIOSVersion.Split('(')[0];
                        if (sAffectVersion[i].IndexOf(sTempTrainId) != -1)
                        {
                            return false;
                        }
                    }
                    else if (sAffectVersion[i].IndexOf("belowtrainID") != -1)
                    {
                        sAffectVersion[i] = sAffectVersion[i].Remove(sAffectVersion[i].LastIndexOf("[belowtrainID]"));
                        sTempFlag = CompareIOSVersionBelowTrainID(sAffectVersion[i].Trim(), sCurrentIOSVersion.Trim());
                        if (sTempFlag)
                            return true;
                    }
                    else if (sAffectVersion[i].IndexOf("belowthistrainID") != -1)
                    {
                        sAffectVersion[i] = sAffectVersion[i].Remove(sAffectVersion[i].LastIndexOf("[belowthistrainID]"));
                        sTempFlag = CompareIOSVersionBelowthisTrainID(sAffectVersion[i].Trim(), sCurrentIOSVersion.Trim());
                        if (sTempFlag)
                            return true;
                    }
                    else if (sAffectVersion[i].IndexOf("train_later") != -1)
                    {
                        sAffectVersion[i] = sAffectVersion[i].Remove(sAffectVersion[i].LastIndexOf("[train_later]"));
                        sTempFlag = CompareIOSVersionTrainLater(sAffectVersion[i].Trim(), sCurrentIOSVersion.Trim());
                        if (sTempFlag)
                            return true;
                    }
                    else if (sAffectVersion[i].IndexOf("below") != -1)
                    {
                        sAffectVersion[i] = sAffectVersion[i].Remove(sAffectVersion[i].LastIndexOf("[below]"));
                        sTempFlag = CompareIOSVersionbelow(sAffectVersion[i].Trim(), sCurrentIOSVersion.Trim());
                        if (sTempFlag)
                            return true;
                    }
                    else if (sAffectVersion[i].IndexOf("this") != -1)
                    {
                        sAffectVersion[i] = sAffectVersion[i].Remove(sAffectVersion[i].LastIndexOf("[this]"));
                        sTempFlag = CompareIOSVersionnew(sAffectVersion[i].Trim(), sCurrentIOSVersion.Trim());
                        if (sTempFlag)
                            return true;
                    }
                    else if (sAffectVersion[i].IndexOf("train") != -1)
                    {
                        sAffectVersion[i] = sAffectVersion[i].Remove(sAffectVersion[i].LastIndexOf("[train]"));
                        sTempFlag = CompareIOSVersionTrain(sAffectVersion[i].Trim(), sCurrentIOSVersion.Trim());
                        if (sTempFlag)
                            return true;
                    }
                    else
                    {
                        // An untagged entry matches only when it equals the trimmed current
                        // version exactly.
                        if (sCurrentIOSVersion.ToString().Trim() == sAffectVersion[i].Trim())
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Rewraps any failure with the text of the entry being checked; only the original
                // message is carried over.
                Exception oEx = new Exception("Error in version " + sAffectVersion[i] + ". " + ex.Message);
                throw oEx;
            }

            // No entry matched and no [no] veto fired.
            return false;
        }

        #endregion
    }
}
