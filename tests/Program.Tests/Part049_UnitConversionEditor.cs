/*
 * Drives the unit conversion editor through its window. Each test adds a new unit conversion
 * object to the project of its own EditorFrame, opens it and finds the conversion table by walking
 * the view's control tree. The first test types into the table's cells and the kind's control with
 * Xdo strings. The second sets the table model's node values directly and runs Undo through the
 * view. Both read the result back with Stored, which fetches the conversion named Temp from the
 * object the editor holds, so what they check is the object and not just the controls.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls;
using PELTELOR.ElreVia.UnitConversionObject;
using Xunit;

namespace Program.Tests
{
    // Part 049 UnitConversionEditor: the editor of a unit conversion object, opened in the main
    // window; its table adds conversions and chooses their kind, the kind's control edits the values,
    // and Undo takes an edit back.
    public class Part049_UnitConversionEditor : IDisposable
    {
        /// <summary>
        /// Command id passed to ExecuteStandardCommand in the second test, which then expects the
        /// last factor edit to be taken back.
        /// </summary>
        static readonly Guid EditUndo = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");

        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own frame, and
        /// Dispose tears it down afterwards.
        /// </summary>
        readonly EditorFrame _f = new EditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        /// <summary>
        /// Depth-first search: the control itself is tested first, then each child subtree in
        /// order. It returns the first match, or null when no control in the subtree is a T, which
        /// the Assert.NotNull below relies on.
        /// </summary>
        static T Find<T>(Control control) where T : Control
        {
            if (control is T)
                return (T)control;
            return control.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
        }

        /// <summary>The conversion as the editor holds the object.</summary>
        static IUnitConversionBase Stored(IEditorView view)
        {
            // The cast requires the editor's object to be a unit conversion object. Reading
            // through GetObjectToRead shows what the editor has written into the object rather
            // than what its controls display.
            return ((IUnitConversionObject)view.GetObjectToRead().Object).GetConversion("Temp");
        }

        [Fact]
        public void NameKindAndFactorTypedInTheWindowAreKept()
        {
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(Part011_UnitConversionObject.UnitConversionFactory);
            Guid guid = SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, _f.P.Application, Guid.NewGuid(), factory.Create(), "Units", -1);
            IEditorView view = _f.Open(guid);
            TreeTableView table = Find<TreeTableView>(view.Control);
            // A lambda, so it yields the table's last node at the moment it is called rather than
            // the one present when the table was found.
            Func<TreeTableViewNode> last = () => table.Nodes[table.Nodes.Count - 1];

            // The name in the new row, the kind "factor" picked from the kind cell's list, then the factor.
            TreeTableCells.Click(table, last(), 0);
            // Typing the name and pressing Return commits it into the new row's first cell.
            TreeTableCells.Xdo("type Temp");
            TreeTableCells.Xdo("key Return");
            // The row is looked up by the model value of column 0 rather than by position; Single
            // throws if no row, or more than one row, holds Temp.
            TreeTableViewNode row = table.Nodes.Single(n => Equals(table.GetModelNode(n).GetValue(0), "Temp"));
            TreeTableCells.Click(table, row, 1);
            // Two steps down the kind cell's list and Return pick a kind; the find below expects
            // it to be the factor kind's control.
            TreeTableCells.Xdo("key Down Down Return");
            TypeOnlyFactorControl control = Find<TypeOnlyFactorControl>(view.Control);
            Assert.NotNull(control);
            // The factor's input box is the private field _factorVar, read by reflection. If that
            // field is renamed, GetField returns null and GetValue throws.
            Control factor = (Control)typeof(TypeOnlyFactorControl).GetField("_factorVar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(control);
            // A screen point 10 pixels in from the box's left edge and halfway down it is where
            // the mouse clicks, to give the box focus.
            System.Drawing.Point point = factor.PointToScreen(new System.Drawing.Point(10, factor.Height / 2));
            TreeTableCells.Xdo("mousemove " + point.X + " " + point.Y + " click 1");
            TreeTableCells.Xdo("key ctrl+a type 2.5");
            // Tab leaves the box; the assertion then expects 2.5 in the stored factor object.
            TreeTableCells.Xdo("key Tab");

            Assert.Equal("2.5", ((TypeOnlyFactorObject)Stored(view).ConversionType).Factor);
        }

        [Fact]
        public void TheTableAddsAConversionOfEachKindAndUndoTakesAValueBack()
        {
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(Part011_UnitConversionObject.UnitConversionFactory);
            Guid guid = SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, _f.P.Application, Guid.NewGuid(), factory.Create(), "Units", -1);
            IEditorView view = _f.Open(guid);
            TreeTableView table = Find<TreeTableView>(view.Control);
            ConversionTableModel model = (ConversionTableModel)table.Model;

            // The model's last child is taken as the row to fill. Column 0 gets the name and
            // column 1 the kind.
            ConversionTableNode node = (ConversionTableNode)model.Sentinel.GetChild(model.Sentinel.ChildCount - 1);
            node.SetValue(0, "Temp");
            table.GetViewNode(node).Selected = true;
            // Selecting the row and pumping messages lets the editor show the controls of the
            // selected row before the kind is changed.
            EditorFrame.Pump();
            // The kinds by their factories' indices: factor, offset, factor and offset.
            node.SetValue(1, 20);
            // Each SetValue on column 1 replaces the kind, and the find after it expects that
            // kind's control in the view.
            Assert.NotNull(Find<TypeOnlyFactorControl>(view.Control));
            node.SetValue(1, 10);
            Assert.NotNull(Find<TypeOnlyOffsetControl>(view.Control));
            node.SetValue(1, 30);
            TypeOffsetAndFactorControl control = Find<TypeOffsetAndFactorControl>(view.Control);
            Assert.IsType<TypeOffsetAndFactorObject>(Stored(view).ConversionType);

            // Setting Factor on the control writes through to the stored object. The conversion
            // setting text "* 2 + 0" follows from factor 2 and an offset of 0.
            control.Factor = "2";
            Assert.Equal("2", ((TypeOffsetAndFactorObject)Stored(view).ConversionType).Factor);
            Assert.Equal("* 2 + 0", Stored(view).ConversionSetting);

            // One undo takes back only the factor change: both the stored factor and the control
            // return to 1, the value before the edit.
            view.ExecuteStandardCommand(EditUndo);

            Assert.Equal("1", ((TypeOffsetAndFactorObject)Stored(view).ConversionType).Factor);
            Assert.Equal("1", control.Factor);
        }
    }
}
