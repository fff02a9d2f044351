/*
 * Measures the round-trip time to an IPv4 address using ICMP echo over a raw socket. Open must be
 * called before PingHost, and Close afterwards. Open creates the socket and the event that
 * ReceiveCallBack signals when an asynchronous receive completes. m_isOpen stops a late callback
 * from touching the event after Close. Every call reuses one 8-byte request buffer, with its
 * sequence byte bumped and checksum recomputed, and one shared reply buffer.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DemoUI
{
    /// <summary>
    /// Sends ICMP echo requests over a raw socket.
    /// </summary>
    public class Ping
    {
        private Socket m_socket;
        private bool m_isOpen;
        private int m_iTimeOut;
        private ManualResetEvent m_receiveEvent;
        private byte m_lastSequenceNr;
        private byte[] m_commandArray;
        private byte[] m_resultArray;
        private IAsyncResult m_pendingReceive;

        public int TimeOut
        {
            get
            {
                return m_iTimeOut;
            }
            set
            {
                m_iTimeOut = value;
            }
        }

        public Ping()
        {
            // The request is an 8-byte header with no payload, carrying identifier bytes 1 and 0.
            m_commandArray = new byte[8];
            // Setting up the request
            m_commandArray[0] = 8;          // type
            m_commandArray[1] = 0;          // code
            m_commandArray[2] = 0;          // 2-3: checksum
            m_commandArray[3] = 0;
            m_commandArray[4] = 1;          // 4-5: identifier
            m_commandArray[5] = 0;
            m_commandArray[6] = 0;          // 6-7: sequence number
            m_commandArray[7] = 0;

            // Setting up the result
            m_resultArray = new byte[m_commandArray.Length + 1000];

            // Interpreted as milliseconds by the WaitOne call in PingHost.
            m_iTimeOut = 100;
            m_lastSequenceNr = 0;
        }

        public void Open()
        {
            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
            m_isOpen = true;
            m_receiveEvent = new ManualResetEvent(false);
        }

        public void Close()
        {
            m_isOpen = false;
            m_socket.Close();
            m_receiveEvent.Close();
        }

        /// <summary>
        /// Returns the round trip in 100-nanosecond ticks. When a reply arrives but does not match
        /// the request, it returns TimeSpan.MinValue.Ticks, which is long.MinValue. On a timeout or
        /// any exception, such as an unparseable address or a call before Open, it returns
        /// long.MaxValue.
        /// </summary>
        public long PingHost(string address)
        {
            try
            {
                // Discard pending packets
                while (m_socket.Available > 0)
                {
                    // Drains stale replies first, so that an earlier answer is not mistaken for
                    // this request's reply.
                    m_socket.Receive(m_resultArray, Math.Min(m_socket.Available, m_resultArray.Length), 0);
                }

                m_receiveEvent.Reset();
                DateTime now = DateTime.Now;
                TimeSpan result = TimeSpan.MinValue;

                // Send request
                m_commandArray[6] = m_lastSequenceNr++;
                SetCheckSum(m_commandArray);
                m_socket.SendTo(m_commandArray, new IPEndPoint(IPAddress.Parse(address), 0));
                // A receive left pending by an earlier timeout serves this request, so that no two
                // receives share the reply buffer and the event.
                if (m_pendingReceive == null || m_pendingReceive.IsCompleted)
                    m_pendingReceive = m_socket.BeginReceive(m_resultArray, 0, m_resultArray.Length, SocketFlags.None, new AsyncCallback(ReceiveCallBack), null);

                if (m_receiveEvent.WaitOne(new TimeSpan(0, 0, 0, 0, m_iTimeOut), false))
                {
                    // Check reply
                    if (m_resultArray[20] == 0 && // Correct reply type
                        m_commandArray[4] == m_resultArray[24] && // Same identifier
                        m_commandArray[5] == m_resultArray[25] &&
                        m_commandArray[6] == m_resultArray[26] &&   // Same sequence number
                        m_commandArray[7] == m_resultArray[27])
                    {
                        result = DateTime.Now.Subtract(now);
                    }
                    return result.Ticks;
                }
            }
            catch (Exception)
            {
            }

            return long.MaxValue;
        }

        /// <summary>
        /// Exceptions from EndReceive are swallowed, but the event is still set. A failed receive
        /// therefore also wakes PingHost, which then checks whatever is in the buffer.
        /// </summary>
        private void ReceiveCallBack(IAsyncResult result)
        {
            if (m_isOpen)
            {
                try
                {
                    m_socket.EndReceive(result);
                }
                catch (Exception)
                {
                }

                try
                {
                    m_receiveEvent.Set();
                }
                catch (ObjectDisposedException)
                {
                    // Close ran after the open check above.
                }
            }
        }

        /// <summary>
        /// Zeroes the checksum bytes, sums the header as little-endian 16-bit words, folds the
        /// carry once, takes the complement and stores the low byte first. For the first request,
        /// the words 0x0008 + 0x0000 + 0x0001 + 0x0000 sum to 0x0009, which gives 0xFFF6, stored as
        /// F6 then FF.
        /// </summary>
        private void SetCheckSum(byte[] cmdArray)
        {
            cmdArray[2] = 0;
            cmdArray[3] = 0;

            UInt32 checkSum = 0;

            for (int i = 0; i < m_commandArray.Length; i += 2)
            {
                checkSum += BitConverter.ToUInt16(m_commandArray, i);
            }

            checkSum = ~((checkSum & 0xffff) + (checkSum >> 16));
            cmdArray[2] = (byte)checkSum;
            cmdArray[3] = (byte)(checkSum >> 8);
        }
    }
}
