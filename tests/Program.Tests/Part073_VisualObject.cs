/*
 * Tests that adding a visualization under an Application, through its factory or through the Add
 * Object command and its dialog, also brings the Visualization Manager, its TargetVisualization
 * and the VISU_TASK, and that these hold after Reopen, Undo and Redo. xUnit creates a new instance
 * for each test, so each test gets its own TaskProject, which Dispose releases. Tests that need a
 * visualization profile install sample elements into a temp folder and uninstall them in a finally
 * block, so a failed assert still cleans up. Tests that drive the dialog set a MainFrame and a
 * recording message service on the engine, and clear the frame before disposing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 073 VisualObject: Add Object > Visualization under an Application (the factory made by its TypeGuid
    /// creates the visualization, the object manager adds it, the factory is told), which brings the
    /// Visualization Manager (with its target visualization) and the visu task calling the visualization program of the VisuElems library, on a PLC
    /// with several tasks.
    /// </summary>
    public class Part073_VisualObject : IDisposable
    {
        /// <summary>
        /// Component id of the visualization factory; _p.Add creates the object through it under
        /// the given parent with the given name.
        /// </summary>
        static readonly Guid VisualObjectFactory = new Guid("{C351E8A2-C063-47de-A429-EE0BED555955}");

        /// <summary>
        /// One project per test instance, released in Dispose.
        /// </summary>
        readonly TaskProject _p = new TaskProject(4);

        public void Dispose()
        {
            _p.Dispose();
        }

        [Fact]
        public void AddVisualizationAddsTheManagerAndTheVisuTaskAndAllAreFoundAfterReopening()
        {
            // The entry is offered under the Application but not under the PLC device; Single
            // throws unless the project has exactly one object of that kind.
            Assert.Contains("Visualization...", _p.AddObjectEntries(_p.Application));
            Assert.DoesNotContain("Visualization...", _p.AddObjectEntries(SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle, "PLC").Single()));

            Guid visu = _p.Add(VisualObjectFactory, _p.Application, "Visualization");
            // The checks below run after Reopen, so they test what the reopened project holds
            // rather than the objects created in memory.
            _p.Reopen();

            Assert.IsAssignableFrom<IVisualObject>(_p.Read<IObject>(visu));
            Guid manager = _p.Child(_p.Application, "Visualization Manager");
            // The manager's start visualization is the name given to the added visualization.
            Assert.Equal("Visualization", _p.Read<IVisualManagerObject>(manager).ViewSettings.StartVisu);
            // The manager holds exactly one child, and it is the target visualization.
            Assert.Equal(new[] { "TargetVisualization" }, _p.Children(manager));
            // VISU_TASK lives under Task configuration; Single requires it to call exactly one
            // POU.
            ITaskObject task = _p.Read<ITaskObject>(_p.Child(_p.Child(_p.Application, "Task configuration"), "VISU_TASK"));
            Assert.Equal("VisuElems.Visu_Prg", task.POUs.Cast<IPouObject>().Single().Name);
        }

        [Fact]
        public void ACopyOfAnHmiVisualizationKeepsTheTypeOfItsDevice()
        {
            // Copy and Paste, and the object manager's modifiable copies, duplicate the object by its Clone.
            HMIVisualizationObject hmi = new HMIVisualizationObject();
            // The repository is looked up by the interface's full name; type 4096 and the id are
            // the values the clone must carry over.
            hmi.HMIDeviceIdentification = ((PELTELOR.ElreVia.DeviceObject.IDeviceRepository)SystemInstances.Get(typeof(PELTELOR.ElreVia.DeviceObject.IDeviceRepository).FullName)).CreateDeviceIdentification(4096, "1000 0001", "3.5.4.0");

            HMIVisualizationObject copy = (HMIVisualizationObject)hmi.Clone();

            Assert.Equal(4096, copy.HMIDeviceIdentification.Type);
            Assert.Equal("1000 0001", copy.HMIDeviceIdentification.Id);
        }

        [Fact]
        public void AVisualizationProjectOpenedClosedAndOpenedAgainLoadsItsLibraries()
        {
            // The library projects of the visualization (VisuSampleElems and its VisuElemBase, of the sample elements'
            // profile) are loaded for the project; opened again they are loaded for the new one.
            string stFolder = Path.Combine(Path.GetTempPath(), "Part073_" + Guid.NewGuid().ToString("N"));
            // Installs sample elements under a profile named Part073S in the unique temp folder;
            // the matching Uninstall is in the finally block.
            IRepositorySource elements = Part137_VisualEditor.Elements.Install(stFolder, "Part073S", "VisuFbElemSimple");
            List<string> texts = new List<string>();
            // Collects the text of every message added while subscribed.
            MessageEventHandler handler = (category, message) => texts.Add(message.Text);
            try
            {
                VisualProfileManager profiles = (VisualProfileManager)SystemInstances.Get(typeof(IVisualizationProfileManager).FullName);
                // Single throws if the installed profile is missing or appears twice.
                profiles.ActiveProfile = profiles.AvailableProfiles.Single(p => p.Name == "Part073S");
                _p.Add(VisualObjectFactory, _p.Application, "Visualization");
                _p.Reopen();
                // Subscribed only after the first Reopen, so only messages from the second
                // opening, after one close, are collected.
                SystemInstances.MessageStorage.MessageAdded += handler;
                _p.Reopen();
            }
            finally
            {
                // Unsubscribed before uninstalling, so later messages never reach this list.
                SystemInstances.MessageStorage.MessageAdded -= handler;
                Part137_VisualEditor.Elements.Uninstall(stFolder, "Part073S", elements);
            }
            // Checked after the finally block, so the elements are already uninstalled and only
            // the collected texts count.
            Assert.DoesNotContain(texts, text => text.Contains("already belongs to another library manager object"));
        }

        [Fact]
        public void AVisualizationProjectReopenedTakesItsProfileWithoutAsking()
        {
            // Its libraries load when it is opened, their placeholders resolved through its profile ("Assign profile for
            // existing project" was asked at each reopen: the options of the opened project were not loaded yet).
            string stFolder = Path.Combine(Path.GetTempPath(), "Part073_" + Guid.NewGuid().ToString("N"));
            IRepositorySource elements = Part137_VisualEditor.Elements.Install(stFolder, "Part073P", "VisuFbElemSimple");
            try
            {
                VisualProfileManager profiles = (VisualProfileManager)SystemInstances.Get(typeof(IVisualizationProfileManager).FullName);
                profiles.ActiveProfile = profiles.AvailableProfiles.Single(p => p.Name == "Part073P");
                _p.Add(VisualObjectFactory, _p.Application, "Visualization");
                // Any prompt raised during Reopen is recorded in Prompts; an empty list means the
                // profile was taken without a question.
                using (Part014_ProjectCompare.AnswerNo messages = new Part014_ProjectCompare.AnswerNo())
                {
                    _p.Reopen();
                    Assert.Empty(messages.Prompts);
                }
            }
            finally
            {
                Part137_VisualEditor.Elements.Uninstall(stFolder, "Part073P", elements);
            }
        }

        [Fact]
        public void NameThatIsNoIdentifierIsRefused_AnIdentifierIsAddedAsOneUndoStepThatRedoBringsBack()
        {
            // Add Object > Visualization... with the name "1 Visu": the dialog shows the error and stays open; with "Visu"
            // the visualization comes with its manager and the rest, one Undo takes all of them back and Redo brings them again.
            int nObjects = SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Length;
            // Errors shown by the dialog land in messages.Errors; the finally block installs a
            // fresh recorder afterwards.
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            // The command runs with a MainFrame set as the engine's frame; the finally block
            // clears it before disposing.
            MainFrame frame = new MainFrame();
            SystemInstances.Engine.Frame = frame;
            try
            {
                // The same index selects the entry in the command's Subcommands and is passed as
                // its batch argument, so both lists must have the same order.
                int nIndex = Array.IndexOf(_p.AddObjectEntries(_p.Application), "Visualization...");
                IListCommand addObject = (IListCommand)ComponentManager.Singleton.CreateInstance(new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}"));
                Assert.Equal("Visualization...", addObject.Subcommands[nIndex]);
                // The first lambda works on the dialog that the second lambda's ExecuteBatch
                // opens.
                TaskEditorFrame.WithDialog("AddObjectNoListDialog", dialog =>
                {
                    dialog.Controls.Find("_nameTextBox", true).Single().Text = "1 Visu";
                    TaskEditorFrame.Field<Button>(dialog, "_openButton").PerformClick();
                    // The invalid name "1 Visu" leaves the dialog open, so the second name can be
                    // entered in the same dialog.
                    Assert.True(dialog.Visible);
                    dialog.Controls.Find("_nameTextBox", true).Single().Text = "Visu";
                    TaskEditorFrame.Field<Button>(dialog, "_openButton").PerformClick();
                }, () => addObject.ExecuteBatch(new[] { nIndex.ToString() }));
            }
            finally
            {
                SystemInstances.Engine.Frame = null;
                frame.Dispose();
                ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
            }

            // Exactly one error was shown, and it names the refused input.
            Assert.Contains("'1 Visu'", messages.Errors.Single());
            Assert.Contains("Visualization Manager", _p.Children(_p.Application));
            // Object count with the visualization and everything it brought, which Redo must
            // restore.
            int nAdded = SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Length;
            IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(_p.Project.Handle);
            // One Undo returns to the baseline, so the whole addition was recorded as a single
            // undo step.
            undoMgr.Undo();
            Assert.Equal(nObjects, SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Length);
            undoMgr.Redo();
            Assert.Equal(nAdded, SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Length);
        }

        [Fact]
        public void AnUndoAfterTheUndoOfAVisualizationTakesBackTheStepBefore()
        {
            // Add Folder, Add Object > Visualization, Undo (the removed visualization client sets the visualization mode in an
            // empty compound action while Undo runs), Undo: the folder is taken back.
            int h = _p.Project.Handle;
            // Creates a folder through its factory and adds it as F1 with guid g to the POU view;
            // this is the step that the second Undo must take back.
            IFolderObject folder = (IFolderObject)((IObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid("{BA66A801-C738-4176-B072-DFE26ACE36D3}"))).Create();
            Guid pouView = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}"), g = Guid.NewGuid();
            folder.StructuredViewGuid = pouView;
            SystemInstances.ObjectMgr.GetStructuredView(h, pouView).AddObject(g, folder, "F1");
            ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
            MainFrame frame = new MainFrame();
            SystemInstances.Engine.Frame = frame;
            try
            {
                int nIndex = Array.IndexOf(_p.AddObjectEntries(_p.Application), "Visualization...");
                IListCommand addObject = (IListCommand)ComponentManager.Singleton.CreateInstance(new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}"));
                Assert.Equal("Visualization...", addObject.Subcommands[nIndex]);
                TaskEditorFrame.WithDialog("AddObjectNoListDialog", dialog =>
                {
                    dialog.Controls.Find("_nameTextBox", true).Single().Text = "Visu";
                    TaskEditorFrame.Field<Button>(dialog, "_openButton").PerformClick();
                }, () => addObject.ExecuteBatch(new[] { nIndex.ToString() }));
            }
            finally
            {
                SystemInstances.Engine.Frame = null;
                frame.Dispose();
            }
            IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(h);
            // The first Undo removes the visualization; the second must remove the folder, so the
            // first Undo must not leave an empty step in between.
            undoMgr.Undo();
            undoMgr.Undo();
            Assert.False(SystemInstances.ObjectMgr.ExistsObject(h, g));
        }

        [Fact]
        public void AnUndoAfterTheRedoOfDeletingTheTargetVisualizationBringsItBackWithTheVisuTask()
        {
            // Delete TargetVisualization (VISU_TASK goes with it), Undo, Redo, Undo: both are back.
            _p.Add(VisualObjectFactory, _p.Application, "Visualization");
            int h = _p.Project.Handle;
            Guid target = _p.Child(_p.Child(_p.Application, "Visualization Manager"), "TargetVisualization");
            Guid taskConfig = _p.Child(_p.Application, "Task configuration");
            // Deleting the target visualization also removes VISU_TASK from the task
            // configuration.
            SystemInstances.ObjectMgr.RemoveObject(h, target);
            Assert.DoesNotContain("VISU_TASK", _p.Children(taskConfig));
            IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(h);
            // Undo then Redo repeats the deletion, so VISU_TASK is gone again.
            undoMgr.Undo();
            undoMgr.Redo();
            Assert.DoesNotContain("VISU_TASK", _p.Children(taskConfig));
            // Undoing the redone deletion must restore both the target visualization and the task.
            undoMgr.Undo();
            Assert.True(SystemInstances.ObjectMgr.ExistsObject(h, target));
            Assert.Contains("VISU_TASK", _p.Children(taskConfig));
        }

        [Fact]
        public void TheReferencedVisualizationsOfAVisualizationIncludeItselfPlacedDirectly()
        {
            Guid visu = _p.Add(VisualObjectFactory, _p.Application, "Visualization");
            int h = _p.Project.Handle;

            // Asked with the project handle, the application and the visualization itself; the
            // result must list that visualization with the same handle.
            IVisualObjectId[] referenced = new VisualizationCollector().GetReferencedVisualizations(h, _p.Application, h, visu);

            Assert.Contains(referenced, id => id.VisualObject == visu && id.ProjectHandle == h);
        }
    }
}
