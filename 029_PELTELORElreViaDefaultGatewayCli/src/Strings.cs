/*
 * Each property looks up the resource key spelled exactly like its own name, in the culture held
 * by Culture, through one shared ResourceManager. That manager is built on first use from this
 * type's full name and assembly. The manager holds the compiled resources that share that base
 * name.
 */
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.DefaultGatewayClient
{
	/// <summary>
	/// The texts of the gateway client (Strings.resx beside this file).
	/// </summary>
	internal class Strings
	{
		private static ResourceManager s_resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				// Built lazily on first access and cached in s_resourceManager. The base name is
				// this type's full name, so the embedded resources must carry that same name or
				// every lookup fails.
				if (s_resourceManager == null)
					s_resourceManager = new ResourceManager(typeof(Strings).FullName, typeof(Strings).Assembly);
				return s_resourceManager;
			}
		}

		/// <summary>
		/// Stays null unless set; ResourceManager.GetString treats a null culture as the current UI
		/// culture, and setting it switches every getter below at once.
		/// </summary>
		internal static CultureInfo Culture { get; set; }

		internal static string ErrCommunicationErrorByName
		{
			// Every getter follows this pattern: GetString returns null when the key is absent
			// from the resources, so a renamed resx entry turns the matching property null rather
			// than throwing.
			get { return ResourceManager.GetString("ErrCommunicationErrorByName", Culture); }
		}

		internal static string ErrCommunicationErrorByNumber
		{
			get { return ResourceManager.GetString("ErrCommunicationErrorByNumber", Culture); }
		}

		internal static string ErrDeviceConnectionClosed
		{
			get { return ResourceManager.GetString("ErrDeviceConnectionClosed", Culture); }
		}

		internal static string ErrGwClientDllFeatureNotSupported
		{
			get { return ResourceManager.GetString("ErrGwClientDllFeatureNotSupported", Culture); }
		}

		internal static string ErrGwClientDllInvalid
		{
			get { return ResourceManager.GetString("ErrGwClientDllInvalid", Culture); }
		}

		internal static string ErrGwClientDllNotFound
		{
			get { return ResourceManager.GetString("ErrGwClientDllNotFound", Culture); }
		}

		internal static string ErrGwConnectionClosed
		{
			get { return ResourceManager.GetString("ErrGwConnectionClosed", Culture); }
		}

		internal static string ErrGwDriverInvalid
		{
			get { return ResourceManager.GetString("ErrGwDriverInvalid", Culture); }
		}

		internal static string ErrNetFailed
		{
			get { return ResourceManager.GetString("ErrNetFailed", Culture); }
		}

		internal static string ErrNetInvalidPkg
		{
			get { return ResourceManager.GetString("ErrNetInvalidPkg", Culture); }
		}

		internal static string ErrNetMsgSize
		{
			get { return ResourceManager.GetString("ErrNetMsgSize", Culture); }
		}

		internal static string ErrNetNoRoute
		{
			get { return ResourceManager.GetString("ErrNetNoRoute", Culture); }
		}

		internal static string ErrNetNotConnected
		{
			get { return ResourceManager.GetString("ErrNetNotConnected", Culture); }
		}

		internal static string ErrNetProtocolID
		{
			get { return ResourceManager.GetString("ErrNetProtocolID", Culture); }
		}

		internal static string ErrNetTimeout
		{
			get { return ResourceManager.GetString("ErrNetTimeout", Culture); }
		}

		internal static string ErrNumChannels
		{
			get { return ResourceManager.GetString("ErrNumChannels", Culture); }
		}

		internal static string ErrParameterTypeUnknown
		{
			get { return ResourceManager.GetString("ErrParameterTypeUnknown", Culture); }
		}

		/// <summary>
		/// Adding a text means adding a resx entry and a property whose string key matches it
		/// character for character.
		/// </summary>
		internal static string ErrParameterValueMissing
		{
			get { return ResourceManager.GetString("ErrParameterValueMissing", Culture); }
		}
	}
}
