/*
 * Tests of the data source editor. One places a 320 by 200 panel in a dialog frame and checks that
 * the Cancel button sits below the panel and inside the client area. The other uses part 005's
 * test to make a data source on a second application and opens that source's editor in a main
 * frame. It then clicks Add, first for the nSpeed variable's path and then for its device PLC2,
 * and expects a single PLC2 node at the top of the data source tree. The private members of the
 * other test and of the editor are reached by reflection through Call and Field.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DataSourceEditor;
using PELTELOR.ElreVia.DataSourceObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>Part 151, the data source editor.</summary>
    public class Part151_DataSourceEditor
    {
        [Fact]
        public void TheRebindDialogShowsItsButtonsBelowAPageNarrowerThanTheFrame()
        {
            // The data source's Rebind shows the wizard page, less its name box, in the frame, which takes the page's size.
            using (CustomizableDialogFrame frame = new CustomizableDialogFrame(new Panel { Size = new Size(320, 200) }, "Rebind"))
            {
                Button cancel = frame.Controls.OfType<Button>().Single(b => b.Text == "Cancel");

                // 208 is 8 pixels below the panel's 200-pixel height, so the button must start
                // under the page and still end inside the frame's client size.
                Assert.True(cancel.Right <= frame.ClientSize.Width && cancel.Top >= 208 && cancel.Bottom <= frame.ClientSize.Height,
                    cancel.Bounds + " in " + frame.ClientSize);
            }
        }

        /// <summary>A member (private) of part 005's test, which makes the data source this editor shows.</summary>
        static object Call(object target, string stName, params object[] args)
        {
            // The flags match private methods whether static or instance; a static one such as
            // Node is called with a null target.
            return typeof(Part005_DataSourceObject).GetMethod(stName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target, args);
        }

        static T Field<T>(object target, string stName)
        {
            // Only instance fields found on the object's runtime type are read, so the field name
            // must match the code exactly.
            return (T)target.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        [Fact]
        public void AVariableAndThenItsDeviceAddedShowTheDeviceOnce()
        {
            // Add of nSpeed brings its device PLC2, application and program into the data source's tree; a later Add of
            // PLC2 itself finds that node and puts no second PLC2 beside it.
            using (Part005_DataSourceObject data = new Part005_DataSourceObject())
            {
                Guid source = (Guid)Call(data, "AddDataSourceOnSecondApplication", null, true, string.Empty, new string[0]);
                ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
                MainFrame frame = new MainFrame();
                SystemInstances.Engine.Frame = frame;
                IEditorView view = null;
                try
                {
                    frame.Show();
                    view = frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(Field<TaskProject>(data, "_p").Project.Handle, source), Guid.Empty, null);
                    EditorFrame.Pump();
                    DataSourceItemEditor editor = Field<DataSourceItemEditor>(view, "_itemEditor");
                    TreeTableView providerView = Field<TreeTableView>(editor, "_providerView");
                    // Each node is deselected after its Add, so the next click acts only on the
                    // next path's node.
                    foreach (string[] path in new[] { new[] { "PLC2", "Application", "Prg2", "nSpeed" }, new[] { "PLC2" } })
                    {
                        TreeTableViewNode node = providerView.GetViewNode((ITreeTableNode)Call(null, "Node", providerView, path));
                        node.Selected = true;
                        Field<Button>(editor, "_btnAdd").PerformClick();
                        node.Selected = false;
                    }
                    ITreeTableNode sentinel = Field<TreeTableView>(editor, "_dataSourceView").Model.Sentinel;
                    // The sentinel's children are the tree's top level, and the expected sequence
                    // holds one name, so a second PLC2 fails the check.
                    Assert.Equal(new[] { "PLC2" }, Enumerable.Range(0, sentinel.ChildCount).Select(i => ((IDataSourceItem)sentinel.GetChild(i).GetValue(0)).Name));
                }
                finally
                {
                    // The view stays null if opening failed, and only a view that was opened is
                    // closed.
                    if (view != null)
                        frame.CloseView(view);
                    SystemInstances.Engine.Frame = null;
                    frame.Dispose();
                }
            }
        }
    }
}
