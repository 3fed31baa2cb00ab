/*
 * Typed accessors over the embedded resource table, each reading the entry named like the property
 * in the current culture, freshly on each access.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace PELTELOR.ElreVia.ScriptDriverSystem
{
	/// <summary>
	/// The texts of the system script driver (Resource1.resx).
	/// </summary>
	static class Resource1
	{
		/// <summary>
		/// The base name must match the embedded resource's manifest name; if it does not, every
		/// lookup throws MissingManifestResourceException.
		/// </summary>
		static readonly ResourceManager STR_Resources = new ResourceManager("PELTELOR.ElreVia.ScriptDriverSystem.Resource1", Assembly.GetExecutingAssembly());

		/// <summary>
		/// The culture is read on each call, so a culture change shows on the next access. A name
		/// missing from the table yields null.
		/// </summary>
		private static string GetResourceString(string i_stResourceName)
		{
			return STR_Resources.GetString(i_stResourceName, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Formatted by ToPromptResult with the rejected answer and its message key.
		/// </summary>
		internal static string CannotUnderstandMessageKey
		{
			get { return GetResourceString("CannotUnderstandMessageKey"); }
		}

		internal static string ChooseDirectoryTitle
		{
			get { return GetResourceString("ChooseDirectoryTitle"); }
		}

		internal static string ChooseNeedsIMessageService4
		{
			get { return GetResourceString("ChooseNeedsIMessageService4"); }
		}

		internal static string ControlZAborts
		{
			get { return GetResourceString("ControlZAborts"); }
		}

		internal static string MessageKeyMessage
		{
			get { return GetResourceString("MessageKeyMessage"); }
		}

		internal static string MultilineAbortable
		{
			get { return GetResourceString("MultilineAbortable"); }
		}

		internal static string MultilineMenu
		{
			get { return GetResourceString("MultilineMenu"); }
		}

		internal static string OpenFileTitle
		{
			get { return GetResourceString("OpenFileTitle"); }
		}

		internal static string PasswordEntry
		{
			get { return GetResourceString("PasswordEntry"); }
		}

		internal static string SaveFileTitle
		{
			get { return GetResourceString("SaveFileTitle"); }
		}

		internal static string ScriptDriverProjectsPluginIsNotInstalled
		{
			get { return GetResourceString("ScriptDriverProjectsPluginIsNotInstalled"); }
		}

		internal static string TextEntry
		{
			get { return GetResourceString("TextEntry"); }
		}

		internal static string UnknownEnumValueX0ForSimplePromptHandling
		{
			get { return GetResourceString("UnknownEnumValueX0ForSimplePromptHandling"); }
		}

		internal static string UserNameEntry
		{
			get { return GetResourceString("UserNameEntry"); }
		}
	}
}
