// Part of the stand-in for the platform: the main frame. A main window whose menus hold the commands
// of the loaded parts, one menu a command category; a command runs when picked. Views and editors
// open as pages of the area below the menus; the status bar shows the active profile.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Views
{
    [TypeGuid("{F9E83065-701C-4cb4-90D4-DDC4C1FB8EB6}")]
    public class MainFrame : Form, IFrame
    {
        private readonly MenuStrip _menu = new MenuStrip();
        private readonly TabControl _viewArea = new TabControl();
        private readonly StatusStrip _status = new StatusStrip();

        public MainFrame()
        {
            // The product's name and icon come from the OEM customization (a brand-label provider).
            IOEMCustomization oem = SystemInstances.Engine is IEngine3 ? ((IEngine3)SystemInstances.Engine).OEMCustomization : null;
            Text = oem != null ? oem.ProductName : Application.ProductName;
            if (oem != null && oem.GetValue(null, "Icon") is System.Drawing.Icon)
                Icon = (System.Drawing.Icon)oem.GetValue(null, "Icon");
            Width = 1024;
            Height = 768;
            _viewArea.Dock = DockStyle.Fill;
            Controls.Add(_viewArea);
            Controls.Add(_menu);
            Controls.Add(_status);
            MainMenuStrip = _menu;
            _status.Items.Add(new ToolStripStatusLabel(ComponentManager.Singleton.ActiveProfileName ?? string.Empty));
            BuildMenus();
            AddOptionsMenu();
        }

        /// <summary>Tools > Options... opens the options dialog with the option editors of the loaded parts.</summary>
        private void AddOptionsMenu()
        {
            ToolStripMenuItem tools = Menus.FirstOrDefault(m => m.Text == "Tools");
            if (tools == null)
            {
                tools = new ToolStripMenuItem("Tools");
                _menu.Items.Add(tools);
            }
            ToolStripMenuItem item = new ToolStripMenuItem("Options...");
            item.Click += (s, e) =>
            {
                using (OptionsDialog dialog = new OptionsDialog())
                    dialog.ShowDialog(this);
            };
            tools.DropDownItems.Add(item);
        }

        public Form Form
        {
            get { return this; }
        }

        /// <summary>The menus, each with the names of its commands, as the window shows them.</summary>
        public IEnumerable<ToolStripMenuItem> Menus
        {
            get { return _menu.Items.OfType<ToolStripMenuItem>(); }
        }

        private void BuildMenus()
        {
            Dictionary<Guid, ToolStripMenuItem> menus = new Dictionary<Guid, ToolStripMenuItem>();
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ICommand).FullName, null))
            {
                ICommand command;
                try
                {
                    command = (ICommand)ComponentManager.Singleton.CreateInstance(guid);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Command {0:B} not created: {1}", guid, e.Message);
                    continue;
                }
                ToolStripMenuItem menu;
                if (!menus.TryGetValue(command.Category, out menu))
                {
                    menu = new ToolStripMenuItem(CategoryText(command.Category));
                    menus[command.Category] = menu;
                    _menu.Items.Add(menu);
                }
                ToolStripMenuItem item = new ToolStripMenuItem(command.Name ?? command.GetType().Name);
                item.ToolTipText = command.Description;
                item.Tag = command;
                item.Click += (s, e) => Run(command);
                menu.DropDownItems.Add(item);
                menu.DropDownOpening += (s, e) => item.Enabled = command.Enabled;
                command.AddedToUI();
            }
        }

        private static string CategoryText(Guid category)
        {
            try
            {
                ICommandCategory cat = ComponentManager.Singleton.CreateInstance(category) as ICommandCategory;
                if (cat != null && !string.IsNullOrEmpty(cat.Text))
                    return cat.Text;
            }
            catch (ArgumentException)
            {
            }
            return "Commands";
        }

        /// <summary>Runs a command as picking it in the menu does.</summary>
        public void Run(ICommand command)
        {
            try
            {
                string[] arguments = command.CreateBatchArguments();
                if (arguments != null)
                    command.ExecuteBatch(arguments);
            }
            catch (Exception e)
            {
                SystemInstances.Engine.MessageService.Error(e.Message);
            }
        }

        /// <summary>Shows a control as a page of the view area and brings it to the front.</summary>
        public void OpenView(Control control, string stTitle)
        {
            TabPage page = new TabPage(stTitle);
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            _viewArea.TabPages.Add(page);
            _viewArea.SelectedTab = page;
        }
    }
}
