// Part of the stand-in for the platform: a popup menu of menu commands, shown at a screen point until
// the user picks one.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Menus
{
    public class MenuCommand
    {
        public MenuCommand(string stText)
        {
            Text = stText;
            Enabled = true;
        }

        public string Text { get; set; }

        public bool Enabled { get; set; }

        /// <summary>Shown with a check mark.</summary>
        public bool Checked { get; set; }

        /// <summary>What the menu's owner keeps on the command.</summary>
        public object Tag { get; set; }
    }

    public class PopupMenu
    {
        private readonly List<MenuCommand> _commands = new List<MenuCommand>();

        public List<MenuCommand> MenuCommands
        {
            get { return _commands; }
        }

        /// <summary>Shows the menu at the screen point; the command picked, null where none is.</summary>
        public MenuCommand TrackPopup(Point screenPoint)
        {
            MenuCommand picked = null;
            using (ContextMenuStrip menu = new ContextMenuStrip())
            {
                foreach (MenuCommand command in _commands)
                {
                    MenuCommand current = command;
                    ToolStripMenuItem item = (ToolStripMenuItem)menu.Items.Add(command.Text, null, (sender, e) => picked = current);
                    item.Checked = command.Checked;
                    item.Enabled = command.Enabled;
                }
                // A modal loop of a form of no size at the point lasts as long as the menu is shown: Mono closes a menu
                // (Escape, a click elsewhere) only in the message loop of Windows Forms, not in Application.DoEvents.
                using (Form host = new Form { FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, Location = screenPoint, Size = new Size(1, 1) })
                {
                    menu.Closed += (sender, e) => host.Close();
                    // Hidden by other means than closing (Mono then raises no Closed), the menu ends the loop too.
                    menu.VisibleChanged += (sender, e) => { if (!menu.Visible) host.Close(); };
                    host.Shown += (sender, e) => { menu.Show(screenPoint); if (!menu.Visible) host.Close(); };
                    host.ShowDialog();
                }
            }
            return picked;
        }
    }
}
