/*
 * Provides the command that edits the background of the visualization in the current visual
 * editor. The background consists of a bitmap id, a color, and two flags that say which of them is
 * used. ExecuteBatch reads the current IBackgroundSettings from the element list and seeds the
 * BackgroundEditor dialog with them. On OK it writes the dialog's four values back and invalidates
 * the editor so the change is drawn. Name and Description are looked up in the Strings resources.
 * Enabled requires an open visual editor, and visibility is decided by VisualCommandHelper.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>
	/// Command for setting the visu background bitmap and color.
	/// </summary>
	[TypeGuid("{DF2EB79B-29DA-4c1c-84AF-CC6D606890CC}")]
	[AssociatedOnlineHelpTopic("core.VisualCommands.VisualCommands.chm::/Background.htm")]
	public class BackgroundBitmapColorCommand : IStandardCommand
	{
		#region Resources
		/// <summary>
		/// Looks up the localized Name and Description by key in the Strings resources.
		/// </summary>
		private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));
		#endregion

		#region Command Codes
		/// <summary>
		/// Two-part batch path, also passed to BatchTooManyArgumentsException when a caller
		/// supplies arguments.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "visual", "backgroundbitmapcolor" };
		#endregion

		#region IConfigurableCommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}


		#endregion
		
		#region ICommand Members

		/// <summary>
		/// The tooltip is the localized name, so both change together.
		/// </summary>
		public string ToolTipText
		{
			get	{ return this.Name; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			return VisualCommandHelper.IsVisualEditorCommandVisible(bContextMenu);
		}


		#endregion

		#region IStandardCommand Members

		public Icon LargeIcon
		{
			get { return this.SmallIcon; }
		}

		public string Description
		{
			get { return _resourceMgr.GetString("VisualBackground_Description"); }
		}

		public string Name
		{
			get { return _resourceMgr.GetString("VisualBackground_Name"); }
		}

		public bool Enabled
		{
			get { return (null != VisualCommandHelper.CurrentOpenVisualEditorWithinCompoundElementList); }
		}
	
		/// <summary>
		/// exec
		/// </summary>
		/// <param name="arguments"></param>
		public void ExecuteBatch(string[] arguments)
		{
			// The command takes no arguments: null throws ArgumentNullException, and any non-empty
			// array throws with an expected count of 0.
			if (arguments == null)
				throw new System.ArgumentNullException("arguments");
			if (0 < arguments.Length)
				throw new Core.Commands.BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			VisualEditor editor = VisualCommandHelper.CurrentOpenVisualEditorWithinCompoundElementList;

			// With no editor open the call does nothing; Enabled tests the same condition.
			if (editor != null)
			{
				IVisualObject visualObject = editor.CurrentVisualObject;
				// The cast is needed because Background is reached through IVisualElemList3; a
				// list that does not implement it throws InvalidCastException.
				IVisualElemList3 elemList = (IVisualElemList3)visualObject.VisualElemList;
			
				IBackgroundSettings settings = elemList.Background;

				// initialize dialog
				using (BackgroundEditor dlgEditor = new BackgroundEditor())
				{
				// The project handle and object guid let the dialog create an image-pool bitmap
				// editor for this particular object.
				dlgEditor.Initialize(visualObject.MetaObject.ProjectHandle, visualObject.MetaObject.ObjectGuid, settings.BackgroundBitmapId, settings.BackgroundColor, settings.UseBackgroundColor, settings.UseBackgroundBitmap);

				if (dlgEditor.ShowDialog(editor) == DialogResult.OK)
				{
					// When GetObjectToModify returns null, the values chosen in the dialog are
					// discarded and the background stays as it was.
					IMetaObject visuMetaObject = editor.GetObjectToModify(); 
					if (visuMetaObject == null)
						return;
					// The element list is fetched again after GetObjectToModify instead of reusing
					// the one read before the dialog, so the writes go to the visual object the
					// editor holds at this point.
					elemList = (IVisualElemList3)editor.CurrentVisualObject.VisualElemList;
					settings = elemList.Background;
					// Reading BackgroundBitmapId makes the dialog accept the edit of its embedded
					// editor, so it is read only here, after OK.
					settings.BackgroundBitmapId = dlgEditor.BackgroundBitmapId;
					settings.BackgroundColor = dlgEditor.BackgroundColor;
					settings.UseBackgroundBitmap = dlgEditor.UseBackgroundBitmap;
					settings.UseBackgroundColor = dlgEditor.UseBackgroundColor;
				
					// Forces a repaint so the new background appears at once.
					editor.Invalidate();
				}
				}
			}
		}

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get
			{
				// Loaded from an embedded resource by full name; LargeIcon returns this same icon.
				return Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualEditor.Resources.BackgroundSelection.ico");
			}
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get { return VisualEditorCommandCategory.Guid; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
		#endregion
	}
}
