using System;
using System.Drawing;
using System.Resources;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TextList
{
	#region UpdateTextIdsCommand

	/// <summary>
	/// Command that updates text IDs in the visualizations and visual manager objects of the
	/// primary project. It is enabled only while "GlobalTextList" is open in the active text list
	/// editor.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.Textlist.Textlistcommands.chm::/update_visualization_text_ids.htm")]
	[TypeGuid("{808087AD-CAFF-4c87-9D7A-EC417B14F904}")]
	public class UpdateTextIdsCommand : IStandardCommand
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
			get { return Strings.TextListUpdateTextIds_Description; }
		}

		public string Name
		{
			get { return Strings.TextListUpdateTextIds_Name; }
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
					// Exact, case-sensitive name match, as in the other text list commands.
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
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			// Without a primary project there is nothing to update, so the command returns
			// silently instead of failing.
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				return;
			int iHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

			// Pending edits are saved first so the update works on the stored state of all
			// objects.
			SystemInstances.Engine.EditorManager.SaveAllEditors(true);
			Utilities.UpdateVisualizations(iHandle, true, false, "", ""); // Update Visualizations and UserMgmt
			Utilities.UpdateVisualManagerObjects(null, true);		  // Update everything (including WebVisu, Project-Information)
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
		/// Batch syntax is "textlist updatetextids".
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] {"textlist", "updatetextids"};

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
