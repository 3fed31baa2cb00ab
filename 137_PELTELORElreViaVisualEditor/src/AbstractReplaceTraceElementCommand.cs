using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>
	/// Basic implementation for all ReplaceTraceElement commands.
	/// </summary>
	public abstract class AbstractReplaceTraceElementCommand
	{
		#region IConfigurableCommand Members

		/// <summary>
		/// Create batch arguments. Currently, there are no options, these commands have no options.
		/// </summary>
		/// <returns>Empty string array</returns>
		public string[] CreateBatchArguments()
		{
			// These commands take no options, so the batch argument list is always empty.
			return new string[0];
		}

		#endregion

		#region ICommand Members

		/// <summary>
		/// Does nothing.
		/// </summary>
		public void AddedToUI()
		{
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
		public void RemovedFromUI()
		{
		}

		public System.Guid Category
		{
			get { return VisualEditorCommandCategory.Guid; }
		}

		#endregion

		#region IStandardCommand Members


		/// <summary>
		/// The small ("normal") icon - "ReplaceTraceSmall.ico".
		/// </summary>
		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualEditor.Resources.ReplaceTraceSmall.ico");
			}
		}

		/// <summary>
		/// The large icon - same as small icon
		/// </summary>
		public System.Drawing.Icon LargeIcon
		{
			get { return this.SmallIcon; }
		}
		
		/// <summary>
		/// Enabled iff a visual editor is open.
		/// </summary>
		public bool Enabled
		{
			// Subclasses need this editor; their ExecuteBatch does nothing without it.
			get { return (null != VisualCommandHelper.CurrentOpenVisualEditorWithinCompoundElementList); }
		}


		#endregion


		#region Service methods

		/// <summary>
		/// creates and returns the converter
		/// </summary>
		protected IElementConverter TraceElementConverter
		{
			get
			{
				// A new converter is created on every read; callers read it once and reuse it. The
				// result is null if the component is missing or lacks IElementConverter.
				IElementConverter converter = ComponentManager.Singleton.CreateInstance(new Guid("{F656CC1F-97F5-4B3C-909A-93315CADE675}")) as IElementConverter;
				return converter;
			}
		}

		/// <summary>
		/// performs the replacements
		/// shows information message box
		/// </summary>
		/// <param name="replacementActions"></param>
		/// <param name="editor"></param>
		protected void DoReplacements(IUndoableAction[] replacementActions, VisualEditor editor)
		{
			int nTotalReplacementCount = 0;
			// Null means nothing to replace: nothing is performed and the message reports zero.
			if (replacementActions != null)
			{
				for (int i=0; i< replacementActions.Length; i++)
				{
					IElementReplacementAction action = replacementActions[i] as IElementReplacementAction;
					// An action of another type is left out of the count but still performed,
					// because the whole array is passed on below.
					if (action == null)
					{
						System.Diagnostics.Debug.Assert(false, "elementReplacementAction is no IElementReplacementAction instance");
						continue;
					}
					
					nTotalReplacementCount += action.CountReplacements;
				}
				// All actions go to the editor in one call, flagged to create an undoable action.
				editor.PerformUndoActions(replacementActions, /*create undoable action*/true);
			}

			string text = null;
			// Picks singular or plural text; a total of 3 formats the plural text with 3.
			switch (nTotalReplacementCount)
			{
				case 0:
					text = Strings.ReplaceTraceElementDoneNothing_Text;
					break;
				case 1:
					text = Strings.ReplaceTraceElementDone_Text;
					break;
				default:
					text = String.Format(Strings.ReplaceTraceElementsDone_Text, nTotalReplacementCount);
					break;
			}
			Core.SystemInstances.Engine.MessageService.Information(text);
		}

		#endregion
	}
}
