using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 023 POUEditor: a function block in ST opens in the frame as its declaration above, its
    /// body below; what is typed is kept on reopening; the splitter is kept per object.
    /// </summary>
    public class Part023_POUEditor : IDisposable
    {
        readonly EditorFrame _f = new EditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        [Fact]
        public void AFunctionBlockOpensWithDeclarationAboveBody_AndTypedTextIsKept()
        {
            Guid fb = _f.P.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            IEditorView view = _f.Open(fb);
            Assert.Equal("POUEditor", view.GetType().Name);
            Control[] panes = view.Panes;
            Assert.Contains("FUNCTION_BLOCK FB1", EditorFrame.Text(panes[0]));
            Assert.True(panes[0].PointToScreen(System.Drawing.Point.Empty).Y < panes[1].PointToScreen(System.Drawing.Point.Empty).Y);

            EditorFrame.Type(panes[1], "counter := counter + 1;");
            EditorFrame.Type(panes[0], "(* typed *)");
            _f.Frame.CloseView(view);
            view = _f.Open(fb);
            Assert.Contains("counter := counter + 1;", EditorFrame.Text(view.Panes[1]));
            _f.Frame.CloseView(view);

            _f.P.Reopen();
            view = _f.Open(fb);
            Assert.Contains("(* typed *)", EditorFrame.Text(view.Panes[0]));
            Assert.Contains("counter := counter + 1;", EditorFrame.Text(view.Panes[1]));
        }

        [Fact]
        public void TheSplitterIsKeptPerObject()
        {
            Guid fb1 = _f.P.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            Guid fb2 = _f.P.AddPou("FB2", "FUNCTION_BLOCK FB2\nVAR\nEND_VAR\n");
            IEditorView view = _f.Open(fb1);
            SplitContainerEx split = (SplitContainerEx)view.Panes[0].Parent.Parent;
            int nDistance = split.SplitterDistance + 40;
            split.SplitterDistance = nDistance;
            _f.Frame.CloseView(view);

            view = _f.Open(fb1);
            // Kept as a share of the editor's height, so it comes back to within rounding (restored at the
            // control's own height, then scaled with the page).
            Assert.InRange(((SplitContainerEx)view.Panes[0].Parent.Parent).SplitterDistance, nDistance - 4, nDistance + 4);
            IEditorView other = _f.Open(fb2);
            Assert.NotEqual(nDistance, ((SplitContainerEx)other.Panes[0].Parent.Parent).SplitterDistance);
        }
    }
}
