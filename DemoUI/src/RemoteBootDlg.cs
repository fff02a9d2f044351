/*
 * Walks an administrator through turning on network (PXE) boot for a mirrored disk and shows each
 * step's outcome as nodes in a tree view. The caller supplies the disk keys and the mirror's VID
 * before showing the dialog. On load, the adapter list is filled from the PXEBoot helper when a
 * connection exists. Pressing Enable, after an administrator check and two prompts, runs every
 * step synchronously on the UI thread: server setup, client setup, config-file creation,
 * connection repair, waiting for the mirror, then a snapshot. Later steps append their results to
 * tree nodes by fixed index, so the order in which nodes are added must not change.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Security.Principal;
using DemoUI.DsApiStructure;

namespace DemoUI
{
	/// <summary>
	/// RemoteBoot Dialog (Enable PXE Remote Boot)
	/// </summary>
	public class RemoteBootDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ColumnHeader MacColumn;
		private System.Windows.Forms.ColumnHeader NICcolumn;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button EnableButton;
		private System.Windows.Forms.Button ExotButton;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Holds the adapter list, the selected adapter, the VID and the EnableFinished flag across
		/// load, selection and the enable run.
		/// </summary>
		PXEBoot remoteBoot;
		/// <summary>
		/// Set by checkService; true means the API caller reports no connection.
		/// </summary>
		bool isNoConnect;
		private ListView NICListView;
		private TreeView processTreeView;
		private string serverName;
		/// <summary>
		/// Disk key used to query mirror status and to take the snapshot; set through RebootKey.
		/// </summary>
		DSKEY_DISK remoteBootDiskKey;
		/// <summary>
		/// Only its diskID is read, and only when PXEConfig.xml has to be created.
		/// </summary>
		DSKEY_DISK mirrorDiskKey;
		/// <summary>
		/// True only while setRemoteBootProcess runs; the selection handler reads it to keep both
		/// buttons off.
		/// </summary>
		bool processStart;
		/// <summary>
		/// Constructor
		/// </summary>
		public RemoteBootDlg()
		{
			InitializeComponent();
			updateUIText();
			remoteBoot = new PXEBoot();
			isNoConnect = false;
			serverName = null;
			processStart = false;
		}
		/// <summary>
		/// Dispose.
		/// </summary>
		/// <param name="disposing"></param>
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
		/// <summary>
		/// Answers the end-session query (WM_QUERYENDSESSION) while the dialog is modal.
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref Message m)
		{
			if (this.Modal && m.Msg == 0x0011)
				m.Result = (System.IntPtr)1;

			base.WndProc(ref m);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RemoteBootDlg));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.NICListView = new System.Windows.Forms.ListView();
			this.MacColumn = new System.Windows.Forms.ColumnHeader();
			this.NICcolumn = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.processTreeView = new System.Windows.Forms.TreeView();
			this.EnableButton = new System.Windows.Forms.Button();
			this.ExotButton = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			this.groupBox1.Controls.Add(this.NICListView);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(16, 16);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(464, 176);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.NICListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						  this.MacColumn,
																						  this.NICcolumn});
			this.NICListView.FullRowSelect = true;
			this.NICListView.GridLines = true;
			this.NICListView.Location = new System.Drawing.Point(16, 72);
			this.NICListView.MultiSelect = false;
			this.NICListView.Name = "NICListView";
			this.NICListView.Size = new System.Drawing.Size(432, 88);
			this.NICListView.TabIndex = 1;
			this.NICListView.View = System.Windows.Forms.View.List;
			this.NICListView.SelectedIndexChanged += new System.EventHandler(this.NICListView_SelectedIndexChanged);
			this.MacColumn.Width = 177;
			this.NICcolumn.Width = 251;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(24, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(424, 32);
			this.label1.TabIndex = 0;
			this.groupBox2.Controls.Add(this.processTreeView);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Location = new System.Drawing.Point(16, 208);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(464, 144);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.processTreeView.ImageIndex = -1;
			this.processTreeView.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.processTreeView.Location = new System.Drawing.Point(16, 24);
			this.processTreeView.Name = "processTreeView";
			this.processTreeView.SelectedImageIndex = -1;
			this.processTreeView.Size = new System.Drawing.Size(432, 104);
			this.processTreeView.TabIndex = 0;
			this.EnableButton.Enabled = false;
			this.EnableButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.EnableButton.Location = new System.Drawing.Point(304, 360);
			this.EnableButton.Name = "EnableButton";
			this.EnableButton.TabIndex = 2;
			this.EnableButton.Click += new System.EventHandler(this.EnableButton_Click);
			this.ExotButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ExotButton.Location = new System.Drawing.Point(400, 360);
			this.ExotButton.Name = "ExotButton";
			this.ExotButton.TabIndex = 3;
			this.ExotButton.Click += new System.EventHandler(this.ExotButton_Click);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(498, 392);
			this.ControlBox = false;
			this.Controls.Add(this.ExotButton);
			this.Controls.Add(this.EnableButton);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RemoteBootDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.RemoteBootDlg_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Rebooted Disk's key.
		/// </summary>
		public DSKEY_DISK RebootKey
		{
			set
			{
				remoteBootDiskKey = value;
			}
		}
		/// <summary>
		/// Mirror Disk's key
		/// </summary>
		public DSKEY_DISK MirrorKey
		{
			set
			{
				mirrorDiskKey = value;
			}
		}
		/// <summary>
		/// setting VID of the mirrored disk ,using Mirrored management server Name
		/// </summary>
		/// <param name="VID"></param>
		/// <param name="mirrorServerName"></param>
		public void setMirrordiskInfo(uint VID,string mirrorServerName)
		{
			// Must run before Enable is pressed so the helper already holds the VID when the
			// enable steps run.
			remoteBoot.setVID(VID);
			serverName = mirrorServerName;
		}

		private void RemoteBootDlg_Load(object sender, System.EventArgs e)
		{
			// checkService returns true when there is no connection, so adapters are listed only
			// when connected. Otherwise the list stays empty, and the Enable button, disabled in
			// the designer, never turns on because no item can be selected.
			if( checkService() !=true)
			{
				remoteBoot.getNICList();
				
				// With no supported adapter the user is told and the list is left empty, so Enable
				// stays off.
				if(remoteBoot.NICInfoProp.Count == 0)
				{
					MessageBox.Show(null,GlobalCaller.g_config.getRescoureString("NoSupportNic"),GlobalCaller.g_config.getRescoureString("PXEDlgTitle"),MessageBoxButtons.OK,MessageBoxIcon.Information);
				
					return;
				}
				updateListView(remoteBoot.NICInfoProp);
			}
		}
		/// <summary>
		/// check if the service if not on 
		/// </summary>
		/// <returns></returns>
		private bool checkService()
		{
			// Caches the connection state in isNoConnect as well as returning it.
			if(GlobalCaller.g_apiCaller.isNoConnection)
			{
				isNoConnect = true;
			}
			else
				isNoConnect = false;

			return isNoConnect;
		}


		private void ExotButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		/// <summary>
		/// update NIC List View with queried NIC information
		/// so we can select network interface which will be enabled to receive PXE request.
		/// </summary>
		/// <param name="NICInfo"></param>
		private void updateListView(System.Collections.ArrayList NICInfo)
		{
			System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
			foreach(Object proItem in NICInfo)
			{
				string[] nicProp = new string[2];
				NIC_INFO oneNIC = (NIC_INFO)proItem;
				System.Text.StringBuilder macString = new System.Text.StringBuilder();
				// Each byte becomes two uppercase hex digits: 0x0A gives "A", padded to "00A", and
				// the last two characters "0A" are kept. Bytes are joined with hyphens, e.g.
				// 00-0A-FF.
				for(int i=0 ; i<oneNIC.address.mac.Length;i++)
				{
					string temp="00"+oneNIC.address.mac[i].ToString("X");
					macString.Append(temp.Substring(temp.Length-2));
					if(i !=oneNIC.address.mac.Length-1)
					{
						macString.Append("-");
					}
				}
				// The first column holds the MAC text, which the selection handler later passes to
				// setSelectedNIC.
				nicProp[0] = macString.ToString() ;
				nicProp[1] = oneNIC.description ;
				ListViewItem NICitem = new ListViewItem(nicProp);
				this.NICListView.Items.Add(NICitem);
			}
		}
		/// <summary>
		/// set Remote Boot setting and notify process to user
		/// </summary>
		private void setRemoteBootProcess()
		{
			string errorText="";
			this.Cursor = Cursors.WaitCursor;
			// Node order is fixed and later code indexes into it: 0 start, 1 PXE enabled, 2
			// server, 3 client, 4 overall result, 5 connection repair, 6 waiting online, 7
			// snapshot.
			TreeNode tNode = new TreeNode(GlobalCaller.g_config.getRescoureString("StartRemoteBoot"));
			this.processTreeView.Nodes.Add(tNode);

			tNode = new TreeNode(GlobalCaller.g_config.getRescoureString("PXEnabled"));
			this.processTreeView.Nodes.Add(tNode);
			remoteBoot.setIsEnableProp();
			this.processTreeView.Nodes[1].Text += GlobalCaller.g_config.getRescoureString("SuccessText");

			tNode = new TreeNode(GlobalCaller.g_config.getRescoureString("EnablePXEServer"));
			this.processTreeView.Nodes.Add(tNode);
			// Forces a repaint before the blocking call, since the whole run holds the UI thread.
			this.processTreeView.Update();

			int rtn = remoteBoot.enablePXEOnServer();
			if(rtn != 0)
			{
				// On server failure the error code is formatted into a child node and a failure
				// summary is added. Enable is then turned back on so the user can retry.
				this.processTreeView.Nodes[2].Text += GlobalCaller.g_config.getRescoureString("FailText");
				GlobalCaller.g_apiCaller.formatErrMsg(rtn,ref errorText);
				tNode = new TreeNode(errorText);
				this.processTreeView.Nodes[2].Nodes.Add(tNode);
				this.processTreeView.Nodes[2].ExpandAll();

				tNode = new TreeNode(GlobalCaller.g_config.getRescoureString("RemoteBootFail"));
				this.processTreeView.Nodes.Add(tNode);
				
				this.processTreeView.Update();
				EnableButton.Enabled = true;
			}
			else
			{
				this.processTreeView.Nodes[2].Text += GlobalCaller.g_config.getRescoureString("SuccessText");
				tNode = new TreeNode(GlobalCaller.g_config.getRescoureString("EnablePXECLient"));
				this.processTreeView.Nodes.Add(tNode);
				this.processTreeView.Update();
				rtn = remoteBoot.enablePXEOnClient();
				if(rtn !=0)
				{
					this.processTreeView.Nodes[3].Text += GlobalCaller.g_config.getRescoureString("FailText");
					GlobalCaller.g_apiCaller.formatErrMsg(rtn,ref errorText);
					tNode = new TreeNode(errorText);
					this.processTreeView.Nodes[3].Nodes.Add(tNode);
					this.processTreeView.Nodes[3].ExpandAll();
					tNode = new TreeNode(GlobalCaller.g_config.getRescoureString("RemoteBootFail"));
					this.processTreeView.Nodes.Add(tNode);
					
					this.processTreeView.Update();
					// Client setup failed, so the server-side setting just made is undone before a
					// retry is allowed.
					remoteBoot.disablePXEOnServer();
					EnableButton.Enabled = true;
				}
				else
				{
					this.processTreeView.Nodes[3].Text += GlobalCaller.g_config.getRescoureString("SuccessText");
					tNode = new TreeNode(GlobalCaller.g_config.getRescoureString("RemoteBootSuccess"));
					this.processTreeView.Nodes.Add(tNode);
					// Once set, later adapter selections no longer re-enable the Enable button.
					remoteBoot.EnableFinished = true;

					//mirrored management configuration file			
					string fileName= System.IO.Path.Combine(Application.StartupPath,"PXEConfig.xml");
					// The config file is written only if absent, seeded from the mirror disk's
					// diskID; an existing file is kept as it is.
					if(!System.IO.File.Exists(fileName))
					{
						GlobalCaller.g_config.createPXEconfigFile(mirrorDiskKey.diskID,Application.StartupPath,"SystemMirrorID");
					}
					
					//Mirroring connection repaire process
					tNode = new TreeNode(GlobalCaller.g_config.getRescoureString("RepairConnection1"));
					this.processTreeView.Nodes.Add(tNode);
					this.Update();
					this.processTreeView.Update();
					bool isDiskSafeApi = false;
					// The helper reports through isDiskSafeApi which formatter suits the
					// returned code: formatErrMsg when true, formatIMAErrorMessage otherwise.
					rtn = remoteBoot.repairConnection(ref isDiskSafeApi);
					if(rtn !=0)
					{
						if(isDiskSafeApi)
						{
							GlobalCaller.g_apiCaller.formatErrMsg(rtn,ref errorText);
						}
						else
						{
							errorText = GlobalCaller.g_apiCaller.formatIMAErrorMessage(rtn);
						}
						this.processTreeView.Nodes[5].Text += GlobalCaller.g_config.getRescoureString("FailText");
						tNode = new TreeNode(errorText);
						this.processTreeView.Nodes[5].Nodes.Add(tNode);
					}
					else
					{
						this.processTreeView.Nodes[5].Text += GlobalCaller.g_config.getRescoureString("SuccessText");
					}
					this.processTreeView.Nodes[5].ExpandAll();
					this.processTreeView.Update();

					//mirror disk Online wait step
					tNode = new TreeNode(GlobalCaller.g_config.getRescoureString("WaitingOnline"));
					this.processTreeView.Nodes.Add(tNode);
					this.processTreeView.Update();
					waitForMirrorOnline();
					// A run that gets this far ends with Enable off, even if the repair or
					// snapshot step failed.
					EnableButton.Enabled = false;
				}
			}
			this.Cursor = Cursors.Default;
		}
		/// <summary>
		/// Mirrored disk become Online to check first mirror copy
		/// In case of no returns sometimes try to check mirror disk status for existing state
		/// </summary>
		private void waitForMirrorOnline()
		{
			DS_MIRRORSTAT mirrorStatus;
			mirrorStatus = new DS_MIRRORSTAT() ;
			long t1,t2;
			t1 = System.Environment.TickCount;
			t2 = System.Environment.TickCount;
			TreeNode tNode = new TreeNode();
			// Polls every two seconds, re-reading the mirror status for the boot disk key, while
			// its error field reads not found.
			while(mirrorStatus.err == DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND)
			{
				if(t2-t1<40)
				{
					System.Threading.Thread.Sleep(2000);
					GlobalCaller.g_apiCaller.getMirrorStat(remoteBootDiskKey,ref mirrorStatus);
					t2 = System.Environment.TickCount;
				}
				else
				{
					this.processTreeView.Nodes[6].Text += GlobalCaller.g_config.getRescoureString("FailText");
					return;
				}
			}
			this.processTreeView.Nodes[6].Text += GlobalCaller.g_config.getRescoureString("SuccessText");
			Thread.Sleep(5000);
			
			string msgEx = GlobalCaller.g_config.getRescoureString("TakeBackupView");
			tNode = new TreeNode(msgEx);
			this.processTreeView.Nodes.Add(tNode);
			this.processTreeView.Update();

			// A fresh status is read. When the mirror is syncing or already snapshotting, the
			// snapshot step is marked skipped rather than failed.
			GlobalCaller.g_apiCaller.getMirrorStat(remoteBootDiskKey,ref mirrorStatus);
			//currently snap processing, skip mirror
			if(mirrorStatus.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING || mirrorStatus.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING)
			{
				this.processTreeView.Nodes[7].Text += GlobalCaller.g_config.getRescoureString("SkipText");
				return;
			}

			// Any nonzero result is shown as the generic error text, not as the formatted code.
			int ret = GlobalCaller.g_apiCaller.takeSnapshot(remoteBootDiskKey);
			if(ret !=0)
			{
				this.processTreeView.Nodes[7].Text += GlobalCaller.g_config.getRescoureString("FailText");
				tNode = new TreeNode(GlobalCaller.g_config.getRescoureString("GenericError"));
				this.processTreeView.Nodes[7].Nodes.Add(tNode);
				this.processTreeView.Nodes[7].ExpandAll();
				this.processTreeView.Update();
				return;
			}
			this.processTreeView.Nodes[7].Text += GlobalCaller.g_config.getRescoureString("SuccessText");
		}
		/// <summary>
		/// NIC List view,user select event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NICListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(this.NICListView.SelectedItems.Count >0 )
			{
				// Passes the MAC text from the first column as the chosen adapter.
				remoteBoot.setSelectedNIC(this.NICListView.SelectedItems[0].SubItems[0].Text);
				// During a run both buttons stay off; afterwards Enable comes back only if no run
				// has finished successfully.
				if(processStart)
				{
					EnableButton.Enabled = false;
					ExotButton.Enabled = false;
				}
				else
				{
					if(remoteBoot.EnableFinished )
					{
						EnableButton.Enabled = false;
					}
					else
						EnableButton.Enabled = true;
				}
			}
		}
		/// <summary>
		/// Start Enabling PXE Configuration. that's mean Remote Boot setting.
		/// (Start from Enable PXE in server setting,NIC setting)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void EnableButton_Click(object sender, System.EventArgs e)
		{
			if(this.NICListView.SelectedItems.Count >0 )
			{
				// Enabling needs the current Windows identity to be in the built-in Administrators
				// role; otherwise only a warning is shown.
				WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
				bool hasAdministratorRights = principal.IsInRole(WindowsBuiltInRole.Administrator);
				if(hasAdministratorRights)
				{
					string infoMessage = String.Format(GlobalCaller.g_config.getRescoureString("EnablePXEInfo"),GlobalCaller.g_config.ProductName);
					// The resource text holds literal backslash-n pairs, which are turned into
					// real line breaks here.
					infoMessage = infoMessage.Replace("\\n\\n","\n\n");
					MessageBox.Show(this,infoMessage,GlobalCaller.g_config.getRescoureString("PXEDlgTitle"),MessageBoxButtons.OK,MessageBoxIcon.Information);
					DialogResult confirmResult = MessageBox.Show(this,GlobalCaller.g_config.getRescoureString("EnablePXEconfirm"),GlobalCaller.g_config.getRescoureString("PXEDlgTitle"),MessageBoxButtons.YesNo,MessageBoxIcon.Information);
					if(DialogResult.Yes == confirmResult)
					{
						// Clears the previous run's output so the fixed node indexes start from
						// zero again.
						this.processTreeView.Nodes.Clear();
						EnableButton.Enabled = false;
						ExotButton.Enabled = false;
						this.Update();
						// Brackets the synchronous run. Close is re-enabled afterwards whatever
						// the outcome, since step failures are reported in the tree.
						processStart = true;
						setRemoteBootProcess();
						processStart = false;
						ExotButton.Enabled = true;
					}
					else
						return;
				}
				else
				{
					MessageBox.Show(this,GlobalCaller.g_config.getRescoureString("AdminCheck"),GlobalCaller.g_config.getRescoureString("Warning"),MessageBoxButtons.OK,MessageBoxIcon.Warning);
				}
			}
			else
			{
				MessageBox.Show(this,GlobalCaller.g_config.getRescoureString("SelectNic"),GlobalCaller.g_config.getRescoureString("PXEDlgTitle"),MessageBoxButtons.OK);
			}
		}
		/// <summary>
		/// update UI text by language which is selected in setting
		/// </summary>
		private void updateUIText()
		{
			// Called from the constructor after InitializeComponent, so every control already
			// exists when its text is looked up in the resource strings.
			this.Text = GlobalCaller.g_config.getRescoureString("PXEDlgTitle");
			this.groupBox1.Text=GlobalCaller.g_config.getRescoureString("NetInteface");
			this.MacColumn.Text= GlobalCaller.g_config.getRescoureString("MacAddressText");
			this.NICcolumn.Text = GlobalCaller.g_config.getRescoureString("NicDescText");
			this.label1.Text= GlobalCaller.g_config.getRescoureString("PXEDlgLabel1");
			this.groupBox2.Text = GlobalCaller.g_config.getRescoureString("DetailText");
			this.EnableButton.Text= GlobalCaller.g_config.getRescoureString("EnableButtonText");
			this.ExotButton.Text= GlobalCaller.g_config.getRescoureString("ClosedText");
		}
	}
}
