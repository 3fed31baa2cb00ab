using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace Program.Tests
{
    public class Part095_Shot : IDisposable
    {
        readonly EditorFrame _f = new EditorFrame();
        public void Dispose() { _f.Dispose(); }

        static void Shot(string stName)
        {
            EditorFrame.Pump();
            Process.Start("import", "-window root /work/main/screenshots/" + stName).WaitForExit();
        }

        [Fact]
        public void Shots()
        {
            _f.Frame.Size = new System.Drawing.Size(900, 600);
            Guid dut = _f.P.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _f.P.Application, "MyStruct", "TYPE MyStruct :\nSTRUCT\n\tcounter : INT; // counts the cycles\n\tflag : BOOL := TRUE;\n\tname : STRING := 'pump';\nEND_STRUCT\nEND_TYPE\n");
            IEditorView view = _f.Open(dut);
            EditorFrame.SynEd(view.Panes[0]).Buffer.Insert(EditorFrame.SynEd(view.Panes[0]).Buffer.GetLineStartOffset(5), "\tspeed : REAL := 1.5;\n");
            SystemInstances.Engine.EditorManager.SaveEditor(view, true);
            _f.Frame.CloseView(view);
            _f.P.Reopen();
            _f.Open(dut);
            Shot("part095_dut_declaration_editor_reopened.png");
            using (OptionsDialog dialog = new OptionsDialog())
            {
                dialog.Show();
                dialog.ShowEditor(dialog.Editors.Select(e => e.Name).ToList().IndexOf("Text editor"));
                Shot("part095_options_text_editor.png");
                dialog.ShowEditor(dialog.Editors.Select(e => e.Name).ToList().IndexOf("Syntax highlighting"));
                Shot("part095_options_syntax_highlighting.png");
            }
        }
    }
}
