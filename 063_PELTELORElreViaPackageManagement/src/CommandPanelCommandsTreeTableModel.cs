/*
 * Holds the commands of one category for the commands view and is refilled whenever the category
 * changes. The filter given at construction is kept and applied on each Refill; a null filter
 * admits every command. The single column is created once in the constructor, and Refill only
 * replaces the root nodes.
 */
namespace PELTELOR.ElreVia.PackageManagement
{
	using System;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Controls.Controls;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Components;

	using PELTELOR.ElreVia.Utilities;


	internal class CommandPanelCommandsTreeTableModel : AbstractTreeTableModel
	{
		private CommandFilterHandler _filter;
		
		internal CommandPanelCommandsTreeTableModel(CommandFilterHandler filter)
		{
			_filter = filter;

			this.UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
		}

		internal void Refill(CommandPanelCommandCategoryTreeTableNode categoryNode)
		{
			// Existing rows are removed first, so a null categoryNode leaves the list empty.
			this.UnderlyingModel.ClearRootNodes();

			LList<CommandPanelCommandTreeTableNode> commandNodes = new LList<CommandPanelCommandTreeTableNode>();

			if (categoryNode != null)
			{
				foreach (ICommand command in SystemInstances.Engine.CommandManager.GetCommands(categoryNode.CommandCategoryGuid))
				{
					try
					{
						// A command is kept only if the filter accepts it and Common.SafeHidden
						// returns false. An exception from the filter, the GUID lookup or the node
						// construction drops that command silently.
						if (_filter == null || _filter(command))
						{
							Guid commandGuid = TypeGuidAttribute.FromObject(command).Guid;
							if (!Common.SafeHidden(commandGuid, command))
							{
								CommandPanelCommandTreeTableNode commandNode = new CommandPanelCommandTreeTableNode(commandGuid, command);
								commandNodes.Add(commandNode);
							}
						}
					}
					catch
					{
					}
				}

				// Sorted by display text with culture-sensitive comparison. GetText asks the
				// command manager for the name, so each comparison may query it again for both
				// nodes.
				commandNodes.Sort(delegate(CommandPanelCommandTreeTableNode node1, CommandPanelCommandTreeTableNode node2)
				{
					string text1 = node1.GetText().Replace("&", "");
					string text2 = node2.GetText().Replace("&", "");
					return string.Compare(text1, text2);
				});
			}

			foreach (CommandPanelCommandTreeTableNode commandNode in commandNodes)
			{
				this.UnderlyingModel.AddRootNode(commandNode);
			}
		}
	}
}
