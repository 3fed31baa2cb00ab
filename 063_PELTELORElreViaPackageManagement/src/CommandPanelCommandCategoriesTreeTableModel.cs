/*
 * Builds the flat, single-column list of command categories for the categories view, read once
 * from the engine's command manager when the model is constructed. Each category becomes a root
 * node carrying its TypeGuidAttribute GUID. The nodes are sorted by display text before they are
 * added.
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


	internal class CommandPanelCommandCategoriesTreeTableModel : AbstractTreeTableModel
	{
		internal CommandPanelCommandCategoriesTreeTableModel()
		{
			LList<CommandPanelCommandCategoryTreeTableNode> commandCategoryNodes = new LList<CommandPanelCommandCategoryTreeTableNode>();

			// A null Categories collection gives a model that has its column but no rows.
			if (SystemInstances.Engine.CommandManager.Categories != null)
			{
				foreach (ICommandCategory commandCategory in SystemInstances.Engine.CommandManager.Categories)
				{
					// If the GUID lookup or the node construction throws for a category, that
					// category is dropped silently and the loop goes on with the rest.
					try
					{
						Guid commandCategoryGuid = TypeGuidAttribute.FromObject(commandCategory).Guid;
						CommandPanelCommandCategoryTreeTableNode commandCategoryNode = new CommandPanelCommandCategoryTreeTableNode(commandCategoryGuid, commandCategory);
						commandCategoryNodes.Add(commandCategoryNode);
					}
					catch
					{
					}
				}

				// Sorting uses culture-sensitive string.Compare on the text with '&' removed, so
				// "E&xit" sorts as "Exit".
				commandCategoryNodes.Sort(delegate(CommandPanelCommandCategoryTreeTableNode node1, CommandPanelCommandCategoryTreeTableNode node2)
				{
					string text1 = node1.GetText().Replace("&", "");
					string text2 = node2.GetText().Replace("&", "");
					return string.Compare(text1, text2);
				});
			}

			// One column with a plain string renderer, matching GetValue on the node, which
			// returns text.
			this.UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

			foreach (CommandPanelCommandCategoryTreeTableNode commandCategoryNode in commandCategoryNodes)
			{
				this.UnderlyingModel.AddRootNode(commandCategoryNode);
			}
		}
	}
}
