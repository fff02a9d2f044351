/*
 * Holds the network and remote boot (PXE) handling for the main form, plus the snapshot list
 * button logic. When PXE boot is on and the network environment has changed, checkNicChanged
 * offers to reopen the remote boot dialog. checkServerIPChanged compares the API's server list
 * with LAN discovery results and ping replies, updates moved server IPs and then repairs the
 * connection. updateRemoteBootInfo must run before systemPolicyVID and systemPolicyServerName are
 * read; it resets them to 0 and null when no matching mirror is found or the lookup fails.
 * remoteProp, configMirrors and m_currentState are shared by most of the checks.
 */
#region Using directives

using System;
using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using GalveBex;

using DemoUI.DsApiStructure;
#endregion

namespace DemoUI
{
	/// <summary>
	/// NONE is pinned to zero, so a default-initialised value means no page; the later members
	/// count up from 1.
	/// </summary>
	public enum Page_Step
	{
		NONE = 0,
		DISK_SELECTION_PAGE,
		BACKUP_LOCATION_PAGE,
		BACKUP_EXSITING_MIRROR,
		BACKUP_SCHEDULE_PAGE,
		RECOVERY_PAGE,
		SUMMARY_PAGE,
		ENABLE_DISK
	}

	public enum Tab_Panel
	{
		/// <summary>
		/// The panels are numbered 0, 1 and 2 in declaration order.
		/// </summary>
		STATUS_PANEL = 0x00,
		SCHEDULE_PANEL,
		RESTORE_PANEL
	}

	public partial class ViewForm : System.Windows.Forms.Form
	{
		#region event fucntion
		private void dayCombo_SelectionChangeCommitted(object sender, System.EventArgs e)
		{							
			// The time picker is enabled only when a real day is chosen; the localized
			// "NoSchedule" entry switches it off.
			if (dayCombo.SelectedItem.Equals(GlobalCaller.g_config.getRescoureString("NoSchedule")))
			{
				timePicker.Enabled = false;			
			}
			else
			{				
				timePicker.Enabled = true;
			}
		}

		private void protectedDiskCombo_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// With nothing selected, the tooltip keeps whatever text it had before.
			if (protectedDiskCombo.SelectedItem != null)
			{
				policyToolTip.SetToolTip(protectedDiskCombo, protectedDiskCombo.SelectedItem.ToString());
			}
		}
		
		private void addLicenseMenuItem_Click(object sender, System.EventArgs e)
		{
			License addLicense = new License();
			addLicense.ShowDialog();
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed
			// explicitly here; the same pattern follows every modal dialog below.
			addLicense.Dispose();
		}
		#endregion

		#region function
		/// <summary>
		/// Does nothing unless PXE boot is enabled and the API reports a network environment
		/// change. On Yes, it resolves the mirror disk and its server, then opens the remote boot
		/// dialog with both disk keys.
		/// </summary>
		private void checkNicChanged()
		{
			isPXEbootEnabled = GlobalCaller.g_apiCaller.isEnablePXEBoot();
			if (isPXEbootEnabled)
			{
				bool isNetChanged = GlobalCaller.g_apiCaller.isNetEnvChanged();
				if (isNetChanged)
				{
					string msg = string.Format(GlobalCaller.g_config.getRescoureString("NIChangedText"), GlobalCaller.g_config.ProductName);
					DialogResult dr = MessageBox.Show(this, msg, GlobalCaller.g_config.getRescoureString("NIChangedTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Information);
					if (DialogResult.Yes == dr)
					{
						// This key is filled through ref only when a mirror config matches the
						// boot disk; otherwise it keeps its default value.
						DSKEY_DISK mirrorDisk = new DSKEY_DISK();
						updateRemoteBootInfo(ref mirrorDisk);
						// A zero VID or null server name means no matching mirror was found or the
						// disk lookup failed, so the dialog would have no target.
						if (systemPolicyVID == 0 || systemPolicyServerName == null)
						{
							MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("BackupUnavailable"), GlobalCaller.g_config.getRescoureString("PXEDlgTitle"), MessageBoxButtons.OK);
							return;
						}

						RemoteBootDlg PXEDlg = new RemoteBootDlg();

						PXEDlg.setMirrordiskInfo(systemPolicyVID, systemPolicyServerName);
						DSKEY_DISK rebootKey = this.getRemoteBootDiskKey();
						PXEDlg.RebootKey = rebootKey;

						PXEDlg.MirrorKey = mirrorDisk;
						PXEDlg.ShowDialog();
						PXEDlg.Dispose();
					}
				}
			}
		}

		private void activationMenuItem_Click(object sender, System.EventArgs e)
		{
			OfflineActivation offlineActivation = new OfflineActivation();
			offlineActivation.ShowDialog();
			offlineActivation.Dispose();
		}

		/// <summary>
		/// The whole check is skipped while the scanner reports no network.
		/// </summary>
		private void checkServerIPChanged()
		{
			if (scanner.NetworkAvailable)
			{
				TServerListRegistry apiServerList = new TServerListRegistry();
				int ret = GlobalCaller.g_apiCaller.getServerlist(ref apiServerList);
				string msg;
				// A nonzero return is an API error code; it is turned into readable text and the
				// check stops.
				if (ret != 0)
				{
					msg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
					MessageBox.Show(this, msg, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				ISServerInfo[] apiIsServerList = ByteToStructure(apiServerList);

				// Discovery runs blocking with a timeout of 1000, so the scanner's list is filled
				// when DiscoverLanranixBox returns.
				scanner.Blocking = true;
				scanner.TimeOut = 1000;

				try
				{
					scanner.Open();
					scanner.DiscoverLanranixBox();
				}
				catch(Exception err)
				{
					// A discovery failure is only reported; the comparison below still runs with
					// whatever ServerList holds.
					MessageBox.Show(this, err.Message, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);					
				}
				ArrayList discoverLanranixList = scanner.ServerList;
				checkPolicyServerChanged(apiIsServerList, discoverLanranixList);
			}
		}

		/// <summary>
		/// Collects the IP of every discovered packet whose HostName exactly equals hostName
		/// (case-sensitive). It returns an empty list when nothing matches, and each element of
		/// list must be a LanranixDiscoverPacket or the cast throws.
		/// </summary>
		private ArrayList getIPListByName(string hostName, ArrayList list)
		{
			ArrayList ipList = new ArrayList();
			string serverIP;
			foreach(object obj in list)
			{
				LanranixDiscoverPacket packet =  (LanranixDiscoverPacket )obj;
				if (hostName == packet.HostName)
				{
					serverIP = packet.IPAddress;
					ipList.Add(serverIP);
				}
			}
			return ipList;
		}

		/// <summary>
		/// Pings once with a timeout of 200. Per the comparison below, long.MaxValue is the
		/// no-reply result, and any other value counts as reachable.
		/// </summary>
		private bool isServerExistingInSubnet(string IP)
		{
			Ping ping = new Ping();
			ping.TimeOut = 200;
			ping.Open();
		
			long time = ping.PingHost(IP);
		
			ping.Close();

			if (long.MaxValue != time)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// For each server whose flag is 1, the discovered IPs for its trueName are tried in order,
		/// and the first reachable one decides. If it already equals server.name, nothing changes.
		/// Otherwise the server is re-addressed and counted, or the error is shown and the next IP
		/// is tried.
		/// </summary>
		private void checkPolicyServerChanged(ISServerInfo[]  policyServerList, ArrayList arrList)
		{
			int changedCount = 0;
			int ret = 0;
			foreach(ISServerInfo server in policyServerList)
			{
				int flag=0;
				GlobalCaller.g_apiCaller.getServerFlag(server.name, ref flag);
				if (1 == flag)
				{
					ArrayList ipList = getIPListByName(server.trueName, arrList);
					foreach (object obj in ipList)
					{
						string iscsiIP = (string)obj;
						bool isExisted = isServerExistingInSubnet(iscsiIP);
						if (isExisted)
						{
							// server.name holds the address currently in use, so a match means the
							// server has not moved.
							if (iscsiIP == server.name)
							{
								break;
							}
							ret = GlobalCaller.g_apiCaller.setServerIPbyName(server.trueName, iscsiIP);

							if (ret == 0)
							{
								// The extended iSCSI settings are read under the new IP, their
								// portal address is pointed at that IP, and they are written back.
								TiSCSIExtendedSetting eSetting = new TiSCSIExtendedSetting();
								GlobalCaller.g_apiCaller.getiSCSIExtendedSetting(iscsiIP, ref eSetting);
								eSetting.rPortalAddress = iscsiIP;
								GlobalCaller.g_apiCaller.setiSCSIExtendedSetting(iscsiIP, ref eSetting);

								changedCount++;
								break;
							}
							string msg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
							MessageBox.Show(this, msg, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
					}
				}
			}
			// Repair runs once for all changes: if two servers moved, changedCount is 2 and
			// repairConnection is still called a single time.
			if (changedCount > 0)
			{
				ret = GlobalCaller.g_apiCaller.repairConnection();				
				if(ret != 0)
				{
					string msg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
					MessageBox.Show(this, msg, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		/// <summary>
		/// Copies the raw serverEntries bytes to unmanaged memory and reads count consecutive
		/// ISServerInfo records from it. Each step advances by the marshaled record size, so with
		/// count 3 and size S the reads start at offsets 0, S and 2S. count times S must fit inside
		/// serverEntries; a count of 0 yields an empty array.
		/// </summary>
		private ISServerInfo[] ByteToStructure(TServerListRegistry serverList)
		{
			int serverCount = serverList.count;
			ISServerInfo[] servers = new ISServerInfo[serverCount];
			IntPtr ptrInfo = Marshal.AllocHGlobal(serverList.serverEntries.Length);
			Marshal.Copy(serverList.serverEntries, 0, ptrInfo, serverList.serverEntries.Length);	
			IntPtr ptrStart = ptrInfo;
			for(int i = 0; i < serverCount; ++i)
			{
				servers[i] = (ISServerInfo)Marshal.PtrToStructure(ptrInfo, typeof(ISServerInfo));		
				ptrInfo = new IntPtr(ptrInfo.ToInt64() + Marshal.SizeOf(servers[i]));	
			}
			// ptrStart keeps the original address because ptrInfo has been advanced past it.
			Marshal.FreeHGlobal(ptrStart);

			return servers;

		}
		private void refreshAll()
		{
			// Opens a modal progress dialog with category 2; disablePXEProcedure uses the same
			// dialog with category 1.
			enableProgress = new EnableProgressBar();
			enableProgress.setDlgTitle(GlobalCaller.g_config.getRescoureString("RepairConnectionTitle"));
			enableProgress.setProgressBarValue(0, 100);
			enableProgress.ProgressCategory = 2;
			enableProgress.ShowDialog();
			enableProgress.Dispose();
		}

		private void repairConnectionMenu_Click(object sender, System.EventArgs e)
		{
			// The menu item stays disabled while the modal dialog runs and is re-enabled once it
			// closes.
			repairConnectionMenu.Enabled = false;
			refreshAll();
			repairConnectionMenu.Enabled = true;
		}


		#endregion

		
		/// <summary>
		/// Returns true if any restoreHashTable entry is set, and false for an empty table.
		/// </summary>
		private bool hasRestoringPolicy()
		{
			for(int i = 0; i < restoreHashTable.Length; ++i)
			{
				if(restoreHashTable[i])
				{
					return true;
				}
			}
			return false;
		}

		private void backupsList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (backupsList.SelectedIndices.Count > 0)
			{			
				int index = backupsList.SelectedIndices[0];									
				// The row index is used directly as an index into currentSnapShots, so the list
				// rows and that array must stay in the same order.
				m_selectedSnapShot = currentSnapShots[index];

				bool isRemote = isRemoteSnapshot();
				
				// A remote snapshot can always be restored. Otherwise restore is blocked while the
				// mirror syncs, snapshots or rolls back, when either disk is missing, or when any
				// restore is pending.
				if (isRemote)
				{
					restoreDiskButton.Enabled = true;
				}
				else if (m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING ||
					m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING ||
					m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING ||
					m_currentState.err == DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND ||
					m_currentState.err == DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND ||
					m_currentState.err == DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND ||
					hasRestoringPolicy())
				{
					restoreDiskButton.Enabled = false;
				}
				else if (isSnapshotNotRestore())
				{
					restoreDiskButton.Enabled = false;
				}
				else
				{
					restoreDiskButton.Enabled = true;
				}

				// The second column shows the localized "YesText" when the snapshot is currently
				// open for viewing.
				if (backupsList.SelectedItems[0].SubItems[1].Text == GlobalCaller.g_config.getRescoureString("YesText"))
				{
					//in view mode					
					viewBackupButton.Enabled = false;
					// A remote snapshot can be neither viewed nor closed from here.
					if (isRemote)
					{
						closeViewButton.Enabled = false;
					}
					else
					{
						closeViewButton.Enabled = true;
					}
				}
				else
				{
					if (isRemote)
					{
						viewBackupButton.Enabled = false;
					}
					else
					{
						viewBackupButton.Enabled = true;
					}
					closeViewButton.Enabled = false;
				}
			}
		}


		#region helper function
		/// <summary>
		/// Returns true only when the machine is remote-booted, the current config's mirror disk is
		/// the boot disk, and the last row is selected. For example, with 4 rows only index 3
		/// qualifies. The first selected index must exist.
		/// </summary>
		private bool isRemoteSnapshot()
		{
			if (remoteProp.isRemoteBoot == 1)
			{
				if (m_currentCongif.mirrorKey.diskID == remoteProp.bootDiskId)
				{
					if (backupsList.SelectedIndices[0] == (backupsList.Items.Count - 1))
					{
						return true;
					}
					return false;
				}			
				return false;
			}
			return false;	
		}

		/// <summary>
		/// Under the same remote boot conditions this is the opposite of isRemoteSnapshot: every
		/// row except the last returns true. Without remote boot it returns false.
		/// </summary>
		private bool isSnapshotNotRestore()
		{
			if (remoteProp.isRemoteBoot == 1)
			{
				if (m_currentCongif.mirrorKey.diskID == remoteProp.bootDiskId)
				{
					if (backupsList.SelectedIndices[0] == (backupsList.Items.Count -1))
					{
						return false;
					}
					return true;
				}			
				return false;
			}
			return false;	
		}

		/// <summary>
		/// Picks the first mirror config on the boot disk whose partition is either the boot
		/// partition or 0, the whole disk, and writes its mirrorKey through ref. If none matches,
		/// mirrorKey is left untouched and false is returned.
		/// </summary>
		private bool checkPXEmirrorDisk(ref DSKEY_DISK mirrorKey)
		{
			bool isFind = false;
			foreach (DS_MIRRORCONFIG config in configMirrors)
			{
				if ((config.diskKey.diskID == remoteProp.bootDiskId && config.diskKey.nPartitionNo == remoteProp.bootPartitionNo) ||
					(config.diskKey.diskID == remoteProp.bootDiskId && config.diskKey.nPartitionNo == 0))
				{					
					mirrorKey = config.mirrorKey;
					isFind = true;
					break;
				}
				
			}
			return isFind;
		}

		/// <summary>
		/// On a match, the mirror key is marshaled to unmanaged memory and a single disk is queried
		/// with the server-property mask.
		/// </summary>
		private void updateRemoteBootInfo(ref DSKEY_DISK mirrorDisk)
		{
			if (checkPXEmirrorDisk(ref mirrorDisk))
			{
				DS_DISKLIST systemDiskList = new DS_DISKLIST();
				IntPtr ptrConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSKEY_DISK)));
				Marshal.StructureToPtr(mirrorDisk, ptrConfig, false);

				int ret = GlobalCaller.g_apiCaller.getDiskInfo(DS_ENUM_DISKSFILTER.DS_DFILTER_ONEKEY, ptrConfig,(int)DS_ENUM_DMASK.DS_DMASK_SVRPROPERTY, 0, ref systemDiskList);			

				if (ret == 0)
				{
					// The first DS_DISK is read from the returned list before freeDiskList
					// releases it; reversing the order would read freed memory.
					DS_DISK systemDisk = (DS_DISK)Marshal.PtrToStructure(systemDiskList.list, typeof(DS_DISK));
					ret = GlobalCaller.g_apiCaller.freeDiskList(systemDiskList, 1);
					Marshal.FreeHGlobal(ptrConfig);
					// The VID is derived from the mirror disk name, and the server name comes from
					// the server properties of the same query.
					getSystemPolicyVID(systemDisk.diskProp.diskName);
					systemPolicyServerName = systemDisk.svrProp.serverName;
				}
				else
				{
					Marshal.FreeHGlobal(ptrConfig);
					systemPolicyServerName = null;
					systemPolicyVID = 0;
				}
			}
			else
			{
				systemPolicyServerName = null;
				systemPolicyVID = 0;
			}
		}

		/// <summary>
		/// Refreshes isPXEbootEnabled from the API and relabels the menu: it offers disabling when
		/// PXE is on and enabling when it is off.
		/// </summary>
		private bool isPXEEnabled()
		{
			isPXEbootEnabled = GlobalCaller.g_apiCaller.isEnablePXEBoot();
			if (isPXEbootEnabled)
			{
				remoteBootMenu.Text = GlobalCaller.g_config.getRescoureString("PXEDisableTitle");
			}
			else
			{
				remoteBootMenu.Text = GlobalCaller.g_config.getRescoureString("PXEDlgTitle");
			}
			return isPXEbootEnabled;
		}

		private bool disablePXEProcedure()
		{
			enableProgress = new EnableProgressBar();
			enableProgress.setDlgTitle(GlobalCaller.g_config.getRescoureString("PXEDisableTitle"));
			enableProgress.setProgressBarValue(0, 100); 	
			enableProgress.ProgressCategory = 1;
			enableProgress.disabelPxePro = new DisablePxePro();
			enableProgress.disabelPxePro.remoteBootDiskey = getRemoteBootDiskKey();
			enableProgress.ShowDialog();
			enableProgress.Dispose();
			// The result is the dialog's ProgressFinish flag; in remoteBootMenu_Click, true
			// triggers the restart prompt and reboot.
			return enableProgress.ProgressFinish;
		}
		private void remoteBootMenu_Click(object sender, System.EventArgs e)
		{
			if (isPXEbootEnabled)
			{
				DialogResult dr = MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("DisablePXEConfirm"), GlobalCaller.g_config.getRescoureString("PXEDisableTitle"), MessageBoxButtons.YesNo);
				if (DialogResult.Yes == dr)
				{
					remoteBootMenu.Enabled = false;
					// Update repaints the disabled menu before the modal progress dialog starts.
					this.Update();
					if (disablePXEProcedure())
					{
						MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("DisablePXERestartConfirm"), GlobalCaller.g_config.getRescoureString("PXEDisableTitle"), MessageBoxButtons.OK);	
						GlobalCaller.g_apiCaller.rebootMachine();
					}
					remoteBootMenu.Enabled = true;	
				}
				else
				{
					return;
				}	
			}
			else
			{
				// Enabling is allowed only when the system and install locations match, and then
				// needs a resolved mirror VID and server, like checkNicChanged.
				if (isCanEnablePolicy())
				{
					DSKEY_DISK mirrorDisk = new DSKEY_DISK();
					updateRemoteBootInfo(ref mirrorDisk);
					if (systemPolicyVID != 0 && systemPolicyServerName != null)
					{
						RemoteBootDlg PXEDlg = new RemoteBootDlg();
						PXEDlg.setMirrordiskInfo(systemPolicyVID, systemPolicyServerName);
						DSKEY_DISK rebootKey = this.getRemoteBootDiskKey();
						PXEDlg.RebootKey = rebootKey;
						PXEDlg.MirrorKey = mirrorDisk;
						PXEDlg.ShowDialog();
						PXEDlg.Dispose();
					}
					else
					{
						MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("BackupUnavailable"), GlobalCaller.g_config.getRescoureString("PXEDlgTitle"), MessageBoxButtons.OK);
						return;
					}
				}	
			}		
		}

		/// <summary>
		/// Passes only when the system and install locations are the same disk and partition. Same
		/// disk with different partitions and different disks each get their own message.
		/// </summary>
		private bool isCanEnablePolicy()
		{
			string brandName = GlobalCaller.g_config.ProductName;
			string exceptionMsg = null;
			if (m_systemInfo.systemDiskId == m_systemInfo.installDiskId && m_systemInfo.systemPartition != m_systemInfo.installPartition)
			{
				exceptionMsg = string.Format( GlobalCaller.g_config.getRescoureString("CBRInstallEnable1"), brandName);				
				MessageBox.Show(this, exceptionMsg, GlobalCaller.g_config.getRescoureString("PXEDlgTitle"), MessageBoxButtons.OK);
				return false;				
			}
			if (m_systemInfo.systemDiskId != m_systemInfo.installDiskId)
			{
				exceptionMsg = string.Format( GlobalCaller.g_config.getRescoureString("CBRInstallEnable2"), brandName);
				MessageBox.Show(this, exceptionMsg, GlobalCaller.g_config.getRescoureString("PXEDlgTitle"), MessageBoxButtons.OK);
				return false;
			}
			return true;
		}

		private void menuItem1_Popup(object sender, System.EventArgs e)
		{
			// When checkService returns true, the buttons are switched off and the status timer
			// stops, and the menu is not updated.
			if(checkService())
			{
				switchButtonEnable(false);
				statusTimer.Stop();
			}
			else
			{
				// With PXE off, isCanPXEboot decides the menu state. With PXE on, disabling is
				// blocked while running from the remote boot disk or while any restore is pending.
				if (!isPXEEnabled())
				{			
					this.isCanPXEboot();	
				}
				else if (remoteProp.isRemoteBoot == 1 || hasRestoringPolicy())
				{
					remoteBootMenu.Enabled = false;
				}
				else
				{
					remoteBootMenu.Enabled = true;	
				}
				stopAllBackupsMenu.Enabled = enableDisablePolicyMenu();
			}
		}

		private void menuItem10_Click(object sender, System.EventArgs e)
		{
			try
			{
				// ExpressNotify.exe is expected next to the running executable; a failed start,
				// such as a missing file, is shown as an error.
				string executablePath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ExpressNotify.exe");
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.FileName = executablePath;
				psi.UseShellExecute = true;
				Process.Start(psi);
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Error);					
			}
		}

		/// <summary>
		/// Uses the same boot disk and partition match as checkPXEmirrorDisk, but returns the
		/// source diskKey instead of the mirror key. A default key is returned when nothing
		/// matches.
		/// </summary>
		private DSKEY_DISK getRemoteBootDiskKey()
		{
			DSKEY_DISK rebootKey = new 	DSKEY_DISK();
			foreach (DS_MIRRORCONFIG config in configMirrors)
			{

				if ((config.diskKey.diskID == remoteProp.bootDiskId && config.diskKey.nPartitionNo == remoteProp.bootPartitionNo) ||
					(config.diskKey.diskID == remoteProp.bootDiskId && config.diskKey.nPartitionNo == 0))
				{					
					rebootKey = config.diskKey;
					break;
				}				
			}
			return rebootKey;
		}

		private bool enableDisablePolicyMenu()
		{
			// The PXE XML is reloaded first so SystemMirrorDiskID is current for the last
			// condition.
			GlobalCaller.g_config.loadPXEXmlFile(Application.StartupPath);
			// Stop-all is unavailable during rollback, when remote-booted, with no mirror configs,
			// or when the current mirror is the system mirror while a restore is pending and PXE
			// is on.
			if (m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING || 
				remoteProp.isRemoteBoot == 1 ||
				configMirrors.Length == 0 || 
				(m_currentCongif.mirrorKey.diskID == GlobalCaller.g_config.SystemMirrorDiskID && hasRestoringPolicy() && isPXEbootEnabled))
			{
				return false;
			}
			return true;
		}
		#endregion


		
	}
}
