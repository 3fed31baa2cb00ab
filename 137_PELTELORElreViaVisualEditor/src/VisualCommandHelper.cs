using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>
	/// What the visual editor's commands ask of the frame: whether a visual editor is the active view,
	/// the open editor, its selection and whether the selection can be aligned.
	/// </summary>
	internal abstract class VisualCommandHelper
	{
		/// <summary>The commands show while a visual editor is the active view.</summary>
		public static bool IsVisualEditorCommandVisible(bool bContextMenu)
		{
			return SystemInstances.Engine.Frame != null &&
				(SystemInstances.Engine.Frame.ActiveView is IVisualEditor ||
				SystemInstances.Engine.Frame.ActiveView is ICompoundVisualEditor);
		}

		/// <summary>The visual editor that is the active view, null where there is none.</summary>
		public static VisualEditor CurrentOpenVisualEditorWithinCompoundElementList
		{
			get
			{
				if (SystemInstances.Engine.Frame == null)
					return null;
				return SystemInstances.Engine.Frame.ActiveView as VisualEditor;
			}
		}

		/// <summary>The selection of the open editor.</summary>
		public abstract class SelectionHelper
		{
			public static bool IsAtLeastOneElementSelected
			{
				get
				{
					VisualEditor editor = CurrentOpenVisualEditorWithinCompoundElementList;
					return editor != null && editor.SelectedElements.Length > 0;
				}
			}
		}

		/// <summary>Aligning needs two selected elements at least: the first gives the edge.</summary>
		public abstract class AlignmentHelper
		{
			public static bool Enabled
			{
				get
				{
					VisualEditor editor = CurrentOpenVisualEditorWithinCompoundElementList;
					return editor != null && editor.SelectedElements.Length > 1;
				}
			}
		}
	}
}
