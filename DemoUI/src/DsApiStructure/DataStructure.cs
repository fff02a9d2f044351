/*
 * Lays out, for P/Invoke, the records passed to and from a native disk mirror and snapshot
 * service, plus a few Windows and C runtime structures. Structures without a StructLayout
 * attribute still get sequential layout and the Ansi character set by default, so field order here
 * is the native field order and must not be rearranged. Strings either sit inline as fixed-size
 * buffers (ByValTStr) or travel as pointers (LPTStr, or a raw IntPtr where the service owns the
 * text). The list types carry a count and a pointer to contiguous elements, read one element at a
 * time. The enumerations give the numeric codes these fields hold.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace DemoUI.DsApiStructure
{
#region structures
    //BOOT_PROPERTIES
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct BOOT_PROPERTIES
    {
        /// <summary>
        /// Int flag in the native BOOL style: 0 is false and any nonzero value is true. Under
        /// CharSet.Unicode each 260-character buffer below takes 520 bytes inside the struct.
        /// </summary>
        public int isRemoteBoot;

        /// <summary>
        /// SizeConst counts characters including the terminator, so at most 259 characters fit. The
        /// buffer is embedded in the struct rather than pointed to.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string bootDiskId;

        public uint bootPartitionNo;
        public uint bootDiskNo;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string svrName;

        public uint bootTimestamp;

    }
    
    /// <summary>
    /// It uniquely defines a logical disk attached
    /// to the Master service.
    /// </summary>
    public struct DSKEY_DISK
    {
			
        /// <summary>
        /// LPTStr travels as a pointer to a wide string on Windows NT-family systems. When calling
        /// into native code, the marshaler builds that native copy itself.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string diskID;    //WWWID, it is unique in the system

        public int nPartitionNo; //the partition number in drive. Unsafe: in Restore, the value indicates the destination CusMirDiskID.
    }

    /// <summary>
    /// We need at least 3 integers to uniquely define a snapshot
    /// in order. If isGroup is true, then the ownerKey is the
    /// DSKEY_NAME. If isGroup is false, ownerKey is the DSKEY_DISK.
    /// </summary>
    public struct DSKEY_SNAPSHOT
    {
        public int isGroup;

        /// <summary>
        /// The key behind this pointer lives in unmanaged memory that the marshaler does not
        /// handle. The caller allocates it (for example Marshal.AllocHGlobal plus
        /// Marshal.StructureToPtr), keeps it alive for the whole call and frees it afterwards.
        /// </summary>
        public IntPtr ownerKey;   //Pointer to a DSKEY_DISK or DSKEY_NAME structure.

        /// <summary>
        /// Seconds since the Unix epoch in 32 bits. DateTimeOffset.FromUnixTimeSeconds converts it;
        /// for example, 86400 is one day after the epoch.
        /// </summary>
        public int snapshotTime;  //time_t value interpreted as a signed integer.
    }

    public struct DS_CONFIGSPARAM
    {
        public DS_ENUM_CONFIGSFILTER filter;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string groupKey;

        /// <summary>
        /// Embedded by value, not by pointer, so this struct's size includes DSKEY_DISK's string
        /// pointer and int.
        /// </summary>
        public DSKEY_DISK diskKey;
    }

    public struct DS_CONFLICTPARTITION
    {
        public DSKEY_DISK diskKey;

        public int diskNo; //the disk No in the drive.
			
    }

    public struct DS_CONFLICTPARTITION_LIST
    {
        /// <summary>
        /// list points at nCount consecutive DS_CONFLICTPARTITION records. Element i is at list + i
        /// * Marshal.SizeOf(typeof(DS_CONFLICTPARTITION)); with nCount 0 there is nothing to read.
        /// </summary>
        public int nCount;

        public IntPtr list; //array
    }

    public struct DS_CONNECTPARAM
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string clientName;

        public int clientPort;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string szUser;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string szPwd;

    }

    public struct DS_CURPROGRESS
    {
        public DS_ENUM_PROGRESSTYPE progressType;

        /// <summary>
        /// The union carries no tag of its own. progressType, next to it, is the only field here
        /// that tells a reader which overlay of the same bytes applies.
        /// </summary>
        public DS_UNION_PROGRESS progress;
    }

    public struct DS_DISK
    {
        public DSKEY_DISK diskKey;

        public int diskNo;

        public int hasPartitions;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string diskName;

        public int isEnabled;

        public int isSystemDisk;

        public int isIPStorDisk;

        public int isClusterSupported;

        public int isPreviousMirror;

        public UInt32 properties;

        public DS_DISKSPEC diskSpec;

        public DS_DISKSIZE diskSize;

        public DS_DISKPROP diskProp;

        /// <summary>
        /// DS_DISK holds its four sub-structures by value. One element, and so the stride of a
        /// DS_DISKLIST array, is the sum of all of them plus padding.
        /// </summary>
        public DS_SVRPROP svrProp;
    
    }

    public struct DS_DISKIOSTATS
    {
        public UInt32 readBytes;

        public UInt32 writeBytes;

        public UInt32 averReads;  // Average random seeks per second

        public UInt32 averWrites; //Average sequential writes in kilobytes per second

        /// <summary>
        /// The I/O counts are 64-bit, while the byte fields above are 32-bit and reach only
        /// 4,294,967,295.
        /// </summary>
        public UInt64 readIos;

        public UInt64 writeIos;

        public UInt64 otherIos;

    }

    public struct DS_DISKLIST
    {
        public int nCount;

        /// <summary>
        /// Walk it as list + i * Marshal.SizeOf(typeof(DS_DISK)) for i from 0 to nCount - 1.
        /// </summary>
        public IntPtr list;   //pointer to an array of DS_DISK
    }

    public struct DS_DISKPROP
    {
        public int vscSupported;

        public int snapshotEnabled;
		
        public int cacheEnabled;

        public int maxSnapshots;

        public int curSnapshots;

        public int diskType;

        public DS_ENUM_PTCLTYPE ptcl;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string wwwId;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string diskName;
    }

    public struct DS_DISKSIZE
    {
        /// <summary>
        /// Int64 because a 2 TiB disk with 512-byte sectors already has 4,294,967,296 sectors, more
        /// than an int holds. Multiplied by bytesPerSector, it gives the size in bytes.
        /// </summary>
        public Int64 sectors;

        public Int64 unusedSectors;

        public int bytesPerSector;

        public int sectorsPerTrack;
    }

    public struct DS_DISKSPARAM
    {
        public DS_ENUM_DISKSFILTER filter;

        /// <summary>
        /// The DS_ENUM_DMASK values 1 and 2 are separate bits, so DISKPROPERTY | SVRPROPERTY gives
        /// 3, and DS_DMASK_ALL (255) sets every low bit.
        /// </summary>
        public int mask;  //DS_ENUM_DMASK

        public int forceRefresh;

        /// <summary>
        /// Same ownership rule as DSKEY_SNAPSHOT.ownerKey: the caller allocates the DSKEY_DISK in
        /// unmanaged memory, keeps it alive across the call and frees it afterwards.
        /// </summary>
        public IntPtr key;  //pointer to DSKEY_DISK
    }

    public struct DS_DISKSPEC
    {
        public DS_ENUM_VOLUMETYPE volType;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string inquiry;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string location;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string drives;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string label;
    }

    public struct DS_ENABLEMIRRORPARAM
    {
        /// <summary>
        /// Nested by value, so both disk keys and the schedule are copied inline into this
        /// parameter.
        /// </summary>
        public DS_MIRRORCONFIG mirrorConfig;

        public int copyDataByFileSystem;

        public int scanDifference;

        public int partitionAllowed;

        public int initialMicroSync;
    }
    public struct DS_SVRPROP
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string serverName;
    }

    /// <summary>
    /// When a policy takes its backups. dayOfWeek is -1 for every day, otherwise 0 (Sunday) to 6;
    /// startTime is the local time of day in seconds; periodDays is 1 (daily), 7 (weekly), or
    /// 0x7fffffff when there is no schedule.
    /// </summary>
    public struct DS_SCHEDULE
    {
        public DS_ENUM_SCHEDULETYPE scheduleType;

        public int dayOfWeek;

        public int startTime;

        public int periodDays;
    }

    public struct DS_MIRRORCONFIG
    {
        public DSKEY_DISK diskKey;

        public DSKEY_DISK mirrorKey;

        public DS_ENUM_MIRRORMODE mirrorMode;

        public DS_SCHEDULE schedule;

        public int initSyncTime;  //time_t the policy was enabled
    }

    public struct DS_MIRCONFIGLIST
    {
        public int nCount;

        /// <summary>
        /// Stride is Marshal.SizeOf(typeof(DS_MIRRORCONFIG)), which includes two DSKEY_DISK values
        /// and a DS_SCHEDULE.
        /// </summary>
        public IntPtr list;   //pointer to an array of DS_MIRRORCONFIG
    }

    public struct DS_ROLLBACKPROGRESS
    {
        public DS_ENUM_ROLLBACKPROGRESS state;

        public int iReturn;

        public UInt32 totalDone;

        public UInt32 dirtyData;
    }

    // Same layout as DS_ROLLBACKPROGRESS: restore progress is read through either member.
    public struct DS_RESTOREPROGRESS
    {
        public DS_ENUM_RESTOREPROGRESS state;

        public int iReturn;

        public UInt32 totalDone;

        public UInt32 dirtyData;
    }

    public struct DS_SNAPSHOTPROGRESS
    {
        public DS_ENUM_TAKESNAPSHOT state;

        public int iReturn;

        public UInt32 totalDone;

        public UInt32 dirtyData;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct DS_UNION_PROGRESS
    {
        /// <summary>
        /// All three members start at offset 0, and each is four 4-byte fields. The union is
        /// therefore 16 bytes, and writing one member overwrites the others. The first int reads as
        /// a different enum depending on the member used.
        /// </summary>
        [FieldOffset(0)]
        public DS_RESTOREPROGRESS restoreProgress;

        [FieldOffset(0)]
        public DS_ROLLBACKPROGRESS rollbackProgress;

        [FieldOffset(0)]
        public DS_SNAPSHOTPROGRESS snapshotProgress;
    }

    public struct DS_MIRRORSTAT
    {
        public DS_ENUM_MIRRORSTATE state;

        public DS_ENUM_MIRRORERR err;

        public UInt32 totalDone;

        public UInt32 dirtyData;

        public int lastSync;           //time_t of the last finished backup

        public int lastScheduledSync;  //time_t of the last scheduled backup

        public DS_CURPROGRESS curProgress;
    }

    public struct DS_SNAPSHOT
    {
        /// <summary>
        /// Its ownerKey is still a raw pointer, so copying a DS_SNAPSHOT out of a list copies only
        /// the address, not the key it points at.
        /// </summary>
        public DSKEY_SNAPSHOT snapshotKey;

        public IntPtr timeview;  //non-zero while the snapshot is mounted as a view
    }

    public struct DS_SNAPSHOTLIST
    {
        public int nCount;

        public IntPtr list;   //pointer to an array of DS_SNAPSHOT
    }

    public struct DS_SNAPSHOTSPARAM
    {
        public DS_ENUM_SNAPSHOTSFILER filter;

        public DSKEY_DISK diskKey;
    }

    public struct DS_MOUNTPARAM
    {
        /// <summary>
        /// The ownerKey pointer inside this key must stay valid for the whole call that receives
        /// the parameter.
        /// </summary>
        public DSKEY_SNAPSHOT snapshotKey;
    }

    public struct DS_RESTORECHECKPARAM
    {
        public DSKEY_DISK diskKey;
    }

    public struct DS_TAKESNAPSHOTPARAM
    {
        public DSKEY_DISK diskKey;
    }

    public struct DS_RESTOREPARAM
    {
        public DSKEY_DISK primaryKey;

        public int restoreToOriginal;  //1: to the original disk, 0: to targetKey

        public DSKEY_DISK targetKey;
    }

    public struct DS_XRAY_PARAM
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string fileName;
    }

    // Filled by the service; the strings are freed by dsFreeSystemInfo.
    public struct DS_SYSTEMINFO
    {
        /// <summary>
        /// Raw pointers, so the marshaler neither copies nor frees the service's strings. They have
        /// to be turned into managed strings with a Marshal.PtrToString call before
        /// dsFreeSystemInfo releases them.
        /// </summary>
        public IntPtr systemDiskId;

        public int systemPartition;

        public IntPtr installDiskId;

        public int installPartition;
    }

    /// <summary>
    /// Holds copies already converted to strings, so it stays usable after the native DS_SYSTEMINFO
    /// is released. Being a class, a variable of it can be null.
    /// </summary>
    public class SafeSystemInfo
    {
        public string systemDiskId;

        public int systemPartition;

        public string installDiskId;

        public int installPartition;
    }

    public struct GENERAL_INSTANCE_SECTION
    {
        public int processId;
    }

    public struct DS_EVENTSPARAM
    {
        public DS_ENUM_EVENTSFILTER filter;

        public DS_ENUM_EVENTTYPE eventType;
    }

    public struct DS_EVENT
    {
        public DS_ENUM_EVENTTYPE eventType;

        public DS_ENUM_EVENTCATEGORY category;

        public DS_ENUM_EVENTOWNER owner;

        public int eventTime;  //time_t

        /// <summary>
        /// Copying a DS_EVENT out of the list copies only this address. The text itself has to be
        /// read through the pointer with a Marshal.PtrToString call.
        /// </summary>
        public IntPtr description;  //null-terminated string
    }

    public struct DS_EVENTLIST
    {
        public int nCount;

        public IntPtr list;   //pointer to an array of DS_EVENT
    }

    public struct MAC_ADDRESS
    {
        /// <summary>
        /// Six bytes stored inside the struct, not behind a pointer. NIC_INFO and
        /// REMOTEBOOT_PROPERTIES embed it, so they carry the address inline.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] mac;
    }

    public struct NIC_INFO
    {
        public MAC_ADDRESS address;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string description;
    }

    public struct NIC_LIST
    {
        public int count;

        /// <summary>
        /// Element i is at nics + i * Marshal.SizeOf(typeof(NIC_INFO)), for i below count.
        /// </summary>
        public IntPtr nics;   //pointer to an array of NIC_INFO
    }

    public struct REMOTEBOOT_PROPERTIES
    {
        public MAC_ADDRESS address;

        public UInt32 bootVid;

        public int bootType;

        public int osType;

        public int timestamp;

        public int useStaticIP;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string ipAddress;
    }

    public class DisablePxePro
    {
        /// <summary>
        /// Being a class, this is a reference type: a variable of it can be null and is shared, not
        /// copied, on assignment.
        /// </summary>
        public DSKEY_DISK remoteBootDiskey;
    }

    public struct ISServerInfo
    {
        /// <summary>
        /// With no CharSet attribute the struct uses Ansi, so each 64-character ByValTStr is 64
        /// bytes and the whole record is 128 bytes. Each field holds at most 63 characters plus the
        /// terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string name;      //the address the client uses

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string trueName;  //the server's host name
    }

    public struct TServerListRegistry
    {
        public int count;

        /// <summary>
        /// 16 * 128 matches sixteen 128-byte ISServerInfo records back to back. Record i starts at
        /// byte offset i * 128; for example, the third starts at 256.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16 * 128)]
        public byte[] serverEntries;  //up to 16 ISServerInfo records
    }

    public struct TiSCSIExtendedSetting
    {
        /// <summary>
        /// Inline 64-byte Ansi buffer, so at most 63 characters of portal address fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string rPortalAddress;

        public int rPortalPort;
    }

    public struct TLicenseEx_IsLicenseRes
    {
        public UInt32 result;

        public int daysLeft;
    }

    public struct TLicenseEx_ProductKeycode
    {
        public int count;

        /// <summary>
        /// Read entry i with Marshal.ReadIntPtr(keycodes, i * IntPtr.Size), then
        /// Marshal.PtrToStringUni. In a 64-bit process, entry 2 is at offset 16.
        /// </summary>
        public IntPtr keycodes;  //pointer to an array of UTF-16 string pointers
    }

    public struct TAuthInfo
    {
        /// <summary>
        /// Under the default Ansi charset, each buffer is 64 bytes inline, so user name and
        /// password are limited to 63 characters each.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string userName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string password;
    }

    public struct TDiskAllocArgs
    {
        public Int64 sizeMB;
    }

    public struct TDiskAllocRes
    {
        public UInt32 vid;
    }

    public struct TDiscoveryServerInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string hostName;
    }

    /// <summary>
    /// Windows SYSTEMTIME: eight 16-bit fields, 16 bytes in all. wMonth runs from 1 to 12, and
    /// wDayOfWeek runs from 0 (Sunday) to 6.
    /// </summary>
    public struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }

    /// <summary>
    /// C runtime struct tm. tm_mon runs from 0 to 11 and tm_year counts from 1900, so a year Y is
    /// stored as Y - 1900. tm_wday is 0 for Sunday.
    /// </summary>
    public struct TM
    {
        public int tm_sec;
        public int tm_min;
        public int tm_hour;
        public int tm_mday;
        public int tm_mon;
        public int tm_year;
        public int tm_wday;
        public int tm_yday;
        public int tm_isdst;
    }

    /// <summary>
    /// Pack = 1 keeps the layout at 16 bytes (4 + 8 + 4). Default packing would move the 8-byte
    /// Luid to offset 8 and give 24 bytes, which no longer lines up with a native TOKEN_PRIVILEGES
    /// holding one LUID_AND_ATTRIBUTES entry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TokPriv1Luid
    {
        public int Count;
        public long Luid;
        public int Attr;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct OSVERSIONINFOEX
    {
        /// <summary>
        /// Must be set to Marshal.SizeOf(typeof(OSVERSIONINFOEX)) before the struct is passed to
        /// Windows. With the Unicode charset, szCSDVersion takes 256 bytes and the whole struct is
        /// 284.
        /// </summary>
        public int dwOSVersionInfoSize;
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public short wServicePackMajor;
        public short wServicePackMinor;
        public short wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }
#endregion //structures

#region enumeration
    /// <summary>
    /// Plain codes, not bit flags: 3 equals DS_MFILTER_DISK | DS_MFILTER_GROUPDISK numerically, so
    /// OR-ing two filters yields a different filter.
    /// </summary>
    public enum DS_ENUM_CONFIGSFILTER
    {
        DS_MFILTER_DISK = 1,
        DS_MFILTER_GROUPDISK = 2,
        DS_MFILTER_GROUP = 3,
        DS_MFILTER_ALLDISKS = 4,
        DS_MFILTER_ALLGROUPS = 255
    }

    /// <summary>
    /// Also consecutive codes from 1 to 8 plus 255. One value is passed at a time, since OR-ing
    /// would collide with another code, for example 1 | 2 = 3.
    /// </summary>
    public enum DS_ENUM_DISKSFILTER
    {
        DS_DFILTER_ELIGIBLE = 1,
        DS_DFILTER_ENABLED = 2,
        DS_DFILTER_IPSTORALL = 3,
        DS_DFILTER_IPSTORSERVER = 4,
        DS_DFILTER_ELIGIBLEMIRSNOPART = 5,
        DS_DFILTER_ELIGIBLEMIRSPART = 6,
        DS_DFILTER_ELIGIBLERSTS = 7,
        DS_DFILTER_ONEKEY = 8,
        DS_DFILTER_ALL = 255
    }

    public enum DS_ENUM_DMASK
    {
        DS_DMASK_NONE = 0,
        DS_DMASK_DISKPROPERTY = 1,
        DS_DMASK_SVRPROPERTY = 2,
        DS_DMASK_ALL = 255
    }

    public enum DS_ENUM_EVENTCATEGORY
    {
        DS_ECATEGORY_SYSTEM = 1,
        DS_ECATEGORY_USER = 2
    }

    public enum DS_ENUM_EVENTOWNER
    {
        DS_EOWNER_DISK = 1,
        DS_EOWNER_GROUP = 2,
        DS_EOWNER_DRIVER = 3,
        DS_EOWNER_SERVICE = 4
    }

    /// <summary>
    /// Each named filter is a distinct bit, so an OR of them stays unambiguous; for example, DISK |
    /// DISKKEY gives 5. ALL (255) covers every defined bit.
    /// </summary>
    public enum DS_ENUM_EVENTSFILTER
    {
        DS_EFILTER_DISK = 1,
        DS_EFILTER_GROUP = 2,
        DS_EFILTER_DISKKEY = 4,
        DS_EFILTER_GROUPKEY = 8,
        DS_EFILTER_EVENTKEY = 16,
        DS_EFILTER_ALL = 255
    }

    /// <summary>
    /// Distinct bits as well: ERROR | WARNING gives 3, and DS_EVENT_ALL (255) includes INFO.
    /// </summary>
    public enum DS_ENUM_EVENTTYPE
    {
        DS_EVENT_ERROR = 1,
        DS_EVENT_WARNING = 2,
        DS_EVENT_INFO = 4,
        DS_EVENT_ALL = 255
    }

    public enum DS_ENUM_MIRRORERR
    {
        DS_MERR_NONE = 0,
        DS_MERR_IOTHROTTLE = 1,
        DS_MERR_ZEROIMPACT = 2,
        DS_MERR_MIR_SLOW = 3,
        DS_MERR_PRI_MIR_NOTFOUND = 4,
        DS_MERR_PRI_NOTFOUND = 5,
        DS_MERR_MIR_NOTFOUND = 6,
        DS_MERR_PRI_DISKERR = 7,
        DS_MERR_MIR_DISKERR = 8,
        DS_MERR_INVALID_POLICY = 9
    }

    public enum DS_ENUM_MIRRORMODE
    {
        DS_MMODE_CONTINUOUS = 1,
        DS_MMODE_PERIODIC = 2
    }

    /// <summary>
    /// Consecutive codes from 0 to 15, read from DS_MIRRORSTAT.state. A value outside this range
    /// casts without error but matches no member.
    /// </summary>
    public enum DS_ENUM_MIRRORSTATE
    {
        DS_MSTATE_INITIALIZING = 0,
        DS_MSTATE_WAITINITSYNC = 1,
        DS_MSTATE_WAITNEXTSYNC = 2,
        DS_MSTATE_MIRINSYNC = 3,
        DS_MSTATE_MIROUTSYNC = 4,
        DS_MSTATE_SUSPENDED = 5,
        DS_MSTATE_STOPPED = 6,
        DS_MSTATE_SWAPPED = 7,
        DS_MSTATE_SYNCING = 8,
        DS_MSTATE_RESTORING = 9,
        DS_MSTATE_VERIFYING = 10,
        DS_MSTATE_ROLLBACKING = 11,
        DS_MSTATE_SNAPSHOTING = 12,
        DS_MSTATE_GROUPEMPTY = 13,
        DS_MSTATE_OWNEDBYPARTNER = 14,
        DS_MSTATE_IDLE = 15
    }

    public enum DS_ENUM_POSTRESTOREACTION
    {
        DS_PRACTION_STOP = 1,
        DS_PRACTION_START = 2
    }

    public enum DS_ENUM_PRECONDITION
    {
        DS_PSTATE_NONE = 0,
        DS_PSTATE_INSYNC = 1
    }

    public enum DS_ENUM_PROGRESSTYPE
    {
        DS_PROGRESS_VERIFY = 1,
        DS_PROGRESS_RESTORE = 2,
        DS_PROGRESS_ROLLBACK = 3,
        DS_PROGRESS_SNAPSHOT = 4
    }

    public enum DS_ENUM_PTCLTYPE
    {
        DS_PTCL_NONE = 0,
        DS_PTCL_SANIP = 1,
        DS_PTCL_FIBRECHANNEL = 2,
        DS_PTCL_ISCSI = 3
    }

    public enum DS_ENUM_RESTOREPROGRESS
    {
        DS_RESTORE_NONE = 0,
        DS_RESTORE_INPROGRESS = 1,
        DS_RESTORE_FINISHED = 2,
        DS_RESTORE_ERREXIT = 3,
        DS_RESTORE_INITIALIZE = 4
    }

    public enum DS_ENUM_ROLLBACKPROGRESS
    {
        DS_ROLL_NONE = 0,
        DS_ROLL_ROLLBACK = 1,
        DS_ROLL_RESTORE = 2,
        DS_ROLL_FINISHED = 3,
        DS_ROLL_ERREXIT = 4,
        DS_ROLL_RESTORE_INITIALIZE = 5
    }

    public enum DS_ENUM_SCHEDULETYPE
    {
        DS_SCHEDULE_EXACT_ONCE = 1,
        DS_SCHEDULE_EXACT_DAYS = 2,
        DS_SCHEDULE_PERIOD = 3
    }

    public enum DS_ENUM_SNAPSHOTSFILER
    {
        DS_SFILTER_DISK = 1,
        DS_SFILTER_GROUP = 2,
        DS_SFILTER_DSNAPSHOTKEY = 3,
        DS_SFILTER_GSNAPSHOTKEY = 4
    }
    public enum DS_ENUM_TAKESNAPSHOT
    {
        DS_SNAPSHOT_NONE = 0,
        DS_SNAPSHOT_SYNCDATA = 1,
        DS_SNAPSHOT_TAKESNAPSHOT = 2
    }

    public enum DS_ENUM_VOLUMETYPE
    {
        DS_VOLTYPE_DISK = 1,
        DS_VOLTYPE_PARTITION = 2
    }

    /// <summary>
    /// Only success is named. Any other result still casts to this enum, and ToString then prints
    /// the bare number.
    /// </summary>
    public enum tagDs_Error
    {
        DSERR_SUCCESS = 0
    }

    public enum TLicenseEx_Qualifier
    {
        License_Unsupported = 0,
        License_Desktop = 1,
        License_Server = 2
    }

    /// <summary>
    /// The values match the Windows PAGE_* memory protection constants, so they can be passed to
    /// the Win32 memory functions unchanged.
    /// </summary>
    public enum myEnumProtect
    {
        PAGE_READONLY = 0x02,
        PAGE_READWRITE = 0x04
    }
#endregion //enumeration
}
