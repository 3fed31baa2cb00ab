/*
 * Builds a project with an alarm-capable application, a GVL declaring bAlarm, an alarm
 * configuration and one alarm group, and routes the engine's frame and message service to local
 * objects so each test can open real editor views. A test opens an editor through the main frame,
 * reaches its private controls by reflection, fills cells or controls, saves, and reads the stored
 * objects back from the project, sometimes after reopening it. The view left in _view is closed by
 * Dispose before the frame is detached and the project disposed, so a test that closes a view
 * itself sets _view to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass;
using PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.RuntimeStorage;
using Xunit;

namespace Program.Tests
{
    // Part 099 AlarmConfigurationEditors: the editor of an Alarm Group (in an Alarm Configuration of an
    // application whose device has alarms), opened in the main frame; alarms are edited in its table.
    public class Part099_AlarmConfigurationEditors : IDisposable
    {
        /// <summary>
        /// Fixed identifiers used only as keys: the first goes to _p.Add to create the group, the
        /// second to ComponentManager.CreateInstance for a notifiable factory, the third to
        /// ExecuteStandardCommand as the undo command.
        /// </summary>
        static readonly Guid AlarmGroupFactory = new Guid("{060F8799-F661-4043-8D59-FE05CD42AB6A}");
        static readonly Guid AlarmNotifiableFactory = new Guid("{9A525753-9044-4495-96C0-D18F11279AE1}");
        static readonly Guid EditUndo = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");

        readonly TaskProject _p = new TaskProject();
        readonly MessageRecorder _messages = new MessageRecorder();
        readonly MainFrame _frame = new MainFrame();
        readonly Guid _configuration;
        readonly Guid _group;
        /// <summary>
        /// Editor opened last by a test; Dispose closes it when it is not null.
        /// </summary>
        IEditorView _view;

        public Part099_AlarmConfigurationEditors()
        {
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            Guid app = Part084_AlarmConfigurationObjects.AddAlarmPlc(_p, "PLC2");
            Guid gvl = _p.Add(Part109_GVLObject.GvlFactory, app, "GVL");
            // bAlarm is the variable every alarm condition in these tests refers to.
            Part109_GVLObject.SetText(_p.Project, gvl, "VAR_GLOBAL\r\n\tbAlarm : BOOL;\r\nEND_VAR");
            // The tests later find children named Error, Warning, Info and AlarmStorage under this
            // configuration through _p.Child, so creating it must also create them.
            _configuration = _p.Add(Part084_AlarmConfigurationObjects.AlarmConfigurationFactory, app, "Alarm Configuration");
            _group = _p.Add(AlarmGroupFactory, _configuration, "AlarmGroup");
        }

        public void Dispose()
        {
            if (_view != null)
                _frame.CloseView(_view);
            // The frame is detached from the engine before it is disposed so the engine keeps no
            // reference to a disposed frame.
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            // After the project is gone a fresh MessageRecorder replaces _messages, so errors of
            // one test are not seen by the next.
            _p.Dispose();
            ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
        }

        /// <summary>The alarm table of the group's editor, opened as a double click opens it.</summary>
        TreeTableView OpenAlarmTable()
        {
            _view = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, _group), Guid.Empty, null);
            Assert.NotNull(_view);
            // Pending UI work runs before reflection reads _tblAlarms; renaming that private field
            // breaks every test that uses this helper.
            EditorFrame.Pump();
            return (TreeTableView)_view.GetType().GetField("_tblAlarms", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_view);
        }

        /// <summary>
        /// Writes through the row's model node instead of a cell editor; in these tests column 0
        /// takes the ID, 2 the condition, 4 an alarm class object and 5 the message text.
        /// </summary>
        static void Set(TreeTableView table, int nRow, int nColumn, object value)
        {
            table.GetModelNode(table.Nodes[nRow]).SetValue(nColumn, value);
            EditorFrame.Pump();
        }

        string LanguageModel()
        {
            // The stored group is cast to ILanguageModelProvider, and the returned code text is
            // searched by the tests.
            return ((ILanguageModelProvider)_p.Read<IAlarmGroupObject>(_group)).GetLanguageModel();
        }

        [Fact]
        public void DigitalAlarmWithClassAndMessageIsSavedAndItsCodeEvaluatesTheExpression()
        {
            TreeTableView table = OpenAlarmTable();

            Set(table, 0, 2, "GVL.bAlarm = TRUE");
            Set(table, 0, 4, _p.Read<IAlarmClassObject>(_p.Child(_configuration, "Error")));
            Set(table, 0, 5, "Motor overheated");
            _view.Save(true);

            IAlarm alarm = _p.Read<IAlarmGroupObject>(_group).Alarms.Single();
            Assert.Equal("GVL.bAlarm", ((IDigitalObservation)alarm.ObservationType).Expression);
            Assert.Equal("Error", alarm.GetAlarmClass(_p.Project.Handle).MetaObject.Name);
            string stCode = LanguageModel();
            Assert.Contains("GVL.bAlarm", stCode);
            Assert.DoesNotContain("No alarm class selected", stCode);
        }

        [Fact]
        public void ExpressionTypedInTheAlarmsCellIsSaved()
        {
            TreeTableView table = OpenAlarmTable();

            // Unlike Set, this goes through the real cell: a click opens the editor, xdotool types
            // with 20 ms between keys and Return commits.
            TreeTableCells.Click(table, table.Nodes[0], 2);
            TreeTableCells.Xdo("type --delay 20 GVL.bAlarm");
            TreeTableCells.Xdo("key Return");
            _view.Save(true);

            Assert.Equal("GVL.bAlarm", ((IDigitalObservation)_p.Read<IAlarmGroupObject>(_group).Alarms.Single().ObservationType).Expression);
        }

        [Fact]
        public void RefusedConditionKeepsTheAlarmsCondition()
        {
            TreeTableView table = OpenAlarmTable();
            Set(table, 0, 2, "GVL.bAlarm = TRUE");
            _view.Save(true);

            // Two operands with no operator between them: saving reports an error and the stored
            // expression stays that of the first save.
            Set(table, 0, 2, "GVL.bAlarm GVL.bAlarm");
            _view.Save(true);

            Assert.NotEmpty(_messages.Errors);
            Assert.Equal("GVL.bAlarm", ((IDigitalObservation)_p.Read<IAlarmGroupObject>(_group).Alarms.Single().ObservationType).Expression);
        }

        [Fact]
        public void DuplicateAlarmIdIsRefused()
        {
            TreeTableView table = OpenAlarmTable();
            Set(table, 0, 2, "GVL.bAlarm = TRUE");
            // Two rows with different conditions give two alarms, each with its own generated ID.
            Set(table, 1, 2, "GVL.bAlarm = FALSE");
            _view.Save(true);
            string[] ids = _p.Read<IAlarmGroupObject>(_group).Alarms.Select(a => a.ID).ToArray();

            // Giving row 1 the ID of row 0 must fail on save with the exact duplicate message,
            // leaving both IDs and their order unchanged.
            Set(table, 1, 0, ids[0]);
            _view.Save(true);

            Assert.Contains("An alarm with the ID '" + ids[0] + "' exists already.", _messages.Errors);
            Assert.Equal(ids, _p.Read<IAlarmGroupObject>(_group).Alarms.Select(a => a.ID).ToArray());
        }

        [Fact]
        public void EmptyAlarmIdIsRefused()
        {
            TreeTableView table = OpenAlarmTable();
            Set(table, 0, 2, "GVL.bAlarm = TRUE");
            _view.Save(true);
            string stId = _p.Read<IAlarmGroupObject>(_group).Alarms.Single().ID;

            // An empty ID is not taken; no message is checked, only that the stored ID stays the
            // generated one.
            Set(table, 0, 0, "");
            _view.Save(true);

            Assert.Equal(stId, _p.Read<IAlarmGroupObject>(_group).Alarms.Single().ID);
        }

        [Fact]
        public void AlarmClassEditorOpensForEachClassAndKeepsTheAcknowledgeMethodChosenInItsList()
        {
            foreach (string stClass in new[] { "Error", "Warning", "Info" })
            {
                _view = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, _p.Child(_configuration, stClass)), Guid.Empty, null);
                Assert.NotNull(_view);
                EditorFrame.Pump();
                ComboBox combo = (ComboBox)typeof(AbstractAlarmClassObjectEditorView).GetField("_cmbAcknownledgement", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_view);
                // Item count equal to distinct item count means the acknowledge list holds no
                // duplicates, checked for every class editor.
                Assert.Equal(combo.Items.Count, combo.Items.Cast<object>().Distinct().Count());
                if (stClass == "Warning")
                {
                    combo.SelectedItem = AcknowledgeMethod.ACK_REP_ACK;
                    _view.Save(true);
                }
                _frame.CloseView(_view);
                // Nulled so Dispose does not close an already closed view.
                _view = null;
            }
            _p.Reopen();
            // After Reopen the configuration is looked up again by name instead of through
            // _configuration.
            Guid configuration = SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle, "Alarm Configuration").Single();
            Assert.Equal(AcknowledgeMethod.ACK_REP_ACK, _p.Read<IAlarmClassObject>(_p.Child(configuration, "Warning")).AcknowledgeMethod);
        }

        [Fact]
        public void NotificationAddedAfterAnUndoneAcknowledgeMethodChangeIsStoredOnce()
        {
            Guid error = _p.Child(_configuration, "Error");
            _view = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, error), Guid.Empty, null);
            EditorFrame.Pump();
            Func<string, object> field = stName => typeof(AbstractAlarmClassObjectEditorView).GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_view);
            ComboBox combo = (ComboBox)field("_cmbAcknownledgement");
            TreeTableView table = (TreeTableView)field("_tblNotificationActions");

            // Sequence under test: change the acknowledge method, move focus to the notification
            // table, undo the change, then add a notification in row 0.
            combo.SelectedItem = AcknowledgeMethod.ACK_REP_ACK;
            EditorFrame.Pump();
            table.Focus();
            EditorFrame.Pump();
            _view.ExecuteStandardCommand(EditUndo);
            EditorFrame.Pump();
            // The value set is the first supported instance of the notifiable factory; after
            // saving the class must hold exactly one notification action.
            Set(table, 0, 0, ((IAlarmNotifiableFactory)ComponentManager.Singleton.CreateInstance(AlarmNotifiableFactory)).SupportedInstances[0]);
            _view.Save(true);

            Assert.Single(_p.Read<IAlarmClassObject>(error).NotificationActions);
        }

        [Fact]
        public void GroupsTextListIsKeptAfterReopening()
        {
            TreeTableView table = OpenAlarmTable();
            Set(table, 0, 2, "GVL.bAlarm = TRUE");
            // An empty error text means the ErrorProvider shows nothing at the text list combo,
            // checked after each edit.
            Assert.Equal("", TextListError());
            Set(table, 0, 5, "Motor overheated");
            Assert.Equal("", TextListError());
            _view.Save(true);
            // Saving the group gives it a text list named like the group itself.
            Assert.Equal("AlarmGroup", _p.Read<IAlarmGroupObject>(_group).TextList.MetaObject.Name);
            _frame.CloseView(_view);
            _view = null;
            _p.Reopen();

            // Reopening the editor sets _view again so Dispose closes it; the name, the empty
            // error and a non-empty alarm ID must survive the project reopen.
            OpenAlarmTable();
            EditorFrame.Pump();
            Assert.Equal("AlarmGroup", _p.Read<IAlarmGroupObject>(_group).TextList.MetaObject.Name);
            Assert.Equal("", TextListError());
            Assert.False(string.IsNullOrEmpty(_p.Read<IAlarmGroupObject>(_group).Alarms.Single().ID));
        }

        [Fact]
        public void CircularBufferTickedInTheStorageEditorIsSavedAndShownAgain()
        {
            Guid storage = _p.Child(_configuration, "AlarmStorage");
            // The lambda reads _view at each call, so after the editor is reopened it reads the
            // controls of the new view.
            Func<string, object> field = stName => typeof(AbstractAlarmStorageObjectEditorView).GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_view);
            _view = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, storage), Guid.Empty, null);
            EditorFrame.Pump();

            ((RadioButton)field("_rbMaxRecordCount")).Checked = true;
            ((CheckBox)field("_cbCircularBuffer")).Checked = true;
            _view.Save(true);
            _frame.CloseView(_view);
            _view = null;

            // Read from the stored storage object after the editor is closed, then a new editor
            // must show the box ticked again.
            Assert.True(_p.Read<IDatabaseFileRuntimeStorage>(storage).CircularBuffer);
            _view = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, storage), Guid.Empty, null);
            EditorFrame.Pump();
            Assert.True(((CheckBox)field("_cbCircularBuffer")).Checked);
        }

        string TextListError()
        {
            // Uses the runtime type of _view, so it only works while the group editor is open.
            Func<string, object> field = stName => _view.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_view);
            return ((ErrorProvider)field("_errorProvider")).GetError((Control)field("_cmbTextlist"));
        }

        [Fact]
        public void AlarmWithoutClassGivesNoAlarmClassSelected()
        {
            TreeTableView table = OpenAlarmTable();

            // A condition without a class: the generated code carries the "No alarm class
            // selected" text.
            Set(table, 0, 2, "GVL.bAlarm = TRUE");
            _view.Save(true);

            Assert.Contains("No alarm class selected", LanguageModel());
        }

        [Fact]
        public void GroupsEditorToldOfNoTextListShowsNoTextListError()
        {
            OpenAlarmTable();

            // The controller passes null when no text list is configured.
            ((PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.AlarmGroupObjectEditorView)_view).SetTextListName(null);

            // A null text list name must leave the ErrorProvider without an error text.
            Assert.Equal("", TextListError());
        }
    }
}
