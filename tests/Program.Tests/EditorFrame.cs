using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;

namespace Program.Tests
{
    /// <summary>
    /// A shown main frame over a project with an Application, in which editors open as a double click
    /// in a navigator opens them (the frame's OpenEditorView with the default editor factory).
    /// </summary>
    public class EditorFrame : IDisposable
    {
        public readonly LanguageObjectProject P = new LanguageObjectProject();
        public readonly MainFrame Frame = new MainFrame();

        public EditorFrame()
        {
            SystemInstances.Engine.Frame = Frame;
            Frame.Show();
        }

        public void Dispose()
        {
            foreach (IEditorView view in Frame.GetType().GetField("_editorViews", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(Frame) is System.Collections.Generic.List<IEditorView> views ? views.ToArray() : new IEditorView[0])
                Frame.CloseView(view);
            SystemInstances.Engine.Frame = null;
            Frame.Dispose();
            P.Dispose();
        }

        public IEditorView Open(Guid objectGuid)
        {
            IEditorView view = Frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(P.Project.Handle, objectGuid), Guid.Empty, null);
            Xunit.Assert.NotNull(view);
            Pump();
            return view;
        }

        public static void Pump()
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 200)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>The syntax editor within a pane.</summary>
        public static SynEdControl SynEd(Control pane)
        {
            if (pane is SynEdControl)
                return (SynEdControl)pane;
            return pane.Controls.Cast<Control>().Select(SynEd).FirstOrDefault(c => c != null);
        }

        /// <summary>Types the text at the end of the pane's text, as the keyboard does.</summary>
        public static void Type(Control pane, string stText)
        {
            SynEdControl synEd = SynEd(pane);
            synEd.Buffer.Insert(synEd.Text.Length, stText);
        }

        public static string Text(Control pane)
        {
            return SynEd(pane).Text;
        }
    }
}
