/*
 * Collects ElreVia log entries for the device open in the editor and shows them as tree table
 * rows. StartLogger subscribes to the logging service, loads the entries already logged and
 * enables the timer. Incoming entries are kept only if the object they refer to sits under this
 * device; kept entries are queued at the front of _alElreViaEntries. Timer rebuilds the rows when
 * the queue size changes, and UpdateTree applies the component filter and severity visibility and
 * recounts each severity. StopLogger unsubscribes again, and clearing the model or an
 * EntriesChanged event also stops it.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Logging;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    /// <summary>
    /// Shows the ElreVia logging entries that belong to the edited device. It keeps its own
    /// newest-first copy of them and rebuilds the tree from that copy when a filter changes or the
    /// entry count changes.
    /// </summary>
    internal class ElreViaLoggerModel : AbstractLoggerModel
    {
        public const string ALLCOMPONENTS = "<All Components>";

        /// <summary>
        /// Name of the category whose entries are shown; ALLCOMPONENTS disables this filter. It is
        /// compared with category names, not references.
        /// </summary>
        private string _stSelectedComponent = ALLCOMPONENTS;

        private ILogging _elreViaLogging;
        /// <summary>
        /// Queued ElreViaLoggerNode rows for this device; each new one goes to index 0.
        /// </summary>
        private ArrayList _alElreViaEntries = new ArrayList();
        /// <summary>
        /// Snapshot of the service's categories taken at construction, grown later by the add
        /// handlers.
        /// </summary>
        private ILogCategory[] _categories;
        /// <summary>
        /// Queue size at the last rebuild Timer triggered, starting at 0.
        /// </summary>
        private int nCountTmp;

        public ElreViaLoggerModel(DeviceCommunicationEditor comEditor, ILogging elreViaLogging)
            : base(comEditor)
        {
            // Adds a fifth column after the four the base constructor created.
            UnderlyingModel.AddColumn(Strings.LoggerColumn_User, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);

            _elreViaLogging = elreViaLogging;
            _categories = _elreViaLogging.Categories;
        }

        /// <summary>
        /// These are the log entries for a specific device, which are already logged at the moment.
        /// </summary>
        private void SetCurrentLogEntries()
        {
            // Both caches are shared across every entry of every category in this load, so objects
            // already resolved are not walked again.
            Hashtable showObjects = new Hashtable(); // Objects in my device list
            Hashtable hideObjects = new Hashtable(); // Objects not in my device list
            Guid currentDeviceId = _comEditor.DeviceEditorFrame.GetDeviceObject(false).MetaObject.ObjectGuid;

            // startIndex adds up the entry counts of the categories before this one and is passed as the
            // start index along with this category's count.
            int startIndex = 0;
            // Tells the view to drop its component list before each category is announced again
            // below.
            OnRemoveItems();
            foreach (ILogCategory category in _categories)
            {
                RaiseComponentInfoAdded(new ComponentEventArgs(new ElreViaCategoryInfo(category)));

                int nItems = _elreViaLogging.GetNumOfEntries(category);

                ILogEntry[] entries;
                ILogCategory outFirstCategory;
                _elreViaLogging.GetEntries(category, startIndex, nItems, out entries, out outFirstCategory);

                foreach (ILogEntry entry in entries)
                {
                    bool bIsForMyDevice = true;
                    if (entry is IObjectInformation)
                    {
                        bIsForMyDevice = bIsEntryForMyDevice(((IObjectInformation)(entry)).ObjectGuid, currentDeviceId, showObjects, hideObjects);
                    }
                    if (bIsForMyDevice)
                    {
                        // Inserting each entry at index 0 reverses the order in which entries are
                        // read, so the last one read becomes the first row.
                        _alElreViaEntries.Insert(0, new ElreViaLoggerNode(entry, category, this));
                    }
                }
                startIndex += nItems;
            }
        }

        /// <summary>
        /// Searches the TreeParent structure (of the hierarchical structure)
        /// for the current device. It fills the hashtables which includes objects
        /// for my device and for not my device dynamically. This improves the performance.
        /// </summary>
        private bool bIsEntryForMyDevice(Guid myObjectId, Guid myDeviceId, Hashtable ownEntries, Hashtable otherEntries)
        {
            // Walks up the parent chain from the entry's object. For example, with object A under
            // B under the device D, the path A, B, D is collected and all three go into
            // ownEntries, so a later entry for B returns true at the first cache check.
            ArrayList alMyContainer = new ArrayList();
            int proj = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid treeParent = myObjectId;

            while (treeParent != Guid.Empty)
            {
                if (ownEntries.Contains(treeParent))
                {
                    return true;
                }

                if (otherEntries.Contains(treeParent))
                {
                    return false;
                }

                alMyContainer.Add(treeParent);

                // Checked before the device test below, so reaching this editor's own device
                // always counts as a match.
                if (myDeviceId == treeParent) //built always a child inside of the device object
                {
                    foreach (Guid guid in alMyContainer)
                    {
                        ownEntries.Add(guid, 0);
                    }

                    return true;
                }

                try
                {
                    IMetaObject mdl = SystemInstances.ObjectMgr.GetObjectToRead(proj, treeParent);
                    // Reaching another device object ends the walk with false when this editor has
                    // a page named LoggerPageName. This path and failures are not cached.
                    if (mdl.Object is IDeviceObject && _comEditor.Pages.Length > 0)
                    {
                        foreach (IEditorPage editor in _comEditor.Pages)
                        {
                            if (editor.PageName.Equals(Strings.LoggerPageName))
                            {
                                //we reached the root of a device - this device seems not to be our
                                return false;
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure to read an object, here or at the parent lookup, hides the
                    // entry.
                    return false;
                }

                try
                {
                    treeParent = SystemInstances.ObjectMgr.GetMetaObjectStub(proj, treeParent).ParentObjectGuid;
                }
                catch
                {
                    return false;
                }
            }

            // Only a walk that reaches the top of the tree without meeting the device records its
            // path as not belonging to this device.
            foreach (Guid guid in alMyContainer)
            {
                otherEntries.Add(guid, 0);
            }

            return false;
        }




        private void OnElreViaLoggingEntryAdded(ILogCategory category, ILogEntry entry)
        {
            // These caches are new for each event, so nothing resolved for one entry is reused for
            // the next.
            Hashtable showObjects = new Hashtable(); // Objects in my device list
            Hashtable hideObjects = new Hashtable(); // Objects not in my device list

            // Entries that arrive while no device frame is attached are dropped, not queued.
            if (_comEditor.DeviceEditorFrame == null)
            {
                return;
            }

            Guid currentDeviceId = _comEditor.DeviceEditorFrame.GetDeviceObject(false).MetaObject.ObjectGuid;

            bool bIsForMyDevice = true;
            if (entry is IObjectInformation)
            {
                bIsForMyDevice = bIsEntryForMyDevice(((IObjectInformation)(entry)).ObjectGuid, currentDeviceId, showObjects, hideObjects);
            }
            if (bIsForMyDevice)
            {
                // Only the queue changes here; the rows appear on the next Timer call, when the
                // queue size differs from nCountTmp.
                _alElreViaEntries.Insert(0, new ElreViaLoggerNode(entry, category, this));

                bool bExists = false;
                // This compares by reference, unlike OnElreViaLoggingCategoryAdded, which
                // compares names. An unknown category is appended and announced to the view.
                foreach (ILogCategory cat in _categories)
                {
                    if (cat == category)
                    {
                        bExists = true;
                    }
                }
                if (!bExists)
                {
                    ArrayList alCategorytmp = new ArrayList();
                    alCategorytmp.InsertRange(0, _categories);
                    alCategorytmp.Add(category);
                    _categories = new ILogCategory[alCategorytmp.Count];
                    alCategorytmp.CopyTo(_categories);
                    RaiseComponentInfoAdded(new ComponentEventArgs(new ElreViaCategoryInfo(category)));
                }
            }
        }

        private void OnElreViaLoggingEntriesCleared(ILogCategory category)
        {
            // Iterates over a copy because removing from an ArrayList while enumerating it throws.
            // Entries are matched by category name, and the tree is rebuilt at once.
            foreach (ElreViaLoggerNode node in _alElreViaEntries.ToArray())
            {
                if (node.Category.Name == category.Name)
                {
                    _alElreViaEntries.Remove(node);
                }
            }
            UpdateTree();
        }

        /// <summary>
        /// Unlike the entry handler, this adds the category without raising ComponentInfoAdded, so
        /// the view's component list learns of it only when an entry for it arrives or the entries
        /// are reloaded.
        /// </summary>
        private void OnElreViaLoggingCategoryAdded(ILogCategory category)
        {
            bool bExists = false;
            foreach (ILogCategory cat in _categories)
            {
                if (cat.Name == category.Name)
                {
                    bExists = true;
                }
            }
            if (!bExists)
            {
                //update the research categories
                ArrayList alCategorytmp = new ArrayList();
                alCategorytmp.InsertRange(0, _categories);
                alCategorytmp.Add(category);
                _categories = new ILogCategory[alCategorytmp.Count];
                alCategorytmp.CopyTo(_categories);
            }
        }

        private void OnElreViaLoggingEntriesChanged(ILogCategory category)
        {
            // Drops all queued entries and disconnects; nothing here reconnects or reloads.
            _alElreViaEntries.Clear();
            StopLogger();
        }

        public override void UpdateTree()
        {
            // Begin and End always come as a pair through the finally block.
            // SeverityCounterChanged follows only when the rebuild completed without an exception.
            OnBeginUpdateTreeNodes();
            try
            {
                UnderlyingModel.ClearRootNodes();

                // Counts are recomputed from zero on every rebuild, so they always match the
                // current queue and filters.
                for (int i = 0; i < _severityCounter.Length; i++)
                {
                    _severityCounter[i] = 0;
                }

                foreach (ElreViaLoggerNode entry in _alElreViaEntries)
                {
                    // Appending keeps the queue order, so index 0 of the queue becomes the top
                    // row.
                    AddTreeNodeFiltered(entry, false);
                }
            }
            finally
            {
                OnEndUpdateTreeNodes();
            }
            OnSeverityCounterChanged();
        }

        protected void AddTreeNodeFiltered(ElreViaLoggerNode node, bool bInsertOnTop)
        {
            //count the logger entries of each severity
            int nSeverity = GetAdaptedSeverity(node.Entry.Severity);
            // Indices at or past the array length are skipped, neither counted nor shown.
            if (nSeverity >= _showSeverity.Length)
            {
                return;
            }

            if ((_stSelectedComponent == ALLCOMPONENTS) || (_stSelectedComponent == node.Category.Name))
            {
                // Counted before the visibility check, so hidden severities still report how many
                // entries they hold for the selected component.
                _severityCounter[nSeverity]++;

                if (_showSeverity[nSeverity])
                {
                    if (bInsertOnTop)
                    {
                        UnderlyingModel.InsertRootNode(0, node);
                    }
                    else
                    {
                        UnderlyingModel.AddRootNode(node);
                    }
                }

            }
        }

        ///<summary>
        /// Do an adaption to the right indices. ElreVia Logging module returns other values as the 
        /// traditional CmpLogger module.
        ///</summary>
        private int GetAdaptedSeverity(LogSeverity logSeverity)
        {
            // Maps to the slot numbering of the base arrays: Information 0, Warning and
            // Notification 1, Error and Fatal 2, Exception 3, Debug 5. Slot 4 never receives an
            // entry here.
            switch (logSeverity)
            {
                case LogSeverity.Fatal:
                case LogSeverity.Error:
                    return 2;
                case LogSeverity.Information:
                    return 0;
                case LogSeverity.Warning:
                case LogSeverity.Notification:
                    return 1;
                case LogSeverity.Exception:
                    return 3;
                case LogSeverity.Debug:
                    return 5;
                default:
                    return -1;
            }
        }

        public override void Timer()
        {
            base.Timer();
            // Rebuilds only when the count differs; for example 0 after start and 3 after loading
            // gives one rebuild, and an unchanged 3 on the next tick gives none.
            if (_alElreViaEntries.Count != nCountTmp)
            {
                UpdateTree();
                nCountTmp = _alElreViaEntries.Count;
            }
        }

        /// <summary>
        /// Disconnect from storages.
        /// </summary>
        public override void StopLogger()
        {
            base.StopLogger();
            // Removing a newly created delegate works because delegates compare equal by target
            // and method.
            _elreViaLogging.EntriesChanged -= new LogCategoryEventHandler(OnElreViaLoggingEntriesChanged);
            _elreViaLogging.CategoryAdded -= new LogCategoryEventHandler(OnElreViaLoggingCategoryAdded);
            _elreViaLogging.EntriesCleared -= new LogCategoryEventHandler(OnElreViaLoggingEntriesCleared);
            _elreViaLogging.EntryAdded -= new LogEventHandler(OnElreViaLoggingEntryAdded);
            // Lets the view clear its component list after disconnecting.
            OnRemoveItems();
        }

        public override void StartLogger()
        {
            base.StartLogger();
            // Subscribes first, then loads the entries already logged; the component filter is
            // reset to all before the timer is enabled.
            _elreViaLogging.EntriesChanged += new LogCategoryEventHandler(OnElreViaLoggingEntriesChanged);
            _elreViaLogging.CategoryAdded += new LogCategoryEventHandler(OnElreViaLoggingCategoryAdded);
            _elreViaLogging.EntriesCleared += new LogCategoryEventHandler(OnElreViaLoggingEntriesCleared);
            _elreViaLogging.EntryAdded += new LogEventHandler(OnElreViaLoggingEntryAdded);

            SetCurrentLogEntries();
            _stSelectedComponent = ALLCOMPONENTS;
            OnTimerEnable();
        }

        public override void SetComponent(AbstractCategory component)
        {
            // component must be a ElreViaCategoryInfo; any other subtype gives null here and
            // throws on the next line.
            ElreViaCategoryInfo elreviaComponent = component as ElreViaCategoryInfo;
            string stNewComponent = elreviaComponent.Name;
            if (_stSelectedComponent != stNewComponent)
            {
                _stSelectedComponent = stNewComponent;
                UpdateTree();
            }
        }

        protected override LoggerEntries GetLoggerEntriesImpl()
        {
            // Exports the child nodes of Sentinel in their current order. Any child that is not an
            // ElreViaLoggerNode is left out, and the rest are copied into one logger named
            // ElreViaLogger.
            int childCount = Sentinel.ChildCount;
            LoggerEntries loggerEntries = new LoggerEntries();
            LoggerEntriesLogger engineeringLogger = new LoggerEntriesLogger();
            engineeringLogger.name = "ElreViaLogger";
            System.Collections.Generic.List<LoggerEntriesLoggerEntry> entries = new System.Collections.Generic.List<LoggerEntriesLoggerEntry>();
            for (int i = 0; i < childCount; i++)
            {
                ElreViaLoggerNode node = Sentinel.GetChild(i) as ElreViaLoggerNode;
                if (node != null)
                {
                    LoggerEntriesLoggerEntry entry = new LoggerEntriesLoggerEntry();
                    entry.severity = node.GetSeverity();
                    entry.component = node.GetComponent();
                    entry.timestamp = node.GetTimeStamp();
                    entry.user = node.GetUser();
                    entry.Value = node.GetDescription();
                    entries.Add(entry);
                }
            }
            engineeringLogger.Entry = new LoggerEntriesLoggerEntry[entries.Count];
            entries.CopyTo(engineeringLogger.Entry);
            loggerEntries.Logger = engineeringLogger;
            return loggerEntries;
        }

        public override void ClearModelImpl()
        {
            _alElreViaEntries.Clear();
            // Because this also unsubscribes, no new entries arrive until StartLogger is called
            // again.
            StopLogger();
            // this method only empties the UI view of the logger, not the actual log
            UnderlyingModel.ClearRootNodes();
        }
    }
}
