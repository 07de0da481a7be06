namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    /// <summary>
    /// The verdict of one check: whether the vulnerability exists, the text that shows it, and the
    /// device it was checked on.
    /// </summary>
    public class VulnerInfor
    {
        public bool pbIsVulnExist = false;
        public string psVulnText = "";
        public RouterInfo VIRouterInfo;
    }
}
