/*
 * Looks up the editor's localized texts by name from the Strings resources of this assembly. One
 * ResourceManager is created on first use and reused for every later lookup. Each property fetches
 * its text anew in Culture.
 */
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.IECTextEditor
{
	/// <summary>
	/// The texts of the IEC text editor (Strings.resx); also the type key of the
	/// Engine.ResourceManager.GetString lookups of the option pages.
	/// </summary>
	internal class Strings
	{
		private static ResourceManager s_resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				// Created lazily, so the manager is only built when a text or another class first
				// needs it.
				if (s_resourceManager == null)
					s_resourceManager = new ResourceManager("PELTELOR.ElreVia.IECTextEditor.Strings", typeof(Strings).Assembly);
				return s_resourceManager;
			}
		}

		/// <summary>
		/// When Culture is null, ResourceManager uses the current UI culture.
		/// </summary>
		internal static CultureInfo Culture { get; set; }

		private static string Get(string stName)
		{
			// GetString returns null for a name the resources lack.
			return ResourceManager.GetString(stName, Culture);
		}

		internal static string WrongFont { get { return Get("WrongFont"); } }
		internal static string EnumValueRepresentsRawValue { get { return Get("EnumValueRepresentsRawValue"); } }
		internal static string LengthyOpCreatingVarRefs { get { return Get("LengthyOpCreatingVarRefs"); } }
		internal static string LengthyOpReleasingVarRefs { get { return Get("LengthyOpReleasingVarRefs"); } }
		internal static string LengthyOpUnit { get { return Get("LengthyOpUnit"); } }
		internal static string LengthyOpVarRef { get { return Get("LengthyOpVarRef"); } }
		internal static string PrepareValueCaption { get { return Get("PrepareValueCaption"); } }
		internal static string PrepareValueLabel { get { return Get("PrepareValueLabel"); } }
		internal static string OK { get { return Get("OK"); } }
		internal static string Cancel { get { return Get("Cancel"); } }
	}
}
