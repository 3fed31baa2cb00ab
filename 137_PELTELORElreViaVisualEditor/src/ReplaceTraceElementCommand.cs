/*
 * Replaces trace elements only in the visualization open in the current visual editor. IsVisible
 * shows the command only when three things hold. The editor command must be visible, the active
 * profile's repository must list an element identified as "Trace" of type VisuFbElemRuntimeTrace,
 * and the open visualization must hold an element named "Trace" of type VisuFbElemTrace.
 * ExecuteBatch saves the editor and asks the trace converter for one undoable action over the
 * object's element list. It hands that action to DoReplacements, which applies it and reports the
 * count.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>
	/// A command to replace a single trace element.
	/// </summary>
	[TypeGuid("{3AC8548F-0329-415B-A538-F3AE25496EBF}")]
	public class ReplaceTraceElementCommand : AbstractReplaceTraceElementCommand, IStandardCommand
	{
		/// <summary>
		/// Batch command path returned by BatchCommand.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "visual", "replacetraceelement" };

		#region IVisibleCommand Members

		/// <summary>
		/// Visible iff a visual editor is open and the visu profile defines the the trace element.
		/// </summary>
		/// <param name="bContextMenu"></param>
		/// <returns></returns>
		public bool IsVisible(bool bContextMenu)
		{
			// Each stage runs only while the previous ones passed, so the first failing stage
			// decides a false result.
			bool fVisible = true;
			if (fVisible)
				fVisible = VisualCommandHelper.IsVisualEditorCommandVisible(bContextMenu);

			if (fVisible)
			{
				// Reset to false so that an active profile that is not an IVisualizationProfile2
				// hides the command.
				fVisible = false;
				IVisualizationProfile2 profile2 = VisualElem.Common.VisualProfileManager.ActiveProfile as IVisualizationProfile2;
				if (null != profile2)
				{
					IRepositoryProfile repProfile = profile2.RepositoryProfile;
					IRepositoryContent2 content = repProfile.Content;
					IVisualElementIdentification[] identifications = content.Elements;
					bool fFound = false;
					int i = 0;
					// A null element array leaves fFound false and hides the command.
					if (null != identifications)
					{
						// Stops at the first match. All three tests ignore case, and the library
						// only has to start with "VisuElemTrace,".
						for (; (!fFound) && (i<identifications.Length) ; i++)
						{
							fFound = ("VisuFbElemRuntimeTrace".Equals(identifications[i].TypeName, StringComparison.OrdinalIgnoreCase)
								&& "Trace".Equals(identifications[i].Name, StringComparison.OrdinalIgnoreCase)
								&& (identifications[i].InstallationLibrary.StartsWith("VisuElemTrace,", StringComparison.OrdinalIgnoreCase)));
						}
					}
					fVisible = fFound;
				}
			}

			if (fVisible)
			{
				//are there any trace elements?!
				VisualEditor editor = VisualCommandHelper.CurrentOpenVisualEditorWithinCompoundElementList;
				// With no editor, fVisible stays true from the profile check.
				if ( null != editor )
				{
					IMetaObject currentVisualization = editor.GetObjectToRead();
					IVisualObject visualObject = (IVisualObject)currentVisualization.Object;
					// The flat list is created by component guid and initialized from the element
					// list, then scanned by index up to Count.
					IFlatVisualElementList flatList = (IFlatVisualElementList)Core.Components.ComponentManager.Singleton.CreateInstance(Guids.FlatVisualElemList);
					flatList.Initialize(visualObject.VisualElemList);
					int i = 0;
					int nCount = flatList.Count;
					bool fFound = false;
					// The index advances only on a mismatch, so the loop ends at the first match.
					// These comparisons are case-sensitive, unlike the profile check.
					while ( (true != fFound) && (i<nCount) )
					{
						IVisualElem currentElem = flatList[i];
						if ("Trace".Equals(currentElem.ElementName) 
							&& ("VisuFbElemTrace".Equals(currentElem.TypeName)))
						{
							fFound = true;
						}
						else
						{
							i++;
						}
					}
					fVisible = fFound;
				}
			}

			return fVisible;
		}

		#endregion
	
		#region IStandardCommand Members

		/// <summary>
		/// Name.
		/// </summary>
		public string Name
		{
			get { return Strings.ReplaceTraceElementCommand_Name; }
		}

		/// <summary>
		/// Description.
		/// </summary>
		public string Description
		{
			get { return Strings.ReplaceTraceElementCommand_Description; }
		}

		/// <summary>
		/// Tooltip.
		/// </summary>
		public string ToolTipText
		{
			get { return Strings.ReplaceTraceElementCommand_Tooltip; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		/// <summary>
		/// The open visual editor is saved before the replacement operation is executed.
		/// </summary>
		/// <param name="arguments"></param>
		public void ExecuteBatch(string[] arguments)
		{
			VisualEditor editor = VisualCommandHelper.CurrentOpenVisualEditorWithinCompoundElementList;
			if (null == editor)
				return;
			// Saved first, as in the all-elements command, before the object is read back.
			editor.Save(true);

			// Read access is enough here; the changes are applied as undoable actions through the
			// editor.
			IMetaObject metaObject = editor.GetObjectToRead();
			IVisualObject visualObject = (IVisualObject)metaObject.Object;

			IElementConverter converter = this.TraceElementConverter;
			IUndoableAction replaceAction = converter.ReplaceElements(metaObject, visualObject.VisualElemList);
			IUndoableAction[] undoables = null;
			// A null action leaves the array null, so DoReplacements applies nothing and reports
			// that nothing was replaced.
			if (null != replaceAction)
				undoables = new IUndoableAction[]{replaceAction};
			this.DoReplacements(undoables, editor);
		}

		#endregion
	}
}
