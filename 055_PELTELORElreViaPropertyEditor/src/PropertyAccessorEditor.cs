/*
 * Edits one property accessor object in a WinForms control that stacks two sub-editors in a
 * horizontal split container inside an info bar. The top panel holds an IEC text editor for the
 * interface, created through the component manager. The bottom panel holds an optional
 * implementation editor view handed in through Initialize, and collapses when none is given. Most
 * editor, view, find/replace, online-mode and visibility calls are forwarded to the interface
 * editor and, when present, the implementation editor; commands and selection reads instead go to
 * whichever pane last got focus. The meta object is cached between the read/modify accessors and
 * Save or Reload, and SetObject must run before Caption, Description, the object accessors or
 * loading the control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Permissions;
using System.Diagnostics;
using System.Drawing.Design;
using System.Drawing;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.POUEditor;

namespace PELTELOR.ElreVia.PropertyEditor
{
    ///////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// View that shows source code, e.g. IEC code for a property object.
    /// </summary>
    [AssociatedOnlineHelpTopic("core.frame.overview.chm::/properties.htm")]
    [TypeGuid("{b6fb6fda-a458-444f-90cb-87b48fe9bade}")]
    public class PropertyAccessorEditor : UserControl, IPropertyAccessorEditor, IEditorView, IView,
        IEditor, IHasOnlineMode3, IHasOnlineMode2, IHasOnlineMode, IGenericInterfaceExtensionProvider,
        IEditorBasedFindReplace, INotifyOnVisibilityChanged, IHasModifiableBreakpoints, IPrintableEx,
        ISupportsMultiSelection, IViewHasMovableSplitter
    {
        #region fields
        /// <summary>
        /// Hosts the split container as its content; its header shows the online instance path and
        /// is hidden while offline.
        /// </summary>
        private InfoBarControl      _infoBarControl = null;
        /// <summary>
        /// Panel1 holds the interface editor; Panel2 holds the implementation editor, or is
        /// collapsed when Initialize gets null.
        /// </summary>
        private SplitContainerEx    _splitContainer = null;
        /// <summary>
        /// Created in the constructor; most members assert it is non-null and use it without
        /// further checks.
        /// </summary>
        private IIECTextEditor      _interfaceEditorView = null;
        /// <summary>
        /// Stays null until Initialize receives a view, so every forwarding member tests it before
        /// use.
        /// </summary>
        private IEditorView         _implementationEditorView = null;
        /// <summary>
        /// Set only by SetObject; together with _objectGuid it identifies the edited object for
        /// ObjectMgr lookups, Equals and GetHashCode.
        /// </summary>
        private int                 _nProjectHandle = 0;
        /// <summary>
        /// Also the key under which the splitter state is stored and restored.
        /// </summary>
        private Guid                _objectGuid = Guid.Empty;
        /// <summary>
        /// Lazily loaded meta object; null means nothing is cached, and SetObject, Reload and a
        /// successful Save reset it to null.
        /// </summary>
        private IMetaObject         _metaObject = null;
        /// <summary>
        /// Set to true when the interface pane gets focus and to false when the implementation pane
        /// gets focus; starts false, so before any focus change commands and selection reads go to
        /// the implementation side.
        /// </summary>
        private bool                _bInterfaceActive = false;
        /// <summary>
        /// Last value assigned through OnlineState; it takes part in Equals, GetHashCode and
        /// Description.
        /// </summary>
        private OnlineState         _onlineState;
        /// <summary>
        /// Stays null if its creation threw in the constructor, in which case RaiseEvent,
        /// AttachToEvent and DetachFromEvent throw NotImplementedException.
        /// </summary>
        private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider = null;
        /// <summary>
        /// Component GUID used to create the interface text editor.
        /// </summary>
        private static readonly Guid GUID_IECTEXTEDITOR = new Guid("{92EABB95-1C9A-4b26-9012-3D9E8A470BE5}");
        /// <summary>
        /// One provider instance shared by all editors of this type, passed to each interface
        /// editor on initialization.
        /// </summary>
        private static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER =
            new AccessorTextDocumentProvider();
        /// <summary>
        /// Component GUID for the generic extension provider that the event members delegate to.
        /// </summary>
        private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER =
            new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
        #endregion

        #region constructors and destructors
        /// <summary>
        /// Builds the control tree in this order: info bar filling the control, split container as
        /// the info bar content, and the interface editor in Panel1. Initialize must follow to
        /// attach or collapse Panel2.
        /// </summary>
        public PropertyAccessorEditor()
        {
            InitializeComponent();

            _infoBarControl = new InfoBarControl();
            _infoBarControl.Dock = DockStyle.Fill;
            _infoBarControl.HeaderClick += new EventHandler(OnInfoBarHeaderClick);
            // The header stays hidden until OnlineState is set with a non-empty online
            // application.
            _infoBarControl.HeaderVisible = false;
            Controls.Add(_infoBarControl);

            _splitContainer = new SplitContainerEx();
            _splitContainer.Orientation = Orientation.Horizontal;
            _splitContainer.SplitterWidth = 6;
            _splitContainer.Dock = DockStyle.Fill;
            _infoBarControl.ContentControl = _splitContainer;

            // The cast throws if the created component does not implement IIECTextEditor; a null
            // result passes the cast and is only caught by the assert.
            _interfaceEditorView =
                (IIECTextEditor)ComponentManager.Singleton.CreateInstance(GUID_IECTEXTEDITOR);
            Debug.Assert(_interfaceEditorView != null);
            // Marks the interface as the active pane so commands and selection reads are routed to
            // it.
            _interfaceEditorView.Control.Enter += new EventHandler(OnInterfaceControlEnter);
            _interfaceEditorView.Control.Dock = DockStyle.Fill;
            // Because no implementation view exists yet, SmallIcon returns the resource icon and
            // LargeIcon falls back to SmallIcon, so both icon arguments are that same resource
            // icon.
            _interfaceEditorView.Initialize(this, SmallIcon, LargeIcon, TEXT_DOCUMENT_PROVIDER,
                MonitoringMode.Off, false);
            _splitContainer.Panel1.Controls.Add(_interfaceEditorView.Control);

            // Any failure is swallowed and leaves the provider null; the event members then throw
            // NotImplementedException instead.
            try
            {
                _baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)
                    ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
            }
            catch
            {
            }
        }
        #endregion

        #region operations
        /// <summary>
        /// Attaches the implementation view to Panel2, or collapses Panel2 when null so the
        /// interface editor fills the control.
        /// </summary>
        public void Initialize(IEditorView implementationEditorView)
        {
            Debug.Assert(_interfaceEditorView != null);
            Debug.Assert(_interfaceEditorView.Control != null);

            if (implementationEditorView != null)
            {
                // Both checks run before any field is assigned, so a rejected view leaves the
                // editor unchanged.
                if (implementationEditorView.Control == null)
                    throw new ArgumentException("The control of the sub-editor view is null.");
                if (implementationEditorView.Editor == null)
                    throw new ArgumentException("The editor of the sub-editor view is null.");
                _implementationEditorView = implementationEditorView;
                _implementationEditorView.Control.Dock = DockStyle.Fill;
                // Focus on the implementation pane clears _bInterfaceActive and may save the
                // editor; see OnImplementationControlEnter.
                _implementationEditorView.Control.Enter += new EventHandler(
                    OnImplementationControlEnter);
                _splitContainer.Panel2.Controls.Add(_implementationEditorView.Control);
            }
            else
                _splitContainer.Panel2Collapsed = true;
        }

        /// <summary>
        /// Two editors are equal when they show the same object of the same project in the same
        /// online state, so one object open offline and in an online instance gives two distinct
        /// editors.
        /// </summary>
        public override bool Equals(object obj)
        {
            PropertyAccessorEditor other = obj as PropertyAccessorEditor;
            return other != null
                && _nProjectHandle == other._nProjectHandle
                && _objectGuid == other._objectGuid
                && _onlineState.Equals(other._onlineState);
        }

        public override int GetHashCode()
        {
            // XOR of the same three values Equals compares, so equal editors always hash alike.
            return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode()
                ^ _onlineState.GetHashCode();
        }
        #endregion

        #region properties
        /// <summary>
        /// GUID that identifies the type of the editor view.
        /// </summary>
        public static Guid TypeGuid
        {
            get 
            {
                // Reads the TypeGuid attribute declared on this class; indexing the first element
                // relies on that attribute being present.
                TypeGuidAttribute[] attrs = (TypeGuidAttribute[])
                    typeof(PropertyAccessorEditor).GetCustomAttributes(typeof(TypeGuidAttribute), false);
                return attrs[0].Guid;
            }
        }

        public IEditorView InterfaceEditorView
        {
            get {return _interfaceEditorView;}
        }

        public IEditorView ImplementationEditorView
        {
            get {return _implementationEditorView;}
        }
        #endregion

        #region IEditorView Members
        /// <summary>
        /// Passes the same position to both editors; each sub-editor applies it within its own
        /// text.
        /// </summary>
        public void Select(long nPosition, int nLength)
        {
            Debug.Assert(_interfaceEditorView != null);
            Debug.Assert(_interfaceEditorView.Control != null);
            _interfaceEditorView.Select(nPosition, nLength);
            if (_implementationEditorView != null)
                _implementationEditorView.Select(nPosition, nLength);
        }

        public void Select(IEnumerable<SourceRange> selection)
        {
            MultiSelectionHelper.Select(_interfaceEditorView, selection);
            MultiSelectionHelper.Select(_implementationEditorView, selection);
        }

        public void UnmarkAll(object tag)
        {
            Debug.Assert(_interfaceEditorView != null);
            Debug.Assert(_interfaceEditorView.Control != null);
            _interfaceEditorView.UnmarkAll(tag);
            if (_implementationEditorView != null)
                _implementationEditorView.UnmarkAll(tag);
        }

        public IEditor Editor
        {
            get {return this;}
        }
        #endregion

        #region IEditorBasedFindReplace Members
        public void Mark(long nPosition, int nLength, object tag)
        {
            Debug.Assert(_interfaceEditorView != null);
            Debug.Assert(_interfaceEditorView.Control != null);
            _interfaceEditorView.Mark(nPosition, nLength, tag);
            if (_implementationEditorView != null)
                _implementationEditorView.Mark(nPosition, nLength, tag);
        }

        /// <summary>
        /// Returns the interface selection when that pane is active; otherwise the implementation
        /// selection, falling back to the interface when the implementation reports position -1, or
        /// the interface when there is no implementation view.
        /// </summary>
        public void GetSelection(out long nPosition, out int nLength)
        {
            Debug.Assert(_interfaceEditorView != null);
            Debug.Assert(_interfaceEditorView.Control != null);
            if (_bInterfaceActive)
            {
                _interfaceEditorView.GetSelection(out nPosition, out nLength);
                return;
            }
            if (_implementationEditorView != null)
            {
                _implementationEditorView.GetSelection(out nPosition, out nLength);
                if (nPosition == -1)
                    _interfaceEditorView.GetSelection(out nPosition, out nLength);
            }
            else
            {
                _interfaceEditorView.GetSelection(out nPosition, out nLength);
            }
        }

        /// <summary>
        /// Same routing as the out-parameter overload, with an empty implementation selection
        /// taking the place of position -1.
        /// </summary>
        public IEnumerable<SourceRange> GetSelection()
        {
            if (_bInterfaceActive)
                return MultiSelectionHelper.GetSelection(_interfaceEditorView);
            if (_implementationEditorView != null)
            {
                IEnumerable<SourceRange> selection
                    = MultiSelectionHelper.GetSelection(_implementationEditorView);
                if (MultiSelectionHelper.IsSelectionEmpty(selection))
                    return MultiSelectionHelper.GetSelection(_interfaceEditorView);
                return selection;
            }
            return MultiSelectionHelper.GetSelection(_interfaceEditorView);
        }

        /// <summary>
        /// Returns false unconditionally.
        /// </summary>
        public bool NotifyOnly() {return false;}

        #endregion

        #region IEditorPositionComparer Members
        /// <summary>
        /// Orders positions across both panes: a position for which the accessor implementation
        /// returns text counts as implementation and sorts after every interface position. For
        /// example, position 1 in the implementation and position 2 in the interface give 1; two
        /// positions in the same part are compared by that part's editor.
        /// </summary>
        public int ComparePositions(long nPosition1, long nPosition2)
        {
            Debug.Assert(_interfaceEditorView != null);
            if (_implementationEditorView != null)
            {
                // Read access goes through the cached meta object, loading it if needed.
                IMetaObject metaObject = GetObjectToRead();
                Debug.Assert(metaObject != null);
                IPropertyAccessorObject accessor = metaObject.Object as IPropertyAccessorObject;
                Debug.Assert(accessor != null);

                bool bIsPosition1InImplementation
                    = accessor.Implementation.GetPositionText(nPosition1) != null;
                bool bIsPosition2InImplementation
                    = accessor.Implementation.GetPositionText(nPosition2) != null;

                if (bIsPosition1InImplementation)
                {
                    if (bIsPosition2InImplementation)
                        return _implementationEditorView.ComparePositions(nPosition1, nPosition2);
                    return 1;
                }
                else
                {
                    if (bIsPosition2InImplementation)
                        return -1;
                    return _interfaceEditorView.ComparePositions(nPosition1, nPosition2);
                }
            }
            else
                return _interfaceEditorView.ComparePositions(nPosition1, nPosition2);
        }
        #endregion

        #region IView Members
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            Debug.Assert(_interfaceEditorView != null);
            Debug.Assert(_interfaceEditorView.Control != null);
            // Routes to the active pane; with the implementation pane active but absent, no
            // command can execute.
            if (_bInterfaceActive)
                return ((IView)_interfaceEditorView).CanExecuteStandardCommand(commandGuid);
            else
                return _implementationEditorView != null
                    && _implementationEditorView.CanExecuteStandardCommand(commandGuid);
        }

        public Control Control
        {
            get {return this;}
        }

        public Control[] Panes
        {
            get
            {
                // The panes array has two controls with an implementation view and one without.
                if (_implementationEditorView != null)
                    return new Control[] { _interfaceEditorView.Control, _implementationEditorView.Control };
                return new Control[] { _interfaceEditorView.Control };
            }
        }

        public Icon LargeIcon
        {
            get 
            {
                // Without an implementation view the large icon is the same resource icon
                // SmallIcon returns.
                if (_implementationEditorView != null)
                    return _implementationEditorView.LargeIcon;
                return SmallIcon;
            }
        }

        public string Caption
        {
            get 
            {
                // Builds a dotted name from at most two parent levels. For an accessor "Get" under
                // property "Speed" under object "Motor", the result is "Motor.Speed.Get"; without
                // a parent only the accessor name is returned.
                IMetaObjectStub accessorStub =
                    SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
                Debug.Assert(accessorStub != null);
                if (accessorStub.ParentObjectGuid != Guid.Empty)
                {
                    IMetaObjectStub propertyStub = SystemInstances.ObjectMgr.GetMetaObjectStub(
                        _nProjectHandle, accessorStub.ParentObjectGuid);
                    Debug.Assert(propertyStub != null);

                    if (propertyStub.ParentObjectGuid != Guid.Empty)
                    {
                        IMetaObjectStub parentStub = SystemInstances.ObjectMgr.GetMetaObjectStub(
                            _nProjectHandle, propertyStub.ParentObjectGuid);
                        Debug.Assert(parentStub != null);

                        return string.Format("{0}.{1}.{2}",
                            parentStub.Name, propertyStub.Name, accessorStub.Name);
                    }
                    else
                    {
                        return string.Format("{0}.{1}", propertyStub.Name, accessorStub.Name);
                    }
                }
                else
                {
                    return accessorStub.Name;
                }
            }
        }

        public string Description
        {
            get 
            {
                // Full object name and the online state text on two lines separated by CRLF.
                return string.Format("{0}\r\n{1}",
                    SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid),
                    StringHelper.GetOnlineStateString(
                        _onlineState.OnlineApplication, _onlineState.InstancePath));
            }
        }

        public DockingPosition DefaultDockingPosition
        {
            get {return DockingPosition.Document;}
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
            Debug.Assert(_interfaceEditorView != null);
            Debug.Assert(_interfaceEditorView.Control != null);
            // A command is silently dropped when the implementation pane is active but absent.
            if (_bInterfaceActive)
                ((IView)_interfaceEditorView).ExecuteStandardCommand(commandGuid);
            else if (_implementationEditorView != null)
                _implementationEditorView.ExecuteStandardCommand(commandGuid);
        }

        public Icon SmallIcon
        {
            get 
            {
                if (_implementationEditorView != null)
                    return _implementationEditorView.SmallIcon;
                // Resource icon used when there is no implementation view to supply one.
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(),
                    "PELTELOR.ElreVia.PropertyEditor.Resources.PropertySmall.ico");
            }
        }

        public DockingPosition PossibleDockingPositions
        {
            get { return DockingPosition.Document; }
        }
        #endregion

        #region IEditor Members
        public IMetaObject GetObjectToRead()
        {
            // Loads once and then returns the cache, which may be a modifiable object obtained
            // earlier through GetObjectToModify.
            if (_metaObject == null)
                _metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
            return _metaObject;
        }

        public void Reload()
        {
            // Clearing the cache makes the next read fetch the object from ObjectMgr again.
            _metaObject = null;
            Debug.Assert(_interfaceEditorView != null);
            _interfaceEditorView.Reload();
            // The Editor != this test skips an implementation view whose editor is this control,
            // which would otherwise call Reload on itself again.
            if (_implementationEditorView != null
                && _implementationEditorView.Editor != this)
                _implementationEditorView.Editor.Reload();
        }

        public Guid ObjectGuid
        {
            get {return _objectGuid;}
        }

        /// <summary>
        /// Resets the cache and points both sub-editors at the same object, so all three stay in
        /// step.
        /// </summary>
        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            _metaObject = null;
            Debug.Assert(_interfaceEditorView != null);
            _interfaceEditorView.SetObject(nProjectHandle, _objectGuid);
            // Same self-reference guard as in Reload.
            if (_implementationEditorView != null
                && _implementationEditorView.Editor != this)
                _implementationEditorView.Editor.SetObject(nProjectHandle, _objectGuid);
        }

        public int ProjectHandle
        {
            get {return _nProjectHandle;}
        }

        public void Save(bool bCommit)
        {
            // Does nothing unless a modifiable object is cached; a read-only copy or an empty
            // cache is not saved.
            if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
            {
                Debug.Assert(_interfaceEditorView != null);
                // Sub-editors save before the meta object goes to ObjectMgr.SetObject; the cache
                // is then cleared so the next access fetches the stored object.
                _interfaceEditorView.Save(bCommit);
                if (_implementationEditorView != null
                    && _implementationEditorView.Editor != this)
                    _implementationEditorView.Editor.Save(bCommit);
                SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, Editor);
                _metaObject = null;
            }
        }

        public IMetaObject GetObjectToModify()
        {
            try
            {
                // Replaces a missing or read-only cached object with a modifiable one.
                if (_metaObject == null || !SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
                    _metaObject = SystemInstances.ObjectMgr.GetObjectToModify(
                        _nProjectHandle, _objectGuid);
                return _metaObject;
            }
            catch
            {
                // Any exception while getting the object becomes a null result, so callers must
                // handle null.
                return null;
            }
        }
        #endregion

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(PropertyAccessorEditor));
            this.SuspendLayout();
            // 
            // PropertyAccessorEditor
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "PropertyAccessorEditor";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Clicking the online header opens an editor view for the same object through the frame,
        /// passing Guid.Empty and null.
        /// </summary>
        private void OnInfoBarHeaderClick(object sender, EventArgs e)
        {
            IMetaObjectStub metaObjectStub =
                SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
            Debug.Assert(metaObjectStub != null);

            SystemInstances.Engine.Frame.OpenEditorView(metaObjectStub, Guid.Empty, null);
        }

        private void OnInterfaceControlEnter(object sender, EventArgs e)
        {
            _bInterfaceActive = true;
        }

        /// <summary>
        /// When focus moves from the interface to the implementation pane, the editor is saved with
        /// commit set to true; save failures are ignored and the flag is cleared in either case.
        /// </summary>
        private void OnImplementationControlEnter(object sender, EventArgs e)
        {
            if (_bInterfaceActive)
            {
                try
                {
                    SystemInstances.Engine.EditorManager.SaveEditor(Editor, true);
                }
                catch
                {
                }
            }
            _bInterfaceActive = false;
        }

        #region IHasOnlineMode Members

        public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
        {
            if (uiServices == null)
                throw new ArgumentNullException("uiServices");
            // Asks the UI services to pick an online state for this editor's project and object.
            return uiServices.SelectOnlineState(Editor.ProjectHandle, Editor.ObjectGuid, out onlineState);
        }

        public OnlineState OnlineState
        {
            get {return _onlineState;}
            // Shows or hides the header from the online application, forwards the state to each
            // sub-editor that supports online mode, stores it, then refreshes the frame caption.
            set
            {
                Debug.Assert(_interfaceEditorView != null);
                // An empty online application hides the header; otherwise the header shows the
                // instance path.
                if (value.OnlineApplication == Guid.Empty)
                    _infoBarControl.HeaderVisible = false;
                else
                {
                    _infoBarControl.HeaderText = value.InstancePath;
                    _infoBarControl.HeaderVisible = true;
                }
                if (_interfaceEditorView is IHasOnlineMode)
                    ((IHasOnlineMode)_interfaceEditorView).OnlineState = value;
                if (_implementationEditorView != null
                    && _implementationEditorView is IHasOnlineMode)
                    ((IHasOnlineMode)_implementationEditorView).OnlineState = value;
                _onlineState = value;

                // Runs after the field is stored, so a caption refresh that reads Description sees
                // the new online state.
                SystemInstances.Engine.Frame.UpdateCaption(this);
            }
        }
        #endregion

        #region IGenericInterfaceExtensionProvider Members

        /// <summary>
        /// The three event members delegate to the base provider and throw NotImplementedException
        /// when it could not be created.
        /// </summary>
        public void RaiseEvent(string stEvent, XmlDocument eventData)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
                _baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
            else
                throw new NotImplementedException();
        }

        public void AttachToEvent(string stEvent,
            GenericEventDelegate callback)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
                _baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
            else
                throw new NotImplementedException();
        }

        public void DetachFromEvent(string stEvent,
            GenericEventDelegate callback)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
                _baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Only the exact, case-sensitive name "UndoableReplace" is reported as available.
        /// </summary>
        public bool IsFunctionAvailable(string stFunction)
        {
            if (stFunction == null)
                throw new ArgumentNullException("stFunction");
            switch (stFunction)
            {
                case "UndoableReplace":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Always returns a document with an Output root. For "UndoableReplace" the root text is
        /// "true" or "false"; any other function name leaves it empty.
        /// </summary>
        public XmlDocument CallFunction(string stFunction,
            XmlDocument functionData)
        {
            if (stFunction == null)
                throw new ArgumentNullException("stFunction");
            if (functionData == null)
                throw new ArgumentNullException("functionData");

            XmlDocument output = new XmlDocument();
            output.AppendChild(output.CreateElement("Output"));
            switch (stFunction)
            {
                case "UndoableReplace":
                    // Reads the nPosition, nLength and stReplacement child elements of the input
                    // root; a missing element makes the indexer return null, so reading InnerText
                    // throws, and text that is not a number makes Parse throw.
                    long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
                    int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
                    string stReplacement = functionData.DocumentElement["stReplacement"].InnerText;
                    output.DocumentElement.InnerText = XmlConvert.ToString(
                        UndoableReplace(nPosition, nLength, stReplacement));
                    break;
            default:
                break;
            }
            return output;
        }

        /// <summary>
        /// Tries the targets in order and returns true at the first that accepts the replacement:
        /// the interface editor directly, the interface editor through its generic function, the
        /// implementation view directly, then the implementation view's editor through its generic
        /// function. Returns false if none accepts.
        /// </summary>
        public bool UndoableReplace(long nPosition, int nLength, string stReplacement)
        {
            if (_interfaceEditorView != null)
            {
                if (_interfaceEditorView is IEditorBasedFindReplace
                    && ((IEditorBasedFindReplace)_interfaceEditorView).UndoableReplace(
                        nPosition, nLength, stReplacement))
                    return true;
                if (_interfaceEditorView is IGenericInterfaceExtensionProvider
                    && ((IGenericInterfaceExtensionProvider)
                        _interfaceEditorView).IsFunctionAvailable("UndoableReplace"))
                {
                    // Builds the same Input layout that CallFunction parses: nPosition, nLength
                    // and stReplacement child elements.
                    XmlDocument input = new XmlDocument();
                    input.AppendChild(input.CreateElement("Input"));
                    input.DocumentElement.AppendChild(input.CreateElement("nPosition"));
                    input.DocumentElement["nPosition"].InnerText = nPosition.ToString();
                    input.DocumentElement.AppendChild(input.CreateElement("nLength"));
                    input.DocumentElement["nLength"].InnerText = nLength.ToString();
                    input.DocumentElement.AppendChild(input.CreateElement("stReplacement"));
                    input.DocumentElement["stReplacement"].InnerText = stReplacement;
                    XmlDocument output = ((IGenericInterfaceExtensionProvider)
                        _interfaceEditorView).CallFunction("UndoableReplace", input);
                    // The result text must parse as a boolean; a null document counts as not
                    // replaced.
                    if (output != null
                        && bool.Parse(output.DocumentElement.InnerText))
                        return true;
                }
            }
            if (_implementationEditorView != null)
            {
                if (_implementationEditorView is IEditorBasedFindReplace
                    && ((IEditorBasedFindReplace)_implementationEditorView).UndoableReplace(
                        nPosition, nLength, stReplacement))
                    return true;
                // Skipped when the implementation view's editor is this control, since calling it
                // would re-enter this method.
                if (_implementationEditorView.Editor != this
                    && _implementationEditorView.Editor is IGenericInterfaceExtensionProvider
                    && ((IGenericInterfaceExtensionProvider)
                        _implementationEditorView.Editor).IsFunctionAvailable("UndoableReplace"))
                {
                    XmlDocument input = new XmlDocument();
                    input.AppendChild(input.CreateElement("Input"));
                    input.DocumentElement.AppendChild(input.CreateElement("nPosition"));
                    input.DocumentElement["nPosition"].InnerText = nPosition.ToString();
                    input.DocumentElement.AppendChild(input.CreateElement("nLength"));
                    input.DocumentElement["nLength"].InnerText = nLength.ToString();
                    input.DocumentElement.AppendChild(input.CreateElement("stReplacement"));
                    input.DocumentElement["stReplacement"].InnerText = stReplacement;
                    XmlDocument output = ((IGenericInterfaceExtensionProvider)
                        _implementationEditorView.Editor).CallFunction("UndoableReplace", input);
                    if (output != null
                        && bool.Parse(output.DocumentElement.InnerText))
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region INotifyOnVisibilityChanged Members

        /// <summary>
        /// Forwarded to each sub-editor that supports visibility notification; a null
        /// implementation view fails the type test and is skipped.
        /// </summary>
        public void OnVisibilityChanged(bool bVisible)
        {
            if (_interfaceEditorView is INotifyOnVisibilityChanged)
                ((INotifyOnVisibilityChanged)_interfaceEditorView).OnVisibilityChanged(bVisible);
            if (_implementationEditorView is INotifyOnVisibilityChanged)
                ((INotifyOnVisibilityChanged)_implementationEditorView).OnVisibilityChanged(bVisible);
        }

        public void EnableVisibilityChangeNotification()
        {
            if (_interfaceEditorView is INotifyOnVisibilityChanged)
                ((INotifyOnVisibilityChanged)_interfaceEditorView).EnableVisibilityChangeNotification();
            if (_implementationEditorView is INotifyOnVisibilityChanged)
                ((INotifyOnVisibilityChanged)_implementationEditorView).EnableVisibilityChangeNotification();
        }

        #endregion

        #region IHasModifiableBreakpoints Members

        /// <summary>
        /// Only the implementation editor may adjust a breakpoint position, and only while it is
        /// the active pane; otherwise the position is returned unchanged.
        /// </summary>
        public long ModifyPositionForBreakpoint(long nPosition)
        {
            long nModifiedPosition = nPosition;
            if (_implementationEditorView is IHasModifiableBreakpoints
                && !_bInterfaceActive)
                nModifiedPosition = ((IHasModifiableBreakpoints)
                    _implementationEditorView).ModifyPositionForBreakpoint(nPosition);
            return nModifiedPosition;
        }

        public void SelectPositionForBreakpoint(long nPosition, int nLength)
        {
            // Without implementation breakpoint support, Select marks the range in both panes.
            if (_implementationEditorView is IHasModifiableBreakpoints)
                ((IHasModifiableBreakpoints)_implementationEditorView).SelectPositionForBreakpoint(
                    nPosition, nLength);
            else
                Select(nPosition, nLength);
        }

        #endregion

        #region IHasOnlineMode2 Members

        public bool FlowControlEnabled
        {
            get
            {
                // Reads false unless the implementation view implements IHasOnlineMode3; the
                // setter is ignored in that case.
                return _implementationEditorView is IHasOnlineMode3
                    && ((IHasOnlineMode3)_implementationEditorView).FlowControlEnabled;
            }
            set
            {
                if (_implementationEditorView is IHasOnlineMode3)
                    ((IHasOnlineMode3)_implementationEditorView).FlowControlEnabled
                        = value;
            }
        }

        #endregion

        #region IPrintableEx Members

        public IPrintPainterEx CreatePrintPainter(long nPosition, int nLength)
        {
            // The print painter receives both views and may be given a null implementation view.
            return new AccessorPrintPainter(_interfaceEditorView, _implementationEditorView,
                nPosition, nLength);
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Restores the stored splitter state for this object before subscribing, so any
            // SplitterMoved raised while restoring is not written back; it relies on SetObject
            // having set the object GUID before load.
            LocalOptionsHelper.RestoreSplitContainerExState(_objectGuid, _splitContainer);
            _splitContainer.SplitterMoved += new SplitterEventHandler(OnSplitterMoved);
        }

        private void OnSplitterMoved(object sender, SplitterEventArgs e)
        {
            // Persists the splitter state under the object GUID after each user move.
            LocalOptionsHelper.StoreSplitContainerExState(_objectGuid, _splitContainer);
        }

        #region IViewHasMovableSplitter Members

        public MovableSplitterPosition MovableSplitterPosition
        {
            get
            {
                // Panel1 is checked first, so if both panels report minimized the result is
                // Panel1Minimized.
                if (_splitContainer.Panel1Minimized)
                    return MovableSplitterPosition.Panel1Minimized;
                if (_splitContainer.Panel2Minimized)
                    return MovableSplitterPosition.Panel2Minimized;
                return MovableSplitterPosition.Normal;
            }
            set
            {
                // Values outside the three known positions are ignored.
                switch (value)
                {
                    case MovableSplitterPosition.Panel1Minimized:
                        _splitContainer.MinimizePanel1();
                        break;
                    case MovableSplitterPosition.Panel2Minimized:
                        _splitContainer.MinimizePanel2();
                        break;
                    case MovableSplitterPosition.Normal:
                        _splitContainer.RestorePanels();
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion
    }
}
