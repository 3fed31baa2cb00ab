/*
 * Builds the table model for editing a group's alarms. The constructor defines ten columns, each
 * with a renderer and an editor. It then adds one root node per alarm, followed by a trailing
 * empty node where a new alarm can be entered. Each AlarmTreeTableNode maps a column index to a
 * value from its alarm. It turns edits into AlarmAdded or AlarmChanged events on the owning model
 * instead of writing to the alarm. After AlarmAdded handlers run, EnsureEmptyNode appends a fresh
 * empty row. Static helpers pick icons for observation types and alarm classes; the alarm-class
 * lookup needs ImagePoolSearcher to be set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Renderer;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Editor;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Adapter;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Adapter;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.PInvoke;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels
{
    #region AlarmTreeTableModel

    public sealed class AlarmTreeTableModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Used by DetermineIcon(IAlarmClassObject) and assigned through ImagePoolSearcher. It must
        /// be non-null before an alarm class whose active display options carry a bitmap ID is
        /// looked up, because it is called without a null check.
        /// </summary>
        private static IImagePoolSearcher s_imagePoolSearcher;

        private IAlarmGroupObjectModel _alarmGroupObjectModel;
        private IAlarmGroupObjectEditorModelListener _alarmGroupObjectEditorModelListener;
        private AlarmClassTreeTableViewRenderer _alarmClassTreeTableViewRenderer;
        /// <summary>
        /// Row counter maintained by the constructor, EnsureEmptyNode, DeleteRow and InsertRow.
        /// InsertRow uses it for its bounds check, whereas RowCount reports the sentinel's child
        /// count instead.
        /// </summary>
        private int _iRowCount;
        /// <summary>
        /// True when a non-null alarm-class array was supplied. It decides which adapter column 4
        /// shows and whether the alarm-class renderer is disabled.
        /// </summary>
        private bool _bExistAlarmClasses;
        private int _iProjectHandle;
        private Guid _gdAlarmGroupObject;
        private bool _bLastSortedAscending;
        /// <summary>
        /// -1 means no column has been sorted yet, so the first SortByColumn call on any column
        /// sorts ascending.
        /// </summary>
        private int _iLastSortedColumn = -1;

        /// <summary>
        /// Created before its column is added, so SetAlarmClasses can fill it both during
        /// construction and on later calls.
        /// </summary>
        private AlarmClassComboBoxTreeTableViewEditor _alarmClassEditor;

        /// <summary>
        /// Maps observation interface types to icon resource names. It is filled by the static
        /// constructor and searched by DetermineIcon(IObservationType).
        /// </summary>
        private static Dictionary<Type, string> s_MapIObservationTypeToIconName;

        internal AlarmTreeTableModel(
                        IObservationType[] possibleObservationTypes, IAlarmClassObject[] alarmClasses, IAlarm[] alarms,
                        IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener,
                        int iProjectHandle, Guid applObjectGuid, Guid alarmGroupObjectGuid,
                        IInputAssistantCategory[] deactivationInputAssistantCategories, IInputAssistantCategory[] deactivationIntelliSenseCategories,
                        IInputAssistantCategory[] latchVarInputAssistantCategories, IInputAssistantCategory[] latchVarIntelliSenseCategories)
        {
            _iProjectHandle = iProjectHandle;
            _gdAlarmGroupObject = alarmGroupObjectGuid;
            _alarmGroupObjectModel = alarmGroupObjectModel;
            _alarmGroupObjectEditorModelListener = alarmGroupObjectEditorModelListener;

            // Column 0 holds the alarm ID. The column order set up here must match the switch in
            // AlarmTreeTableNode.GetValue and the index checks in IsEditable and IsNotEmpty.
            this.UnderlyingModel.AddColumn(
                Strings.AlarmTableID_Title,
                System.Windows.Forms.HorizontalAlignment.Left,
                new MinimumWidthDisablingLabelTreeTableViewRenderer(60, alarmGroupObjectModel),
                TextBoxTreeTableViewEditor.TextBox);

            // Combo items for column 1: one per possible observation type, carrying its configured
            // name, its icon and the type object itself as the value.
            List<IconComboBoxItem> observationTypes = new List<IconComboBoxItem>();

            for (int i = 0; i < possibleObservationTypes.Length; ++i)
            {
                observationTypes.Add(new IconComboBoxItem(((IConfigurable)possibleObservationTypes[i]).Name, DetermineIcon(possibleObservationTypes[i]), possibleObservationTypes[i]));
            }

            this.UnderlyingModel.AddColumn(
                Strings.AlarmTableObservationType_Title,
                System.Windows.Forms.HorizontalAlignment.Left,
                new ObservationTypeTreeTableViewRenderer(150),
                new ObservationTypeComboBoxTreeTableViewEditor(observationTypes));

            // Details editor (column 2). IsNotEmpty is passed as its row-active callback; it
            // reports a row as active when the row's observation-type cell holds an
            // IObservationType.
            SingleLineIECTextEditorControlTreeTableViewEditor detailsSingleLineIECTextEditorControlTreeTableViewEditor = new SingleLineIECTextEditorControlTreeTableViewEditor(iProjectHandle, applObjectGuid, latchVarInputAssistantCategories, latchVarIntelliSenseCategories, 180, new IsRowActive(IsNotEmpty));
            this.UnderlyingModel.AddColumn(
                Strings.AlarmTableDetails_Title,
                System.Windows.Forms.HorizontalAlignment.Left,
                new DetailTreeTableViewRenderer(180, false, Strings.AddNewAlarmHint_Text),
                detailsSingleLineIECTextEditorControlTreeTableViewEditor);

            // For deactivation (column 3), one object serves as both renderer and editor, using
            // the deactivation input-assistant categories.
            SingleLineIECTextEditorControlTreeTableViewEditor deactivationSingleLineIECTextEditorControlTreeTableViewEditor = new SingleLineIECTextEditorControlTreeTableViewEditor(iProjectHandle, applObjectGuid, deactivationInputAssistantCategories, deactivationIntelliSenseCategories, 175, new IsRowActive(IsNotEmpty));
            this.UnderlyingModel.AddColumn(
                Strings.AlarmTableDeactivation_Title,
                System.Windows.Forms.HorizontalAlignment.Left,
                deactivationSingleLineIECTextEditorControlTreeTableViewEditor,
                deactivationSingleLineIECTextEditorControlTreeTableViewEditor);

            _bExistAlarmClasses = (null != alarmClasses) ? true : false;

            List<IconComboBoxItem> alarmClassComboItems = new List<IconComboBoxItem>();

            _alarmClassEditor = new AlarmClassComboBoxTreeTableViewEditor(alarmClassComboItems);

            if (true == _bExistAlarmClasses)
            {
                SetAlarmClasses(alarmClasses);
            }

            // Created after SetAlarmClasses, so that call's null check skips the renderer during
            // construction. Its disabled state comes from this constructor argument, and later
            // SetAlarmClasses calls update it.
            _alarmClassTreeTableViewRenderer = new AlarmClassTreeTableViewRenderer(100, !_bExistAlarmClasses);

            this.UnderlyingModel.AddColumn(
                Strings.AlarmTableAlarmClass_Title,
                System.Windows.Forms.HorizontalAlignment.Left,
                _alarmClassTreeTableViewRenderer,
                _alarmClassEditor);

            this.UnderlyingModel.AddColumn(
                Strings.AlarmTableMessage_Title,
                System.Windows.Forms.HorizontalAlignment.Left,
                new MessageTreeTableViewRenderer(100, alarmGroupObjectModel),
                new MessageTreeTableViewEditor());

            this.UnderlyingModel.AddColumn(
                Strings.AlarmTableMinPendingTime_Title,
                System.Windows.Forms.HorizontalAlignment.Left,
                new TimeTreeTableViewRenderer(100),
                TextBoxTreeTableViewEditor.TextBox);

            // One instance is renderer and editor for both latch-variable columns 7 and 8, with
            // the latch-variable categories.
            SingleLineIECTextEditorControlTreeTableViewEditor latchVarSingleLineIECTextEditorControlTreeTableViewEditor = new SingleLineIECTextEditorControlTreeTableViewEditor(iProjectHandle, applObjectGuid, latchVarInputAssistantCategories, latchVarIntelliSenseCategories, 100, new IsRowActive(IsNotEmpty));
            this.UnderlyingModel.AddColumn(
                Strings.AlarmTableLatchVar1_Title,
                System.Windows.Forms.HorizontalAlignment.Left,
                latchVarSingleLineIECTextEditorControlTreeTableViewEditor,
                latchVarSingleLineIECTextEditorControlTreeTableViewEditor);

            this.UnderlyingModel.AddColumn(
                Strings.AlarmTableLatchVar2_Title,
                System.Windows.Forms.HorizontalAlignment.Left,
                latchVarSingleLineIECTextEditorControlTreeTableViewEditor,
                latchVarSingleLineIECTextEditorControlTreeTableViewEditor);

            // Column 9's renderer and editor both receive this model itself.
            this.UnderlyingModel.AddColumn(
                Strings.AlarmTableHigherPrioAlarm_Title,
                System.Windows.Forms.HorizontalAlignment.Left,
                new HigherPrioAlarmTreeTableViewRenderer(this, 150),
                new HigherPrioAlarmComboBoxTreeTableViewEditor(this)
                );

            _iRowCount = 0;
            // Adds one node per alarm, in array order. A null or empty array leaves only the empty
            // node added by EnsureEmptyNode.
            if (null != alarms && 0 < alarms.Length)
            {
                for (int i = 0; i < alarms.Length; ++i)
                {
                    AlarmTreeTableNode node = new AlarmTreeTableNode(alarms[i], this, _alarmGroupObjectEditorModelListener);
                    this.UnderlyingModel.AddRootNode(node);
                    ++_iRowCount;
                }
            }
            EnsureEmptyNode();
        }

        /// <summary>
        /// Returns the icon for the first map key that the runtime type of observationType
        /// implements, or null if none match. For example, an object implementing
        /// IDigitalObservation yields the resource name ending in ObservationTypeDigitalSmall.ico.
        /// observationType must be non-null, since GetType is called on it.
        /// </summary>
        internal static Icon DetermineIcon(IObservationType observationType)
        {
            Icon icon = null;

            string iconName = null;
            ICollection<Type> types = s_MapIObservationTypeToIconName.Keys;
            foreach (Type type in types)
            {
                if (null != type)
                {
                    if (true == type.IsAssignableFrom(observationType.GetType()))
                    {
                        iconName = s_MapIObservationTypeToIconName[type];
                        break;
                    }
                }
            }

            if (null != iconName)
            {
                // The map holds bare file names; the resource namespace path is prefixed here.
                icon = SystemInstances.Engine.ResourceManager.GetIcon(
                     typeof(AlarmTreeTableModel), "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources." + iconName);
            }

            return icon;
        }

        internal static IImagePoolSearcher ImagePoolSearcher
        {
            set
            {
                s_imagePoolSearcher = value;
            }
        }

        /// <summary>
        /// First tries the image-pool picture named by the class's Active-state BitmapID, scaled to
        /// 16×16. If there are no display options, no bitmap ID, no pool, or no image, it falls
        /// back to the AlarmClassSmall.ico resource.
        /// </summary>
        internal static Icon DetermineIcon(IAlarmClassObject alarmClass)
        {
            Icon icon = null;

            // try to get the icon from the image pool
            IDisplayOptions displayOptions = alarmClass.GetDisplayOptions(AlarmState.Active);
            if (null != displayOptions &&
                false == String.IsNullOrEmpty(displayOptions.BitmapID))
            {
                IImagePoolObject imagePool = s_imagePoolSearcher.SearchForImagePool(displayOptions.BitmapID);
                if (null != imagePool)
                {
                    // Only the last dot-separated segment is passed as the image ID within the
                    // pool. For example, "Pool.Img" asks for "Img"; a bitmap ID without a dot is
                    // passed whole.
                    string[] aFoundIDs = displayOptions.BitmapID.Split(new char[] { '.' });
                    Image image = imagePool.GetImageFromID(aFoundIDs[aFoundIDs.Length - 1]);
                    if (null != image)
                    {
                        icon = MakeIcon(image,16);
                    }
                }
            }

            if (null == icon)
            {
                icon = SystemInstances.Engine.ResourceManager.GetIcon(
                     typeof(AlarmTreeTableModel), "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmClassSmall.ico");
            }

            return icon;
        }

        /// <summary>
        /// Draws the image scaled into an iSize×iSize bitmap with bicubic interpolation, then
        /// converts that bitmap to an HICON. Returns null when GetHicon yields a zero handle.
        /// </summary>
        private static Icon MakeIcon(Image img, int iSize)
        {
            Icon icon = null;
            using (Bitmap bitmap = new Bitmap(iSize, iSize))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(img, 0, 0, iSize, iSize);
                    graphics.Flush();
                }

                IntPtr hIcon = bitmap.GetHicon();
                if (IntPtr.Zero != hIcon)
                {
                    // Icon.FromHandle does not take ownership of the handle, so the icon is
                    // cloned. The clone keeps a usable copy after the native handle is released
                    // with DestroyIcon and the temporary wrapper is disposed.
                    Icon tempIcon = Icon.FromHandle(hIcon);
                    icon = (Icon)tempIcon.Clone();
                    User32.DestroyIcon(hIcon);
                    tempIcon.Dispose();
                }
            }
            return icon;
        }

		static AlarmTreeTableModel()
        {
			// Filled once per type, before any DetermineIcon call can read the map.
			s_MapIObservationTypeToIconName = new Dictionary<Type, string>();
			s_MapIObservationTypeToIconName.Add(typeof(IDigitalObservation), "ObservationTypeDigitalSmall.ico");
			s_MapIObservationTypeToIconName.Add(typeof(IUpperLimitObservation), "ObservationTypeUpperLimitSmall.ico");
			s_MapIObservationTypeToIconName.Add(typeof(ILowerLimitObservation), "ObservationTypeLowerLimitSmall.ico");
			s_MapIObservationTypeToIconName.Add(typeof(IOutOfAreaObservation), "ObservationTypeOutOfAreaSmall.ico");
			s_MapIObservationTypeToIconName.Add(typeof(IForbiddenAreaObservation), "ObservationTypeForbiddenAreaSmall.ico");
			s_MapIObservationTypeToIconName.Add(typeof(IChangeObservation), "ObservationTypeChangeSmall.ico");
			s_MapIObservationTypeToIconName.Add(typeof(IEventObservation), "ObservationTypeEventSmall.ico");
		}


        /// <summary>
        /// Forwards the classes to the combo editor. A null array marks classes as unavailable:
        /// column 4 then shows NotAvailableAlarmClassAdapter, and the renderer, once it exists, is
        /// disabled.
        /// </summary>
        internal void SetAlarmClasses(IAlarmClassObject[] alarmClasses)
        {
            _alarmClassEditor.SetAlarmClasses(alarmClasses);
            _bExistAlarmClasses = (null != alarmClasses) ? true : false;
            if (null != _alarmClassTreeTableViewRenderer)
            {
               _alarmClassTreeTableViewRenderer.Disabled = !_bExistAlarmClasses;
            }
        }

        /// <summary>
        /// Sorting the same column again flips the direction; a different column starts ascending.
        /// For example, column 2 gives ascending, column 2 again gives descending, then column 5
        /// gives ascending. Negative indexes are ignored, and only the root nodes under the
        /// sentinel are reordered.
        /// </summary>
        internal void SortByColumn(int iColumnIndex)
        {
            if (0 <= iColumnIndex)
            {
                if (_iLastSortedColumn == iColumnIndex)
                {
                    _bLastSortedAscending = !_bLastSortedAscending;
                }
                else
                {
                    _bLastSortedAscending = true;
                }

                UnderlyingModel.Sort(UnderlyingModel.Sentinel, false, new AlarmColumnComparer(iColumnIndex, _bLastSortedAscending));
                _iLastSortedColumn = iColumnIndex;
            }
        }

        /// <summary>
        /// Reorders the root nodes with an AlarmSortingRestorer built from the given array, such as
        /// one taken earlier from Nodes.
        /// </summary>
        internal void RestoreOrder(AlarmTreeTableNode[] nodes)
        {
            UnderlyingModel.Sort(UnderlyingModel.Sentinel, false, new AlarmSortingRestorer(nodes));
        }

        #region Properties

        internal ITextListAdapter TextListAdapter
        {
            get
            {
                return _alarmGroupObjectModel.TextListAdapter;
            }
        }

        internal bool ExistAlarmClasses
        {
            get
            {
                return _bExistAlarmClasses;
            }
        }

        internal int ProjectHandle
        {
            get
            {
                return _iProjectHandle;
            }
        }

        internal Guid AlarmGroupObject
        {
            get
            {
                return _gdAlarmGroupObject;
            }
        }

        /// <summary>
        /// Counts the sentinel's children, which includes the trailing empty row, so this can
        /// differ from _iRowCount.
        /// </summary>
        internal int RowCount
        {
            get
            {
                return UnderlyingModel.Sentinel.ChildCount;
            }
        }

        /// <summary>
        /// Snapshot of the root nodes in their current order. Each child is cast, so every root
        /// must be an AlarmTreeTableNode.
        /// </summary>
        internal AlarmTreeTableNode[] Nodes
        {
            get
            {
                int iNumberNodes = UnderlyingModel.Sentinel.ChildCount;
                AlarmTreeTableNode[] nodes = new AlarmTreeTableNode[iNumberNodes];
                for (int i = 0; i < iNumberNodes; ++i)
                {
                    nodes[i] = (AlarmTreeTableNode)UnderlyingModel.Sentinel.GetChild(i);
                }
                return nodes;
            }
        }

        /// <summary>
        /// Appends an empty node when there are no rows or when the last row holds an alarm. For
        /// example, with three alarm rows a fourth, empty row is added; a second call sees an empty
        /// last row and adds nothing. The last child is assumed to be an AlarmTreeTableNode.
        /// </summary>
        internal void EnsureEmptyNode()
        {
            bool bCreateEmptyNode = true;
            ITreeTableNode node = this.Sentinel;
            int iCount = node.ChildCount;
            if (0 < iCount)
            {
                AlarmTreeTableNode alarmTreeTableNode = node.GetChild(iCount - 1) as AlarmTreeTableNode;
                bCreateEmptyNode = !alarmTreeTableNode.IsEmpty;
            }
            if (true == bCreateEmptyNode)
            {
                AlarmTreeTableNode newNode = new AlarmTreeTableNode(this, _alarmGroupObjectEditorModelListener);
                this.UnderlyingModel.AddRootNode(newNode);
                ++_iRowCount;
            }
        }

        #endregion

        /// <summary>
        /// No bounds check is made here; iIndex must be a valid root index.
        /// </summary>
        internal void DeleteRow(int iIndex)
        {
            this.UnderlyingModel.RemoveRootNode(iIndex);
            --_iRowCount;
        }

        /// <summary>
        /// An index in 0.._iRowCount-1 inserts before that row, and an index equal to _iRowCount
        /// appends. Any other index is ignored. For example, with _iRowCount 4, index 4 appends and
        /// index 5 does nothing.
        /// </summary>
        internal void InsertRow(AlarmTreeTableNode node, int iIndex)
        {
            if (0 <= iIndex && iIndex < _iRowCount)
            {
                this.UnderlyingModel.InsertRootNode(iIndex, node);
                ++_iRowCount;
            }
            else if (_iRowCount == iIndex)
            {
                this.UnderlyingModel.AddRootNode(node);
                ++_iRowCount;
            }
        }

        internal void RaiseChanged(AlarmTreeTableNode node)
        {
            // The event args use the sentinel as parent and the node's current root index.
            this.RaiseChanged(new TreeTableModelEventArgs(this.Sentinel, this.Sentinel.GetIndex(node), node));
        }

        /// <summary>
        /// Handlers run before the empty-row check. A new empty row therefore appears only if,
        /// after the handlers, the last row is no longer empty.
        /// </summary>
        internal void RaiseAlarmAdded(AlarmTreeTableNode node, int iRow, int iCol, object value)
        {
            if (null != AlarmAdded)
            {
                AlarmAdded(node, iRow, iCol, value);
            }
            this.EnsureEmptyNode();
        }

        internal void RaiseAlarmChanged(AlarmTreeTableNode node, int iRow, int iCol, object value)
        {
            if (null != AlarmChanged)
            {
                AlarmChanged(node, iRow, iCol, value);
            }
        }

        /// <summary>
        /// Receives the affected node, its row index, the edited column and the new value.
        /// </summary>
        internal delegate void AlarmEventHandler(AlarmTreeTableNode node, int iRow, int iCol, object value);

        internal event AlarmEventHandler AlarmAdded;

        internal event AlarmEventHandler AlarmChanged;

        /// <summary>
        /// Rows with fewer than two cell values count as active. Otherwise a row is active only
        /// when column 1 holds an IObservationType.
        /// </summary>
        private bool IsNotEmpty(TreeTableViewNode node)
        {
            bool bIsNotEmpty = true;
            if (1 < node.CellValues.Count)
            {
                bIsNotEmpty = node.CellValues[1] is IObservationType;
            }
            return bIsNotEmpty;
        }
    }

    #endregion //AlarmTreeTableModel

    #region AlarmTreeTableNode

    /// <summary>
    /// One row of the alarm table. A null _alarm marks the trailing empty row.
    /// </summary>
    internal sealed class AlarmTreeTableNode : AlarmObjectTreeTableNode, ITreeTableNode
    {
        private IAlarm _alarm;
        private AlarmTreeTableModel _owningModel;
        private IAlarmGroupObjectEditorModelListener _alarmGroupObjectEditorModelListener;

        internal AlarmTreeTableNode(AlarmTreeTableModel owningModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            Initialize(null, owningModel, alarmGroupObjectEditorModelListener);
        }

        internal AlarmTreeTableNode(IAlarm alarm, AlarmTreeTableModel owningModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            Initialize(alarm, owningModel, alarmGroupObjectEditorModelListener);
        }

        private void Initialize(IAlarm alarm, AlarmTreeTableModel owningModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            _alarm = alarm;
            _owningModel = owningModel;
            _alarmGroupObjectEditorModelListener = alarmGroupObjectEditorModelListener;
        }

        #region Properties

        internal IAlarm Alarm
        {
            get
            {
                return _alarm;
            }
            set
            {
                _alarm = value;
            }
        }

        internal bool IsEmpty
        {
            get
            {
                return (null == _alarm) ? true : false;
            }
        }

        #endregion


        #region ITreeTableNode Member

        /// <summary>
        /// Ignores this node and asks the owning model's sentinel, so the result is the root-level
        /// index of the given node.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            return this._owningModel.Sentinel.GetIndex(node);
        }

        /// <summary>
        /// An empty row yields string.Empty for every column. Null strings become string.Empty
        /// through GetStringValue. Column 2 wraps the observation type in a detail adapter and
        /// stays empty when there is no type.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            object objValue = string.Empty;
            if (null != _alarm)
            {
                switch (nColumnIndex)
                {
                    case 0:
                        objValue = _alarm.ID;
                        break;
                    case 1:
                        objValue = _alarm.ObservationType;
                        break;
                    case 2:
                        if (null != _alarm.ObservationType)
                        {
                            objValue = DefaultDetailAdapter.CreateInstance(_alarm.ObservationType);
                        }
                        break;
                    case 3:
                        objValue = GetStringValue(_alarm.Deactivation);
                        break;
                    case 4:
                        // Column 4 shows one of four adapters: not available when the model has no
                        // classes, not selected when the alarm has none, not found when the lookup
                        // throws, or the default adapter for a resolved class.
                        if (true == _owningModel.ExistAlarmClasses)
                        {
                            try
                            {
                                IAlarmClassObject alarmClass = _alarm.GetAlarmClass(_owningModel.ProjectHandle);
                                if (null == alarmClass)
                                {
                                    objValue = new NotSelectedAlarmClassAdapter();
                                }
                                else
                                {
                                    objValue = new DefaultAlarmClassAdapter(alarmClass, _alarm, _owningModel.ProjectHandle);
                                }
                            }
                            catch (AlarmClassNotFoundException ex)
                            {
                                // Besides showing the not-found adapter, posts an error message.
                                // Its editor position is computed from the hash of the alarm ID
                                // and this column index.
                                objValue = new NotFoundAlarmClassAdapter();

                                string stMessage = String.Format(Strings.AlarmClassNotFound_Error, ex.AlarmClassName);
                                int iSubelementIndex = _alarm.ID.GetHashCode();
                                EditorPosition editorPosition = Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.Alarm, iSubelementIndex, (byte)nColumnIndex);
                                Common.Messages.AlarmManagementMessageCategory.AddErrorMessage(stMessage, _owningModel.ProjectHandle, _owningModel.AlarmGroupObject, editorPosition);
                            }
                        }
                        else
                        {
                            objValue = new NotAvailableAlarmClassAdapter();
                        }
                        break;
                    case 5:
                        objValue = _owningModel.TextListAdapter.GetText(_alarm.ID);
                        break;
                    case 6:
                        objValue = GetStringValue(_alarm.MinPendingTime);
                        break;
                    case 7:
                        objValue = GetStringValue(_alarm.LatchVariable1);
                        break;
                    case 8:
                        objValue = GetStringValue(_alarm.LatchVariable2);
                        break;
                    case 9:
                        objValue = GetStringValue(_alarm.HigherPrioAlarm);
                        break;
                    default:
                        // A column index outside 0–9 asserts in debug builds and otherwise yields
                        // string.Empty.
                        System.Diagnostics.Debug.Assert(false);
                        break;
                }
            }
            return objValue;
        }

        /// <summary>
        /// An empty row is editable only in columns 1 and 2. For alarm rows, column 6 is locked for
        /// Event and Change observation types, and columns 0 and 5 follow the text list adapter's
        /// availability. Column 2 is locked for event observations, and all other columns are
        /// editable. Column 6 with no observation type falls through to editable.
        /// </summary>
        public bool IsEditable(int nColumnIndex)
        {
            if (true == IsEmpty)
            {
                return (1 == nColumnIndex || 2 == nColumnIndex) ? true : false;
            }
            else
            {
                if (6 == nColumnIndex && null != _alarm)
                {
                    IObservationType observationType = _alarm.ObservationType;
                    if (null != observationType)
                    {
                        return (ObservationType.Event == observationType.Type || ObservationType.Change == observationType.Type) ? false : true;
                    }
                }
            }

            if (5 == nColumnIndex || 0 == nColumnIndex)
            {
                return _owningModel.TextListAdapter.Available;
            }
            else if (2 == nColumnIndex)
            {
                return (_alarm.ObservationType is IEventObservation) ? false : true;
            }
            return true;
        }

        public void SetValue(int nColumnIndex, object value)
        {
            // The row index is taken once, before any event is raised, and reused for the events
            // and the focus request.
            int iRowIndex = GetIndex(this);

            if (true == IsEmpty)
            {
                // Entering details on an empty row first adds an alarm with a new digital
                // observation in column 1, then applies the detail value. For example, at row 3
                // this raises AlarmAdded(node, 3, 1, digital), then AlarmChanged(node, 3, 2,
                // value), and focuses cell (3, 2).
                if (2 == nColumnIndex)
                {
                    IObservationType digitalObservation = AlarmConfigurationEditors.AlarmGroup.Actions.Alarm.ChangeAlarmDetailTreeTableNodeAction.DigitalObservation.NewInstance;
                    _owningModel.RaiseAlarmAdded(this, iRowIndex, 1, digitalObservation);
                    _owningModel.RaiseAlarmChanged(this, iRowIndex, nColumnIndex, value);
                }
                else
                {
                    _owningModel.RaiseAlarmAdded(this, iRowIndex, nColumnIndex, value);
                }
                // Focus returns to the edited cell through the listener, run on the primary
                // thread.
                SystemInstances.Engine.InvokeInPrimaryThread(new SetFocusInPrimaryDelegate(SetFocusInPrimary), new Object[] { iRowIndex, nColumnIndex }, true);
            }
            else
            {
                _owningModel.RaiseAlarmChanged(this, iRowIndex, nColumnIndex, value);
            }
        }

        #endregion //ITreeTableNode Member

        /// <summary>
        /// Maps null to string.Empty so the string-valued cells never return null.
        /// </summary>
        private string GetStringValue(string stValue)
        {
            if (null == stValue)
                return string.Empty;
            return stValue;
        }

        private delegate void SetFocusInPrimaryDelegate(int iRowIndex, int iColIndex);

        /// <summary>
        /// Called on the primary thread by the delegate queued from SetValue.
        /// </summary>
        private void SetFocusInPrimary(int iRowIndex, int iColIndex)
        {
            _alarmGroupObjectEditorModelListener.FocusCell(iRowIndex, iColIndex);
        }
    }
    #endregion //AlarmTreeTableNode
}
