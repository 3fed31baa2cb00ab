using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.LibManObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>Part 027's Library Options page (Tools > Options, Project Settings): its mapping of older libraries, edited
    /// in the table through the platform's file cell editor.</summary>
    public class Part027_LibraryOptions
    {
        public Part027_LibraryOptions()
        {
            Platform.Start();
        }

        /// <summary>A letter typed into the new mapping row opens the library file dialog; Cancel ends the edit without a
        /// value (the letter stayed as a mapping's source library, with no target), and the list takes the keys again (a
        /// letter typed then did nothing).</summary>
        [Fact]
        public void ACancelledLibraryFileDialogMakesNoMapping()
        {
            IManagedLibraryManager2 manager = (IManagedLibraryManager2)ComponentManager.Singleton.CreateInstance(new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}"));
            string[] sources = manager.GetLibraryMappingSources();
            IOptionEditor editor = (IOptionEditor)ComponentManager.Singleton.CreateInstance(new Guid("{C02E5EF4-119F-41b2-AB63-80CDC73C02E7}"));
            int nDialogs = 0;
            using (Form form = new Form())
            using (Timer timer = new Timer { Interval = 200 })
            {
                Control control = editor.CreateControl();
                control.Dock = DockStyle.Fill;
                form.Controls.Add(control);
                TextBox other = new TextBox { Dock = DockStyle.Top };
                form.Controls.Add(other);
                form.Show();
                Point point = other.PointToScreen(new Point(5, 5));
                TreeTableCells.Xdo("mousemove " + point.X + " " + point.Y + " click 1");
                TreeTableView view = (TreeTableView)typeof(LibraryOptionControl).GetField("_mappingListView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
                view.Nodes[view.Nodes.Count - 1].Selected = true;
                view.Nodes[view.Nodes.Count - 1].Focus();
                view.Focus();
                EditorFrame.Pump();
                timer.Tick += (s, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                    {
                        nDialogs++;
                        dialog.Close();
                    }
                };
                timer.Start();
                TreeTableCells.Xdo("type x");
                TreeTableCells.Xdo("key Return");
                TreeTableCells.Xdo("type x");
            }
            Assert.Equal(2, nDialogs);
            Assert.Equal(sources, manager.GetLibraryMappingSources());
        }
    }
}
