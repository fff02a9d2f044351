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

		public static DsApiCaller g_apiCaller;
		public static LoadingConfig g_config;
        public static string g_tmpLog = "";
        public static string g_uiversion = "";
	}
}
