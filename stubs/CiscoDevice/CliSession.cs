/*
 * Part of the Cisco device stand-in (see Program.cs): one terminal session's IOS command line, the
 * same over Telnet and SSH. Lines typed by the client come in, and the device's answer to all of
 * them goes back as one piece of text.
 */
using System;
using System.Text;

namespace CiscoDevice
{
    internal sealed class CliSession
    {
        private enum Mode { Username, Password, User, EnablePassword, Enabled, Closed }

        private readonly Device moDevice;
        private Mode meMode;
        private string msUser = "";
        private int miTries = 0;
        private bool mbLastWasCR = false;
        private readonly StringBuilder msbLine = new StringBuilder();

        /// <summary>
        /// A session that still has to log in (Telnet), or one that starts at the user prompt
        /// because the SSH layer has authenticated it.
        /// </summary>
        public CliSession(Device oDevice, bool bLoggedIn)
        {
            moDevice = oDevice;
            if (bLoggedIn)
                meMode = Mode.User;
            else
                meMode = string.IsNullOrEmpty(oDevice.User) ? Mode.Password : Mode.Username;
        }

        public bool IsClosed
        {
            get { return meMode == Mode.Closed; }
        }

        /// <summary>
        /// What the device shows when the session starts.
        /// </summary>
        public string Greeting()
        {
            if (meMode == Mode.User)
                return "\r\n" + Prompt();
            return "\r\n\r\nUser Access Verification\r\n\r\n" + Prompt();
        }

        /// <summary>
        /// Takes the client's keystrokes; each complete line is echoed (passwords are not) and
        /// answered. Returns all that the device sends back.
        /// </summary>
        public string Input(string sText)
        {
            StringBuilder sbOutput = new StringBuilder();
            foreach (char c in sText)
            {
                if (meMode == Mode.Closed)
                    break;
                if ((c == '\n' || c == '\0') && mbLastWasCR)
                {
                    mbLastWasCR = false;
                    continue;
                }
                mbLastWasCR = c == '\r';
                if (c == '\r' || c == '\n')
                {
                    string sLine = msbLine.ToString();
                    msbLine.Clear();
                    bool bSecret = meMode == Mode.Password || meMode == Mode.EnablePassword;
                    sbOutput.Append(bSecret ? "\r\n" : sLine + "\r\n");
                    sbOutput.Append(Line(sLine.Trim()));
                }
                else
                {
                    msbLine.Append(c);
                }
            }
            return sbOutput.ToString();
        }

        private string Prompt()
        {
            switch (meMode)
            {
                case Mode.Username: return "Username: ";
                case Mode.Password:
                case Mode.EnablePassword: return "Password: ";
                case Mode.Enabled: return moDevice.Hostname + "#";
                default: return moDevice.Hostname + ">";
            }
        }

        private string Line(string sLine)
        {
            switch (meMode)
            {
                case Mode.Username:
                    msUser = sLine;
                    meMode = Mode.Password;
                    return Prompt();
                case Mode.Password:
                    return Login(sLine);
                case Mode.EnablePassword:
                    if (sLine == moDevice.EnablePassword)
                    {
                        meMode = Mode.Enabled;
                        return Prompt();
                    }
                    meMode = Mode.User;
                    return "% Bad secrets\r\n\r\n" + Prompt();
            }
            string sCommand = sLine.ToLowerInvariant();
            moDevice.Log(sLine);
            if (sCommand == "")
                return Prompt();
            if (sCommand == "exit" || sCommand == "logout" || sCommand == "quit")
            {
                meMode = Mode.Closed;
                return "";
            }
            if (sCommand == "enable")
            {
                if (meMode == Mode.Enabled)
                    return Prompt();
                meMode = Mode.EnablePassword;
                return Prompt();
            }
            string sOutput = moDevice.CommandOutput(sCommand);
            if (sOutput == null)
                return "% Invalid input detected at '^' marker.\r\n\r\n" + Prompt();
            return sOutput + "\r\n" + Prompt();
        }

        /// <summary>
        /// Checks the login. With a user name a wrong login answers "% Login invalid"; with the
        /// line password alone the device asks again and says "% Bad passwords" at the end. The
        /// third wrong try closes the session.
        /// </summary>
        private string Login(string sPassword)
        {
            bool bWithUser = !string.IsNullOrEmpty(moDevice.User);
            if ((!bWithUser || msUser == moDevice.User) && sPassword == moDevice.Password)
            {
                meMode = Mode.User;
                moDevice.Log("login " + (bWithUser ? msUser : "(line password)"));
                return "\r\n" + Prompt();
            }
            miTries++;
            if (miTries >= 3)
            {
                meMode = Mode.Closed;
                return bWithUser ? "% Login invalid\r\n" : "% Bad passwords\r\n";
            }
            if (!bWithUser)
                return Prompt();
            meMode = Mode.Username;
            return "% Login invalid\r\n\r\n" + Prompt();
        }
    }
}
