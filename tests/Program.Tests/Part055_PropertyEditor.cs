/*
 * Creates a function block with a property, opens the property's Get accessor and checks that it
 * lands in the two-pane accessor editor with a dotted caption. It then types a body line into the
 * lower pane, closes the view, reopens the project and expects the line back.
 */
using System;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 055 PropertyEditor: a property's Get opens in the accessor editor (declaration above, body
    /// below), which saves what is typed.
    /// </summary>
    public class Part055_PropertyEditor : IDisposable
    {
        static readonly Guid PropertyFactory = new Guid("{60a0a79c-2599-4f02-8d16-43fb48c0a702}");

        readonly EditorFrame _f = new EditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        [Fact]
        public void APropertysGetOpensInItsEditorAndSaves()
        {
            Guid fb = _f.P.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            Guid property = _f.P.Add(PropertyFactory, fb, "P1", Guid.Empty.ToString(), "PROPERTY P1 : INT", LanguageObjectProject.StFactory.ToString());
            Guid get = _f.P.Child(property, "Get");
            IEditorView view = _f.Open(get);
            Assert.Equal("PropertyAccessorEditor", view.GetType().Name);
            Assert.Equal("FB1.P1.Get", view.Caption);
            Assert.Equal(2, view.Panes.Length);
            EditorFrame.Type(view.Panes[1], "P1 := 3;");
            _f.Frame.CloseView(view);

            // Reopening before the second Open makes the final check read what the project stored,
            // not what the closed view still held.
            _f.P.Reopen();
            view = _f.Open(get);
            Assert.Contains("P1 := 3;", EditorFrame.Text(view.Panes[1]));
        }
    }
}
