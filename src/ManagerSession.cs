/*
 * An SNMP v2c manager session with one agent over UDP: GetRequest and GetNextRequest PDUs built
 * and read with Universal's BER coding. An agent's error status, an SNMPv2 exception in a reply, or
 * no reply within the time-out throws.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    public class ManagerSession
    {
        private const byte GETREQUEST = 0xA0, GETNEXTREQUEST = 0xA1, RESPONSE = 0xA2;
        private const int SNMPV2C = 1;
        private const int WALKLENGTH = 7;
        private const int TIMEOUT = 3000;

        private string msAgentHost;
        private int miAgentPort;
        private string msCommunity;
        private int miRequestID = new Random().Next(1, int.MaxValue / 2);

        public ManagerSession(string sAgentHost, int iAgentPort, string sCommunity)
        {
            msAgentHost = sAgentHost;
            miAgentPort = iAgentPort;
            msCommunity = sCommunity;
        }

        /// <summary>
        /// A variable binding for the OID: element 0 the OID, element 1 the value (NULL until the
        /// agent fills it).
        /// </summary>
        public Universal VarBind(uint[] oid)
        {
            return new Universal(Universal.SEQUENCE, new Universal[] { new Universal(oid), new Universal(Universal.NULL, new byte[0]) });
        }

        /// <summary>
        /// The agent's value of each requested object, then the objects that follow it in the
        /// agent's order, seven bindings in all where the agent has them.
        /// </summary>
        public Universal[] Get(Universal[] bindings)
        {
            List<Universal> oResult = new List<Universal>(Get1(bindings));
            while (oResult.Count < WALKLENGTH)
            {
                Universal[] oNext = Request(GETNEXTREQUEST, new Universal[] { oResult[oResult.Count - 1] }, false);
                if (oNext.Length == 0)
                    break;
                oResult.Add(oNext[0]);
            }
            return oResult.ToArray();
        }

        public Universal[] Get1(Universal[] bindings)
        {
            return Request(GETREQUEST, bindings, true);
        }

        public Universal[] Get2(Universal[] bindings)
        {
            return Request(GETNEXTREQUEST, bindings, true);
        }

        /// <summary>
        /// Sends one PDU and returns the reply's bindings. At the end of the agent's MIB view a walk
        /// stops with no binding; a request for a single object throws instead.
        /// </summary>
        private Universal[] Request(byte bPduType, Universal[] bindings, bool bThrowAtEnd)
        {
            int iRequestID = ++miRequestID;
            Universal[] oBinds = new Universal[bindings.Length];
            for (int i = 0; i < bindings.Length; i++)
                oBinds[i] = VarBind((uint[])bindings[i][0].Value);
            Universal oPdu = new Universal(bPduType, new Universal[] { new Universal(iRequestID), new Universal(0L), new Universal(0L), new Universal(Universal.SEQUENCE, oBinds) });
            Universal oMessage = new Universal(Universal.SEQUENCE, new Universal[] { new Universal((long)SNMPV2C), new Universal(msCommunity), oPdu });

            using (UdpClient oClient = new UdpClient(msAgentHost, miAgentPort))
            {
                oClient.Client.ReceiveTimeout = TIMEOUT;
                byte[] bRequest = oMessage.Encode();
                oClient.Send(bRequest, bRequest.Length);
                while (true)
                {
                    IPEndPoint oRemote = null;
                    byte[] bReply;
                    try
                    {
                        bReply = oClient.Receive(ref oRemote);
                    }
                    catch (SocketException exc)
                    {
                        throw new TimeoutException("No SNMP response from " + msAgentHost + ":" + miAgentPort, exc);
                    }
                    int index = 0;
                    Universal oReply = Universal.Decode(bReply, ref index);
                    Universal oResponse = oReply[2];
                    if (oResponse.mbType != RESPONSE || Convert.ToInt32(oResponse[0].Value) != iRequestID)
                        continue;
                    long lErrorStatus = (long)oResponse[1].Value;
                    if (lErrorStatus != 0)
                        throw new Exception("SNMP error status " + lErrorStatus + " at index " + oResponse[2].Value);
                    List<Universal> oResult = new List<Universal>();
                    for (int i = 0; i < oResponse[3].Count; i++)
                    {
                        byte bValueType = oResponse[3][i][1].mbType;
                        if (bValueType == Universal.NOSUCHOBJECT || bValueType == Universal.NOSUCHINSTANCE || bValueType == Universal.ENDOFMIBVIEW)
                        {
                            if (bValueType == Universal.ENDOFMIBVIEW && !bThrowAtEnd)
                                continue;
                            throw new Exception("SNMP exception 0x" + bValueType.ToString("x2") + " for " + oResponse[3][i][0]);
                        }
                        oResult.Add(oResponse[3][i]);
                    }
                    return oResult.ToArray();
                }
            }
        }
    }
}
