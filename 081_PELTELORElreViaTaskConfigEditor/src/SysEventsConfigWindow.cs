/*
 * Shows and edits the system events of a task configuration in a checked list, keeping its own
 * copy of the event list in EventListModel until Save writes it back. SetEditor loads the model
 * and Fill rebuilds the rows from it. Each edit (add, remove, toggle, new handler) changes the
 * model, calls Modified and, where rows change, Fill again. Adding or re-targeting a handler runs
 * CreateHandler, which adds a new POU through the POU object factory unless the project already
 * has an object of that name. StartMonitoring attaches online watches that write call counters
 * into the fourth column, and StopMonitoring releases them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskConfigEditor
{
    /// <summary>
    /// The System events tab of the task configuration editor: the events of the task configuration
    /// with the function each one calls and whether it is active, their call counters while online.
    /// Events are added from the target's list with a handler, which is created as a new POU in the
    /// chosen language where no POU of its name exists.
    /// </summary>
    public class SysEventsConfigWindow : UserControl
    {
        /// <summary>The POU factory; its batch arguments: interface GUID, language factory GUID,
        /// method language factory GUID, declaration, level.</summary>
        static readonly Guid GUID_POUOBJECTFACTORY = new Guid("{39C4ED2B-903C-464c-9041-7DF4ECEE9609}");
        /// <summary>The instance of the system event handler that counts the calls (146).</summary>
        const string HANDLERINSTANCE_NAME = "__SystemEventHandlerInst";

        /// <summary>
        /// Index of the call counter column, the fourth one added in the constructor;
        /// StartMonitoring and MonitoringStopped write into it.
        /// </summary>
        const int COLUMN_COUNTER = 3;

        /// <summary>
        /// Null until SetEditor; Modified, CreateHandler and TargetTaskInfo dereference it, so
        /// those paths need SetEditor first.
        /// </summary>
        private TaskConfigEditor _editor;
        private EventListModel _model = new EventListModel();
        /// <summary>
        /// Set by Modified and cleared by SetEditor and a successful Save; Save writes nothing
        /// while it is false.
        /// </summary>
        private bool _bModified;
        /// <summary>
        /// True only inside Fill, so OnListViewItemChecked can tell programmatic check changes from
        /// the user's.
        /// </summary>
        private bool _bFilling;
        /// <summary>
        /// Watches this window owns; StopMonitoring releases each one and empties the list.
        /// </summary>
        private List<IOnlineVarRef> _watches = new List<IOnlineVarRef>();

        private ListView _listView;
        private Panel _panelButtons;
        private Button _btnAdd;
        private Button _btnRemove;
        private Button _btnInfo;

        public SysEventsConfigWindow()
        {
            _listView = new ListView();
            _listView.View = View.Details;
            _listView.FullRowSelect = true;
            _listView.HideSelection = false;
            _listView.MultiSelect = false;
            _listView.CheckBoxes = true;
            _listView.Dock = DockStyle.Fill;
            _listView.Columns.Add(Helper.I18N("ColumnEvent"), 150);
            _listView.Columns.Add(Helper.I18N("ColumnFunctionToCall"), 150);
            _listView.Columns.Add(Helper.I18N("ColumnDescription"), 250);
            _listView.Columns.Add(Helper.I18N("ColumnCallCounter"), 80);
            _listView.ItemChecked += new ItemCheckedEventHandler(OnListViewItemChecked);
            _listView.DoubleClick += new EventHandler(OnListViewDoubleClick);
            _listView.SelectedIndexChanged += new EventHandler(OnListViewSelectedIndexChanged);

            _btnAdd = new Button();
            _btnAdd.Text = Helper.I18N("ButtonAddEventHandler");
            _btnAdd.Location = new Point(4, 4);
            _btnAdd.Size = new Size(160, 24);
            _btnAdd.Click += new EventHandler(OnAddClick);
            _btnRemove = new Button();
            _btnRemove.Text = Helper.I18N("ButtonRemoveEventHandler");
            _btnRemove.Location = new Point(170, 4);
            _btnRemove.Size = new Size(100, 24);
            _btnRemove.Click += new EventHandler(OnRemoveClick);
            _btnInfo = new Button();
            _btnInfo.Text = Helper.I18N("ButtonEventInfo");
            _btnInfo.Location = new Point(276, 4);
            _btnInfo.Size = new Size(100, 24);
            _btnInfo.Click += new EventHandler(OnInfoClick);

            _panelButtons = new Panel();
            _panelButtons.Dock = DockStyle.Top;
            _panelButtons.Height = 32;
            _panelButtons.Controls.Add(_btnAdd);
            _panelButtons.Controls.Add(_btnRemove);
            _panelButtons.Controls.Add(_btnInfo);

            Controls.Add(_listView);
            Controls.Add(_panelButtons);
            // With no editor yet, Add and Remove start disabled.
            UpdateButtons();
        }

        /// <summary>
        /// The events as this window shows them.
        /// </summary>
        public EventListModel EventModel
        {
            get { return _model; }
        }

        /// <summary>
        /// Shows the events of the editor's task configuration; edits not saved are dropped.
        /// </summary>
        public void SetEditor(TaskConfigEditor editor)
        {
            _editor = editor;
            ITaskConfigObject4 tco = editor.GetTaskConfigObject(false) as ITaskConfigObject4;
            // The constructor copies the list, so edits stay off the task configuration until
            // Save; a configuration without ITaskConfigObject4 shows an empty list.
            _model = new EventListModel(tco != null ? tco.SystemEventList : new List<ISysEvent>());
            _bModified = false;
            Fill();
        }

        /// <summary>
        /// Writes the events into the task configuration the editor modifies.
        /// </summary>
        public void Save(bool bCommit)
        {
            if (!_bModified || _editor == null)
            {
                return;
            }
            // Passes true where the reading paths pass false; if the cast fails, _bModified stays
            // set and a later Save tries again.
            ITaskConfigObject4 tco = _editor.GetTaskConfigObject(true) as ITaskConfigObject4;
            if (tco != null)
            {
                tco.SystemEventList = _model.GetEventList();
                _bModified = false;
            }
        }

        /// <summary>
        /// Selects the event at the position (ISysEvent.Position), as a message about it points there.
        /// </summary>
        public void SelectEvent(short sPosition)
        {
            foreach (ListViewItem item in _listView.Items)
            {
                // Every row is assigned, so all rows but the match are deselected; a position no
                // row has clears the selection.
                item.Selected = ((ISysEvent)item.Tag).Position == sPosition;
                if (item.Selected)
                {
                    item.EnsureVisible();
                }
            }
        }

        /// <summary>
        /// Watches the call counter of each active event in the application.
        /// </summary>
        public void StartMonitoring(Guid guidApplication)
        {
            // Releases earlier watches first, so calling this twice does not watch a counter
            // twice.
            StopMonitoring();
            foreach (ListViewItem item in _listView.Items)
            {
                ISysEvent sysevent = (ISysEvent)item.Tag;
                // Inactive events get no watch, so their counter cell stays as Fill left it,
                // empty.
                if (!sysevent.Active)
                {
                    continue;
                }
                // The variable path is the handler instance name, a dot, and the event's call
                // counter variable; events whose path resolves to nothing are skipped.
                IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference(guidApplication, HANDLERINSTANCE_NAME + "." + sysevent.GetCallCounterVariable());
                if (varRef == null)
                {
                    continue;
                }
                IOnlineVarRef watch = SystemInstances.OnlineMgr.CreateWatch(varRef);
                if (watch == null)
                {
                    continue;
                }
                // The cell is captured per iteration, so each watch writes only into its own row.
                ListViewItem.ListViewSubItem cell = item.SubItems[COLUMN_COUNTER];
                watch.Changed += delegate(IOnlineVarRef changed)
                {
                    // Shows "???" whenever the state is not Ok or the value is null.
                    cell.Text = changed.State == VarRefState.Ok && changed.Value != null ? changed.Value.ToString() : "???";
                };
                _watches.Add(watch);
            }
        }

        public void StopMonitoring()
        {
            foreach (IOnlineVarRef watch in _watches)
            {
                watch.Release();
            }
            _watches.Clear();
        }

        /// <summary>
        /// The counters show nothing while offline.
        /// </summary>
        public void MonitoringStopped()
        {
            foreach (ListViewItem item in _listView.Items)
            {
                // Only clears the text; the watches stay until StopMonitoring.
                item.SubItems[COLUMN_COUNTER].Text = string.Empty;
            }
        }

        /// <summary>
        /// Adds the event with its handler, the function of the name; a function of the name is
        /// created in the language where the project has no object of the name, below the application
        /// or in the POUs pool.
        /// </summary>
        internal void AddEvent(ISysEvent targetEvent, string stFunctionName, IImplementationObjectFactory factory, bool bAddToApplication)
        {
            // The fields below are set on the object Clone returns, not on targetEvent itself.
            ISysEvent sysevent = (ISysEvent)((ICloneable)targetEvent).Clone();
            sysevent.FunctionToCallName = stFunctionName;
            sysevent.Active = true;
            // Gives the new event a position above every existing one, which SelectEvent then uses
            // to find its row.
            sysevent.Position = _model.NextPosition();
            _model.Add(sysevent);
            // Runs before Fill, so the row shows the handler name whether or not a POU was
            // created.
            CreateHandler(sysevent, factory, bAddToApplication);
            Modified();
            Fill();
            SelectEvent(sysevent.Position);
        }

        private void CreateHandler(ISysEvent sysevent, IImplementationObjectFactory factory, bool bAddToApplication)
        {
            int nProjectHandle = _editor.ProjectHandle;
            // Compares against every object name in the project, ignoring case; one hit of any
            // kind means no POU is created.
            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                if (string.Equals(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid).Name, sysevent.FunctionToCallName, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            // For function name F and parameter struct S this yields a function F returning DWORD
            // with one input EventPrm of type S.
            string stDeclaration = "FUNCTION " + sysevent.FunctionToCallName + " : DWORD\r\nVAR_INPUT\r\n\tEventPrm: " + sysevent.ParameterStruct + ";\r\nEND_VAR\r\n";
            // Argument order follows the factory's batch arguments: empty interface GUID, language
            // factory GUID from the factory's type, no method language, the declaration, level
            // "0".
            string[] args = new string[] { Guid.Empty.ToString(), ImplObjectFactoryEntry.TypeGuid(factory.GetType()).ToString(), string.Empty, stDeclaration, "0" };
            IObjectFactory2 pouFactory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(GUID_POUOBJECTFACTORY);
            // The parent object of the edited task configuration; Guid.Empty otherwise.
            Guid parent = bAddToApplication ? _editor.GetObjectToRead().ParentObjectGuid : Guid.Empty;
            Guid guidPou = SystemInstances.ObjectMgr.AddObject(nProjectHandle, parent, Guid.NewGuid(), pouFactory.Create(args), sysevent.FunctionToCallName, -1);
            // The factory gets the same arguments after AddObject has returned the new object's
            // GUID.
            pouFactory.ObjectCreated(nProjectHandle, guidPou, args);
        }

        private void Modified()
        {
            _bModified = true;
            // The editor saves only a task configuration it holds for modification.
            _editor.GetObjectToModify();
        }

        private void Fill()
        {
            // Setting Checked and adding items can raise ItemChecked; the flag keeps those events
            // from marking the window modified.
            _bFilling = true;
            try
            {
                _listView.BeginUpdate();
                _listView.Items.Clear();
                foreach (ISysEvent sysevent in _model.GetEventList())
                {
                    // The counter cell starts empty and is filled only by watches.
                    ListViewItem item = new ListViewItem(new string[] { sysevent.Eventname, sysevent.FunctionToCallName, sysevent.Description, string.Empty });
                    item.Tag = sysevent;
                    item.Checked = sysevent.Active;
                    _listView.Items.Add(item);
                }
            }
            finally
            {
                // Runs even if reading the model throws, so the view is never left locked and the
                // flag never stays set.
                _listView.EndUpdate();
                _bFilling = false;
            }
            // Items.Clear dropped the selection, so Remove and Info are re-evaluated here.
            UpdateButtons();
        }

        private ITargetTaskInfo6 TargetTaskInfo
        {
            get
            {
                ITaskConfigObject2 tco = _editor.GetTaskConfigObject(false) as ITaskConfigObject2;
                // Null when either interface is missing; OnAddClick then does nothing.
                return tco == null ? null : tco.GetITargetTaskInfo() as ITargetTaskInfo6;
            }
        }

        private ISysEvent SelectedEvent
        {
            // Null unless exactly one row is selected; MultiSelect is off, so this is the selected
            // row.
            get { return _listView.SelectedItems.Count == 1 ? (ISysEvent)_listView.SelectedItems[0].Tag : null; }
        }

        private void UpdateButtons()
        {
            // Add and Remove need an editor and an offline task configuration; Info needs only a
            // selection, so it also works online.
            bool bEditable = _editor != null && !Helper.IsOnline(_editor.GetTaskConfigObject(false));
            _btnAdd.Enabled = bEditable;
            _btnRemove.Enabled = bEditable && SelectedEvent != null;
            _btnInfo.Enabled = SelectedEvent != null;
        }

        private void OnAddClick(object sender, EventArgs e)
        {
            ITargetTaskInfo6 tti = TargetTaskInfo;
            if (tti == null)
            {
                return;
            }
            // The dialog lists the events the target offers and gets this window as well.
            using (AddEventDialog dialog = new AddEventDialog(tti.SystemEventList, this))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    AddEvent(dialog.SelectedEvent, dialog.FunctionName, dialog.Factory, dialog.AddToApplication);
                }
            }
        }

        private void OnRemoveClick(object sender, EventArgs e)
        {
            ISysEvent sysevent = SelectedEvent;
            if (sysevent != null)
            {
                // Only the event leaves the list; its handler POU stays in the project.
                _model.Remove(sysevent);
                Modified();
                Fill();
            }
        }

        private void OnInfoClick(object sender, EventArgs e)
        {
            ISysEvent sysevent = SelectedEvent;
            if (sysevent != null)
            {
                using (EventInfoDialog dialog = new EventInfoDialog(sysevent))
                {
                    dialog.ShowDialog(this);
                }
            }
        }

        /// <summary>
        /// Another handler for the event.
        /// </summary>
        private void OnListViewDoubleClick(object sender, EventArgs e)
        {
            ISysEvent sysevent = SelectedEvent;
            // Uses the Add button's state as the test, so re-targeting works only when adding
            // would: with an editor and offline.
            if (sysevent == null || !_btnAdd.Enabled)
            {
                return;
            }
            using (AddEventDialog dialog = new AddEventDialog(sysevent, this))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Only the function name changes; position and active state stay, and
                    // CreateHandler adds a POU only if no object has the new name.
                    sysevent.FunctionToCallName = dialog.FunctionName;
                    CreateHandler(sysevent, dialog.Factory, dialog.AddToApplication);
                    Modified();
                    Fill();
                }
            }
        }

        private void OnListViewItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (_bFilling)
            {
                return;
            }
            ISysEvent sysevent = (ISysEvent)e.Item.Tag;
            // Re-checking to the current state changes nothing and does not mark the window
            // modified.
            if (sysevent.Active != e.Item.Checked)
            {
                sysevent.Active = e.Item.Checked;
                Modified();
            }
        }

        private void OnListViewSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// The events of the window, in their order.
        /// </summary>
        public class EventListModel
        {
            /// <summary>
            /// Keeps insertion order, which is the order Fill shows and Save writes.
            /// </summary>
            private List<ISysEvent> _events;

            public EventListModel()
                : this(new List<ISysEvent>())
            {
            }

            public EventListModel(List<ISysEvent> events)
            {
                // Copies the given list, so the caller's list is not changed by Add or Remove.
                _events = new List<ISysEvent>(events);
            }

            public List<ISysEvent> GetEventList()
            {
                // Returns a copy, so callers can keep or change it without touching the model.
                return new List<ISysEvent>(_events);
            }

            public void Add(ISysEvent sysevent)
            {
                _events.Add(sysevent);
            }

            public void Remove(ISysEvent sysevent)
            {
                // An event not in the list is ignored; List.Remove just returns false.
                _events.Remove(sysevent);
            }

            /// <summary>
            /// A position no event has, from 1 on.
            /// </summary>
            public short NextPosition()
            {
                // Starting at 0 makes an empty list give 1 and keeps negative positions from
                // lowering the result; positions 2 and 5 give 6.
                short sPosition = 0;
                foreach (ISysEvent sysevent in _events)
                {
                    sPosition = Math.Max(sPosition, sysevent.Position);
                }
                // The cast wraps, so a maximum of 32767 gives -32768.
                return (short)(sPosition + 1);
            }
        }
    }
}
