/*
 * Tests the properties view and several property editing controls. The main test builds an SFC
 * program, opens it in an EditorFrame, focuses the chart and selects its Init step, and waits
 * until a properties view reports the SFC editor as its provider. It then runs the batch command,
 * edits the Name row through the grid's column editor, and reads the project back. The other tests
 * build controls directly and drive them through child controls found by name: a font picker,
 * gradient dialogs, an access rights model, a colour-font editor, a font list and a target font
 * dialog. Descendants, Rows and FindStep walk control, row and cell trees depth-first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.SFCObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 046 property view: View > Element Properties (batch "view elementproperties") opens the
    /// properties view, which shows the properties that the front editor's property model provider gives
    /// (here the SFC editor's selected step, the visual editor of part 137 not being built), and a value
    /// changed in the view's grid reaches the provider's model.
    /// </summary>
    public class Part046_PropertyView : IDisposable
    {
        /// <summary>
        /// SfcFactory goes to the POU Add call, ElementFactory creates the chart elements through
        /// the component manager, and PropertyViewFactory finds the properties view among the
        /// frame's views.
        /// </summary>
        static readonly Guid SfcFactory = new Guid("{BA020298-5C00-4558-8DA5-551CFF5B4AA9}");
        static readonly Guid ElementFactory = new Guid("{BAB5042C-F193-4f33-8783-01175F3B3267}");
        static readonly Guid PropertyViewFactory = new Guid("{458169A4-3ABD-4340-AB70-8B75496D76AA}");

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own frame, and Dispose
        /// releases it.
        /// </summary>
        readonly EditorFrame _ef = new EditorFrame();

        public void Dispose()
        {
            _ef.Dispose();
        }

        /// <summary>
        /// The walk is lazy and pre-order: each child is yielded before its own children, and the
        /// tree is walked through Controls at the time of enumeration.
        /// </summary>
        static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        /// <summary>
        /// This is the same pre-order walk over grid rows, so nested property rows are searched as
        /// well as top-level ones.
        /// </summary>
        static IEnumerable<TreeTableViewNode> Rows(IEnumerable<TreeTableViewNode> nodes)
        {
            foreach (TreeTableViewNode node in nodes)
            {
                yield return node;
                foreach (TreeTableViewNode child in Rows(node.Nodes))
                    yield return child;
            }
        }

        /// <summary>The text of a row's cell as the grid shows it (through the column's renderer).</summary>
        static string Cell(TreeTableView grid, TreeTableViewNode row, int nColumnIndex)
        {
            // The column's renderer gives the displayed text, so comparisons match what the user
            // sees rather than the raw node value.
            return grid.Model.GetColumnRenderer(nColumnIndex).GetStringRepresentation(row, nColumnIndex);
        }

        static TreeTableViewNode NameRow(TreeTableView grid, string stName)
        {
            // This gives null while the grid has no model, before a provider is shown. Otherwise
            // it returns the first row whose column 0 reads "Name" and whose column 1 equals the
            // wanted name.
            return grid.Model == null ? null : Rows(grid.Nodes).FirstOrDefault(row => Cell(grid, row, 0) == "Name" && Cell(grid, row, 1) == stName);
        }

        [Fact]
        public void ElementPropertiesShowsTheSelectedStepAndANewNameReachesTheChart()
        {
            // Program P gets an SFC implementation and one INT variable x. The chart below is then
            // filled in order: step Init (the initial step) at index 0, transition "x > 5" at 1,
            // and a jump named Init at 2. The final assertions rely on those indices.
            Guid pou = _ef.P.Add(LanguageObjectProject.PouFactory, _ef.P.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\n\tx : INT;\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_ef.P.Project.Handle, pou);
            ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCStep init = factory.CreateStep();
            init.Name.Value.Value = "Init";
            init.InitStep = true;
            root.AppendElement(init);
            ISFCTransition trans = factory.CreateTransition();
            trans.Name.Value.Value = "x > 5";
            root.AppendElement(trans);
            ISFCJump jump = factory.CreateJump();
            jump.Name.Value.Value = "Init";
            root.AppendElement(jump);
            // The modified object is committed before the editor opens, so the editor shows the
            // three elements.
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            IEditorView editorView = _ef.Open(pou);

            // The user selects the step in the chart (the properties view follows the focused editor
            // pane), then picks View > Element Properties, which brings the view to the front.
            GfxEdControl chart = Descendants(editorView.Control).OfType<GfxEdControl>().Single();
            // FindStep goes down the nested cells, because the step's cell need not be a direct
            // child of the chart.
            GfxCell stepCell = FindStep(chart.Cells);
            Stopwatch watch = Stopwatch.StartNew();
            // The properties view follows the focused editor pane, so the loop activates the
            // frame, focuses the chart and pumps messages until the chart holds focus or 5 seconds
            // pass.
            while (!chart.ContainsFocus && watch.ElapsedMilliseconds < 5000)
            {
                _ef.Frame.Activate();
                chart.Focus();
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Setting the focused cell and then selecting it makes the step the editor's selection
            // that the provider reports.
            chart.FocusedCell = stepCell;
            chart.SelectCell(stepCell, true);
            watch.Restart();
            // The view picks up its provider through the message loop, so this waits up to 5
            // seconds for a properties view whose provider is the SFC editor.
            while (!_ef.Frame.GetViews(PropertyViewFactory).OfType<IPropertyViewEx>().Any(v => v.GetPropertyModelProvider() is PELTELOR.ElreVia.SFCEditor.SFCEditor)
                && watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }

            // The command is looked up by its batch words, checked as enabled for this state, and
            // run with freshly created batch arguments.
            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "view", "elementproperties" });
            Assert.True(((IStandardCommand)command).Enabled);
            command.ExecuteBatch(command.CreateBatchArguments());
            // Single fails unless exactly one properties view exists, and it must be the frame's
            // active view after the command.
            IView view = _ef.Frame.GetViews(PropertyViewFactory).Single();
            Assert.Same(view, _ef.Frame.ActiveView);
            Assert.IsAssignableFrom<PELTELOR.ElreVia.SFCEditor.SFCEditor>(((IPropertyViewEx)view).GetPropertyModelProvider());
            TreeTableView grid = Descendants(view.Control).OfType<TreeTableView>().Single();
            // The Name row is found by its displayed value "Init", which shows that the grid lists
            // the selected step's properties.
            TreeTableViewNode nameRow = NameRow(grid, "Init");
            Assert.NotNull(nameRow);

            // The grid edits the cell with its column's editor and sets the accepted value into the node.
            ITreeTableViewEditor editor = grid.Model.GetColumnEditor(1);
            bool bEditComplete = false;
            // BeginEdit gets '\0' as the starting key and returns the editing control. Its text is
            // replaced, AcceptEdit turns that text into a value, and SetValue on the model node
            // passes the value to the provider's model.
            Control edit = editor.BeginEdit(nameRow, 1, '\0', ref bEditComplete);
            edit.Text = "Start";
            grid.GetModelNode(nameRow).SetValue(1, editor.AcceptEdit(nameRow, edit));
            // Pumping lets the change travel from the view to the project before it is read back.
            EditorFrame.Pump();

            // Reading the object anew shows the stored state, where the step at index 0 is
            // renamed. The jump at index 2 keeps "Init", so the rename does not follow into jumps.
            ISFCSegment changed = ((ISFCImplementationObject)((IPOUObject)_ef.P.Read(pou).Object).Implementation).Root;
            Assert.Equal("Start", changed.GetElement(0).Name.Value.Value.ToString());
            Assert.Equal("Init", changed.GetElement(2).Name.Value.Value.ToString());
        }

        /// <summary>
        /// This is a minimal named font with fixed Arial, black and regular style. Only Identifier,
        /// LocalizedName and Size are set per instance.
        /// </summary>
        class StyleFont : PELTELOR.ElreVia.VisualElem.INamedFontDescription
        {
            public string Identifier { get; set; }
            public string LocalizedName { get; set; }
            public object Color { get { return System.Drawing.Color.Black; } }
            public string Name { get { return "Arial"; } }
            public int Size { get; set; }
            public System.Drawing.FontStyle Style { get { return System.Drawing.FontStyle.Regular; } }
        }

        [Fact]
        public void TheFontPickerOfTheStyleFontSelectionKeepsNamedFontsByIdentifierAndAddsExplicitOnes()
        {
            Platform.Start();
            PELTELOR.ElreVia.VisualElem.Trace.Common.StyleFontSelectionControl control = new PELTELOR.ElreVia.VisualElem.Trace.Common.StyleFontSelectionControl();
            IFontPicker picker = control.FontPicker;
            int nChanges = 0;
            control.SelectedFontChanged += (s, e) => nChanges++;
            StyleFont normal = new StyleFont { Identifier = "Font-Standard", LocalizedName = "Standard", Size = 12 };
            StyleFont title = new StyleFont { Identifier = "Font-Title", LocalizedName = "Title", Size = 20 };
            // After Initialize, the first font of the list is selected.
            picker.Initialize(new[] { normal, title });
            Assert.Same(normal, picker.NamedFontSelection);

            // A different object with the same Identifier but another name and size selects the
            // instance already known to the picker, so matching goes by Identifier.
            picker.NamedFontSelection = new StyleFont { Identifier = "Font-Title", LocalizedName = "Other", Size = 8 };
            Assert.Same(title, picker.NamedFontSelection);

            // Choosing an explicit font clears the named selection.
            picker.ExplicitFontSelection = new PELTELOR.ElreVia.VisualElem.FontDescription("Courier", 9, System.Drawing.FontStyle.Bold, System.Drawing.Color.Red);
            Assert.Null(picker.NamedFontSelection);
            Assert.Equal(new object[] { "Courier", 9, System.Drawing.FontStyle.Bold },
                new object[] { picker.ExplicitFontSelection.Name, picker.ExplicitFontSelection.Size, picker.ExplicitFontSelection.Style });
            // At least two change events are expected, one per selection change above; the exact
            // count is not checked.
            Assert.True(nChanges >= 2);
        }

        [Fact]
        public void TheGradientDialogGivesARadialGradientAroundTheChosenStandardCentre()
        {
            Platform.Start();
            // This starts from a linear two-colour gradient centred at (50, 50). Index 1 of the
            // type box and index 2 of the standard radial box are expected to give Radial with
            // centre (100, 0), while the first colour and the two-colour mode stay unchanged.
            GradientView gradient = new GradientView(new ColorOrNamedColor(System.Drawing.Color.Red), new ColorOrNamedColor(System.Drawing.Color.Blue), 0,
                new System.Drawing.Point(50, 50), GradientLookType.Linear, UseTwoColor.TwoColors, 0, new ColorOrNamedColor(System.Drawing.Color.Black), null);
            using (GradientEditorDialog dialog = new GradientEditorDialog(gradient))
            {
                Descendants(dialog).OfType<ComboBox>().Single(c => c.Name == "GradientWnd_Type").SelectedIndex = 1;
                Descendants(dialog).OfType<ComboBox>().Single(c => c.Name == "GradientWnd_Std_radial").SelectedIndex = 2;
                GradientView result = dialog.Gradient;
                Assert.Equal(GradientLookType.Radial, result.GradientType);
                Assert.Equal(new System.Drawing.Point(100, 0), result.Center);
                Assert.Equal(System.Drawing.Color.Red.ToArgb(), result.Color_1.Color.Value.ToArgb());
                Assert.Equal(UseTwoColor.TwoColors, result.UseTwoColors);
            }
        }

        [Fact]
        public void ARankedAccessRightsEditWithoutAGroupNamedNoneSetsTheRight()
        {
            Platform.Start();
            // Two groups, Admin with rank 0 and Operator with rank 1, both start Invisible. Node 0
            // is marked as the changed one before its Operable column is set, and its right
            // becomes Operable.
            AccessRightsModel model = new AccessRightsModel();
            model.Initialize(new System.Collections.ArrayList {
                new PELTELOR.ElreVia.VisualElem.VisuAccessRightInfo("Admin", 0, PELTELOR.ElreVia.VisualElem.VisuAccessRightType.Invisible),
                new PELTELOR.ElreVia.VisualElem.VisuAccessRightInfo("Operator", 1, PELTELOR.ElreVia.VisualElem.VisuAccessRightType.Invisible) }, true);
            model.SetChangedNodeIndex(0);
            model.GetAllNodes()[0].SetValue(AccessRightsNode.COLIDX_OPERABLE, true);
            Assert.Equal(PELTELOR.ElreVia.VisualElem.VisuAccessRightType.Operable, model.GetAllNodes()[0].GetNodeAccessRight());
        }

        [Fact]
        public void AClearedFontTextKeepsTheFontAndAnEmptyFontListSelectsNone()
        {
            Platform.Start();
            // The text box carries the font view in its Tag, and AcceptEdit reads it from the
            // panel. With empty text a font is still returned, with size 16 as asserted.
            ColorFontView font = new ColorFontView(System.Drawing.Color.Black, new System.Drawing.Font("Arial", 12));
            using (Panel panel = new Panel())
            {
                panel.Controls.Add(new TextBox { Tag = font, Text = string.Empty });
                Assert.Equal(16f, ((ColorFontView)ColorFontViewEditor.ColorFontEditor.AcceptEdit(null, panel)).Font.Size);
            }
            // A picker built from an empty list of named fonts has no explicit font selected.
            using (FontPicker picker = new FontPicker(new PELTELOR.ElreVia.VisualElem.INamedFontDescription[0]))
                Assert.Null(picker.ExplicitFontSelection);
        }

        [Fact]
        public void TheGradientDialogInOneColourModeShadesANewFirstColour()
        {
            Platform.Start();
            // This is a one-colour gradient with brightness value 25. Setting the first colour to
            // blue is expected to make the brightness colour (0, 0, 127).
            GradientView gradient = new GradientView(new ColorOrNamedColor(System.Drawing.Color.Red), new ColorOrNamedColor(System.Drawing.Color.Blue), 0,
                new System.Drawing.Point(50, 50), GradientLookType.Linear, UseTwoColor.OneColor, 25, new ColorOrNamedColor(System.Drawing.Color.Black), null);
            using (GradientEditorDialog dialog = new GradientEditorDialog(gradient))
            {
                Descendants(dialog).OfType<ColorPicker>().Single(c => c.Name == "GradientWnd_col1").Color = System.Drawing.Color.Blue;
                Assert.Equal(System.Drawing.Color.FromArgb(0, 0, 127).ToArgb(), dialog.Gradient.Color_Brightness.Color.Value.ToArgb());
            }
        }

        /// <summary>
        /// One class serves both as the font list (TargetFonts) and as its entries. Sizes and
        /// styles are '|'-separated strings, and every entry offers bold and italic.
        /// </summary>
        class TargetFont : PELTELOR.ElreVia.VisualElem.IVisualTargetFont, PELTELOR.ElreVia.VisualElem.IVisualTargetFonts
        {
            public string FontName { get; set; }
            public string WindowsMatchingFontName { get { return "Arial"; } }
            public string Sizes { get; set; }
            public string Styles { get { return "bold|italic"; } }
            public PELTELOR.ElreVia.VisualElem.IVisualTargetFont[] TargetFonts { get; set; }
        }

        [Fact]
        public void TheTargetFontDialogKeepsSizeAndStyleForAnotherFontAndTakesNoOKWithoutASize()
        {
            Platform.Start();
            // Arial offers sizes 10 and 12, Courier 12 and 14, and Symbol only 8.
            TargetFont fonts = new TargetFont { TargetFonts = new[] { new TargetFont { FontName = "Arial", Sizes = "10|12" },
                new TargetFont { FontName = "Courier", Sizes = "12|14" }, new TargetFont { FontName = "Symbol", Sizes = "8" } } };
            ColorFontView font = new ColorFontView(System.Drawing.Color.Black, new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Bold));
            font.FontName = "Arial";
            using (TargetFontDialog dialog = new TargetFontDialog(fonts, null))
            {
                dialog.ColorFontView = font;
                ListBox fontList = Descendants(dialog).OfType<ListBox>().Single(l => l.Name == "_lbvFont");
                Button ok = Descendants(dialog).OfType<Button>().Single(b => b.Name == "_okButton");
                // Courier offers 12, so size 12 and bold carry over and OK stays enabled. Symbol
                // offers no 12, so choosing it disables OK.
                fontList.SelectedIndex = 1;
                Assert.Equal(new object[] { "Courier", 12f, System.Drawing.FontStyle.Bold, true },
                    new object[] { dialog.ColorFontView.FontName, dialog.ColorFontView.Font.Size, dialog.ColorFontView.Font.Style, ok.Enabled });
                fontList.SelectedIndex = 2;
                Assert.False(ok.Enabled);
            }
        }

        /// <summary>
        /// This searches depth-first through nested cells and returns the first SFC cell whose item
        /// is a step named Init, or null when none exists.
        /// </summary>
        static GfxCell FindStep(GfxCellCollection cells)
        {
            foreach (GfxCell cell in cells)
            {
                PELTELOR.ElreVia.SFCEditor.SFCCell sfcCell = cell as PELTELOR.ElreVia.SFCEditor.SFCCell;
                if (sfcCell != null && sfcCell.Item is ISFCStep && ((ISFCStep)sfcCell.Item).Name.Value.Value.ToString() == "Init")
                    return cell;
                GfxCell found = FindStep(cell.Cells);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
