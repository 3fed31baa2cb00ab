/*
 * Holds the onlinemanager settings section name and key strings; the buffer size path is built as
 * section, backslash, key.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
	internal abstract class OnlineSettingsFormat
	{

		internal static string SECTION					= "onlinemanager";
		internal static string ONLINE_DEVICE			= "OnlineDevice-typeguid";
        internal static string ONLINE_APPL              = "OnlineApplication-typeguid";
        internal static string ONLINE_COM_BUFFER_SIZE_PATH = SECTION + "\\communication-buffer-size";

		protected OnlineSettingsFormat()
		{
		}
	}
}
