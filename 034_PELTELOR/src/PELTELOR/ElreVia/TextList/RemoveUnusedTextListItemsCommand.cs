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
	#region RemoveUnusedTextListItemsCommand

	/// <summary>
	/// Command that removes unused records from the text list open in the active editor. It is
	/// enabled only for the object named "GlobalTextList".
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.Textlist.Textlistcommands.chm::/remove_unused_text_ids.htm")]
	[TypeGuid("{8F79C0EA-8087-42bc-B1EA-7A68481CBDEA}")]
	public class RemoveUnusedTextListItemsCommand : IStandardCommand
	{
		#region Command interface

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
			get { return Strings.TextListRemoveUnusedItems_Description; }
		}

		public string Name
		{
			get { return Strings.TextListRemoveUnusedItems_Name; }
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
			// The batch form takes no arguments, and any count above zero is rejected.
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			TextListEditor textlisteditor = TextListCommandHelper.CurrentTextListEditor;

			if (textlisteditor != null)
			{
				// All editors are saved before the removal, so it works on stored data rather than
				// on unsaved edits.
				SystemInstances.Engine.EditorManager.SaveAllEditors(true);
				// The removal is addressed by the object GUID of the edited text list, not by the
				// editor's in-memory list.
				Utilities.RemoveUnusedTextListRecords(textlisteditor.ObjectGuid);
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
		/// Batch syntax is "textlist remove_unused_items".
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] {"textlist", "remove_unused_items"};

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
