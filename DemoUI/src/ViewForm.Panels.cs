/*
 * Sets the form's captions from resource strings, switches between the status, schedule and
 * restore panels, and converts schedules to and from the day combo and time picker. It also works
 * out the next backup time and lists a policy's snapshots from unmanaged memory. The panels work
 * on the policy held in m_currentCongif and m_currentDisk, and cache the last mirror status in
 * m_currentState. Snapshot lists returned by the service are walked entry by entry with
 * Marshal.PtrToStructure and released through freeSnapshotList, which also keeps m_snapshotList
 * from being freed twice. When a disk is lost or the service check fails, groups of buttons and
 * menu items are disabled.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.InteropServices;
using DemoUI.DsApiStructure;

namespace DemoUI
{
	public partial class ViewForm : System.Windows.Forms.Form
	{
		#region captions
		private void updateUIText()
		{
			// Every caption is looked up by resource key; a key the config does not resolve gives
			// whatever getRescoureString returns for it.
			LoadingConfig config = GlobalCaller.g_config;
			protectDiskLabel.Text		= config.getRescoureString("ProtectDiskLabel");
			label1.Text					= config.getRescoureString("SizeLabel");
			label2.Text					= config.getRescoureString("ServerLabel");
			label13.Text				= config.getRescoureString("StorageIDText");
			label3.Text					= config.getRescoureString("StatusLabel");
			label4.Text					= config.getRescoureString("ActivityLabel");
			label5.Text					= config.getRescoureString("ProgressLabel");
			label6.Text					= config.getRescoureString("LastBackupLabel");
			// The second last-backup and next-backup labels copy the texts of label6 and label7,
			// so those two must be assigned first.
			label11.Text				= label6.Text;
			label7.Text					= config.getRescoureString("NextBackupLabel");
			label10.Text				= label7.Text;
			label8.Text					= config.getRescoureString("DayLabel");
			label9.Text					= config.getRescoureString("TimeLabel");
			label12.Text				= config.getRescoureString("BackupsLabel");

			protectedButton.Text		= config.getRescoureString("ProtectDiskButton");
			statusButton.Text			= config.getRescoureString("StatusView");
			scheduleButton.Text			= config.getRescoureString("ScheduleButton");
			restoreButton.Text			= config.getRescoureString("RestoreButton");
			backupNowButton.Text		= config.getRescoureString("BackupNowButton");
			stopButton.Text				= config.getRescoureString("StopActivityButton");
			applyButton.Text			= config.getRescoureString("ApplyButton");
			viewBackupButton.Text		= config.getRescoureString("ViewBackUPTitle");
			closeViewButton.Text		= config.getRescoureString("UnmountViewTitle");
			restoreDiskButton.Text		= config.getRescoureString("RestoreDiskButton");
			recoveryPasswordButton.Text	= config.getRescoureString("RecCDTitle");
			groupBox.Text				= config.getRescoureString("BackSchedule");
			backupDateColumn.Text		= config.getRescoureString("BackupDateColumn");
			viewColumn.Text				= config.getRescoureString("ViewColumn");

			menuItem1.Text				= config.getRescoureString("FileMenu");
			// Menu items that mirror a button reuse that button's text, so the buttons above must
			// be captioned before these lines.
			protectDiskMenu.Text		= protectedButton.Text;
			stopAllBackupsMenu.Text		= config.getRescoureString("StopAllMenu");
			backUpNowMenu.Text			= backupNowButton.Text;
			stopCurrnetActivityMenu.Text = stopButton.Text;
			takXrayMenu.Text			= config.getRescoureString("TakeXrayMenu");
			repairConnectionMenu.Text	= config.getRescoureString("RepairConnectionTitle");
			remoteBootMenu.Text			= config.getRescoureString("PXEDlgTitle");
			menuItem4.Text				= config.getRescoureString("LicenseMenu");
			addLicenseMenuItem.Text		= config.getRescoureString("AddLicenseButtonText");
			activationMenuItem.Text		= config.getRescoureString("OfflineActivityTitle");
			exitMenuItem.Text			= config.getRescoureString("ExitButtonText");
			menuItem9.Text				= config.getRescoureString("ViewMenu");
			statusMenuItem.Text			= statusButton.Text;
			scheduleMenuItem.Text		= scheduleButton.Text;
			restoreMenuItem.Text		= restoreButton.Text;
			menuItem10.Text				= config.getRescoureString("NotificationsMenu");
			menuItem13.Text				= config.getRescoureString("HelpMenu");
			helpMenu.Text				= config.getRescoureString("HelpTopicsMenu");
			aboutMenuItem.Text			= config.getRescoureString("AboutMenu");

			// Refilling the combo picks up the current culture's day names, and it resets the
			// selection to index 0, so a stored schedule has to be shown again after this call.
			fillDayCombo(dayCombo);
		}

		/// <summary>
		/// The schedule choices, shared with the protectdisk wizard: index 0 every day, 1 to 7
		/// Sunday to Saturday, 8 no schedule.
		/// </summary>
		internal static void fillDayCombo(ComboBox combo)
		{
			// Clearing first keeps repeated calls from stacking a second set of entries.
			combo.Items.Clear();
			combo.Items.Add(GlobalCaller.g_config.getRescoureString("EveryDay"));
			// DayNames starts with Sunday, so Sunday lands at index 1 and Saturday at index 7;
			// this matches tm_wday, where Sunday is 0.
			combo.Items.AddRange(CultureInfo.CurrentCulture.DateTimeFormat.DayNames);
			combo.Items.Add(GlobalCaller.g_config.getRescoureString("NoSchedule"));
			combo.SelectedIndex = 0;
		}

		/// <summary>
		/// Writes a choice of fillDayCombo's combo and a time of day into a schedule.
		/// </summary>
		internal static void setSchedule(ref DS_SCHEDULE schedule, int dayIndex, DateTime time)
		{
			// startTime is seconds after midnight and the seconds of the time are dropped: 14:30
			// gives 14*3600 + 30*60 = 52200.
			schedule.scheduleType	= DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_PERIOD;
			schedule.startTime		= time.Hour * 3600 + time.Minute * 60;
			// Indices 1 to 7 become 0 to 6 with Sunday as 0; "every day" (0) and "no schedule" (8)
			// both become -1.
			schedule.dayOfWeek		= (dayIndex >= 1 && dayIndex <= 7) ? dayIndex - 1 : -1;
			// Index 8 stores 0x7fffffff, which getNextSyncTime and updateScheduleView read back as
			// no schedule; otherwise the period is 1 day for every day and 7 for a weekday. For
			// example, index 3 (Tuesday) gives dayOfWeek 2 and periodDays 7.
			schedule.periodDays		= (dayIndex == 8) ? 0x7fffffff : (schedule.dayOfWeek < 0 ? 1 : 7);
		}
		#endregion

		#region tab panels
		private void statusButton_Click(object sender, System.EventArgs e)
		{
			// The tab is switched before the service check, so the panel changes even when that
			// check disables the buttons and stops statusTimer.
			selectTab(Tab_Panel.STATUS_PANEL, statusButton);
			if (checkService())
			{
				switchButtonEnable(false);
				statusTimer.Stop();
				return;
			}
			DS_MIRRORSTAT stat = new DS_MIRRORSTAT();
			// The panel and m_currentState are refreshed only when getMirrorStat returns 0; on
			// failure the previous values stay on screen.
			if (GlobalCaller.g_apiCaller.getMirrorStat(m_currentCongif.diskKey, ref stat) == 0)
			{
				m_currentState = stat;
				updateStautsView(stat, m_currentDisk);
			}
		}

		private void scheduleButton_Click(object sender, System.EventArgs e)
		{
			selectTab(Tab_Panel.SCHEDULE_PANEL, scheduleButton);
			if (checkService())
			{
				switchButtonEnable(false);
				statusTimer.Stop();
				return;
			}
			DS_MIRRORSTAT stat = new DS_MIRRORSTAT();
			if (GlobalCaller.g_apiCaller.getMirrorStat(m_currentCongif.diskKey, ref stat) == 0)
			{
				m_currentState = stat;
				updateScheduleView(stat);
			}
		}

		private void restoreButton_Click(object sender, System.EventArgs e)
		{
			selectTab(Tab_Panel.RESTORE_PANEL, restoreButton);
			// After the list is rebuilt no row is selected, so the three buttons that act on a
			// selected backup start disabled.
			updateRestoreView();
			viewBackupButton.Enabled = false;
			closeViewButton.Enabled = false;
			restoreDiskButton.Enabled = false;
		}

		// the flat button marks the panel shown
		private void selectTab(Tab_Panel panel, Button button)
		{
			// currentTabPanel is set before updatePanel runs. All three buttons are reset to
			// Standard before the chosen one is made Flat, so only one of them looks selected.
			currentTabPanel = panel;
			updatePanel();
			statusButton.FlatStyle = FlatStyle.Standard;
			scheduleButton.FlatStyle = FlatStyle.Standard;
			restoreButton.FlatStyle = FlatStyle.Standard;
			button.FlatStyle = FlatStyle.Flat;
		}
		#endregion

		private void backupNowButton_Click(object sender, System.EventArgs e)
		{
			// While checkService reports true, the buttons are switched off and the timer stopped
			// without asking for a snapshot.
			if (checkService())
			{
				switchButtonEnable(false);
				statusTimer.Stop();
				return;
			}
			// the service syncs the data, then takes the snapshot (state SNAPSHOTING)
			int ret = GlobalCaller.g_apiCaller.takeSnapshot(m_currentCongif.diskKey);
			// On a nonzero return the service's error text is shown and the buttons stay enabled,
			// so the user can try again.
			if (ret != 0)
			{
				string errMsg = "";
				GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
				MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"),
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Only a successful request disables the backup-now button and its menu item; nothing
			// in this method re-enables them.
			backupNowButton.Enabled = false;
			backUpNowMenu.Enabled = false;
		}

		#region schedule
		private void updateScheduleView(DS_MIRRORSTAT mirrorStat)
		{
			// last and next backup are worked out by the status view
			updateStautsView(mirrorStat, m_currentDisk);
			DS_SCHEDULE schedule = m_currentCongif.schedule;
			// The 0x7fffffff marker written by setSchedule maps back to the "no schedule" entry.
			if (schedule.periodDays == 0x7fffffff)
			{
				dayCombo.SelectedIndex = 8;
			}
			else
			{
				// A 7-day period selects dayOfWeek + 1; for example, dayOfWeek 2 selects index 3
				// (Tuesday). Any other period, including 1, selects "every day".
				dayCombo.SelectedIndex = (schedule.periodDays == 7) ? schedule.dayOfWeek + 1 : 0;
			}
			// The stored seconds are added to today's midnight, so 52200 shows as 14:30.
			timePicker.Value = DateTime.Today.AddSeconds(schedule.startTime);
			// The time is disabled only for "no schedule", because no start time applies then.
			timePicker.Enabled = (dayCombo.SelectedIndex != 8);
		}

		private void reSetschedule(ref DS_MIRRORCONFIG config)
		{
			// The combo and picker values are written through ref into the caller's
			// config.schedule.
			setSchedule(ref config.schedule, dayCombo.SelectedIndex, timePicker.Value);
		}

		/// <summary>
		/// Next scheduled backup (time_t) after now, not before the policy was enabled; 0 when
		/// there is no schedule.
		/// </summary>
		private int getNextSyncTime(ref DS_SCHEDULE schedule, int initSyncTime)
		{
			// A zero or negative period is treated like the no-schedule marker.
			if (schedule.periodDays == 0x7fffffff || schedule.periodDays <= 0)
			{
				return 0;
			}
			// The later of now and initSyncTime is used, so a policy enabled in the future gets no
			// backup before that time.
			int now = Math.Max(getCurrentTime(), initSyncTime);
			// localtime returns a pointer to a C struct tm, which is copied into a managed TM.
			TM tm = (TM)Marshal.PtrToStructure(DsApiWrapper.localtime(ref now), typeof(TM));
			// Worked out in local time, so that a daylight-saving change before then is kept.
			if (schedule.dayOfWeek >= 0)
			{
				// This moves forward to the target weekday. For example, on a Thursday (4) with a
				// Tuesday (2) target, (2 - 4 + 7) % 7 = 5 days ahead; on the same weekday it moves
				// 0 days.
				tm.tm_mday += (schedule.dayOfWeek - tm.tm_wday + 7) % 7;
			}
			tm.tm_hour = 0;
			tm.tm_min = 0;
			// The whole start time goes into tm_sec and mktime normalises it: 52200 seconds
			// becomes 14:30:00. tm_isdst = -1 lets mktime choose whether daylight saving applies
			// on that day.
			tm.tm_sec = schedule.startTime;
			tm.tm_isdst = -1;
			// mktime rewrites the struct it gets, so the un-normalised tm is kept for adding the
			// period below.
			TM first = tm;
			int next = DsApiWrapper.mktime(ref first);
			// If the first candidate is not after the base time, one period is added: the next day
			// for a daily schedule, or the same weekday a week on.
			if (next <= now)
			{
				tm.tm_mday += schedule.periodDays;
				next = DsApiWrapper.mktime(ref tm);
			}
			return next;
		}
		#endregion

		#region time
		// local time now, in seconds since 1970
		private int getCurrentTime()
		{
			// GetLocalTime gives wall-clock fields. These are converted to tm's conventions, with
			// the year counted from 1900 and the month from 0, and mktime reads them as local
			// time.
			SYSTEMTIME st = new SYSTEMTIME();
			DsApiWrapper.GetLocalTime(ref st);
			TM tm = new TM();
			tm.tm_year = st.wYear - 1900;
			tm.tm_mon = st.wMonth - 1;
			tm.tm_mday = st.wDay;
			tm.tm_hour = st.wHour;
			tm.tm_min = st.wMinute;
			tm.tm_sec = st.wSecond;
			tm.tm_isdst = -1;
			return DsApiWrapper.mktime(ref tm);
		}

		private string getSanpshotTimeString(int time)
		{
			// localtime turns the time_t back into local fields, which are offset back to a
			// calendar year and a 1-based month.
			TM tm = (TM)Marshal.PtrToStructure(DsApiWrapper.localtime(ref time), typeof(TM));
			DateTime local = new DateTime(tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_mday, tm.tm_hour, tm.tm_min, tm.tm_sec);
			// isUSTimeFormate, set at load from the culture's long time pattern, chooses 12-hour
			// time with AM/PM or 24-hour time.
			return local.ToShortDateString() + " " + local.ToString(isUSTimeFormate ? "hh:mm:ss tt" : "HH:mm:ss");
		}
		#endregion

		#region snapshots
		private void freeSnapshotList(DS_SNAPSHOTLIST list)
		{
			// A zero pointer means the list was never filled or has already been released.
			if (list.list == IntPtr.Zero)
			{
				return;
			}
			// m_snapshotList is freed from several places: forget it so it is freed once
			if (list.list == m_snapshotList.list)
			{
				// The field is reset before the free, so a later call with m_snapshotList returns
				// early at the zero-pointer check.
				m_snapshotList = new DS_SNAPSHOTLIST();
			}
			GlobalCaller.g_apiCaller.freeSnapshotList(list, 1);
		}

		private void getLatestSnapshot()
		{
			// Starting from a default snapshot means a failed query or an empty list leaves
			// latestSnapShot empty.
			latestSnapShot = new DS_SNAPSHOT();
			DS_SNAPSHOTLIST list = new DS_SNAPSHOTLIST();
			int ret = GlobalCaller.g_apiCaller.getSnapshotsInfo(DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK, m_currentCongif.diskKey, ref list);
			if (ret != 0)
			{
				string msg = "";
				GlobalCaller.g_apiCaller.formatErrMsg(ret, ref msg);
				return;
			}
			IntPtr ptr = list.list;
			// Entries sit back to back in unmanaged memory, so the pointer steps by the marshalled
			// size of each entry.
			for (int i = 0; i < list.nCount; i++)
			{
				DS_SNAPSHOT snapshot = (DS_SNAPSHOT)Marshal.PtrToStructure(ptr, typeof(DS_SNAPSHOT));
				// The strict comparison keeps the first of any snapshots that share the newest
				// time.
				if (snapshot.snapshotKey.snapshotTime > latestSnapShot.snapshotKey.snapshotTime)
				{
					latestSnapShot = snapshot;
				}
				ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(snapshot));
			}
			freeSnapshotList(list);
		}

		/// <summary>
		/// Lists the backups of the current policy; m_snapshotList stays allocated because the
		/// ownerKey of each entry of currentSnapShots points into it.
		/// </summary>
		private void updateRestoreView()
		{
			// Callers on another thread are marshalled onto the UI thread, because the list view
			// may only be touched there.
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(updateRestoreView));
				return;
			}
			// The view is cleared and the old list freed before the service check, so a failure
			// leaves an empty view rather than entries into freed memory.
			backupsList.Items.Clear();
			currentSnapShots = new DS_SNAPSHOT[0];
			freeSnapshotList(m_snapshotList);
			if (checkService())
			{
				switchButtonEnable(false);
				statusTimer.Stop();
				return;
			}
			DS_SNAPSHOTLIST list = new DS_SNAPSHOTLIST();
			int ret = GlobalCaller.g_apiCaller.getSnapshotsInfo(DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK, m_currentCongif.diskKey, ref list);
			if (ret != 0)
			{
				string msg = "";
				GlobalCaller.g_apiCaller.formatErrMsg(ret, ref msg);
				return;
			}
			// The new list is kept here and is only freed by the next refresh or by a change of
			// disk.
			m_snapshotList = list;
			currentSnapShots = new DS_SNAPSHOT[list.nCount];
			IntPtr ptr = list.list;
			for (int i = 0; i < list.nCount; i++)
			{
				currentSnapShots[i] = (DS_SNAPSHOT)Marshal.PtrToStructure(ptr, typeof(DS_SNAPSHOT));
				ListViewItem item = new ListViewItem(getSanpshotTimeString(currentSnapShots[i].snapshotKey.snapshotTime));
				// The Yes/No text records whether the backup is mounted; hasMountSnapshotInList
				// compares against this same "YesText" string.
				item.SubItems.Add(GlobalCaller.g_config.getRescoureString(currentSnapShots[i].timeview != IntPtr.Zero ? "YesText" : "NoText"));
				backupsList.Items.Add(item);
				ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(currentSnapShots[i]));
			}
		}
		#endregion

		#region lost disks
		// no policy left
		private void switchLabel()
		{
			// Clears every value label so that nothing from a removed policy stays on screen.
			sizeText.Text = "";
			serverNameLabel.Text = "";
			StorageIDLabel.Text = "";
			statusLabel.Text = "";
			activityLabel.Text = "";
			lastBackupLabel.Text = "";
			nextBackupLabel.Text = "";
			lastBackLabel.Text = "";
			nextBackLabel.Text = "";
		}

		// the protected disk is lost: nothing to back up or restore to
		private void switchButtonPrimaryOffline()
		{
			backupNowButton.Enabled = false;
			backUpNowMenu.Enabled = false;
			stopButton.Enabled = false;
			stopCurrnetActivityMenu.Enabled = false;
			applyButton.Enabled = false;
			restoreDiskButton.Enabled = false;
		}

		// the backup disk is lost: its backups cannot be viewed either
		private void switchButtonMirrorOffline()
		{
			// A lost backup disk also disables all the actions that are disabled for a lost
			// protected disk.
			switchButtonPrimaryOffline();
			viewBackupButton.Enabled = false;
			closeViewButton.Enabled = false;
			recoveryPasswordButton.Enabled = false;
		}

		private void switchButtonOffline()
		{
			// Disables the same controls as a lost backup disk.
			switchButtonMirrorOffline();
		}
		#endregion
	}
}
