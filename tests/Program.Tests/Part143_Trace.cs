using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TraceObject;
using Xunit;

namespace Program.Tests
{
    // Part 143 Trace: the trace editor (TraceFactory) for the trace objects of part 086, its
    // configuration dialog and the batch command "trace ExportSymbolicConfig <file>".
    public class Part143_Trace : IDisposable
    {
        static readonly Guid TraceObjectFactory = new Guid("{8AAB342B-2B2B-47c1-8735-10E4CF3C6D8E}");
        static readonly Guid AddTraceVariable = new Guid("{863FF542-AE52-4596-AFF3-3783F9D69685}");
        static readonly Guid ExportSymbolicTraceCfg = new Guid("{D704ADF2-6117-406E-8841-7C553CB078D9}");

        readonly EditorFrame _f = new EditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        Guid AddTrace()
        {
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(TraceObjectFactory);
            Guid trace = SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, _f.P.Application, Guid.NewGuid(), factory.Create(), "Trace", -1);
            factory.ObjectCreated(_f.P.Project.Handle, trace);
            return trace;
        }

        static string[] Variables(IProject project, Guid trace)
        {
            ITraceObject6 to = (ITraceObject6)SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, trace).Object;
            return to.Record.VariableList.Cast<ITraceVariable>().Select(v => v.stVariableName).ToArray();
        }

        [Fact]
        public void VariableAddedInTraceConfigurationIsKeptAfterSaveAndReopen()
        {
            Guid trace = AddTrace();
            IEditorView view = _f.Open(trace);
            Assert.Equal("PELTELOR.ElreVia.Trace.TraceEditor", view.GetType().FullName);

            // Add Variable opens Trace Configuration with a new variable selected: its name is typed
            // into the variable editor, then the dialog is closed with OK.
            string stError = null;
            EventHandler fill = null;
            fill = (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(fo => fo.GetType().Name == "TraceConfigDialog");
                if (dialog == null)
                    return;
                Application.Idle -= fill;
                try
                {
                    object settings = Field(dialog, "_variableSettingsDialog");
                    object editor = Field(settings, "_editorTraceVariable");
                    editor.GetType().GetProperty("Text").SetValue(editor, "PLC_PRG.x");
                    ((Button)Field(dialog, "Finish")).PerformClick();
                }
                catch (Exception ex)
                {
                    stError = ex.ToString();
                    dialog.Close();
                }
            };
            Application.Idle += fill;
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(AddTraceVariable);
            Assert.True(stError == null, stError);

            _f.Frame.CloseView(view);
            string stPath = _f.P.Project.Path;
            _f.P.Project.Save();
            _f.P.Project.Close();
            IProject project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            Guid reopened = SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "Trace").Single();
            Assert.Equal(new[] { "PLC_PRG.x" }, Variables(project, reopened));
        }

        string Export(Guid trace, MessageRecorder messages)
        {
            _f.Open(trace);
            string stFile = Path.Combine(Path.GetTempPath(), "trace_" + Guid.NewGuid().ToString("N") + ".traceconfig");
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(ExportSymbolicTraceCfg, stFile);
            if (!File.Exists(stFile))
                return null;
            string stText = File.ReadAllText(stFile);
            File.Delete(stFile);
            return stText;
        }

        [Fact]
        public void ExportSymbolicConfigWritesTheTraceSettings()
        {
            Guid trace = AddTrace();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_f.P.Project.Handle, trace);
            ((ITraceObject6)mo.Object).Record.uiEveryNCycles = 3;
            ((ITraceObject6)mo.Object).Record.stComment = "ramp";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            MessageRecorder messages = new MessageRecorder();
            string stText = Export(trace, messages);
            Assert.Empty(messages.Errors);
            Assert.Contains("Name; Application.Trace\r\n", stText);
            Assert.Contains("ApplicationName; Application\r\n", stText);
            Assert.Contains("Comment; ramp", stText);
            Assert.Contains("EveryNCycles; 3", stText);
        }

        [Fact]
        public void ExportSymbolicConfigOfAnUndeclaredVariableWritesNoFile()
        {
            Guid trace = AddTrace();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_f.P.Project.Handle, trace);
            ITraceObject6 to = (ITraceObject6)mo.Object;
            ITraceVariable tv = to.CreateTraceVariable();
            tv.stVariableName = "PLC_PRG.nothing";
            to.Record.VariableList.Add(tv);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            MessageRecorder messages = new MessageRecorder();
            Assert.Null(Export(trace, messages));
            Assert.Single(messages.Errors);
        }

        static object Field(object o, string stName)
        {
            return o.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }
    }
}
