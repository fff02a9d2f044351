/*
 * Finds appliances on the local network by broadcasting one discovery request over UDP and
 * collecting the replies. Open binds a broadcast socket on the discovery port. DiscoverLanranixBox
 * sends the request and arms an asynchronous receive, and each arrival runs PacketArrivalCallBack,
 * which parses the packet and re-arms the receive until Close. The Blocking flag, fixed before
 * Open, decides where valid replies go: into ServerList while DiscoverLanranixBox waits out TimeOut,
 * or one by one to LanranixBoxPacketArrival subscribers.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GalveBex
{

	public class LanranixScan
	{
		/// <summary>
		/// Each datagram is read into a buffer of this size, and the whole buffer is handed to
		/// LanranixDiscoverPacket.fromByteArray.
		/// </summary>
		private const int RECEIVE_BUFFER_SIZE = 1024;
		/// <summary>
		/// NetworkAvailable compares the first host address with this text, so a machine whose
		/// first listed address is loopback counts as offline.
		/// </summary>
		private const string LOCAL_HOST_IP = "127.0.0.1";
		
		private bool m_isValid;			//If the current use UDP scan object is valid (m_socket socket has been properly initialized) [default:false(invalid)]
		private bool m_isBlocking;		//If the current scan is a blocking scan [default:false(not blocking)]
		private int m_iTimeOut;			//How many milliseconds that we should wait to collect the response packet [default:2000 ms]
		
		//Network transmission related:
		private Socket m_udpSocket;					//The UDP socket that be used to send/recv packet
		private IPEndPoint m_localEndPoint;			//The local socket address that the current PC use
		private IPEndPoint m_remoteEndPoint;		//The remote socket address that we want to send/recv packet
		
		private ManualResetEvent m_scanEvent;		//Async Event used in blocking scan mode
		/// <summary>
		/// Filled from the receive callback, which runs on a thread-pool thread rather than on the
		/// caller's thread.
		/// </summary>
		private ArrayList m_packetList;				//The storage for all response packet in blocking scan mode

		//Callback for non blocking scan mode [After the response packet arrives,the packetArrivalHandler will get invoked]
		public delegate void LanranixBoxArrivalHandler(object sender, LanranixDiscoverPacket args);
		/// <summary>
		/// Raised from the receive callback thread in non-blocking mode, once per valid reply, so a
		/// handler that updates a form has to move that work to the UI thread; attach it before
		/// DiscoverLanranixBox.
		/// </summary>
		public event LanranixBoxArrivalHandler LanranixBoxPacketArrival;

		public LanranixScan()
		{
			m_iTimeOut = 2000;
			m_isValid = false;
			m_isBlocking = false;
			m_scanEvent = null;
			m_packetList = null;
		}

		public int TimeOut
		{
			get { return this.m_iTimeOut; }
			set { m_iTimeOut = value; }
		}

		public bool Blocking
		{
			get { return this.m_isBlocking; }
			set { this.m_isBlocking = value; }
		}

		/// <summary>
		/// Returns a copy of the list, taken under its lock, since the list keeps growing while the
		/// receive stays armed after DiscoverLanranixBox returns. Open creates it only in blocking
		/// mode, and Close empties it, so read it before closing.
		/// </summary>
		public ArrayList ServerList
		{
			get
			{
				if(m_packetList == null)
					return null;
				lock(m_packetList.SyncRoot)
					return (ArrayList)m_packetList.Clone();
			}
		}

		public bool NetworkAvailable
		{
			// Resolves the host name each time it is read; false when the host has no addresses or
			// when the first one is 127.0.0.1.
			get 
			{ 
				string ip = getFirstLocalIP();
				if(ip == null)
					return false;

				if(ip == LOCAL_HOST_IP)
					return false;

				return true;
			}
		}

		///<summary>
		///Initialize the UDP port that be used to do the scanning
		///</summary>
		public void Open()
		{
			// Reopening first closes the old socket, so a second Open rebinds instead of meeting
			// the port this object already holds.
			if(m_isValid)
				Close();

			m_localEndPoint = new IPEndPoint(IPAddress.Any, LanranixDiscoverPacket.DEFAULT_DISCOVERPORT);
			// The DiscoveryAddress setting of the exe's config names the target; the broadcast address when it is absent.
			string target = System.Configuration.ConfigurationSettings.AppSettings["DiscoveryAddress"];
			m_remoteEndPoint = new IPEndPoint(target == null ? IPAddress.Broadcast : IPAddress.Parse(target), LanranixDiscoverPacket.DEFAULT_DISCOVERPORT);
			m_udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			// Broadcast has to be enabled before SendTo can target the broadcast address, and
			// ReuseAddress lets the bind succeed while another socket holds the same port.
			m_udpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
			m_udpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
			m_udpSocket.Bind(m_localEndPoint);
			m_isValid = true;

			// Blocking must be set before Open and left unchanged until Close, because the event
			// and list are created here only in blocking mode and Close disposes them by the same
			// flag.
			if(m_isBlocking == true)
			{
				m_scanEvent = new ManualResetEvent(false);
				m_scanEvent.Reset();
				m_packetList = new ArrayList();
			}
		}

		///<summary>
		///CLose the UDP socket that be used to do the scanning
		///</summary>
		public void Close()
		{
			if(m_isValid == false)
				return;

			if(m_isBlocking == true)
			{
				m_scanEvent.Close();
				m_packetList.Clear();
			}
			// Shutdown throws on a socket that never connected, so it runs only on one that did.
			if(m_udpSocket.Connected)
				m_udpSocket.Shutdown(SocketShutdown.Both);
			m_udpSocket.Close();
			// A receive callback that runs after this point returns without touching the socket or
			// re-arming.
			m_isValid = false;
		}

		///<summary>
		///Discover all LanranixBox 
		///</summary>
		public void DiscoverLanranixBox()
		{
			// Open must run first; this is the only failure DiscoverLanranixBox reports, since errors
			// from sending or receiving are caught below and passed to DbgOutput.
			if(m_isValid == false)
				throw new System.Exception("Lanranix scan object socket not initialized, please use open function to initialize it first");

			// In blocking mode this call returns only after the wait on m_scanEvent. Nothing in
			// this class sets that event, so the wait always runs the full TimeOut, 2000 ms by
			// default, and ServerList then holds whatever replies came in during that window.
			try
			{
				LanranixDiscoverPacket packet = new LanranixDiscoverPacket();

				//preload packet
				packet.MagicString = LanranixDiscoverPacket.DISCOVERMAGIC;
				packet.MessageType = LanranixDiscoverPacket.MSG_TYPE_GET;
				// The request carries this machine's name and the first address reported by
				// getFirstLocalIP.
				packet.HostName = Dns.GetHostName();
				packet.IPAddress = this.getFirstLocalIP();

				byte[] buffer = packet.toByteArray();
				// One request goes to the broadcast address on the discovery port; the receive
				// armed next picks up every reply.
				m_udpSocket.SendTo(buffer, buffer.Length, SocketFlags.None, m_remoteEndPoint);

				//begin to receive response packet
				BeginToReceiveData();

				//sleep for response in blocking scan mode
				if(m_isBlocking)
					m_scanEvent.WaitOne(new TimeSpan(0, 0, 0, 0, this.m_iTimeOut),false);
			}
			catch(Exception e)
			{
				DbgOutput(e.ToString());
			}
		}

		///<summary>
		/// Begin to receive the response packet from LanranixBox
		///</summary>
		private void BeginToReceiveData()
		{
			try
			{
				//begin to do the Async receive
				EndPoint receiver = m_remoteEndPoint;
				// The EndPoint passed by ref only fixes the address family; EndReceiveFrom later
				// writes the actual sender into dataobj.endPoint.
				ReceiveDataObject dataobj = new ReceiveDataObject();
				dataobj.socket = m_udpSocket;
				dataobj.endPoint = receiver;
				dataobj.buffer = new byte[RECEIVE_BUFFER_SIZE];
				dataobj.length = RECEIVE_BUFFER_SIZE;
				// Returns at once; PacketArrivalCallBack runs on a thread-pool thread when a
				// datagram arrives or the socket closes.
				m_udpSocket.BeginReceiveFrom(dataobj.buffer, 0, dataobj.length, 
					SocketFlags.None, ref receiver, new AsyncCallback(PacketArrivalCallBack), dataobj);
			}
			catch ( Exception  e)
			{
				DbgOutput(e.ToString());
				return;
			} 
		}

		///<summary>
		///Invoked when packet arrives(async callback mechanism)
		///</summary>
		private void PacketArrivalCallBack(IAsyncResult result)
		{
			// Once Close has cleared m_isValid, the completion caused by closing the socket ends
			// the receive loop here.
			if(m_isValid)
			{
				try
				{
					ReceiveDataObject obj = (ReceiveDataObject)result.AsyncState;
				
					//EndReceive -> return number of bytes received.
					int validsize = obj.socket.EndReceiveFrom(result, ref obj.endPoint);
					// validsize is the byte count EndReceiveFrom reported for this datagram.
					ParsePacket(obj.buffer, obj.length, validsize);
				}
				catch(System.Exception e)
				{
					// A bad packet or a failed receive is only logged, and the finally block
					// re-arms in every case, so one failure does not stop later replies.
					DbgOutput("Packet arrival callback exeception:" + e.ToString());
				}
				finally
				{
					//continue to receive other data that may arrived
					BeginToReceiveData();
				}
			}
			return;				
		}

		///<summary>
		///Parse the Packet's content and dispatch it to client.
		///</summary>
		private void ParsePacket(byte[] buffer, int buffersize, int validsize)
		{
			LanranixDiscoverPacket packet = new LanranixDiscoverPacket();
			packet.fromByteArray(buffer);

			// Only packets that pass isValidSvrResponse reach the list or the event; everything
			// else received on the port is dropped.
			if(packet.isValidSvrResponse == true)
			{
				if(m_isBlocking == true)
					lock(m_packetList.SyncRoot)
						m_packetList.Add(packet);
				else
					LanranixBoxPacketArrival(this, packet);
			}
			else
			{
				DbgOutput("An invalid package received");
			}
		}

		///<summary> 
		///Get First local IP
		///</summary>
		private string getFirstLocalIP()
		{
			// Only the first listed address is used, so on a machine with several adapters the
			// request names just one of them.
			IPHostEntry LocalHostEntry = Dns.GetHostByName(Dns.GetHostName());
			if(LocalHostEntry.AddressList.Length != 0)
				return LocalHostEntry.AddressList[0].ToString();

			return null;
		}

		private void DbgOutput(string s)
		{
		}
	}

	//Class used to do the async receive operation
	class ReceiveDataObject
	{
		/// <summary>
		/// Travels as the AsyncState of BeginReceiveFrom, so the callback gets the socket, buffer
		/// and endpoint of the receive it completes.
		/// </summary>
		public Socket socket;
		public byte[] buffer;
		public int length;
		public EndPoint endPoint;
	}
}
