/*
 * Shows a small modal dialog while one background job runs: disabling network boot, repairing the
 * server connection, closing mounted snapshots, or running a handler the caller supplies. The
 * caller sets ProgressCategory, plus any data or handler the job needs, before showing the form,
 * because Load reads them to start a worker thread and a second thread that repaints the form once
 * a second. A job reports through setProgress and ends by invoking the finished delegate, whose
 * built-in handler finish shows a message and closes the form; both do their work on the form's
 * thread. Closing stops the repaint thread, and the caller then reads ProgressFinish.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace DemoUI
{
    /// <summary>
    /// Summary description for EnableProgressBar.
    /// </summary>
    public class EnableProgressBar : System.Windows.Forms.Form
    {

        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label actionName;

        // Thread to do the connecting work
        private Thread workThread;

        // The thread use to refresh UI
        private Thread refreshThread;
        /// <summary>
        /// Created unset in Load; Closing sets it to end the updateUI loop.
        /// </summary>
        private ManualResetEvent m_filterEvent;

        // 1 - Disable PXE
        // 2 - Repair Connection
        // 3 - Close mount snapshot
        // 4 - Register ProductCode
        private int progressNum;   

        /// <summary>
        /// isDiskSafeAPI tells finish which formatter turns a nonzero result into text:
        /// formatErrMsg when true, formatIMAErrorMessage when false.
        /// </summary>
        public delegate void FinishedProcess(int result, bool isSuccess, bool isDiskSafeAPI);
        private FinishedProcess m_processfinished;

        public delegate void EnablePolicyProcess();
        private EnablePolicyProcess m_enablepolicy;

        /// <summary>
        /// Must be set before a category 1 dialog loads, because disablePXEProcedure reads its
        /// remoteBootDiskey.
        /// </summary>
        public DsApiStructure.DisablePxePro disabelPxePro;

        public delegate void UnmountSnapshotProgress(int num);
        private UnmountSnapshotProgress m_unmountsnapshot;

        /// <summary>
        /// True only after the last step of a category 1 or 2 job returned 0; jobs 3 and 4 leave it
        /// false unless outside code assigns the field.
        /// </summary>
        public bool progressSuccess;

        /// <summary>
        /// Passed to the UnmountSnapshotEvent handlers by closeMountSnapshot.
        /// </summary>
        public int mountSnapshotNum;

        private System.ComponentModel.IContainer components;
        
        /// <summary>
        /// Removal builds a new delegate from value, which still matches the one added, because
        /// delegate equality compares target and method.
        /// </summary>
        public event FinishedProcess FinishedEvent
        {
            add
            {
                lock( this )
                {   
                    m_processfinished+=new FinishedProcess( value );
                }
            }
            remove
            {
                lock( this )
                {   
                    m_processfinished-=new FinishedProcess( value );
                }
            }
        }

        /// <summary>
        /// Its handlers become the body of the category 4 worker thread, so one has to be attached
        /// before Load.
        /// </summary>
        public event EnablePolicyProcess EnablePolicyEvent
        {
            add
            {
                lock( this )
                {   
                    m_enablepolicy+=new EnablePolicyProcess( value );
                }
            }
            remove
            {
                lock( this )
                {   
                    m_enablepolicy-=new EnablePolicyProcess( value );
                }
            }
        }

        /// <summary>
        /// Handlers run on the category 3 worker thread, with mountSnapshotNum as the argument.
        /// </summary>
        public event UnmountSnapshotProgress UnmountSnapshotEvent
        {
            add
            {
                lock( this )
                {   
                    m_unmountsnapshot+=new UnmountSnapshotProgress( value );
                }
            }
            remove
            {
                lock( this )
                {   
                    m_unmountsnapshot-=new UnmountSnapshotProgress( value );
                }
            }
        }

        public EnableProgressBar()
        {
            InitializeComponent();
            // 0 means no job: Load starts no thread and Closing skips the wait.
            this.progressNum = 0;
            progressSuccess = false;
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
            //WM_QUERYENDSESSION
            const int WM_QUERYENDSESSION = 0x0011;
            // WM_QUERYENDSESSION asks whether Windows may end the session; while shown modally the
            // dialog answers 1 (TRUE), so it does not hold up log-off or shutdown, and then passes
            // the message to the base form as well.
            if(Modal == true && m.Msg == WM_QUERYENDSESSION)
            {
                m.Result = new IntPtr(1);
            }
            base.WndProc (ref m);
        }

        /// <summary>
        /// ControlBox is false, so the title bar has no close button; only finish or outside code
        /// closes the form.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EnableProgressBar));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.actionName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(0, 32);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(360, 24);
            this.progressBar.TabIndex = 1;
            // 
            // actionName
            // 
            this.actionName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.actionName.Location = new System.Drawing.Point(0, 0);
            this.actionName.Name = "actionName";
            this.actionName.Size = new System.Drawing.Size(360, 32);
            this.actionName.TabIndex = 2;
            this.actionName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // EnableProgressBar
            // 
            this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(361, 61);
            this.ControlBox = false;
            this.Controls.Add(this.actionName);
            this.Controls.Add(this.progressBar);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnableProgressBar";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.EnableProgressBar_Closing);
            this.Load += new System.EventHandler(this.EnableProgressBar_Load);
            this.ResumeLayout(false);

        }


        //only set value
        public int ProgressCategory
        {
            // Write-only; set it before showing, since Load reads it once. Values 1 to 4 pick a
            // job, and any other value starts no thread.
            set { this.progressNum = value; }
        }

        public bool ProgressFinish
        {
            get { return this.progressSuccess; }
        }

        /// <summary>
		/// Interface that be used to setup the current pregress.
		/// </summary>
		public void setProgress(string action,int percent)
		{
            // percent must lie between the bar's Minimum and Maximum, 0 to 100 unless
            // setProgressBarValue changed them, or ProgressBar throws ArgumentOutOfRangeException;
            // the jobs here use 50 and 80. A job thread hands the change to the form's thread,
            // asked of the label since Mono's Form does not record the thread that made it.
            if (this.actionName.InvokeRequired)
            {
                this.actionName.Invoke(new Action<string, int>(this.setProgress), new object[] { action, percent });
                return;
            }
            this.actionName.Text = action;
            this.progressBar.Value = percent;
		}
		
		
		/// <summary>
		/// Interface that be used to denote the slot progressbar display.
		/// </summary>
		public void setProgressBarValue(int low,int end)
		{
			// Call this before setProgress so that later percentages are checked against the new
			// range.
			this.progressBar.Minimum = low;
			this.progressBar.Maximum = end;
		}

		/// <summary>
		/// Interface that be used to setup the caption
		/// </summary>
		public void setDlgTitle(string title)
		{
            this.Text = title;
		}


        //set the number of mounted snapshots
        public int MountSnapshotNum
        {
            set
            {
                this.mountSnapshotNum = value;
            }
        }
    
        private void EnableProgressBar_Load(object sender, System.EventArgs e)
        {
            // Created here rather than in the constructor, so Closing relies on Load having run.
            m_filterEvent = new ManualResetEvent(false);
            m_filterEvent.Reset();
            // Appended after any FinishedEvent subscribers, so their handlers run first and
            // finish, which closes the form, runs last.
            m_processfinished += new FinishedProcess(finish);
            
            // Cases 1 to 3 run a method of this class, and case 4 runs whatever EnablePolicyEvent
            // handlers are attached; each case also starts updateUI. Nothing in this class invokes
            // the finished delegate for cases 3 and 4, so closing those dialogs is left to code
            // outside this class.
            switch(progressNum)
            {
                case 1:     //disable PXE              
                    workThread = new Thread(new ThreadStart(this.disablePXEProcedure));
                    workThread.Start();
                    this.refreshThread = new Thread(new ThreadStart(this.updateUI));
                    refreshThread.Start();
                    break;
                case 2:     //Repair Connection
                    workThread = new Thread(new ThreadStart(this.repairConnectionProgress));
                    workThread.Start();
                    this.refreshThread = new Thread(new ThreadStart(this.updateUI));
                    refreshThread.Start();
                    break;
                case 3:     //Close mount snapshot
                    workThread = new Thread(new ThreadStart(this.closeMountSnapshot));
                    workThread.Start();
                    this.refreshThread = new Thread(new ThreadStart(this.updateUI));
                    refreshThread.Start();
                    break;
                case 4:
                    //Register product code
                    this.workThread = new Thread(new ThreadStart(m_enablepolicy));
                    workThread.Start();
                    this.refreshThread = new Thread(new ThreadStart(this.updateUI));
                    refreshThread.Start();
                    break;
                default:
                    break;
            }	
        }

        /// <summary>
        /// Disable PXE thread function
        /// </summary>
        private void disablePXEProcedure()
        {
            // Step one, shown at 50%, turns off network boot on the server, but only after a
            // mirror lookup for remoteBootDiskey.
            string action = GlobalCaller.g_config.getRescoureString("DisableOnServer");
            this.setProgress(action, 50);
            string strError = "";
            int res = 0;

            DsApiStructure.DS_MIRRORSTAT mirror_stat = new DsApiStructure.DS_MIRRORSTAT();
            GlobalCaller.g_apiCaller.getMirrorStat(this.disabelPxePro.remoteBootDiskey, ref mirror_stat);
            // When getMirrorStat reports DS_MERR_MIR_NOTFOUND or DS_MERR_PRI_MIR_NOTFOUND, the
            // server call is skipped and only the client step runs.
            if (mirror_stat.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND 
                && mirror_stat.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
            {
                res = GlobalCaller.g_apiCaller.disblePXEBootOnServer();
                // A server failure is shown as a warning, but it does not stop the client step and
                // does not affect progressSuccess.
                if (res != 0)
                {
                    GlobalCaller.g_apiCaller.formatErrMsg(res, ref strError);
                    this.actionName.Invoke(new MethodInvoker(delegate { MessageBox.Show(this, strError, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning); }));

                }

            }

            //try to disable client
            action = GlobalCaller.g_config.getRescoureString("DisableOnClient");
            this.setProgress(action, 80);
            // progressSuccess depends on this client call alone.
            res = GlobalCaller.g_apiCaller.disablePXEBoot();
            if (res == 0)
            {
                this.progressSuccess = true;
            }

            // Reports the client result with isDiskSafeAPI true; for a nonzero res, finish
            // formats and shows the code through formatErrMsg.
            this.m_processfinished(res, progressSuccess, true);



        }

        //thread function  used to refresh UI
        private void updateUI()
        {
            // WaitOne with a zero timeout only polls, so the loop repaints once a second and exits
            // within about a second after Closing sets m_filterEvent.
            // The repaint is posted, not sent, so this thread never waits on the form's thread
            // while Closing waits on it.
            while (!this.m_filterEvent.WaitOne(0, true))
            {
                this.BeginInvoke(new MethodInvoker(this.Update));
                Thread.Sleep(1000);
            }
        }



        /// <summary> 
        /// FinishProcess
        /// </summary>
        private void finish(int result, bool isScucess, bool isDiskSafeAPI)
        {
            // The jobs call this on their own thread; the messages and Close run on the form's.
            if (this.actionName.InvokeRequired)
            {
                this.actionName.Invoke(new FinishedProcess(this.finish), new object[] { result, isScucess, isDiskSafeAPI });
                return;
            }
            string strError = "";

            // -1 stands for a failed repair and shows a fixed text; any other nonzero code becomes
            // text through the formatter that isDiskSafeAPI selects. Example: when refreshDiskInfo
            // fails, repairConnectionProgress passes -1, so the RepairConnectionFail text appears
            // whatever code the API returned.
            if (result != 0)
            {
                if (result == -1)
                {
                    MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("RepairConnectionFail"), GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                
                }
                else
                {
                    if (isDiskSafeAPI == true)
                    {
                        GlobalCaller.g_apiCaller.formatErrMsg(result, ref strError);

                    }
                    else
                    {
                        strError = GlobalCaller.g_apiCaller.formatIMAErrorMessage(result);

                    }
                    MessageBox.Show(this, strError, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                // On success, only the repair job (category 2) shows a confirmation.
                switch (this.progressNum)
                {
                    case 2:
                        MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("RepairConnection2"), GlobalCaller.g_config.getRescoureString("RepairConnectionTitle"), MessageBoxButtons.OK);
                        break;
                    default:
                        break;
                }


            }

            // Every outcome ends here, which raises EnableProgressBar_Closing.
            this.Close();

        }

        //Repair Connection
        private void repairConnectionProgress()
        {
            this.setProgress(GlobalCaller.g_config.getRescoureString("RepairConnection1"), 50);
            int res;
            res = GlobalCaller.g_apiCaller.repairConnection();
            // Both failure branches pass -1, so finish shows the fixed repair failure text and the
            // isDiskSafeAPI flag has no effect.
            if (res != 0)
            {
                this.setProgress(GlobalCaller.g_config.getRescoureString("RepairConnection1"), 80);
                this.m_processfinished(-1, progressSuccess,false);
            }          
		    else
		    {
                this.setProgress(GlobalCaller.g_config.getRescoureString("RepairConnection1"), 80);
                res = GlobalCaller.g_apiCaller.refreshDiskInfo();              
				if(res != 0)
                {
                    this.m_processfinished(-1, progressSuccess,true);
                }                      
                else
				{			
                    progressSuccess = true;
                    this.m_processfinished(res, progressSuccess, true);
				}					        
                
            }
        }

        //close mount snapshot thread funtion

        private void closeMountSnapshot()
        {
            // Runs the caller's handlers synchronously on this worker thread.
            this.m_unmountsnapshot(this.mountSnapshotNum);
        }

        private void EnableProgressBar_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only a form that started a job has a refresh thread to stop. The loop checks every
            // 500 ms until updateUI has seen the event, which can take up to one of its 1000 ms
            // sleeps.
            if (this.progressNum != 0)
            {
                this.m_filterEvent.Set();
                while (this.refreshThread.IsAlive)
                {
                    Thread.Sleep(500);
                }
            }

        }
    }
}
