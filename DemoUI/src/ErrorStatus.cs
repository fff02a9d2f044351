/*
 * Gathers the product's numeric result codes as int constants, so callers compare a returned value
 * against a name instead of a literal. Zero means success, and two families share the table: codes
 * built on 0x6FFC0000, and small decimal codes from 818 to 1541, each with its hex equivalent
 * noted beside it. Several short names in the upper part repeat a value that the decimal block
 * defines again, so one number can carry two names. Because the members are const, each value is
 * copied into any assembly that uses it when that assembly is built, so changing a number here
 * means rebuilding those callers.
 */
namespace DemoUI
{
	/// <summary>
	/// Summary description for ErrorStatus.
	/// </summary>
	public class ErrorStatus
	{
		/// <summary>
		/// Zero is the only success value; every other constant here is nonzero, which matches the
		/// result != 0 tests that EnableProgressBar uses to decide whether a step failed.
		/// </summary>
		public const int DSRET_ERROR_SUCCESS                                 =  0 ;
		/// <summary>
		/// 0x6FFC0000 is 1878786048, below int.MaxValue, so this base and every code built on it
		/// stay positive and compile as plain int constants without an unchecked cast. The codes
		/// that follow add an offset to it; for example, DSRET_DISK_NOT_FOUND is this base plus
		/// 0x10.
		/// </summary>
		public const  int DSTATUS_WARNING_BASE                                =  (0x6FFC0000) ;
		/// <summary>
		/// The RPC and handle codes from here to DSRET_ERROR_RPCCALLERR lie at 0x6FFC8000 to
		/// 0x6FFC8005, 0x8000 above the status codes further down. Their declaration order does not
		/// follow the numbers: RPC_SESSION_TIMEOUT, at 0x8004, comes before INVALID_HANDLE, at
		/// 0x8000.
		/// </summary>
		public const  int DSRET_ERROR_RPC_SESSION_TIMEOUT                     =  (0x6FFC8004) ;
		public const int DSRET_ERROR_INVALID_HANDLE                          =  (0x6FFC8000) ;
		public const int DSRET_ERROR_CLIENTCONTEXT_CREATE_FAILURE            =  (0x6FFC8001) ;
		public const int DSRET_ERROR_HOST_IP_RESOLVE_FAILURE                 =  (0x6FFC8002) ;
		public const int DSRET_ERROR_RPCCALLERR                               =  (0x6FFC8005) ;
		/// <summary>
		/// The disk and partition codes use offsets 0x10 and 0x11, and the primary and mirror
		/// lookup codes below continue at 0x12 to 0x15, so these six run consecutively.
		/// </summary>
		public const int DSRET_DISK_NOT_FOUND                                =  (0x6FFC0010) ;
		public const int DSRET_PARTITION_NOT_FOUND                            =  (0x6FFC0011) ;
		/// <summary>
		/// Offset 0x60, five below DSTATUS_TASK_CANCELED at 0x65, which is defined further down.
		/// </summary>
		public const int DSRET_OTHER_TASK_RUNNING                            =  (0x6FFC0060) ;

		public const int DSTATUS_PRIMARY_NOT_FOUND                           =  (0x6FFC0012) ;
		public const int DSTATUS_MIRROR_NOT_FOUND                            =  (0x6FFC0013) ;
		public const int DSTATUS_PRIMARY_IS_UNAVAILABLE                      =  (0x6FFC0014) ;
		public const int DSTATUS_MIRROR_IS_UNAVAILABLE                       =  (0x6FFC0015) ;
		/// <summary>
		/// The presence and offline codes start again at offset 0x30 and run to 0x32.
		/// </summary>
		public const int DSTATUS_NOT_BOTH_DISKS_PRESENT                      =  (0x6FFC0030) ;
		public const int DSTATUS_PRIMARY_OFFLINE                             =  (0x6FFC0031) ;
		public const int DSTATUS_MIRROR_OFFLINE                              =  (0x6FFC0032) ;




		/// <summary>
		/// The only negative code in the table, so its sign alone separates it from every other
		/// failure; it also differs from the -1 that EnableProgressBar.finish treats as a failed
		/// repair.
		/// </summary>
		public const int SERVICE_CRASH                                       = -7;
		/// <summary>
		/// The names from here to NoNic are short aliases, each repeating the value of an
		/// ERR_ISCMLIB constant below; for example, CONNECTIONFAIL and ERR_ISCMLIB_CONNECT_FAILED
		/// are both 918. A switch cannot list both names of a pair as cases, because C# rejects
		/// duplicate case values.
		/// </summary>
		public const int CONNECTIONFAIL                                      = 918;
		/// <summary>
		/// Same value as ERR_ISCMLIB_INVALID_PARAMETER, 833.
		/// </summary>
		public const int InvalidPara                                         = 833;
		/// <summary>
		/// Equal to ERR_ISCMLIB_LICENSE_EX_IMPORT_SIGNATURE_FAILED, 1536.
		/// </summary>
		public const int InvaldImportfile                                    = 1536; //this is the error code for instal
		/// <summary>
		/// 847 here and for ERR_ISCMLIB_RPC_AUTHERROR; the client variant on the next line is 923,
		/// the value of ERR_ISCMLIB_AUTH_CLIENT_FAILED.
		/// </summary>
		public const int AuthencateFail                                      = 847;
		public const int AuthencateFailClient                                = 923;
		/// <summary>
		/// Shares 1010 with ERR_ISCMLIB_SERVER_NOT_ENOUGH_STORAGE, and the next line shares 1030
		/// with ERR_ISCMLIB_SERVER_BUSY.
		/// </summary>
		public const int ServerNotEnoughSpace                                = 1010;
		public const int ServerBusy                                          = 1030;

		/// <summary>
		/// 830, equal to ERR_ISCMLIB_NULL_SERVER_TRUENAME.
		/// </summary>
		public const int ServerTrueName                                      = 830;
		/// <summary>
		/// The aliases from here down fall inside the license block: 1523 is also
		/// REGSERVER_CANT_REACH, 1525 is REGSERVER_EXIST_KEYCODE, 1524 is REGSERVER_NO_KEYCODE and
		/// 1519 is INVALID_KEYCODE.
		/// </summary>
		public const int ServerUnreachAble                                   = 1523;
		public const int KeycodeConfilction									 = 1525;	
        public const int NotRecordInServer									 = 1524;
		public const int InvaldKey                                           = 1519;
		/// <summary>
		/// 1522, the same number as ERR_ISCMLIB_LICENSE_EX_GEN_DATA_FAILED, so a 1522 result
		/// matches both names.
		/// </summary>
		public const int NoNic                                               = 1522;

		/// <summary>
		/// Built on the 0x6FFC0000 base like the codes above, at offset 0x65, unlike the decimal
		/// codes around it.
		/// </summary>
		public const int DSTATUS_TASK_CANCELED                               = (0x6FFC0065);  


		// ----------------------  ISCSI ALL ERRORS ---------------------------
		public const int ERR_ISCMLIB_BASE = 818;	// 0x00000332
		public const int ERR_ISCMLIB_ADD_PORTAL				= 819;	// 0x00000333
		public const int ERR_ISCMLIB_GET_TARGET_LIST		= 820;	// 0x00000334
		public const int ERR_ISCMLIB_LOGIN_TARGET			= 821;	// 0x00000335
		public const int ERR_ISCMLIB_CANNOT_FIND_TARGET		= 822;	// 0x00000336
		public const int ERR_ISCMLIB_GETPROPERTIES			= 823;	// 0x00000337
		public const int ERR_WWID_NOT_MATCH					= 824;	// 0x00000338
		public const int ERR_NOT_SUPPORT_WWID				= 825;	// 0x00000339
		public const int ERR_WWID_MATCH						= 826;	// 0x0000033A
		public const int ERR_INVLIDVALUE					= 827;	// 0x0000033B
		public const int ERR_SAVE_ISCSI_AUTHINFO			= 828;	// 0x0000033C
		public const int ERR_CANNOT_FIND_DISKID				= 829;	// 0x0000033D
		/// <summary>
		/// 830 here is also ServerTrueName above.
		/// </summary>
		public const int ERR_ISCMLIB_NULL_SERVER_TRUENAME	= 830;	// 0x0000033E
		/// <summary>
		/// Not the same code as ERR_ISCMLIB_INVALID_INITIATOR_NAME, which is 875; the two names
		/// differ only by an underscore, so check which one a comparison uses.
		/// </summary>
		public const int ERR_ISCMLIB_INVALID_INITIATORNAME	= 831;	// 0x0000033F
		public const int ERR_ISCMLIB_MS_INITIATOR_NOT_INSTALLED	= 832;	// 0x00000340
		/// <summary>
		/// 833, shared with InvalidPara.
		/// </summary>
		public const int ERR_ISCMLIB_INVALID_PARAMETER		= 833	;	// 0x00000341
		public const int ERR_ISCMLIB_SERVER_INUSE			= 834	;	// 0x00000342
		public const int ERR_ISCMLIB_SERVER_ALREADY_ADDED	= 835	;	// 0x00000343
		public const int ERR_ISCMLIB_SERVER_COUNT_EXCEED	= 836	;	// 0x00000344
		public const int ERR_ISCMLIB_GETTING_SECRET_FAILED	= 837	;	// 0x00000345
		public const int ERR_ISCMLIB_SAVE_INITIATOR_NAME	= 838	;	// 0x00000346
		public const int ERR_ISCMLIB_GET_INITIATOR_NAME		= 839	;	// 0x00000347
		public const int ERR_ISCMLIB_SERVER_NOT_FOUND		= 840	;	// 0x00000348
		public const int ERR_ISCMLIB_LOAD_SNAPSHOT_INFO		= 841	;	// 0x00000349
		public const int ERR_ISCMLIB_MESSAGE_NOT_FOUND		= 842	;	// 0x0000034A
		public const int ERR_ISCMLIB_NO_SUGGESTION			= 843	;	// 0x0000034B
		public const int ERR_ISCMLIB_GET_SERVER_TYPE_FAILED	= 844	;	// 0x0000034C
		public const int ERR_ISCMLIB_GET_REGISTRY_ISCSIINFO_FAILED		= 845;	// 0x0000034D
		public const int ERR_ISCMLIB_REFRESH_SERVER_LIST_FAILED			= 846;	// 0x0000034E
		/// <summary>
		/// 847, shared with AuthencateFail.
		/// </summary>
		public const int ERR_ISCMLIB_RPC_AUTHERROR					= 847;	// 0x0000034F
		public const int ERR_ISCMLIB_FATAL_ERROR					= 848;	// 0x00000350
		public const int ERR_ISCMLIB_RPC_PROCUNAVAIL				= 849;	// 0x00000351
		public const int ERR_ISCMLIB_BUFFER_TOO_SMALL				= 850;	// 0x00000352
		public const int ERR_ISCMLIB_GET_ISCSI_HBA_FAILED			= 851;	// 0x00000353
		public const int ERR_ISCMLIB_SET_ISCSI_HBA_FAILED			= 852;	// 0x00000354
		public const int ERR_ISCMLIB_GET_ISCSI_HBA_LIST_FAILED		= 853;	// 0x00000355



		/// <summary>
		/// The disk info and serial number codes run from 868 to 871, and the version and iSCSI
		/// config codes continue from 872 to 875.
		/// </summary>
		public const int ERR_ISCMLIB_GET_DISK_INFO_FAILED	= 868;	// 0x00000364
		public const int ERR_SN_NOT_MATCH					= 869;	// 0x00000365
		public const int ERR_NOT_SUPPORT_SN					= 870;	// 0x00000366
		public const int ERR_SN_MATCH						= 871;	// 0x00000367

		public const int ERR_ISCMLIB_GET_SERVER_VERSION_FAILED		= 872;	// 0x00000368
		public const int ERR_ISCMLIB_GET_ISCSI_CONFIG_FAILED		= 873;	// 0x00000369
		public const int ERR_ISCMLIB_SET_ISCSI_CONFIG_FAILED		= 874;	// 0x0000036A
		public const int ERR_ISCMLIB_INVALID_INITIATOR_NAME			= 875;	// 0x0000036B


		/// <summary>
		/// 918 and 923 here are the values that CONNECTIONFAIL and AuthencateFailClient repeat.
		/// </summary>
		public const int ERR_ISCMLIB_CONNECT_FAILED			          = 918;	// 0x00000396
		public const int ERR_ISCMLIB_AUTH_CLIENT_FAILED	         	  = 923;	// 0x0000039B
		public const int ERR_ISCMLIB_AUTH_DOMAIN_CLIENT_FAILED     	  = 924;	// 0x0000039C
		public const int ERR_ISCMLIB_AUTH_RESET_SECRET_FAILED		  = 925;	// 0x0000039D
		public const int ERR_ISCMLIB_AUTH_CLIENT_IPSTOR51_ROOT_FAILED = 926;	// 0x0000039E
		public const int ERR_ISCMLIB_ADDING_CLIENT_FAILED			  = 928;	// 0x000003A0
		public const int ERR_ISCMLIB_ADDING_DOMAIN_CLIENT_FAILED      = 929;	// 0x000003A1

		/// <summary>
		/// These codes are spaced unevenly (938, 948, 958, 968, 973, 974, 978, 998), so they cannot
		/// be treated as one contiguous range.
		/// </summary>
		public const int ERR_ISCMLIB_GET_PROTOCOLIST_LIST_FAILED     = 938;	// 0x000003AA
		public const int ERR_ISCMLIB_RESET_ISCSI_PWD_FAILED          = 948;	// 0x000003B4
		public const int ERR_ISCMLIB_ALLOCATE_DISK					 = 958;	// 0x000003BE
		public const int ERR_ISCMLIB_REGISTER_PROTOCOL_FAILED        = 968;	// 0x000003C8
		public const int ERR_ISCMLIB_GET_CLIENT_DEVICES_FAILED	     = 973;	// 0x000003CD
		public const int ERR_ISCMLIB_DELETE_CLIENT_DEVICE_FAILED	 = 974;	// 0x000003CE
		public const int ERR_ISCMLIB_SET_ISCSI_PROPERTIES_FAILED     = 978;	// 0x000003D2
		public const int ERR_ISCMLIB_REPAIR_CONNECTION_FAILED		 = 998;	// 0x000003E6
		/// <summary>
		/// The application control codes run contiguously from 999 to 1005.
		/// </summary>
		public const int ERR_ISCMLIB_APPCTRL_RUN_FAILED		     	 = 999;	// 0x000003E7	
		public const int ERR_ISCMLIB_APPCTRL_DB_RUN_FAILED		     = 1000;// 0x000003E8
		public const int ERR_ISCMLIB_APPCTRL_CREATE_REG_FILE		 = 1001;// 0x000003E9
		public const int ERR_ISCMLIB_APPCTRL_ADD_REG_UNIT			 = 1002;// 0x000003EA
		public const int ERR_ISCMLIB_APPCTRL_REMOVE_REG_UNIT		 = 1003;// 0x000003EB
		public const int ERR_ISCMLIB_APPCTRL_CLEAN_REG_FILE			 = 1004;// 0x000003EC
		public const int ERR_ISCMLIB_APPCTRL_APP_NOT_FOUND			 = 1005;// 0x000003ED

		/// <summary>
		/// The server condition codes run contiguously from 1008 to 1035, then resume at 1038 and
		/// end at 1040.
		/// </summary>
		public const int ERR_ISCMLIB_SERVER_NO_LICENSE                             =  1008; 
		public const int ERR_ISCMLIB_SERVER_ISCSI_OPTION_NOT_ENABLE                =  1009; 
		public const int ERR_ISCMLIB_SERVER_NOT_ENOUGH_STORAGE                     =  1010; 
		public const int ERR_ISCMLIB_SERVER_CLIENT_ISCSI_NOT_ENABLE                =  1011; 
		public const int ERR_ISCMLIB_SERVER_FC_OPTION_NOT_ENABLE                   =  1012; 
		public const int ERR_ISCMLIB_SERVER_CLIENT_FC_NOT_ENABLE                   =  1013; 
		public const int ERR_ISCMLIB_SERVER_NOT_SUPPORT_FC_ON_ISS                  =  1014; 
		public const int ERR_ISCMLIB_SERVER_NOT_ENOUGH_STORAGE_FOR_SNAPSHOT        =  1015; 
		public const int ERR_ISCMLIB_SERVER_NOT_SUPPORT_DOMAIN_AUTH                =  1016; 
		public const int ERR_ISCMLIB_SERVER_CLIENT_NOT_VDEV_OWNER                  =  1017; 
		public const int ERR_ISCMLIB_SERVER_CLIENT_NOT_VDEV_CREATOR                =  1018; 
		public const int ERR_ISCMLIB_SERVER_CLIENT_INCORRECT_VDEV_PROTOCOL         =  1019; 
		public const int ERR_ISCMLIB_SERVER_CLIENT_NOT_VDEV_WRITEACCESS            =  1020; 
		public const int ERR_ISCMLIB_SERVER_VDEV_NOT_SANRESOURCE                   =  1021; 
		public const int ERR_ISCMLIB_SERVER_VDEV_HAS_TIMEVIEW                      =  1022; 
		public const int ERR_ISCMLIB_SERVER_VDEV_IN_SNAPSHOTGROUP                  =  1023; 
		public const int ERR_ISCMLIB_SERVER_VDEV_HAS_REPLICA                       =  1024; 
		public const int ERR_ISCMLIB_SERVER_VDEV_SNAPSHOTCOPY_INPROGRESS           =  1025; 
		public const int ERR_ISCMLIB_SERVER_VDEV_BACKUP_ENABLED                    =  1026; 
		public const int ERR_ISCMLIB_SERVER_VDEV_TIMEMARK_ENABLED                  =  1027; 
		public const int ERR_ISCMLIB_SERVER_VDEV_TIMEMARKCOPY_INPROGRESS           =  1028; 

		public const int ERR_ISCMLIB_SERVER_NOT_SUPPORT_VERSION					   =  1029;
		public const int ERR_ISCMLIB_SERVER_BUSY								   =  1030;
		public const int ERR_ISCMLIB_SERVER_NO_SNAPSHOT_LICENSE					 = 1031;
		public const int ERR_ISCMLIB_SERVER_EXCEED_CLIENT_QUOTA					 = 1032;
		public const int ERR_ISCMLIB_SERVER_POOL_AUTHORIZE_USER					 = 1033 ;
		public const int ERR_ISCMLIB_SERVER_NO_APPLICATION_POOL					 = 1034 ;
		public const int ERR_ISCMLIB_SERVER_ALLOCATION_ERROR					 = 1035 ;
		public const int ERR_ISCMLIB_SERVER_UNSUPPORT							 = 1038 ;
		public const int ERR_ISCMLIB_SERVER_ISCSI_EXISTING_IQN					 = 1039 ;
		public const int ERR_ISCMLIB_SERVER_EXCEED_MAX_RPC_CONNECTION			 = 1040 ;

		/// <summary>
		/// The license codes form one contiguous block from 1518 to 1541, and six of them carry a
		/// second name among the aliases above: 1519, 1522, 1523, 1524, 1525 and 1536.
		/// </summary>
		public const int ERR_ISCMLIB_LICENSE_EX_INVALID_PRODUCTCODE              = 1518 ;
        public const int ERR_ISCMLIB_LICENSE_EX_INVALID_KEYCODE                  = 1519 ;
        public const int ERR_ISCMLIB_LICENSE_EX_INVALID_SIGNATURE                = 1520 ;
        public const int ERR_ISCMLIB_LICENSE_EX_INVALID_SIGNATURE_FILE           = 1521 ;
        public const int ERR_ISCMLIB_LICENSE_EX_GEN_DATA_FAILED                  = 1522 ;
        public const int ERR_ISCMLIB_LICENSE_EX_REGSERVER_CANT_REACH             = 1523 ;
        public const int ERR_ISCMLIB_LICENSE_EX_REGSERVER_NO_KEYCODE             = 1524 ;
        public const int ERR_ISCMLIB_LICENSE_EX_REGSERVER_EXIST_KEYCODE          = 1525 ;
        public const int ERR_ISCMLIB_LICENSE_EX_SAVE_KEYCODE_FAILED              = 1526 ;
        public const int ERR_ISCMLIB_LICENSE_EX_GET_KEYCODE_FAILED               = 1527 ;
        public const int ERR_ISCMLIB_LICENSE_EX_REMOVE_KEYCODE_FAILED            = 1528 ;
        public const int ERR_ISCMLIB_LICENSE_EX_EXPORT_MATERIAL_FAILED           = 1529 ;
        public const int ERR_ISCMLIB_LICENSE_EX_SAVE_SIGNATURE_FAILED            = 1530 ;
        public const int ERR_ISCMLIB_LICENSE_EX_DEPOT_CREATE_FAILED              = 1531 ;
        public const int ERR_ISCMLIB_LICENSE_EX_DEPOT_OPEN_FAILED                = 1532 ;
        public const int ERR_ISCMLIB_LICENSE_EX_REGSERVER_REG_FAILED             = 1533 ;
        public const int ERR_ISCMLIB_LICENSE_EX_GET_SIGNATURE_FAILED             = 1534 ;
        public const int ERR_ISCMLIB_LICENSE_EX_REGSERVER_INVALID_CONFIG         = 1535 ;
        /// <summary>
        /// 1536, also named InvaldImportfile.
        /// </summary>
        public const int ERR_ISCMLIB_LICENSE_EX_IMPORT_SIGNATURE_FAILED          = 1536 ;
        public const int ERR_ISCMLIB_LICENSE_EX_GET_DATA_FAILED                  = 1537 ;
        public const int ERR_ISCMLIB_LICENSE_EX_GET_SYSINFO_FAILED               = 1538 ;
        public const int ERR_ISCMLIB_LICENSE_EX_PRODUCT_REG_FAILED               = 1539 ;
        //added 3.5 errors
        public const int ERR_ISCMLIB_LICENSE_EX_INVALID_QUALIFIER               = 1540 ;
        /// <summary>
        /// 1541, the highest code in the decimal family.
        /// </summary>
        public const int ERR_ISCMLIB_LICENSE_EX_INVALID_CONNECTIONS             = 1541 ;

		/// <summary>
		/// Every member is const and belongs to the type, so an instance made through this public
		/// constructor holds no state; code reads the values as ErrorStatus.Name.
		/// </summary>
		public ErrorStatus()
		{
			
		}
	
	}
}
