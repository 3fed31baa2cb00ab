/*
 * Exposes the breakpoint texts as static properties that read Strings.resx through one shared
 * ResourceManager. The manager is created lazily on the first property access. Every getter passes
 * Culture, so assigning Culture once switches the language of all later lookups.
 */
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.Breakpoints
{
	/// <summary>
	/// The texts of the breakpoints (Strings.resx beside this file).
	/// </summary>
	internal class Strings
	{
		/// <summary>
		/// Stays null until ResourceManager is first read; after that every getter reuses the same
		/// instance.
		/// </summary>
		private static ResourceManager s_resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (s_resourceManager == null)
					s_resourceManager = new ResourceManager(typeof(Strings).FullName, typeof(Strings).Assembly);
				return s_resourceManager;
			}
		}

		/// <summary>
		/// Null by default, and GetString then uses the thread's current UI culture. The property
		/// is static, so a value set here applies to every thread.
		/// </summary>
		internal static CultureInfo Culture { get; set; }

		internal static string Condition
		{
			// The key is a literal that must equal the resx entry name; a missing entry makes
			// GetString return null rather than throw.
			get { return ResourceManager.GetString("Condition", Culture); }
		}

		internal static string ConditionNotBoolean
		{
			get { return ResourceManager.GetString("ConditionNotBoolean", Culture); }
		}

		/// <summary>
		/// The command texts come in Name and Description pairs with separate keys, so each text is
		/// translated independently.
		/// </summary>
		internal static string DisableBreakpointCommandDescription
		{
			get { return ResourceManager.GetString("DisableBreakpointCommandDescription", Culture); }
		}

		internal static string DisableBreakpointCommandName
		{
			get { return ResourceManager.GetString("DisableBreakpointCommandName", Culture); }
		}

		internal static string EditBreakpointCommandDescription
		{
			get { return ResourceManager.GetString("EditBreakpointCommandDescription", Culture); }
		}

		internal static string EditBreakpointCommandName
		{
			get { return ResourceManager.GetString("EditBreakpointCommandName", Culture); }
		}

		internal static string EnableBreakpointCommandDescription
		{
			get { return ResourceManager.GetString("EnableBreakpointCommandDescription", Culture); }
		}

		internal static string EnableBreakpointCommandName
		{
			get { return ResourceManager.GetString("EnableBreakpointCommandName", Culture); }
		}

		internal static string HitCountCondition
		{
			get { return ResourceManager.GetString("HitCountCondition", Culture); }
		}

		/// <summary>
		/// The filter and title are read separately, so either can be translated without the other.
		/// </summary>
		internal static string LoadSourceLibrary_Filter
		{
			get { return ResourceManager.GetString("LoadSourceLibrary_Filter", Culture); }
		}

		internal static string LoadSourceLibrary_Title
		{
			get { return ResourceManager.GetString("LoadSourceLibrary_Title", Culture); }
		}

		internal static string NoSourceCodeAvailable
		{
			get { return ResourceManager.GetString("NoSourceCodeAvailable", Culture); }
		}

		internal static string PromptLoadSourceForCompiledLibrary
		{
			get { return ResourceManager.GetString("PromptLoadSourceForCompiledLibrary", Culture); }
		}

		internal static string SourceLibraryMismatch
		{
			get { return ResourceManager.GetString("SourceLibraryMismatch", Culture); }
		}
	}
}
