/*
 * Refreshes the status panel from one mirror-status reading and handles snapshot views for the
 * protected disks, as one part of the ViewForm class. updateStautsView applies a DS_MIRRORSTAT in
 * three passes: state, then error, then the backup-time labels. It shares per-disk fields with the
 * rest of the form, all indexed by selectedDiskIndex: lasrPolicyStatus, startTotalDone and
 * restoreHashTable. The snapshot helpers fetch a native list with getSnapshotsInfo, walk it with
 * Marshal.PtrToStructure and hand it back through freeSnapshotList. deleteAllMountedSanpshot opens
 * a modal progress dialog whose UnmountSnapshotEvent runs deleteAllMountSnapshot, and that handler
 * reaches the form and the dialog through Invoke.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace DemoUI
{
	public partial class ViewForm : System.Windows.Forms.Form 
	{
/// <summary>
/// The first switch, on state, sets the buttons, the progress bar and the activity text, and
/// records the state in lasrPolicyStatus and m_lastState. The second switch, on err, runs after it,
/// so its status text and button changes win over the first. The method then fills the last and
/// next backup labels, and returns early when no next time applies.
/// </summary>
private void updateStautsView(DemoUI.DsApiStructure.DS_MIRRORSTAT mirrorState, DemoUI.DsApiStructure.DS_DISK localDiskInfo)
		{
			string serverName = null;
			string storageID = null;
			getBackupServerName(ref serverName, ref storageID);
			serverNameLabel.Text = serverName;
			StorageIDLabel.Text  = storageID;
			// When the primary disk is reported missing, alone or together with the mirror,
			// calDiskSize is not called and the size shows the Unknown text.
			if(mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND
				|| mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
			{
				sizeText.Text = GlobalCaller.g_config.getRescoureString("Unknown");
			}else
			{
				sizeText.Text = calDiskSize();
			}
			// These locals are declared once and reused by several cases. Each case assigns them
			// before it reads them.
			uint percent, tmpTotol;	
			double speed;
			string activityString, time, transValue;
			string backInfo;
			string sinfo, sinfo1;
			string restoreInfo;
			DsApiStructure.DS_ROLLBACKPROGRESS state;
			int interval;
			switch(mirrorState.state)
			{
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING:
				{
					// The per-disk status records SYNCING only for an error-free sync, while
					// m_lastState records it in every case.
					if(mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_NONE)
					{
						lasrPolicyStatus[selectedDiskIndex] = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING;
					}
					m_lastState				= DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING;
					backupNowButton.Enabled	= false;
					backUpNowMenu.Enabled	= false;
					stopButton.Enabled		= true;
					stopCurrnetActivityMenu.Enabled = true;
					restoreDiskButton.Enabled		= false;
					applyButton.Enabled				= true;
					this.progressBar.Visible		= true;
					// The percentage is measured against the baseline in startTotalDone for the
					// selected disk, together with the current totalDone and dirtyData.
					tmpTotol					= this.startTotalDone[this.selectedDiskIndex];					
					percent						= this.getCurrentPercentage(tmpTotol, mirrorState.totalDone, mirrorState.dirtyData);
					speed						= this.getCurrentSpeed(mirrorState);
					time						= this.calculateLeftTime(speed, mirrorState.dirtyData);
					// Negative speed is clamped to 0, and the text is cut to its first four
					// characters. For example, 12.3456 becomes "12.3" and 0 stays "0".
					if(speed < 0)speed = 0;
					if(speed >= 0)
					{
						transValue = speed.ToString();

						if(transValue.Length > 4)
						{
							transValue = transValue.Substring(0, 4);
						}
					}else
					{
						transValue = "0";
					}

					// This keeps the value inside 0 to 100 before it reaches progressBar.Value.
					// For example, 130 is shown as 100.
					if(percent<0)
					{
						percent = 0;
					}else if(percent>100)
					{
						percent = 100;
					}
					
					progressBar.Value = (int)percent;

					activityString = null;
					// When calculateLeftTime returns null, the two-argument ActivityInfo2 format
					// is used with percent and speed. Otherwise ActivityInfo1 also takes the
					// remaining time as a third argument.
					if(time == null)
					{
						activityString = string.Format(GlobalCaller.g_config.getRescoureString("ActivityInfo2"), percent, transValue);
					}else
					{
						activityString = string.Format(GlobalCaller.g_config.getRescoureString("ActivityInfo1"), percent, transValue, time);
					}
					activityLabel.Text = GlobalCaller.g_config.getRescoureString("Sync") + activityString;

					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING:
				{
					lasrPolicyStatus[selectedDiskIndex]	= DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING;
					m_lastState						= DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING;
					backupNowButton.Enabled				= false;
					backUpNowMenu.Enabled				= false;
					stopButton.Enabled					= true;
					stopCurrnetActivityMenu.Enabled		= true;
					this.progressBar.Visible			= true;
					restoreDiskButton.Enabled			= false;
					applyButton.Enabled					= true;
					// While snapshotting, only the SYNCDATA sub-state shows a progress figure.
					// TAKESNAPSHOT shows fixed text, and any other sub-state leaves the activity
					// label as it was.
					if(mirrorState.curProgress.progress.snapshotProgress.state == DsApiStructure.DS_ENUM_TAKESNAPSHOT.DS_SNAPSHOT_SYNCDATA)
					{
						speed								= getCurrentSpeed(mirrorState);
						time								= this.calculateLeftTime(speed, mirrorState.dirtyData);
						if(speed < 0)speed					= 0;
						if(speed >= 0)
						{
							transValue						= speed.ToString();
							if(transValue.Length > 4)
							{
								transValue					= transValue.Substring(0, 4);
							}
						}else
						{
							transValue						= "0";
						}
						// Progress is updated only once the snapshot counters show some data.
						// Until then the previous bar value and label stay.
						if(mirrorState.curProgress.progress.snapshotProgress.totalDone > 0
							|| mirrorState.curProgress.progress.snapshotProgress.dirtyData > 0)
						{
							this.progressBar.Visible		= true;
							// The sync baseline in startTotalDone is also used here, against the
							// snapshot's own counters.
							percent							= this.getCurrentPercentage(this.startTotalDone[this.selectedDiskIndex], mirrorState.curProgress.progress.snapshotProgress.totalDone, mirrorState.curProgress.progress.snapshotProgress.dirtyData);
							if(percent<0)
							{
								percent = 0;
							}else if(percent>100)
							{
								percent = 100;
							}
							progressBar.Value				= (int)percent;
							activityString					= null;
							if(time == null)
							{
								activityString				= string.Format(GlobalCaller.g_config.getRescoureString("ActivityInfo2"), percent, transValue);
							}else
							{
								activityString				= string.Format(GlobalCaller.g_config.getRescoureString("ActivityInfo1"), percent, transValue, time);
							}
							activityLabel.Text				= GlobalCaller.g_config.getRescoureString("Sync") + activityString;
						}
					}else if(mirrorState.curProgress.progress.snapshotProgress.state == DsApiStructure.DS_ENUM_TAKESNAPSHOT.DS_SNAPSHOT_TAKESNAPSHOT)
					{
						this.activityLabel.Text			= GlobalCaller.g_config.getRescoureString("TakeSanpshot");
					}

					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITNEXTSYNC:
				{
					// A periodDays of int.MaxValue (0x7fffffff) shows the None text instead of the
					// waiting text. The same test later selects the NoSchedule label.
					if(m_currentCongif.schedule.periodDays == 0x7fffffff)
					{
						activityLabel.Text			= GlobalCaller.g_config.getRescoureString("None");
					}else
					{
						activityLabel.Text			= GlobalCaller.g_config.getRescoureString("WaitingForSync");
					}
					lasrPolicyStatus[selectedDiskIndex]	= DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITNEXTSYNC;
					m_lastState						= DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITNEXTSYNC;
					// Waiting allows Backup Now and disables Stop. The bar is reset to 0 and
					// hidden so that no stale percentage remains.
					backupNowButton.Enabled			= true;
					backUpNowMenu.Enabled			= true;
					stopButton.Enabled				= false;
					stopCurrnetActivityMenu.Enabled = false;
					applyButton.Enabled				= true;
					this.progressBar.Value			= 0;
					this.progressBar.Visible		= false;
					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING:
				{
					lasrPolicyStatus[selectedDiskIndex] = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING;
					m_lastState						= DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING;
					this.backupNowButton.Enabled	= false;
					this.backUpNowMenu.Enabled		= false;					
					this.stopCurrnetActivityMenu.Enabled = true;
					this.stopButton.Enabled			= true;
					restoreDiskButton.Enabled		= false;
					// During rollback Apply is disabled, unlike the syncing and snapshotting
					// states, which leave it enabled.
					applyButton.Enabled				= false;
					activityString					= null;
					// Nonzero dirtyData means the rollback is still moving data and progress is
					// shown. At zero, the final rollback state is read through retRollbackResult.
					if(mirrorState.dirtyData != 0)
					{
						speed						= getCurrentSpeed(mirrorState);
						time						= this.calculateLeftTime(speed, mirrorState.dirtyData);
						if(speed < 0)speed			= 0;
						if(speed >= 0)
						{
							transValue				= speed.ToString();
						    if(transValue.Length > 4)
						    {
							    transValue			= transValue.Substring(0, 4);
                            }
						}else
						{
							transValue				= "0";
						}
						if(mirrorState.curProgress.progress.rollbackProgress.totalDone > 0
							|| mirrorState.curProgress.progress.rollbackProgress.dirtyData > 0)
						{
							this.progressBar.Visible		= true;
							// Rollback progress uses a baseline of 0, not startTotalDone, so the
							// percentage covers only the rollback's own counters.
							percent							= this.getCurrentPercentage(0, mirrorState.curProgress.progress.rollbackProgress.totalDone, mirrorState.curProgress.progress.rollbackProgress.dirtyData);
							
							if(percent == 100)
							{	
								this.progressBar.Value			= 0;
								this.progressBar.Visible		= false;
							}
							if(percent<0)
							{
								percent = 0;
							}else if(percent>100)
							{
								percent = 100;
							}

							progressBar.Value				= (int)percent;
							activityString					= null;
							if(time == null)
							{
								activityString				= string.Format(GlobalCaller.g_config.getRescoureString("ActivityInfo2"), percent, transValue);
							}else
							{
								activityString				= string.Format(GlobalCaller.g_config.getRescoureString("ActivityInfo1"), percent, transValue, time);
							}
							activityLabel.Text				= GlobalCaller.g_config.getRescoureString("RollBacking") + activityString;
						}
					}else
					{
						state							= new DsApiStructure.DS_ROLLBACKPROGRESS();
						GlobalCaller.g_apiCaller.retRollbackResult(m_currentCongif.diskKey, ref state);
						
                        if (state.state == DsApiStructure.DS_ENUM_ROLLBACKPROGRESS.DS_ROLL_FINISHED)
                        {
                            try
                            {
                                // The restore-complete dialog appears once, because
                                // m_RestorDlgShow is set before it is shown. It appears only when
                                // both disks are present and restoreHashTable marks this disk.
                                // After the user confirms, the timer is stopped so that no further
                                // tick refreshes the closing form, then the form closes and a
                                // reboot is requested.
                                if (mirrorState.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND && mirrorState.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND && !m_RestorDlgShow && this.restoreHashTable[selectedDiskIndex])
                                {
                                    m_RestorDlgShow = true;
                                    restoreInfo = GlobalCaller.g_config.getRescoureString("RestoreSuccessfullyInfo");
                                    restoreInfo = String.Format(restoreInfo, this.protectedDiskCombo.Items[selectedDiskIndex].ToString(), GlobalCaller.g_config.ProductName);
                                    restoreInfo = restoreInfo.Replace("\\n\\n", "\n\n");	// replace the \n\n secuence
                                    MessageBox.Show(this, restoreInfo, GlobalCaller.g_config.getRescoureString("RestoreInfoTitle"), MessageBoxButtons.OK);
                                    statusTimer.Stop();
                                    this.Close();
                                    GlobalCaller.g_apiCaller.rebootMachine();
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }

                            // A finished rollback is shown as 100% at speed 0, using the
                            // ActivityInfo2 format.
                            this.progressBar.Value = 100;
                            percent = 100;
                            speed = 0;
                            backInfo = GlobalCaller.g_config.getRescoureString("ActivityInfo2");
                            backInfo = string.Format(backInfo, percent, speed);
                            activityLabel.Text = GlobalCaller.g_config.getRescoureString("RollBacking") + backInfo;
                        }
					}

					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED:
				{
					// A stop that follows a rollback is passed to checkRollBackFail. In that
					// branch the recorded states, buttons and activity label are not changed here.
					if(lasrPolicyStatus[selectedDiskIndex] == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING)
					{
						this.checkRollBackFail(selectedDiskIndex);
					}else
					{
						lasrPolicyStatus[selectedDiskIndex]	= DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED;
						m_lastState						= DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED;
						this.progressBar.Visible		= false;
                        // In a remote-boot session the whole remote-boot control set is disabled.
                        // Otherwise Backup Now stays available unless a disk is reported missing.
                        if (remoteProp.isRemoteBoot == 1)
                        {
                            remoteBootButtonEnable(false);
                        }
                        else
                        {
                            if (mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND
                                || mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND
                                || mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
                            {
                                backupNowButton.Enabled = false;
                                backUpNowMenu.Enabled = false;
                            }
                            else
                            {
                                this.backupNowButton.Enabled = true;
                                this.backUpNowMenu.Enabled = true;
                            }
                            this.stopButton.Enabled = false;
                            this.stopCurrnetActivityMenu.Enabled = false;
                            this.applyButton.Enabled = false;
                            this.restoreButton.Enabled = true;
                            scheduleButton.Enabled = true;
                            statusButton.Enabled = true;
                        }
						activityLabel.Text				= GlobalCaller.g_config.getRescoureString("ProtectionStop");
					}
					
					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITINITSYNC:
				{
					if(m_currentCongif.schedule.periodDays == 0x7fffffff)
					{
						activityLabel.Text			= GlobalCaller.g_config.getRescoureString("None");
					}else
					{
						activityLabel.Text			= GlobalCaller.g_config.getRescoureString("WaitingForInit");
					}					
					lasrPolicyStatus[selectedDiskIndex]	= DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITINITSYNC;
					m_lastState						= DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITINITSYNC;
					progressBar.Visible				= false;
					backupNowButton.Enabled			= true;
					backUpNowMenu.Enabled			= true;
					stopButton.Enabled				= false;
					stopCurrnetActivityMenu.Enabled = false;
					applyButton.Enabled				= true;
					break;
				}
				// These states change nothing in the state pass. The error pass and the backup
				// labels below still run for them.
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SWAPPED:break;
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_RESTORING:break;
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_VERIFYING:break;
			}
			// This branch covers a disk whose combo entry still begins with the Offline text while
			// the primary is reported present. The entry is rebuilt from getCurrentDiskInfo and
			// its restore flag is cleared.
			if(mirrorState.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND 
				&& mirrorState.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND
				&& protectedDiskCombo.SelectedItem.ToString().IndexOf(GlobalCaller.g_config.getRescoureString("Offline")) == 0)
			{
				transValue = "";
				getCurrentDiskInfo(ref transValue);
				protectedDiskCombo.Items[selectedDiskIndex] = transValue;
				// The bounds check keeps a disk index beyond restoreHashTable from being written.
				if (selectedDiskIndex<restoreHashTable.Length)
				{
					this.restoreHashTable[selectedDiskIndex] = false;
				}
			}

			switch(mirrorState.err)
			{
				case DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_NONE:
				{
					// With no error, a stopped mirror keeps whatever status text it already had,
					// because only other states get the Normal text.
					if(mirrorState.state !=  DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED)
					{
					    statusLabel.Text = GlobalCaller.g_config.getRescoureString("Normal");
					}

                    // The recovery password button is turned on only outside a remote-boot
                    // session.
                    if (remoteProp.isRemoteBoot == 0)
                    {
                        recoveryPasswordButton.Enabled = true;
                    }
					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND:
				{
					progressBar.Visible			= false;
					statusLabel.Text			= GlobalCaller.g_config.getRescoureString("MirrorDiskLost");
                    if (remoteProp.isRemoteBoot == 0)
                    {
                        switchButtonMirrorOffline();
                    }
					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND:
				{
					progressBar.Visible			= false;
					statusLabel.Text			= GlobalCaller.g_config.getRescoureString("PrimaryDiskLost");
					// The combo entry becomes "Offline(" plus the DiskKey text built from diskID
					// and nPartitionNo. For example, disk 1 partition 2 is formatted through that
					// resource.
					sinfo = GlobalCaller.g_config.getRescoureString("DiskKey");
					sinfo = string.Format(sinfo, m_currentCongif.diskKey.diskID, m_currentCongif.diskKey.nPartitionNo);
					this.protectedDiskCombo.Items[selectedDiskIndex] = "Offline("+ sinfo +")";
					if (selectedDiskIndex<restoreHashTable.Length)
					{
						this.restoreHashTable[selectedDiskIndex] = false;
					}
                    if (remoteProp.isRemoteBoot == 0)
                    {
                        switchButtonPrimaryOffline();
                    }

                    break;
				}
				case DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND:
				{
					progressBar.Visible			= false;
					this.statusLabel.Text		= GlobalCaller.g_config.getRescoureString("BothDiskLost");
					sinfo1 = GlobalCaller.g_config.getRescoureString("DiskKey");
					sinfo1 = string.Format(sinfo1, m_currentCongif.diskKey.diskID, m_currentCongif.diskKey.nPartitionNo);
					this.protectedDiskCombo.Items[selectedDiskIndex] = "Offline("+ sinfo1 +")";
					if (selectedDiskIndex<restoreHashTable.Length)
					{
						this.restoreHashTable[selectedDiskIndex] = false;
					}
					// When both disks are missing, the server label is replaced by the
					// MirrorOffline text, overwriting the name set at the start.
					this.serverNameLabel.Text	= GlobalCaller.g_config.getRescoureString("MirrorOffline");
                    if (remoteProp.isRemoteBoot == 0)
                    {
                        switchButtonOffline();
                    }
					break;
				}
				default:
				{
					this.progressBar.Visible = false;
					statusLabel.Text = GlobalCaller.g_config.getRescoureString("Unknown");
					break;
				}
			}
			
			// The last backup is unknown when the mirror is missing. Otherwise getLatestSnapshot
			// runs only when lastSync differs from the cached m_currentLatestSysc, so it is called
			// once per change rather than on every refresh.
			if(mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND 
				|| mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
			{
				lastBackupLabel.Text		= GlobalCaller.g_config.getRescoureString("Unknown");
			}else
			{
				if(mirrorState.lastSync != m_currentLatestSysc)
				{
					this.getLatestSnapshot();
					m_currentLatestSysc = mirrorState.lastSync;
				}
				int backupTime = latestSnapShot.snapshotKey.snapshotTime;
				// A snapshotTime of 0 in latestSnapShot is shown as NeverBackup.
				if(backupTime == 0)
				{
					lastBackupLabel.Text					= GlobalCaller.g_config.getRescoureString("NeverBackup");
				}else
				{
					lastBackupLabel.Text					= this.getSanpshotTimeString(backupTime);
				}
			}
			// The second last-backup label always copies the first.
			this.lastBackLabel.Text	= lastBackupLabel.Text;
			// An idle or stopped mirror, or any missing disk, shows Unknown for the next backup
			// and ends the method.
			if(mirrorState.state == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_IDLE 
				|| mirrorState.state == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED
				|| mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND
				|| mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND 
				|| mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
			{
				nextBackupLabel.Text	= GlobalCaller.g_config.getRescoureString("Unknown");
				this.nextBackLabel.Text	= nextBackupLabel.Text;
				return;
			}
			if(m_currentCongif.schedule.periodDays == 0x7fffffff)
			{
				nextBackupLabel.Text	= GlobalCaller.g_config.getRescoureString("NoSchedule");
				this.nextBackLabel.Text	= nextBackupLabel.Text;
				return;
			}
				if(this.protectedDiskCombo.Items.Count!=0)
				{
					// getNextSyncTime takes the schedule by ref and the initial sync time. A
					// result of 0 leaves the label empty, and any other value is formatted with
					// getSanpshotTimeString.
					interval					= getNextSyncTime(ref m_currentCongif.schedule, m_currentCongif.initSyncTime);

					if(interval == 0)
					{
						nextBackupLabel.Text	= "";
					}else
					{
						nextBackupLabel.Text = this.getSanpshotTimeString(interval);
					}
					this.nextBackLabel.Text = nextBackupLabel.Text;
				}
		}
/// <summary>
/// Returns true when some snapshot of the current disk has an open view (a nonzero timeview) and is
/// newer than m_selectedSnapShot. If checkService reports true, the buttons are disabled, the timer
/// is stopped and false is returned. A failed list fetch shows the formatted error and returns
/// false.
/// </summary>
private bool hasMountSnapshotForRestore()
		{
			if(this.checkService())
			{
				switchButtonEnable(false);
				statusTimer.Stop();
				return false;
			}
			DsApiStructure.DS_SNAPSHOTLIST list     = new DsApiStructure.DS_SNAPSHOTLIST();


			int ret									= GlobalCaller.g_apiCaller.getSnapshotsInfo(DsApiStructure.DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK, m_currentCongif.diskKey, ref list);
			
			if(ret != 0)
			{
				string msg							= "";
				GlobalCaller.g_apiCaller.formatErrMsg(ret, ref msg);
				MessageBox.Show(this, msg, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			IntPtr ptr								= list.list;
			DsApiStructure.DS_SNAPSHOT[] snapshotList = new DsApiStructure.DS_SNAPSHOT[list.nCount];
			// Each element is read at ptr and then ptr advances by the managed size of
			// DS_SNAPSHOT. ToInt64 keeps the address arithmetic 64-bit on either platform.
			for(int i = 0; i < list.nCount; i++)
			{
				snapshotList[i] = 
					(DsApiStructure.DS_SNAPSHOT)Marshal.PtrToStructure(ptr, typeof(DsApiStructure.DS_SNAPSHOT));
				if(snapshotList[i].timeview != System.IntPtr.Zero && snapshotList[i].snapshotKey.snapshotTime > m_selectedSnapShot.snapshotKey.snapshotTime)
				{
					// The native list is released before the early return as well as after the
					// loop.
					freeSnapshotList(list);
					
					return true;
				}	
				ptr = new System.IntPtr(ptr.ToInt64() + Marshal.SizeOf(snapshotList[i]));
			}
			freeSnapshotList(list);
			return false;
		}
/// <summary>
/// Nothing happens when configMirrors is null. The dialog's range runs from 0 to mountSnapshotNum
/// and ProgressCategory is set to 3. ShowDialog blocks until deleteAllMountSnapshot closes the
/// dialog, which it does through Invoke on each of its return paths.
/// </summary>
private void deleteAllMountedSanpshot(int mountSnapshotNum)		
		{
			if(this.configMirrors == null)
			{
				return;
			}
			enableProgress = new EnableProgressBar();
			enableProgress.UnmountSnapshotEvent += new EnableProgressBar.UnmountSnapshotProgress(deleteAllMountSnapshot);
			string text = GlobalCaller.g_config.getRescoureString("UnmountViewTitle");
			enableProgress.setDlgTitle(text);
			enableProgress.setProgressBarValue(0,mountSnapshotNum);
			enableProgress.MountSnapshotNum = mountSnapshotNum;
			enableProgress.ProgressCategory = 3; //delet all sanpshoe
			enableProgress.ShowDialog();
		}
/// <summary>
/// Walks every mirror configuration in order. index pairs each configuration with a combo entry for
/// the label text, and protText keeps the previous entry's text once index passes the combo count.
/// viewIndex counts the progress steps.
/// </summary>
private void deleteAllMountSnapshot(int mountSnapshotNum)
		{
			int ret = 0;
			int viewIndex = 0;
			int index = 0;
			string protText = null;
			foreach(DsApiStructure.DS_MIRRORCONFIG config in configMirrors)
			{
				// The service is checked before each configuration. If checkService reports true,
				// the buttons are disabled, the timer is stopped and the dialog is closed on its
				// own thread.
				if(this.checkService())
				{
					this.Invoke((MethodInvoker)delegate { switchButtonEnable(false); statusTimer.Stop(); });
					this.enableProgress.Invoke(new MethodInvoker(this.enableProgress.Close));
					return;
				}
				if(index < protectedDiskCombo.Items.Count)
				{
					protText = protectedDiskCombo.Items[index].ToString();
				}
			    string text = "";
		  		text		= GlobalCaller.g_config.getRescoureString("CheckingProtectionText");
				text		= string.Format(text, protText);
				index++;
				this.enableProgress.setProgress(text, viewIndex);
				DsApiStructure.DS_SNAPSHOTLIST list   = new DsApiStructure.DS_SNAPSHOTLIST();
			    ret = GlobalCaller.g_apiCaller.getSnapshotsInfo(DsApiStructure.DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK, config.diskKey, ref list);
			    if(ret != 0)
			    {
				    string msg                       = "";
				    GlobalCaller.g_apiCaller.formatErrMsg(ret, ref msg);
				    // The error box is owned by the progress dialog and shown through Invoke on
				    // that dialog's thread before the dialog is closed.
				    this.enableProgress.Invoke((MethodInvoker)delegate { MessageBox.Show(this.enableProgress, msg, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning); });
				    this.enableProgress.Invoke(new MethodInvoker(this.enableProgress.Close));
				    return;
			    }
			    IntPtr ptr = list.list;
			    DsApiStructure.DS_SNAPSHOT[] snapshotList = new DsApiStructure.DS_SNAPSHOT[list.nCount];
			    for(int i = 0; i < list.nCount; i++)
			    {
				   snapshotList[i] =
					   (DsApiStructure.DS_SNAPSHOT)Marshal.PtrToStructure(ptr, typeof(DsApiStructure.DS_SNAPSHOT));
				   // Only mounted views are unmounted, and on a remote-boot disk the last snapshot
				   // in the list is skipped.
				   if(snapshotList[i].timeview != System.IntPtr.Zero && !checkRemoteBootSnashot(config.mirrorKey, i, list.nCount))
				   {
					   string findText = GlobalCaller.g_config.getRescoureString("FindOpenView");
					   string snapshotTimeStr = this.getSanpshotTimeString(snapshotList[i].snapshotKey.snapshotTime);
					   findText  = string.Format(findText,snapshotTimeStr);
					   // The post-increment puts the find text on the current step and the closing
					   // text on the next. For example, the first view uses steps 0 and 1.
					   this.enableProgress.setProgress(findText,viewIndex++);
					   string closeText  = GlobalCaller.g_config.getRescoureString("ClosingViewText");
					   closeText  = string.Format(closeText,snapshotTimeStr,protText);
					   this.enableProgress.setProgress(closeText,viewIndex);
					   // One failed unmount ends the whole run after the list is freed and the
					   // dialog is closed.
					   ret = GlobalCaller.g_apiCaller.unmountSnapshot(snapshotList[i].snapshotKey);
					   if(ret !=0)
					   {
						 string msgUn     = "";
						 GlobalCaller.g_apiCaller.formatErrMsg(ret, ref msgUn);
						 this.enableProgress.Invoke((MethodInvoker)delegate { MessageBox.Show(this.enableProgress, msgUn, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning); });
						 freeSnapshotList(list);
						 this.enableProgress.Invoke(new MethodInvoker(this.enableProgress.Close));
						 return;
					   }
				    }
				    ptr = new System.IntPtr(ptr.ToInt64() + Marshal.SizeOf(snapshotList[i]));
			    }
			    freeSnapshotList(list);
			}
			this.enableProgress.Invoke(new MethodInvoker(this.enableProgress.Close));
		}
/// <summary>
/// Applies the same enabled flag to the backup, stop, apply, protect, recovery password and repair
/// controls. The restore, schedule and status buttons are left as they were.
/// </summary>
private void remoteBootButtonEnable( bool enable)
        {
            backupNowButton.Enabled = enable;
            backUpNowMenu.Enabled = enable;
            stopAllBackupsMenu.Enabled = enable;
            applyButton.Enabled = enable;

            stopCurrnetActivityMenu.Enabled = enable;
            stopButton.Enabled = enable;

            protectDiskMenu.Enabled = enable;
            protectedButton.Enabled = enable;
            recoveryPasswordButton.Enabled = enable;

            repairConnectionMenu.Enabled = enable;
       }
/// <summary>
/// Returns true only in a remote-boot session, for the boot disk, and for the last index in the
/// list. For example, with 5 snapshots only num 4 qualifies.
/// </summary>
private bool checkRemoteBootSnashot(DsApiStructure.DSKEY_DISK key,
             int num, int totalSnapshot)
        {
            if (remoteProp.isRemoteBoot == 1 && key.diskID == remoteProp.bootDiskId)
            {
                if (num == totalSnapshot - 1)
                {
                    return true;
                }

            }
            return false;
        }
/// <summary>
/// Returns true when the current disk still has a snapshot whose snapshotTime equals that of
/// m_selectedSnapShot. If checkService reports true it disables the buttons and stops the timer. A
/// failed fetch returns false without showing a message box.
/// </summary>
private bool getSelectedSnapshot()
		{
			if(this.checkService())
			{
				switchButtonEnable(false);
				statusTimer.Stop();
				return false;
			}
			DsApiStructure.DS_SNAPSHOTLIST list     = new DsApiStructure.DS_SNAPSHOTLIST();
			int ret									= GlobalCaller.g_apiCaller.getSnapshotsInfo(DsApiStructure.DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK, m_currentCongif.diskKey, ref list);
			if(ret != 0)
			{
				string msg							= "";
				GlobalCaller.g_apiCaller.formatErrMsg(ret, ref msg);
				return false;
			}
			IntPtr ptr								= list.list;
			DsApiStructure.DS_SNAPSHOT[] snapshotList = new DsApiStructure.DS_SNAPSHOT[list.nCount];
			for(int i = 0; i < list.nCount; i++)
			{
				snapshotList[i] = 
					(DsApiStructure.DS_SNAPSHOT)Marshal.PtrToStructure(ptr, typeof(DsApiStructure.DS_SNAPSHOT));
				if(snapshotList[i].snapshotKey.snapshotTime == m_selectedSnapShot.snapshotKey.snapshotTime)
				{
					freeSnapshotList(list);
					return true;
				}	
				ptr = new System.IntPtr(ptr.ToInt64() + Marshal.SizeOf(snapshotList[i]));
			}
			freeSnapshotList(list);
			return false;
		}
/// <summary>
/// Opens the machine-wide Run key for writing and deletes the named value if it is present,
/// returning 0. Any exception, including the one raised when OpenSubKey returns null for a missing
/// key, is shown as a warning and gives 1.
/// </summary>
private int getInformationFromReg()
		{
			try
			{
				RegistryKey runKey = Registry.LocalMachine.OpenSubKey ("SOFTWARE\\MicroSoft\\Windows\\CurrentVersion\\Run", true);
				if (runKey.GetValue("DskSafeExpress")!=null)
				{
					runKey.DeleteValue("DskSafeExpress");
				}
				runKey.Close();
			}
			catch(Exception ex)
			{
				MessageBox.Show(this,ex.Message, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return 1;
			}
			return 0;
		}
	}
}
