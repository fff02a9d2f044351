/*
 * Exposes native entry points to the managed UI as static extern methods. The groups are a disk
 * snapshot, mirror, rollback and remote-boot API in dsksfapi.dll; a server, licensing and iSCSI
 * registration API in LoadIMADll.dll; and Windows and C runtime functions for time, shared memory,
 * privileges, shutdown, help and shell launching. Most dsksfapi calls take the IntPtr session
 * handle that dsConnect writes back, so a connection must exist before they are used. Several
 * calls hand results back as native pointers, and the dsFree... imports take such pointers as
 * arguments. The only managed logic, getIMAPath, reads an install directory from the local-machine
 * registry, builds a library path into the static IMAPath and passes it to setIMAPath.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;

namespace DemoUI
{
    /// <summary>
    /// All members are static, so callers use the type name directly and never need an instance.
    /// </summary>
    public class DsApiWrapper
    {
        /// <summary>
        /// Full library path built by getIMAPath and handed to setIMAPath. Being static, it lives
        /// for the whole process, so a later lookup that throws before reassignment leaves the
        /// previous value in place.
        /// </summary>
        private static string IMAPath;

        #region dsksfapi.dll 
        /// <summary>
        /// On success native code writes a new session handle into handle, and every later
        /// per-session call takes that value. connectPara goes by reference, so native code works
        /// on the caller's struct in place. The int result is a status code, not the handle.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsConnect(ref DsApiStructure.DS_CONNECTPARAM connectPara, ref IntPtr handle);

        /// <summary>
        /// Takes the handle by reference, unlike the per-session calls that pass it by value, so
        /// native code can overwrite the caller's variable.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsDisconnect(ref IntPtr handle);

        /// <summary>
        /// systemInfo is a raw pointer, so the caller needs an unsafe context and memory that
        /// cannot move during the call, such as the address of a local struct, a fixed block or
        /// native memory. The same holds for the other pointer-typed imports such as dsGetEventList
        /// and dsFreeSystemInfo.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        unsafe public static extern int dsGetSystemInfo(IntPtr handle, DsApiStructure.DS_SYSTEMINFO* systemInfo);

        /// <summary>
        /// Like dsDisconnect, receives the handle by reference rather than as a copy.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsFreeHandle(ref IntPtr handle);

        /// <summary>
        /// diskPara carries the query and diskList is written by native code. Both structs must
        /// match the native layouts in DsApiStructure exactly, or fields are read at the wrong
        /// offsets.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsGetDiskList(IntPtr handle, ref DsApiStructure.DS_DISKSPARAM diskPara, ref DsApiStructure.DS_DISKLIST diskList);

        /// <summary>
        /// The disk key is passed by value as a copy. The measured figure comes back through
        /// throughPut, while the return value is only the status.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsTestDiskThroughput(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey, ref int throughPut);

        /// <summary>
        /// The whole mirror setup travels in one struct passed by reference, so every field must be
        /// filled before the call.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsEnableMirror(IntPtr handle, ref DsApiStructure.DS_ENABLEMIRRORPARAM enableMirrorParam);

        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsGetMirConfigList(IntPtr handle, ref DsApiStructure.DS_CONFIGSPARAM configsParam, ref DsApiStructure.DS_MIRCONFIGLIST configList);

        /// <summary>
        /// This and the following one-disk operations name their target with a DSKEY_DISK passed by
        /// value, so native code cannot alter the caller's key.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsSyncMirror(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey);

        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsResumeMirror(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey);

        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsDisableMirror(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey);

        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsCancelSyncMirror(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey);

        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsCancelRollback(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey);

        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsCancelSnapshot(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey);

        /// <summary>
        /// Statistics are written into the caller's DS_MIRRORSTAT. The return value only reports
        /// whether the query worked.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsGetMirrorStat(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey, ref DsApiStructure.DS_MIRRORSTAT mirrorStats);

        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsChangeMirrorConfig(IntPtr handle, ref DsApiStructure.DS_MIRRORCONFIG mirrorConfig);

        /// <summary>
        /// snapshotsParam is read as the query and snapshotList is filled by native code, both by
        /// reference.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsGetSnapshotList(IntPtr handle, ref DsApiStructure.DS_SNAPSHOTSPARAM snapshotsParam, ref DsApiStructure.DS_SNAPSHOTLIST snapshotList);

        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsDeleteSnapshots(IntPtr handle, ref DsApiStructure.DS_SNAPSHOTSPARAM snapshotsParam);

        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsMountTimeview(IntPtr handle, ref DsApiStructure.DS_MOUNTPARAM mountParam);

        /// <summary>
        /// bSetMountPoint is a C-style boolean carried as int: 0 means false and any other value
        /// means true.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsGetTimeViewDisk(IntPtr handle, ref DsApiStructure.DSKEY_SNAPSHOT snapshotKey, ref DsApiStructure.DS_DISKLIST mountDiskList, int bSetMountPoint);

        // int dsCheckRestoreConflict( IntPtr handle, PDS_RESTORECHECKPARAM pRestoreParm, PDS_CONFLICTPARTITION_LIST pList );
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsCheckRestoreConflict(IntPtr handle, ref DsApiStructure.DS_RESTORECHECKPARAM restoreParam, ref DsApiStructure.DS_CONFLICTPARTITION_LIST list);

        /// <summary>
        /// The snapshot key goes by value here, while dsGetTimeViewDisk takes the same key type by
        /// reference.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsUnmountTimeview(IntPtr handle, DsApiStructure.DSKEY_SNAPSHOT snapshotKey);

        /// <summary>
        /// blnForceRollback follows the same int-as-boolean rule: 0 is false, nonzero is true.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsRollback(IntPtr handle, DsApiStructure.DSKEY_SNAPSHOT snapshotKey, int blnForceRollback);

        /// <summary>
        /// The message comes back as a native pointer in errorMsg, so the caller converts it with a
        /// Marshal.PtrToString method. dsFreeErrMessage takes such a pointer by reference.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsFormatErrMessage(IntPtr handle, int errorValue, ref IntPtr errorMsg);

        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsFreeErrMessage(ref IntPtr errorMsg);

        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsRefreshDiskList(IntPtr handle);

        #region <<dsIsServiceRunning>>
        /// <summary>
        ///  Judge if EXE service "RunService" is running, including IDE services or client
        /// </summary>
        /// <returns>
        /// FALSE: service/client is not running
        /// TRUE : service/client is running
        /// </returns>
        #endregion
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool dsIsServiceRunning();

        #region <<dsStartService>>
        /// <summary>
        /// Use our SBUtility to start ide service
        /// </summary>
        /// <returns>
        /// SBUTIL_OK(0): start service succeeds
        /// SBUTIL_START_SERVICE_FAILED(2) : start service failed
        /// </returns>
        #endregion
        [DllImport("dsksfapi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsStartService();

        /// <summary>
        /// Declared with CharSet.Unicode while the earlier ds imports use Auto. On Windows, Auto
        /// already resolves to Unicode. Because these calls take no string parameters, the setting
        /// only affects how the runtime looks up the export name; string fields inside structs
        /// follow each struct's own layout attribute.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsTakeXray(IntPtr handle, ref DsApiStructure.DS_XRAY_PARAM xrayParam);

        //DS_INT dsGetRollbackProgress(DSHANDLE handle, DSKEY_DISK diskKey, PDS_ROLLBACKPROGRESS pro)
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsGetRollbackProgress(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey, ref DsApiStructure.DS_ROLLBACKPROGRESS rollbackProgress);

        //DS_INT dsGetRestorePrimaryProgress (DSHANDLE handle, DSKEY_DISK diskKey, PDS_RESTOREPROGRESS pro);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsGetRestorePrimaryProgress(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey, ref DsApiStructure.DS_RESTOREPROGRESS restoreProgress);
        ////DS_INT dsFreeDiskList(PPDS_DISKLIST ppList,DS_INT freeContentOnly)
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsFreeDiskList(ref IntPtr diskList, int freeContentOnly);

        //DS_INT dsGetEventList(IN DSHANDLE handle, IN PDS_EVENTSPARAM param, OUT PDS_EVENTLIST *ppEventList)
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        unsafe public static extern int dsGetEventList(IntPtr handle, ref DsApiStructure.DS_EVENTSPARAM eventsParam, DsApiStructure.DS_EVENTLIST* eventList);

        // DS_INT dsFreeEventList(IN OUT PPDS_EVENTLIST ppEventList, IN DS_INT freeContentOnly);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        unsafe public static extern int dsFreeEventList(DsApiStructure.DS_EVENTLIST** eventList, int freeContentOnly);

        // DS_INT dsGetNotifications(IN DSHANDLE handle, IN DS_UINT serviceStartTime, IN DS_UINT notificationSN, IN DS_UINT count,
        //OUT PPDS_NOTIFICATION pNotifications);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsGetNotifications(IntPtr handle, UInt32 serviceStartTime, UInt32 notificationSN, UInt32 count, IntPtr pNotifications);

        //DS_INT dsFreeNotifications  ( IN OUT PPDS_NOTIFICATION ppNotifications );
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsFreeNotifications(IntPtr pNotifications);

        //DS_INT dsFreeMirConfigList(IN OUT PPDS_MIRCONFIGLIST ppConfigList, DS_INT freeContentOnly);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsFreeMirConfigList(ref IntPtr MirConfigList, int freeContentOnly);

        //DS_INT dsFreeSnapshotList(IN OUT PPDS_SNAPSHOTLIST ppSnapshotList, IN DS_INT freeContentOnly)
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsFreeSnapshotList(ref IntPtr snapShotList, int freeContentOnly);

        //DS_INT dsFreeMirrorStat(DSHANDLE handle, DSKEY_DISK diskKey, PPDS_MIRRORSTAT ppStat);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsFreeMirrorStat(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey, ref IntPtr MirrorState);

        //DS_INT dsFreeSystemInfo(IN OUT PPDS_SYSTEMINFO pSysInfo, DS_INT freeContentOnly);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public unsafe static extern int dsFreeSystemInfo(DsApiStructure.DS_SYSTEMINFO** pSysInfo, int freeContentOnly);

        // DS_INT dsTakeSnapshot(IN DSHANDLE handle, IN PDS_TAKESNAPSHOTPARAM param);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsTakeSnapshot(IntPtr handle, ref DsApiStructure.DS_TAKESNAPSHOTPARAM takeParam);

        // DS_BOOL dsIsOriginalDiskHasSnapshots(IN DSHANDLE handle, IN DSKEY_DISK diskKey);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsIsOriginalDiskHasSnapshots(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey);

        //DS_INT dsClearOriginalDiskSnapshots(IN DSHANDLE handle, IN DSKEY_DISK diskKey);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsClearOriginalDiskSnapshots(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey);

        //		DS_API DS_INT dsRollbackToSnapshot(IN DSHANDLE handle, IN DSKEY_SNAPSHOT snapshotKey);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsRollbackToSnapshot(IntPtr handle, DsApiStructure.DSKEY_SNAPSHOT snapshotKey);

        // DS_API DS_INT dsIsRollbackFinished(IN DSHANDLE handle, IN DSKEY_DISK diskKey);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsIsRollbackFinished(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey, ref int pFinished);

        // DS_API DS_INT dsRestorePrimary(IN DSHANDLE handle, IN PDS_RESTOREPARAM param);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsRestorePrimary(IntPtr handle, ref DsApiStructure.DS_RESTOREPARAM param);

        //DS_API DS_INT dsCancelRestorePrimary(IN DSHANDLE handle, IN DSKEY_DISK diskKey);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsCancelRestorePrimary(IntPtr handle, DsApiStructure.DSKEY_DISK diskKey);

        //DS_API DS_BOOL dsIsNetEnvChanged(IN DSHANDLE handle);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsIsNetEnvChanged(IntPtr handle);


        //DS_API DS_BOOL dsIsPXEBootEnabled(IN DSHANDLE handle);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsIsPXEBootEnabled(IntPtr handle);

        //DS_API DS_BOOL dsIsRemoteBootMode(IN DSHANDLE handle);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsIsRemoteBootMode(IntPtr handle);

        //DS_API DS_BOOL dsIsCanEnablePXEBoot(IN DSHANDLE handle);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsIsCanEnablePXEBoot(IntPtr handle);

        //DS_API DS_INT dsGetValidNICList(IN DSHANDLE handle, IN OUT PPNIC_LIST ppList);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsGetValidNICList(IntPtr handle, ref DsApiStructure.NIC_LIST pList);

        //DS_API DS_INT dsFreeNICList(IN OUT PPNIC_LIST ppList);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsFreeNICList(ref DsApiStructure.NIC_LIST pList);

        //DS_API DS_INT dsEnablePXEBoot(IN DSHANDLE handle, IN PMAC_ADDRESS pMacAddress);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsEnablePXEBoot(IntPtr handle, ref DsApiStructure.MAC_ADDRESS pMacAddress);

        //DS_API DS_INT dsDisablePXEBoot(IN DSHANDLE handle);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsDisablePXEBoot(IntPtr handle);

        //DS_API DS_INT dsReconfigPXEBoot(IN DSHANDLE handle, IN PMAC_ADDRESS pMacAddress);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsReconfigPXEBoot(IntPtr handle, ref DsApiStructure.MAC_ADDRESS pMacAddress);

        //DS_API DS_INT dsDisablePXEBootOnServer(IN DSHANDLE handle);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsDisablePXEBootOnServer(IntPtr handle);

        //DS_API DS_INT dsEnablePXEBootOnServer(IN DSHANDLE handle, IN PREMOTEBOOT_PROPERTIES pProperties);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsEnablePXEBootOnServer(IntPtr handle, ref DsApiStructure.REMOTEBOOT_PROPERTIES pProperties);

        //DS_API DS_INT dsSetPXEBootPropertiesOnServer(IN DSHANDLE handle, IN PREMOTEBOOT_PROPERTIES pProperties);
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsSetPXEBootPropertiesOnServer(IntPtr handle, ref DsApiStructure.REMOTEBOOT_PROPERTIES pProperties);

        /// <summary>
        /// Fills the caller's BOOT_PROPERTIES by reference, like the PXE setters before it. The
        /// DS_BOOL-style queries above are declared int, so callers should test them for nonzero
        /// instead of comparing to 1.
        /// </summary>
        [DllImport("dsksfapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int dsGetBootProperties(IntPtr handle, ref DsApiStructure.BOOT_PROPERTIES pProperties);
        #endregion dsksfapi.dll

        #region LoadIMADll.dll

        /// <summary>
        /// CharSet.Unicode with LPTStr sends the path as a null-terminated UTF-16 string.
        /// getIMAPath returns 1 when this call returns 1.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int setIMAPath([MarshalAs(UnmanagedType.LPTStr)]string IMAPath);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int initIMALib();
        /// <summary>
        /// The server list is written into the caller's TServerListRegistry. The int return is a
        /// status.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetServerListInRegistry(ref DsApiStructure.TServerListRegistry pServerListRegistry);
        /// <summary>
        /// bIsAdUser is an int flag, 0 or nonzero. domainName and targetName are marshalled as
        /// strings exactly like bridgeName.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int RegisterClientEx([MarshalAs(UnmanagedType.LPTStr)] string bridgeName, int portNumber, ref DsApiStructure.TAuthInfo pAuthInfo, int bIsAdUser, [MarshalAs(UnmanagedType.LPTStr)] string domainName, [MarshalAs(UnmanagedType.LPTStr)] string targetName);
        /// <summary>
        /// pAuthInfo is a raw IntPtr here instead of ref TAuthInfo. The caller supplies the address
        /// itself, for example by allocating native memory with Marshal.AllocHGlobal and copying
        /// the struct into it with Marshal.StructureToPtr, and frees that memory after the call.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int RegisterProtocol([MarshalAs(UnmanagedType.LPTStr)] string bridgeName, int portNumber, int protocol, IntPtr pAuthInfo);
        /// <summary>
        /// pDiskAllocArgs is read and pDiskAllocRes is written, both by reference. Authentication
        /// data again travels as a raw address, as in RegisterProtocol.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int AllocDisk([MarshalAs(UnmanagedType.LPTStr)] string bridgeName, int portNumber, ref DsApiStructure.TDiskAllocArgs pDiskAllocArgs, IntPtr pAuthInfo, ref DsApiStructure.TDiskAllocRes pDiskAllocRes);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int IscsiResetPassword([MarshalAs(UnmanagedType.LPTStr)] string bridgeName, [MarshalAs(UnmanagedType.LPTStr)] string password);
        /// <summary>
        /// The details found for the given address are written into pDiscoveryServerInfo. The
        /// return value is a status.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int DiscoverOneServer([MarshalAs(UnmanagedType.LPTStr)] string IP, ref DsApiStructure.TDiscoveryServerInfo pDiscoveryServerInfo);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int RemoveServer([MarshalAs(UnmanagedType.LPTStr)] string IP);
        /// <summary>
        /// The message arrives as a native pointer in errorMessage rather than as a managed string,
        /// so it must be converted with a Marshal.PtrToString method before use.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetErrMessage(int dwErrCode, ref IntPtr errorMessage);
        /// <summary>
        /// Takes the pointer by value, so after the call the caller's variable still holds the old
        /// address.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int FreeMemory(IntPtr memory);
        /// <summary>
        /// response_blob is a caller-owned buffer whose size in bytes goes in blob_len, so the
        /// caller allocates at least blob_len bytes before the call.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetLicense(int appid, int productid, int version_major, int version_minor, int eval_time, int client_random_number, IntPtr response_blob, int blob_len);
        /// <summary>
        /// hParent is a window handle, for example a form's Handle. The remaining arguments mirror
        /// those of GetLicense except the random number and buffer.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetLicense(IntPtr hParent, int appid, int productid, int version_major, int version_minor, int eval_time);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CheckAuthentication([MarshalAs(UnmanagedType.LPTStr)] string bridgeName, int portNumber, ref DsApiStructure.TAuthInfo pAuthInfo);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int TestConnection([MarshalAs(UnmanagedType.LPTStr)] string bridgeName, int portNumber);
        /// <summary>
        /// The flag's value comes back through flagValue, and defaultValue travels alongside it.
        /// The int return is a status, not the flag.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetServerExtendedFlag([MarshalAs(UnmanagedType.LPTStr)] string bridgeName, [MarshalAs(UnmanagedType.LPTStr)] string flagTag, int defaultValue, ref int flagValue);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetServerExtendedFlag([MarshalAs(UnmanagedType.LPTStr)] string bridgeName, [MarshalAs(UnmanagedType.LPTStr)] string flagTag, int flagValue);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetServerInfoIScsiExtendedSettings([MarshalAs(UnmanagedType.LPTStr)] string bridgeName, ref DsApiStructure.TiSCSIExtendedSetting piSCSISettings);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetServerInfoIScsiExtendedSettings([MarshalAs(UnmanagedType.LPTStr)] string bridgeName, ref DsApiStructure.TiSCSIExtendedSetting piSCSISettings);
        /// <summary>
        /// Each version part is written into its own int, so for version 3.1 build 200 the three
        /// variables would read 3, 1 and 200.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetIMAVersion(ref int major_ver, ref int minor_ver, ref int buildno);
        /// <summary>
        /// qualifier is passed by value as a copy, and the answer is written into resp by
        /// reference.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int IsLicense(int productcode, DsApiStructure.TLicenseEx_Qualifier qualifier, int Reserved, ref DsApiStructure.TLicenseEx_IsLicenseRes resp);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetLicenseEx([MarshalAs(UnmanagedType.LPTStr)] string keycode, uint flag, uint RESERVED);
        /// <summary>
        /// keycodes is filled by native code. FreeTProductKeycode below takes the same
        /// TLicenseEx_ProductKeycode type by reference.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetLicenseEx(int productcode, ref DsApiStructure.TLicenseEx_ProductKeycode keycodes);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int RemoveLicense([MarshalAs(UnmanagedType.LPTStr)] string keycode);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetServerIPByName([MarshalAs(UnmanagedType.LPTStr)] string pTrueName, [MarshalAs(UnmanagedType.LPTStr)] string pIP);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int RepairConnection();
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ExportRegistrationMaterial([MarshalAs(UnmanagedType.LPTStr)] string keycode, [MarshalAs(UnmanagedType.LPTStr)] string filepath);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ImportSignature([MarshalAs(UnmanagedType.LPTStr)] string filepath);
        /// <summary>
        /// The keycode comes back as a native pointer, not a string, and must be read with a
        /// Marshal method.
        /// </summary>
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ImportSignatureEX([MarshalAs(UnmanagedType.LPTStr)] string filepath, uint productID, ref IntPtr keycode);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int FreeTProductKeycode(ref DsApiStructure.TLicenseEx_ProductKeycode pKeycodes);
        [DllImport("LoadIMADll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int finiIMALib();

        #endregion LoadIMADLL.dll

        #region Kernel32.DLL
        /// <summary>
        /// Fills every field of the caller's SYSTEMTIME with the current local date and time. The
        /// struct must match the Win32 layout of eight 16-bit fields.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetLocalTime(ref DsApiStructure.SYSTEMTIME localTime);

        /// <summary>
        /// Passing new IntPtr(-1) (INVALID_HANDLE_VALUE) as hFile backs the mapping with the paging
        /// file. The size is split into two 32-bit halves, so 4 GiB (0x1_0000_0000 bytes) is high 1
        /// and low 0. The function returns IntPtr.Zero on failure. If the named object already
        /// exists, it returns that object's handle and GetLastError reports ERROR_ALREADY_EXISTS
        /// (183).
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr secAttributes, DsApiStructure.myEnumProtect dwProtect, int dwMaximumSizeHigh, int dwMaximumSizeLow, string lpName);

        /// <summary>
        /// Releases a mapping, file or token handle. A view that is already mapped stays valid
        /// until UnmapViewOfFile, even after the mapping handle is closed.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// A byte count of 0 maps from the offset to the end of the mapping. The offset must be a
        /// multiple of the system allocation granularity. IntPtr.Zero signals failure, with details
        /// from GetLastError.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, int dwFileOffsetHigh, int dwFileOffsetLow, int dwNumberOfBytesToMap);

        /// <summary>
        /// CharSet.Auto selects OpenFileMappingW. The function returns IntPtr.Zero when no mapping
        /// of that name exists or access is denied.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr OpenFileMapping(uint wDesiredAccess, bool bInheritHandle, string lpName);

        /// <summary>
        /// Takes the base address that MapViewOfFile returned. Any other address fails.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool UnmapViewOfFile(IntPtr map);

        /// <summary>
        /// With no CharSet the default is Ansi, so this binds to GetModuleFileNameA and the buffer
        /// receives single-byte characters. size counts characters, and IntPtr.Zero as hModule
        /// means the process executable. A return value equal to size means the path was truncated.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern int GetModuleFileName(IntPtr hModule, IntPtr filePath, int size);

        // The error saved by the last import declared with SetLastError, which the runtime keeps
        // from being overwritten between calls.
        public static UInt32 GetLastError()
        {
            // GetLastWin32Error returns an int, and the unchecked cast keeps its bits, so -1 would
            // become 4294967295. It only holds meaningful data after imports declared with
            // SetLastError = true, which the dsksfapi and LoadIMADll imports are not.
            return (UInt32)Marshal.GetLastWin32Error();
        }

        /// <summary>
        /// Returns the low 32 bits and writes the high 32 bits to lpFileSizeHigh. For a 5 GiB file
        /// the values are high 1 and low 0x40000000, recombined as ((long)high &lt;&lt; 32) |
        /// (uint)low, because the low part can look negative as an int.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern int GetFileSize(IntPtr hFile, out int lpFileSizeHigh);

        /// <summary>
        /// Returns the full 64-bit size in one value, avoiding the recombination that GetFileSize
        /// needs.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool GetFileSizeEx(IntPtr hFile, out long lpFileSize);
        #endregion

        #region MSVCRT.DLL
        /// <summary>
        /// The C runtime uses the Cdecl convention, hence the explicit setting. mktime normalizes
        /// out-of-range fields of the caller's struct, so day 32 of January becomes 1 February. It
        /// returns -1 when the time cannot be represented, and TM must match the nine-int struct
        /// tm.
        /// </summary>
        [DllImport("msvcrt.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int mktime(ref DsApiStructure.TM localTime);
        #endregion

        #region Help.DLL
        /// <summary>
        /// The W-suffixed name and the explicit LPWStr make the file path UTF-16 regardless of
        /// CharSet. Without a CallingConvention the platform default, StdCall on x86, applies.
        /// </summary>
        [DllImport("hhctrl.ocx")]
        public static extern int HtmlHelpW(IntPtr caller, [MarshalAs(UnmanagedType.LPWStr)]string file, uint command, IntPtr date);
        #endregion

        #region MSVCRT.DLL
        /// <summary>
        /// Returns a pointer to a struct tm in storage owned by the C runtime, which the next
        /// localtime call overwrites, so copy it out with Marshal.PtrToStructure before calling
        /// again.
        /// </summary>
        [DllImport("msvcrt.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr localtime(ref int localTime);
        #endregion

        #region Advapi32.dll
        /// <summary>
        /// h is typically the pseudo-handle from GetCurrentProcess. acc is the desired access, for
        /// example TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY = 0x20 | 0x8 = 0x28. The token handle
        /// written to phtok must later be released with CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        /// <summary>
        /// No CharSet means Ansi, so this binds to LookupPrivilegeValueA. A null host means the
        /// local system, and the 8-byte LUID fits the long that pluid points to.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        /// <summary>
        /// With len 0, prev and relen can be IntPtr.Zero because no previous state is requested. A
        /// true result does not prove the privilege was granted: GetLastError must be checked for
        /// ERROR_NOT_ALL_ASSIGNED (1300). When disall is true, newst is ignored and all privileges
        /// are disabled.
        /// </summary>
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref DsApiStructure.TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);
        #endregion

        #region User32.dll
        /// <summary>
        /// Shutdown, restart and power-off need the shutdown privilege enabled in the process
        /// token, which the advapi32 calls above can enable. The call only starts the shutdown and
        /// returns at once.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern bool ExitWindowsEx(int flg, int rea);
        #endregion
        /// <summary>
        /// The returned IntPtr is not a real handle: a value greater than 32 means success, and
        /// smaller values are error codes.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ShellExecute(IntPtr handle, [MarshalAs(UnmanagedType.LPTStr)] string lpOperation, [MarshalAs(UnmanagedType.LPTStr)] string lpFile, [MarshalAs(UnmanagedType.LPTStr)] string lpParameters, [MarshalAs(UnmanagedType.LPTStr)] string lpDirectory, int nShowCmd);

        #region Kernel32.DLL
        /// <summary>
        /// Returns a pseudo-handle (-1) for the current process that is valid only inside it and
        /// needs no CloseHandle.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        public static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// The caller must set dwOSVersionInfoSize to Marshal.SizeOf of the struct before the call,
        /// or it fails.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool GetVersionEx(ref DsApiStructure.OSVERSIONINFOEX versionInfo);
        #endregion
        #region GetIMAPath()
        /// <summary>
        /// Returns 1 when setIMAPath accepts the built path and 0 when it returns anything else. If
        /// any registry step throws, it shows a warning box and also returns 1.
        /// </summary>
        public static int getIMAPath()
        {
            // Any failure inside is caught below, including a missing key, because a missing step
            // yields null and the next call on it throws.
            try
            {
                //Read the registry to confirm whether hte App has been installed.
                RegistryKey software = Registry.LocalMachine;
                // The chain walks SOFTWARE, then the vendor key, then IMA and CurrentVersion under
                // HKLM. Each OpenSubKey returns null when a key is missing, so the next step
                // throws NullReferenceException, as does ToString when the Path value is absent. A
                // 32-bit process reads the WOW6432Node view of this branch.
                using (RegistryKey softwareFS = software.OpenSubKey("SOFTWARE"))
                using (RegistryKey FSIMA = softwareFS.OpenSubKey("ZenteTix"))
                using (RegistryKey IMACuVer = FSIMA.OpenSubKey("IMA"))
                using (RegistryKey CuVer = IMACuVer.OpenSubKey("CurrentVersion"))
                    IMAPath = CuVer.GetValue("Path").ToString();
                // Appends the file name with a backslash, so a Path of C:\Dir becomes
                // C:\Dir\ISCMLib.dll. A stored path that already ends in a backslash gets a
                // doubled separator.
                IMAPath += "\\ISCMLib.dll";

                // setIMAPath receives the full library path, not just the directory.
                int flag = setIMAPath(IMAPath);

                // Only an exact 1 counts. Any other value falls through to return 0.
                if (flag == 1)
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                // The caption comes from the global resource lookup. If that lookup itself throws,
                // the exception leaves this method uncaught.
                MessageBox.Show(ex.Message, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // The exception path returns the same 1 as the accepted path, so callers cannot
                // tell the two apart from the return value.
                return 1;
            }
            // Reached only when setIMAPath returned something other than 1.
            return 0;
        }
        #endregion
    }
}
