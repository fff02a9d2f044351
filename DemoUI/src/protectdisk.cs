/*
 * The protect-a-disk wizard. Page one lists the disks the service can protect, page two the disks
 * on the backup servers that can hold a backup of the chosen one (whole disks for a whole disk,
 * partitions for a partition; the service leaves out those too small), page three the schedule,
 * with the choices of the main window's schedule panel. Finish enables the policy through the
 * service; on success the dialog closes and getProtectDiskKey returns the protected disk's key.
 * ClickCancel stays true when the dialog closes any other way.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DemoUI.DsApiStructure;

namespace DemoUI
{
	/// <summary>
	/// protectdisk
	/// </summary>
	public class protectdisk : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label instructionLabel;
		private System.Windows.Forms.ListBox diskList;
		private System.Windows.Forms.Label dayLabel;
		private System.Windows.Forms.ComboBox dayCombo;
		private System.Windows.Forms.Label timeLabel;
		private System.Windows.Forms.DateTimePicker timePicker;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Page now on screen; nextButton_Click and backButton_Click pick the next step from it.
		/// </summary>
		private Page_Step currentPage;
		/// <summary>
		/// Index-aligned with diskList's items on page one, so SelectedIndex picks the disk
		/// directly.
		/// </summary>
		private DS_DISK[] eligibleDisks;
		/// <summary>
		/// Index-aligned with diskList's items on page two, in the same way.
		/// </summary>
		private DS_DISK[] mirrorDisks;
		private DS_DISK primaryDisk;
		private DS_DISK mirrorDisk;
		/// <summary>
		/// Stays default until enableMirror succeeds.
		/// </summary>
		private DSKEY_DISK protectKey;
		/// <summary>
		/// Cleared only by a successful enableDisk.
		/// </summary>
		private bool isCancel = true;

		/// <summary>
		/// existingMirrorServerNames holds the backup servers existing policies use.
		/// </summary>
		public protectdisk(string startupPath, string[] existingMirrorServerNames)
		{
			InitializeComponent();
			updateUIText();
		}
		/// <summary>
		/// Dispose
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.instructionLabel = new System.Windows.Forms.Label();
			this.diskList = new System.Windows.Forms.ListBox();
			this.dayLabel = new System.Windows.Forms.Label();
			this.dayCombo = new System.Windows.Forms.ComboBox();
			this.timeLabel = new System.Windows.Forms.Label();
			this.timePicker = new System.Windows.Forms.DateTimePicker();
			this.backButton = new System.Windows.Forms.Button();
			this.nextButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.instructionLabel.Location = new System.Drawing.Point(24, 16);
			this.instructionLabel.Name = "instructionLabel";
			this.instructionLabel.Size = new System.Drawing.Size(384, 23);
			this.instructionLabel.TabIndex = 0;
			this.diskList.Location = new System.Drawing.Point(24, 48);
			this.diskList.Name = "diskList";
			this.diskList.Size = new System.Drawing.Size(384, 160);
			this.diskList.TabIndex = 1;
			this.dayLabel.Location = new System.Drawing.Point(24, 56);
			this.dayLabel.Name = "dayLabel";
			this.dayLabel.Size = new System.Drawing.Size(120, 23);
			this.dayLabel.TabIndex = 2;
			this.dayCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.dayCombo.Location = new System.Drawing.Point(24, 88);
			this.dayCombo.Name = "dayCombo";
			this.dayCombo.Size = new System.Drawing.Size(120, 21);
			this.dayCombo.TabIndex = 3;
			this.dayCombo.SelectedIndexChanged += new System.EventHandler(this.dayCombo_SelectedIndexChanged);
			this.timeLabel.Location = new System.Drawing.Point(192, 56);
			this.timeLabel.Name = "timeLabel";
			this.timeLabel.Size = new System.Drawing.Size(96, 23);
			this.timeLabel.TabIndex = 4;
			this.timePicker.CustomFormat = "hh:mm tt";
			this.timePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.timePicker.Location = new System.Drawing.Point(192, 88);
			this.timePicker.Name = "timePicker";
			this.timePicker.ShowUpDown = true;
			this.timePicker.Size = new System.Drawing.Size(96, 20);
			this.timePicker.TabIndex = 5;
			this.timePicker.Value = System.DateTime.Today;
			this.backButton.Location = new System.Drawing.Point(160, 232);
			this.backButton.Name = "backButton";
			this.backButton.TabIndex = 6;
			this.backButton.Click += new System.EventHandler(this.backButton_Click);
			this.nextButton.Location = new System.Drawing.Point(240, 232);
			this.nextButton.Name = "nextButton";
			this.nextButton.TabIndex = 7;
			this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
			this.cancelButton.Location = new System.Drawing.Point(332, 232);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(432, 272);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.nextButton);
			this.Controls.Add(this.backButton);
			this.Controls.Add(this.timePicker);
			this.Controls.Add(this.timeLabel);
			this.Controls.Add(this.dayCombo);
			this.Controls.Add(this.dayLabel);
			this.Controls.Add(this.diskList);
			this.Controls.Add(this.instructionLabel);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "protectdisk";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.protectdisk_Load);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// No policy was enabled.
		/// </summary>
		public bool ClickCancel
		{
			get { return isCancel; }
		}
		/// <summary>
		/// Primary disk key of the new policy; empty when none was enabled.
		/// </summary>
		public DSKEY_DISK getProtectDiskKey()
		{
			return protectKey;
		}

		private void protectdisk_Load(object sender, System.EventArgs e)
		{
			// Start on page one; showing it also loads the eligible disks.
			showPage(Page_Step.DISK_SELECTION_PAGE);
		}

		private void showPage(Page_Step page)
		{
			currentPage = page;
			// The schedule page hides the list and shows the day and time controls; both disk
			// pages share the one list box.
			bool isSchedule = (page == Page_Step.BACKUP_SCHEDULE_PAGE);
			diskList.Visible = !isSchedule;
			dayLabel.Visible = isSchedule;
			dayCombo.Visible = isSchedule;
			timeLabel.Visible = isSchedule;
			timePicker.Visible = isSchedule;
			backButton.Enabled = (page != Page_Step.DISK_SELECTION_PAGE);
			// Next becomes Finish on the last page; this text is set here, not in updateUIText,
			// because it changes with the page.
			nextButton.Text = GlobalCaller.g_config.getRescoureString(isSchedule ? "FinishButton" : "NextButton");
			switch (page)
			{
				case Page_Step.DISK_SELECTION_PAGE:
					instructionLabel.Text = GlobalCaller.g_config.getRescoureString("SelectDiskText");
					// The disk pages query the service every time they are shown, so going Back
					// reloads the list and drops the earlier selection in it.
					eligibleDisks = getDisks(DS_ENUM_DISKSFILTER.DS_DFILTER_ELIGIBLE, IntPtr.Zero, (int)DS_ENUM_DMASK.DS_DMASK_NONE);
					fillDiskList(eligibleDisks, false);
					break;
				case Page_Step.BACKUP_LOCATION_PAGE:
					instructionLabel.Text = GlobalCaller.g_config.getRescoureString("SelectBackupDiskText");
					// the service offers the disks large enough for the chosen one
					IntPtr pKey = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSKEY_DISK)));
					// The key is copied into unmanaged memory because getDiskInfo takes it as a
					// pointer.
					Marshal.StructureToPtr(primaryDisk.diskKey, pKey, false);
					// Partition number 0 picks the filter for whole disks, any other number the
					// one for partitions; e.g. nPartitionNo 2 asks for
					// DS_DFILTER_ELIGIBLEMIRSPART.
					mirrorDisks = getDisks(primaryDisk.diskKey.nPartitionNo == 0 ? DS_ENUM_DISKSFILTER.DS_DFILTER_ELIGIBLEMIRSNOPART : DS_ENUM_DISKSFILTER.DS_DFILTER_ELIGIBLEMIRSPART,
						pKey, (int)DS_ENUM_DMASK.DS_DMASK_SVRPROPERTY);
					// The key memory is needed only during the call; getDisks has already copied
					// its results out.
					Marshal.DestroyStructure(pKey, typeof(DSKEY_DISK));
					Marshal.FreeHGlobal(pKey);
					fillDiskList(mirrorDisks, true);
					break;
				case Page_Step.BACKUP_SCHEDULE_PAGE:
					instructionLabel.Text = GlobalCaller.g_config.getRescoureString("SelectScheduleText");
					break;
			}
		}

		/// <summary>
		/// Reads a disk list of the service; an error is shown and gives an empty list.
		/// </summary>
		private DS_DISK[] getDisks(DS_ENUM_DISKSFILTER filter, IntPtr keyPtr, int mask)
		{
			DS_DISKLIST list = new DS_DISKLIST();
			int ret = GlobalCaller.g_apiCaller.getDiskInfo(filter, keyPtr, mask, 0, ref list);
			// On error the message is shown and an empty array is returned, so the page lists
			// nothing and Next only warns.
			if (ret != 0)
			{
				showError(ret);
				return new DS_DISK[0];
			}
			// Walks nCount structures laid out back to back, stepping by the marshaled size; e.g.
			// three entries of size S sit at list, list+S and list+2S.
			DS_DISK[] disks = new DS_DISK[list.nCount];
			IntPtr ptr = list.list;
			for (int i = 0; i < list.nCount; i++)
			{
				disks[i] = (DS_DISK)Marshal.PtrToStructure(ptr, typeof(DS_DISK));
				ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(disks[i]));
			}
			// Freed once every entry has been copied out.
			GlobalCaller.g_apiCaller.freeDiskList(list, 1);
			return disks;
		}

		private void fillDiskList(DS_DISK[] disks, bool withServer)
		{
			// Item i always describes disks[i]; nextButton_Click relies on this when it indexes by
			// SelectedIndex.
			diskList.Items.Clear();
			foreach (DS_DISK disk in disks)
			{
				// Sectors times bytes per sector, divided by 1024^3; e.g. 4194304 sectors of 512
				// bytes give 2147483648 bytes, shown as "2.0GB".
				double sizeInGB = ((double)(disk.diskSize.sectors * disk.diskSize.bytesPerSector)) / 1073741824.0;
				string text = disk.diskName + " (" + sizeInGB.ToString("0.0") + "GB)";
				if (withServer)
				{
					// Backup disks are prefixed with their server name.
					text = disk.svrProp.serverName + ": " + text;
				}
				diskList.Items.Add(text);
			}
		}

		private void nextButton_Click(object sender, System.EventArgs e)
		{
			switch (currentPage)
			{
				case Page_Step.DISK_SELECTION_PAGE:
				case Page_Step.BACKUP_LOCATION_PAGE:
					// Both disk pages need a selection before moving on; with an empty list this
					// always warns.
					if (diskList.SelectedIndex < 0)
					{
						MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("SelectOneDisk"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}
					if (currentPage == Page_Step.DISK_SELECTION_PAGE)
					{
						primaryDisk = eligibleDisks[diskList.SelectedIndex];
						showPage(Page_Step.BACKUP_LOCATION_PAGE);
					}
					else
					{
						mirrorDisk = mirrorDisks[diskList.SelectedIndex];
						showPage(Page_Step.BACKUP_SCHEDULE_PAGE);
					}
					break;
				case Page_Step.BACKUP_SCHEDULE_PAGE:
					// On the last page the button is Finish and enables the policy.
					enableDisk();
					break;
			}
		}

		private void enableDisk()
		{
			DS_ENABLEMIRRORPARAM param = new DS_ENABLEMIRRORPARAM();
			param.mirrorConfig.diskKey = primaryDisk.diskKey;
			param.mirrorConfig.mirrorKey = mirrorDisk.diskKey;
			// Policies made here are always periodic; the schedule is built from the day index and
			// the time by the main window's helper.
			param.mirrorConfig.mirrorMode = DS_ENUM_MIRRORMODE.DS_MMODE_PERIODIC;
			ViewForm.setSchedule(ref param.mirrorConfig.schedule, dayCombo.SelectedIndex, timePicker.Value);

			this.Cursor = Cursors.WaitCursor;
			// On failure the error is shown and the dialog stays on the schedule page, so the
			// choices can be changed and Finish tried again.
			int ret = GlobalCaller.g_apiCaller.enableMirror(ref param);
			this.Cursor = Cursors.Default;
			if (ret != 0)
			{
				showError(ret);
				return;
			}
			// The result fields are set before Close so the caller can read them once the dialog
			// returns.
			protectKey = primaryDisk.diskKey;
			isCancel = false;
			this.Close();
		}

		private void showError(int ret)
		{
			string errMsg = "";
			// The service turns the code into text, and the message box shows whatever it writes.
			GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
			MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		private void backButton_Click(object sender, System.EventArgs e)
		{
			// From the schedule page, Back goes to the backup-disk page, which queries the service
			// again; from that page it goes to page one.
			showPage(currentPage == Page_Step.BACKUP_SCHEDULE_PAGE ? Page_Step.BACKUP_LOCATION_PAGE : Page_Step.DISK_SELECTION_PAGE);
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Closes without touching isCancel, so ClickCancel stays true; Esc does the same
			// through CancelButton.
			this.Close();
		}

		private void dayCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The time picker is disabled while the entry at index 8 is selected and enabled for
			// every other entry.
			timePicker.Enabled = (dayCombo.SelectedIndex != 8);
		}

		/// <summary>
		/// updateUIText .
		/// </summary>
		private void updateUIText()
		{
			this.Text = GlobalCaller.g_config.getRescoureString("ProtectDiskButton");
			this.dayLabel.Text = GlobalCaller.g_config.getRescoureString("DayLabel");
			this.timeLabel.Text = GlobalCaller.g_config.getRescoureString("TimeLabel");
			this.backButton.Text = GlobalCaller.g_config.getRescoureString("BackButton");
			this.cancelButton.Text = GlobalCaller.g_config.getRescoureString("CancelButton");
			// Filled by the main window's helper, whose indices enableDisk passes on to
			// ViewForm.setSchedule.
			ViewForm.fillDayCombo(this.dayCombo);
		}
	}
}
