/*
 * Builds and refreshes the editor's menu bar from the sorted command list. RebuildMenuBar opens a
 * top-level menu each time the group name changes. It adds a separator where consecutive ordinals
 * within a group differ by more than 20000, and adds one child entry per string for list commands.
 * Each entry keeps its command and the form, so a click routes through MainForm.ExecuteCommand.
 * RefreshState, called from the form's timer, recomputes Enabled for entries at every depth.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System;
using TD.SandBar;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.VisualStylesEditor.Commands;

namespace PELTELOR.VisualStylesEditor
{
    class MenuHelper
    {
        private MainForm _form;

        public MenuHelper(MainForm form)
        {
            Debug.Assert(form != null, "form != null");
            if (form == null)
                throw new System.ArgumentNullException("form");
            _form = form;
        }

        public void RebuildMenuBar(IEnumerable<Commands.ICommandBase> commands)
        {
            Debug.Assert(_form.MenuBar != null, "_form.MenuBar != null");

            _form.MenuBar.Items.Clear();

            Commands.ICommandGroup lastGroup = null;
            MenuBarItem curTopLevel = null;
            int lastOrdinal = 0;
            foreach (Commands.ICommandBase icmd in commands)
            {
                bool beginNewGroup = false;
                // Groups are told apart by Name. Two group objects with the same name share one
                // top-level menu only if their commands are adjacent after sorting.
                if (lastGroup == null || lastGroup.Name != icmd.Group.Name)
                {
                    lastGroup = icmd.Group;

                    curTopLevel = new MenuBarItem(lastGroup.Name);
                    _form.MenuBar.Items.Add(curTopLevel);
                }
                else
                {
                    // This test applies only within a group, so a lastOrdinal left over from the
                    // previous group never adds a separator. For example, 200 followed by 30100
                    // gives 29900, which starts a separator.
                    if (icmd.Ordinal - lastOrdinal > 20000)
                    {
                        beginNewGroup = true;
                    }
                }
                lastOrdinal = icmd.Ordinal;
                Debug.Assert(curTopLevel != null, "curTopLevel != null");
                CommandItem it =
                    new CommandItem(icmd, _form);
                it.BeginGroup = beginNewGroup;
                curTopLevel.Items.Add(it);

                Commands.IListCommand lc =
                    icmd as Commands.IListCommand;
                if (lc != null)
                {
                    // Each entry string becomes a child item whose click passes that string to the
                    // command.
                    foreach (string entry in lc.SubCommands)
                    {
                        it.Items.Add(new SubCommandItem(lc, _form, entry));
                    }
                }
            }
        }

        internal void RefreshState()
        {
            foreach (MenuItemBase item in _form.MenuBar.Items)
            {
                RefreshItem(item);
            }
        }

        private void RefreshItem(MenuItemBase item)
        {
            CommandItem cmd = item as CommandItem;
            if (cmd != null)
            {
                cmd.Refresh();
            }
            // The recursion also reaches SubCommandItem children, because they derive from
            // CommandItem and are refreshed by the same cast.
            foreach (MenuItemBase sub in item.Items)
            {
                RefreshItem(sub);
            }
        }


        #region Inner Classes
        private class CommandItem : MenuButtonItem
        {
            protected Commands.ICommandBase _cmd;
            protected MainForm _mainForm;

            public CommandItem(Commands.ICommandBase cmd, MainForm form)
            {
                Debug.Assert(cmd != null, "cmd != null");
                Debug.Assert(form != null, "form != null");

                _cmd = cmd;
                _mainForm = form;

                Text = cmd.Name;
                ToolTipText = cmd.Tooltip;
                if (cmd.OptionalIcon != null)
                {
                    Icon = (System.Drawing.Icon)cmd.OptionalIcon;
                }
                // OnClick is virtual, so for a SubCommandItem the override below runs, even though
                // the subscription is made in this base constructor.
                Activate += OnClick;
                if (cmd.OptionalShortcut != null)
                {
                    Shortcut = cmd.OptionalShortcut.Shortcut;
                }

                // Sets the initial enabled state at once, before the first timer tick.
                Refresh();
            }

            protected virtual void OnClick(object sender, System.EventArgs e)
            {
                Commands.ICommand cmd = _cmd as Commands.ICommand;
                Debug.Assert(cmd != null, "cmd != null");

                _mainForm.ExecuteCommand(cmd);
            }

            public void Refresh()
            {
                Enabled = _cmd.Enabled(_mainForm);
            }
        }

        private class SubCommandItem : CommandItem
        {
            private string _arg;

            public SubCommandItem(Commands.IListCommand command, MainForm form, string arg)
                : base(command, form)
            {
                Debug.Assert(arg != null, "arg != null");
                _arg = arg;
                // Replaces the command Name set by the base constructor. The command's icon and
                // shortcut stay on the child entry.
                Text = arg;
            }

            protected override void OnClick(object sender, System.EventArgs e)
            {
                Commands.IListCommand cmd =
                    (Commands.IListCommand)_cmd;
                _mainForm.ExecuteCommand(cmd, _arg);
            }
        }
        #endregion
    }
}
