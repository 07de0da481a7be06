/*
 * One BER-encoded SNMP value (X.690): a SEQUENCE of further values, or a leaf such as an INTEGER,
 * OCTET STRING, NULL, OBJECT IDENTIFIER or one of the SNMP application types. ManagerSession builds
 * requests from these and decodes the agent's replies into them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    /// <summary>
    /// A value is either a leaf holding content bytes or a constructed value holding items; each
    /// constructor sets only one of mbContent and moItems, and Encode and Value each use the one
    /// that is set.
    /// </summary>
    public class Universal
    {
        internal const byte INTEGER = 0x02, OCTETSTRING = 0x04, NULL = 0x05, OID = 0x06, SEQUENCE = 0x30;
        internal const byte IPADDRESS = 0x40, COUNTER = 0x41, GAUGE = 0x42, TIMETICKS = 0x43, COUNTER64 = 0x46;
        /// <summary>
        /// Context-specific tags SNMPv2 uses in a reply binding for a missing object, a missing
        /// instance or the end of the MIB view.
        /// </summary>
        internal const byte NOSUCHOBJECT = 0x80, NOSUCHINSTANCE = 0x81, ENDOFMIBVIEW = 0x82;

        internal byte mbType;
        private byte[] mbContent;
        private Universal[] moItems;

        internal Universal(byte bType, byte[] bContent)
        {
            mbType = bType;
            mbContent = bContent;
        }

        /// <summary>
        /// A constructed value (SEQUENCE or a PDU) holding the given elements.
        /// </summary>
        internal Universal(byte bType, Universal[] oItems)
        {
            mbType = bType;
            moItems = oItems;
        }

        internal Universal(long lValue) : this(INTEGER, EncodeInteger(lValue)) { }

        internal Universal(string sValue) : this(OCTETSTRING, Encoding.ASCII.GetBytes(sValue)) { }

        internal Universal(uint[] oid) : this(OID, EncodeOid(oid)) { }

        /// <summary>
        /// Only constructed values have items; on a leaf moItems is null and indexing throws.
        /// </summary>
        public Universal this[int index]
        {
            get { return moItems[index]; }
        }

        internal int Count
        {
            get { return moItems == null ? 0 : moItems.Length; }
        }

        /// <summary>
        /// The decoded value: uint[] for an OID, string for an OCTET STRING or IpAddress, long for an
        /// INTEGER, uint for Counter, Gauge and TimeTicks, ulong for Counter64, null for NULL and for
        /// the SNMPv2 exceptions.
        /// </summary>
        public object Value
        {
            get
            {
                switch (mbType)
                {
                    case INTEGER:
                        // Bit 7 of the first byte gives the sign, so the value starts at -1:
                        // content FF 7F gives -1, then (-1 << 8) | 0x7F = -129. Empty content
                        // gives 0.
                        long lValue = (mbContent.Length > 0 && (mbContent[0] & 0x80) != 0) ? -1 : 0;
                        foreach (byte b in mbContent) lValue = (lValue << 8) | b;
                        return lValue;
                    case OCTETSTRING:
                        return Encoding.ASCII.GetString(mbContent);
                    case IPADDRESS:
                        return new IPAddress(mbContent).ToString();
                    case COUNTER:
                    case GAUGE:
                    case TIMETICKS:
                        // A leading 00, present when the top bit of a 32-bit value is set, adds
                        // nothing, so the five bytes 00 FF FF FF FF give 4294967295.
                        return (uint)UnsignedValue();
                    case COUNTER64:
                        return UnsignedValue();
                    case OID:
                        return DecodeOid(mbContent);
                    default:
                        return null;
                }
            }
        }

        public override string ToString()
        {
            object oValue = Value;
            // OIDs print in dotted form, such as 1.3.6.1.2.1.1.1.0.
            if (oValue is uint[])
                return string.Join(".", (uint[])oValue);
            return oValue == null ? "" : oValue.ToString();
        }

        private ulong UnsignedValue()
        {
            ulong lValue = 0;
            foreach (byte b in mbContent) lValue = (lValue << 8) | b;
            return lValue;
        }

        /// <summary>
        /// Constructed values re-encode their items on every call. Lengths below 128 take one byte;
        /// longer ones use the long form with the fewest bytes, e.g. 300 becomes 82 01 2C after
        /// reversing BitConverter's little-endian bytes 2C 01 00 00 and skipping the zeros.
        /// </summary>
        internal byte[] Encode()
        {
            byte[] bContent = mbContent;
            if (moItems != null)
            {
                MemoryStream ms = new MemoryStream();
                foreach (Universal oItem in moItems)
                {
                    byte[] bItem = oItem.Encode();
                    ms.Write(bItem, 0, bItem.Length);
                }
                bContent = ms.ToArray();
            }
            MemoryStream oResult = new MemoryStream();
            oResult.WriteByte(mbType);
            if (bContent.Length < 0x80)
            {
                oResult.WriteByte((byte)bContent.Length);
            }
            else
            {
                byte[] bLength = BitConverter.GetBytes(bContent.Length);
                Array.Reverse(bLength);
                int iSkip = 0;
                while (bLength[iSkip] == 0) iSkip++;
                oResult.WriteByte((byte)(0x80 | (4 - iSkip)));
                oResult.Write(bLength, iSkip, 4 - iSkip);
            }
            oResult.Write(bContent, 0, bContent.Length);
            return oResult.ToArray();
        }

        /// <summary>
        /// Decodes the value that starts at index, and moves index past it.
        /// </summary>
        internal static Universal Decode(byte[] bData, ref int index)
        {
            byte bType = bData[index++];
            int iLength = bData[index++];
            // Long form: the low seven bits count the length bytes that follow, read big-endian.
            if ((iLength & 0x80) != 0)
            {
                int iBytes = iLength & 0x7f;
                iLength = 0;
                for (int i = 0; i < iBytes; i++) iLength = (iLength << 8) | bData[index++];
            }
            // Checked before copying or recursing, so a length beyond the packet throws instead of
            // reading past its end.
            if (index + iLength > bData.Length)
                throw new InvalidDataException("BER value runs past the end of the packet");
            // Bit 0x20 marks a constructed value, set for SEQUENCE 0x30 and the PDU tags 0xA0 to
            // 0xA2, whose items are decoded until the declared end.
            if ((bType & 0x20) != 0)
            {
                List<Universal> oItems = new List<Universal>();
                int iEnd = index + iLength;
                while (index < iEnd) oItems.Add(Decode(bData, ref index));
                return new Universal(bType, oItems.ToArray());
            }
            byte[] bContent = new byte[iLength];
            Array.Copy(bData, index, bContent, 0, iLength);
            index += iLength;
            return new Universal(bType, bContent);
        }

        /// <summary>
        /// Writes big-endian two's complement with the fewest bytes: it stops once the rest is 0
        /// with bit 7 of the first byte clear, or -1 with it set. 128 gives 00 80, -129 gives FF
        /// 7F, 0 gives 00.
        /// </summary>
        private static byte[] EncodeInteger(long lValue)
        {
            List<byte> bBytes = new List<byte>();
            do
            {
                bBytes.Insert(0, (byte)lValue);
                lValue >>= 8;
            } while (!((lValue == 0 && (bBytes[0] & 0x80) == 0) || (lValue == -1 && (bBytes[0] & 0x80) != 0)));
            return bBytes.ToArray();
        }

        private static byte[] EncodeOid(uint[] oid)
        {
            List<byte> bBytes = new List<byte>();
            // The first two arcs share one byte as 40*X+Y, so an OID needs at least two arcs; 1.3
            // gives 43.
            bBytes.Add((byte)(oid[0] * 40 + oid[1]));
            for (int i = 2; i < oid.Length; i++)
            {
                uint uValue = oid[i];
                List<byte> bPart = new List<byte>();
                // Each later arc is written in base 128, most significant group first, with bit 7
                // set on all but the last byte: 300 gives 82 2C.
                bPart.Add((byte)(uValue & 0x7f));
                while ((uValue >>= 7) != 0) bPart.Insert(0, (byte)(0x80 | (uValue & 0x7f)));
                bBytes.AddRange(bPart);
            }
            return bBytes.ToArray();
        }

        private static uint[] DecodeOid(byte[] bContent)
        {
            List<uint> oParts = new List<uint>();
            // The first byte splits back into two arcs by /40 and %40, 43 giving 1 and 3.
            oParts.Add((uint)(bContent[0] / 40));
            oParts.Add((uint)(bContent[0] % 40));
            uint uValue = 0;
            for (int i = 1; i < bContent.Length; i++)
            {
                // Seven bits are added per byte until one with bit 7 clear ends the arc: 82 2C
                // gives (2 << 7) | 44 = 300.
                uValue = (uValue << 7) | (uint)(bContent[i] & 0x7f);
                if ((bContent[i] & 0x80) == 0)
                {
                    oParts.Add(uValue);
                    uValue = 0;
                }
            }
            return oParts.ToArray();
        }
    }
}
