/*
 * Tests the trace editor end to end: each test adds a trace object, opens it in an editor view of
 * its own EditorFrame, and drives it with command GUIDs run by the engine's command manager. A
 * MessageRecorder set as the engine's message service collects the errors a command reports.
 * Results are read back from the object manager, from written files, or by reflection into the
 * editor's Record property and private fields. xUnit builds a new instance for each test, so every
 * test gets a fresh frame, which Dispose releases. Temporary files get a random name under the
 * temp folder and are deleted after they are read.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.OnlineManager;
using PELTELOR.ElreVia.TraceObject;
using Xunit;

namespace Program.Tests
{
    // Part 143 Trace: the trace editor (TraceFactory) for the trace objects of part 086, its
    // configuration dialog and the batch command "trace ExportSymbolicConfig <file>".
    public class Part143_Trace : IDisposable
    {
        /// <summary>
        /// TraceObjectFactory is created through ComponentManager; the other identifiers are
        /// commands passed to ExecuteCommand, some with a file path as argument.
        /// </summary>
        static readonly Guid TraceObjectFactory = new Guid("{8AAB342B-2B2B-47c1-8735-10E4CF3C6D8E}");
        static readonly Guid AddTraceVariable = new Guid("{863FF542-AE52-4596-AFF3-3783F9D69685}");
        static readonly Guid ExportSymbolicTraceCfg = new Guid("{D704ADF2-6117-406E-8841-7C553CB078D9}");
        static readonly Guid LoadTrace = new Guid("{7169B8A8-AFF7-42f4-A23D-B86DE0BCA6D8}");
        static readonly Guid SaveTrace = new Guid("{28015CFA-91CB-47ad-9E91-22FAD58BD53B}");
        static readonly Guid DownloadTrace = new Guid("{1781907e-cf91-424e-a5b3-8a5b34a10194}");
        static readonly Guid StartTrace = new Guid("{32F81DC9-4D2D-4059-AA2F-FA56E4A0E3AB}");
        static readonly Guid UploadTrace = new Guid("{9E374088-6236-44fc-B420-2597CC030BB8}");

        /// <summary>
        /// Holds the project (P) and the view frame (Frame) for the test; created with the instance
        /// and disposed in Dispose.
        /// </summary>
        readonly EditorFrame _f = new EditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        Guid AddTrace()
        {
            // The object is added under the application as "Trace" first, so that ObjectCreated
            // can be given the GUID that AddObject returns.
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(TraceObjectFactory);
            Guid trace = SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, _f.P.Application, Guid.NewGuid(), factory.Create(), "Trace", -1);
            factory.ObjectCreated(_f.P.Project.Handle, trace);
            return trace;
        }

        /// <summary>
        /// Reads the trace without modifying it and returns its variable names in list order, so a
        /// comparison with an array also checks order and count.
        /// </summary>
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
            // Declared as null first so the lambda can refer to itself when it unsubscribes.
            EventHandler fill = null;
            // Idle fires while the dialog's message loop runs, so this handler acts on the dialog
            // from within ExecuteCommand; it returns early on every idle until a TraceConfigDialog
            // is open.
            fill = (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(fo => fo.GetType().Name == "TraceConfigDialog");
                if (dialog == null)
                    return;
                // Unsubscribes before acting so the name is typed and Finish clicked only once,
                // even though Idle keeps firing.
                Application.Idle -= fill;
                try
                {
                    // The variable editor is reached through private fields of the dialog and its
                    // nested settings control; a renamed field makes Field throw, which is caught
                    // below.
                    object settings = Field(dialog, "_variableSettingsDialog");
                    object editor = Field(settings, "_editorTraceVariable");
                    editor.GetType().GetProperty("Text").SetValue(editor, "PLC_PRG.x");
                    ((Button)Field(dialog, "Finish")).PerformClick();
                }
                catch (Exception ex)
                {
                    // Closing the dialog lets ExecuteCommand return, so the failure shows as the
                    // assertion message below rather than as a test that never ends.
                    stError = ex.ToString();
                    dialog.Close();
                }
            };
            Application.Idle += fill;
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(AddTraceVariable);
            Assert.True(stError == null, stError);

            // The view is closed, the project saved and closed, then reopened from the same path,
            // so the check reads the persisted trace instead of the one in memory.
            _f.Frame.CloseView(view);
            string stPath = _f.P.Project.Path;
            _f.P.Project.Save();
            _f.P.Project.Close();
            IProject project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            // Single throws unless exactly one object matches "Trace" in the reopened project.
            Guid reopened = SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "Trace").Single();
            Assert.Equal(new[] { "PLC_PRG.x" }, Variables(project, reopened));
        }

        /// <summary>
        /// Opens the trace in an editor before the export runs, points the engine's messages at the
        /// recorder, and exports to a unique temp path. Returns null when the command wrote no
        /// file, otherwise the file's text after deleting the file.
        /// </summary>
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
            // PLC_PRG declares x and code is generated, so the traced variable PLC_PRG.x resolves
            // when the export runs.
            _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            Guid trace = AddTrace();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_f.P.Project.Handle, trace);
            ITraceObject6 to = (ITraceObject6)mo.Object;
            to.Record.uiEveryNCycles = 3;
            to.Record.stComment = "ramp";
            ITraceVariable tv = to.CreateTraceVariable();
            tv.stVariableName = "PLC_PRG.x";
            to.Record.VariableList.Add(tv);
            // SetObject commits the changes made on the object taken by GetObjectToModify; without
            // it the export would see the unmodified trace.
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Assert.True(SystemInstances.LanguageModelMgr.GenerateCode(_f.P.Application, false, false));

            MessageRecorder messages = new MessageRecorder();
            string stText = Export(trace, messages);
            Assert.Empty(messages.Errors);
            // Lines are written as "key; value" ending in CRLF, and the trace's name is qualified
            // by its application's name.
            Assert.Contains("Name; Application.Trace\r\n", stText);
            Assert.Contains("ApplicationName; Application\r\n", stText);
            Assert.Contains("Comment; ramp", stText);
            Assert.Contains("EveryNCycles; 3", stText);
            Assert.Contains("PLC_PRG.x", stText);
        }

        [Fact]
        public void ExportSymbolicConfigOfAnUndeclaredVariableWritesNoFile()
        {
            // No POU is declared and no code is generated, so PLC_PRG.nothing cannot be resolved:
            // exactly one error is reported and Export returns null because no file exists.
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

        [Fact]
        public void LoadOfACsvShowsItsSignalsAndSaveAsTxtListsTheirSamples()
        {
            Guid trace = AddTrace();
            IEditorView view = _f.Open(trace);
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            ICommandManager2 commands = (ICommandManager2)SystemInstances.Engine.CommandManager;
            // Ramp.csv ships in the Data/Trace folder below the program's bin folder and holds one
            // signal, PLC_PRG.x.
            commands.ExecuteCommand(LoadTrace, Path.Combine(Platform.BinFolder, "Data", "Trace", "Ramp.csv"));
            Assert.Empty(messages.Errors);
            Assert.Equal(new[] { "PLC_PRG.x" }, Signals(view));
            // Its curve is drawn in an opaque colour, and the signal list lies below the links above it.
            PELTELOR.ElreVia.FPlot.FPlotControl plot = Find<PELTELOR.ElreVia.FPlot.FPlotControl>((Control)view);
            // An alpha of 255 in the first plot configuration's pen colour means the curve is
            // fully opaque.
            Assert.Equal(255, ((PELTELOR.ElreVia.FPlot.PlotConfig)((System.Collections.IList)Field(plot, "_plotConfigs"))[0]).pen.color.A);
            // The appearances panel's top must not lie above the bottom of the add-variable panel,
            // so the two do not overlap.
            Assert.True(((Control)Field(view, "_panelAppearances")).Top >= ((Control)Field(view, "m_panelAddVar")).Bottom);

            string stFile = Path.Combine(Path.GetTempPath(), "trace_" + Guid.NewGuid().ToString("N") + ".txt");
            commands.ExecuteCommand(SaveTrace, stFile);
            string[] lines = File.ReadAllLines(stFile);
            File.Delete(stFile);
            // The first two lines are not checked; the third is the header, where every column
            // name is followed by one space, the last included.
            Assert.Equal("Timestamp ms PLC_PRG.x ", lines[2]);
            // Each following line holds a timestamp in ms and the value, separated by one space,
            // one line per sample of Ramp.csv in file order.
            Assert.Equal(new[] { "0 1", "10 4", "20 9", "30 16" }, lines.Skip(3));
        }

        [Fact]
        public void SaveAsTxtThatCannotBeWrittenIsReported()
        {
            _f.Open(AddTrace());
            // The directory under the temp folder has a random name and is never created, so the
            // write must fail; ThrowsAny also accepts derived types such as
            // DirectoryNotFoundException.
            string stFile = Path.Combine(Path.GetTempPath(), "missing_" + Guid.NewGuid().ToString("N"), "trace.txt");
            Assert.ThrowsAny<IOException>(() => ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(SaveTrace, stFile));
        }

        /// <summary>Each label of a value axis reads the value at its tick (the ticks lay at fifths of the range, their
        /// labels rounded to the tick distance's digits: 0.25 labelled 0, 3.55 labelled 4).</summary>
        [Fact]
        public void TheValueAxisLabelsGiveTheValuesAtTheirTicks()
        {
            // Each value axis's formatter is wrapped to record its input and result, and drawing
            // the plot into a bitmap runs the formatters without showing the control.
            IEditorView view = _f.Open(AddTrace());
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(LoadTrace, Path.Combine(Platform.BinFolder, "Data", "Trace", "Ramp.csv"));
            PELTELOR.ElreVia.FPlot.FPlotControl plot = Find<PELTELOR.ElreVia.FPlot.FPlotControl>((Control)view);
            var labels = new System.Collections.Generic.List<Tuple<double, string>>();
            foreach (PELTELOR.ElreVia.FPlot.PlotAxis axis in ((System.Collections.IEnumerable)Field(plot, "_axes")).Cast<PELTELOR.ElreVia.FPlot.PlotAxis>().Where(a => a.Type == PELTELOR.ElreVia.FPlot.PlotAxisConfig.EType.Value))
            {
                // The original formatter is captured before the replacement, so the wrapper calls
                // it instead of itself.
                PELTELOR.ElreVia.FPlot.TValueToStr toStr = axis.Config.tValueToStr;
                axis.Config.tValueToStr = (d, dTick) => { labels.Add(Tuple.Create(d, toStr(d, dTick))); return labels.Last().Item2; };
            }
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(plot.Width, plot.Height))
                plot.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
            Assert.NotEmpty(labels);
            // Assert.Equal with precision 9 rounds both the tick value and the parsed label to
            // nine decimals before comparing; labels are parsed with the invariant culture.
            Assert.All(labels, l => Assert.Equal(l.Item1, double.Parse(l.Item2, System.Globalization.CultureInfo.InvariantCulture), 9));
        }

        [Fact]
        public void SignalAppearanceKeepsOkDisabledWhileAnAxisValueIsNoNumber()
        {
            // A signal's Appearance dialog with the minimum typed as no number, then as a number again.
            var axes = new System.Collections.Generic.List<IAxisSettings2> { AxisSettings.CreateDefault(false) };
            // The dialog is built directly with one default axis setting, without opening a trace;
            // its minimum text box lies in the private _avs control.
            using (Form dialog = new PELTELOR.ElreVia.Trace.VariableAppearanceDialog(axes))
            {
                Control min = (Control)Field(Field(dialog, "_avs"), "m_tbMin");
                min.Text = "x";
                Assert.False(((Button)Field(dialog, "OK")).Enabled);
                min.Text = "0";
                Assert.True(((Button)Field(dialog, "OK")).Enabled);
            }
        }

        [Fact]
        public void ExportSymbolicConfigAfterLoadOfACsvWritesAFileThatLoadsBack()
        {
            // Code is generated first so PLC_PRG.x resolves for the export.
            _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            Assert.True(SystemInstances.LanguageModelMgr.GenerateCode(_f.P.Application, false, false));
            Guid trace = AddTrace();
            IEditorView view = _f.Open(trace);
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            ICommandManager2 commands = (ICommandManager2)SystemInstances.Engine.CommandManager;
            commands.ExecuteCommand(LoadTrace, Path.Combine(Platform.BinFolder, "Data", "Trace", "Ramp.csv"));

            // Saved as .csv, the file is one that Load Trace reads (by that extension).
            string stFile = Path.Combine(Path.GetTempPath(), "trace_" + Guid.NewGuid().ToString("N") + ".csv");
            // With a .csv path the export writes lines such as "0.Variable; PLC_PRG.x", with the
            // variable at index 0.
            commands.ExecuteCommand(ExportSymbolicTraceCfg, stFile);
            Assert.Empty(messages.Errors);
            Assert.Contains("0.Variable; PLC_PRG.x\r\n", File.ReadAllText(stFile));
            // Load Trace reads the file back: the signal is the trace's again.
            commands.ExecuteCommand(LoadTrace, stFile);
            // Deleted only after Load Trace has read it.
            File.Delete(stFile);
            Assert.Empty(messages.Errors);
            // The signal list after loading the exported file matches the one loaded from
            // Ramp.csv.
            Assert.Equal(new[] { "PLC_PRG.x" }, Signals(view));
        }

        [Fact]
        public void LoadOfAFileThatIsNoTraceCsvReportsItAndKeepsTheTrace()
        {
            Guid trace = AddTrace();
            IEditorView view = _f.Open(trace);
            string stFile = Path.Combine(Path.GetTempPath(), "trace_" + Guid.NewGuid().ToString("N") + ".csv");
            // A single line "a;b" that is not in the trace format.
            File.WriteAllText(stFile, "a;b\r\n");
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            try
            {
                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(LoadTrace, stFile);
            }
            finally
            {
                // The finally deletes the temp file even if the command throws.
                File.Delete(stFile);
            }
            // Exactly one error is reported and its text names the file; the new trace had no
            // signals and still has none.
            Assert.Contains(stFile, Assert.Single(messages.Errors));
            Assert.Empty(Signals(view));
        }

        [Fact]
        public void OnlineTheValuesWrittenToTheVariableAreTracedInOrderAndPlotted()
        {
            _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            // A task configuration is added beside PLC_PRG, and the trace is bound to the task
            // named "Task" before login.
            IObjectFactory taskConfig = (IObjectFactory)ComponentManager.Singleton.CreateInstance(TaskProject.TaskConfigFactory);
            Guid config = SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, _f.P.Application, Guid.NewGuid(), taskConfig.Create(), "Task Configuration", -1);
            taskConfig.ObjectCreated(_f.P.Project.Handle, config);
            Guid trace = AddTrace();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_f.P.Project.Handle, trace);
            ITraceObject6 to = (ITraceObject6)mo.Object;
            to.Record.stTaskName = "Task";
            ITraceVariable tv = to.CreateTraceVariable();
            tv.stVariableName = "PLC_PRG.x";
            to.Record.VariableList.Add(tv);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // Logs in with the helper of Part061_Breakpoints; the gateway is removed again in the
            // finally.
            IGateway gateway = Part061_Breakpoints.Login(_f.P);
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            try
            {
                ((IOnlineApplication5)application).Start();
                // The trace is opened after the application starts, then downloaded and started
                // before any value is written.
                IEditorView view = _f.Open(trace);
                ICommandManager2 commands = (ICommandManager2)SystemInstances.Engine.CommandManager;
                commands.ExecuteCommand(DownloadTrace);
                commands.ExecuteCommand(StartTrace);
                Assert.Empty(messages.Errors);

                // The stand-in device records x each cycle of the running application (a request it answers).
                IOnlineVarRef x = SystemInstances.OnlineMgr.CreateWatch(SystemInstances.LanguageModelMgr.GetVarReference(_f.P.Application, "PLC_PRG.x"));
                // Pumping before each write lets the running application record the previous
                // value, so each of 3, 7 and 11 reaches its own samples.
                foreach (short value in new short[] { 3, 7, 11 })
                {
                    EditorFrame.Pump();
                    x.PreparedValue = value;
                    application.WriteVariables(new[] { x });
                }
                EditorFrame.Pump();

                // Upload reads the trace's configuration from the device and its samples from the start.
                commands.ExecuteCommand(UploadTrace);
                // Polls the editor's buffer up to 20 pumps until its last sample is 11; if it
                // never is, the assertions below fail.
                for (int i = 0; i < 20 && Values(view).LastOrDefault() != 11; i++)
                    EditorFrame.Pump();
                Assert.Empty(messages.Errors);
                // Several cycles record the same value, so Changes collapses repeats: samples 0,
                // 0, 3, 3, 7, 11, 11 give 0, 3, 7, 11, where 0 is the value x holds before the
                // first write.
                Assert.Equal(new double[] { 0, 3, 7, 11 }, Changes(Values(view)));
                Assert.Equal(new double[] { 0, 3, 7, 11 }, Changes(PlottedValues(view)));

                // Save as .txt lists them, oldest first.
                string stFile = Path.Combine(Path.GetTempPath(), "trace_" + Guid.NewGuid().ToString("N") + ".txt");
                commands.ExecuteCommand(SaveTrace, stFile);
                string[] lines = File.ReadAllLines(stFile);
                File.Delete(stFile);
                // The value is the second space-separated field of each row after the header,
                // parsed with the current culture.
                Assert.Equal(new double[] { 0, 3, 7, 11 }, Changes(lines.Skip(3).Select(l => double.Parse(l.Split(' ')[1])).ToArray()));
            }
            finally
            {
                // Logging out and removing the gateway in a finally keeps the session from
                // outliving a failed assertion.
                application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>The samples' values of the trace editor's first signal, oldest first.</summary>
        static double[] Values(IEditorView view)
        {
            // Reads Record, its Signals and the first signal's Buffer by reflection; First throws
            // when the editor shows no signal.
            object record = view.GetType().GetProperty("Record").GetValue(view);
            object signal = ((System.Collections.IEnumerable)record.GetType().GetProperty("Signals").GetValue(record)).Cast<object>().First();
            PELTELOR.ElreVia.FPlot.TraceBuffer buffer = (PELTELOR.ElreVia.FPlot.TraceBuffer)signal.GetType().GetProperty("Buffer").GetValue(signal);
            return buffer.Samples.Select(s => s.Value).ToArray();
        }

        /// <summary>The values that the plot control draws its first curve through.</summary>
        static double[] PlottedValues(IEditorView view)
        {
            // Reads the buffer behind the plot control's first plot configuration, so it can
            // differ from the editor's record when the plot is not updated.
            PELTELOR.ElreVia.FPlot.FPlotControl plot = Find<PELTELOR.ElreVia.FPlot.FPlotControl>((Control)view);
            System.Collections.IList configs = (System.Collections.IList)Field(plot, "_plotConfigs");
            return ((PELTELOR.ElreVia.FPlot.PlotConfig)configs[0]).ds.Buffer.Samples.Select(s => s.Value).ToArray();
        }

        /// <summary>
        /// Depth-first: returns the control itself if it is a T, else the first match found among
        /// its children in their order, or null when none is.
        /// </summary>
        static T Find<T>(Control control) where T : Control
        {
            return control as T ?? control.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
        }

        /// <summary>The values with each run of equal values taken once.</summary>
        static double[] Changes(double[] values)
        {
            // Keeps a value when it is the first or differs from the one before it: 1, 1, 2, 1
            // gives 1, 2, 1, so equal values that are not adjacent are both kept.
            return values.Where((v, i) => i == 0 || v != values[i - 1]).ToArray();
        }

        /// <summary>The variables of the signals that the trace editor shows.</summary>
        static string[] Signals(IEditorView view)
        {
            // Returns an empty array when the editor shows no signal; names are read from each
            // signal's VariableName property.
            object record = view.GetType().GetProperty("Record").GetValue(view);
            return ((System.Collections.IEnumerable)record.GetType().GetProperty("Signals").GetValue(record)).Cast<object>()
                .Select(s => (string)s.GetType().GetProperty("VariableName").GetValue(s)).ToArray();
        }

        static object Field(object o, string stName)
        {
            // Finds only instance fields declared non-public on the runtime type itself, not
            // private ones of its base classes; an unknown name makes GetField return null and
            // this call throw.
            return o.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }
    }
}
