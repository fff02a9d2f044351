/*
 * Sets up the main window's shared state and tears it down again. The constructor sets the
 * culture, builds the controls, reads the registry and the IMA path, and loads the configuration
 * from the application folder. It then creates the shared API caller and the scanner. A failure at
 * any of these steps is either shown or recorded in isLoadConfigFail, and construction carries on.
 * Dispose reads that flag: only after a good start does it run the closing checks on snapshots and
 * free the snapshot list, before disposing the form, the shared API caller and calling
 * uninitInstanceSection.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.Security.Principal;
using System.Threading;
using DemoUI.DsApiStructure;

using GalveBex;

namespace DemoUI
{
	public partial class ViewForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel statusPanel;
		private System.Windows.Forms.Panel schedulePanel;
		private System.Windows.Forms.Panel restorePanel;
		private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button backupNowButton;
		private System.Windows.Forms.Button stopButton;
		private System.Windows.Forms.Label serverNameLabel;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Label activityLabel;
		private System.Windows.Forms.Label lastBackupLabel;
		private System.Windows.Forms.Label nextBackupLabel;
		private System.Windows.Forms.ProgressBar progressBar;

		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Button scheduleButton;
		private System.Windows.Forms.Button restoreButton;
		private System.Windows.Forms.Label lastBackLabel;
		private System.Windows.Forms.Label nextBackLabel;
		private System.Windows.Forms.GroupBox groupBox;
		private System.Windows.Forms.Button applyButton;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ComboBox dayCombo;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.ListView backupsList;
		private System.Windows.Forms.Button viewBackupButton;
		private System.Windows.Forms.Button closeViewButton;
		private System.Windows.Forms.Button restoreDiskButton;
		private System.Windows.Forms.ColumnHeader backupDateColumn;
		private System.Windows.Forms.ColumnHeader viewColumn;
		private Tab_Panel currentTabPanel;
		private System.Windows.Forms.Button statusButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ComboBox protectedDiskCombo;
		private System.Windows.Forms.Label protectDiskLabel;
		private System.Windows.Forms.Label label2;
		private DS_DISK[] protectedDisks;
		private DS_DISK m_currentDisk;
		private System.Windows.Forms.Button protectedButton;
		private System.Windows.Forms.DateTimePicker timePicker;

		private DS_MIRRORCONFIG[] configMirrors;
		private DS_MIRRORCONFIG m_currentCongif;
		private DS_MIRRORSTAT m_currentState;
		private DS_SNAPSHOT[] currentSnapShots;

		private SafeSystemInfo m_systemInfo;
		private System.Windows.Forms.Button recoveryPasswordButton;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem protectDiskMenu;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.MenuItem exitMenuItem;
		private System.Windows.Forms.MenuItem statusMenuItem;
		private System.Windows.Forms.MenuItem scheduleMenuItem;
		private System.Windows.Forms.MenuItem restoreMenuItem;
		private System.Windows.Forms.Timer statusTimer;
		private bool m_RestorDlgShow = false;
		
		private DS_ENUM_MIRRORSTATE m_lastState = DS_ENUM_MIRRORSTATE.DS_MSTATE_INITIALIZING;
		private uint m_lastIO = 0;
		private DS_SNAPSHOT m_selectedSnapShot;
		private DSKEY_SNAPSHOT m_viewKey;
		private DS_SNAPSHOT latestSnapShot;
		private System.Windows.Forms.MenuItem aboutMenuItem;
		private System.Windows.Forms.MenuItem backUpNowMenu;
		private System.Windows.Forms.MenuItem stopCurrnetActivityMenu;

		private DS_SNAPSHOTLIST m_snapshotList;
		/// <summary>
		/// Copied from the configuration during construction; stays false when loadConfig throws
		/// before it can be read.
		/// </summary>
		private bool firstLaunch;
		private bool isNoConnect;
		private System.Windows.Forms.MenuItem helpMenu;
		private int selectedDiskIndex;
		/// <summary>
		/// Set by the constructor when the culture, the registry read, the IMA path or loading the
		/// configuration fails; Dispose then skips its closing checks.
		/// </summary>
		private bool isLoadConfigFail;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem takXrayMenu;
		private System.Windows.Forms.MenuItem stopAllBackupsMenu;
		private System.Windows.Forms.SaveFileDialog saveXrayFile;
		private IntPtr g_hIMACallSection;
		private int m_lastTime;
		private bool[] restoreHashTable;
		private int m_currentLatestSysc;
		private System.Windows.Forms.ToolTip policyToolTip;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label sizeText;

		private string[] allMirrorServerName;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem addLicenseMenuItem;
		private System.Windows.Forms.MenuItem activationMenuItem;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label StorageIDLabel;
		private bool isUSTimeFormate;

		private LanranixScan scanner;
		private uint[] startTotalDone;
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem repairConnectionMenu;
		private System.Windows.Forms.MenuItem remoteBootMenu;
		private System.Windows.Forms.MenuItem menuItem11;

		private DS_ENUM_MIRRORSTATE[] lasrPolicyStatus;
		
		private uint systemPolicyVID;
		private string systemPolicyServerName;
		private BOOT_PROPERTIES remoteProp;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuItem12;
		private EnableProgressBar enableProgress;
		private bool isPXEbootEnabled = false;

		public ViewForm()
		{
            // Created first because every later step, including the warning texts shown below,
            // reads it through GlobalCaller.g_config.
            GlobalCaller.g_config = new LoadingConfig();
			bool ret = GlobalCaller.g_config.setCurrentCulture();
			// A false result is only recorded; construction goes on.
			if (!ret)
			{
				isLoadConfigFail = true;
			}
			// The controls must exist before updateUIText fills their texts and before this.Text
			// and aboutMenuItem are written below.
			InitializeComponent();
			updateUIText();

			int code = getInformationFromReg();
			// A code of 1 from the registry read marks the start as failed, without any message.
			if (code==1)
			{
				isLoadConfigFail = true;
			}
			code = DsApiWrapper.getIMAPath();
			// Same convention for the IMA path, but this failure is also shown to the user.
			if (code == 1)
			{
				MessageBox.Show(this,GlobalCaller.g_config.getRescoureString("IMADll"),GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK,MessageBoxIcon.Warning);
				isLoadConfigFail = true;
			}

			try
			{	
				// When loadConfig throws, the message is shown and the start is flagged; the title
				// and the about item then keep their designer texts.
				GlobalCaller.g_config.loadConfig(Application.StartupPath);
				firstLaunch = GlobalCaller.g_config.IsFirstLaunch;
				this.Text = GlobalCaller.g_config.ProductName;
				// Appends, so the menu item shows its designer text followed by the product name.
				aboutMenuItem.Text += GlobalCaller.g_config.ProductName;
			}
			catch(Exception e)
			{
				MessageBox.Show(this,e.Message,GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK,MessageBoxIcon.Warning);
				isLoadConfigFail = true;
			}

            // Created whatever happened above; Dispose calls its Dispose without checking the
            // flag, so it must exist.
            GlobalCaller.g_apiCaller = new DsApiCaller();
			scanner = new LanranixScan();
			
			// Starts with no system policy recorded: systemPolicyServerName null and
			// systemPolicyVID 0.
			remoteProp = new BOOT_PROPERTIES();
			systemPolicyServerName = null;
			systemPolicyVID=0;
		}

		protected override void Dispose( bool disposing )
		{
			try
			{
				// Skipped after a failed start, since the steps below need the configuration's
				// strings and product name.
				if(!isLoadConfigFail)
				{	

					// A small progress window stays up while the closing checks run; it is closed
					// whichever answer the user gives.
					EnableProgressBar closeProgress = new EnableProgressBar();
					closeProgress.Size = new Size(363,33);
					closeProgress.Show();
					string message = string.Format(GlobalCaller.g_config.getRescoureString("CloseCBR"),GlobalCaller.g_config.ProductName);
					closeProgress.setProgress(message,0);

					int mountCount = detectAllpolicyMountSnapshot();
					// With a positive count the user chooses. Yes passes the count to
					// deleteAllMountedSanpshot and closing goes on. No closes the progress window
					// and returns at once, so nothing after it in this method runs.
					if (mountCount>0)
					{
						DialogResult result = MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("CloseMessage"),GlobalCaller.g_config.getRescoureString("CloseMessageTitle"),MessageBoxButtons.YesNo);			
						if (result ==DialogResult.Yes)
						{
							deleteAllMountedSanpshot(mountCount);
						}
						else
						{
							closeProgress.Close();
							return;
						}
				
					}
					// Releases the snapshot list held in m_snapshotList.
					freeSnapshotList(m_snapshotList);

					closeProgress.Close();
				}


				// Usual WinForms order: designer components first, then the base form.
				if (disposing && (components != null))
				{
					components.Dispose();
				}
				base.Dispose( disposing );

                // The shared API caller and the instance section are released only after the form
                // itself has been disposed.
                GlobalCaller.g_apiCaller.Dispose();
				uninitInstanceSection();
			}
			catch(System.Exception)
			{

			}
		}

	}
}
