/*
 * Lets the user pick where a protected disk is restored from a chosen snapshot: back onto the
 * original disk, or onto another eligible disk listed in a details view. On load it asks the disk
 * API for eligible restore targets, separates the original disk from the others, and fills the
 * list, so list rows and the restoreLiskDisks array share the same indices. The restore button
 * first rolls back to the snapshot and waits on the UI thread until the rollback reports done. It
 * then starts the primary restore and hands the disk key and name to the modal progress dialog.
 * DiskKey and RollbackSnapshot must be set before the form is shown.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DemoUI.DsApiStructure;

namespace DemoUI
{
	/// <summary>
	/// Summary description for RestoreForm.
	/// </summary>
	public class RestoreForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RadioButton restoreOriginalRadio;
		private System.Windows.Forms.RadioButton restoreAnotherRadio;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ListView restoreDiskListView;
		private System.Windows.Forms.Button resoreButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// Key of the protected disk; set through DiskKey and passed to every disk API call in this
		/// form.
		/// </summary>
		private DSKEY_DISK primaryDiskKey;
		/// <summary>
		/// Eligible targets other than the original disk, rebuilt by isOriginalPrimary; element i
		/// backs list row i.
		/// </summary>
		private DS_DISK[] restoreLiskDisks;
		private DS_DISK selectedDisk;
		private DS_SNAPSHOT rollbackSnapshot;
		/// <summary>
		/// Filled by isOriginalPrimary when the original disk appears among the eligible targets;
		/// used as the target when restoring in place.
		/// </summary>
		private DS_DISK originalPrimaryDisk;
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// Disk name given to the status dialog for its success message; follows the last list
		/// selection, or the original disk when its radio is clicked.
		/// </summary>
		private string policyName;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RestoreForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			updateUItext();

			selectedDisk = new DS_DISK();
			originalPrimaryDisk = new DS_DISK();
		}

		public DSKEY_DISK DiskKey
		{
			set{primaryDiskKey = value;}

		}

		public DS_SNAPSHOT RollbackSnapshot
		{
			set{rollbackSnapshot = value;}

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		protected override void WndProc(ref Message m)
		{
			// Applies only while the form is shown with ShowDialog; the reply is set before the
			// base handler runs.
			if (this.Modal && (m.Msg == 0x11)) {
				// Trap WM_QUERYENDSESSION.
				m.Result = new IntPtr(1);
			}
			base.WndProc (ref m);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RestoreForm));
			this.restoreOriginalRadio = new System.Windows.Forms.RadioButton();
			this.restoreAnotherRadio = new System.Windows.Forms.RadioButton();
			this.resoreButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.restoreDiskListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// restoreOriginalRadio
			// 
			this.restoreOriginalRadio.Checked = true;
			this.restoreOriginalRadio.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.restoreOriginalRadio.Location = new System.Drawing.Point(32, 56);
			this.restoreOriginalRadio.Name = "restoreOriginalRadio";
			this.restoreOriginalRadio.Size = new System.Drawing.Size(456, 24);
			this.restoreOriginalRadio.TabIndex = 1;
			this.restoreOriginalRadio.TabStop = true;
			this.restoreOriginalRadio.Click += new System.EventHandler(this.restoreOriginalRadio_Click);
			// 
			// restoreAnotherRadio
			// 
			this.restoreAnotherRadio.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.restoreAnotherRadio.Location = new System.Drawing.Point(32, 96);
			this.restoreAnotherRadio.Name = "restoreAnotherRadio";
			this.restoreAnotherRadio.Size = new System.Drawing.Size(448, 24);
			this.restoreAnotherRadio.TabIndex = 2;
			this.restoreAnotherRadio.Click += new System.EventHandler(this.restoreAnotherRadio_Click);
			// 
			// resoreButton
			// 
			this.resoreButton.Location = new System.Drawing.Point(280, 304);
			this.resoreButton.Name = "resoreButton";
			this.resoreButton.TabIndex = 3;
			this.resoreButton.Click += new System.EventHandler(this.resoreButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(416, 304);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// restoreDiskListView
			// 
			this.restoreDiskListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								   this.columnHeader1,
																								   this.columnHeader2});
			this.restoreDiskListView.FullRowSelect = true;
			this.restoreDiskListView.Location = new System.Drawing.Point(32, 144);
			this.restoreDiskListView.MultiSelect = false;
			this.restoreDiskListView.Name = "restoreDiskListView";
			this.restoreDiskListView.Size = new System.Drawing.Size(456, 136);
			this.restoreDiskListView.TabIndex = 5;
			this.restoreDiskListView.View = System.Windows.Forms.View.Details;
			this.restoreDiskListView.SelectedIndexChanged += new System.EventHandler(this.restoreDiskListView_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Width = 204;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Width = 246;
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(32, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(456, 24);
			this.label1.TabIndex = 0;
			// 
			// RestoreForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(522, 336);
			this.Controls.Add(this.restoreDiskListView);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.resoreButton);
			this.Controls.Add(this.restoreAnotherRadio);
			this.Controls.Add(this.restoreOriginalRadio);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RestoreForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.RestoreForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void RestoreForm_Load(object sender, System.EventArgs e)
		{
			// isOriginalPrimary must run before updateListView, since it builds the array the list
			// is filled from.
			DS_DISK[] allRestoreDisk = getRestoreDiskList();

	
			if( isOriginalPrimary( primaryDiskKey,  allRestoreDisk)	)
			{
				restoreOriginalRadio.Enabled = true;
				// The list stays disabled while restoring in place; the radio click handlers
				// toggle it later.
				restoreDiskListView.Enabled = false;	
				restoreOriginalRadio.Checked = true;
			}
			else
			{
				restoreOriginalRadio.Enabled =false;
				restoreAnotherRadio.Checked = true;

			}
			this.updateListView( restoreLiskDisks);
			// With no other eligible disk, the other-disk choice cannot be picked.
			if( restoreDiskListView.Items.Count == 0)
				restoreAnotherRadio.Enabled = false;
		}


		/// <summary>
		/// Walks every eligible disk: one matching both disk ID and partition number becomes
		/// originalPrimaryDisk, and of the rest only those with isIPStorDisk of zero are kept, in
		/// order, as restoreLiskDisks. Returns whether a match was seen.
		/// </summary>
		private bool isOriginalPrimary( DSKEY_DISK diskKey, DS_DISK[] allRestoreDisk)
		{
			bool isOriginal = false;
			ArrayList newRestoreDiskList = new ArrayList();
			foreach( DS_DISK aDisk in allRestoreDisk)
			{
				if( diskKey.diskID == aDisk.diskKey.diskID &&
					diskKey.nPartitionNo == aDisk.diskKey.nPartitionNo)
				{
					originalPrimaryDisk = aDisk;
					isOriginal = true;
				}
				else if( aDisk.isIPStorDisk == 0) {
					newRestoreDiskList.Add(aDisk);
				}

			}

			restoreLiskDisks = new DS_DISK [ newRestoreDiskList.Count];
			for(int i=0; i<newRestoreDiskList.Count;  i++ ) {
				restoreLiskDisks[i] = (DS_DISK)newRestoreDiskList[i];
			}

			return isOriginal;

		}

		private DS_DISK[] getRestoreDiskList()
		{
			// The key is marshalled into unmanaged memory because getDiskInfo takes it as a
			// pointer.
			IntPtr diskKeyPtr = Marshal.AllocHGlobal( Marshal.SizeOf(primaryDiskKey));
			Marshal.StructureToPtr( primaryDiskKey, diskKeyPtr, false);
			DS_DISKLIST diskist = new DS_DISKLIST();
			int iRet = GlobalCaller.g_apiCaller.getDiskInfo(DS_ENUM_DISKSFILTER.DS_DFILTER_ELIGIBLERSTS, diskKeyPtr, 0,0,  ref diskist);
			Marshal.FreeHGlobal( diskKeyPtr);
			DS_DISK[] disksInfo = new DS_DISK[ diskist.nCount];

			IntPtr diskInfoPtr;
			string sErrMsg;
			// On a nonzero status the error text is formatted and shown, and the array entries keep
			// their default values.
			if( iRet != 0 )
			{	
				sErrMsg="";
				GlobalCaller.g_apiCaller.formatErrMsg( iRet, ref sErrMsg);
				MessageBox.Show(this, sErrMsg, GlobalCaller.g_config.getRescoureString("Warning"), 
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else
			{
				diskInfoPtr = diskist.list;
				// The returned list is a packed run of DS_DISK structures, so each is read and the
				// pointer advanced by the structure's marshalled size.
				for (int i=0; i < diskist.nCount; i++)
				{
					disksInfo[i] = (DS_DISK) Marshal.PtrToStructure( diskInfoPtr, typeof(DS_DISK));
					diskInfoPtr = new IntPtr(diskInfoPtr.ToInt64() + Marshal.SizeOf( disksInfo[i]));
				}
				GlobalCaller.g_apiCaller.freeDiskList(diskist, 1);
			}
			return disksInfo;

		}

		private void updateUItext() 
		{
			restoreOriginalRadio.Text = GlobalCaller.g_config.getRescoureString("RestoreOriginal");
			restoreAnotherRadio.Text = GlobalCaller.g_config.getRescoureString("RestoreNewDisk");
			resoreButton.Text = GlobalCaller.g_config.getRescoureString("RestoreButton");
			cancelButton.Text = GlobalCaller.g_config.getRescoureString("CancelButton");
			columnHeader1.Text = GlobalCaller.g_config.getRescoureString("TargetDiskText");
			columnHeader2.Text = GlobalCaller.g_config.getRescoureString("CapacityText");
			label1.Text = GlobalCaller.g_config.getRescoureString("RestoreLabel1");
			this.Text=GlobalCaller.g_config.getRescoureString("RestoreButton");
		}

		private void updateListView(DS_DISK[] restoreDisk)
		{	
			ListViewItem lvi;
			foreach( DS_DISK disk in restoreDisk )
			{
				string[] diskInfo = new string[2];
				diskInfo[0] = disk.diskName;
				calDiskSize( disk, ref diskInfo[1]); // with unit

				lvi = new ListViewItem( diskInfo, -1);
				restoreDiskListView.Items.Add( lvi );
			}


		}
		/// <summary>
		/// Appends capacity with its unit to diskSize. Below 1 GiB it uses whole MiB by integer
		/// division: 1,000,000 sectors of 512 bytes gives 512,000,000 / 1,048,576 = 488, so
		/// "488MB". Otherwise the GiB value is cut, not rounded, to one decimal: 3,000,000 × 512
		/// bytes is about 1.43 GiB, giving "1.4GB"; an exact 2.0 prints as "2GB".
		/// </summary>
		public void calDiskSize(DS_DISK disksInfo, ref String diskSize)
		{
			long sectors =disksInfo.diskSize.sectors;
			long bytesPerSector = disksInfo.diskSize.bytesPerSector;
			double total = (double)sectors*bytesPerSector/(1024*1024*1024);
			if(total < 1)
			{
				total = (sectors * bytesPerSector)/(1024*1024);
				diskSize = diskSize + total;
				diskSize += "MB";
			}
			else
			{
				String temp = total.ToString(System.Globalization.CultureInfo.InvariantCulture);
				String[] capacity;
				char[] separator={'.'}; 
				capacity=temp.Split(separator,2);
				if(capacity.Length==1)
					diskSize = diskSize + capacity[0] ;
				else
				{
					if(capacity[1].Length >1)
						capacity[1] = capacity[1].Substring(0,1);
					diskSize = diskSize + capacity[0]+"."+capacity[1];
				}
				diskSize +="GB";
			}


		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void resoreButton_Click(object sender, System.EventArgs e)
		{
			string sMsg="";
			int st;
			int iTarget;
			DS_DISK selectedTarget = new DS_DISK();
			// iTarget tells restorePrimary which choice was made: 0 for another disk, 1 for the
			// original.
			if( restoreAnotherRadio.Checked )
			{
				iTarget = 0;
				if( restoreDiskListView.SelectedItems.Count > 0)
					selectedTarget = selectedDisk;
				else
				{
					MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("SelectOneRestore"), 
						GlobalCaller.g_config.getRescoureString("RestoreButton"),MessageBoxButtons.OK, MessageBoxIcon.None);		
					return;
				}
			}
			else
			{
				selectedTarget = originalPrimaryDisk;
				policyName = originalPrimaryDisk.diskName;
				iTarget = 1;
			}
			string msg = GlobalCaller.g_config.getRescoureString("RestoreDlgLabel1PXE");
			// Turns literal backslash-n pairs in the resource text into real line breaks.
			msg = msg.Replace(@"\n\n","\n\n");
			if( DialogResult.No == MessageBox.Show(this, msg,
				GlobalCaller.g_config.getRescoureString("RestoreInfoTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) )
				return ;

			resoreButton.Enabled = false;
			// Disabling and repainting first keeps the button from being pressed again while the
			// calls below block the UI thread.
			this.Update();
			st = GlobalCaller.g_apiCaller.rollbackToSnapshot( rollbackSnapshot.snapshotKey);
			if( st == 0) //rollback to snapshot successful
			{
				// The restore is only started after the rollback reports completion; a failed
				// rollback is shown below instead.
				st = checkRestoreFinished();
				if( st == 0)
					st = GlobalCaller.g_apiCaller.restorePrimary(primaryDiskKey, iTarget, selectedTarget.diskKey);
				if( st != 0)
				{
					GlobalCaller.g_apiCaller.formatErrMsg(st, ref sMsg);
					MessageBox.Show(this, sMsg, GlobalCaller.g_config.getRescoureString("Warning"), 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					RestoreStatus restoreDlg = new RestoreStatus();

					restoreDlg.PolicyName = policyName;
					restoreDlg.PolicyDiskKey = primaryDiskKey;
					// Shown modally, so the button is re-enabled only after the progress dialog
					// closes.
					restoreDlg.ShowDialog();
					restoreDlg.Dispose();
				}

			}
			else
			{
				GlobalCaller.g_apiCaller.formatErrMsg(st, ref sMsg);
				MessageBox.Show(this, sMsg, GlobalCaller.g_config.getRescoureString("Warning"), 
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			resoreButton.Enabled = true;
		}

		private void restoreDiskListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if( restoreDiskListView.SelectedItems.Count >0)
			{
				// Valid because rows were added in the same order as restoreLiskDisks and
				// MultiSelect is off.
				selectedDisk = restoreLiskDisks[restoreDiskListView.SelectedIndices[0]];
				policyName = selectedDisk.diskName;
			}
		}
		/// <summary>
		/// Polls isRollbackFinished every two seconds on the calling thread until it sets the flag
		/// nonzero, and returns 0; a nonzero status ends the wait early and is returned.
		/// </summary>
		private int checkRestoreFinished()
		{
			int iPrimaryFinished=0;
			while( iPrimaryFinished == 0)
			{
				System.Threading.Thread.Sleep(2000);
				int st = GlobalCaller.g_apiCaller.isRollbackFinished( primaryDiskKey, ref iPrimaryFinished);
				if( st != 0)
				{
					return st;
				}
			}
			return 0;
		}

		private void restoreAnotherRadio_Click(object sender, System.EventArgs e)
		{
			restoreDiskListView.Enabled = true;
		}

		private void restoreOriginalRadio_Click(object sender, System.EventArgs e)
		{
			restoreDiskListView.Enabled = false;
			restoreDiskListView.SelectedItems.Clear();
			// Switching back to the original disk also switches the name sent to the status
			// dialog.
			policyName = originalPrimaryDisk.diskName;
		}



	}
}
