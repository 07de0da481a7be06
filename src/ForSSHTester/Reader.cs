using SSLib.SSHC;

namespace WelnoRel.SAMS.CABusinessLogicLayer.ForSSHTester
{
    /// <summary>
    /// The SSH tester's receiver: CAHelper's Reader, which already has every callback, bound to an
    /// SSLib connection and its shell channel.
    /// </summary>
    internal class Reader : CABusinessLogicLayer.Reader, ISSHConnectionEventReceiver, ISSHChannelEventReceiver
    {
        public new SSHConnection _conn;
        public SSHChannel _pf;
    }
}
