/*
 * Drives the task configuration editor through TaskEditorFrame. The first test opens the System
 * events tab, fills the Add event dialog in WithDialog, saves the editor, and checks that the
 * handler POU exists and is called in the configuration's language model. The second test builds a
 * task configuration in its own EditorFrame, logs in through Part061_Breakpoints.Login and starts
 * the application. It then pumps messages until the Monitor tab's list shows a positive cycle
 * count. Its finally block logs out and removes the gateway even when an assert fails.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 081 TaskConfigEditor: the task configuration's editor; its System events tab adds an event
    /// with a new handler POU in the chosen language.
    /// </summary>
    public class Part081_TaskConfigEditor : IDisposable
    {
        readonly TaskEditorFrame _f = new TaskEditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        [Fact]
        public void EventAddedInTheSystemEventsTabWithANewHandlerIsInTheLanguageModel()
        {
            Guid config = _f.P.AddMainTask();
            IEditorView view = _f.Open(config);
            // The tab is selected through the editor's private fields, then a pump lets it show
            // before Add is clicked.
            UserControl events = TaskEditorFrame.Field<UserControl>(view, "_syseventsWindow");
            TaskEditorFrame.Field<TabControl>(view, "_tabControl").SelectedTab = TaskEditorFrame.Field<TabPage>(view, "_syseventsTab");
            EditorFrame.Pump();

            // The second delegate clicks Add to open the dialog; the first checks and fills it.
            TaskEditorFrame.WithDialog("AddEventDialog", dialog =>
            {
                // The dialog's defaults are the StartDone event and the language named by the ST
                // factory's Name.
                Assert.Equal("StartDone", TaskEditorFrame.Field<ComboBox>(dialog, "_cbEvents").Text);
                Assert.Equal(((IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(LanguageObjectProject.StFactory)).Name,
                    TaskEditorFrame.Field<ComboBox>(dialog, "_cbLanguage").Text);
                TaskEditorFrame.Field<TextBox>(dialog, "_tbFunctionName").Text = "OnStartDone";
                Button ok = TaskEditorFrame.Field<Button>(dialog, "_okButton");
                Assert.True(ok.Enabled, "OK enabled");
                ok.PerformClick();
                Application.DoEvents();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }, () => TaskEditorFrame.Field<Button>(events, "_btnAdd").PerformClick());
            ((PELTELOR.ElreVia.Core.Objects.IEditor)view).Save(true);

            Assert.Contains("OnStartDone", _f.P.Children(_f.P.Application));
            XElement model = XElement.Parse(_f.P.Read<ILanguageModelProvider>(config).GetLanguageModel());
            // The EventCallback method's body calls the new handler, and the
            // __SystemEventHandlerFB interface names the event.
            Assert.Contains("OnStartDone(", model.Elements("method").Single(e => (string)e.Attribute("name") == "EventCallback").Element("body").Value);
            Assert.Contains("StartDone", model.Elements("pou").Single(e => (string)e.Attribute("name") == "__SystemEventHandlerFB").Element("interface").Value);
        }

        /// <summary>Logged in on the stand-in device (a Test PLC that it answers) and started, Monitor shows MainTask's status
        /// and its counts of the cycles run.</summary>
        [Fact]
        public void MonitorShowsTheStatusAndTheCycleCountsOfTheTaskOnline()
        {
            using (EditorFrame f = new EditorFrame())
            {
                f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
                PELTELOR.ElreVia.Core.Objects.IObjectFactory factory = (PELTELOR.ElreVia.Core.Objects.IObjectFactory)ComponentManager.Singleton.CreateInstance(TaskProject.TaskConfigFactory);
                Guid config = SystemInstances.ObjectMgr.AddObject(f.P.Project.Handle, f.P.Application, Guid.NewGuid(), factory.Create(), "Task Configuration", -1);
                // ObjectCreated follows AddObject, as for the GVL in Part080.
                factory.ObjectCreated(f.P.Project.Handle, config);
                IEditorView view = f.Open(config);
                PELTELOR.ElreVia.Core.Online.IGateway gateway = Part061_Breakpoints.Login(f.P);
                PELTELOR.ElreVia.Core.Online.IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(f.P.Application);
                try
                {
                    ((PELTELOR.ElreVia.Core.Online.IOnlineApplication5)application).Start();
                    ListView list = TaskEditorFrame.Field<ListView>(TaskEditorFrame.Field<UserControl>(view, "_monitorWindow"), "_listView");
                    uint nCycles;
                    // Up to 20 pumps, stopping once column 3 parses as a uint above zero. If it
                    // never does, the asserts below fail.
                    for (int i = 0; i < 20 && !(uint.TryParse(list.Items[0].SubItems[3].Text, out nCycles) && nCycles > 0); i++)
                        EditorFrame.Pump();
                    ListViewItem task = list.Items[0];
                    Assert.Equal("Task", task.Text);
                    Assert.Equal("valid", task.SubItems[1].Text);
                    Assert.True(uint.Parse(task.SubItems[3].Text) > 0, task.SubItems[3].Text);
                    // Columns 2 and 3 are expected to show the same count.
                    Assert.Equal(task.SubItems[2].Text, task.SubItems[3].Text);
                }
                finally
                {
                    // Runs even when an assert fails, so the login and its gateway do not outlive
                    // the test.
                    application.Logout();
                    ((PELTELOR.ElreVia.OnlineManager.OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
                }
            }
        }
    }
}
