/*
 * Shows restore progress for one disk while a background thread polls the mirror statistics about
 * every three seconds. Each poll finds the restore finished, still initializing, in progress or
 * exited on error; while in progress it derives a percentage, a speed from the growth of totalDone
 * since the last poll, and a time estimate, then has the form's thread update the bar and label.
 * Finishing or failing raises RestoreFinishedEvent on the form's thread, whose handler finish shows
 * the result and closes the form, rebooting after success. Closing signals m_filterEvent and waits
 * for the thread to exit.
 * PolicyName and PolicyDiskKey must be set before the form is shown.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DemoUI.DsApiStructure;
using DemoUI;
using System.Threading;
using System.Text;
namespace DemoUI
{
	/// <summary>
	/// Summary description for RestoreStatus.
	/// </summary>
	public class RestoreStatus : System.Windows.Forms.Form
	{
		public delegate void RestoreFinished( bool isSuccess);
		private System.Windows.Forms.Label label1;

		public event RestoreFinished RestoreFinishedEvent;
		DSKEY_DISK diskKey;
		/// <summary>
		/// Set on close to tell the polling thread to stop; it is checked only at the top of each
		/// loop pass.
		/// </summary>
		private ManualResetEvent m_filterEvent;
		private Thread m_filterThread;

		public string policyName; // policy name
		private System.Windows.Forms.ProgressBar restoreProgressBar;
		private System.Windows.Forms.Button stopButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RestoreStatus()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			diskKey = new DSKEY_DISK();
		}

		public string PolicyName
		{
			set{policyName = value;}

		}

		public DSKEY_DISK PolicyDiskKey
		{
			set{diskKey = value;}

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
				if (m_filterEvent != null)
				{
					m_filterEvent.Close();
				}
			}
			base.Dispose( disposing );
		}

		protected override void WndProc(ref Message m)
		{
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RestoreStatus));
			this.label1 = new System.Windows.Forms.Label();
			this.restoreProgressBar = new System.Windows.Forms.ProgressBar();
			this.stopButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(0, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(368, 16);
			this.label1.TabIndex = 1;
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// restoreProgressBar
			// 
			this.restoreProgressBar.Location = new System.Drawing.Point(0, 24);
			this.restoreProgressBar.Maximum = 103; // compensate 3
			this.restoreProgressBar.Name = "restoreProgressBar";
			this.restoreProgressBar.Size = new System.Drawing.Size(360, 23);
			this.restoreProgressBar.TabIndex = 2;
			// 
			// stopButton
			// 
			this.stopButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.stopButton.Location = new System.Drawing.Point(136, 56);
			this.stopButton.Name = "stopButton";
			this.stopButton.TabIndex = 3;
			this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
			// 
			// RestoreStatus
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(362, 86);
			this.ControlBox = false;
			this.Controls.Add(this.stopButton);
			this.Controls.Add(this.restoreProgressBar);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RestoreStatus";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.RestoreStatus_Load);
			this.Closed += new System.EventHandler(this.RestoreStatus_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		private void RestoreStatus_Load(object sender, System.EventArgs e)
		{
			stopButton.Text = GlobalCaller.g_config.getRescoureString("StopText");
			label1.Text = GlobalCaller.g_config.getRescoureString("RestoreDiskText");
			this.Text=GlobalCaller.g_config.getRescoureString("RestoreButton");
			m_filterEvent = new ManualResetEvent( false);
			m_filterEvent.Reset();
			// finish is the only handler attached here, before the polling thread starts; the
			// thread posts the event to the form's thread.
			RestoreFinishedEvent += new RestoreFinished( finish);
			m_filterThread = new System.Threading.Thread( new ThreadStart( checkRestoreStatus));
			m_filterThread.Start();


		}

		private void checkRestoreStatus( )
		{
			// Unknown until a poll has read totalDone, so a first reading in progress gives speed 0.
			// Every change to the form is posted, not sent, as Closed waits for this thread.
			uint lastTotalIO = uint.MaxValue;
			while( true  )
			{

				if ( m_filterEvent.WaitOne(0, true ) )
				{
					break;
				}
				DS_MIRRORSTAT mirroStaus = new DS_MIRRORSTAT();

				int st;
				st = GlobalCaller.g_apiCaller.getMirrorStat(diskKey, ref mirroStaus);
				if( st == (int)tagDs_Error.DSERR_SUCCESS )
				{
					if( mirroStaus.curProgress.progress.restoreProgress.dirtyData == 0 && 
						mirroStaus.curProgress.progress.restoreProgress.state == DS_ENUM_RESTOREPROGRESS.DS_RESTORE_FINISHED)
					{
						BeginInvoke(RestoreFinishedEvent, new object[] { true });
						return;
					}
					else //in progress
					{
						if( mirroStaus.curProgress.progress.restoreProgress.state ==DS_ENUM_RESTOREPROGRESS.DS_RESTORE_INITIALIZE)
						{
							// Maximum is 103 and every value gets 3 added, so the bar shows a
							// small sliver while initializing and is full at 100 percent.
							BeginInvoke(new MethodInvoker(delegate { restoreProgressBar.Value = 0+3; }));
							lastTotalIO = mirroStaus.totalDone;
							System.Threading.Thread.Sleep(3000);
						}
						else if( mirroStaus.curProgress.progress.restoreProgress.state ==DS_ENUM_RESTOREPROGRESS.DS_RESTORE_INPROGRESS)
						{
							// startDone is zero, so the percentage is simply done over done plus
							// dirty.
							UInt32 percent = getCurrentPercentage( 0, 
								mirroStaus.curProgress.progress.rollbackProgress.totalDone,
								mirroStaus.curProgress.progress.rollbackProgress.dirtyData);
							if( percent < 0)
								percent = 0;
							if( percent > 100)
								percent = 100;
							double currenSpeed = getCurrentSpeed(mirroStaus, lastTotalIO);
							lastTotalIO = mirroStaus.totalDone;
							string sSpeed;
							if( currenSpeed < 0)
								sSpeed = "0";
							else
							{
								sSpeed = currenSpeed.ToString();						
								// Keeps at most four characters, but every whole digit: 1024.56
								// becomes "1024", 12.345 becomes "12.3", 12345.6 becomes "12345".
								if( sSpeed.Length > 4)
									sSpeed = sSpeed.Substring(0, Math.Max(4, ((long)currenSpeed).ToString().Length));
							}
							// update the left time

	
							string sLeftTime = calculateLeftTime( currenSpeed, mirroStaus.dirtyData);
							BeginInvoke(new MethodInvoker(delegate { restoreProgressBar.Value = (int)percent+3; })); // compensate 
							//update info label
							string labelMsg = null;
							// Without a time estimate, a shorter format with only percent and
							// speed is used.
							if( sLeftTime == null)
								labelMsg = String.Format(GlobalCaller.g_config.getRescoureString("ActivityInfo2"), percent, sSpeed);
							else
								labelMsg = String.Format(GlobalCaller.g_config.getRescoureString("ActivityInfo1"), percent, sSpeed, sLeftTime);
							BeginInvoke(new MethodInvoker(delegate { label1.Text = GlobalCaller.g_config.getRescoureString("RestoreDiskText") +labelMsg; }));
							System.Threading.Thread.Sleep(3000);
							
						}
						else if(mirroStaus.curProgress.progress.restoreProgress.state ==DS_ENUM_RESTOREPROGRESS.DS_RESTORE_ERREXIT)
						{
							BeginInvoke(RestoreFinishedEvent, new object[] { false });
							return;
						}
					}
				}					
				else
					 System.Threading.Thread.Sleep(3000);
			}
		}

		/// <summary>
		/// Returns done × 100 / (done + dirty), rounded by Convert.ToUInt32: with 300 done and 100
		/// dirty, 30000 / 400 = 75. With nothing done and nothing dirty it returns 100.
		/// </summary>
		private UInt32 getCurrentPercentage( UInt32 startDone, UInt32 currentDone, UInt32 dirtyData)
		{
			float remain = (float)(currentDone - startDone);
			remain += dirtyData;

			float done = (float)(currentDone - startDone);
			done *= 100;
			if( remain != 0)
				return System.Convert.ToUInt32( done/remain);
			else
				return 100;
		}
		private void finish( bool isSuccess)
		{
			string sMsg="";
			if( isSuccess)
			{

				sMsg = String.Format(GlobalCaller.g_config.getRescoureString("RestorePXESuccessful"), policyName, GlobalCaller.g_config.ProductName);
				// Turns literal backslash-n pairs in the resource text into real line breaks.
				sMsg = sMsg.Replace(@"\n\n","\n\n");
				MessageBox.Show(this, sMsg, GlobalCaller.g_config.getRescoureString("RestoreInfoTitle"), 
					MessageBoxButtons.OK);
				Close();
				// The reboot is requested after the form is closed.
				GlobalCaller.g_apiCaller.rebootMachine();
				return;
			}
			else  // do failure
			{ 
				DS_RESTOREPROGRESS retRes = new DS_RESTOREPROGRESS();
				// The detailed failure code comes from retRestoreResult; if that call fails, no
				// message is shown.
				int st = GlobalCaller.g_apiCaller.retRestoreResult(diskKey, ref retRes);
				if(st == (int)tagDs_Error.DSERR_SUCCESS)
				{
					GlobalCaller.g_apiCaller.formatErrMsg(retRes.iReturn, ref sMsg);
					MessageBox.Show(this, sMsg, GlobalCaller.g_config.getRescoureString("Warning"),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			Close();
		}

		/// <summary>
		/// Divides the growth of totalDone since the last poll by the fixed 3-second poll interval
		/// and by 1024: a growth of 3,145,728 gives 1024. A counter lower than last time yields 0.
		/// </summary>
		private double getCurrentSpeed( DS_MIRRORSTAT mirrorState, uint lastIO )
		{
			if( mirrorState.totalDone < lastIO )
				return 0;
			else
			{
				uint IO = mirrorState.totalDone - lastIO;
				uint timeInSeconds = 3;
				return ( (IO/(double)timeInSeconds)/1024 ); // KBytes/s
			}

		}


		private void RestoreStatus_Closed(object sender, System.EventArgs e)
		{
			// The thread sees the event only between polls, so this wait can last up to one poll's
			// sleep.
			m_filterEvent.Set();
			while( m_filterThread.IsAlive)
				System.Threading.Thread.Sleep(500);
		}



		/// <summary>
		/// Multiplies the speed back by 1024 and divides dirtyData by it to get whole seconds left.
		/// Hours are shown when there is at least one, rounded up when the minutes exceed 30;
		/// otherwise whole minutes, otherwise seconds. At a speed of 1 (1024 per second), 5,836,800
		/// dirty gives 5700 s = 1 h 35 min, shown as 2 hours. A speed that converts to 0 returns
		/// null.
		/// </summary>
		private string calculateLeftTime( double currenSpeed, uint dirtyData)
		{
			string leftTimeMsg = null;
			uint CurrentSpeed = (uint)(currenSpeed * 1024);
			if( CurrentSpeed == 0)
			{
				leftTimeMsg = null;
			}
			else 
			{
				StringBuilder timeMsg = new StringBuilder();
				uint LeftTimeInSeconds = dirtyData/CurrentSpeed;
				uint lefthour = LeftTimeInSeconds/3600;
				uint leftMinute = (LeftTimeInSeconds%3600)/60;
				uint leftSecond = (LeftTimeInSeconds%3600)%60;
				if(lefthour > 0)
				{
					if( leftMinute >30)
						lefthour++;
					timeMsg.Append(lefthour.ToString()).Append(GlobalCaller.g_config.getRescoureString("HoursLeft"));
				}
				else if(leftMinute > 0)
				{
					timeMsg.Append(leftMinute.ToString()).Append(GlobalCaller.g_config.getRescoureString("MinutesLeft"));
				}
				else
				{
					timeMsg.Append(leftSecond.ToString()).Append(GlobalCaller.g_config.getRescoureString("SecondLeft"));
				}
				leftTimeMsg = timeMsg.ToString();
			}
			return leftTimeMsg;
		}

		private void stopButton_Click(object sender, System.EventArgs e)
		{
			// Button2 makes Cancel the default, so Enter does not stop the restore.
			DialogResult dlgRes = MessageBox.Show(this,GlobalCaller.g_config.getRescoureString("StopRollBackActivity"),
				GlobalCaller.g_config.getRescoureString("Warning"),
				MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, 
				MessageBoxDefaultButton.Button2);
			if ( dlgRes == DialogResult.OK)
			{
				string sMsg="";
				int st;
				st = GlobalCaller.g_apiCaller.cancelRestore(diskKey);
				if( st != 0)
				{
					GlobalCaller.g_apiCaller.formatErrMsg(st, ref sMsg);
					MessageBox.Show(this, sMsg, GlobalCaller.g_config.getRescoureString("Warning"), 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				// The form closes even when cancelRestore reports an error.
				Close();
			}

		}




	}
}
