/*
 * Holds the API caller and configuration that both dialogs read through static fields.
 */
namespace DemoUI
{
	/// <summary>
	/// Summary description for GlobalCaller.
	/// </summary>
	public class GlobalCaller
	{

		public static DsApiCaller g_apiCaller;
		public static LoadingConfig g_config;
		public GlobalCaller()
		{
		}
	}
}
