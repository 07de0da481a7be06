/*
 * Stand-in for a Cisco router, switch or firewall, which is not rebuilt here: a console program
 * that listens on 127.0.0.1 over Telnet and SSH (SSH through the NuGet package
 * Microsoft.DevTunnels.Ssh.Tcp), offers the IOS login and enable dialogue, and answers each command
 * with a text file of its data folder. Example:
 *   dotnet run --project stubs/CiscoDevice -- --telnet 2323 --ssh 2222 --data stubs/CiscoDevice/ios
 *       --hostname Router --user admin --password cisco --enable secret [--keys authorized_keys]
 */
using System;
using System.Threading;

namespace CiscoDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Device oDevice = new Device();
            int iTelnetPort = 0, iSshPort = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string sValue = args[i + 1];
                switch (args[i])
                {
                    case "--telnet": iTelnetPort = int.Parse(sValue); break;
                    case "--ssh": iSshPort = int.Parse(sValue); break;
                    case "--data": oDevice.DataFolder = sValue; break;
                    case "--hostname": oDevice.Hostname = sValue; break;
                    case "--user": oDevice.User = sValue; break;
                    case "--password": oDevice.Password = sValue; break;
                    case "--enable": oDevice.EnablePassword = sValue; break;
                    case "--keys": oDevice.AuthorizedKeysFile = sValue; break;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 2;
                }
            }
            if (iTelnetPort == 0 && iSshPort == 0)
            {
                Console.Error.WriteLine("usage: --telnet PORT and/or --ssh PORT, --data FOLDER, --hostname, --user, --password, --enable, --keys FILE");
                return 2;
            }
            if (iTelnetPort != 0)
                Console.WriteLine("Telnet on 127.0.0.1:" + oDevice.StartTelnet(iTelnetPort));
            if (iSshPort != 0)
            {
                oDevice.StartSsh(iSshPort);
                Console.WriteLine("SSH on 127.0.0.1:" + iSshPort);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
