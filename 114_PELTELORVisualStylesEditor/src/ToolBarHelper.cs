/*
 * Builds the main form's tool bar from a sequence of commands and keeps the buttons' enabled
 * states current. RebuildTooBar adds one button per ICommand that has an icon, in the given order.
 * Each button asks its command whether it is enabled and passes clicks to the form's
 * ExecuteCommand. Button states update only when a button is built and when RefreshState runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using PELTELOR.VisualStylesEditor.Commands;
using TD.SandBar;

namespace PELTELOR.VisualStylesEditor
{
	/// <summary>
	/// This is Helper class implements only tool bar construction.
	/// </summary>
	internal class ToolBarHelper
	{
		MainForm	_form;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		internal ToolBarHelper(MainForm form)
		{
			Debug.Assert(form != null, "form != null");
			if (form == null)
			{
				throw new ArgumentNullException("form");
			}
			_form = form;
		}
		
		/// <summary>
		/// Rebuilds the tool bar.
		/// </summary>
		internal void RebuildTooBar(IEnumerable<ICommandBase> commands)
		{
			Debug.Assert(_form.ToolBar != null, "_form.ToolBar != null");
			
			_form.ToolBar.Items.Clear();
			
			ICommandGroup	lastGroup = null;
			int				lastOrdinal = 0;
			foreach (ICommandBase cmdBase in commands)
			{
					ICommand	cmd = cmdBase as ICommand;
					// Commands with arguments and commands without an icon are skipped, and they
					// do not advance lastOrdinal or lastGroup.
					if (cmd != null && cmd.OptionalIcon != null)
					{
						// A separator starts at the first button, when the group name changes, or
						// when ordinals jump by more than OrdinalBorderDifference. For example,
						// ordinals 10 then 20011 in one group differ by 20001, which is more than
						// 20000, so a new group begins.
						bool	beginGroup = lastGroup == null || lastGroup.Name != cmd.Group.Name;
						if (cmd.Ordinal - lastOrdinal > Constants.OrdinalBorderDifference)
							beginGroup = true;
						lastOrdinal = cmd.Ordinal;
						lastGroup = cmd.Group;
						CommandItem		item = new CommandItem(cmd, _form);
						item.BeginGroup = beginGroup;
						_form.ToolBar.Items.Add(item);
					}
			}
		}
		
		
		/// <summary>
		/// Refresh the state (Enabled/Disabled) of all commands of the tool bar.
		/// </summary>
		internal void RefreshState()
		{
			foreach (ToolbarItemBase itembase in _form.ToolBar.Items)
			{
				CommandItem	cmdItem = itembase as CommandItem;
				if (cmdItem != null)
				{
					cmdItem.Refresh();
				}
			}
		}


		#region CommandItem

		private class CommandItem : ButtonItem
		{
			ICommand	_cmd;
			MainForm	_mainForm;
			
			/// <summary>
			/// Constructor.
			/// </summary>
			public CommandItem(ICommand cmd, MainForm form)
			{
				Debug.Assert(cmd != null, "cmd != null");
				Debug.Assert(cmd.OptionalIcon != null, "cmd.OptionalIcon != null");
				Debug.Assert(form != null, "form != null");
				
				_cmd = cmd;
				_mainForm = form;
				ToolTipText = cmd.Tooltip;
				Icon = (Icon)cmd.OptionalIcon;
				Activate += this.OnClick;
				
				Refresh();
			}

			/// <summary>
			/// Refreshes the state.
			/// </summary>
			public void Refresh()
			{
				Enabled = _cmd.Enabled(_mainForm);
			}
			
		    private void OnClick(object sender, EventArgs e)
		    {
				_mainForm.ExecuteCommand(_cmd);
		    }
		}
		#endregion
	}
}
