using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using Xunit;

namespace Program.Tests
{
    public class ZZScratchH3
    {
        static void Shot(string name)
        {
            for (int i = 0; i < 30; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            System.Diagnostics.Process.Start("import", "-window root /tmp/h3/shots/" + name + ".png").WaitForExit();
        }
        static void Run(string g) { ICommand c = SystemInstances.Engine.CommandManager.GetCommand(new Guid(g)); c.ExecuteBatch(c.CreateBatchArguments()); }
        [Fact]
        public void Shots()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                MainFrame f = new MainFrame(); SystemInstances.Engine.Frame = f; f.Show();
                Guid fb = p.AddPou("FB", "FUNCTION_BLOCK FB\nVAR\n\tcounter : INT;\nEND_VAR\n");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(p.Project.Handle, fb);
                ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "counter := 0;\ncounter := 1;\ncounter := 2;\ncounter := 3;";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                Run("{6E684418-BFB4-4ff0-AB89-385AA724BB03}");
                Control find = f.ActiveView.Control;
                find.Controls.Find("_findWhatComboBox", true).Single().Text = "counter";
                Button next = (Button)find.Controls.Find("_findNextButton", true).Single();
                for (int i = 0; i < 6; i++)
                {
                    Console.WriteLine("before: front " + (f.EditorViewInFront == null ? "null" : "ed") + " active " + (f.ActiveView == null ? "null" : f.ActiveView.GetType().Name));
                    if (i == 0) next.PerformClick(); else { try { Type t = find.GetType().Assembly.GetType("PELTELOR.ElreVia.FindReplace.FindReplace"); t.GetMethod("FindNext").Invoke(t.GetProperty("Singleton").GetValue(null), null); } catch (Exception ex) { Console.WriteLine(ex.InnerException); } }
                    Type frt = next.GetType().Assembly == null ? null : find.GetType().Assembly.GetType("PELTELOR.ElreVia.FindReplace.FindReplace");
                    object single = frt.GetProperty("Singleton").GetValue(null);
                    foreach (string fn in new[] { "_nCurrentObject", "_nCurrentBlock", "_nCurrentOffset", "_nCurrentPosition", "_nInitialPosition" }) Console.Write(fn + "=" + frt.GetField(fn, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(single) + " ");
                    Console.WriteLine();
                    IEditorView ev = f.EditorViewInFront;
                    long pos; int len; 
                    if (ev == null) { Console.WriteLine("no editor"); continue; }
                    SynEdControl ed = Descend(ev.Control).OfType<SynEdControl>().FirstOrDefault(x => x.ContainsFocus) ;
                    ev.GetSelection(out pos, out len); long id; short col; PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(pos, out id, out col); Console.WriteLine("sel id " + id + " col " + col + " len " + len);
                    foreach (SynEdControl x in Descend(ev.Control).OfType<SynEdControl>()) Console.WriteLine("  ed line " + x.CaretLine + " pos " + x.CaretPosition + " sel " + x.SelectedText + " focus " + x.ContainsFocus);
                }
                foreach (SearchableTextBlock b in ((IFindReplace)p.Read(fb).Object).GetSearchableTextBlocks()) Console.WriteLine("block ids " + string.Join(",", b.PositionIds) + " offs " + string.Join(",", b.PositionOffsets) + " text " + b.Text.Replace("\n", "|"));
                IMetaObjectStub a = SystemInstances.ObjectMgr.GetMetaObjectStub(p.Project.Handle, fb), b2 = SystemInstances.ObjectMgr.GetMetaObjectStub(p.Project.Handle, fb);
                Console.WriteLine("same stub " + ReferenceEquals(a, b2));
                Shot("findnext");
                SystemInstances.Engine.Frame = null; f.Dispose();
            }
        }
        static System.Collections.Generic.IEnumerable<Control> Descend(Control c) { foreach (Control x in c.Controls) { yield return x; foreach (Control y in Descend(x)) yield return y; } }
    }
}
