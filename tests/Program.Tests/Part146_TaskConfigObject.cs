/*
 * Tests the Task Configuration object under an Application through a TaskProject held in _p:
 * whether Add Object offers it, adding it as one undo step, the implicit task code its language
 * model provider returns, the error POU for an out-of-range priority, recovery after a throwing
 * generation, and persistence across reopening. xUnit builds a new instance for each test, so
 * every test starts on its own project, which Dispose releases. Edits to an object follow the same
 * order each time: GetObjectToModify, change the object, then SetObject to commit it before
 * anything reads it back. The generated language model is parsed as XML and searched for named
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TaskConfig;
using Xunit;

namespace Program.Tests
{
    // Part 146 TaskConfigObject: the Task Configuration under an Application, its system events and the
    // implicit task code in its language model.
    public class Part146_TaskConfigObject : IDisposable
    {
        readonly TaskProject _p = new TaskProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        /// <summary>
        /// Returns the one child of the model with the given element kind whose name attribute
        /// matches; Single throws when none or several match, so a missing or duplicated element
        /// fails the test.
        /// </summary>
        static XElement Element(XElement model, string stKind, string stName)
        {
            return model.Elements(stKind).Single(e => (string)e.Attribute("name") == stName);
        }

        [Fact]
        public void AddObjectOffersTheTaskConfigurationUnderAnApplicationWithoutOne()
        {
            // Before any configuration exists, the Application's Add Object list offers one.
            Assert.Contains("Task Configuration...", _p.AddObjectEntries(_p.Application));

            // Once AddMainTask has created the configuration, the entry leaves the Application's
            // list, and the configuration itself offers adding a Task.
            Guid config = _p.AddMainTask();

            Assert.DoesNotContain("Task Configuration...", _p.AddObjectEntries(_p.Application));
            Assert.Contains("Task...", _p.AddObjectEntries(config));
        }

        [Fact]
        public void AddObjectAddsTheTaskConfigurationWithItsTaskAsOneUndoStepThatRedoBringsBack()
        {
            // Add Object > Task Configuration... > Add: one Undo takes back the configuration with its task, Redo brings both.
            int nObjects = SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Length;
            // Add Object shows its dialog in the engine's frame, so a frame is installed for the
            // run and removed in finally, whatever the outcome.
            MainFrame frame = new MainFrame();
            SystemInstances.Engine.Frame = frame;
            try
            {
                _p.AddObjectEntries(_p.Application);
                IListCommand addObject = (IListCommand)ComponentManager.Singleton.CreateInstance(new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}"));
                // The command takes the index of its subcommand as a string argument, so the
                // entry's position is looked up in Subcommands; IndexOf gives -1 when the entry is
                // absent.
                int nIndex = Array.IndexOf(addObject.Subcommands, "Task Configuration...");
                // The command runs in the last lambda, and the handler clicks the dialog's
                // _openButton once that dialog appears.
                TaskEditorFrame.WithDialog("AddObjectNoListDialog", dialog => TaskEditorFrame.Field<Button>(dialog, "_openButton").PerformClick(),
                    () => addObject.ExecuteBatch(new[] { nIndex.ToString() }));
            }
            finally
            {
                // Cleared before disposal so the engine is left holding no disposed frame.
                SystemInstances.Engine.Frame = null;
                frame.Dispose();
            }

            // The new configuration comes with exactly one child, named Task.
            Assert.Equal(new[] { "Task" }, _p.Children(_p.Child(_p.Application, "TaskConfiguration")));
            IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(_p.Project.Handle);
            // One Undo must take back both the configuration and its task: the object count
            // returns to the one taken before the command.
            undoMgr.Undo();
            Assert.Equal(nObjects, SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Length);
            // Redo brings both back, checked through the same child list.
            undoMgr.Redo();
            Assert.Equal(new[] { "Task" }, _p.Children(_p.Child(_p.Application, "TaskConfiguration")));
        }

        [Fact]
        public void LanguageModelHoldsTheTaskConfigInfoOfMainTaskAndTheHandlerOfASystemEvent()
        {
            Guid config = _p.AddMainTask();
            // OnStart takes the EVTPARAM_CmpApp input so that it can be set as the event's handler
            // below.
            _p.AddPou("OnStart", "FUNCTION OnStart : DWORD VAR_INPUT prm : EVTPARAM_CmpApp; END_VAR");
            // as the System events tab does: the target's event, active, with its handler
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, config);
            ITaskConfigObject4 tco = (ITaskConfigObject4)mo.Object;
            // Single requires the target to offer exactly one system event; that event is taken
            // from the target task info, not created here.
            ISysEvent sysEvent = ((ITargetTaskInfo6)tco.GetITargetTaskInfo()).SystemEventList.Single();
            sysEvent.Active = true;
            sysEvent.FunctionToCallName = "OnStart";
            // The changed event is written back as a whole new list, and SetObject commits it
            // before the model is generated.
            tco.SystemEventList = new List<ISysEvent> { sysEvent };
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            XElement model = XElement.Parse(_p.Read<ILanguageModelProvider>(config).GetLanguageModel());

            Assert.Contains("TYPE _Implicit_Task_Config_Info", Element(model, "data-type", "_Implicit_Task_Config_Info").Value);
            string stVariables = Element(model, "global-interface", "_Implicit_Task_Config_Variables").Value;
            // One task, so nNumOfTasks is 1.
            Assert.Contains("ig_task_config_info: _Implicit_Task_Config_Info := (wVersion := 0, nNumOfTasks := 1,", stVariables);
            // Each [^;]* stops at a semicolon, so priority 1, cyclic kind and interval 10000 must
            // all lie in the one __MainTask initializer; 10000 is the main task's t#10ms in
            // microseconds.
            Assert.Matches(@"__MainTask: _Implicit_Task_Info := [^;]*nPriority := 1,[^;]*KindOf := _implicit_cyclic,[^;]*dwInterval := 10000,", stVariables);
            // The call POU is named CallTask__ plus the task name and calls the PLC_PRG assigned
            // to the task.
            Assert.Contains("PLC_PRG();", Element(model, "pou", "CallTask__MainTask").Element("body").Value);
            // The handler is called from the EventCallback method's body.
            Assert.Contains("OnStart(", model.Elements("method").Single(e => (string)e.Attribute("name") == "EventCallback").Element("body").Value);
            Assert.Contains("StartDone", Element(model, "pou", "__SystemEventHandlerFB").Element("interface").Value);
        }

        [Fact]
        public void ANewTaskConfigurationsTaskNamedTaskCallsItsPous()
        {
            _p.AddPou("PLC_PRG", "PROGRAM PLC_PRG VAR x : INT; END_VAR");
            // Added through the factory rather than AddMainTask, so the task it brings is named
            // Task and gets PLC_PRG assigned by hand below.
            Guid config = _p.Add(TaskProject.TaskConfigFactory, _p.Application, "Task Configuration");
            Guid task = _p.Child(config, "Task");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, task);
            ITaskObject taskObject = (ITaskObject)mo.Object;
            taskObject.POUs.Add(taskObject.CreatePOU("PLC_PRG"));
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            XElement model = XElement.Parse(_p.Read<ILanguageModelProvider>(config).GetLanguageModel());

            Assert.DoesNotContain("{error", model.ToString());
            // CallTask__Task follows the same naming as CallTask__MainTask.
            Assert.Contains("PLC_PRG();", Element(model, "pou", "CallTask__Task").Element("body").Value);
        }

        [Fact]
        public void PriorityOutsideTheTargetsRangeGivesOnlyTheErrorPou()
        {
            Guid config = _p.AddMainTask();
            Guid task = _p.Child(config, "MainTask");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, task);
            ((ITaskObject)mo.Object).Priority = "99";
            // Priority is held as a string; 99 lies outside the range the target allows.
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            XElement model = XElement.Parse(_p.Read<ILanguageModelProvider>(config).GetLanguageModel());

            // On this error the model holds nothing but the error POU: no task info and no call
            // POUs.
            XElement error = model.Elements().Single();
            Assert.Equal("CallTask__Task_Configuration__ERROR", (string)error.Attribute("name"));
            Assert.Contains("{error 'MainTask: The priority lies outside the range that the target allows.'}", error.Element("body").Value);
        }

        [Fact]
        public void AGenerationThatThrowsDoesNotKeepTheNextOneFromBeingMade()
        {
            Guid config = _p.AddMainTask();
            Guid task = _p.Child(config, "MainTask");
            // A task with its watchdog on: here the generation throws on its sensitivity check.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, task);
            ((ITaskObject)mo.Object).Watchdog.Enabled = true;
            // With the watchdog committed, the next generation throws.
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // Record.Exception swallows the throw so the test can go on; neither the exception nor
            // its type is asserted.
            Record.Exception(() => _p.Read<ILanguageModelProvider>(config).GetLanguageModel());
            // A fresh modifiable object is fetched for the second edit, after the first one was
            // committed.
            mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, task);
            ((ITaskObject)mo.Object).Watchdog.Enabled = false;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // This generation must succeed and give the normal call POU, so the failed run left
            // nothing behind that blocks it.
            XElement model = XElement.Parse(_p.Read<ILanguageModelProvider>(config).GetLanguageModel());

            Assert.Contains("PLC_PRG();", Element(model, "pou", "CallTask__MainTask").Element("body").Value);
        }

        [Fact]
        public void TaskConfigurationWithMainTaskAndItsCallIsKeptAfterReopening()
        {
            Guid config = _p.AddMainTask();

            // After Reopen, everything below is read from the project as it was saved and loaded
            // again.
            _p.Reopen();

            // The configuration's Guid still identifies it after reopening.
            Assert.Equal(new[] { "MainTask" }, _p.Children(config));
            Guid task = _p.Child(config, "MainTask");
            ITaskObject taskObject = _p.Read<ITaskObject>(task);
            Assert.Equal(KindOfTask.Cyclic, taskObject.KindOf);
            Assert.Equal("t#10ms", taskObject.Interval);
            Assert.Equal("1", taskObject.Priority);
            // PLC_PRG is the task's only POU and also its only child object.
            Assert.Equal("PLC_PRG", taskObject.POUs.Cast<IPouObject>().Single().Name);
            Assert.Equal(new[] { "PLC_PRG" }, _p.Children(task));
        }
    }
}
