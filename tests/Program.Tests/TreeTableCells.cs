/*
 * Drives tree tables with real X input. Each test builds objects in the project of its own
 * EditorFrame and opens an editor or the Devices view. It finds cells through private fields and
 * node bounds, turns them into screen points and hands those to xdotool, then checks the model or
 * the tree. Xdo keeps the UI thread pumping while xdotool runs, so the events it sends are handled
 * before the next step. DevicesTree and Row find an object's row in the expanded navigator. xUnit
 * creates a new instance, and so a new frame, for each test and disposes it afterwards.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;

using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.TextList;
using Xunit;

namespace Program.Tests
{
    // The tree table of the platform's stand-in in the parts' editors, opened through the engine in the shown
    // frame and used by mouse and keys (xdotool): a click, F2 or a typed key opens the column's editor over the
    // cell, Enter takes the value into the model; the cells are drawn by their renderers.
    public class TreeTableCells : IDisposable
    {
        readonly EditorFrame _frame = new EditorFrame();

        public void Dispose()
        {
            _frame.Dispose();
        }

        /// <summary>
        /// Walks from the runtime type up through its base types and takes public and non-public
        /// fields, so a field declared on a base class is also found; throws MissingFieldException
        /// with the name if none matches.
        /// </summary>
        static T Field<T>(object owner, string stName)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(stName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(stName);
        }

        /// <summary>Runs xdotool with the arguments while the window takes the messages it sends.</summary>
        internal static void Xdo(string stArgs)
        {
            // The loop polls HasExited and pumps instead of blocking in WaitForExit, so the window
            // handles the events xdotool sends while it runs.
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", stArgs) { UseShellExecute = false }))
            {
                while (!p.HasExited)
                    EditorFrame.Pump();
            }
            // One more pump handles events queued just before xdotool exited.
            EditorFrame.Pump();
        }

        /// <summary>Clicks into the cell of the row (x: pixels from the cell's left, else its middle).</summary>
        internal static void Click(TreeTableView view, TreeTableViewNode node, int nColumn, int x = -1, int nButton = 1)
        {
            // The bounds are in the view's client coordinates. For example, a cell at X 100 with
            // width 80 gives x 140 when x is -1, and 160 when x is 60; y is always the cell's
            // vertical middle.
            Rectangle cell = node.GetBounds(nColumn, CellBoundsPortion.Cell);
            Point point = view.PointToScreen(new Point(x < 0 ? cell.X + cell.Width / 2 : cell.X + x, cell.Y + cell.Height / 2));
            // nButton follows xdotool's numbering: 1 is the left button and 3 the right one.
            Xdo("mousemove " + point.X + " " + point.Y + " click " + nButton);
        }

        [Fact]
        public void TextListRowTypedInTheCellIsKept()
        {
            // The text list is created the way TaskProject.Add creates objects, with the text
            // list's factory and under the Application.
            IObjectFactory factory = (IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(Part034_TextList.TextListFactory);
            Guid list = SystemInstances.ObjectMgr.AddObject(_frame.P.Project.Handle, _frame.P.Application, Guid.NewGuid(), factory.Create(), "Errors", -1);
            factory.ObjectCreated(_frame.P.Project.Handle, list);
            TextListEditor editor = (TextListEditor)_frame.Open(list);
            TreeTableView view = Field<TreeTableView>(editor, "_treeTableView");
            // Clicking the first row's first column opens its editor; "E1" is typed and Tab leaves
            // the cell; then the second column gets "Overflow" and Return commits it.
            Click(view, view.Nodes[0], 0);
            Xdo("type E1");
            Xdo("key Tab");
            Click(view, view.Nodes[0], 1);
            Xdo("type Overflow");
            Xdo("key Return");
            // Saving, closing and reopening make the asserts read the values back from the saved
            // project, not from the editor.
            editor.Save(true);
            _frame.Frame.CloseView(editor);
            _frame.P.Reopen();
            ITextListObject textList = (ITextListObject)_frame.P.Read(list).Object;
            int nRow;
            // nRow receives the row where "E1" was found; that row's Default must be the text
            // typed into the second column.
            Assert.True(textList.ContainsText("E1", 0, out nRow));
            Assert.Equal("Overflow", textList.GetTextListRowAt(nRow).Default);
        }

        [Fact]
        public void TwoPousTickedInThePLCopenExportAreTheFilesPous()
        {
            // Three POUs are added but only P1 and P3 are ticked, so P2's absence shows the
            // selection was applied.
            foreach (string stName in new[] { "P1", "P2", "P3" })
                _frame.P.AddPou(stName, "PROGRAM " + stName + "\nEND_PROGRAM\n");
            string stFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "export_" + Guid.NewGuid().ToString("N") + ".xml");
            int nStep = 0;
            // The WinForms timer ticks on the UI thread while ExecuteBatch's dialogs run modally.
            // nStep moves from 0 to 1 to 2, so each dialog is acted on once.
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                // The last visible modal form is the topmost one, so the save dialog is taken once
                // it opens over the export dialog.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (dialog is PELTELOR.ElreVia.PLCopenXML.ExportDialog && nStep == 0)
                {
                    // Ticks the check boxes of P1 and P3 (the first pixels of their rows' content), then OK.
                    nStep = 1;
                    TreeTableView tree = Field<TreeTableView>(dialog, "_treeTableView");
                    string stArgs = string.Empty;
                    for (int i = 0; i < tree.VisibleRowCount; i++)
                    {
                        TreeTableViewNode node = tree.GetNodeAtRow(i);
                        // The row is identified by the text its first column's renderer gives for
                        // it.
                        string stText = tree.Model.GetColumnRenderer(0).GetStringRepresentation(node, 0);
                        if (stText != "P1" && stText != "P3")
                            continue;
                        // The point lies 6 px into the icon portion, at the row's vertical middle.
                        Rectangle content = node.GetBounds(0, CellBoundsPortion.Icon);
                        Point point = tree.PointToScreen(new Point(content.X + 6, content.Y + content.Height / 2));
                        stArgs += "mousemove " + point.X + " " + point.Y + " click 1 sleep 0.3 ";
                    }
                    Point ok = Field<Button>(dialog, "_okButton").PointToScreen(new Point(10, 10));
                    // Not waited for: the tick returns at once, so the UI thread can handle the
                    // clicks.
                    Process.Start("xdotool", stArgs + "mousemove " + ok.X + " " + ok.Y + " click 1");
                }
                else if (dialog != null && !(dialog is PELTELOR.ElreVia.PLCopenXML.ExportDialog) && nStep == 1)
                {
                    // The save dialog: the file's name typed, Enter.
                    nStep = 2;
                    // The name is typed completely before Return is started, so Enter is sent only
                    // after the typing.
                    Process.Start("xdotool", "sleep 0.5 type " + stFile).WaitForExit();
                    Process.Start("xdotool", "key Return");
                }
            };
            timer.Start();
            try
            {
                // ExecuteBatch returns once the export and its dialogs have ended; finally
                // disposes the timer even when the command throws.
                SystemInstances.Engine.CommandManager.GetCommand(new Guid("{B1550F09-29A6-4547-B460-F5619F66B82C}")).ExecuteBatch(new string[0]);
            }
            finally
            {
                timer.Dispose();
            }

            // The file exists only if the save dialog was completed; it is deleted before the
            // asserts, so a failing assert leaves no file behind.
            string stXml = System.IO.File.ReadAllText(stFile);
            System.IO.File.Delete(stFile);
            Assert.Contains("name=\"P1\"", stXml);
            Assert.Contains("name=\"P3\"", stXml);
            Assert.DoesNotContain("name=\"P2\"", stXml);
        }

        static readonly Guid ViewDevices = new Guid("{954125EC-3A22-4054-84FB-10609B9F1F5C}");

        /// <summary>The Devices view (View > Devices) in front, its tree, and the row of the object.</summary>
        TreeTableView DevicesTree(out INavigatorControl navigator)
        {
            // The command brings the Devices view to the front; the assert below requires it to be
            // the active view.
            SystemInstances.Engine.CommandManager.GetCommand(ViewDevices).ExecuteBatch(new string[0]);
            EditorFrame.Pump();
            navigator = Assert.IsAssignableFrom<INavigatorControl>(_frame.Frame.ActiveView);
            TreeTableView tree = Field<TreeTableView>(navigator, "_treeTableView");
            // Expanded so nested objects have visible rows: Row searches only visible rows.
            tree.ExpandAll();
            EditorFrame.Pump();
            return tree;
        }

        static TreeTableViewNode Row(TreeTableView tree, Guid objectGuid)
        {
            for (int i = 0; i < tree.VisibleRowCount; i++)
            {
                TreeTableViewNode node = tree.GetNodeAtRow(i);
                // The first cell of every row visited must hold navigator node data, or the cast
                // throws; null is returned when no row matches.
                if (((INavigatorControlObjectNodeData)node.CellValues[0]).ObjectGuid == objectGuid)
                    return node;
            }
            return null;
        }

        [Fact]
        public void RightClickInTheDevicesViewOpensItsContextMenu()
        {
            Guid pou = _frame.P.AddPou("FB3", "FUNCTION_BLOCK FB3\nEND_FUNCTION_BLOCK\n");
            INavigatorControl navigator;
            TreeTableView tree = DevicesTree(out navigator);
            int nPopups = 0;
            // Counts the context-menu events, which must be exactly one per right click.
            navigator.PopupContextMenu += (s, e) => nPopups++;

            // 60 px into the name cell with button 3, a right click.
            Click(tree, Row(tree, pou), 0, 60, 3);
            // Escape closes the menu so it does not stay open.
            Xdo("key Escape");

            Assert.Equal(1, nPopups);
            // The right click also selects the clicked row, and only that row.
            Assert.Equal(new[] { pou }, navigator.SelectedSVNodes.Select(n => n.ObjectGuid));
        }

        [Fact]
        public void MouseInAndOutOfTheDevicesTreeRepaintsItsRowsWithoutMakingThemAgain()
        {
            // Fifty POUs make the tree hold many rows, so rebuilding them would show both in the
            // node identity and in the time.
            Guid[] pous = Enumerable.Range(1, 50).Select(i => _frame.P.AddPou("P" + i, "PROGRAM P" + i + "\nEND_PROGRAM\n")).ToArray();
            INavigatorControl navigator;
            TreeTableView tree = DevicesTree(out navigator);
            TreeTableViewNode row = Row(tree, pous[0]);
            Rectangle cell = row.GetBounds(0, CellBoundsPortion.Cell);
            Point inside = tree.PointToScreen(new Point(cell.X + 60, cell.Y + cell.Height / 2));
            // Right of the tree: left of or above it can lie off the screen, where xdotool takes the coordinate for an option.
            Point outside = tree.PointToScreen(new Point(tree.Width + 20, cell.Y + cell.Height / 2));

            Stopwatch watch = Stopwatch.StartNew();
            for (int i = 0; i < 3; i++)
                Xdo("mousemove " + inside.X + " " + inside.Y + " sleep 0.1 mousemove " + outside.X + " " + outside.Y);

            // The same node instance for the first POU shows the rows were repainted, not made
            // again.
            Assert.Same(row, Row(tree, pous[0]));
            // Three passes in and out must take less than 10 s in all.
            Assert.True(watch.ElapsedMilliseconds < 10000, watch.ElapsedMilliseconds + " ms");
        }

        /// <summary>The middle of the row's name as its renderer draws it (right of its 16-px icon and 6 px), on the screen.</summary>
        static Point NameOnScreen(TreeTableView tree, TreeTableViewNode node)
        {
            // Example: content at X 40 with a name 30 px wide gives 40 + 22 + 15 = 77, where 22 is
            // the 16-px icon plus 6 px.
            Rectangle content = node.GetBounds(0, CellBoundsPortion.All);
            int nWidth = TextRenderer.MeasureText(((INavigatorControlObjectNodeData)node.CellValues[0]).Text, tree.Font).Width;
            return tree.PointToScreen(new Point(content.X + 22 + nWidth / 2, content.Y + content.Height / 2));
        }

        [Fact]
        public void DragFromARowsNameInTheDevicesTreeDropsItsObjectOnAnotherRow()
        {
            // A folder created through the component manager and tied to the same structured view
            // Guid that TaskProject uses for the Devices view.
            IFolderObject folder = (IFolderObject)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(new Guid("{738BEA1E-99BB-4F04-90BB-A7A567E74E3A}"));
            folder.StructuredViewGuid = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
            IStructuredView view = SystemInstances.ObjectMgr.GetStructuredView(_frame.P.Project.Handle, folder.StructuredViewGuid);
            Guid target = Guid.NewGuid();
            // Added directly through the structured view, under the Application, as "Target".
            view.GetNode(_frame.P.Application).AddObject(target, folder, "Target", -1);
            Guid pou = _frame.P.AddPou("P_Moved", "PROGRAM P_Moved\nEND_PROGRAM\n");
            INavigatorControl navigator;
            TreeTableView tree = DevicesTree(out navigator);
            Point from = NameOnScreen(tree, Row(tree, pou));
            Point to = NameOnScreen(tree, Row(tree, target));

            // Pressed on the name, moved off it and onto the folder's name, released there.
            Xdo("mousemove " + from.X + " " + from.Y + " mousedown 1 sleep 0.3 mousemove " + (from.X + 8) + " " + (from.Y - 8) + " sleep 0.3 mousemove "
                + to.X + " " + (to.Y + 8) + " sleep 0.3 mousemove " + to.X + " " + to.Y + " sleep 0.5 mouseup 1");
            // Polls up to 50 times; each pass runs "sleep 0.1" while pumping, giving the drop
            // about 5 s to move the POU.
            for (int i = 0; i < 50 && view.GetNode(pou).Parent.Name != "Target"; i++)
                Xdo("sleep 0.1");

            Assert.Equal("Target", view.GetNode(pou).Parent.Name);
        }

        [Fact]
        public void FocusedNodeWithTheMouseOffTheTreeKeepsTheColumnPressed()
        {
            Guid pou = _frame.P.AddPou("FB3", "FUNCTION_BLOCK FB3\nEND_FUNCTION_BLOCK\n");
            INavigatorControl navigator;
            TreeTableView tree = DevicesTree(out navigator);
            Click(tree, Row(tree, pou), 0, 60);
            // 20 px from the tree's left edge and 40 px above its client top, off the tree; the
            // focused node and column must stay after the mouse leaves.
            Point menu = tree.PointToScreen(new Point(20, -40));
            Xdo("mousemove " + menu.X + " " + menu.Y);

            int nColumn;
            // The node clicked in column 0 must still be the focused one, with column 0 as its
            // focused column.
            Assert.Same(Row(tree, pou), tree.GetFocusedNode(out nColumn));
            Assert.Equal(0, nColumn);
        }
    }
}
