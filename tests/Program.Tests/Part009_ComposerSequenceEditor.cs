/*
 * Loads module declarations from the Data/Part009Modules folder with a command, then tests the
 * sequence editor built on them. Most tests first add an interface and function blocks to the
 * application, then a Machine1 instance and a sequence root Seq1 in its "Sequence" slot; steps go
 * into the root's "Next" slot. The declarations must be read before the repository can find the
 * module names. The editor tests open the root in a ModuleInstanceEditorView and drive the
 * ModuleStepEditor directly or through its private fields. The option tests write and remove
 * values under one user option key.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.ComposerSequenceEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NavigatorControl;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 009, the "Sequence" sub-editor of the application composer's module instances: its
    /// extension reads the "mse.Sequence" sections of the module declarations in Data/Part009Modules.
    /// </summary>
    public class Part009_ComposerSequenceEditor
    {
        /// <summary>
        /// Ids of the declaration-reading command, the object factory passed to Add, the list
        /// command built by the component manager, and the command whose active view the test reads
        /// as the navigator. ReadModuleDecls takes a folder path as its only argument.
        /// </summary>
        private static readonly Guid ReadModuleDecls = new Guid("{32B0EB92-CE70-43b8-83D8-1AEACD8181E2}");
        private static readonly Guid InterfaceFactory = new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}");
        private static readonly Guid AddStepAfter = new Guid("{1A10A0D9-DEEE-4A5B-9460-8E7B8534BD44}");
        private static readonly Guid ViewModules = new Guid("{5C3A9E21-7B4D-4F18-9A63-2E8D1C0B7F45}");

        [Fact]
        public void StepExtensionReadsTheSequenceSectionsOfTheModules()
        {
            // This test uses no EditorFrame, so it starts the platform itself.
            Platform.Start();
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(ReadModuleDecls, Path.Combine(Platform.BinFolder, "Data", "Part009Modules"));

            // Each module's sequence part is fetched by the extension's prefix; the cast fails if
            // it is not a step declaration.
            IModuleStepDecl root = (IModuleStepDecl)ComposerHelper.Repository.Find("SeqRoot").GetExtensionDecl(ModuleStepExtension.SPrefix);
            IModuleStepDecl step = (IModuleStepDecl)ComposerHelper.Repository.Find("SeqStep").GetExtensionDecl(ModuleStepExtension.SPrefix);

            Assert.True(root.IsRoot);
            Assert.False(root.IsStep);
            // Of the root's parameters, only Speed is visible.
            Assert.Equal(new[] { "Speed" }, root.VisibleParams);
            Assert.True(step.IsStep);
            Assert.Equal(new[] { "nCount", "xDone" }, step.OnlineWatchVariables);
        }

        [Fact]
        public void AddStepAfterOnTheRootStepAddsAStepKeptAfterReopening()
        {
            // Disposing the frame at the end of the using block removes its window and project.
            using (EditorFrame editor = new EditorFrame())
            {
                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(ReadModuleDecls, Path.Combine(Platform.BinFolder, "Data", "Part009Modules"));
                // The interface and function blocks are added to the application before any module
                // instance is created.
                editor.P.Add(InterfaceFactory, editor.P.Application, "I_SeqStep", Guid.Empty.ToString(), "INTERFACE I_SeqStep\n");
                editor.P.AddPou("FB_SeqStep", "FUNCTION_BLOCK FB_SeqStep IMPLEMENTS I_SeqStep\nVAR\nEND_VAR\n");
                editor.P.AddPou("FB_SeqRoot", "FUNCTION_BLOCK FB_SeqRoot\nVAR\nEND_VAR\n");
                editor.P.AddPou("FB_Machine", "FUNCTION_BLOCK FB_Machine\nVAR\nEND_VAR\n");
                ComposerHelper helper = new ComposerHelper();
                Guid machine = helper.AddToplevelModule("Machine1", ComposerHelper.Repository.Find("Machine"));
                // Seq1 goes in at index 0 of Machine1's "Sequence" slot, with Machine1's stub
                // given as its parent.
                Guid root = helper.AddSubModuleAtIndex("Seq1", ComposerHelper.Repository.Find("SeqRoot"), 0,
                    (IModuleSlotObject)editor.P.Read(editor.P.Child(machine, "Sequence")).Object, SystemInstances.ObjectMgr.GetMetaObjectStub(editor.P.Project.Handle, machine));

                // View > Modules lists the instances; Enter on Seq1 opens its editor with the Sequence tab.
                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(ViewModules);
                // The command's result is taken from the frame's active view.
                INavigatorControl modules = (INavigatorControl)editor.Frame.ActiveView;
                // Only module instance nodes are compared, in tree order.
                Assert.Equal(new[] { "Machine1", "Seq1" }, modules.AllSVNodes.Where(n => n.ObjectType == typeof(ModuleInstanceObject)).Select(n => n.Name).ToArray());
                modules.SelectedSVNodes = modules.AllSVNodes.Where(n => n.ObjectGuid == root).ToArray();
                // The private key-down handler is called with a null sender and an Enter key to
                // open the selected instance.
                typeof(NavigatorControl).GetMethod("OnTreeTableViewKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(modules, new object[] { null, new KeyEventArgs(Keys.Return) });
                ModuleInstanceEditorView view = Assert.IsType<ModuleInstanceEditorView>(editor.Frame.ActiveView);
                // The root step's cell is right-clicked.
                ModuleStepEditor sequence = Assert.IsType<ModuleStepEditor>(view.SelectedEditor);
                // The private graphics control of the sequence tab.
                object control = typeof(ModuleStepEditor).GetField("m_MSEGfxControl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sequence);
                // Its right-clicked cell is set to the root step's cell in place of a real mouse
                // click, before the command is created.
                control.GetType().GetField("m_RightClickedCell", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(control, sequence.GetSequenceStep((IModuleInstance)editor.P.Read(root).Object).Cell);
                IListCommand command = (IListCommand)ComponentManager.Singleton.CreateInstance(AddStepAfter);
                // SeqStep is the only module offered as a following step.
                Assert.Equal(new[] { "SeqStep" }, command.Subcommands);
                // The frame's context menu shows it (a list command's IsVisible); the tab shows the new step at once.
                Assert.True(command.IsVisible(true));
                // Runs the first and only subcommand, which adds a SeqStep.
                command.ExecuteBatch(command.CreateBatchArguments(0));
                // Exactly one SeqStep instance exists after the command.
                Guid step = SystemInstances.ObjectMgr.GetAllObjects(editor.P.Project.Handle, "SeqStep").Single();
                // The open tab already has a step for the new instance, with no reload.
                Assert.NotNull(sequence.GetSequenceStep((IModuleInstance)editor.P.Read(step).Object));

                // The instance is read again after the project is reopened, so the asserts check
                // stored data.
                editor.P.Reopen();
                IModuleInstance added = (IModuleInstance)editor.P.Read(step).Object;
                Assert.Equal("SeqStep", added.MetaData.ModuleName);
                Assert.Equal("Seq1", added.Parent.InstanceName);
            }
        }

        [Fact]
        public void ClosedSequenceEditorNoLongerFollowsTheProject()
        {
            using (EditorFrame editor = new EditorFrame())
            {
                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(ReadModuleDecls, Path.Combine(Platform.BinFolder, "Data", "Part009Modules"));
                editor.P.Add(InterfaceFactory, editor.P.Application, "I_SeqStep", Guid.Empty.ToString(), "INTERFACE I_SeqStep\n");
                editor.P.AddPou("FB_SeqStep", "FUNCTION_BLOCK FB_SeqStep IMPLEMENTS I_SeqStep\nVAR\nEND_VAR\n");
                editor.P.AddPou("FB_SeqRoot", "FUNCTION_BLOCK FB_SeqRoot\nVAR\nEND_VAR\n");
                editor.P.AddPou("FB_Machine", "FUNCTION_BLOCK FB_Machine\nVAR\nEND_VAR\n");
                ComposerHelper helper = new ComposerHelper();
                Guid machine = helper.AddToplevelModule("Machine1", ComposerHelper.Repository.Find("Machine"));
                Guid root = helper.AddSubModuleAtIndex("Seq1", ComposerHelper.Repository.Find("SeqRoot"), 0,
                    (IModuleSlotObject)editor.P.Read(editor.P.Child(machine, "Sequence")).Object, SystemInstances.ObjectMgr.GetMetaObjectStub(editor.P.Project.Handle, machine));
                // Opening the root selects its sequence tab.
                IEditorView view = editor.Open(root);
                Assert.IsType<ModuleStepEditor>(((ModuleInstanceEditorView)view).SelectedEditor);

                // Closed while the project stays open, the editor is no longer called on its changes.
                editor.Frame.CloseView(view);
                // Lets the close finish before the handlers are inspected.
                EditorFrame.Pump();
                object structure = ((IObjectManager8)SystemInstances.ObjectMgr).GetProjectStructure(editor.P.Project.Handle);
                // The project structure's private Changed delegate is read; it is null when
                // nothing is subscribed.
                Delegate changed = (Delegate)structure.GetType().GetField("Changed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(structure);
                // No handler may belong to a sequence editor once the view is closed.
                Assert.DoesNotContain(changed == null ? new Delegate[0] : changed.GetInvocationList(), d => d.Target is ModuleStepEditor);
            }
        }

        [Fact]
        public void UndoOfARemovedStepWhoseNextStepIsGoneMeetsNoError()
        {
            using (EditorFrame editor = new EditorFrame())
            {
                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(ReadModuleDecls, Path.Combine(Platform.BinFolder, "Data", "Part009Modules"));
                editor.P.Add(InterfaceFactory, editor.P.Application, "I_SeqStep", Guid.Empty.ToString(), "INTERFACE I_SeqStep\n");
                editor.P.AddPou("FB_SeqStep", "FUNCTION_BLOCK FB_SeqStep IMPLEMENTS I_SeqStep\nVAR\nEND_VAR\n");
                editor.P.AddPou("FB_SeqRoot", "FUNCTION_BLOCK FB_SeqRoot\nVAR\nEND_VAR\n");
                editor.P.AddPou("FB_Machine", "FUNCTION_BLOCK FB_Machine\nVAR\nEND_VAR\n");
                ComposerHelper helper = new ComposerHelper();
                Guid machine = helper.AddToplevelModule("Machine1", ComposerHelper.Repository.Find("Machine"));
                Guid root = helper.AddSubModuleAtIndex("Seq1", ComposerHelper.Repository.Find("SeqRoot"), 0,
                    (IModuleSlotObject)editor.P.Read(editor.P.Child(machine, "Sequence")).Object, SystemInstances.ObjectMgr.GetMetaObjectStub(editor.P.Project.Handle, machine));
                // Step1 at index 0 and Step2 at index 1 of the root's "Next" slot.
                Guid step1 = helper.AddSubModuleAtIndex("Step1", ComposerHelper.Repository.Find("SeqStep"), 0,
                    (IModuleSlotObject)editor.P.Read(editor.P.Child(root, "Next")).Object, SystemInstances.ObjectMgr.GetMetaObjectStub(editor.P.Project.Handle, root));
                Guid step2 = helper.AddSubModuleAtIndex("Step2", ComposerHelper.Repository.Find("SeqStep"), 1,
                    (IModuleSlotObject)editor.P.Read(editor.P.Child(root, "Next")).Object, SystemInstances.ObjectMgr.GetMetaObjectStub(editor.P.Project.Handle, root));
                ModuleStepEditor sequence = (ModuleStepEditor)((ModuleInstanceEditorView)editor.Open(root)).SelectedEditor;

                // Step1 is removed; Step2, before which its undo puts it back, is removed apart from it.
                IUndoableAction remove = RemoveModuleAction.GenAction(step1, sequence, false);
                // Redo performs the removal of Step1.
                remove.Redo();
                // Step2 is removed directly, outside the undoable action.
                SystemInstances.ObjectMgr.RemoveObject(editor.P.Project.Handle, step2);
                // Undo must not throw, even though Step2 is gone.
                remove.Undo();
                // With Step2 gone, Step1 stays removed.
                Assert.False(SystemInstances.ObjectMgr.ExistsObject(editor.P.Project.Handle, step1));
            }
        }

        [Fact]
        public void TextFontOfFourPointsGivesAVerticalFontOfItsSize()
        {
            Platform.Start();
            // The option key of the sequence editor, opened or created under the user root.
            IOptionKey key = SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey("{8C97A723-1CD9-4961-95EF-05D77A068C59}");
            try
            {
                // The font is stored as the text that the standard Font converter produces.
                using (Font font = new Font(FontFamily.GenericMonospace, 4))
                    key["MSEFontText"] = TypeDescriptor.GetConverter(typeof(Font)).ConvertToString(font);
                // The cell constants are read again, so the stored font takes effect.
                MSECellConstants.ReLoadCellConstants();
                // The vertical font gets the same 4-point size.
                Assert.Equal(4, MSECellConstants.FontVerticalText.Size);
            }
            finally
            {
                // The value is removed even when an assert fails, so later tests start from the
                // default.
                key.DeleteValue("MSEFontText");
            }
        }

        [Fact]
        public void SequenceEditorOptionPageKeepsAShowFlag()
        {
            Platform.Start();
            IOptionKey key = SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey("{8C97A723-1CD9-4961-95EF-05D77A068C59}");
            try
            {
                using (OptionsDialog dialog = new OptionsDialog())
                {
                    dialog.Show();
                    // The page is picked by the index of its name; IndexOf gives -1 if no page is
                    // called "Sequence editor".
                    dialog.ShowEditor(dialog.Editors.Select(e => e.Name).ToList().IndexOf("Sequence editor"));
                    CheckBox instanceName = (CheckBox)dialog.Controls.Find("m_checkShowInstName", true).Single();
                    // Toggling rather than setting true makes the check work whatever value is
                    // stored at the start.
                    instanceName.Checked = !instanceName.Checked;
                    // The new state is in the option key at once, with no OK or Apply.
                    Assert.Equal(instanceName.Checked, key["MSEShowInstanceName"]);
                }
            }
            finally
            {
                // The stored flag is removed even when an assert fails.
                key.DeleteValue("MSEShowInstanceName");
            }
        }
    }
}
