/*
 * The program's own client of the disk service (dsksfapi) and of the iSCSI/licence library
 * (LoadIMADll), built on the externs of DsApiWrapper. It opens and keeps the one service session
 * handle, fills the parameter structs the natives take, turns result codes into text and frees what
 * the natives hand back. Every member returns the native result unchanged (0 = success). Calls come
 * from the UI thread and from worker threads, so every call that uses the handle holds handleLock.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using DemoUI.DsApiStructure;

namespace DemoUI
{
	/// <summary>
	/// The constructor starts the IMA library through initIMALib, and Dispose closes the session
	/// and then ends that library through finiIMALib, so the IMA calls below belong between the
	/// two.
	/// </summary>
	public class DsApiCaller : IDisposable
	{
		// product code of this program in the licence library
		private const int PRODUCT_CODE = 1001;
		// extended server flag: 1 = the server is addressed by its IP address
		private const string SERVER_FLAG_CONNECT_BY_IP = "ConnectByIP";

		/// <summary>
		/// These are the Win32 values for the token access rights, the enabled-privilege attribute
		/// and the ExitWindowsEx flags that rebootMachine combines, for example EWX_REBOOT |
		/// EWX_FORCE = 0x06.
		/// </summary>
		private const int TOKEN_QUERY = 0x08;
		private const int TOKEN_ADJUST_PRIVILEGES = 0x20;
		private const int SE_PRIVILEGE_ENABLED = 0x02;
		private const int EWX_REBOOT = 0x02;
		private const int EWX_FORCE = 0x04;

		/// <summary>
		/// IntPtr.Zero means there is no session handle; only connect and Dispose assign this
		/// field, both while holding handleLock.
		/// </summary>
		private IntPtr handle = IntPtr.Zero;
		/// <summary>
		/// Starts true and is set true again by check and Dispose; only a connect that leaves a
		/// nonzero handle sets it false.
		/// </summary>
		private bool isNoConnect = true;
		/// <summary>
		/// Serialises every native call that uses handle across the UI and worker threads; the
		/// licence, server and iSCSI calls do not use the handle and take no lock.
		/// </summary>
		private object handleLock = new object();

		public DsApiCaller()
		{
			DsApiWrapper.initIMALib();
		}

		#region session, errors, machine
		/// <summary>
		/// True while there is no session with the service: not connected yet, or a call
		/// reported that the session was lost.
		/// </summary>
		public bool isNoConnection
		{
			get { return isNoConnect; }
		}

		/// <summary>
		/// Opens the session with the service. Returns true when the connection FAILED.
		/// </summary>
		public bool connect()
		{
			lock (handleLock)
			{
				// A handle left from an earlier session is freed before dsConnect writes a new one
				// into the same field, so reconnecting does not leave the old one allocated.
				if (handle != IntPtr.Zero)
				{
					DsApiWrapper.dsFreeHandle(ref handle);
					handle = IntPtr.Zero;
				}
				DS_CONNECTPARAM param = new DS_CONNECTPARAM();
				// The service is told this machine's DNS host name as the client name.
				param.clientName = Dns.GetHostName();
				int ret = DsApiWrapper.dsConnect(ref param, ref handle);
				// On a nonzero result the handle is forced back to zero so that nothing dsConnect
				// may have written is kept; isNoConnect then follows from the handle, which is why
				// a true result means failure.
				if (ret != 0)
				{
					handle = IntPtr.Zero;
				}
				isNoConnect = (handle == IntPtr.Zero);
				return isNoConnect;
			}
		}

		public void Dispose()
		{
			lock (handleLock)
			{
				if (handle != IntPtr.Zero)
				{
					// dsDisconnect still needs the handle, so it runs before dsFreeHandle releases
					// it.
					DsApiWrapper.dsDisconnect(ref handle);
					DsApiWrapper.dsFreeHandle(ref handle);
					handle = IntPtr.Zero;
				}
				// The flag is set true even when there was no handle to close.
				isNoConnect = true;
			}
			// finiIMALib runs outside the lock, after the session has been closed.
			DsApiWrapper.finiIMALib();
		}

		// a code telling that the session is gone marks the connection as lost
		private int check(int ret)
		{
			// These four codes mean the session is gone, so the flag is raised and the UI can see
			// it through isNoConnection; every code is returned unchanged, and a success does not
			// clear the flag, since only connect does that.
			if (ret == ErrorStatus.DSRET_ERROR_INVALID_HANDLE || ret == ErrorStatus.DSRET_ERROR_RPC_SESSION_TIMEOUT
				|| ret == ErrorStatus.DSRET_ERROR_RPCCALLERR || ret == ErrorStatus.SERVICE_CRASH)
			{
				isNoConnect = true;
			}
			return ret;
		}

		public void formatErrMsg(int errorCode, ref string message)
		{
			// The lock covers only the native call that uses the handle; copying and freeing the
			// text do not need it.
			IntPtr msg = IntPtr.Zero;
			lock (handleLock)
			{
				DsApiWrapper.dsFormatErrMessage(handle, errorCode, ref msg);
			}
			// When the service returns no text, message keeps whatever the caller passed in;
			// otherwise the native buffer is copied into a managed string before dsFreeErrMessage
			// releases it.
			if (msg != IntPtr.Zero)
			{
				message = Marshal.PtrToStringAnsi(msg);
				DsApiWrapper.dsFreeErrMessage(ref msg);
			}
		}

		public string formatIMAErrorMessage(int errorCode)
		{
			// Returns "" when the library gives no text; this path uses no handle and no lock, and
			// the buffer is released with FreeMemory.
			string message = "";
			IntPtr msg = IntPtr.Zero;
			DsApiWrapper.GetErrMessage(errorCode, ref msg);
			if (msg != IntPtr.Zero)
			{
				message = Marshal.PtrToStringAnsi(msg);
				DsApiWrapper.FreeMemory(msg);
			}
			return message;
		}

		/// <summary>
		/// Enables the shutdown privilege of this process and asks Windows to restart at once.
		/// </summary>
		public void rebootMachine()
		{
			IntPtr token = IntPtr.Zero;
			// The steps run in this order: open this process's token with adjust and query rights,
			// look up the shutdown privilege's LUID into the single-entry struct, enable it, and
			// only then request the reboot, because Windows refuses a restart without that
			// privilege.
			DsApiWrapper.OpenProcessToken(DsApiWrapper.GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref token);
			TokPriv1Luid priv = new TokPriv1Luid();
			priv.Count = 1;
			priv.Attr = SE_PRIVILEGE_ENABLED;
			DsApiWrapper.LookupPrivilegeValue(null, "SeShutdownPrivilege", ref priv.Luid);
			DsApiWrapper.AdjustTokenPrivileges(token, false, ref priv, 0, IntPtr.Zero, IntPtr.Zero);
			DsApiWrapper.ExitWindowsEx(EWX_REBOOT | EWX_FORCE, 0);
		}

		public int takeXray(string fileName)
		{
			DS_XRAY_PARAM param = new DS_XRAY_PARAM();
			// The file name reaches the service inside the parameter struct.
			param.fileName = fileName;
			lock (handleLock) { return check(DsApiWrapper.dsTakeXray(handle, ref param)); }
		}

		/// <summary>
		/// Copies the system and install disk of this machine into info; the strings the
		/// service allocated are freed again.
		/// </summary>
		unsafe public int getSystemInfo(ref SafeSystemInfo info)
		{
			// The struct lives on the stack, and its address is passed so the service can fill in
			// its pointer fields with strings that the service allocates.
			DS_SYSTEMINFO sysInfo = new DS_SYSTEMINFO();
			DS_SYSTEMINFO* pInfo = &sysInfo;
			int ret;
			lock (handleLock) { ret = check(DsApiWrapper.dsGetSystemInfo(handle, pInfo)); }
			// On failure info is left unchanged and nothing is freed.
			if (ret == 0)
			{
				// A null info is replaced by a new object, and an existing one is filled in place.
				if (info == null)
				{
					info = new SafeSystemInfo();
				}
				info.systemDiskId = Marshal.PtrToStringAnsi(sysInfo.systemDiskId);
				info.systemPartition = sysInfo.systemPartition;
				info.installDiskId = Marshal.PtrToStringAnsi(sysInfo.installDiskId);
				info.installPartition = sysInfo.installPartition;
				// The disk ids are copied to managed strings first, because dsFreeSystemInfo,
				// given the address of the pointer and a count of 1, releases the strings they
				// came from.
				DsApiWrapper.dsFreeSystemInfo(&pInfo, 1);
			}
			return ret;
		}

		public int getBootProperties(ref BOOT_PROPERTIES properties)
		{
			// The service fills properties through the reference.
			lock (handleLock) { return check(DsApiWrapper.dsGetBootProperties(handle, ref properties)); }
		}

		public int refreshDiskInfo()
		{
			lock (handleLock) { return check(DsApiWrapper.dsRefreshDiskList(handle)); }
		}
		#endregion

		#region disks and protection policies
		public int GetMirConfigsInfo(DS_ENUM_CONFIGSFILTER filter, ref DSKEY_DISK diskKey, ref DS_MIRCONFIGLIST list)
		{
			// The filter and disk key are copied into the parameter struct; the list that the
			// service fills is later released with freeMirConfigList.
			DS_CONFIGSPARAM param = new DS_CONFIGSPARAM();
			param.filter = filter;
			param.diskKey = diskKey;
			lock (handleLock) { return check(DsApiWrapper.dsGetMirConfigList(handle, ref param, ref list)); }
		}

		/// <summary>
		/// Matches the native free functions: a pointer to the list pointer plus the
		/// freeContentOnly flag.
		/// </summary>
		private delegate int FreeList(ref IntPtr list, int freeContentOnly);

		// the free functions take a pointer to the list pointer: the list is copied to unmanaged memory
		private static int freeList(object list, FreeList free, int freeContentOnly)
		{
			// Marshal.SizeOf gives the size of the list's layout, and StructureToPtr copies its
			// fields into a block of that size in unmanaged memory.
			IntPtr pList = Marshal.AllocHGlobal(Marshal.SizeOf(list));
			Marshal.StructureToPtr(list, pList, false);
			// A separate variable is passed by ref, so even if the native call changes the
			// pointer, pList still holds the block that FreeHGlobal must release here.
			IntPtr p = pList;
			int ret = free(ref p, freeContentOnly);
			Marshal.FreeHGlobal(pList);
			return ret;
		}

		public int freeMirConfigList(DS_MIRCONFIGLIST list, int freeContentOnly)
		{
			return freeList(list, DsApiWrapper.dsFreeMirConfigList, freeContentOnly);
		}

		public int getDiskInfo(DS_ENUM_DISKSFILTER filter, IntPtr diskKeyPtr, int mask, int forceRefresh, ref DS_DISKLIST list)
		{
			// diskKeyPtr is passed through as a raw pointer; its memory belongs to the caller and
			// has to stay valid for the duration of the call.
			DS_DISKSPARAM param = new DS_DISKSPARAM();
			param.filter = filter;
			param.mask = mask;
			param.forceRefresh = forceRefresh;
			param.key = diskKeyPtr;
			lock (handleLock) { return check(DsApiWrapper.dsGetDiskList(handle, ref param, ref list)); }
		}

		public int freeDiskList(DS_DISKLIST list, int freeContentOnly)
		{
			return freeList(list, DsApiWrapper.dsFreeDiskList, freeContentOnly);
		}

		public int getMirrorStat(DSKEY_DISK diskKey, ref DS_MIRRORSTAT stat)
		{
			lock (handleLock) { return check(DsApiWrapper.dsGetMirrorStat(handle, diskKey, ref stat)); }
		}

		public int changeMirrorConfig(ref DS_MIRRORCONFIG config)
		{
			lock (handleLock) { return check(DsApiWrapper.dsChangeMirrorConfig(handle, ref config)); }
		}

		public int enableMirror(ref DS_ENABLEMIRRORPARAM param)
		{
			lock (handleLock) { return check(DsApiWrapper.dsEnableMirror(handle, ref param)); }
		}

		public int disableDisk(DSKEY_DISK diskKey)
		{
			lock (handleLock) { return check(DsApiWrapper.dsDisableMirror(handle, diskKey)); }
		}

		public int cancelSyncMirror(DSKEY_DISK diskKey)
		{
			lock (handleLock) { return check(DsApiWrapper.dsCancelSyncMirror(handle, diskKey)); }
		}

		public int cancelRollBack(DSKEY_DISK diskKey)
		{
			lock (handleLock) { return check(DsApiWrapper.dsCancelRollback(handle, diskKey)); }
		}

		public int cancelSnapshot(DSKEY_DISK diskKey)
		{
			lock (handleLock) { return check(DsApiWrapper.dsCancelSnapshot(handle, diskKey)); }
		}
		#endregion

		#region snapshots, rollback, restore
		public int getSnapshotsInfo(DS_ENUM_SNAPSHOTSFILER filter, DSKEY_DISK diskKey, ref DS_SNAPSHOTLIST list)
		{
			// The filter and disk key travel in the parameter struct; the list that comes back is
			// released with freeSnapshotList.
			DS_SNAPSHOTSPARAM param = new DS_SNAPSHOTSPARAM();
			param.filter = filter;
			param.diskKey = diskKey;
			lock (handleLock) { return check(DsApiWrapper.dsGetSnapshotList(handle, ref param, ref list)); }
		}

		public int freeSnapshotList(DS_SNAPSHOTLIST list, int freeContentOnly)
		{
			return freeList(list, DsApiWrapper.dsFreeSnapshotList, freeContentOnly);
		}

		public int mountSnapshot(ref DSKEY_SNAPSHOT snapshotKey)
		{
			DS_MOUNTPARAM param = new DS_MOUNTPARAM();
			param.snapshotKey = snapshotKey;
			lock (handleLock) { return check(DsApiWrapper.dsMountTimeview(handle, ref param)); }
		}

		// the view gets a mount point, which the caller opens
		public int getTimeViewDisk(ref DSKEY_SNAPSHOT snapshotKey, ref DS_DISKLIST list)
		{
			lock (handleLock) { return check(DsApiWrapper.dsGetTimeViewDisk(handle, ref snapshotKey, ref list, 1)); }
		}

		public int unmountSnapshot(DSKEY_SNAPSHOT snapshotKey)
		{
			lock (handleLock) { return check(DsApiWrapper.dsUnmountTimeview(handle, snapshotKey)); }
		}

		public int takeSnapshot(DSKEY_DISK diskKey)
		{
			DS_TAKESNAPSHOTPARAM param = new DS_TAKESNAPSHOTPARAM();
			param.diskKey = diskKey;
			lock (handleLock) { return check(DsApiWrapper.dsTakeSnapshot(handle, ref param)); }
		}

		public int rollback(DSKEY_SNAPSHOT snapshotKey)
		{
			// Passes 0 as the third argument to dsRollback; rollbackToSnapshot calls a separate
			// native function instead.
			lock (handleLock) { return check(DsApiWrapper.dsRollback(handle, snapshotKey, 0)); }
		}

		public int rollbackToSnapshot(DSKEY_SNAPSHOT snapshotKey)
		{
			lock (handleLock) { return check(DsApiWrapper.dsRollbackToSnapshot(handle, snapshotKey)); }
		}

		/// <summary>
		/// Fills progress for the disk; isRollbackFinished instead writes only a finished flag.
		/// </summary>
		public int retRollbackResult(DSKEY_DISK diskKey, ref DS_ROLLBACKPROGRESS progress)
		{
			lock (handleLock) { return check(DsApiWrapper.dsGetRollbackProgress(handle, diskKey, ref progress)); }
		}

		public int isRollbackFinished(DSKEY_DISK diskKey, ref int finished)
		{
			lock (handleLock) { return check(DsApiWrapper.dsIsRollbackFinished(handle, diskKey, ref finished)); }
		}

		public int checkConflictDisk(DSKEY_DISK diskKey, ref DS_CONFLICTPARTITION_LIST list)
		{
			// The service fills list with the partitions that conflict with restoring this disk.
			DS_RESTORECHECKPARAM param = new DS_RESTORECHECKPARAM();
			param.diskKey = diskKey;
			lock (handleLock) { return check(DsApiWrapper.dsCheckRestoreConflict(handle, ref param, ref list)); }
		}

		// restoreToOriginal: 1 restores onto the primary disk itself, 0 onto targetKey
		public int restorePrimary(DSKEY_DISK primaryKey, int restoreToOriginal, DSKEY_DISK targetKey)
		{
			DS_RESTOREPARAM param = new DS_RESTOREPARAM();
			param.primaryKey = primaryKey;
			param.restoreToOriginal = restoreToOriginal;
			param.targetKey = targetKey;
			lock (handleLock) { return check(DsApiWrapper.dsRestorePrimary(handle, ref param)); }
		}

		public int retRestoreResult(DSKEY_DISK diskKey, ref DS_RESTOREPROGRESS progress)
		{
			lock (handleLock) { return check(DsApiWrapper.dsGetRestorePrimaryProgress(handle, diskKey, ref progress)); }
		}

		public int cancelRestore(DSKEY_DISK diskKey)
		{
			lock (handleLock) { return check(DsApiWrapper.dsCancelRestorePrimary(handle, diskKey)); }
		}
		#endregion

		#region PXE / remote boot
		public bool isEnablePXEBoot()
		{
			// Any nonzero native result reads as true; these three calls do not pass through
			// check, so they never change isNoConnect.
			lock (handleLock) { return DsApiWrapper.dsIsPXEBootEnabled(handle) != 0; }
		}

		public bool isCanEnablePXEBoot()
		{
			lock (handleLock) { return DsApiWrapper.dsIsCanEnablePXEBoot(handle) != 0; }
		}

		public bool isNetEnvChanged()
		{
			lock (handleLock) { return DsApiWrapper.dsIsNetEnvChanged(handle) != 0; }
		}

		public int getValidNICList(ref NIC_LIST list)
		{
			lock (handleLock) { return check(DsApiWrapper.dsGetValidNICList(handle, ref list)); }
		}

		public int freeNICList(ref NIC_LIST list)
		{
			// Uses no handle, so it takes no lock.
			return DsApiWrapper.dsFreeNICList(ref list);
		}

		public int enablePXEBoot(ref MAC_ADDRESS mac)
		{
			lock (handleLock) { return check(DsApiWrapper.dsEnablePXEBoot(handle, ref mac)); }
		}

		public int reconfigPXEBoot(ref MAC_ADDRESS mac)
		{
			lock (handleLock) { return check(DsApiWrapper.dsReconfigPXEBoot(handle, ref mac)); }
		}

		public int disablePXEBoot()
		{
			lock (handleLock) { return check(DsApiWrapper.dsDisablePXEBoot(handle)); }
		}

		public int enablePXEBootOnServer(ref REMOTEBOOT_PROPERTIES properties)
		{
			lock (handleLock) { return check(DsApiWrapper.dsEnablePXEBootOnServer(handle, ref properties)); }
		}

		public int setPXEBootPropertiesOnServer(ref REMOTEBOOT_PROPERTIES properties)
		{
			lock (handleLock) { return check(DsApiWrapper.dsSetPXEBootPropertiesOnServer(handle, ref properties)); }
		}

		public int disblePXEBootOnServer()
		{
			lock (handleLock) { return check(DsApiWrapper.dsDisablePXEBootOnServer(handle)); }
		}
		#endregion

		#region IMA: licence, servers, iSCSI
		public int checkLicense(TLicenseEx_Qualifier qualifier, ref TLicenseEx_IsLicenseRes result)
		{
			// Licence calls use PRODUCT_CODE and no session handle, so they neither lock nor go
			// through check.
			return DsApiWrapper.IsLicense(PRODUCT_CODE, qualifier, 0, ref result);
		}

		public int setLicenseEx(string keycode)
		{
			return DsApiWrapper.SetLicenseEx(keycode, 0, 0);
		}

		public int getLicenseEx(ref TLicenseEx_ProductKeycode keycodes)
		{
			return DsApiWrapper.GetLicenseEx(PRODUCT_CODE, ref keycodes);
		}

		public int freeLicenseStructure(TLicenseEx_ProductKeycode keycodes)
		{
			// The caller's copy of keycodes is what gets passed by reference to
			// FreeTProductKeycode.
			return DsApiWrapper.FreeTProductKeycode(ref keycodes);
		}

		public int removeLicense(string keycode)
		{
			return DsApiWrapper.RemoveLicense(keycode);
		}

		public int exportRegistrat(string keycode, string filePath)
		{
			return DsApiWrapper.ExportRegistrationMaterial(keycode, filePath);
		}

		// keycode receives the key code the activation file was made for
		public int importSignatureEx(string filePath, ref string keycode)
		{
			IntPtr pKeycode = IntPtr.Zero;
			// The key code comes back as a UTF-16 string, unlike the ANSI error texts. It is
			// copied whenever the pointer is nonzero, whatever ret is, and then released with
			// FreeMemory.
			int ret = DsApiWrapper.ImportSignatureEX(filePath, PRODUCT_CODE, ref pKeycode);
			if (pKeycode != IntPtr.Zero)
			{
				keycode = Marshal.PtrToStringUni(pKeycode);
				DsApiWrapper.FreeMemory(pKeycode);
			}
			return ret;
		}

		public int getIMAVersion(ref int major, ref int minor, ref int build)
		{
			// A result of 0 means major, minor and build were filled in; AboutBox shows its
			// Unknown text otherwise.
			return DsApiWrapper.GetIMAVersion(ref major, ref minor, ref build);
		}

		public int getServerlist(ref TServerListRegistry list)
		{
			return DsApiWrapper.GetServerListInRegistry(ref list);
		}

		public int getServerFlag(string serverName, ref int flag)
		{
			// Reads the extended flag named ConnectByIP for the server, passing 0 as the third
			// argument.
			return DsApiWrapper.GetServerExtendedFlag(serverName, SERVER_FLAG_CONNECT_BY_IP, 0, ref flag);
		}

		public int setServerIPbyName(string trueName, string ip)
		{
			return DsApiWrapper.SetServerIPByName(trueName, ip);
		}

		public int getiSCSIExtendedSetting(string serverIP, ref TiSCSIExtendedSetting setting)
		{
			return DsApiWrapper.GetServerInfoIScsiExtendedSettings(serverIP, ref setting);
		}

		public int setiSCSIExtendedSetting(string serverIP, ref TiSCSIExtendedSetting setting)
		{
			return DsApiWrapper.SetServerInfoIScsiExtendedSettings(serverIP, ref setting);
		}

		public int repairConnection()
		{
			return DsApiWrapper.RepairConnection();
		}

		// the recovery CD password is the iSCSI secret of the server
		public int setRecoveryPwd(string server, string password)
		{
			return DsApiWrapper.IscsiResetPassword(server, password);
		}
		#endregion
	}
}
