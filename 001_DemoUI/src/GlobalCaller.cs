/*
 * Gives every form one shared set of static references, reached through the class name;
 * EnableProgressBar, for instance, reads its texts through g_config.getRescoureString and makes
 * every disk call through g_apiCaller. The fields are plain public statics with no set order of
 * initialisation, so whatever code assigns one replaces it for every reader, and a reference field
 * not yet assigned reads as null.
 */
using System;

namespace DemoUI
{
	//
	// Define global members for all the classes(forms) to use
	// This class contain all the call to diskSafeEXpress
	//
	public class GlobalCaller
	{
		/// <summary>
		/// Private, so no instance can be created and members are reached only as
		/// GlobalCaller.name.
		/// </summary>
		private GlobalCaller()
		{
		}

		public static DiskSafeInterface g_apiCaller;
		public static Config g_config;
		public static MessageCenter g_message;
		public static LicenseProcess g_license;
		public static ClientConfigRegistryOps g_clientReg;
        public static FormMaind g_uiInstance;
        public static WellCome g_welcome;
        
        /// summary
        /// A class to store the callback handler for each form's callback. As static, all forms
        /// can access the callback.
        /// /summary
        public static InnerCallback callback = new InnerCallback();
        public static string g_tmpLog = "";
        public static string g_uiversion = "";

        //
        // All the Full Version related object
        //
        public static MyProfile g_MyProfile;
        public static Portals g_Portals;
        public static ReplicaServers g_ReplicaServers;
        public static ReplicationWizard g_ReplicateWizard;
        public static ReplicationGroupManagement g_ReplicationGroupManagement;
        public static ReplicaRestore g_ReplicaRestore;
        public static MirrorSchedule g_MirrorSchedule;
	}
}
