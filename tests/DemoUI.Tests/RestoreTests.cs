/*
 * Drives the main window's backup, view, restore, remote boot and exit paths, each test inside
 * Child.Run and most inside a Stand whose state file, log and modal record the assertions read.
 * Private handlers are fired through Priv.Click, dialogs are answered by a Stand.Modal.Answer
 * callback set before the click that opens them, and slow work is awaited with Priv.Pump. Backup
 * and Pick put the window into the state most tests start from: a new snapshot listed in
 * backupsList with a row selected. One test calls RestoreStatus's percentage, speed and time-left
 * helpers directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DemoUI.DsApiStructure;
using Xunit;

namespace DemoUI.Tests
{
	public class RestoreTests
	{
		// a backup through the window's own button, then the restore panel showing it
		static ListView Backup(ViewForm f, Stand stand)
		{
			// The snapshot count is taken before the click so the wait below can tell a new
			// snapshot from one already in the state file.
			int n = Snaps(stand);
			Priv.Click(f, "backupNowButton_Click");
			// The backup finishes later, so Pump keeps the message loop going until the count
			// rises, with a limit of 30; the restore panel is opened only after that so the list
			// can hold the new snapshot.
			Assert.True(Priv.Pump(() => Snaps(stand) > n, 30));
			Priv.Click(f, "restoreButton_Click");
			return Priv.Get<ListView>(f, "backupsList");
		}

		/// <summary>
		/// Counts state-file lines that begin with "snap "; for example "snap a 0\nsnap b 1\npxe 0"
		/// gives 2.
		/// </summary>
		static int Snaps(Stand stand) { return stand.State("dsksfapi.state").Split('\n').Count(l => l.StartsWith("snap ")); }

		// selects a backup as a click does (the hidden window has no list handle and raises no event)
		static void Pick(ViewForm f, ListView list, int i)
		{
			// Reading Handle makes WinForms create the list's native control before the row is
			// selected.
			IntPtr h = list.Handle;
			list.Items[i].Selected = true;
			// Firing the handler lets the form enable the buttons that depend on the selection,
			// which later asserts check.
			Priv.Click(f, "backupsList_SelectedIndexChanged");
		}

		[Fact]
		public void J11_ViewAndCloseBackup()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				ListView list = Backup(f, stand);
				string yes = GlobalCaller.g_config.getRescoureString("YesText"), no = GlobalCaller.g_config.getRescoureString("NoText");
				// Column 1 of the backup row shows the localized No while the snapshot is not open
				// as a view, and Yes while it is.
				Assert.Equal(no, list.Items[0].SubItems[1].Text);
				Pick(f, list, 0);
				Assert.True(Priv.Get<Button>(f, "viewBackupButton").Enabled);
				Priv.Click(f, "viewBackupButton_Click");
				// Opening the view ends in a ShellExecute call in the log, and the opened path
				// lies under /views/ with DISK-0002- in it.
				Assert.True(Priv.Pump(() => stand.Log.Contains("ShellExecute"), 10));
				Assert.Contains("/views/DISK-0002-", stand.Log);
				Assert.Equal(yes, list.Items[0].SubItems[1].Text);
				// The row is picked again before closing; the assert below needs closeViewButton
				// enabled for that selection.
				Pick(f, list, 0);
				Assert.True(Priv.Get<Button>(f, "closeViewButton").Enabled);
				Priv.Click(f, "closeViewButton_Click");
				Assert.Equal(no, list.Items[0].SubItems[1].Text);
				// A newline is appended so " 0\n" matches only a last field of exactly 0 on the
				// first snap line; a last field of 10 would not match.
				Assert.Contains(" 0\n", stand.State("dsksfapi.state").Split('\n').First(l => l.StartsWith("snap ")) + "\n");
				// Clicking view again without picking a row must only show the SelectViewbackup
				// prompt.
				Priv.Click(f, "viewBackupButton_Click");
				Assert.Contains(GlobalCaller.g_config.getRescoureString("SelectViewbackup"), stand.Modal.All);
			}
			});
		}

		[Fact]
		public void J12_RestoreDiskFromBackup()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand("install   DISK-0001 2|install DISK-0002 1"))
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f, "DISK-0001", 2, "SRV-1003");
				ListView list = Backup(f, stand);
				// conflicts stays null unless a RestoreConfliction dialog appears, so the equality
				// below also proves that dialog was shown.
				string conflicts = null;
				stand.Modal.Answer = m =>
				{
					if (!(m is RestoreConfliction)) return false;
					// Items are joined with commas, so the single expected text means one
					// conflicting partition was listed.
					conflicts = string.Join(",", Priv.Get<ListBox>(m, "conflictionListBox").Items.Cast<object>());
					return Modal.Press(m, GlobalCaller.g_config.getRescoureString("YesText"));
				};
				Pick(f, list, 0);
				Priv.Click(f, "restoreDiskButton_Click");
				Assert.Equal("Disk 0 Partition 1", conflicts);
				Assert.Contains(GlobalCaller.g_config.getRescoureString("RestoreDlgLabel1"), stand.Modal.All);
				// The activity label must switch to the rollback text, with a limit of 10, before
				// the reboot request is awaited.
				Assert.True(Priv.Pump(() => Behind.Text(f, "activityLabel").StartsWith(GlobalCaller.g_config.getRescoureString("RollBacking")), 10));
				// A successful restore is expected to end in an ExitWindowsEx request; the wait
				// allows up to 30.
				Assert.True(Priv.Pump(() => stand.Log.Contains("ExitWindowsEx"), 30));
				// The success text is formatted with empty arguments and cut to its first ten
				// characters, so the comparison does not depend on values the form fills in after
				// them.
				Assert.Contains(string.Format(GlobalCaller.g_config.getRescoureString("RestoreSuccessfullyInfo"), "", "").Substring(0, 10), stand.Modal.All);
			}
			});
		}

		[Fact]
		public void J12_RestoreInRemoteBootMode()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand("remoteboot 0|remoteboot 1\n20480|204800"))
			{
				// Gives the service a known rate: 40,000,000 divided by 1024 is 39,062.5, which
				// has five whole digits, as the KB/s match below expects.
				Environment.SetEnvironmentVariable("DSKSFAPI_SPEED", "40000000");
				// booted from the server after remote boot was enabled: PXEConfig.xml names the backup disk
				new LoadingConfig().createPXEconfigFile("SRV-1003", Application.StartupPath, "SystemMirrorID");
				ViewForm f = Behind.Open();
				Behind.Protect(f, "DISK-0001", 1, "SRV-1003");
				ListView list = Backup(f, stand);
				// With this flag WinForms throws when a control is touched from a thread other
				// than the one that created it, so status updates during the rollback must reach
				// the controls on the UI thread.
				Control.CheckForIllegalCrossThreadCalls = true;
				string status = null, labels = "";
				// The disk key is read before the callback so the cancelling thread targets the
				// policy being restored.
				DSKEY_DISK disk = Priv.Get<DS_MIRRORCONFIG>(f, "m_currentCongif").diskKey;
				stand.Modal.Answer = m =>
				{
					// the first rollback fails (cancelled) while the form waits for it
					if (m is RestoreForm && status == null) new System.Threading.Thread(() => { System.Threading.Thread.Sleep(1000); GlobalCaller.g_apiCaller.cancelRollBack(disk); }).Start();
					// status becomes "" after the first RestoreForm, so the cancel thread starts
					// only once, and a later RestoreStatus replaces status with its title.
					if (m is RestoreForm) { Modal.Press(m, GlobalCaller.g_config.getRescoureString("RestoreButton")); m.Close(); status = status ?? ""; return true; }
					// Each text change of label1 is appended with a newline, building the text the
					// speed regex searches.
					if (m is RestoreStatus) { status = m.Text; Priv.Get<Label>(m, "label1").TextChanged += (s, e) => labels += ((Label)s).Text + "\n"; }
					return m is RestoreStatus;
				};
				Pick(f, list, 0);
				Priv.Click(f, "restoreDiskButton_Click");
				string err = "";
				// formatErrMsg fills err with the service text for this result code, which the
				// cancelled attempt's warning must end with.
				GlobalCaller.g_apiCaller.formatErrMsg(0x6FFC0065, ref err);
				// status still empty means no RestoreStatus window was shown for the cancelled
				// attempt.
				Assert.Equal("", status);
				Assert.EndsWith(GlobalCaller.g_config.getRescoureString("Warning") + "|" + err, stand.Modal.All);
				Pick(f, list, 0);
				// The second attempt runs without a cancel, since status is no longer null.
				Priv.Click(f, "restoreDiskButton_Click");
				// 40 MB/s shown with all its digits
				Assert.Matches(@"\b\d{5} KB/s", labels);
				// The second attempt's RestoreStatus window carries the RestoreButton text as its
				// title.
				Assert.Equal(GlobalCaller.g_config.getRescoureString("RestoreButton"), status);
				Assert.Contains("ExitWindowsEx", stand.Log);
				Assert.Contains(GlobalCaller.g_config.getRescoureString("RestoreDlgLabel1PXE").Substring(0, 10), stand.Modal.All);
				// the original disk was kept: the success message names it
				Assert.Contains(string.Format(GlobalCaller.g_config.getRescoureString("RestorePXESuccessful"), "System partition", "").Split('\\')[0], stand.Modal.All);
			}
			});
		}

		[Fact]
		public void J16_RepairConnection()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Control.CheckForIllegalCrossThreadCalls = true;
				EnableProgressBar bar = null;
				// Only the first EnableProgressBar is kept; the callback returns true only for
				// progress bars.
				stand.Modal.Answer = m => { bar = bar ?? m as EnableProgressBar; return m is EnableProgressBar; };
				Priv.Click(f, "repairConnectionMenu_Click");
				Assert.Equal(GlobalCaller.g_config.getRescoureString("RepairConnectionTitle"), bar.Text);
				Assert.Contains(GlobalCaller.g_config.getRescoureString("RepairConnection2"), stand.Modal.All);
				// The menu item must be enabled again once the repair has finished.
				Assert.True(Priv.Get<MenuItem>(f, "repairConnectionMenu").Enabled);
			}
			});
		}

		[Fact]
		public void J17_RemoteBootEnableNicChangeDisable()
		{
			Child.Run(() =>
			{
			// The same machine text is reused below with a network card list appended.
			const string machine = "install   DISK-0001 2|install   DISK-0001 1";
			using (Stand stand = new Stand(machine))
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f, "DISK-0001", 1, "SRV-1003");
				string nodes = null;
				stand.Modal.Answer = m =>
				{
					// Other dialogs are answered No only when titled NIChangedTitle; any other
					// makes the callback return false.
					if (!(m is RemoteBootDlg)) return m.Text == GlobalCaller.g_config.getRescoureString("NIChangedTitle") && Modal.Press(m, "No");
					Priv.Get<ListView>(m, "NICListView").Items[0].Selected = true;
					Modal.Press(m, GlobalCaller.g_config.getRescoureString("EnableButtonText"));
					// Node texts are collected after Enable and before Close, while the tree still
					// shows the steps.
					nodes = string.Join("\n", Priv.Get<TreeView>(m, "processTreeView").Nodes.Cast<TreeNode>().Select(n => n.Text));
					return Modal.Press(m, GlobalCaller.g_config.getRescoureString("ClosedText"));
				};
				Priv.Click(f, "remoteBootMenu_Click");
				// Six nodes must end with the success text; adding 2 gives the expected 8.
				Assert.Equal(8, nodes.Split('\n').Count(n => n.EndsWith(GlobalCaller.g_config.getRescoureString("SuccessText"))) + 2);
				// Enabling writes PXEConfig.xml next to the program, naming the chosen server.
				Assert.Contains("SRV-1003", File.ReadAllText(Path.Combine(Application.StartupPath, "PXEConfig.xml")));
				// The MAC is stored without dashes; 00-0C-29-4A-1B-2C, the first card in the list
				// set below, is the same address.
				Assert.StartsWith("pxe 1 000C294A1B2C 1 1003", stand.State("dsksfapi.state").Split('\n').First(l => l.StartsWith("pxe ")));
				// another network card at the next start
				stand.Machine(machine + "\n00-0C-29-4A-1B-2C|00-0C-29-4A-1B-2D");
				// checkNicChanged is run directly; the list now also holds a card ending in 1B-2D,
				// and the NIChangedText message must name the product.
				Priv.Call(f, "checkNicChanged");
				Assert.Contains(string.Format(GlobalCaller.g_config.getRescoureString("NIChangedText"), GlobalCaller.g_config.ProductName), stand.Modal.All);
				// disable: progress category 1, then the reboot request
				Control.CheckForIllegalCrossThreadCalls = true;
				// With remote boot now enabled, the same menu click disables it and asks for a
				// restart.
				Priv.Click(f, "remoteBootMenu_Click");
				Assert.Contains(GlobalCaller.g_config.getRescoureString("DisablePXERestartConfirm"), stand.Modal.All);
				Assert.Contains("ExitWindowsEx", stand.Log);
				Assert.StartsWith("pxe 0", stand.State("dsksfapi.state").Split('\n').First(l => l.StartsWith("pxe ")));
			}
			});
		}

		[Fact]
		public void J20_ExitClosesViewsAndDisconnects()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				Behind.Protect(f, "DISK-0001", 2, "SRV-1001");
				Backup(f, stand);
				DSKEY_SNAPSHOT key = Priv.Get<DS_SNAPSHOT[]>(f, "currentSnapShots")[0].snapshotKey;
				// The view is mounted through the API; the snap line's last field reads 1 while it
				// is mounted, and Exit must bring it back to 0.
				Assert.Equal(0, GlobalCaller.g_apiCaller.mountSnapshot(ref key));
				// the second policy ends elsewhere: closing the views says so and the window still closes
				Assert.Equal(0, GlobalCaller.g_apiCaller.disableDisk(Priv.Get<DS_MIRRORCONFIG[]>(f, "configMirrors")[1].diskKey));
				stand.Modal.Answer = m => m is EnableProgressBar;
				Priv.Click(f, "exitMenuItem_Click");
				Assert.Contains(GlobalCaller.g_config.getRescoureString("CloseMessage"), stand.Modal.All);
				// The last message ends with the error for the disabled disk, and the window is
				// still disposed afterwards.
				Assert.EndsWith("|The disk was not found.", stand.Modal.All);
				Assert.EndsWith(" 0", stand.State("dsksfapi.state").Split('\n').First(l => l.StartsWith("snap ")));
				Assert.True(f.IsDisposed);
				// Exit also drops the service connection.
				Assert.True(GlobalCaller.g_apiCaller.isNoConnection);
				// answered No: the window stays in use, still connected, the view still mounted
				f = Behind.Open();
				// The restore panel is opened so the new window loads currentSnapShots before its
				// key is read.
				Priv.Click(f, "restoreButton_Click");
				key = Priv.Get<DS_SNAPSHOT[]>(f, "currentSnapShots")[0].snapshotKey;
				Assert.Equal(0, GlobalCaller.g_apiCaller.mountSnapshot(ref key));
				// Every dialog is answered No, which keeps the window open.
				stand.Modal.Answer = m => Modal.Press(m, "No");
				Priv.Click(f, "exitMenuItem_Click");
				Assert.False(f.IsDisposed);
				Assert.False(GlobalCaller.g_apiCaller.isNoConnection);
				Assert.EndsWith(" 1", stand.State("dsksfapi.state").Split('\n').First(l => l.StartsWith("snap ")));
				// a second Exit answered Yes closes the view and the window
				stand.Modal.Answer = m => m is EnableProgressBar;
				Priv.Click(f, "exitMenuItem_Click");
				Assert.EndsWith(" 0", stand.State("dsksfapi.state").Split('\n').First(l => l.StartsWith("snap ")));
				Assert.True(f.IsDisposed);
				// answered Yes as the service stops, the window shown: closing the views ends at once, the window still closes
				f = Behind.Open();
				Priv.Click(f, "restoreButton_Click");
				key = Priv.Get<DS_SNAPSHOT[]>(f, "currentSnapShots")[0].snapshotKey;
				Assert.Equal(0, GlobalCaller.g_apiCaller.mountSnapshot(ref key));
				Behind.Show(f);
				Control.CheckForIllegalCrossThreadCalls = true;
				stand.Modal.Answer = m =>
				{
					if (m is EnableProgressBar) return true;
					// The state file is rewritten from inside the question, so the service is
					// stopped before the views are closed; the failing unmount shows it is down.
					File.WriteAllText(Path.Combine(stand.Dir, "dsksfapi.state"), stand.State("dsksfapi.state").Replace("running 1", "running 0"));
					Assert.NotEqual(0, GlobalCaller.g_apiCaller.unmountSnapshot(key));
					return Modal.Press(m, "Yes");
				};
				Priv.Click(f, "exitMenuItem_Click");
				// The view stays mounted because the service is stopped, yet the window is
				// disposed.
				Assert.EndsWith(" 1", stand.State("dsksfapi.state").Split('\n').First(l => l.StartsWith("snap ")));
				Assert.True(f.IsDisposed);
			}
			});
		}

		[Fact]
		public void RestoreStatusPercentSpeedAndTimeLeft()
		{
			Child.Run(() =>
			{
				// A fresh config is set because no Stand runs here and res reads resources through
				// g_config.
				GlobalCaller.g_config = new LoadingConfig();
				RestoreStatus r = new RestoreStatus();
				Func<string, string> res = GlobalCaller.g_config.getRescoureString;
				// Both calls have a second argument 300 above the first and a third of 100, and
				// both expect 75.
				Assert.Equal(75u, Priv.Call(r, "getCurrentPercentage", 0u, 300u, 100u));
				Assert.Equal(75u, Priv.Call(r, "getCurrentPercentage", 100u, 400u, 100u));
				// All-zero input must give 100.
				Assert.Equal(100u, Priv.Call(r, "getCurrentPercentage", 0u, 0u, 0u));
				DS_MIRRORSTAT stat = new DS_MIRRORSTAT();
				// totalDone is 3,145,728 plus 1000, so with 1000 as the second argument the
				// difference is exactly 3,145,728, reported as 1024.0.
				stat.totalDone = 3145728 + 1000;
				Assert.Equal(1024.0, Priv.Call(r, "getCurrentSpeed", stat, 1000u));
				// A second argument above totalDone must give 0.0.
				Assert.Equal(0.0, Priv.Call(r, "getCurrentSpeed", stat, stat.totalDone + 1));
				// Remaining values are multiples of 1024, so remaining/1024/speed gives 5700,
				// 4800, 90 and 45; the expected words pick hours, minutes or seconds.
				Assert.Equal("2" + res("HoursLeft"), Priv.Call(r, "calculateLeftTime", 1.0, 5836800u));
				Assert.Equal("1" + res("HoursLeft"), Priv.Call(r, "calculateLeftTime", 1.0, 1024u * 4800));
				Assert.Equal("1" + res("MinutesLeft"), Priv.Call(r, "calculateLeftTime", 2.0, 2048u * 90));
				Assert.Equal("45" + res("SecondLeft"), Priv.Call(r, "calculateLeftTime", 1.0, 1024u * 45));
				// A speed of 0.0005 gives null, with no time text.
				Assert.Null(Priv.Call(r, "calculateLeftTime", 0.0005, 1000u));
			});
		}

		[Fact]
		public void RestoreRefusedForSystemAndInstallDisk()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f, "DISK-0001", 1, "SRV-1003");
				Behind.Protect(f, "DISK-0001", 2, "SRV-1001");
				DS_MIRRORCONFIG[] configs = Priv.Get<DS_MIRRORCONFIG[]>(f, "configMirrors");
				// Snapshots are taken through the API so both policies have a backup without the
				// window's button.
				foreach (DS_MIRRORCONFIG c in configs) Assert.Equal(0, GlobalCaller.g_apiCaller.takeSnapshot(c.diskKey));
				Assert.True(Priv.Pump(() => Snaps(stand) == 2, 30));
				foreach (string refusal in new[] { "RestoreSystemDisk", "CBRInstallRollBack" })
				{
					// Selects the partition 1 policy for the system-disk refusal and the partition
					// 2 policy for the install refusal.
					Behind.Select(f, Array.FindIndex(configs, c => c.diskKey.nPartitionNo == (refusal == "RestoreSystemDisk" ? 1 : 2)));
					Priv.Click(f, "restoreButton_Click");
					Pick(f, Priv.Get<ListView>(f, "backupsList"), 0);
					Priv.Click(f, "restoreDiskButton_Click");
					Assert.EndsWith("|" + GlobalCaller.g_config.getRescoureString(refusal), stand.Modal.All);
				}
				// No restore record in the state file means neither refusal started a rollback.
				Assert.DoesNotContain("restore", stand.State("dsksfapi.state"));
			}
			});
		}

		[Fact]
		public void RollbackRefusedOrCancelled()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				ListView list = Backup(f, stand);
				DSKEY_DISK disk = Priv.Get<DS_MIRRORCONFIG>(f, "m_currentCongif").diskKey;
				// a backup starts between selection and restore: the service refuses the rollback
				Pick(f, list, 0);
				// This snapshot starts after the row is picked, so the rollback request meets a
				// running backup.
				Assert.Equal(0, GlobalCaller.g_apiCaller.takeSnapshot(disk));
				Priv.Click(f, "restoreDiskButton_Click");
				string err = "";
				// err gets the service text for this result code, which the warning must end with.
				GlobalCaller.g_apiCaller.formatErrMsg(0x6FFC0060, ref err);
				Assert.EndsWith(GlobalCaller.g_config.getRescoureString("Warning") + "|" + err, stand.Modal.All);
				// restoreHashTable[0] stays false because the rollback never started.
				Assert.False(Priv.Get<bool[]>(f, "restoreHashTable")[0]);
				// the user stops a running rollback: confirmed, cancelled, never reported as restored
				Assert.True(Priv.Pump(() => Snaps(stand) == 2, 30));
				Priv.Click(f, "restoreButton_Click");
				Pick(f, list, 0);
				Priv.Click(f, "restoreDiskButton_Click");
				// The flag is true while the rollback runs.
				Assert.True(Priv.Get<bool[]>(f, "restoreHashTable")[0]);
				Priv.Click(f, "stopButton_Click");
				Assert.Contains(GlobalCaller.g_config.getRescoureString("StopRollBackActivity"), stand.Modal.All);
				Assert.False(Priv.Get<bool[]>(f, "restoreHashTable")[0]);
				// Pump's result is ignored: it only waits up to 4, so a late reboot request would
				// reach the log before the check below.
				Priv.Pump(() => stand.Log.Contains("ExitWindowsEx"), 4);
				Assert.DoesNotContain("ExitWindowsEx", stand.Log);
			}
			});
		}
	}
}
