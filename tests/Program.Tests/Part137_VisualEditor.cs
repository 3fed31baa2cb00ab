using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 137 VisualEditor: a visualization (Add Object > Visualization of part 073) opens in the visual editor as
    /// a double click opens it; the editor draws its elements through the element painter as offline paint
    /// commands of part 007, moves them by drag with undo, and runs the part's commands (select all, align left,
    /// background). The elements are plain rectangles with a fill colour and a text (Box below): the elements of
    /// 064's creators need the element types installed in the visual element repository (part 122, not built).
    /// </summary>
    public class Part137_VisualEditor : IDisposable
    {
        static readonly Guid VisualObjectFactory = new Guid("{C351E8A2-C063-47de-A429-EE0BED555955}");
        static readonly Guid SelectAll = new Guid("{04F25B75-8EBF-41f2-86B5-8A7B4153C1D2}");
        static readonly Guid AlignLeft = new Guid("{C2B51FC7-2F6A-4035-9E17-15A524FE49C0}");
        static readonly Guid Background = new Guid("{DF2EB79B-29DA-4c1c-84AF-CC6D606890CC}");
        static readonly Guid Undo = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");

        readonly TaskProject _p = new TaskProject(4);
        readonly MainFrame _frame = new MainFrame();
        readonly Guid _visu;

        public Part137_VisualEditor()
        {
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            _visu = _p.Add(VisualObjectFactory, _p.Application, "Visualization");
        }

        public void Dispose()
        {
            // The test's boxes leave before the editor saves the visualization when it closes (they can't be stored).
            foreach (IEditorView view in _frame.GetEditorViews())
            {
                IVisualElemList list = ((VisualEditor)view).CurrentVisualObject.VisualElemList;
                while (list.Count > 0)
                    list.Remove(list[0]);
                _frame.CloseView(view);
            }
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _p.Dispose();
        }

        /// <summary>
        /// An element: a rectangle with its fill colour and text as the element members the painter reads, and its fill
        /// colour as its one property (a property node of the property view, as 064's GenericVisualElem gives its tree).
        /// </summary>
        class Box : IVisualElem2
        {
            class Member : IVisualElemMember
            {
                public object Value { get; set; }
                public long Id { get { return 0; } }
            }

            Rectangle _rect;
            readonly Dictionary<string, object> _members = new Dictionary<string, object>();

            public Box(Rectangle rect, Color fill, string stText)
            {
                _rect = rect;
                _members["m_StaticColors.NormalColors.dwFillColor"] = new System.Collections.ArrayList { (uint)fill.ToArgb() };
                if (stText != null)
                    _members["m_StaticTexts.pstText"] = stText;
            }

            public Rectangle Rect { get { return _rect; } }
            public bool Selected { get; set; }
            public Guid OwningObjectGuid { get; set; }
            public Guid Identification { get; set; } = Guid.NewGuid();
            public string ElementName { get { return "Box"; } }
            public bool IsClicked(int x, int y) { return _rect.Contains(x, y); }
            public bool IsClickedToModify(int x, int y) { return false; }
            public bool IsClickedToEdit(int x, int y, ref Rectangle rect) { return false; }
            public bool IsToUpdate(VisualUpdateFlags updateFlags) { return false; }
            public void GetRect(ref Rectangle rect, bool bOriginal, bool bNormalize) { rect = _rect; }
            public void PaintSelection(Graphics g) { }
            public void Offset(int xOffset, int yOffset) { _rect.Offset(xOffset, yOffset); }
            public IInputConfiguration InputConfiguration { get { return null; } }
            public Cursor GetCursor(int x, int y, ref CursorState csState) { return null; }
            public string InstanceName { get; set; }
            public string TypeName { get { return "VisuFbElemSimple"; } }
            public bool Repaint { get; set; }
            public IVisualElemMember GetVisualElemMember(string stPath)
            {
                object value;
                return _members.TryGetValue(stPath, out value) ? new Member { Value = value } : null;
            }
            public bool IsFrame { get { return false; } }
            public IVisualFrameInfo FrameInformation { get { return null; } }
            public ITypeNodeTree DescriptionTree { get { return null; } }
            public void Update(VisualUpdateFlags updateFlags) { }
            public IInputConfiguration GetInputConfiguration(ITypeNodeTree tntAccording) { return null; }
            public string Text { get { return (string)GetVisualElemMember("m_StaticTexts.pstText")?.Value; } }
            public void Init(PELTELOR.ElreVia.Core.LanguageModel.ISignature signature, string stIdentifier, Guid owningObjectGuid) { }
            public object GetPropertyRootNode()
            {
                IPropertyViewNodeItemFactory factory = (IPropertyViewNodeItemFactory)ComponentManager.Singleton.CreateInstance(new Guid("{2464F36C-FAA7-4680-AB6D-44DA67CA9035}"));
                IPropertyViewNode root = factory.CreatePropertyViewNode();
                root.Item = factory.CreatePropertyViewItem();
                root.Item.Name = ElementName;
                IPropertyViewNode fill = factory.CreatePropertyViewNode();
                fill.Item = factory.CreatePropertyViewItem();
                fill.Item.Name = "Fill colour";
                fill.Item.Type = PropertyViewType.Color;
                fill.Item.DataObject = Color.FromArgb((int)(uint)((System.Collections.ArrayList)_members["m_StaticColors.NormalColors.dwFillColor"])[0]);
                root.AppendChild(fill);
                return root;
            }
            public System.Collections.ArrayList PropertiesChanged(object[] changedNodes, System.Collections.ArrayList values)
            {
                System.Collections.ArrayList old = new System.Collections.ArrayList();
                for (int i = 0; i < changedNodes.Length; i++)
                {
                    old.Add(((IPropertyViewNode)changedNodes[i]).Item.DataObject);
                    _members["m_StaticColors.NormalColors.dwFillColor"] = new System.Collections.ArrayList { (uint)((Color)values[i]).ToArgb() };
                }
                return old;
            }
        }

        VisualEditor Open()
        {
            IEditorView view = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, _visu), Guid.Empty, null);
            EditorFrame.Pump();
            Assert.Same(view, _frame.ActiveView);
            return Assert.IsType<VisualEditor>(view);
        }

        static Box Add(VisualEditor editor, Box box)
        {
            ((IVisualObject)editor.GetObjectToModify().Object).VisualElemList.Add(box);
            editor.Invalidate();
            return box;
        }

        static void Run(Guid command)
        {
            IStandardCommand cmd = (IStandardCommand)ComponentManager.Singleton.CreateInstance(command);
            Assert.True(cmd.Enabled);
            cmd.ExecuteBatch(new string[0]);
            EditorFrame.Pump();
        }

        static void Mouse(VisualEditor editor, string stEvent, int x, int y)
        {
            typeof(Control).GetMethod("On" + stEvent, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(editor, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        [Fact]
        public void OpenedVisualizationShowsItsRectangleAndText()
        {
            VisualEditor editor = Open();
            Add(editor, new Box(new Rectangle(20, 20, 100, 60), Color.Red, null));
            Add(editor, new Box(new Rectangle(20, 120, 200, 40), Color.Yellow, "Hello"));

            using (Bitmap bmp = new Bitmap(editor.Width, editor.Height))
            {
                editor.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(70, 50).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(20, 50).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(150, 50).ToArgb());
                // The text is drawn in black over the yellow fill, in the middle of its box.
                int nDark = Enumerable.Range(60, 120).SelectMany(x => Enumerable.Range(125, 30).Select(y => bmp.GetPixel(x, y)))
                    .Count(c => c.R < 128 && c.G < 128);
                Assert.True(nDark > 10, "text pixels: " + nDark);
                Assert.Equal(Color.Yellow.ToArgb(), bmp.GetPixel(30, 125).ToArgb());
            }
        }

        [Fact]
        public void ElementPropertiesShowsTheSelectedRectangleAndANewFillColourRepaintsIt()
        {
            Guid propertyViewFactory = new Guid("{458169A4-3ABD-4340-AB70-8B75496D76AA}");
            VisualEditor editor = Open();
            Add(editor, new Box(new Rectangle(20, 20, 100, 60), Color.Red, null));
            Add(editor, new Box(new Rectangle(20, 120, 200, 40), Color.Yellow, "Hello"));

            // The user clicks the red rectangle, then picks View > Element Properties.
            Mouse(editor, "MouseDown", 50, 40);
            Mouse(editor, "MouseUp", 50, 40);
            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "view", "elementproperties" });
            command.ExecuteBatch(command.CreateBatchArguments());
            IPropertyViewEx view = (IPropertyViewEx)_frame.GetViews(propertyViewFactory).Single();
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (view.GetPropertyModelProvider() != editor && watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.Same(view, _frame.ActiveView);
            Assert.Same(editor, view.GetPropertyModelProvider());
            TreeTableView grid = Descendants(((IView)view).Control).OfType<TreeTableView>().Single();
            TreeTableViewNode fillRow = Rows(grid.Nodes).Single(row => grid.Model.GetColumnRenderer(0).GetStringRepresentation(row, 0) == "Fill colour");
            Assert.Equal(Color.Red.ToArgb(), ((Color)grid.GetModelNode(fillRow).GetValue(1)).ToArgb());

            // The colour editor's dialog gives blue: the grid sets the accepted value into the node.
            grid.GetModelNode(fillRow).SetValue(1, Color.Blue);
            EditorFrame.Pump();

            using (Bitmap bmp = new Bitmap(editor.Width, editor.Height))
            {
                editor.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(70, 50).ToArgb());
                Assert.Equal(Color.Yellow.ToArgb(), bmp.GetPixel(30, 125).ToArgb());
            }
        }

        static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        static IEnumerable<TreeTableViewNode> Rows(IEnumerable<TreeTableViewNode> nodes)
        {
            foreach (TreeTableViewNode node in nodes)
            {
                yield return node;
                foreach (TreeTableViewNode child in Rows(node.Nodes))
                    yield return child;
            }
        }

        [Fact]
        public void DraggedElementMovesAndUndoMovesItBack()
        {
            VisualEditor editor = Open();
            Box box = Add(editor, new Box(new Rectangle(20, 20, 100, 60), Color.Red, null));

            Mouse(editor, "MouseDown", 50, 40);
            Mouse(editor, "MouseUp", 80, 90);
            Assert.Equal(new Rectangle(50, 70, 100, 60), box.Rect);

            Assert.True(_frame.ActiveView.CanExecuteStandardCommand(Undo));
            _frame.ActiveView.ExecuteStandardCommand(Undo);
            Assert.Equal(new Rectangle(20, 20, 100, 60), box.Rect);
        }

        [Fact]
        public void SelectAllAndAlignLeftLineUpTheLeftEdges()
        {
            VisualEditor editor = Open();
            Box first = Add(editor, new Box(new Rectangle(40, 20, 100, 60), Color.Red, null));
            Box second = Add(editor, new Box(new Rectangle(90, 120, 80, 40), Color.Yellow, "Hello"));

            Run(SelectAll);
            Assert.Equal(2, editor.SelectedElements.Length);
            Run(AlignLeft);

            Assert.Equal(40, second.Rect.Left);
            Assert.Equal(new Rectangle(40, 20, 100, 60), first.Rect);
        }

        [Fact]
        public void AlignIsDisabledWithOneSelectedElement()
        {
            VisualEditor editor = Open();
            Add(editor, new Box(new Rectangle(40, 20, 100, 60), Color.Red, null));

            Run(SelectAll);

            Assert.Single(editor.SelectedElements);
            Assert.False(((IStandardCommand)ComponentManager.Singleton.CreateInstance(AlignLeft)).Enabled);
        }

        [Fact]
        public void ReplaceAllTraceElementsTellsThatNoneWasReplacedWhereThereIsNoTrace()
        {
            Open();
            IMessageService old = SystemInstances.Engine.MessageService;
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            try
            {
                Run(new Guid("{782E71EA-2B8D-400E-A630-404A21FC699B}"));
            }
            finally
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(old);
            }

            Assert.Equal("No trace element was replaced.", Assert.Single(messages.Informations));
        }

        [Fact]
        public void BackgroundColourIsKeptAfterReopening()
        {
            Open();

            TaskEditorFrame.WithDialog("BackgroundEditor", dialog =>
            {
                TaskEditorFrame.Field<CheckBox>(dialog, "_cbColor").Checked = true;
                TaskEditorFrame.Field<ColorPicker>(dialog, "colorPicker").Color = Color.Red;
                dialog.AcceptButton = null;
                dialog.DialogResult = DialogResult.OK;
            }, () => Run(Background));
            _p.Reopen();

            IBackgroundSettings settings = ((IVisualElemList3)_p.Read<IVisualObject>(_visu).VisualElemList).Background;
            Assert.True(settings.UseBackgroundColor);
            Assert.Equal(Color.Red.ToArgb(), settings.BackgroundColor);
        }
    }
}
