/*
 * Command that opens the tool box view and makes it the active view. The same open path serves as
 * the batch command "view toolbox", which takes no arguments and needs an interactive frame. Name,
 * description and icon come from the engine's resource manager.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;



namespace PELTELOR.ElreVia.ToolBox
{
	[TypeGuid("{E5A57296-AC20-41b8-86CA-0E997A2DDAE9}")]
	[AssociatedOnlineHelpTopic("core.ToolBox.View.chm::/ToolBox.htm")]
	public class ToolBoxViewCommand : IStandardCommand
	{
		/// <summary>
		/// Fixed identifiers: the category this command is filed under, and the TypeGuid of the
		/// factory that creates the tool box view.
		/// </summary>
		private static readonly Guid GUID_VIEWCOMMANDCATEGORY = new Guid("{7550CC92-8A35-4635-A6A8-7B1882215928}");
		private static readonly Guid GUID_TOOLBOXVIEWFACTORY = new Guid("{1C243B97-28C7-494b-BF6C-4B158342FA86}");
		/// <summary>
		/// Words that make up this command's batch form.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] {"view", "toolbox"};

		/// <summary>
		/// Returns an empty array to match ExecuteBatch, which rejects any argument.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			return new string[] {};
		}

		public string ToolTipText
		{
			get
			{
				return Name;
			}
		}

		/// <summary>
		/// Offered in ordinary menus only, never in context menus.
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			return !bContextMenu;
		}

		public bool Enabled
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Rejects null or any arguments and fails without a frame. If the frame returns a view,
		/// that view becomes the active view.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if(arguments == null)
				throw new ArgumentNullException("arguments");
			if(arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
			if(SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			IView view = SystemInstances.Engine.Frame.OpenView(GUID_TOOLBOXVIEWFACTORY, null);
			if(view != null)
			{
				SystemInstances.Engine.Frame.ActiveView = view;
			}
		}

		public void AddedToUI()
		{
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get
			{
				return GUID_VIEWCOMMANDCATEGORY;
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(
					GetType(), "PELTELOR.ElreVia.ToolBox.Resources.ToolBoxSmall.ico");
			}
		}

		public Icon LargeIcon
		{
			get
			{
				return SmallIcon;
			}
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ToolBox_Name");
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ToolBox_Description");
			}
		}

		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}
	}
}
