/*
 * Looks up the visual editor's texts in an embedded resource. One resource manager is created on
 * first use and then kept. Each property reads the string stored under its own key, and a culture,
 * where one is set, replaces the thread's UI culture.
 */
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>
	/// The texts of the visual editor and its commands, from PELTELOR.ElreVia.VisualEditor.Strings.resources
	/// (the commands also read them by key through a ResourceManager of this type).
	/// </summary>
	internal class Strings
	{
		/// <summary>
		/// Created on the first access to ResourceManager and reused for every later lookup.
		/// </summary>
		private static ResourceManager s_resourceMan;

		internal static ResourceManager ResourceManager
		{
			get
			{
				// The base name must match the name of the embedded resource, which the assembly
				// of this type holds.
				if (s_resourceMan == null)
					s_resourceMan = new ResourceManager("PELTELOR.ElreVia.VisualEditor.Strings", typeof(Strings).Assembly);
				return s_resourceMan;
			}
		}

		/// <summary>
		/// Null, the default, lets the resource manager use the current UI culture.
		/// </summary>
		internal static CultureInfo Culture { get; set; }

		private static string Get(string stName)
		{
			// A key missing from the resources gives null, not an exception.
			return ResourceManager.GetString(stName, Culture);
		}

		/// <summary>
		/// Each key is identical to its property's name, so a property and its resource entry must
		/// be renamed together.
		/// </summary>
		internal static string ReplaceTraceElementDoneNothing_Text { get { return Get("ReplaceTraceElementDoneNothing_Text"); } }
		internal static string ReplaceTraceElementDone_Text { get { return Get("ReplaceTraceElementDone_Text"); } }
		internal static string ReplaceTraceElementsDone_Text { get { return Get("ReplaceTraceElementsDone_Text"); } }
		internal static string ReplaceTraceElementCommand_Name { get { return Get("ReplaceTraceElementCommand_Name"); } }
		internal static string ReplaceTraceElementCommand_Description { get { return Get("ReplaceTraceElementCommand_Description"); } }
		internal static string ReplaceTraceElementCommand_Tooltip { get { return Get("ReplaceTraceElementCommand_Tooltip"); } }
		internal static string ReplaceAllTraceElementsCommand_Name { get { return Get("ReplaceAllTraceElementsCommand_Name"); } }
		internal static string ReplaceAllTraceElementsCommand_Description { get { return Get("ReplaceAllTraceElementsCommand_Description"); } }
		internal static string ReplaceAllTraceElementsCommand_Tooltip { get { return Get("ReplaceAllTraceElementsCommand_Tooltip"); } }
		internal static string VisualEditorCommandCategory_Text { get { return Get("VisualEditorCommandCategory_Text"); } }
		internal static string VisualEditorCommandCategory_Description { get { return Get("VisualEditorCommandCategory_Description"); } }
		internal static string VisualEditorFactory_Name { get { return Get("VisualEditorFactory_Name"); } }
		internal static string VisualEditorFactory_Description { get { return Get("VisualEditorFactory_Description"); } }
		/// <summary>
		/// These Description texts name steps of the undo history: the move, resize, align, delete,
		/// paste, drop and property change actions.
		/// </summary>
		internal static string MoveElements_Description { get { return Get("MoveElements_Description"); } }
		internal static string ResizeElement_Description { get { return Get("ResizeElement_Description"); } }
		internal static string AlignElements_Description { get { return Get("AlignElements_Description"); } }
		internal static string DeleteElements_Description { get { return Get("DeleteElements_Description"); } }
		internal static string PasteElements_Description { get { return Get("PasteElements_Description"); } }
		internal static string DropElement_Description { get { return Get("DropElement_Description"); } }
		internal static string ChangeProperties_Description { get { return Get("ChangeProperties_Description"); } }
	}
}
