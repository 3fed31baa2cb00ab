/*
 * Gives each test a shown main frame over a new TaskProject and makes it the engine's frame. Open
 * asks that frame to open an editor for an object of the project, then calls EditorFrame.Pump
 * before returning the view. Dispose closes every editor view the frame lists, detaches the frame
 * from the engine, and then disposes the frame and the project, in that order. WithDialog polls
 * the open forms with a WinForms timer while a blocking action runs, so a dialog can be completed
 * from inside its own modal loop.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;

namespace Program.Tests
{
    /// <summary>
    /// A shown main frame over a TaskProject, in which the editors of the task configuration and its
    /// tasks open as a double click in the navigator opens them.
    /// </summary>
    public class TaskEditorFrame : IDisposable
    {
        /// <summary>
        /// Declared before Frame: field initializers run in textual order, so TaskProject's
        /// constructor starts the platform before MainFrame is constructed.
        /// </summary>
        public readonly TaskProject P = new TaskProject();
        public readonly MainFrame Frame = new MainFrame();

        public TaskEditorFrame()
        {
            SystemInstances.Engine.Frame = Frame;
            Frame.Show();
        }

        public void Dispose()
        {
            // The private list is read by reflection and copied with ToArray, so the loop does not
            // enumerate a list that CloseView may change; if the field holds no List<IEditorView>,
            // no view is closed.
            foreach (IEditorView view in Frame.GetType().GetField("_editorViews", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Frame) is System.Collections.Generic.List<IEditorView> views ? views.ToArray() : new IEditorView[0])
                Frame.CloseView(view);
            SystemInstances.Engine.Frame = null;
            Frame.Dispose();
            // The project goes last, after no view or frame is left over it.
            P.Dispose();
        }

        public IEditorView Open(Guid objectGuid)
        {
            // The stub is looked up in P's project, so objectGuid must belong to that project; a
            // null view fails the test at once.
            IEditorView view = Frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(P.Project.Handle, objectGuid), Guid.Empty, null);
            Xunit.Assert.NotNull(view);
            EditorFrame.Pump();
            return view;
        }

        /// <summary>
        /// Only the runtime type's own non-public instance fields are searched;
        /// TreeTableCells.Field also walks the base types.
        /// </summary>
        public static T Field<T>(object o, string stName)
        {
            return (T)o.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>While the action runs, completes the first dialog of the type that opens (closes it where that fails).</summary>
        public static void WithDialog(string stDialogType, Action<Form> complete, Action action)
        {
            Exception failure = null;
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                // Matches by the type's short name and takes the first such form.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == stDialogType);
                if (dialog == null)
                    return;
                // Stopped before complete runs, so later ticks do not act on the same dialog
                // again.
                timer.Stop();
                try
                {
                    complete(dialog);
                }
                catch (Exception e2)
                {
                    // The exception is kept rather than thrown from the Tick handler and is
                    // rethrown once action returns; closing the dialog lets the modal call return.
                    failure = e2;
                    dialog.Close();
                }
            };
            timer.Start();
            action();
            // If no matching dialog opened, failure stays null and nothing is thrown.
            timer.Dispose();
            if (failure != null)
                throw new Exception("In the dialog: " + failure.Message, failure);
        }
    }
}
