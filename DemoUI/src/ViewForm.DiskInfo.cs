/*
 * Reads mirror configurations and disk details through GlobalCaller.g_apiCaller and turns them
 * into what the form shows: the protected-disk combo entries, per-mirror restore flags, mirror
 * server names, a disk size label and transfer speed and progress figures. setupMainForm copies
 * the native config list into configMirrors through getMirrorConfigs and frees it, then
 * updeteViewForm walks every config and queries its protected and mirror disks. Native lists are
 * read by stepping an IntPtr forward by Marshal.SizeOf per element. Each key handed to getDiskInfo
 * is first copied into an AllocHGlobal buffer that the following branches release with
 * FreeHGlobal. Before API calls, checkService is consulted; when it reports no connection, buttons
 * are disabled and statusTimer stops.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace DemoUI
{
    public partial class ViewForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread; Application.Run blocks
        /// here until the ViewForm closes.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Must run before any control is created, so that the form is drawn with visual
            // styles.
            Application.EnableVisualStyles();
            Application.Run(new ViewForm());
        }

        // Mono raises Load from a CreateControl nested in CreateHandle; when Load closes the window
        // (licence cancelled, second instance, config failure) the outer CreateControl would go on
        // with the destroyed handle and end in a NullReferenceException in XplatUIX11.SetMenu.
        protected override void OnCreateControl()
        {
            // IsHandleCreated is false once Load has closed the window, so the base call, and with
            // it the rest of control creation, runs only while a live handle remains.
            if (IsHandleCreated) base.OnCreateControl();
        }


        /// <summary>
        /// Shows exactly one of the three panels according to currentTabPanel; any other value
        /// leaves every panel's visibility as it was. Call it after changing currentTabPanel.
        /// </summary>
        public void updatePanel()
        {
            switch(currentTabPanel)
            {
                case Tab_Panel.STATUS_PANEL:
                    statusPanel.Visible = true;
                    schedulePanel.Visible = false;
                    restorePanel.Visible = false;
                    break;
                case Tab_Panel.SCHEDULE_PANEL:
                    statusPanel.Visible = false;
                    schedulePanel.Visible = true;
                    restorePanel.Visible = false;
                    break;
                case Tab_Panel.RESTORE_PANEL:
                    statusPanel.Visible = false;
                    schedulePanel.Visible = false;
                    restorePanel.Visible = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Copies g_apiCaller.isNoConnection into the isNoConnect field and returns it, so true
        /// means there is no connection. Callers treat true as the signal to disable buttons and
        /// stop statusTimer.
        /// </summary>
        private bool checkService()
        {
            if (GlobalCaller.g_apiCaller.isNoConnection == true)
            {
                isNoConnect = true;
            }
            else
            {
                isNoConnect = false;
            }
            return isNoConnect;
        }

        /// <summary>
        /// Refreshes configMirrors from the API and rebuilds the view. On a lost connection or an
        /// API error it stops statusTimer and returns, leaving configMirrors and the combo as they
        /// were.
        /// </summary>
        public void setupMainForm()
        {
            DsApiStructure.DSKEY_DISK diskKey = new DsApiStructure.DSKEY_DISK();
            
            DsApiStructure.DS_MIRCONFIGLIST configList = new DsApiStructure.DS_MIRCONFIGLIST();

            if (true == checkService())
            {
                switchButtonEnable(false);
                statusTimer.Stop();
                return;
            }
            int iReturn = GlobalCaller.g_apiCaller.GetMirConfigsInfo(DsApiStructure.DS_ENUM_CONFIGSFILTER.DS_MFILTER_ALLDISKS,
                ref diskKey,
                ref configList);
            // Any nonzero return is an error code; formatErrMsg turns it into the text of the
            // warning box.
            if(0 != iReturn)
            {
                //Stop timer
                statusTimer.Stop();
                //Handle Error, error code is iReturn
                string errorMessage = "";
                GlobalCaller.g_apiCaller.formatErrMsg(iReturn, ref errorMessage);
                MessageBox.Show(this, errorMessage, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The structs are copied into managed memory before freeMirConfigList releases the
            // native list, so configMirrors stays valid afterwards; swapping these two steps would
            // read freed memory.
            configMirrors = getMirrorConfigs(configList);
            GlobalCaller.g_apiCaller.freeMirConfigList(configList, 1);
            // Runs only after the copy above, because updeteViewForm sizes all of its arrays from
            // configMirrors.
            updeteViewForm();
        }
        /// <summary>
        /// Enables remoteBootMenu only when isCanEnablePXEBoot allows it, no restoring policy
        /// exists, getMirrorStat succeeds for the remote-boot disk and that mirror is not stopped.
        /// Every other path disables the menu.
        /// </summary>
        private void isCanPXEboot()
        {
           
            bool isCan = GlobalCaller.g_apiCaller.isCanEnablePXEBoot();
            if(isCan)
            {
                //can enable
                if( true == hasRestoringPolicy() )
                {
                    remoteBootMenu.Enabled = false;
                    return;
                }
                DsApiStructure.DSKEY_DISK diskKey = getRemoteBootDiskKey();
                DsApiStructure.DS_MIRRORSTAT diskStatus = new DsApiStructure.DS_MIRRORSTAT();
                // A nonzero return leaves diskStatus unreliable, so the menu is disabled rather
                // than judged from a default struct.
                int iReturn = GlobalCaller.g_apiCaller.getMirrorStat(diskKey, ref diskStatus);
                if(0 != iReturn)
                {
                    remoteBootMenu.Enabled = false;
                    return;
                }
                if(diskStatus.state == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED)
                {
                    remoteBootMenu.Enabled = false;
                    return;
                }
                remoteBootMenu.Enabled = true;
                return;

            }
            remoteBootMenu.Enabled = false;
        }
        
        /// <summary>
        /// Copies nCount DS_MIRRORCONFIG structs out of the native array at list. With nCount 3 and
        /// a 200-byte struct, for example, it reads at offsets 0, 200 and 400. An nCount of 0 gives
        /// an empty array, and the pointer is never read. The native list is left for the caller to
        /// free.
        /// </summary>
        private DsApiStructure.DS_MIRRORCONFIG[] getMirrorConfigs(DsApiStructure.DS_MIRCONFIGLIST mirrorConfigList)
        {
            int nSize = mirrorConfigList.nCount;
            DsApiStructure.DS_MIRRORCONFIG[] mirrorConfigs = new DsApiStructure.DS_MIRRORCONFIG[nSize];
            IntPtr pList = mirrorConfigList.list;
            for(int i = 0; i < nSize; i++)
            {
                mirrorConfigs[i] = (DsApiStructure.DS_MIRRORCONFIG)Marshal.PtrToStructure(pList, typeof(DsApiStructure.DS_MIRRORCONFIG));
                // ToInt64 keeps the pointer arithmetic from truncating in 64-bit processes.
                pList = new IntPtr(pList.ToInt64() + Marshal.SizeOf(mirrorConfigs[i]));
            }
            return mirrorConfigs;
        }
        /// <summary>
        /// Looks up m_currentCongif.diskKey and writes the disk name into diskName; when several
        /// disks come back, the last one wins. A missing disk or partition gives the Offline
        /// resource followed by the formatted key in parentheses. Any other error leaves diskName
        /// unchanged.
        /// </summary>
        private void getCurrentDiskInfo(ref string diskName)
        {
            // getDiskInfo takes the key by pointer, so the struct is copied into unmanaged memory,
            // and each switch branch frees that memory.
            IntPtr pInfoAPI = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DsApiStructure.DSKEY_DISK)));
            // fDeleteOld is false because the block was just allocated and holds nothing to
            // release.
            Marshal.StructureToPtr(m_currentCongif.diskKey, pInfoAPI, false);
            DsApiStructure.DS_DISKLIST resultListAPI = new DsApiStructure.DS_DISKLIST();

            int iReturn = GlobalCaller.g_apiCaller.getDiskInfo(DsApiStructure.DS_ENUM_DISKSFILTER.DS_DFILTER_ONEKEY,
                                    pInfoAPI,
                                    (int)DsApiStructure.DS_ENUM_DMASK.DS_DMASK_SVRPROPERTY,
                                    0,
                                    ref resultListAPI);
            switch (iReturn)
            {
                case ErrorStatus.DSRET_ERROR_SUCCESS:
                    IntPtr pdiskList1 = resultListAPI.list;
                    DsApiStructure.DS_DISK[] diskList1 = new DsApiStructure.DS_DISK[resultListAPI.nCount];
                    for (int j = 0; j < resultListAPI.nCount; j++)
                    {
                        diskList1[j] = (DsApiStructure.DS_DISK)Marshal.PtrToStructure(pdiskList1, typeof(DsApiStructure.DS_DISK));
                        pdiskList1 = new IntPtr(pdiskList1.ToInt64() + Marshal.SizeOf(diskList1[j]));

                        diskName = diskList1[j].diskName;
                    }
                    // The native list is freed only after every entry has been copied out.
                    iReturn = GlobalCaller.g_apiCaller.freeDiskList(resultListAPI, 1);
                    Marshal.FreeHGlobal(pInfoAPI);
                    break;
                case ErrorStatus.DSRET_DISK_NOT_FOUND:
                case ErrorStatus.DSRET_PARTITION_NOT_FOUND:
                    // The DiskKey resource is a format string that takes the disk ID and the
                    // partition number.
                    string diskKey = string.Format(GlobalCaller.g_config.getRescoureString("DiskKey"),
                                                m_currentCongif.diskKey.diskID, 
                                                m_currentCongif.diskKey.nPartitionNo);
                    diskName = GlobalCaller.g_config.getRescoureString("Offline") + "(" + diskKey + ")";
                    string offlineMessage = "";
                    GlobalCaller.g_apiCaller.formatErrMsg(iReturn, ref offlineMessage);
                    Marshal.FreeHGlobal(pInfoAPI);
                    break;
                default:
                    //Handle Error
                    string errorMessage = "";
                    GlobalCaller.g_apiCaller.formatErrMsg(iReturn, ref errorMessage);
                    Marshal.FreeHGlobal(pInfoAPI);
                    break;
            }
        }
        /// <summary>
        /// Rebuilds protectedDiskCombo and the per-mirror arrays from configMirrors. For each
        /// config it queries the protected disk and adds its name, or an Offline label, to the
        /// combo. It records in restoreHashTable whether a rollback is running with dirty data
        /// left, then queries the mirror disk to store its server name. itemIndex and nServerSize
        /// advance once per config in every path that finishes, so array slots follow configMirrors
        /// positions.
        /// </summary>
        private void updeteViewForm()
        {
            protectedDiskCombo.Items.Clear();
            // Fresh arrays are allocated on every refresh, discarding the previous flags and
            // names; all of them are sized to configMirrors.Length.
            restoreHashTable = new bool[configMirrors.Length];
            protectedDisks = new DsApiStructure.DS_DISK[configMirrors.Length];
            int itemIndex = 0;
            int nServerSize = 0;
            allMirrorServerName = new string[configMirrors.Length];
            startTotalDone = new UInt32[configMirrors.Length];
            lasrPolicyStatus = new DsApiStructure.DS_ENUM_MIRRORSTATE[configMirrors.Length];
            foreach (DsApiStructure.DS_MIRRORCONFIG config in configMirrors)
            {
                IntPtr pInfoAPI = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DsApiStructure.DSKEY_DISK)));
                IntPtr pMirrorDiskKeyAPI = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DsApiStructure.DSKEY_DISK)));
                Marshal.StructureToPtr(config.diskKey, pInfoAPI, false);
                Marshal.StructureToPtr(config.mirrorKey, pMirrorDiskKeyAPI, false);
                DsApiStructure.DS_DISKLIST resultListAPI = new DsApiStructure.DS_DISKLIST();
                // The connection is checked again for each config. On loss, both buffers are freed
                // and break leaves the foreach, so the remaining combo entries and array slots
                // stay unfilled.
                if (true == checkService())
                {
                    switchButtonEnable(false);
                    statusTimer.Stop();
                    Marshal.FreeHGlobal(pInfoAPI);
                    Marshal.FreeHGlobal(pMirrorDiskKeyAPI);
                    break;
                }
                int iReturn = GlobalCaller.g_apiCaller.getDiskInfo(DsApiStructure.DS_ENUM_DISKSFILTER.DS_DFILTER_ONEKEY,
                                        pInfoAPI,
                                        (int)DsApiStructure.DS_ENUM_DMASK.DS_DMASK_SVRPROPERTY,
                                        0,
                                        ref resultListAPI);
                switch(iReturn)
                {
                    case ErrorStatus.DSRET_ERROR_SUCCESS:
                        // getDisks also stores each returned disk into protectedDisks[itemIndex].
                        foreach (DsApiStructure.DS_DISK disk in getDisks(resultListAPI, itemIndex))
                        {
                            protectedDiskCombo.Items.Add(disk.diskName);
                            //Get the restore information from configMirrors array.
                            DsApiStructure.DS_MIRRORCONFIG currentConfig = configMirrors[itemIndex];
                            DsApiStructure.DS_MIRRORSTAT initCurrentState = new DsApiStructure.DS_MIRRORSTAT();
                            // A failed stat query is reported but does not stop the loop; the
                            // checks below then read initCurrentState as it was returned.
                            int callAPIResult = GlobalCaller.g_apiCaller.getMirrorStat(currentConfig.diskKey, ref initCurrentState);
                            if (0 != callAPIResult)
                            {
                                //Handle error code callAPIResult;
                                string errorMessage = "";
                                GlobalCaller.g_apiCaller.formatErrMsg(callAPIResult, ref errorMessage);
                                MessageBox.Show(this, errorMessage, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }

                            // The flag is true only while a rollback is running and dirtyData is
                            // nonzero. A rollback with dirtyData 0 gives false, and so does any
                            // other state.
                            if (initCurrentState.state == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING)
                            {
                                if (0 != initCurrentState.dirtyData)
                                {
                                    if(itemIndex < restoreHashTable.Length)
                                    {
                                        restoreHashTable[itemIndex] = true;
                                    }
                                }
                                else
                                {
                                    if(itemIndex < restoreHashTable.Length)
                                    {
                                        restoreHashTable[itemIndex] = false;
                                    }
                                }
                            }
                            else
                            {
                                if (itemIndex < restoreHashTable.Length)
                                {
                                    restoreHashTable[itemIndex] = false;
                                }
                            }
                        }
                        // itemIndex moves on once per config, after all disks from this lookup
                        // have been added.
                        itemIndex++;
                        // The protected-disk list and key buffer are released, and resultListAPI
                        // is reused for the mirror-key lookup below.
                        iReturn = GlobalCaller.g_apiCaller.freeDiskList(resultListAPI, 1);
                        Marshal.FreeHGlobal(pInfoAPI);
                        iReturn = GlobalCaller.g_apiCaller.getDiskInfo(DsApiStructure.DS_ENUM_DISKSFILTER.DS_DFILTER_ONEKEY,
                                    pMirrorDiskKeyAPI,
                                    (int)DsApiStructure.DS_ENUM_DMASK.DS_DMASK_SVRPROPERTY,
                                    0,
                                    ref resultListAPI);
                        // When the mirror lookup fails, nServerSize still advances. This config's
                        // name slot stays null, and later names keep their positions.
                        if (0 != iReturn)
                        {
                            //Handle Error
                            string errorMessage = "";
                            GlobalCaller.g_apiCaller.formatErrMsg(iReturn, ref errorMessage);
                            MessageBox.Show(this, errorMessage, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            nServerSize++;
                            Marshal.FreeHGlobal(pMirrorDiskKeyAPI);
                         }
                        else
                        {
                            DsApiStructure.DS_DISK mirrorDisk = getMirrorServerName(resultListAPI);
                            // getMirrorServerName returns the first disk, or a default struct when
                            // the list is empty.
                            allMirrorServerName[nServerSize++] = mirrorDisk.svrProp.serverName;
                            GlobalCaller.g_apiCaller.freeDiskList(resultListAPI, 1);
                            Marshal.FreeHGlobal(pMirrorDiskKeyAPI);
                        }
                        break;
                    case ErrorStatus.DSRET_DISK_NOT_FOUND:
                    case ErrorStatus.DSRET_PARTITION_NOT_FOUND:
                        // A missing protected disk still gets a combo entry and a false restore
                        // flag, and both counters advance, so later configs keep their slots.
                        string diskKey = string.Format(GlobalCaller.g_config.getRescoureString("DiskKey"),
                                                config.diskKey.diskID,
                                                config.diskKey.nPartitionNo);
                        protectedDiskCombo.Items.Add(GlobalCaller.g_config.getRescoureString("Offline") + "(" + diskKey + ")");
                        try
                        {
                            if (itemIndex < restoreHashTable.Length)
                            {
                                restoreHashTable[itemIndex] = false;
                            }
                            itemIndex++;
                            nServerSize++;
                        }
                        catch(Exception e)
                        {
                            e.ToString();
                        }
                        Marshal.FreeHGlobal(pInfoAPI);
                        Marshal.FreeHGlobal(pMirrorDiskKeyAPI);
                        break;
                    default:
                        //Handle Error
                        statusTimer.Stop();
                        string diskErrorMessage = "";
                        GlobalCaller.g_apiCaller.formatErrMsg(iReturn, ref diskErrorMessage);
                        MessageBox.Show(this, diskErrorMessage, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // After the warning, control continues in the not-found branch. That
                        // branch adds an Offline entry, advances both counters and frees both
                        // buffers.
                        goto case ErrorStatus.DSRET_DISK_NOT_FOUND;
                }
                
            }
        }
        /// <summary>
        /// Sets systemPolicyVID to the number after the first '@' in storageName, or to 0 when
        /// there is no '@'; "x@42" stores 42. Convert.ToUInt32 throws when the text after '@' is
        /// not an unsigned number that fits.
        /// </summary>
        private void getSystemPolicyVID(string storageName)
        {
            int index = storageName.IndexOf('@');
            if (index >= 0)
            {
                storageName = storageName.Substring(index + 1);
                systemPolicyVID = Convert.ToUInt32(storageName);
            }
            else
            {
                systemPolicyVID = 0;
            }
        }
        /// <summary>
        /// Reads only the first entry and does not free the list. An empty list gives a
        /// default-initialised DS_DISK.
        /// </summary>
        private DsApiStructure.DS_DISK getMirrorServerName(DsApiStructure.DS_DISKLIST list)
        {
            IntPtr pInfoAPI = list.list;
            if (list.nCount == 0)
            {
                return new DsApiStructure.DS_DISK();
            }
            return (DsApiStructure.DS_DISK)Marshal.PtrToStructure(pInfoAPI, typeof(DsApiStructure.DS_DISK));
        }
        /// <summary>
        /// Copies every DS_DISK out of the native list and returns them, leaving the list for the
        /// caller to free. Each copy is also written to protectedDisks[index], so with several
        /// disks that slot ends up holding the last one.
        /// </summary>
        private DsApiStructure.DS_DISK[] getDisks(DsApiStructure.DS_DISKLIST diskList, int index)
        {
            IntPtr pdiskList = diskList.list;
            DsApiStructure.DS_DISK[] tmpDisks = new DsApiStructure.DS_DISK[diskList.nCount];
            for (int j = 0; j < diskList.nCount; j++)
            {
                tmpDisks[j] = (DsApiStructure.DS_DISK)Marshal.PtrToStructure(pdiskList, typeof(DsApiStructure.DS_DISK));
                pdiskList = new IntPtr(pdiskList.ToInt64() + Marshal.SizeOf(tmpDisks[j]));
                protectedDisks[index] = tmpDisks[j];
            }
            return tmpDisks;
        }

        /// <summary>
        /// Resolves the mirror disk of m_currentCongif to its server name and to the storage name
        /// after '@' in its disk name. With a null mirror diskID, a lost connection or an
        /// unexpected error, both ref values stay as passed in. A missing disk or partition gives
        /// the MirrorDiskLost and NotAvailable resources, and an empty result list sets both values
        /// to null.
        /// </summary>
        private void getBackupServerName(ref string serverName, ref string storageName)
        {
            int iReturn = 0;
            if (m_currentCongif.mirrorKey.diskID != null)
            {
                IntPtr pMirrorDiskKeyAPI = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DsApiStructure.DSKEY_DISK)));
                DsApiStructure.DSKEY_DISK mdiskKey = m_currentCongif.mirrorKey;
                Marshal.StructureToPtr(mdiskKey, pMirrorDiskKeyAPI, false);
				DsApiStructure.DS_DISKLIST diskListB = new DsApiStructure.DS_DISKLIST();
                if (true == checkService())
                {
                        switchButtonEnable(false);
                        statusTimer.Stop();
                        Marshal.FreeHGlobal(pMirrorDiskKeyAPI);
                        return;
                }
                iReturn = GlobalCaller.g_apiCaller.getDiskInfo(DsApiStructure.DS_ENUM_DISKSFILTER.DS_DFILTER_ONEKEY,
                                pMirrorDiskKeyAPI,
                                (int)DsApiStructure.DS_ENUM_DMASK.DS_DMASK_SVRPROPERTY,
                                0,
                                ref diskListB);
                switch (iReturn)
                {
                    case ErrorStatus.DSRET_ERROR_SUCCESS:
                        if (diskListB.nCount > 0)
                        {
                            IntPtr diskListPtrTmp = diskListB.list;
                            DsApiStructure.DS_DISK[] diskList = new DsApiStructure.DS_DISK[diskListB.nCount];
                            for (int j = 0; j < diskListB.nCount; j++)
                            {
                                diskList[j] = (DsApiStructure.DS_DISK)Marshal.PtrToStructure(diskListPtrTmp, typeof(DsApiStructure.DS_DISK));
                                diskListPtrTmp = new IntPtr(diskListPtrTmp.ToInt64() + Marshal.SizeOf(diskList[j]));
                            }
                            // Only the first entry is used, even though all entries are copied
                            // above.
                            serverName = diskList[0].svrProp.serverName;
                            storageName = diskList[0].diskProp.diskName;
                            // Only the part after the first '@' is kept, so "pool@7" becomes "7";
                            // a name without '@' shows the NotAvailable resource instead.
                            int index = storageName.IndexOf('@');
                            if (index >= 0)
                            {
                                storageName = storageName.Substring(index + 1);
                            }
                            else
                            {
                                storageName = GlobalCaller.g_config.getRescoureString("NotAvailable");
                            }
                        }
                        else
                        {
                            serverName = null;
                            storageName = null;
                        }
                        iReturn = GlobalCaller.g_apiCaller.freeDiskList(diskListB, 1);
                        Marshal.FreeHGlobal(pMirrorDiskKeyAPI);
                        break;
                    case ErrorStatus.DSRET_DISK_NOT_FOUND:
                    case ErrorStatus.DSRET_PARTITION_NOT_FOUND:
                        serverName = GlobalCaller.g_config.getRescoureString("MirrorDiskLost");
                        storageName = GlobalCaller.g_config.getRescoureString("NotAvailable");
                        Marshal.FreeHGlobal(pMirrorDiskKeyAPI);
                        break;
                    default:
                        //Handle Error
                        string error = "";
                        GlobalCaller.g_apiCaller.formatErrMsg(iReturn, ref error);
                        Marshal.FreeHGlobal(pMirrorDiskKeyAPI);
                        break;
                }

            }
        }
        /// <summary>
        /// Builds a size label from sectors times bytesPerSector. Below 1 GiB it shows whole
        /// mebibytes; otherwise it shows gibibytes cut, not rounded, to one decimal. For example,
        /// 4,194,304 sectors of 512 bytes is exactly 2.0 and prints as "2GB", while 3,000,000
        /// sectors of 512 bytes is 1.4305… and prints as "1.4GB".
        /// </summary>
        private string calDiskSize() 
        {
            String labelStr = null;
            long sectors = m_currentDisk.diskSize.sectors;
            long sectorSize = m_currentDisk.diskSize.bytesPerSector;
            double diskSizeInGB = ((double)(sectors * sectorSize)) / 1073741824.0;
            if (diskSizeInGB < 1)
            {
                // The long division drops the fraction before the value is stored, so 512,000,000
                // bytes shows as "488MB".
                diskSizeInGB = (sectors * sectorSize) / 1048576;
                labelStr += diskSizeInGB;
                labelStr += "MB";
            }
            else
            {
                // The invariant culture guarantees '.' as the decimal separator whatever the
                // user's locale, which the split below relies on.
                string diskSizeInGB_str = diskSizeInGB.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // Keeping at most one digit after '.' truncates: 1.49 becomes "1.4".
                String[] sizes = diskSizeInGB_str.Split(new char[] { '.' }, 2);
                if (sizes.Length == 1)
                {
                    labelStr += sizes[0];
                }
                else
                {
                    if (sizes[1].Length > 1)
                    {
                        sizes[1] = sizes[1].Substring(0, 1);
                    }
                    labelStr = sizes[0] + "." + sizes[1];
                }
                labelStr += "GB";
            }
            return labelStr;
        }        
        /// <summary>
        /// Returns the counter change per time unit between two samples. A counter that went
        /// backwards, or a zero interval, gives 0 instead of a wrapped unsigned difference or a
        /// division by zero. End 5000, start 3000 and timeDiff 2 give 1000.
        /// </summary>
        private double getSpeed(UInt32 end, UInt32 start, int timeDiff)
        {
            if(end < start)
            {
                return 0;
            }
            if(0 == timeDiff)
            {
                return 0;
            }
            return((double)(end - start)/(double)timeDiff);
        }
        /// <summary>
        /// Estimates throughput from the progress counter of the current state, using m_lastIO,
        /// m_lastState and m_lastTime as the previous sample, and divides the result by 1024. A
        /// speed is computed only when the state equals m_lastState and m_lastIO is nonzero, so the
        /// first sample in a new state yields 0. Going from 10,240 to 30,720 with timeDiff 2 gives
        /// 10. m_lastState is not updated here.
        /// </summary>
        private double getCurrentSpeed(DsApiStructure.DS_MIRRORSTAT currentState)
        {
            int currentTime = getCurrentTime();
            int timeDiff = currentTime - m_lastTime;
            double currentSpeed = 0;
            switch(currentState.state)
            {
                case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING:
                    if (m_lastState == currentState.state)
                    {
                        if (0 != m_lastIO)
                        {
                            currentSpeed = getSpeed(currentState.totalDone, m_lastIO, timeDiff);
                        }
                    }
                    // m_lastIO is refreshed even when no speed was computed, so the next call has
                    // a baseline.
                    m_lastIO = currentState.totalDone;
                    break;
                case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING:
                    if (m_lastState == currentState.state)
                    {
                        if (0 != m_lastIO)
                        {
                            currentSpeed = getSpeed(currentState.curProgress.progress.rollbackProgress.totalDone, m_lastIO, timeDiff);
                        }
                    }
                    m_lastIO = currentState.curProgress.progress.rollbackProgress.totalDone;
                    break;
                case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING:
                    if (m_lastState == currentState.state)
                    {
                        if (0 != m_lastIO)
                        {
                            currentSpeed = getSpeed(currentState.curProgress.progress.snapshotProgress.totalDone, m_lastIO, timeDiff);
                        }
                    }
                    m_lastIO = currentState.curProgress.progress.snapshotProgress.totalDone;
                    break;
                // Other states give 0 and leave m_lastIO as it was, though m_lastTime still
                // advances below.
                default:
                    break;
            }
            m_lastTime = currentTime;
            return currentSpeed / 1024.0d;
        }
        /// <summary>
        /// Computes work done since startDone as a percentage of that work plus the remaining
        /// dirtyData, rounded by Convert.ToUInt32. Start 1000, current 4000 and dirty 1000 give
        /// 3000*100/4000 = 75. With nothing done and nothing dirty it reports 100. The subtraction
        /// is unsigned, so currentDone must not be below startDone.
        /// </summary>
        private uint getCurrentPercentage(UInt32 startDone, UInt32 currentDone, UInt32 dirtyData)
        {
            float totalProgress = (float)(currentDone - startDone);
            totalProgress += dirtyData;
            float currentProgress = (float)(currentDone - startDone);
            currentProgress *= 100.0f;
            if(totalProgress != 0)
            {
                return Convert.ToUInt32(currentProgress / totalProgress);
            }
            else 
            {
                return 100;
            }
        }
        /// <summary>
        /// Marks mirror index as stopped in lasrPolicyStatus, then fetches its rollback result.
        /// Only an error exit that was not a cancellation is shown as a warning and clears
        /// restoreHashTable[index]. index must lie within both lasrPolicyStatus and configMirrors.
        /// </summary>
        private void checkRollBackFail(int index)
        {
            lasrPolicyStatus[index] = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED;
            DsApiStructure.DS_ROLLBACKPROGRESS progress = new DsApiStructure.DS_ROLLBACKPROGRESS();
            GlobalCaller.g_apiCaller.retRollbackResult(configMirrors[index].diskKey, ref progress);
            if (progress.state == DsApiStructure.DS_ENUM_ROLLBACKPROGRESS.DS_ROLL_ERREXIT &&
                progress.iReturn != ErrorStatus.DSTATUS_TASK_CANCELED)
            {
                string msg = "";
                GlobalCaller.g_apiCaller.formatErrMsg(progress.iReturn, ref msg);
                System.Windows.Forms.MessageBox.Show(this, msg, GlobalCaller.g_config.getRescoureString("Warning"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                if (index < restoreHashTable.Length)
                {
                    restoreHashTable[index] = false;
                }

            }
        }
   }

}
