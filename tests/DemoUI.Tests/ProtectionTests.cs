/*
 * Drives the main window's protection features against the stub service. These are enabling a
 * policy, switching between protected disks, backing up now, stopping a backup or restore, editing
 * the schedule, removing every policy and saving an X-ray file. The last four tests call the
 * window's progress, speed, time-left, next-backup and lost-disk logic directly. Most tests open
 * the window with Behind.Open and add the default policy with Behind.Protect. Results are read
 * from private controls, from the stub's dsksfapi.state, and from the caption|text lines Modal
 * records while pressing each dialog's default button.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DemoUI.DsApiStructure;
using Xunit;

namespace DemoUI.Tests
{
	public class ProtectionTests
	{
		[Fact]
		public void J4_ConnectAndShowProtection()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				// A false isNoConnection shows that the connection Behind.Open made to the stub
				// service came up.
				Assert.False(GlobalCaller.g_apiCaller.isNoConnection);
				Behind.Protect(f);
				Assert.Contains("Data disk", Behind.Text(f, "protectedDiskCombo"));
				Assert.Equal("backup-server", Behind.Text(f, "serverNameLabel"));
				Assert.Equal("1002", Behind.Text(f, "StorageIDLabel"));
				Assert.Contains("10", Behind.Text(f, "sizeText"));
				Assert.Equal(GlobalCaller.g_config.getRescoureString("NeverBackup"), Behind.Text(f, "lastBackupLabel"));
				Assert.NotEqual("", Behind.Text(f, "nextBackupLabel"));
				// Behind.Open stores the host name through setHostName when none is set, and it is
				// expected in the ExpressInfo.xml that Stand copied fresh.
				Assert.Contains(System.Net.Dns.GetHostName(), File.ReadAllText(Path.Combine(Stand.Bin, "ExpressInfo.xml")));
				Assert.Equal(2000, Priv.Get<Timer>(f, "statusTimer").Interval);
				// the backup disk gone from the server, then the service stopped: the refresh tells why
				Priv.Get<Timer>(f, "statusTimer").Stop();
				// Commenting out the server-disk line removes SRV-1002 from the machine. EndsWith
				// checks only the last recorded dialog, after its caption and the bar.
				Environment.SetEnvironmentVariable("DEMOUI_MACHINE", stand.Machine("serverdisk backup-server SRV-1002|# gone"));
				Priv.Call(f, "setupMainForm");
				Assert.EndsWith("|The disk was not found.", stand.Modal.All);
				// Replacing "running 1" with "running 0" in the stub state makes the service
				// report itself stopped.
				File.WriteAllText(Path.Combine(stand.Dir, "dsksfapi.state"), stand.State("dsksfapi.state").Replace("running 1", "running 0"));
				Priv.Call(f, "setupMainForm");
				Assert.EndsWith("|The disk protection service is not running.", stand.Modal.All);
			}
			});
		}

		/// <summary>
		/// Expected texts come from the same resource lookup the window uses, so the asserts follow
		/// whatever the resources hold.
		/// </summary>
		static string Res(string name) { return GlobalCaller.g_config.getRescoureString(name); }

		[Fact]
		public void J6_ProtectDiskWizard()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				// Only the protectdisk wizard is handled here. Its message boxes return false, so
				// they get the default button press.
				stand.Modal.Answer = w =>
				{
					if (!(w is protectdisk)) return false;
					ListBox list = Priv.Get<ListBox>(w, "diskList");
					Button next = Priv.Get<Button>(w, "nextButton");
					w.BeginInvoke((Action)(() =>	// from the wizard's own loop, so that its message boxes are answered
					{
						// The first Next has nothing picked and raises SelectOneDisk. Then the
						// data disk and the @1002 backup disk are chosen. dayCombo index 3 gives
						// day of week 2, Tuesday: index 0 is daily and later indexes follow index
						// minus one, as 6 gives Friday in J10.
						next.PerformClick();	// nothing picked
						list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(s => s.StartsWith("Data disk"));
						next.PerformClick();
						list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(s => s.Contains("@1002"));
						next.PerformClick();
						Priv.Get<ComboBox>(w, "dayCombo").SelectedIndex = 3;
						// 21.5 hours is 21:30, stored as 21*3600 + 30*60 = 77400 seconds after
						// midnight.
						Priv.Get<DateTimePicker>(w, "timePicker").Value = DateTime.Today.AddHours(21.5);
						next.PerformClick();
					}));
					return true;
				};
				Priv.Click(f, "protectedButton_Click");
				Assert.Contains(Res("SelectOneDisk"), stand.Modal.All);
				// the service's policy: disk, backup disk, periodic mode, then day of week 2, 21:30, every 7 days
				string policy = stand.State("dsksfapi.state").Split('\n').First(l => l.StartsWith("policy "));
				// Only this prefix is compared, and the fields after it are left unchecked.
				Assert.StartsWith("policy DISK-0002 0 SRV-1002 0 2 3 2 77400 7 ", policy);
				Assert.Equal("Data disk", Behind.Text(f, "protectedDiskCombo"));
				Assert.Equal("1002", Behind.Text(f, "StorageIDLabel"));
				Assert.Equal(Res("WaitingForInit"), Behind.Text(f, "activityLabel"));
				DateTime due = DateTime.Parse(Behind.Text(f, "nextBackupLabel"));
				Assert.Equal(DayOfWeek.Tuesday, due.DayOfWeek);
				Assert.Equal(new TimeSpan(21, 30, 0), due.TimeOfDay);
				// The next backup must be the coming Tuesday at 21:30, at most a week away.
				Assert.InRange(due, DateTime.Now, DateTime.Now.AddDays(7));
				Assert.True(Priv.Get<Timer>(f, "statusTimer").Enabled);
			}
			});
		}

		[Fact]
		public void J7_SwitchProtectedDisk()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				// A second policy, partition 2 of DISK-0001 to SRV-1003, with periodDays
				// 0x7fffffff, which NextBackupTime shows means no next backup.
				DS_ENABLEMIRRORPARAM param = new DS_ENABLEMIRRORPARAM();
				param.mirrorConfig.diskKey.diskID = "DISK-0001";
				param.mirrorConfig.diskKey.nPartitionNo = 2;
				param.mirrorConfig.mirrorKey.diskID = "SRV-1003";
				param.mirrorConfig.schedule.periodDays = 0x7fffffff;
				Assert.Equal(0, GlobalCaller.g_apiCaller.enableMirror(ref param));
				// A snapshot of the first policy only, so its restore list gets one backup while
				// the second's stays empty.
				Assert.Equal(0, GlobalCaller.g_apiCaller.takeSnapshot(Priv.Get<DS_MIRRORCONFIG>(f, "m_currentCongif").diskKey));
				Priv.Call(f, "setupMainForm");
				// Policies are re-read after adding the second, then index 0 is selected again so
				// the current config, disk and status match the combo.
				Behind.Select(f, 0);
				Behind.Show(f);	// the combo refreshes the panel that is visible
				ComboBox combo = Priv.Get<ComboBox>(f, "protectedDiskCombo");
				// Setting SelectedIndex from code does not raise SelectionChangeCommitted, so pick
				// calls the handler itself as a user's choice would.
				Action<int> pick = i => { combo.SelectedIndex = i; Priv.Click(f, "protectedDiskCombo_SelectionChangeCommitted"); };

				pick(1);
				Assert.Equal("Program partition", combo.Text);
				Assert.Equal("1003", Behind.Text(f, "StorageIDLabel"));
				Assert.Equal("20GB", Behind.Text(f, "sizeText"));
				Assert.Equal(Res("NoSchedule"), Behind.Text(f, "nextBackupLabel"));

				Priv.Click(f, "scheduleButton_Click");
				// The schedule panel follows the selected policy: index 8, no schedule, for the
				// second, and index 0, daily at Behind.Hour, for the first.
				Assert.Equal(8, Priv.Get<ComboBox>(f, "dayCombo").SelectedIndex);
				pick(0);
				Assert.Equal(0, Priv.Get<ComboBox>(f, "dayCombo").SelectedIndex);
				Assert.Equal(new TimeSpan(Behind.Hour, 0, 0), Priv.Get<DateTimePicker>(f, "timePicker").Value.TimeOfDay);
				Assert.EndsWith(Behind.Hour.ToString("00") + ":00:00", Behind.Text(f, "nextBackLabel"));

				// Waits for the snapshot taken above to finish and appear as the last backup.
				Assert.True(Priv.Pump(() => Behind.Text(f, "lastBackLabel") != Res("NeverBackup"), 20));
				Priv.Click(f, "restoreButton_Click");
				ListView backups = Priv.Get<ListView>(f, "backupsList");
				// The backup list is rebuilt on each pick: one entry for the first policy, none
				// for the second.
				Assert.Single(backups.Items);
				pick(1);
				Assert.Empty(backups.Items);
				pick(0);
				Assert.Single(backups.Items);
			}
			});
		}
		[Fact]
		public void J8_BackUpNow()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				Environment.SetEnvironmentVariable("DSKSFAPI_SPEED", "2000000");	// ~5 s of data: status ticks see it move
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				Behind.Show(f);
				Label activity = Priv.Get<Label>(f, "activityLabel");
				ProgressBar bar = Priv.Get<ProgressBar>(f, "progressBar");
				var shown = new System.Collections.Generic.List<string>();
				// Each change of the activity text records the text, the bar value and the bar's
				// visibility, so the progress seen during the run can be checked afterwards.
				activity.TextChanged += delegate { shown.Add(activity.Text + "|" + bar.Value + "|" + bar.Visible); };
				Priv.Click(f, "backUpNowMenu_Click");
				// Backup now is disabled as soon as the menu command returns.
				Assert.False(Priv.Get<Button>(f, "backupNowButton").Enabled);
				Assert.True(Priv.Pump(() => Behind.Text(f, "lastBackupLabel") != Res("NeverBackup"), 30), string.Join("\n", shown));
				// Matches a moving-progress text followed by the bar value and True. Group 1 is
				// the percent, group 2 the KB/s and group 4 the bar value.
				var re = new System.Text.RegularExpressions.Regex("^" + Res("Sync") + @"(\d+)% complete, (\d+) KB/s, \d+ (second|minute)\(s\) left\|(\d+)\|True$");
				var moving = shown.Select(s => re.Match(s)).Where(m => m.Success).ToList();
				Assert.True(moving.Count > 0, string.Join("\n", shown));
				// The first moving reading must be strictly between 0 and 100 percent, equal to
				// the bar value, with a rate of 1250 to 2100 KB/s.
				Assert.InRange(int.Parse(moving[0].Groups[1].Value), 1, 99);
				Assert.Equal(moving[0].Groups[1].Value, moving[0].Groups[4].Value);
				Assert.InRange(int.Parse(moving[0].Groups[2].Value), 1250, 2100);
				Assert.InRange(DateTime.Parse(Behind.Text(f, "lastBackupLabel")), DateTime.Now.AddSeconds(-20), DateTime.Now);
				// A finished backup leaves a snap line for partition 0 of the data disk.
				Assert.Contains("snap DISK-0002 0 ", stand.State("dsksfapi.state"));
				// Afterwards the activity returns to WaitingForSync, the bar hides and Backup now
				// is enabled again.
				Assert.True(Priv.Pump(() => activity.Text == Res("WaitingForSync"), 5));
				Assert.False(bar.Visible);
				Assert.True(Priv.Get<Button>(f, "backupNowButton").Enabled);
			}
			});
		}

		[Fact]
		public void J9_StopCurrentActivity()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				Button stop = Priv.Get<Button>(f, "stopButton");
				Environment.SetEnvironmentVariable("DSKSFAPI_SPEED", "1000000");	// 10 s of data
				Priv.Click(f, "backupNowButton_Click");
				// Stop is enabled once the backup is under way. A backup canceled by the menu
				// command leaves no snap line.
				Assert.True(Priv.Pump(() => stop.Enabled, 10));
				Priv.Click(f, "stopCurrnetActivityMenu_Click");
				Assert.Contains("The backup of Data disk was canceled.", stand.State("dsksfapi.state"));
				Assert.True(Priv.Pump(() => Behind.Text(f, "activityLabel") == Res("WaitingForInit"), 5));
				Assert.DoesNotContain("snap DISK-0002", stand.State("dsksfapi.state"));

				// a restore from a backup: the stop is confirmed first
				Environment.SetEnvironmentVariable("DSKSFAPI_SPEED", "8000000");
				Priv.Click(f, "backupNowButton_Click");
				Assert.True(Priv.Pump(() => Behind.Text(f, "lastBackupLabel") != Res("NeverBackup"), 20));
				Priv.Click(f, "restoreButton_Click");
				// The rate is slowed before the rollback so the restore is still running when stop
				// is pressed.
				Environment.SetEnvironmentVariable("DSKSFAPI_SPEED", "1000000");
				// The rollback is started on the service directly, using the first backup listed
				// after the restore panel was opened.
				Assert.Equal(0, GlobalCaller.g_apiCaller.rollback(Priv.Get<DS_SNAPSHOT[]>(f, "currentSnapShots")[0].snapshotKey));
				// Waits until the window's status poll has stored the rollback state in
				// m_currentState.
				Assert.True(Priv.Pump(() => Priv.Get<DS_MIRRORSTAT>(f, "m_currentState").state == DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING, 10));
				Priv.Click(f, "stopButton_Click");
				Assert.Contains(Res("StopRollBackActivity"), stand.Modal.All);
				Assert.Contains("The restore of Data disk was canceled.", stand.State("dsksfapi.state"));
			}
			});
		}

		[Fact]
		public void J10_SchedulePanelApply()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				Priv.Click(f, "scheduleButton_Click");
				ComboBox day = Priv.Get<ComboBox>(f, "dayCombo");
				DateTimePicker time = Priv.Get<DateTimePicker>(f, "timePicker");
				// The default policy shows as index 0, daily, at Behind.Hour, and no backup has
				// run yet.
				Assert.Equal(0, day.SelectedIndex);
				Assert.Equal(new TimeSpan(Behind.Hour, 0, 0), time.Value.TimeOfDay);
				Assert.Equal(Res("NeverBackup"), Behind.Text(f, "lastBackLabel"));
				Assert.EndsWith(Behind.Hour.ToString("00") + ":00:00", Behind.Text(f, "nextBackLabel"));

				// Index 6 is Friday, and 7.25 hours is 07:15.
				day.SelectedIndex = 6;
				time.Value = DateTime.Today.AddHours(7.25);
				Priv.Click(f, "applyButton_Click");
				Assert.Contains("The backup schedule of Data disk is now every Friday at 07:15.", stand.State("dsksfapi.state"));
				// Apply also raises ChangeScheduleText, which Modal answers.
				Assert.Contains(Res("ChangeScheduleText"), stand.Modal.All);
				Assert.True(Priv.Pump(() => Behind.Text(f, "nextBackLabel").EndsWith("07:15:00"), 5));
				DateTime due = DateTime.Parse(Behind.Text(f, "nextBackLabel"));
				Assert.Equal(DayOfWeek.Friday, due.DayOfWeek);
				Assert.InRange(due, DateTime.Now, DateTime.Now.AddDays(7));

				// Index 8 means no schedule, and committing it disables the time picker before
				// apply.
				day.SelectedIndex = 8;
				Priv.Click(f, "dayCombo_SelectionChangeCommitted");
				Assert.False(time.Enabled);
				Priv.Click(f, "applyButton_Click");
				Assert.Contains("The backup schedule of Data disk is now no schedule.", stand.State("dsksfapi.state"));
				Assert.True(Priv.Pump(() => Behind.Text(f, "nextBackLabel") == Res("NoSchedule"), 5));
				// With no schedule the activity label reads None.
				Assert.Equal(Res("None"), Behind.Text(f, "activityLabel"));
			}
			});
		}

		[Fact]
		public void J14_StopAllBackups()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				Priv.Click(f, "backupNowButton_Click");
				Assert.True(Priv.Pump(() => Behind.Text(f, "lastBackupLabel") != Res("NeverBackup"), 20));
				Priv.Click(f, "restoreButton_Click");
				// A backup is mounted, so stopping all backups must also remove its view folder.
				Assert.Equal(0, GlobalCaller.g_apiCaller.mountSnapshot(ref Priv.Get<DS_SNAPSHOT[]>(f, "currentSnapShots")[0].snapshotKey));
				string views = Path.Combine(stand.Dir, "views");
				Assert.Single(Directory.GetDirectories(views));

				// The confirmation and the NoPolicy notice are both answered by their default
				// button. Afterwards the mount, the policy, the combo entries and the server name
				// are gone, Backup now and the status timer are off, and protect stays enabled.
				Priv.Click(f, "stopAllBackupsMenu_Click");
				Assert.Contains(Res("RemoveProtectionPart4"), stand.Modal.All);
				Assert.Contains(Res("NoPolicy"), stand.Modal.All);
				Assert.Empty(Directory.GetDirectories(views));
				Assert.DoesNotContain("policy DISK-0002", stand.State("dsksfapi.state"));
				Assert.Empty(Priv.Get<ComboBox>(f, "protectedDiskCombo").Items);
				Assert.Equal("", Behind.Text(f, "serverNameLabel"));
				Assert.False(Priv.Get<Button>(f, "backupNowButton").Enabled);
				Assert.True(Priv.Get<Button>(f, "protectedButton").Enabled);
				Assert.False(Priv.Get<Timer>(f, "statusTimer").Enabled);
			}
			});
		}

		[Fact]
		public void J15_TakeXray()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				string path = Path.Combine(stand.Dir, "xray.cab");
				stand.Modal.Answer = w =>
				{
					// The save dialog's name box is found by its suggested name, which starts with
					// dsxray_ and the current year. Putting a full path there and pressing Save
					// writes the file under the test folder.
					ComboBox name = Modal.Controls(w).OfType<ComboBox>().First(c => c.Text.StartsWith("dsxray_" + DateTime.Now.Year));
					name.Text = path;
					return Modal.Press(w, "Save");
				};
				Priv.Click(f, "takXrayMenu_Click");
				// The saved file must name the policy as disk, partition and backup disk.
				Assert.Contains("DISK-0002 part 0 -> SRV-1002", File.ReadAllText(path));
			}
			});
		}
		[Fact]
		public void StatusViewArithmetic()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = new ViewForm();
				// The percent is (done - start) / (done - start + dirty), rounded. For example,
				// 200 of 800 gives 25 and 2 of 3 gives 67. With nothing done and nothing left it
				// is 100.
				Func<uint, uint, uint, uint> percent = (start, done, dirty) => (uint)Priv.Call(f, "getCurrentPercentage", start, done, dirty);
				Assert.Equal(25u, percent(100, 300, 600));	// measured from the start of the activity
				Assert.Equal(67u, percent(0, 2, 1));
				Assert.Equal(0u, percent(0, 0, 10));
				Assert.Equal(100u, percent(0, 0, 0));

				// The speed is (end - start) / diff: 2048 over 2 gives 1024. An end below the
				// start, or a zero interval, gives 0.
				Func<uint, uint, int, double> speed = (end, start, diff) => (double)Priv.Call(f, "getSpeed", end, start, diff);
				Assert.Equal(1024d, speed(3072, 1024, 2));
				Assert.Equal(0d, speed(1024, 3072, 2));
				Assert.Equal(0d, speed(3072, 1024, 0));

				// KB/s between two status reads of the same activity; its first read, and a new activity, give 0
				DS_MIRRORSTAT stat = new DS_MIRRORSTAT();
				stat.state = DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING;
				Priv.Set(f, "m_lastState", DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING);
				// Each read first moves m_lastTime back by 4, so getCurrentSpeed sees a gap. The
				// returned rate is multiplied by the gap it actually used, which recovers the
				// amount moved.
				Func<uint, double> current = done =>
				{
					stat.curProgress.progress.snapshotProgress.totalDone = done;
					stat.curProgress.progress.rollbackProgress.totalDone = done;
					int before = Priv.Get<int>(f, "m_lastTime") - 4;
					Priv.Set(f, "m_lastTime", before);
					double kbs = (double)Priv.Call(f, "getCurrentSpeed", stat);
					return kbs * (Priv.Get<int>(f, "m_lastTime") - before);	// KB moved
				};
				Assert.Equal(0d, current(1000000));
				// 5096000 - 1000000 = 4096000 comes back as 4000 KB, so totals are divided by
				// 1024.
				Assert.Equal(4000d, current(5096000), 6);
				stat.state = DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING;
				Assert.Equal(0d, current(9192000));

				// Seconds left are dirty / 1024 / rate. 61440 at rate 2 is 30 s, and 92160 at rate
				// 1 is 90 s, shown as 1 minute. 8400 s shows as 2 hours and 9600 s as 3, so hours
				// go to the nearest. A zero rate gives null.
				Func<double, uint, string> left = (kbs, dirty) => (string)Priv.Call(f, "calculateLeftTime", kbs, dirty);
				Assert.Null(left(0, 1000));
				Assert.Equal("30" + Res("SecondLeft"), left(2, 61440));
				Assert.Equal("1" + Res("MinutesLeft"), left(1, 92160));
				Assert.Equal("2" + Res("HoursLeft"), left(1, 8400 * 1024));	// 2 h 20 min
				Assert.Equal("3" + Res("HoursLeft"), left(1, 9600 * 1024));	// 2 h 40 min
			}
			});
		}

		[Fact]
		public void NextBackupTime()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = new ViewForm();
				Func<int, int, int, int, DateTime> next = (dayOfWeek, start, period, init) =>
				{
					DS_SCHEDULE s = new DS_SCHEDULE { dayOfWeek = dayOfWeek, startTime = start, periodDays = period };
					int t = (int)Priv.Call(f, "getNextSyncTime", s, init);
					// A result of 0 means no next backup and maps to MinValue. Any other result is
					// Unix seconds shown in local time.
					return t == 0 ? DateTime.MinValue : DateTimeOffset.FromUnixTimeSeconds(t).LocalDateTime;
				};
				DateTime today = DateTime.Today;
				int wday = (int)today.DayOfWeek;
				// Start 0, midnight, has passed today, so a daily run is due tomorrow. Start
				// 86399, 23:59:59, is still ahead and is due today.
				Assert.Equal(today.AddDays(1), next(-1, 0, 1, 0));	// daily, the hour has passed today
				Assert.Equal(today.AddSeconds(86399), next(-1, 86399, 1, 0));
				// Weekly: tomorrow's weekday at midnight is one day ahead. Today's weekday at
				// midnight has passed and moves a full week on, but at 23:59:59 it is due today.
				Assert.Equal(today.AddDays(1), next((wday + 1) % 7, 0, 7, 0));	// weekly
				Assert.Equal(today.AddDays(7), next(wday, 0, 7, 0));
				Assert.Equal(today.AddSeconds(86399), next(wday, 86399, 7, 0));
				// The policy is enabled at noon three days from now, so the first daily midnight
				// run is on day four.
				int enabled = (int)new DateTimeOffset(today.AddDays(3).AddHours(12)).ToUnixTimeSeconds();
				Assert.Equal(today.AddDays(4), next(-1, 0, 1, enabled));	// not before the policy was enabled
				// A period of 0x7fffffff or 0 days gives no next time.
				Assert.Equal(DateTime.MinValue, next(-1, 0, 0x7fffffff, 0));	// no schedule
				Assert.Equal(DateTime.MinValue, next(-1, 0, 0, 0));
			}
			});
		}

		[Fact]
		public void StatusViewLostDisks()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				// machine points DEMOUI_MACHINE at an edited file, or unsets it on null. One
				// status tick then makes the window re-read the disks.
				Action<string> machine = edits =>
				{
					Environment.SetEnvironmentVariable("DEMOUI_MACHINE", edits == null ? null : stand.Machine(edits));
					Priv.Click(f, "statusTimer_Tick");
				};
				// Each edit comments out one line: the server disk SRV-1002 or the data disk
				// DISK-0002. mirror ends in a newline, so joining the two gives one edit list for
				// Machine to split.
				const string mirror = "serverdisk backup-server SRV-1002|# gone\n", primary = "disk      DISK-0002 1 10240 Data disk|# gone";
				machine(mirror);
				Assert.Equal(Res("MirrorDiskLost"), Behind.Text(f, "statusLabel"));
				Assert.Equal(Res("MirrorDiskLost"), Behind.Text(f, "serverNameLabel"));
				Assert.Equal(Res("NotAvailable"), Behind.Text(f, "StorageIDLabel"));
				Assert.Equal(Res("Unknown"), Behind.Text(f, "lastBackupLabel"));
				Assert.Equal(Res("Unknown"), Behind.Text(f, "nextBackupLabel"));
				Assert.False(Priv.Get<Button>(f, "backupNowButton").Enabled);

				machine(primary);
				Assert.Equal(Res("PrimaryDiskLost"), Behind.Text(f, "statusLabel"));
				Assert.Equal(Res("Unknown"), Behind.Text(f, "sizeText"));
				// With the data disk gone, the combo names it from its key as Offline(Disk id
				// Partition n).
				Assert.Equal("Offline(Disk DISK-0002 Partition 0)", Behind.Text(f, "protectedDiskCombo"));
				Assert.Equal(Res("NeverBackup"), Behind.Text(f, "lastBackupLabel"));
				Assert.Equal(Res("Unknown"), Behind.Text(f, "nextBackupLabel"));
				Assert.False(Priv.Get<Button>(f, "backupNowButton").Enabled);

				machine(mirror + primary);
				Assert.Equal(Res("BothDiskLost"), Behind.Text(f, "statusLabel"));
				Assert.Equal(Res("MirrorOffline"), Behind.Text(f, "serverNameLabel"));
				Assert.Equal(Res("Unknown"), Behind.Text(f, "lastBackupLabel"));

				machine(null);	// the disks are back
				Assert.Equal(Res("Normal"), Behind.Text(f, "statusLabel"));
				Assert.Equal("Data disk", Behind.Text(f, "protectedDiskCombo"));
				Assert.Equal("1002", Behind.Text(f, "StorageIDLabel"));
				Assert.True(Priv.Get<Button>(f, "backupNowButton").Enabled);
			}
			});
		}

		[Fact]
		public void UnknownDiskKey()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				// The config's disk and backup keys both get the given id and partition. Both
				// lookups take their results by reference, which Invoke writes back into args. The
				// server lookup must yield MirrorDiskLost and NotAvailable, and the disk name is
				// returned.
				Func<string, int, string> name = (id, part) =>
				{
					DS_MIRRORCONFIG config = new DS_MIRRORCONFIG();
					config.diskKey.diskID = id;
					config.diskKey.nPartitionNo = part;
					config.mirrorKey = config.diskKey;
					Priv.Set(f, "m_currentCongif", config);
					object[] args = { "", "" };
					Priv.Call(f, "getBackupServerName", args);
					Assert.Equal(new object[] { Res("MirrorDiskLost"), Res("NotAvailable") }, args);
					args = new object[] { "" };
					Priv.Call(f, "getCurrentDiskInfo", args);
					return (string)args[0];
				};
				// Neither an unknown disk id nor an unknown partition of a known disk is found, so
				// both fall back to the Offline text, and the connection stays up.
				Assert.Equal("Offline(Disk DISK-9999 Partition 0)", name("DISK-9999", 0));
				Assert.Equal("Offline(Disk DISK-0002 Partition 7)", name("DISK-0002", 7));
				Assert.False(GlobalCaller.g_apiCaller.isNoConnection);
			}
			});
		}
	}
}
