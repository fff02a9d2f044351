/*
 * Handles the mirror-protection window's button, menu and timer actions by calling the global API
 * wrapper for the selected protected disk and showing any nonzero return code, formatted by
 * formatErrMsg, in a warning box. The selected disk is held in m_currentCongif, m_currentDisk and
 * m_currentState: statusTimer_Tick refreshes the state, and stopButton_Click reads it to pick
 * which operation to cancel. The snapshot actions (view, close view, restore) first resolve
 * m_selectedSnapShot from the backups list, then reset it and the related buttons when done.
 * Viewing runs explorBackupView on a worker thread that polls for the mounted disk and shows its
 * messages through Invoke. Native lists returned by the API are walked element by element with
 * Marshal.PtrToStructure and then passed to the matching free call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Threading;
using System.Security.Permissions;
using DemoUI.DsApiStructure;

namespace DemoUI
{
    public partial class ViewForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Cancels whichever long-running operation m_currentState shows for the current disk:
        /// syncing, rolling back (after a confirmation) or snapshotting. In any other state ret
        /// stays 0 and the click does nothing.
        /// </summary>
        private void stopButton_Click(object sender, EventArgs e)
        {
            int ret = 0;

            // When checkService returns true, the buttons are disabled and the polling timer is
            // stopped before any API call is made; the same guard appears before API calls in
            // several handlers here.
            if (this.checkService())
            {
                this.switchButtonEnable(false);
                this.statusTimer.Stop();
                return;
            }

            string errMsg = "";
            if (this.m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING)//stop syncing
            {
                this.stopButton.Enabled = false;
                ret = GlobalCaller.g_apiCaller.cancelSyncMirror(this.m_currentCongif.diskKey);
            }
            else if (this.m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING)//stop rollBack
            {
                // The confirmation defaults to Cancel (Button2); only OK cancels the rollback and
                // clears the restore flag.
                if (DialogResult.OK == MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("StopRollBackActivity"),
                    GlobalCaller.g_config.getRescoureString("Warning"),
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
                {
                    this.stopButton.Enabled = false;
                    ret = GlobalCaller.g_apiCaller.cancelRollBack(this.m_currentCongif.diskKey);

                    // Clears the per-disk restore flag that restoreDiskButton_Click sets after a
                    // successful rollback; the bounds check keeps an index past the end of
                    // restoreHashTable from throwing.
                    if (this.protectedDiskCombo.SelectedIndex < this.restoreHashTable.Length)
                    {
                        this.restoreHashTable[this.protectedDiskCombo.SelectedIndex] = false;
                    }
                }
            }
            else if (this.m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING)//stop snapshot
            {
                this.stopButton.Enabled = false;
                ret = GlobalCaller.g_apiCaller.cancelSnapshot(this.m_currentCongif.diskKey);
            }

            // ret is nonzero only if one of the three cancel calls failed; a declined confirmation
            // or an unhandled state leaves it 0 and shows nothing.
            if (ret != 0)
            {
                errMsg = "";
                GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
                MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Linear search of configMirrors for the first entry with the same diskID and partition
        /// number. On a hit it writes that position to index and returns true; otherwise index
        /// keeps the caller's value and false is returned. protectedButton_Click uses the position
        /// for the combo box, configMirrors and protectedDisks alike, so the three must stay in the
        /// same order.
        /// </summary>
        private bool diskInComboList(DSKEY_DISK diskKey, ref int index)
        {
            for (int i = 0; i < this.configMirrors.Length; i++)
            {
                if (diskKey.diskID == this.configMirrors[i].diskKey.diskID &&
                    diskKey.nPartitionNo == this.configMirrors[i].diskKey.nPartitionNo)
                {
                    index = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the protect-disk dialog with the polling timer stopped. Unless the dialog is
        /// cancelled, it reloads the form, selects the newly protected disk and shows its status.
        /// The timer is restarted only on paths that reach the end of the try block; the
        /// empty-combo path and any exception leave it stopped.
        /// </summary>
        private void protectedButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Clears the selected snapshot before setupMainForm rebuilds the disk list.
                this.m_selectedSnapShot = new DS_SNAPSHOT();

                this.statusTimer.Stop();
                protectdisk dlg = new protectdisk(Application.StartupPath, this.allMirrorServerName);
                dlg.ShowDialog();
                if (!dlg.ClickCancel)
                {
                    // The combo count and the configMirrors lookup below are read after
                    // setupMainForm, so they reflect the state it leaves.
                    setupMainForm();
                    if (this.protectedDiskCombo.Items.Count != 0)
                    {
                        int index = 0;
                        if (this.diskInComboList(dlg.getProtectDiskKey(), ref index))
                        {
                            this.switchButtonEnable(true);
                            this.protectedDiskCombo.SelectedIndex = index;
                            this.m_currentCongif = this.configMirrors[index];
                            this.m_currentDisk = this.protectedDisks[index];
                            this.selectedDiskIndex = index;
                            // Only when not remote-booting (isRemoteBoot equal to 0): if the new
                            // disk is the system partition, or the system disk itself as partition
                            // number 0, a PXE config file is written under the startup path using
                            // the mirror disk's ID.
                            if (this.remoteProp.isRemoteBoot == 0)
                            {
                                DSKEY_DISK selectDiskKey = dlg.getProtectDiskKey();
                                if ((selectDiskKey.diskID == this.m_systemInfo.systemDiskId && selectDiskKey.nPartitionNo == this.m_systemInfo.systemPartition) ||
                                    (selectDiskKey.diskID == this.m_systemInfo.systemDiskId && selectDiskKey.nPartitionNo == 0))
                                {
                                    GlobalCaller.g_config.createPXEconfigFile(this.m_currentCongif.mirrorKey.diskID,
                                    Application.StartupPath, "SystemMirrorID");
                                }
                            }

                            // Resets latestSnapShot to an empty value before getLatestSnapshot
                            // runs for the newly selected disk.
                            this.latestSnapShot = new DS_SNAPSHOT();
                            this.getLatestSnapshot();
                        }

                        // Runs even when the protected disk was not found in the list; in that
                        // case m_currentCongif still holds the earlier selection.
                        DS_MIRRORSTAT stat = new DS_MIRRORSTAT();
                        int ret = GlobalCaller.g_apiCaller.getMirrorStat(this.m_currentCongif.diskKey, ref stat);
                        string errMsg = "";
                        if (ret != 0)
                        {
                            GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
                            MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"),
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            // On success the status button handler runs first, then
                            // updateStautsView draws the fresh statistics.
                            this.statusButton_Click(sender, e);
                            this.updateStautsView(stat, this.m_currentDisk);
                        }
                    }
                    else
                    {
                        // No protected disks remain, so everything is disabled except takXrayMenu,
                        // the protect-disk menu and its button, which lets the user still start
                        // protection. The method returns with the timer stopped.
                        this.switchButtonEnable(false);
                        this.takXrayMenu.Enabled = true;
                        this.protectDiskMenu.Enabled = true;
                        this.protectedButton.Enabled = true;
                        dlg.Dispose();
                        return;
                    }
                }
                dlg.Dispose();

                this.statusTimer.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, GlobalCaller.g_config.getRescoureString("Warning"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
        }

        /// <summary>
        /// After a Yes, reSetschedule writes the schedule into m_currentCongif by reference and
        /// changeMirrorConfig sends it. On success, configMirrors is rebuilt for all disks from
        /// what GetMirConfigsInfo returns. A No leaves everything unchanged.
        /// </summary>
        private void applyButton_Click(object sender, EventArgs e)
        {
            DialogResult dResult = MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("ReSchedule"),
                    GlobalCaller.g_config.getRescoureString("BackSchedule"), MessageBoxButtons.YesNo);
            if (dResult == DialogResult.Yes)
            {
                // m_currentCongif is changed before the service check, so an early return below
                // keeps the edited schedule in memory without sending it.
                this.reSetschedule(ref m_currentCongif);

                if (this.checkService())
                {
                    this.switchButtonEnable(false);
                    this.statusTimer.Stop();
                    return;
                }
                int ret = GlobalCaller.g_apiCaller.changeMirrorConfig(ref this.m_currentCongif);
                string errMsg = "";
                if (ret != 0)
                {
                    errMsg = "";
                    GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
                    MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                else
                {
                    MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("ChangeScheduleText"),
                        GlobalCaller.g_config.getRescoureString("ScheduleButton"), MessageBoxButtons.OK);

                    DSKEY_DISK key = new DSKEY_DISK();
                    DS_MIRCONFIGLIST list = new DS_MIRCONFIGLIST();

                    if (this.checkService())
                    {
                        this.switchButtonEnable(false);
                        this.statusTimer.Stop();
                        return;
                    }

                    ret = GlobalCaller.g_apiCaller.GetMirConfigsInfo(DS_ENUM_CONFIGSFILTER.DS_MFILTER_ALLDISKS, ref key, ref list);
                    if (ret != 0)
                    {
                        errMsg = "";
                        GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
                        MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // The native list is freed only after getMirrorConfigs has read it into the
                    // managed array. On a failed fetch nothing is freed and configMirrors keeps
                    // its old value.
                    this.configMirrors = getMirrorConfigs(list);
                    GlobalCaller.g_apiCaller.freeMirConfigList(list, 1);
                }
            }
        }

        /// <summary>
        /// Mounts the snapshot chosen in backupsList and leaves the opening of its drives to a
        /// worker thread. Except on the early returns, the method then refreshes the restore view,
        /// disables the three snapshot buttons and clears m_selectedSnapShot.
        /// </summary>
        private void viewBackupButton_Click(object sender, EventArgs e)
        {
            if (backupsList.SelectedItems.Count == 0)
            {
                MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("SelectViewbackup"),
                    GlobalCaller.g_config.getRescoureString("ViewBackUPTitle"),
                    MessageBoxButtons.OK);

                return;
            }

            // A false result leads to the NotFoundBackup warning; on true, m_selectedSnapShot is
            // used below as the chosen snapshot.
            if (this.getSelectedSnapshot())
            {
                // The three resource lines are joined with blank lines into one information box,
                // which is shown before mounting.
                string info = GlobalCaller.g_config.getRescoureString("ViewDlgLabel1");
                info += "\n\n" + GlobalCaller.g_config.getRescoureString("ViewDlgLabel2");
                info += "\n\n" + GlobalCaller.g_config.getRescoureString("ViewDlgLabel3");
                MessageBox.Show(this, info, GlobalCaller.g_config.getRescoureString("ViewBackUPTitle"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                if (this.checkService())
                {
                    this.switchButtonEnable(false);
                    this.statusTimer.Stop();
                    return;
                }

                this.Cursor = Cursors.WaitCursor;
                // The key is passed by reference, so mountSnapshot may update it before it is
                // copied into m_viewKey.
                int ret = GlobalCaller.g_apiCaller.mountSnapshot(ref this.m_selectedSnapShot.snapshotKey);
                string errMsg = "";
                if (ret != 0)
                {
                    this.Cursor = Cursors.Default;
                    errMsg = "";
                    GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
                    MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // the thread gets its own key: right after starting it this handler resets
                // m_selectedSnapShot and frees the list its owner key points into
                this.m_viewKey = this.m_selectedSnapShot.snapshotKey;
                this.m_viewKey.ownerKey = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSKEY_DISK)));
                // The third argument is false because the freshly allocated block holds no earlier
                // structure to release.
                Marshal.StructureToPtr(this.m_currentCongif.diskKey, this.m_viewKey.ownerKey, false);
                // The thread is started and not joined; the cursor returns to normal while
                // explorBackupView keeps polling in the background.
                Thread thread = new Thread(new ThreadStart(this.explorBackupView));
                thread.Start();

                this.Cursor = Cursors.Default;
            }
            else
            {
                MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("NotFoundBackup"),
                GlobalCaller.g_config.getRescoureString("Warning"),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            this.updateRestoreView();
            this.viewBackupButton.Enabled = false;
            this.closeViewButton.Enabled = false;
            this.restoreDiskButton.Enabled = false;
            this.m_selectedSnapShot = new DS_SNAPSHOT();
        }

        /// <summary>
        /// Turns a speed and an amount of dirty data into a short remaining-time text in a single
        /// unit. The speed is multiplied by 1024 and truncated to uint, so any speed below 1/1024
        /// gives 0 and the method returns null. Example: speed 2.5 gives 2560; dirtyData 10,000,000
        /// gives 3906 seconds, which is 1 hour, 5 minutes and 6 seconds, shown as 1 followed by
        /// HoursLeft.
        /// </summary>
        private string calculateLeftTime(double currenSpeed,uint dirtyData)
        {
            string timeinfo = null;

            uint speed = (uint)(currenSpeed * 1024);
            if (speed == 0)
            {
                timeinfo = null;
                return timeinfo;
            }

            StringBuilder buff = new StringBuilder();

            uint second = dirtyData / speed;
            uint hour = second / 3600;
            uint minute = (second % 3600) / 60;
            uint leftSecond = (second % 3600) % 60;

            // Hours are rounded up when more than 30 minutes remain (5580 s is 1 h 33 min, shown
            // as 2 hours). Minutes and seconds are shown truncated, and smaller units are dropped.
            if (hour > 0)
            {
                if (minute > 30)
                {
                    hour = hour + 1;
                }

                buff.Append(hour.ToString()).
                    Append(GlobalCaller.g_config.getRescoureString("HoursLeft"));
            }
            else if (minute > 0)
            {
                buff.Append(minute.ToString()).
                    Append(GlobalCaller.g_config.getRescoureString("MinutesLeft"));
            }
            else
            {
                buff.Append(leftSecond.ToString()).
                    Append(GlobalCaller.g_config.getRescoureString("SecondLeft"));
            }

            timeinfo = buff.ToString();
            return timeinfo;
        }

        /// <summary>
        /// Counts snapshots with a non-zero timeview pointer across every configured disk;
        /// restoreDiskButton_Click uses the count to ask about unmounting. A disk whose snapshot
        /// list cannot be read is skipped without a message. If exactly one is counted and it is
        /// one for which checkRemoteBootSnashot returned true, the result becomes 0.
        /// </summary>
        private int detectAllpolicyMountSnapshot()
        {
            int n = 0;
            bool isOnlyOne = false;
            if (this.configMirrors != null)
            {
                foreach (DS_MIRRORCONFIG con in this.configMirrors)
                {
                    IntPtr ptr = IntPtr.Zero;
                    DS_SNAPSHOTLIST snapshotlist = new DS_SNAPSHOTLIST();

                    int ret = GlobalCaller.g_apiCaller.getSnapshotsInfo(DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK,
                        con.diskKey, ref snapshotlist);
                    if (ret != 0)
                    {
                        string errMsg = "";
                        GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
                        continue;
                    }

                    ptr = snapshotlist.list;

                    DS_SNAPSHOT[] snapshots = new DS_SNAPSHOT[snapshotlist.nCount];

                    for (int i = 0; i < snapshotlist.nCount; i++)
                    {
                        // Each element is read from unmanaged memory, then ptr advances by the
                        // element's marshalled size to reach the next one; the disk and conflict
                        // lists below are walked the same way.
                        snapshots[i] = (DS_SNAPSHOT)Marshal.PtrToStructure(ptr, typeof(DS_SNAPSHOT));
                        if (snapshots[i].timeview != IntPtr.Zero)
                        {
                            //Boot snashot
                            if (this.checkRemoteBootSnashot(con.mirrorKey, i, snapshotlist.nCount))
                            {
                                isOnlyOne = true;
                            }
                            n++;
                        }

                        ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(snapshots[i]));
                    }

                    //free
                    this.freeSnapshotList(snapshotlist);
                }
            }

            if (n == 1) //only the boot snashot mounted
            {
                if (isOnlyOne)
                {
                    n = 0;
                }
            }

            return n;
        }

        /// <summary>
        /// Runs on the worker thread started by viewBackupButton_Click, using its own copy of
        /// m_viewKey. It polls getTimeViewDisk until the disk list is returned, then opens in the
        /// shell each partition that has a non-empty drives string. It unmounts again when only
        /// drive-less entries came back. Every message box is shown through Invoke on the form's UI
        /// thread.
        /// </summary>
        private void explorBackupView()
        {
            bool isSucc = false;
            bool isnoDrive = false;
            bool isMountDrive = false;

            long beginTick = Environment.TickCount;
            long endTick;

            DSKEY_SNAPSHOT snapKey = this.m_viewKey;
            DS_DISKLIST list = new DS_DISKLIST();
            string errMsg = "";

            while (true)
            {
                // snapKey and list are passed by reference; on success list holds a native disk
                // list, which is later passed to freeDiskList.
                int ret = GlobalCaller.g_apiCaller.getTimeViewDisk(ref snapKey, ref list);
                if (ret == 0)
                {
                    isSucc = true;
                    break;
                }
                else if (ret == ErrorStatus.DSRET_PARTITION_NOT_FOUND || ret == ErrorStatus.DSRET_DISK_NOT_FOUND)
                {
                    isSucc = true;
                    endTick = Environment.TickCount;
                    // The division by 1000 truncates, so the timeout fires only after 61 seconds;
                    // for example, 60,999 ms gives 60 and the loop keeps waiting.
                    if (((endTick - beginTick) / 1000) > 60)
                    {
                        isSucc = false;
                        errMsg = GlobalCaller.g_config.getRescoureString("ViewBackTimeOut");
                        break;
                    }

                    Thread.Sleep(3000);
                }
                else
                {
                    GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
                    endTick = Environment.TickCount;
                    break;
                }
            }

            if (!isSucc)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                });
                return;
            }

            IntPtr ptr = list.list;
            DS_DISK[] disks = new DS_DISK[list.nCount];
            for (int i = 0; i < list.nCount; i++)
            {
                disks[i] = (DS_DISK)Marshal.PtrToStructure(ptr, typeof(DS_DISK));
                // Whole-disk entries (partition 0) are never opened; a partition is opened with
                // the shell's open verb only when its drives text is neither null nor empty. An
                // empty drives string on any entry sets isnoDrive, while null sets neither flag.
                if (disks[i].diskKey.nPartitionNo != 0 && disks[i].diskSpec.drives != null && disks[i].diskSpec.drives != "")
                {
                    DsApiWrapper.ShellExecute(IntPtr.Zero, "open", disks[i].diskSpec.drives, null, null, 1);
                    isMountDrive = true;
                }
                else if (disks[i].diskSpec.drives == "")
                {
                    isnoDrive = true;
                }

                ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(disks[i]));
            }
            // Freed after the loop, since only the managed DS_DISK copies are used from here on.
            GlobalCaller.g_apiCaller.freeDiskList(list, 1);

            // Only when some entry had no drives and none was opened is the snapshot unmounted and
            // the ViewBackForEISA warning shown. The restore view refresh runs inside the same
            // Invoke, so it happens on the UI thread.
            if (isnoDrive && !isMountDrive)
            {
                int ret = GlobalCaller.g_apiCaller.unmountSnapshot(snapKey);
                if (ret != 0)
                {
                    GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
                    this.Invoke((MethodInvoker)delegate
                    {
                        MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    });
                    return;
                }

                this.Invoke((MethodInvoker)delegate
                {
                    MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("ViewBackForEISA"),
                        GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    this.updateRestoreView();
                });
            }
        }

        /// <summary>
        /// Unmounts the snapshot selected in backupsList, then refreshes the restore view and
        /// resets the snapshot buttons and m_selectedSnapShot. Each return after the wait cursor is
        /// set restores the default cursor first.
        /// </summary>
        private void closeViewButton_Click(object sender, EventArgs e)
        {
            if (backupsList.SelectedItems.Count == 0)
            {
                MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("SelectCloseBackup"),
                    GlobalCaller.g_config.getRescoureString("SelectCloseBackupTitle"),
                    MessageBoxButtons.OK);
                return;
            }

            this.Cursor = Cursors.WaitCursor;
            string errMsg = "";
            if (this.getSelectedSnapshot())
            {
                if (this.checkService())
                {
                    this.Cursor = Cursors.Default;
                    this.switchButtonEnable(false);
                    this.statusTimer.Stop();
                    return;
                }

                int ret = GlobalCaller.g_apiCaller.unmountSnapshot(this.m_selectedSnapShot.snapshotKey);
                if (ret != 0)
                {
                    this.Cursor = Cursors.Default;
                    GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
                    MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            else
            {
                MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("NotFoundBackup"),
                GlobalCaller.g_config.getRescoureString("Warning"),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            this.updateRestoreView();
            this.Cursor = Cursors.Default;
            this.viewBackupButton.Enabled = false;
            this.closeViewButton.Enabled = false;
            this.restoreDiskButton.Enabled = false;

            this.m_selectedSnapShot = new DS_SNAPSHOT();
        }

        /// <summary>
        /// Returns whether the rollback may go ahead as far as conflicting partitions are
        /// concerned. Whole-disk configs (partition 0) skip the check and return true. For a
        /// partition, an API error returns false after a warning, and no conflicts returns true. If
        /// there are conflicts, they are listed in RestoreConfliction as "Disk n Partition m" lines
        /// and the answer is the dialog's ClickOK.
        /// </summary>
        private bool getRollBackConfliction()
        {
            if (this.m_currentCongif.diskKey.nPartitionNo != 0)
            {
                DS_CONFLICTPARTITION_LIST conList = new DS_CONFLICTPARTITION_LIST();
                int ret = GlobalCaller.g_apiCaller.checkConflictDisk(this.m_currentCongif.diskKey, ref conList);
                if (ret != 0)
                {
                    string errMsg = "";
                    GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
                    MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                if (conList.nCount > 0)
                {
                    RestoreConfliction dlg = new RestoreConfliction();
                    IntPtr ptr = conList.list;
                    DS_CONFLICTPARTITION[] parti = new DS_CONFLICTPARTITION[conList.nCount];

                    for (int i = 0; i < conList.nCount; i++)
                    {
                        parti[i] = (DS_CONFLICTPARTITION)Marshal.PtrToStructure(ptr, typeof(DS_CONFLICTPARTITION));
                        dlg.setConflictBox("Disk " + parti[i].diskNo + " Partition " + parti[i].diskKey.nPartitionNo);
                        ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(parti[i]));
                    }

                    dlg.ShowDialog();
                    dlg.Dispose();

                    return dlg.ClickOK;
                }
            }

            return true;
        }

        /// <summary>
        /// True when the current config is the install partition or the whole install disk
        /// (partition 0); restoreDiskButton_Click then only shows the CBRInstallRollBack message.
        /// </summary>
        private bool checkRestorInstallPath()
        {
            if ((this.m_systemInfo.installDiskId == this.m_currentCongif.diskKey.diskID &&
                this.m_systemInfo.installPartition == this.m_currentCongif.diskKey.nPartitionNo) ||
                (this.m_systemInfo.installDiskId == this.m_currentCongif.diskKey.diskID &&
                this.m_currentCongif.diskKey.nPartitionNo == 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when remote boot is on (isRemoteBoot equal to 1) and the boot disk ID equals
        /// the config's mirror disk ID rather than its source disk ID; any other isRemoteBoot value
        /// gives false.
        /// </summary>
        private bool isSystemPolicyPXEMode(DS_MIRRORCONFIG config)
        {
            if (this.remoteProp.isRemoteBoot == 1)
            {
                if (this.remoteProp.bootDiskId == config.mirrorKey.diskID)
                {
                    return true;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Rolls the current disk back to the snapshot chosen in backupsList, screening cases in
        /// this order: a PXE-mode system policy goes to RestoreForm and returns; the system disk
        /// and the install location only get an explanatory message; otherwise conflicts are
        /// checked and the user is asked to confirm. The schedule and status buttons are disabled
        /// during the rollback steps and re-enabled on every path that ends after the service
        /// check.
        /// </summary>
        private void restoreDiskButton_Click(object sender, EventArgs e)
        {
            if (backupsList.SelectedItems.Count == 0)
            {
                MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("Restore"),
                    GlobalCaller.g_config.getRescoureString("RestoreInfoTitle"),
                    MessageBoxButtons.OK);
                return;
            }

            if (this.getSelectedSnapshot())
            {
                if (isSystemPolicyPXEMode(this.m_currentCongif))
                {
                    RestoreForm restoreDlg = new RestoreForm();
                    restoreDlg.DiskKey = this.m_currentCongif.diskKey;
                    restoreDlg.RollbackSnapshot = this.m_selectedSnapShot;
                    // RestoreForm gets the disk key and the snapshot and runs as a modal dialog.
                    // The method then returns without resetting the snapshot buttons or
                    // m_selectedSnapShot; it only clears the list selection.
                    restoreDlg.ShowDialog();
                    restoreDlg.Dispose();
                    this.backupsList.SelectedItems.Clear();

                    return;
                }

                // The system partition, or the system disk as partition 0, is not rolled back from
                // here; only the RestoreSystemDisk message is shown.
                if ((this.m_currentCongif.diskKey.diskID == this.m_systemInfo.systemDiskId &&
                    this.m_currentCongif.diskKey.nPartitionNo == this.m_systemInfo.systemPartition)
                    || (this.m_currentCongif.diskKey.diskID == this.m_systemInfo.systemDiskId &&
                    this.m_currentCongif.diskKey.nPartitionNo == 0))
                {
                    MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("RestoreSystemDisk"),
                    GlobalCaller.g_config.getRescoureString("RestoreInfoTitle"),
                    MessageBoxButtons.OK);

                }
                else if (this.checkRestorInstallPath())
                {
                    MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("CBRInstallRollBack"),
                   GlobalCaller.g_config.getRescoureString("RestoreInfoTitle"),
                   MessageBoxButtons.OK);
                }
                else
                {
                    if (this.getRollBackConfliction())
                    {
                        string info = GlobalCaller.g_config.getRescoureString("RestoreDlgLabel1");
                        info += "\n\n" + GlobalCaller.g_config.getRescoureString("RestoreDlgLabel2");
                        info += "\n\n" + GlobalCaller.g_config.getRescoureString("RestoreDlgLabel3");
                        info += "\n\n" + GlobalCaller.g_config.getRescoureString("RestoreDlgLabel4");
                        info += "\n\n\n" + GlobalCaller.g_config.getRescoureString("RestoreDlgLabel5");

                        DialogResult result = MessageBox.Show(this, info,
                            GlobalCaller.g_config.getRescoureString("RestoreInfoTitle"),
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                        if (result == DialogResult.Yes)
                        {
                            this.scheduleButton.Enabled = false;
                            this.statusButton.Enabled = false;

                            if (this.checkService())
                            {
                                this.switchButtonEnable(false);
                                this.statusTimer.Stop();
                                return;
                            }

                            // When detectAllpolicyMountSnapshot reports any, the rollback goes
                            // ahead only if the user agrees to unmount them; a No skips it.
                            int volCount = this.detectAllpolicyMountSnapshot();
                            if (volCount > 0)
                            {
                                string message = GlobalCaller.g_config.getRescoureString("UnMountSnapshot");
                                // The resource text holds literal backslash-n pairs, which are
                                // turned into real line breaks here.
                                message = message.Replace("\\n", "\n");
                                result = MessageBox.Show(this, message,
                                    GlobalCaller.g_config.getRescoureString("Warning"),
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                if (DialogResult.Yes == result)
                                {
                                    // The counted snapshots are removed before rollback is called,
                                    // using the count found above.
                                    this.deleteAllMountedSanpshot(volCount);
                                    int ret = GlobalCaller.g_apiCaller.rollback(this.m_selectedSnapShot.snapshotKey);
                                    if (ret != 0)
                                    {
                                        string errMsg = "";
                                        GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
                                        MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"),
                                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        this.scheduleButton.Enabled = true;
                                        this.statusButton.Enabled = true;
                                        return;
                                    }

                                    this.updateRestoreView();
                                    this.statusButton_Click(sender, e);
                                    // Marks this disk's restoreHashTable entry true after a
                                    // successful rollback call; stopButton_Click clears it when a
                                    // rollback is cancelled.
                                    if (this.protectedDiskCombo.SelectedIndex < this.restoreHashTable.Length)
                                    {
                                        this.restoreHashTable[this.protectedDiskCombo.SelectedIndex] = true;
                                    }
                                }
                                this.scheduleButton.Enabled = true;
                                this.statusButton.Enabled = true;
                            }
                            else
                            {
                                int ret = GlobalCaller.g_apiCaller.rollback(this.m_selectedSnapShot.snapshotKey);
                                if (ret != 0)
                                {
                                    string errMsg = "";
                                    GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
                                    MessageBox.Show(this, errMsg, GlobalCaller.g_config.getRescoureString("Warning"),
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    this.scheduleButton.Enabled = true;
                                    this.statusButton.Enabled = true;
                                    return;
                                }

                                this.updateRestoreView();
                                this.scheduleButton.Enabled = true;
                                this.statusButton.Enabled = true;
                                this.statusButton_Click(sender, e);
                                if (this.protectedDiskCombo.SelectedIndex < this.restoreHashTable.Length)
                                {
                                    this.restoreHashTable[this.protectedDiskCombo.SelectedIndex] = true;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("NotFoundBackup"),
                    GlobalCaller.g_config.getRescoureString("Warning"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.updateRestoreView();
            }

            this.viewBackupButton.Enabled = false;
            this.closeViewButton.Enabled = false;
            this.restoreDiskButton.Enabled = false;
            this.backupsList.SelectedItems.Clear();
            this.m_selectedSnapShot = new DS_SNAPSHOT();
        }

        /// <summary>
        /// Clears the snapshot selection first, then shows the recovery password dialog for the
        /// server named in serverNameLabel.
        /// </summary>
        private void recoveryPasswordButton_Click(object sender, EventArgs e)
        {
            this.backupsList.SelectedItems.Clear();

            RecoveryCDPassword dlg = new RecoveryCDPassword(this.serverNameLabel.Text);
            dlg.ShowDialog();
            dlg.Dispose();
        }

        private void protectDiskMenu_Click(object sender, EventArgs e)
        {
            this.protectedButton_Click(sender, e);
        }

        /// <summary>
        /// connect's result is stored as isNoConnect, so true means no connection. In that case the
        /// user is told, with the product name in the NoConnMsg text, and isLoadConfigFail is set.
        /// </summary>
        private void initializeRpcHandle()
        {
            this.isNoConnect = GlobalCaller.g_apiCaller.connect();
            if (this.isNoConnect)
            {
                string info = string.Format(GlobalCaller.g_config.getRescoureString("NoConnMsg"),
                    GlobalCaller.g_config.ProductName);
                MessageBox.Show(this, info, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK
                    , MessageBoxIcon.Warning);
                this.isLoadConfigFail = true;
            }
        }

        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Menu items move focus to the matching button and reuse its click handler, so the menu
        /// and the button take the same path.
        /// </summary>
        private void statusMenuItem_Click(object sender, EventArgs e)
        {
            this.statusButton.Focus();
            this.statusButton_Click(sender, e);
        }

        private void scheduleMenuItem_Click(object sender, EventArgs e)
        {
            this.scheduleButton.Focus();
            this.scheduleButton_Click(sender, e);
        }

        private void restoreMenuItem_Click(object sender, EventArgs e)
        {
            this.restoreButton.Focus();
            this.restoreButton_Click(sender, e);
        }

        /// <summary>
        /// Polls the current disk's statistics; a failed call leaves m_currentState at its last
        /// value without a message. Storing the new state is what lets stopButton_Click choose the
        /// right cancel call.
        /// </summary>
        private void statusTimer_Tick(object sender, EventArgs e)
        {
            if (this.checkService())
            {
                this.switchButtonEnable(false);
                this.statusTimer.Stop();
                return;
            }

            DS_MIRRORSTAT stat = new DS_MIRRORSTAT();
            int ret = GlobalCaller.g_apiCaller.getMirrorStat(this.m_currentCongif.diskKey, ref stat);

            if (ret != 0)
            {
                return;
            }

            this.m_currentState = stat;
            this.updateStautsView(stat, this.m_currentDisk);

            // Restore policies are checked on each successful tick, after the status view is
            // updated.
            if (this.hasRestoringPolicy())
            {
                this.checkRestorePolicy();
            }

            // Update repaints the form right away, and GC.Collect forces a full collection on each
            // successful tick.
            this.Update();
            GC.Collect();
        }
    }
}
