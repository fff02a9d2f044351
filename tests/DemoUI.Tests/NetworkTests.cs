/*
 * Each test runs its body in a separate child process through Child.Run. The window tests also
 * build a Stand, so the stub service, the machine file and the state folder start clean. The tests
 * cover three window paths: the server-address check at start-up, launching the notification
 * program from a menu, and listing the service's events in local time. The rest call
 * LanranixDiscoverPacket, Ping and EventItem directly. Stub output is read back with Stand.State,
 * and private fields and handlers are reached through Priv.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DemoUI.DsApiStructure;
using ExpressNotify;
using GalveBex;
using Xunit;

namespace DemoUI.Tests
{
	public class NetworkTests
	{
		/// <summary>
		/// checkServerIPChanged runs twice here: once inside Behind.Open with nothing answering,
		/// and once directly after the appliance has started.
		/// </summary>
		[Fact]
		public void J5_ServerAddressChangeAtStart()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				// opened and closed before any request is sent: the socket closes
				LanranixScan scan = new LanranixScan();
				// Close comes straight after Open with no send in between, and the scanner's
				// m_isValid flag must still end up false.
				scan.Open();
				scan.Close();
				Assert.False(Priv.Get<bool>(scan, "m_isValid"));
				// no appliance answers: the registered server stays, and start-up goes on
				ViewForm f = Behind.Open();
				Assert.False(Priv.Get<bool>(f, "isNoConnect"));
				Assert.DoesNotContain("127.0.0.2", stand.State("loadima.state"));
				Assert.Empty(stand.Modal.Seen);

				// the appliance answers from 127.0.0.2 (machine.txt): the server and its portal move there
				stand.StartAppliance();
				// The appliance is already up, so this second check finds it and rewrites
				// loadima.state with server and portal at its address and port 3260.
				Priv.Call(f, "checkServerIPChanged");
				Assert.Equal("127.0.0.2 backup-server 3260 127.0.0.2", stand.State("loadima.state").Trim());
			}
			});
		}

		/// <summary>
		/// The appliance starts before Open, so the check inside Behind.Open is the one that sees
		/// it answer.
		/// </summary>
		[Fact]
		public void ServerAlreadyAtTheAnsweringAddressIsLeft()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand("backup-server 127.0.0.1 127.0.0.2|backup-server 127.0.0.2 127.0.0.2"))
			{
				stand.StartAppliance();
				ViewForm f = Behind.Open();
				Assert.Single(Priv.Get<LanranixScan>(f, "scanner").ServerList);   // the appliance answered
				Assert.Equal("", stand.State("loadima.state"));   // nothing rewritten
			}
			});
		}

		/// <summary>
		/// The handler is called directly with the form as sender, and success is judged only by a
		/// process showing up in /proc.
		/// </summary>
		[Fact]
		public void J19_NotificationsMenuStartsExpressNotify()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Priv.Click(f, "menuItem10_Click");
				int pid = 0;
				// Polled for up to 10 seconds, because the new process need not exist yet when the
				// handler returns.
				Priv.Pump(() => (pid = Started(Path.Combine(Stand.Bin, "ExpressNotify.exe"))) != 0, 10);
				Assert.NotEqual(0, pid);
				// Killed so the launched program does not outlive this child process.
				Process.GetProcessById(pid).Kill();
				Assert.Empty(stand.Modal.Seen);
			}
			});
		}

		// the id of a process whose command line names file, else 0
		static int Started(string file)
		{
			// Only numeric /proc entries are read, because the && short-circuits on TryParse.
			// Cmdline arguments are NUL-separated, so the file must equal one whole argument. An
			// entry that vanishes mid-scan raises an IOException, which is skipped.
			foreach (string dir in Directory.GetDirectories("/proc"))
			{
				int pid;
				string cmd = Path.Combine(dir, "cmdline");
				try { if (int.TryParse(Path.GetFileName(dir), out pid) && File.ReadAllText(cmd).Split('\0').Contains(file)) return pid; }
				catch (IOException) { }
			}
			return 0;
		}

		/// <summary>
		/// A real backup fills the stub's event log, and NotifyForm must then list every "event"
		/// line in the same order.
		/// </summary>
		[Fact]
		public void J21_ExpressNotifyShowsTheServiceEvents()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				// a zone 5:45 off UTC, so that a UTC date or time would show
				Environment.SetEnvironmentVariable("TZ", "Asia/Kathmandu");
				// Clears the cached zone so the TZ just set is used by later local-time
				// conversions in this process.
				TimeZoneInfo.ClearCachedData();
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				Priv.Click(f, "backupNowButton_Click");
				Assert.True(Priv.Pump(() => stand.State("dsksfapi.state").Contains("finished"), 30));

				NotifyForm n = new NotifyForm();
				n.Show();
				ListView list = Priv.Get<ListView>(n, "eventListView");
				string[] events = stand.State("dsksfapi.state").Split('\n').Where(l => l.StartsWith("event ")).ToArray();
				Assert.True(events.Length >= 3);
				Assert.Equal(events.Length, list.Items.Count);
				for (int i = 0; i < events.Length; i++)
				{
					// Splitting into at most six fields keeps the message in e[5] whole with its
					// spaces. e[1] is the event type number and e[4] the Unix time.
					string[] e = events[i].Split(new[] { ' ' }, 6);
					DateTime t = DateTimeOffset.FromUnixTimeSeconds(long.Parse(e[4])).LocalDateTime;
					string[] row = list.Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
					// The expected row is the enum name, the date as unpadded month/day/year, the
					// time on a 24-hour clock, and the message, all in local time.
					Assert.Equal(new[] { ((DS_ENUM_EVENTTYPE)int.Parse(e[1])).ToString(), t.Month + "/" + t.Day + "/" + t.Year, t.ToString("HH:mm:ss"), e[5] }, row);
				}
				Assert.Empty(stand.Modal.Seen);
			}
			});
		}

		[Fact]
		public void DiscoveryPacketRoundTripAndCheck()
		{
			Child.Run(() =>
			{
				LanranixDiscoverPacket p = new LanranixDiscoverPacket();
				p.MagicString = LanranixDiscoverPacket.DISCOVERMAGIC;
				p.MessageType = LanranixDiscoverPacket.MSG_TYPE_GET_R;
				p.UserName = "user";
				p.Password = "secret";
				p.HostName = "a-host-name-longer-than-twenty";
				p.MacAddress = "00-0C-29-4A-1B-2C";
				p.IPAddress = "192.168.100.200";
				p.NetMask = "255.255.255.0";
				p.Gateway = "192.168.100.1";
				p.Version = "7.00 build 1234";
				byte[] bytes = p.toByteArray();
				// Byte 16 is the message-type byte, as the later overwrites with MSG_TYPE_GET and
				// MSG_TYPE_GET_R show.
				Assert.Equal(175, bytes.Length);
				Assert.Equal(0x32, bytes[16]);

				LanranixDiscoverPacket q = new LanranixDiscoverPacket();
				q.fromByteArray(bytes);
				Assert.True(q.isValidSvrResponse);
				// The 30-character host name comes back as its first 20 characters. Every other
				// field round-trips whole.
				Assert.Equal(new[] { "user", "secret", "a-host-name-longer-t", "00-0C-29-4A-1B-2C", "192.168.100.200", "255.255.255.0", "192.168.100.1", "7.00 build 1234" },
					new[] { q.UserName, q.Password, q.HostName, q.MacAddress, q.IPAddress, q.NetMask, q.Gateway, q.Version });

				// a request (type GET) and a packet with another magic are refused as answers
				bytes[16] = LanranixDiscoverPacket.MSG_TYPE_GET;
				q.fromByteArray(bytes);
				Assert.False(q.isValidSvrResponse);
				bytes[16] = LanranixDiscoverPacket.MSG_TYPE_GET_R;
				// The type byte is restored first, so only the first byte of the magic string
				// differs and that alone must make the packet invalid.
				bytes[0] = (byte)'X';
				q.fromByteArray(bytes);
				Assert.False(q.isValidSvrResponse);
			});
		}

		[Fact]
		public void PingOnLoopbackAndFailures()
		{
			Child.Run(() =>
			{
				// PingHost gives long.MaxValue for no answer or an unusable address, and
				// long.MinValue when the packet read back is not a matching reply.
				Ping ping = new Ping();
				Assert.Equal(long.MaxValue, ping.PingHost("127.0.0.1"));   // before Open
				ping.Open();
				for (byte seq = 0; seq < 2; seq++)
				{
					// on loopback the raw socket first reads back its own request (type 8), which is no
					// matching reply: MinValue, which the caller counts as "answers" (not MaxValue)
					Assert.Equal(long.MinValue, ping.PingHost("127.0.0.1"));
					// The first 20 bytes of m_resultArray hold the IP header, so bytes 20 to 27
					// are the ICMP header. The check expects type 8, code 0, identifier bytes 1
					// and 0, and sequence seq then 0, so the sequence advances by one per call
					// from 0.
					byte[] seen = Priv.Get<byte[]>(ping, "m_resultArray").Skip(20).Take(8).ToArray();
					Assert.Equal(new byte[] { 8, 0, 1, 0, seq, 0 }, new[] { seen[0], seen[1], seen[4], seen[5], seen[6], seen[7] });
					int sum = 0;
					// The four 16-bit words are summed and the carry is folded back in. For
					// example, a sum of 0x1FFFE folds to 0xFFFE + 1 = 0xFFFF, which is what a
					// correct one's-complement checksum over these 8 bytes yields.
					for (int i = 0; i < 8; i += 2) sum += BitConverter.ToUInt16(seen, i);
					Assert.Equal(0xFFFF, (sum & 0xFFFF) + (sum >> 16));   // a valid ICMP checksum
				}
				Assert.Equal(long.MaxValue, ping.PingHost("not-an-address"));
				Assert.Equal(long.MaxValue, ping.PingHost("192.0.2.99"));    // TEST-NET: nobody answers
				// the receive left pending by that timeout takes this request's own copy, and nothing else
				Assert.Equal(long.MinValue, ping.PingHost("127.0.0.1"));
				// The sleep gives the left-over receive time to finish before the buffer is
				// checked.
				Thread.Sleep(200);
				Assert.Equal(8, Priv.Get<byte[]>(ping, "m_resultArray")[20]);
				ping.Close();
			});
		}

		[Fact]
		public void EventItemTimeFollowsTheCulture()
		{
			Child.Run(() =>
			{
				Environment.SetEnvironmentVariable("TZ", "UTC");
				const int midnight = 1700006400;   // 2023-11-15 00:00:00 UTC
				Func<int, string> time = s => new EventItem(DS_ENUM_EVENTTYPE.DS_EVENT_INFO, midnight + s, "").Time;
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");   // h:mm:ss tt
				Assert.Equal("11/15/2023", new EventItem(DS_ENUM_EVENTTYPE.DS_EVENT_INFO, midnight + 5, "").Date);
				// 43199 s is 11:59:59, 43200 is noon and 47109 is 13:05:09. In en-US the marker
				// comes first and the hour is a zero-padded 12-hour value, so midnight reads AM
				// 12.
				Assert.Equal(new[] { "AM 12:00:05", "AM 11:59:59", "PM 12:00:00", "PM 01:05:09" },
					new[] { time(5), time(43199), time(43200), time(47109) });
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");   // HH:mm:ss
				// In de-DE the clock runs 0 to 23 with no marker.
				Assert.Equal(new[] { "00:00:05", "13:05:09" }, new[] { time(5), time(47109) });
			});
		}
	}
}
