namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    /// <summary>
    /// DNS query and record types, with their RFC 1035 values.
    /// </summary>
    public enum QTYPE
    {
        A = 1,
        CNAME = 5
    }

    /// <summary>
    /// A DNS server's response as the cache keeps it.
    /// </summary>
    public class DnsServerResponse
    {
    }
}
