/*
 * Defines read-only DNS data holders: an abstract base that stores a record type and a TTL, A and
 * CNAME records that pass their fixed type to it, and a cache entry that pairs a server response
 * with the time it was added. All values are set once by constructors and are only read
 * afterwards.
 */
using System;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    /// <summary>
    /// Base class for all DNS records types.
    /// </summary>
    [Serializable]
    public abstract class DnsRecordBase
    {
        /// <summary>
        /// The only constructor overwrites both initial values, so the A type and the -1 TTL set
        /// here are never observed.
        /// </summary>
        private QTYPE m_Type = QTYPE.A;
        private int m_TTL = -1;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="recordType">DNS record type.</param>
        public DnsRecordBase(QTYPE recordType, int ttl)
        {
            m_Type = recordType;
            m_TTL = ttl;
        }

        /// <summary>
        /// Gets DNS record type.
        /// </summary>
        public QTYPE RecordType
        {
            get
            {
                return m_Type;
            }
        }

        /// <summary>
        /// Gets record TTL value.
        /// </summary>
        public int TTL
        {
            get
            {
                return m_TTL;
            }
        }
    }

    /// <summary>
    /// A record.
    /// </summary>
    [Serializable]
    public class A_Record : DnsRecordBase
    {
        /// <summary>
        /// The constructor replaces this default with the given string as is, so a null argument
        /// yields a null IP.
        /// </summary>
        private string m_IP = "";

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="IP">IP address.</param>
        public A_Record(string IP, int ttl): base(QTYPE.A,ttl)
        {
            m_IP = IP;
        }

        /// <summary>
        /// Gets IP address.
        /// </summary>
        public string IP
        {
            get
            {
                return m_IP;
            }
        }
    }

    /// <summary>
    /// CNAME(alias) record.
    /// </summary>
    [Serializable]
    public class CNAME_Record : DnsRecordBase
    {
        private string m_Alias = "";

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="alias"></param>
        public CNAME_Record(string alias, int ttl)
            : base(QTYPE.CNAME, ttl)
        {
            // Stored unchanged; a null alias stays null.
            m_Alias = alias;
        }

       /// <summary>
        /// Gets domain alias name.
        /// </summary>
        public string Alias
        {
            get
            {
                return m_Alias;
            }
        }
    }

    #region struct DnsCacheEntry

    /// <summary>
    /// Represents DNS cache entry.
    /// </summary>
    [Serializable]
    internal struct DnsCacheEntry
    {
        /// <summary>
        /// Because this is a struct, default(DnsCacheEntry) or an unfilled array slot has a null
        /// response and a DateTime.MinValue time.
        /// </summary>
        private DnsServerResponse m_pResponse;
        private DateTime m_Time;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="answers">DNS server response.</param>
        /// <param name="addTime">Time.</param>
        public DnsCacheEntry(DnsServerResponse answers, DateTime addTime)
        {
            m_pResponse = answers;
            // The time is stored exactly as given; no age or expiry is computed here, so callers
            // judge staleness from Time.
            m_Time = addTime;
        }

        /// <summary>
        /// Gets DNS server response.
        /// </summary>
        public DnsServerResponse Answers
        {
            get
            {
                return m_pResponse;
            }
        }

        /// <summary>
        /// Gets cache entry add time.
        /// </summary>
        public DateTime Time
        {
            get
            {
                return m_Time;
            }
        }
    }

    #endregion
}
