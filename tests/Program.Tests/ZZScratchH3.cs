using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace Program.Tests
{
    public class ZZScratchH3
    {
        static void Shot(Control c, string name)
        {
            for (int i = 0; i < 30; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            System.Diagnostics.Process.Start("import", "-window root /tmp/h3/shots/" + name + ".png").WaitForExit();
        }
        [Fact]
        public void Shots()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                MainFrame f = new MainFrame(); SystemInstances.Engine.Frame = f; f.Show();
                ICommand cmd = SystemInstances.Engine.CommandManager.GetCommand(new Guid("{6E684418-BFB4-4ff0-AB89-385AA724BB03}"));
                cmd.ExecuteBatch(new string[0]);
                for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                Shot(f, "find");
                cmd = SystemInstances.Engine.CommandManager.GetCommand(new Guid("{1B03871F-4700-48c4-904F-ADCAA4A5BC6D}"));
                cmd.ExecuteBatch(new string[0]);
                for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                Shot(f, "replace");
                using (OptionsDialog d = new OptionsDialog())
                {
                    d.Show(); d.ShowEditor(d.Editors.Select(e => e.Name).ToList().IndexOf("Smart coding"));
                    for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                    Shot(d, "smart");
                }
                Console.WriteLine(string.Join("|", f.Menus.Select(m => m.Text + ":" + string.Join(",", m.DropDownItems.Cast<ToolStripItem>().Select(x => x.Text)))));
                SystemInstances.Engine.Frame = null; f.Dispose();
            }
        }
    }
}
