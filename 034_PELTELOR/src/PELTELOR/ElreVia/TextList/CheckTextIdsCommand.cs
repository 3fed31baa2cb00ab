using System;
using System.Drawing;
using System.Resources;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Utilities;
using System.Windows.Forms;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.TextList
{
	#region CheckTextIdsCommand

	/// <summary>
	/// Command that compares the text IDs used in visualizations with the global text list. It is
	/// offered while any text list editor is active, but it is enabled only for the object named
	/// "GlobalTextList".
	/// </summary>
	[TypeGuid("{297B936C-BA12-438c-AE3F-D65E24B1E369}")]
	[AssociatedOnlineHelpTopicAttribute("core.Textlist.Textlistcommands.chm::/check_visualization_text_ids.htm")]
	public class CheckTextIdsCommand : IStandardCommand
	{
		#region Command interface

		/// <summary>
		/// Produces no batch arguments, which matches ExecuteBatch rejecting any.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		/// <summary>
		/// see <see cref="ISimpleCommand.ToolTipText"/>
		/// </summary>
		public string ToolTipText 
		{ 
			get 
			{ 
				return this.Name; 
			} 
		}

		/// <summary>
		/// see <see cref="ISimpleCommand.IsVisible"/>
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			return TextListCommandHelper.TextListEditorActive;
		}

		#endregion


		#region IStandardCommand

		public System.Drawing.Icon LargeIcon
		{
			get { return this.SmallIcon; }
		}

		public string Description
		{
			get { return Strings.TextListCheckTextIds_Description; }
		}

		public string Name
		{
			get { return Strings.TextListCheckTextIds_Name; }
		}

		/// <summary>
		/// Determines whether the command can be executed or not.
		/// </summary>
		public bool Enabled
		{
			get 
			{ 
				TextListEditor textlisteditor = TextListCommandHelper.CurrentTextListEditor;
				if (textlisteditor != null)
				{
					IMetaObjectStub metastubobject = SystemInstances.ObjectMgr.GetMetaObjectStub(textlisteditor.ProjectHandle, textlisteditor.ObjectGuid);
					// This is an exact, case-sensitive name match. Any other text list open in the
					// editor keeps the command disabled.
					if (metastubobject.Name.Equals("GlobalTextList")) 
					{
						return true; 
					}
				}
				return false; 
			}
		}

		/// <summary>
		/// Execute the command in the batch mode with the arguments passed
		/// </summary>
		/// <param name="arguments">List of arguments without command syntax</param>
		public void ExecuteBatch(params string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			// The batch form takes no arguments. Any count above zero is rejected, and the
			// expected count of zero is reported.
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			TextListEditor textlisteditor = TextListCommandHelper.CurrentTextListEditor;

			if (textlisteditor != null)
			{
				// Pending edits in all open editors are saved before the visualizations are read,
				// so the check sees them.
				SystemInstances.Engine.EditorManager.SaveAllEditors(true);
				TextListCommandHelper.CheckTextIdsInVisualizations(textlisteditor.CurrentTextList, textlisteditor.GetObjectToRead());
			}
		}

		public void AddedToUI()
		{}

		/// <summary>
		/// Called to retrieve the icon to display on the button.
		/// </summary>
		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return ResourceHelper.LoadIcon(GetType(), "PELTELOR.ElreVia.TextList.Resources.ImportSmall.ico");
			}
		}

		public void RemovedFromUI()
		{}

		public Guid Category
		{
			get { return TextListCommandCategory.Guid; }
		}

		#endregion IStandardCommand


		#region IBatchCommand
		/// <summary>
		/// Batch syntax is "textlist checktextids".
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] {"textlist", "checktextids"};

		/// <summary>
		/// Command to be intepreted by batch interpreter for execution
		/// </summary>
		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion IBatchCommand
	}

	#endregion

}
