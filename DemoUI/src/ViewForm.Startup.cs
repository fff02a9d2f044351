/*
 * Runs the form's startup and its main-menu actions. At load, ViewForm_Load claims a named
 * shared-memory section so only one instance runs, then checks the license. The outcome of that
 * check decides whether startup goes on directly, through the License dialog or offline
 * activation, or closes the form. Once the service is running and the RPC handle is set up, it
 * reads boot properties, host name, time format and system info. On a first launch it runs the
 * protect-disk wizard, then selects the first policy and starts statusTimer. Other handlers change
 * the selected policy, watch restores through checkRestorePolicy, remove protection with unmounts
 * and remote-boot cleanup, and save an X-ray file. The combo items line up by position with
 * configMirrors, protectedDisks, lasrPolicyStatus and restoreHashTable.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;

namespace DemoUI
{
	public partial class ViewForm : System.Windows.Forms.Form
	{

		/// <summary>
		/// check the restore policy status
		/// </summary>
		private void checkRestorePolicy()
		{
			//check the restore policy status
			try
			{
				//1. If the time of stopped ==  rollbacking time, then restored timeout
				//2. If the err of mirror is not notfound and is policyrestored, set the restored to successfully
				DsApiStructure.DS_MIRRORSTAT mirrorStat = new DsApiStructure.DS_MIRRORSTAT();
				DsApiStructure.DS_MIRRORCONFIG mirrorConfig = new DsApiStructure.DS_MIRRORCONFIG();
				int ret = 0;
				foreach (Object item in protectedDiskCombo.Items)
				{
					mirrorStat = new DsApiStructure.DS_MIRRORSTAT();
					mirrorConfig = new DsApiStructure.DS_MIRRORCONFIG();
					// The position of the combo item indexes the parallel arrays. IndexOf returns
					// the first match, so two items with equal text would both map to the first
					// index.
					int itemIndex = protectedDiskCombo.Items.IndexOf(item);
					mirrorConfig = configMirrors[itemIndex];
					mirrorStat = new DsApiStructure.DS_MIRRORSTAT();
					// A policy whose status cannot be read is skipped, and the rest are still
					// checked.
					ret = GlobalCaller.g_apiCaller.getMirrorStat(mirrorConfig.diskKey, ref mirrorStat);
					if (ret != 0)
					{
						string retMsg = "";
						GlobalCaller.g_apiCaller.formatErrMsg(ret, ref retMsg);
						continue;
					}

					// check the restore is failed
					if (((mirrorStat.state == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED)
						&& (lasrPolicyStatus[itemIndex] == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING)))
					{
						// The previous poll saw this policy ROLLBACKING and it is now STOPPED, so
						// the restore may have ended without finishing.
						checkRollBackFail(itemIndex);
					}

					// A restore counts as running here only when both disks are present,
					// restoreHashTable marks the policy, the state is ROLLBACKING and no dirty
					// data remains.
					if ((mirrorStat.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND)
						&& (mirrorStat.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
						&& restoreHashTable[itemIndex]
						&& (mirrorStat.state == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING)
						&& (mirrorStat.dirtyData == 0))
					{
						//yes, it's rollbacking				
						DsApiStructure.DS_ROLLBACKPROGRESS rollBackResult = new DsApiStructure.DS_ROLLBACKPROGRESS();
						GlobalCaller.g_apiCaller.retRollbackResult(mirrorConfig.diskKey, ref rollBackResult);

						switch (rollBackResult.state)
						{
							case DsApiStructure.DS_ENUM_ROLLBACKPROGRESS.DS_ROLL_FINISHED:
							{
								// m_RestorDlgShow makes the success message and reboot happen
								// once, even if later polls see the same finished state.
								if (m_RestorDlgShow == false)
								{
									m_RestorDlgShow = true;

									string message = GlobalCaller.g_config.getRescoureString("RestoreSuccessfullyInfo");

									// The resource text receives the policy's combo text as {0}
									// and the product name as {1}.
									message = String.Format(message, item.ToString(), GlobalCaller.g_config.ProductName);
									// The verbatim pattern is a literal backslash-n pair as stored
									// in the resource text; it is replaced with real newlines.
									message = message.Replace(@"\n\n","\n\n");
									MessageBox.Show(this, message, GlobalCaller.g_config.getRescoureString("RestoreInfoTitle"), MessageBoxButtons.OK);

									// The timer is stopped and the form closed before the reboot
									// request, so no further poll runs against the closing form.
									statusTimer.Stop();
									this.Close();
									GlobalCaller.g_apiCaller.rebootMachine();								
								}							
							}
								break;
						}
					}
				}
			}
			catch(Exception ex) 
			{
				// An exception ends the scan for all remaining policies and is otherwise dropped.
				ex.ToString();
			}
			return;
		}


		private void backUpNowMenu_Click(object sender, System.EventArgs e)
		{
			//just to reuse the existin code ,create the new dataevents to transmit
			backupNowButton_Click(sender, e);
		}

		private void stopCurrnetActivityMenu_Click(object sender, System.EventArgs e)
		{
			//just to reuse the existin code ,create the new dataevents to transmit
			stopButton_Click(sender,e);
		}

		private void checkCorrectLicense(ref DsApiStructure.TLicenseEx_IsLicenseRes res, ref bool popupAddLicense, ref bool isExpired)
		{
			DsApiStructure.TLicenseEx_Qualifier license = DsApiStructure.TLicenseEx_Qualifier.License_Desktop;
			if (license == DsApiStructure.TLicenseEx_Qualifier.License_Unsupported)
			{
				MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("NotSupport"), GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.Close();
				popupAddLicense = true;
				isExpired = true;
				return;
			}
			// A failing call means the license could not be checked: the add-license dialog is
			// requested and the service's formatted error is shown.
			int result = GlobalCaller.g_apiCaller.checkLicense(license, ref res);

			if (result != 0)
			{
				popupAddLicense = true;
				isExpired = false;
				string strMessage = GlobalCaller.g_apiCaller.formatIMAErrorMessage(result);
				MessageBox.Show(this, strMessage, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// The result code is reduced to the two flags that ViewForm_Load branches on. Both
			// false means go on, popupAddLicense alone opens the License dialog, and isExpired
			// alone opens offline activation. Several codes, such as 3, 10 and 23, show a warning
			// but still leave both flags false, so startup continues.
			switch (res.result)
			{
				case 1:
					//1: LICENSE_LICENSED: Your license is valid, go ahead.
				case 5:
					//5: LICENSE_OFFLINE_AGGREGATE
				case 21:
					//21: LICENSE_TRIAL_VALID
					popupAddLicense = false;
					isExpired = false;
					break;
				case 2:
					//2: LICENSE_LIMIT: Your number of licenses is exceeded.
				case 7:
					//7: LICENSE_OFFLINE_AVAILABLE
					popupAddLicense = true;
					isExpired = false;
					break;
				case 0:
					//0: LICENSE_INVALIDKEY
					popupAddLicense = true;
					isExpired = false;
					MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("InvalidKeyCode"), GlobalCaller.g_config.getRescoureString("Warning"),MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case 6:
					//6: LICENSE_TRIAL_EXPIRED: You ran out of trial licenses
					popupAddLicense = true;
					isExpired = false;
					string strMsg6 = GlobalCaller.g_config.getRescoureString("TrialLicenseExpire");
					strMsg6 = String.Format(strMsg6, GlobalCaller.g_config.ProductName);
					MessageBox.Show(this, strMsg6, GlobalCaller.g_config.getRescoureString("Warning"),MessageBoxButtons.OK, MessageBoxIcon.Warning);						
					break;
				case 10:
					//10: Your registered license is bound to an ethernet card that is now not found.
				case 11:
					//11: Your registered license is bound to an ethernet card that is now not found.
				case 25:
					//25: LICENSE_NOQFLAG: You don't have a license file or key or the qualifier is wrong.
					popupAddLicense = false;
					isExpired = false;
					string strMsg11 = GlobalCaller.g_config.getRescoureString("LicenseNoNic");
					strMsg11 = String.Format(strMsg11, GlobalCaller.g_config.ProductName);
					MessageBox.Show(this, strMsg11, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);						
					break;
				case 3:
					//3: LICENSE_NOTACTIVE: license inactive.
				case 8:
					//8: Trial license seems to be in timeframe but the disk mirroring is outside the limits.
					popupAddLicense = false;
					isExpired = false;
					MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("UnactiveNotExpired"), GlobalCaller.g_config.getRescoureString("Warning"),MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case 23:
					//23: LICENSE_ENCRYPTION: the license request could not be processed.
					popupAddLicense = false;
					isExpired = false;
					MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("UnactiveNotExpired"), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case 4:
					//4: LICENSE_EXPIRED: Your license has expired.
				case 9:
					//9: The support period is over, and the application is locked.
				case 24:
					//24: You use a major version build outside your support period.
					popupAddLicense = false;
					isExpired = true;
					MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("UnactiveExpired"), GlobalCaller.g_config.getRescoureString("Warning"),MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case 12:
				case 13:
				case 14:
				case 15:
				case 16:
				case 17:
				case 18:
				case 19:
				case 20:
				case 22:
				// Codes not listed leave the flags as the caller passed them; ViewForm_Load passes
				// false and false, so startup goes on.
				default:
					break;
			}
		}

		private void switchButtonEnable(bool enable)
		{
			// Each button is switched together with its menu twin. The view, close-view and
			// restore-disk buttons are not touched; the restore panel code controls them.
			protectedButton.Enabled = enable;
			protectDiskMenu.Enabled = enable;

			statusButton.Enabled = enable;
			statusMenuItem.Enabled = enable;
			scheduleButton.Enabled = enable;
			scheduleMenuItem.Enabled = enable;
			restoreButton.Enabled = enable;
			restoreMenuItem.Enabled = enable;

			backupNowButton.Enabled = enable;
			backUpNowMenu.Enabled = enable;
			stopButton.Enabled = enable;
			stopCurrnetActivityMenu.Enabled = enable;
			stopAllBackupsMenu.Enabled = enable;

			applyButton.Enabled = enable;

			takXrayMenu.Enabled = enable;
			repairConnectionMenu.Enabled = enable;

			recoveryPasswordButton.Enabled = enable;
			remoteBootMenu.Enabled = enable;
		}

		private void ViewForm_Load(object sender, System.EventArgs e)
		{

			// A configuration failure already flagged before load closes the form at once.
			if (isLoadConfigFail)
			{
				this.Close();
				return;
			}

			// Failing to claim the instance section also sets isLoadConfigFail, so the rest of the
			// code can tell a failed start from a normal close.
			if (!initInstanceSection())
			{
				isLoadConfigFail = true;
				this.Close();
				return;
			}

			//After click the Check for License, the progress bar move slow, so i using the waiting bar
			EnableProgressBar initBar = new EnableProgressBar();
			initBar.Size = new System.Drawing.Size(363, 33);
			initBar.Show();
			string message = String.Format(GlobalCaller.g_config.getRescoureString("StartCBR"), GlobalCaller.g_config.ProductName);
			initBar.setProgress(message, 0);

			//check the license ,if the invalid license,cann't to do any operation
			DsApiStructure.TLicenseEx_IsLicenseRes licenseResult = new DemoUI.DsApiStructure.TLicenseEx_IsLicenseRes();

			bool popupAddLicense = false; //popup the add License dialog
			bool isExpired = false; //indicate it is completely expried and cann't using Add Licese dialog
			// The progress bar is shown first because the license check can take a while.
			checkCorrectLicense(ref licenseResult,ref popupAddLicense,ref isExpired);
			initBar.Update();

			// The license is fine: the service is started if it is not running, and then the RPC
			// handle is set up.
			if ((!popupAddLicense) && (!isExpired))
			{
				// the license is OK. go on after DsService:start
				if (!DsApiWrapper.dsIsServiceRunning())
				{
					DsApiWrapper.dsStartService();
				}
				initializeRpcHandle();

			}
			else if ((popupAddLicense == true) && (isExpired == false))
			{
				
				if ((popupAddLicense == true) && (isExpired == false))
				{
					//only for the first time used
					//1. Show the consert Dialog box 
					//2. Add want license
					if (firstLaunch == true)
					{
						// use the firstlaunch, the firstluanch get the AddLicenseFirstTime
						string strProduct = GlobalCaller.g_config.ProductName;
						string strTitle = strProduct;
						string strmessage = String.Format(GlobalCaller.g_config.getRescoureString("AddLicenseFirstTime"), strProduct);
						strmessage = strmessage.Replace(@"\n\n","\n\n");
						MessageBox.Show(this, strmessage , strTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
					}

					License licnseForm = new License();
					licnseForm.ShowDialog();
					// Cancelling the License dialog ends startup, with isLoadConfigFail set.
					if (licnseForm.ClickCancel)
					{
						licnseForm.Dispose();
						initBar.Close();
						this.isLoadConfigFail = true;
						this.Close();
						return;
					}

					// A license the dialog reports as expired also needs offline activation before
					// the service is started.
					if (licnseForm.IsExpiredLicense)
					{
						//need to do a offline activation
						OfflineActivation activationForm = new OfflineActivation();
						activationForm.ShowDialog();
						if (activationForm.ClickCancel)
						{
							activationForm.Dispose();
							initBar.Close();
							this.isLoadConfigFail = true;
							this.Close();
							return;
						}
						activationForm.Dispose();
					}

					initBar.Update();
					licnseForm.Dispose();

					// the license is added or registered. go on after DsService:start
					if (!DsApiWrapper.dsIsServiceRunning())
					{
						DsApiWrapper.dsStartService();
					}
					initializeRpcHandle();
				}
			}
			else if ((popupAddLicense == false) && (isExpired != false))
			{
				//Add offine active license
				OfflineActivation activationForm = new OfflineActivation();
				activationForm.ShowDialog();
				if (activationForm.ClickCancel)
				{
					activationForm.Dispose();
					initBar.Close();
					this.isLoadConfigFail = true;
					this.Close();
					return;
				}
				activationForm.Dispose();

				initBar.Update();
				// the offline license is added. go on after DsService:start
				if (!DsApiWrapper.dsIsServiceRunning())
				{
					DsApiWrapper.dsStartService();
				}
				initializeRpcHandle();

			}
			else
			{
				// Both flags true: startup ends without starting the service.
				initBar.Close();
				this.isLoadConfigFail = true;
				this.Close();
			}			

#region Ds rpc connect finish

			// The rest of startup needs a connection; without one, only the status panel is shown,
			// with the buttons disabled.
			if (!isNoConnect)
			{
				//append the remote boot related features
				int ret = GlobalCaller.g_apiCaller.getBootProperties(ref remoteProp);
				// A failure to read boot properties is reported and flagged, but startup continues
				// with whatever remoteProp holds.
				if (ret != 0)
				{
					string strMessage = "";
					GlobalCaller.g_apiCaller.formatErrMsg(ret, ref strMessage);
					MessageBox.Show(this, strMessage
						, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					isLoadConfigFail = true;
				}

				// On a remote-boot system the boot disk id is taken from the PXE XML's
				// SystemMirrorDiskID rather than from the service.
				if (remoteProp.isRemoteBoot == 1)
				{
					//load the pxe xml
					GlobalCaller.g_config.loadPXEXmlFile(Application.StartupPath);
					remoteProp.bootDiskId = GlobalCaller.g_config.SystemMirrorDiskID;//to support the server migration :)
				}				

				//For the ExpressInfo.xml don't contain the hostname, so adding the function which querying the hostname and update into the file
				string hostName = GlobalCaller.g_config.HostName;
				// A host name missing from the config is filled in and saved. An existing one is
				// compared without regard to case, and only a warning is shown when it differs.
				if (hostName == null)
				{
					hostName = Dns.GetHostName();
					GlobalCaller.g_config.setHostName(hostName,Application.StartupPath,"HostName");
				}
				else
				{
					if (String.Compare(hostName,Dns.GetHostName(),true) != 0)
					{
						MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("HostNameChanged")
							, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}

				checkServerIPChanged();				

				//Check the time zone, the Hour unit, 12 or 24
				DateTimeFormatInfo info = CultureInfo.CurrentCulture.DateTimeFormat;
				// A "tt" (AM/PM) marker in the culture's long time pattern turns on the 12-hour
				// format used for snapshot times.
				if (info.LongTimePattern.IndexOf("tt")>= 0) 
				{
					isUSTimeFormate = true;
				}
				else
				{
					isUSTimeFormate = false;
				}
				m_systemInfo = new DsApiStructure.SafeSystemInfo();
				// A failure here is reported, but startup continues with a default m_systemInfo.
				ret = GlobalCaller.g_apiCaller.getSystemInfo(ref m_systemInfo);
				if (ret != 0)
				{
					initBar.Close();
					string strMessage = "";
					GlobalCaller.g_apiCaller.formatErrMsg(ret, ref strMessage);
					MessageBox.Show(this, strMessage
						, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				bool needCreatePXEXml = false;
				// On a first launch the protect-disk wizard runs. On a machine that is not
				// remote-booted, protecting the system partition or the whole system disk
				// (partition 0) marks the PXE config for creation. The config XML is then closed
				// and any error from that is dropped.
				if (firstLaunch)
				{
					initBar.Close();
					protectdisk activeServerDiskDialog = new protectdisk(Application.StartupPath, new string[0]);
					activeServerDiskDialog.ShowDialog();
					if (remoteProp.isRemoteBoot == 0)
					{
						DsApiStructure.DSKEY_DISK diskKey = activeServerDiskDialog.getProtectDiskKey();
						if (((diskKey.diskID == m_systemInfo.systemDiskId) && (diskKey.nPartitionNo == m_systemInfo.systemPartition))
							|| ((diskKey.diskID == m_systemInfo.systemDiskId) && (diskKey.nPartitionNo == 0)))						
						{
							needCreatePXEXml = true;
						}
					}	
					activeServerDiskDialog.Dispose();

					try
					{
						GlobalCaller.g_config.closeXMLFile(Application.StartupPath);
					}
					catch (Exception ex)
					{
						ex.ToString();
					}
				}
#endregion

				currentTabPanel = Tab_Panel.STATUS_PANEL;
				updatePanel();

				setupMainForm();

				// The PXE config is written after setupMainForm, and only if checkPXEmirrorDisk
				// finds a mirror disk, whose id is then stored.
				if (needCreatePXEXml)
				{
					DemoUI.DsApiStructure.DSKEY_DISK diskKey = new DemoUI.DsApiStructure.DSKEY_DISK();
					bool exist = checkPXEmirrorDisk(ref diskKey);
					if (exist)
					{
						GlobalCaller.g_config.createPXEconfigFile(diskKey.diskID, Application.StartupPath, "SystemMirrorID");
					}
				}

				// With at least one policy, the first one becomes current, as it is at index 0 in
				// the combo and in both arrays.
				if (protectedDiskCombo.Items.Count != 0)
				{
					//When there is policy exisit, all image combobox become enabled
					statusButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;

					m_currentCongif = configMirrors[0];
					m_currentDisk = protectedDisks[0];
					protectedDiskCombo.SelectedIndex = 0;

					DsApiStructure.DS_MIRRORSTAT mirrorstat = new DsApiStructure.DS_MIRRORSTAT();
					ret = GlobalCaller.g_apiCaller.getMirrorStat(m_currentCongif.diskKey, ref mirrorstat);
					if (ret != 0)
					{
						string strMessage = "";
						GlobalCaller.g_apiCaller.formatErrMsg(ret, ref strMessage);					
						MessageBox.Show(this, strMessage
							, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					m_currentLatestSysc = mirrorstat.lastScheduledSync;

					// The latest snapshot is read only while the backup disk is present, because
					// the snapshots live on it.
					if ((mirrorstat.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND)
						&& (mirrorstat.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND))
					{
						getLatestSnapshot();
					}
					updateStautsView(mirrorstat, m_currentDisk);

					checkNicChanged();
					statusTimer.Start();
				}
				else
				{
					// With no policy, only the X-ray and protect-disk actions stay available.
					switchButtonEnable(false);
					takXrayMenu.Enabled = true;
					protectDiskMenu.Enabled = true;
					protectedButton.Enabled = true;
				}
			}
			else
			{
				statusPanel.Visible = true;
				schedulePanel.Visible = false;
				restorePanel.Visible = false;
				switchButtonEnable(false);
			}
			initBar.Close();
		}

		private unsafe bool initInstanceSection()
		{
			//Check whether another instance is already running
			IntPtr hMapFile = DsApiWrapper.OpenFileMapping(4u /* FILE_MAP_READ */, false, "Global\\Dsksf3.0_Express_Section");
			// A section that can already be opened belongs to another running instance, so this
			// one stops.
			if (hMapFile != System.IntPtr.Zero)
			{
				DsApiWrapper.CloseHandle(hMapFile);
				//need report to user
				string strMsg = String.Format(GlobalCaller.g_config.getRescoureString("OneInstance"), GlobalCaller.g_config.ProductName);
				MessageBox.Show(this, strMsg
					, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			// A handle of -1 backs the section with the paging file instead of a disk file, sized
			// to GENERAL_INSTANCE_SECTION; the Global prefix makes the name visible across
			// sessions. The handle stays open in g_hIMACallSection for the life of the form.
			g_hIMACallSection = DsApiWrapper.CreateFileMapping((IntPtr)(-1),
															System.IntPtr.Zero,
															DsApiStructure.myEnumProtect.PAGE_READWRITE,
															0,
															sizeof(DsApiStructure.GENERAL_INSTANCE_SECTION),
															"Global\\Dsksf3.0_Express_Section");

			if (g_hIMACallSection == System.IntPtr.Zero)
			{
				return false; 
			}
			return true;
		}

		private void uninitInstanceSection()
		{
			// Nothing was created when startup stopped before the section was made.
			if (g_hIMACallSection == System.IntPtr.Zero)
			{
				return;
			}
			// mark the DemoUI.exe has exit
			DsApiWrapper.CloseHandle(g_hIMACallSection);
		}

		private void protectedDiskCombo_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// Per-disk view state is reset before the switch, so nothing from the previous policy
			// carries over.
			m_lastIO = 0;
			viewBackupButton.Enabled = false;
			closeViewButton.Enabled = false;
			restoreDiskButton.Enabled = false;

			latestSnapShot = new DsApiStructure.DS_SNAPSHOT();
			
			this.selectedDiskIndex = protectedDiskCombo.SelectedIndex;			
			int ret = 0;
			// The old snapshot list is freed before the new policy is chosen, because
			// currentSnapShots entries point into it.
			freeSnapshotList(m_snapshotList);
			DsApiStructure.DS_MIRRORSTAT mirrorstat = new DsApiStructure.DS_MIRRORSTAT();
			// SelectedIndex indexes protectedDisks and configMirrors, which must stay in the
			// combo's order.
			m_currentDisk = protectedDisks[protectedDiskCombo.SelectedIndex];
			m_currentCongif = configMirrors[protectedDiskCombo.SelectedIndex];

			if (checkService())
			{
				// on error. switch off all buttons
				switchButtonEnable(false);
				statusTimer.Stop();
				return;
			}
			ret = GlobalCaller.g_apiCaller.getMirrorStat(m_currentCongif.diskKey, ref mirrorstat);
			if (ret != 0)
			{
				string strMessage = "";
				GlobalCaller.g_apiCaller.formatErrMsg(ret, ref strMessage);
				return;
			}
			m_currentState = mirrorstat;
			m_currentLatestSysc = m_currentState.lastSync;

			getLatestSnapshot();
			// Only the panel on screen is refreshed; the others are refreshed when their button is
			// clicked.
			if (statusPanel.Visible)
			{
				updateStautsView(mirrorstat, m_currentDisk);					
			}
			else if (schedulePanel.Visible)
			{
				updateScheduleView(mirrorstat);
			}
			else if (restorePanel.Visible)
			{
				updateRestoreView();
			}

			// maybe have the special enable
			if (dayCombo.SelectedIndex == 8)
			{
				timePicker.Enabled = false;
			}
			else
			{
				timePicker.Enabled = true;
			}
		}	

		#region MainMenu
		private void helpMenu_Click(object sender, System.EventArgs e)
		{
			try 
			{
				string strHelpFile = GlobalCaller.g_config.HelpFileName;
				string strCurrentPath = Application.StartupPath;
				// The help file name from the config is resolved against the program's folder. Any
				// exception from the call is shown as a warning instead of being raised.
				strCurrentPath = Path.Combine(strCurrentPath, strHelpFile);

				DsApiWrapper.HtmlHelpW(System.IntPtr.Zero,strCurrentPath,0,System.IntPtr.Zero);			
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void aboutMenuItem_Click(object sender, System.EventArgs e)
		{
			AboutBox AboutForm = new AboutBox();
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
			AboutForm.ShowDialog();
			AboutForm.Dispose();
		}		

		private bool hasMountSnapshotInList()
		{
			foreach (ListViewItem itemEntry in backupsList.Items)
			{
				// Mounted rows are recognised by the "YesText" string that updateRestoreView
				// writes into the second column.
				if (itemEntry.SubItems[1].Text.Equals(GlobalCaller.g_config.getRescoureString("YesText")))
					return true;
			}
			return false;
		}

		private bool checkRemoteBootPolicy()
		{
			//Check whether the current policy is the remote boot mirror
			try
			{
				// The PXE XML is reloaded so that SystemMirrorDiskID is current before it is
				// compared with this policy's backup disk.
				GlobalCaller.g_config.loadPXEXmlFile(Application.StartupPath);
				if (isPXEbootEnabled)
				{
					//the remote boot mirror's diskkey.
					if (m_currentCongif.mirrorKey.diskID == GlobalCaller.g_config.SystemMirrorDiskID)
					{						
						return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message
					, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
		}

		private void stopAllBackupsMenu_Click(object sender, System.EventArgs e)
		{
			//check the demo status
			bool isRemoteBootPolicy = checkRemoteBootPolicy();
			//first update the restore view
			if (!restorePanel.Visible)
			{				
				// currentSnapShots and the list must describe the current policy before mounts are
				// checked. If the restore panel is visible, the list it already shows is used.
				updateRestoreView();
			}
			
			bool hasMountSnapshot = hasMountSnapshotInList();
			//Show up the dialog to notify the user that all backups will be stopped, Are you sure?
			string policyName = "";
			// A combo text that starts with the "Offline" resource string is replaced by the
			// generic offline policy name in the question.
			if (protectedDiskCombo.SelectedItem.ToString().IndexOf(GlobalCaller.g_config.getRescoureString("Offline")) == 0)
			{
				policyName = GlobalCaller.g_config.getRescoureString("PolicyNameOffline");
			}
			else
			{
				policyName = protectedDiskCombo.SelectedItem.ToString();
			}
			// The question is built from part 1, part 2 for a remote-boot mirror, and part 4 or
			// part 3 depending on whether a backup is mounted.
			string message = String.Format(GlobalCaller.g_config.getRescoureString("RemoveProtectionPart1"), policyName);
			string message3 = "";
			if (hasMountSnapshot)
			{
				message3 = GlobalCaller.g_config.getRescoureString("RemoveProtectionPart4");
			}
			else
			{
				message3 = GlobalCaller.g_config.getRescoureString("RemoveProtectionPart3");
			}
			if (isRemoteBootPolicy)
			{
				message = message + "\n\n" + GlobalCaller.g_config.getRescoureString("RemoveProtectionPart2");
			}
			message = message + "\n\n" + message3;

			DialogResult result = MessageBox.Show(this, message
				, GlobalCaller.g_config.getRescoureString("StopAllMenu"),MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

			if (DialogResult.Yes == result)
			{
				if (checkService())
				{
					// on error. switch off all buttons
					switchButtonEnable(false);
					statusTimer.Stop();
					return;
				}

				int ret = 0;

				string strMessage = "";
				if (hasMountSnapshot)
				{
					// Every mounted snapshot is unmounted before protection is removed; the first
					// failure stops the whole removal.
					foreach (DsApiStructure.DS_SNAPSHOT item in currentSnapShots)
					{
						if (item.timeview != System.IntPtr.Zero)
						{
							ret = GlobalCaller.g_apiCaller.unmountSnapshot(item.snapshotKey);
							if (ret != 0)
							{
								GlobalCaller.g_apiCaller.formatErrMsg(ret, ref strMessage);
								MessageBox.Show(this, strMessage
									, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return;
							}
						}
					}
				}
				bool needshowPXERebootAlert = false;
				// The PXE procedure runs before disableDisk, and its result decides whether the
				// machine is rebooted afterwards.
				if (isRemoteBootPolicy)
				{
					//need show the reboot message box ,after disabled the disk, show the message box
					//in order to work,the bcd must be change to startup
					needshowPXERebootAlert = disablePXEProcedure();
				}

				// A failed disable stops here, leaving the policy and the PXE file as they were.
				ret = GlobalCaller.g_apiCaller.disableDisk(m_currentCongif.diskKey);
				if (ret != 0)
				{
					GlobalCaller.g_apiCaller.formatErrMsg(ret, ref strMessage);
					MessageBox.Show(this, strMessage
						, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				//remove the pxeconfig.xml file
				if (m_currentCongif.mirrorKey.diskID == GlobalCaller.g_config.SystemMirrorDiskID)
				{					
					string fileName = Path.Combine(Application.StartupPath,"PXEConfig.xml");
					GlobalCaller.g_config.deleteXMLfile(fileName);
				}

				if (needshowPXERebootAlert)
				{
					// The reboot path returns without refreshing the form.
					MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("DisablePXERestartConfirm")
						, GlobalCaller.g_config.getRescoureString("PXEDisableTitle"));
					GlobalCaller.g_apiCaller.rebootMachine();	
					return;
				}

				// The form is rebuilt and, if any policy remains, the first one is selected and
				// shown, as at load.
				protectedDiskCombo.Text = "";
				setupMainForm();
				progressBar.Visible = false;

				if (protectedDiskCombo.Items.Count != 0)
				{
					m_currentCongif = configMirrors[0];
					m_currentDisk = protectedDisks[0];
					protectedDiskCombo.SelectedIndex = 0;
					selectedDiskIndex = 0;
					DsApiStructure.DS_MIRRORSTAT mirrorstat = new DsApiStructure.DS_MIRRORSTAT();
					ret = GlobalCaller.g_apiCaller.getMirrorStat(m_currentCongif.diskKey, ref mirrorstat);
					if (ret != 0)
					{
						GlobalCaller.g_apiCaller.formatErrMsg(ret, ref strMessage);
						return;
					}

					m_currentState = mirrorstat;
					m_currentLatestSysc = mirrorstat.lastSync;
					

					getLatestSnapshot();
					if (statusPanel.Visible == true)
					{
						updateStautsView(mirrorstat, m_currentDisk);
					}
					else if (schedulePanel.Visible)
					{
						updateScheduleView(mirrorstat);
					}
					else if (restorePanel.Visible == true)
					{
						updateRestoreView();
					}
				}
				else
				{
					// With no policy left, the timer stops and only protect-disk and X-ray stay
					// enabled, with the values cleared.
					statusTimer.Stop();
					//Disable all objects action on user interface.
					switchButtonEnable(false);
					takXrayMenu.Enabled = true;
					protectDiskMenu.Enabled = true;
					protectedButton.Enabled = true;

					backupsList.Items.Clear();
					switchLabel();

					MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("NoPolicy"), GlobalCaller.g_config.getRescoureString("StatusView"));
				}
			}
			return;	
		}	
		
		#endregion

		#region Take Xray File
		private void takXrayMenu_Click(object sender, System.EventArgs e)
		{
			// The default name is built from date and time fields without zero padding; for
			// example, month 3 and hour 9 appear as "-3-" and "_9-".
			saveXrayFile.FileName = "dsxray_" + DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + "_" + DateTime.Now.Hour + "-" + DateTime.Now.Minute + "-" + DateTime.Now.Second;
			saveXrayFile.Filter = "Cab Files (*.cab)|*.cab|All (*.*)|*.*";
			if (DialogResult.OK == saveXrayFile.ShowDialog())
			{
				string fileName = saveXrayFile.FileName;
				// The service writes the X-ray to the chosen path; only a failure is reported.
				int ret = GlobalCaller.g_apiCaller.takeXray(fileName);
				if (ret != 0)
				{			
					string strMessage = "";
					GlobalCaller.g_apiCaller.formatErrMsg(ret, ref strMessage);
					MessageBox.Show(this, strMessage
						, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}
		#endregion
	}
}
