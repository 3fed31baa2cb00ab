/*
 * Four commands act on the visual editor found through VisualCommandHelper: select all, deselect
 * all, align left and align right. They share one shape. Each uses a ResourceManager over Strings
 * for its name and description and has a two-part batch path. Its ExecuteBatch rejects null or any
 * arguments and then calls one editor method if an editor is open, and its embedded icon also
 * serves as the large icon. They differ in that editor call and in their enablement: select all
 * needs an open editor, select none asks the selection helper, and both alignments ask the
 * alignment helper.
 */
using System;
using System.Drawing;
using System.Resources;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>
	/// Command for selecting all visual elements.
	/// </summary>
	[TypeGuid("{04F25B75-8EBF-41f2-86B5-8A7B4153C1D2}")]
	[AssociatedOnlineHelpTopic("core.VisualCommands.VisualCommands.chm::/select_all_visu.htm")]
	public class VisualSelectAll : IStandardCommand
	{
		/// <summary>
		/// Looks up the localized Name and Description by key.
		/// </summary>
		private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));

		/// <summary>
		/// Batch path, also reported by BatchTooManyArgumentsException.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "visual", "selectall" };

		#region IConfigurableCommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		#endregion

		#region ICommand Members

		public string ToolTipText
		{
			get
			{
				// The tooltip is the localized name.
				return this.Name;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return VisualCommandHelper.IsVisualEditorCommandVisible(bContextMenu);
		}

		#endregion

		#region IStandardCommand Members

		public Icon LargeIcon
		{
			get
			{
				return this.SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return this._resourceMgr.GetString("VisualSelectAll_Description");
			}
		}

		public string Name
		{
			get
			{
				return this._resourceMgr.GetString("VisualSelectAll_Name");
			}
		}

		public bool Enabled
		{
			get
			{
				// Enabled whenever an editor is open, even if it holds no elements.
				return (VisualCommandHelper.CurrentOpenVisualEditorWithinCompoundElementList != null);
			}
		}

		/// <summary>
		/// exec
		/// </summary>
		/// <param name="arguments"></param>
		public void ExecuteBatch(string[] arguments)
		{
			// Null throws ArgumentNullException; any argument at all throws with an expected count
			// of 0.
			if (arguments == null)
				throw new System.ArgumentNullException("arguments");
			if (0 < arguments.Length)
				throw new Core.Commands.BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			VisualEditor editor = VisualCommandHelper.CurrentOpenVisualEditorWithinCompoundElementList;
			// Without an editor the command does nothing and does not raise an error.
			if (editor != null)
			{
				// Passing true selects; VisualSelectNone calls the same method with false.
				editor.SelectAll(true);
			}
		} 

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get
			{
				return Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualEditor.Resources.SelectAll.ico");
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

	/// <summary>
	/// Command for deselecting all visual elements.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.VisualCommands.VisualCommands.chm::/Select_none.htm")]
	[TypeGuid("{85A0DF4A-D8EB-4790-8F05-70B0B54458ED}")]
	public class VisualSelectNone : IStandardCommand
	{
		/// <summary>
		/// Looks up the localized Name and Description by key.
		/// </summary>
		private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));

		/// <summary>
		/// Batch path, also reported by BatchTooManyArgumentsException.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "visual", "selectnone" };

		#region IConfigurableCommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		#endregion

		#region ICommand Members

		public string ToolTipText
		{
			get
			{
				return this.Name;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return VisualCommandHelper.IsVisualEditorCommandVisible(bContextMenu);
		}


		#endregion

		#region IStandardCommand Members

		public Icon LargeIcon
		{
			get
			{
				return this.SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return this._resourceMgr.GetString("VisualSelectNone_Description");
			}
		}

		public string Name
		{
			get
			{
				return this._resourceMgr.GetString("VisualSelectNone_Name");
			}
		}

		public bool Enabled
		{
			get
			{
				// Unlike the other commands here, enablement depends on the current selection and
				// not on the editor lookup.
				return VisualCommandHelper.SelectionHelper.IsAtLeastOneElementSelected;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			// The same argument rules as select all: null throws, and any argument throws.
			if (arguments == null)
				throw new System.ArgumentNullException("arguments");
			if (0 < arguments.Length)
				throw new Core.Commands.BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			VisualEditor editor = VisualCommandHelper.CurrentOpenVisualEditorWithinCompoundElementList;
			// The editor is still looked up, because Enabled does not check for it.
			if (editor != null)
			{
				// Passing false clears the selection.
				editor.SelectAll(false);
			}
		}

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get
			{
				// Uses the same icon resource as the select-all command.
				return Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualEditor.Resources.SelectAll.ico");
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

	/// <summary>
	/// Command for aligning visual elements. Aligns all selected elements to the left bound of the
	/// first selected element.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.VisualCommands.VisualCommands.chm::/Align_left.htm")]
	[TypeGuid("{C2B51FC7-2F6A-4035-9E17-15A524FE49C0}")]
	public class VisualAlignLeft : IStandardCommand
	{
		/// <summary>
		/// Looks up the localized Name and Description by key.
		/// </summary>
		private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));

		/// <summary>
		/// Batch path, also reported by BatchTooManyArgumentsException.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "visual", "alignleft" };

		#region IConfigurableCommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		#endregion

		#region ICommand Members

		public string ToolTipText
		{
			get
			{
				return this.Name;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return VisualCommandHelper.IsVisualEditorCommandVisible(bContextMenu);
		}


		#endregion

		#region IStandardCommand Members

		public Icon LargeIcon
		{
			get
			{
				return this.SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return this._resourceMgr.GetString("VisualAlignLeft_Description");
			}
		}

		public string Name
		{
			get
			{
				return this._resourceMgr.GetString("VisualAlignLeft_Name");
			}
		}

		public bool Enabled
		{
			get
			{
				// Both alignment commands take their enabled state from the same helper, so they
				// always switch on and off together.
				return VisualCommandHelper.AlignmentHelper.Enabled;
			}
		}
	
		/// <summary>
		/// exec
		/// </summary>
		/// <param name="arguments"></param>
		public void ExecuteBatch(string[] arguments)
		{
			// Null throws ArgumentNullException; any argument throws with an expected count of 0.
			if (arguments == null)
				throw new System.ArgumentNullException("arguments");
			if (0 < arguments.Length)
				throw new Core.Commands.BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			VisualEditor editor = VisualCommandHelper.CurrentOpenVisualEditorWithinCompoundElementList;
			if (editor != null)
			{
				// The edge value is the only difference from VisualAlignRight's execution.
				editor.AlignSelection(VisualEditor.AlignEdge.Left);
			}
		}

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get
			{
				return Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualEditor.Resources.AlignLeft.ico");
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

	/// <summary>
	/// Command for aligning visual elements. Aligns all selected elements to the right bound of the
	/// first selected element.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.VisualCommands.VisualCommands.chm::/Align_right.htm")]
	[TypeGuid("{55C24226-D2D4-440f-A29A-17FEC9CFC21D}")]
	public class VisualAlignRight : IStandardCommand
	{
		/// <summary>
		/// Looks up the localized Name and Description by key.
		/// </summary>
		private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));

		/// <summary>
		/// Batch path, also reported by BatchTooManyArgumentsException.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "visual", "alignright" };

		#region IConfigurableCommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		#endregion

		#region ICommand Members

		public string ToolTipText
		{
			get
			{
				return this.Name;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return VisualCommandHelper.IsVisualEditorCommandVisible(bContextMenu);
		}


		#endregion

		#region IStandardCommand Members

		public Icon LargeIcon
		{
			get
			{
				return this.SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return this._resourceMgr.GetString("VisualAlignRight_Description");
			}
		}

		public string Name
		{
			get
			{
				return this._resourceMgr.GetString("VisualAlignRight_Name");
			}
		}

		public bool Enabled
		{
			get
			{
				// Shares its enabled state with VisualAlignLeft.
				return VisualCommandHelper.AlignmentHelper.Enabled;
			}
		}
	
		/// <summary>
		/// exec
		/// </summary>
		/// <param name="arguments"></param>
		public void ExecuteBatch(string[] arguments)
		{
			// Null throws ArgumentNullException; any argument throws with an expected count of 0.
			if (arguments == null)
				throw new System.ArgumentNullException("arguments");
			if (0 < arguments.Length)
				throw new Core.Commands.BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			VisualEditor editor = VisualCommandHelper.CurrentOpenVisualEditorWithinCompoundElementList;
			if (editor != null)
			{
				// Aligns the selection on the right edge; without an editor nothing happens.
				editor.AlignSelection(VisualEditor.AlignEdge.Right);
			}
		}

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get
			{
				// The only command in this file with its own right-alignment icon; LargeIcon
				// returns this same icon.
				return Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualEditor.Resources.AlignRight.ico");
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
