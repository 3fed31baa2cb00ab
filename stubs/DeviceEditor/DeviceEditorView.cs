// Part of the stand-in for the platform: the device editor, the editor view of a device object. Its pages
// come from the device communication editor factory (found by TypeGuid among the loaded parts) that
// fits the device best; each page is a tab. It is the frame that those pages read the device from. After
// the connector editors' pages, the generic parameter and I/O mapping pages of each connector whose description
// names them, then a Status page
// holds the controls that status-page factories add for its connectors.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor
{
    [TypeGuid("{288c3a0d-9d8b-45fe-b6b2-918c47572824}")]
    public class DeviceEditorViewFactory : IModelessEditorViewFactory
    {
        public string Name
        {
            get { return "Device Editor"; }
        }

        public string Description
        {
            get { return "Edits a device and communicates with it"; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return null; }
        }

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            return typeof(IDeviceObject).IsAssignableFrom(objectType);
        }

        public IEditorView Create()
        {
            return new DeviceEditorView();
        }
    }

    public class DeviceEditorView : UserControl, IEditorView, IDeviceEditorFrame, IEditorFrameBase
    {
        private readonly TabControl _tabs = new TabControl();
        private ICommunicationEditor _communicationEditor;
        private ConnectorEditorFrame _connectorEditors;
        private int _nProjectHandle;
        private Guid _objectGuid;
        private IMetaObject _metaObject;
        /// <summary>The tab of each page that the connector editors gave, shown or not; their tabs begin at the index.</summary>
        private readonly System.Collections.Generic.Dictionary<IEditorPage, TabPage> _connectorPageTabs = new System.Collections.Generic.Dictionary<IEditorPage, TabPage>();
        private int _nFirstConnectorTab;

        public DeviceEditorView()
        {
            _tabs.Dock = DockStyle.Fill;
            _tabs.SelectedIndexChanged += (sender, e) => UpdateVisibility();
            Controls.Add(_tabs);
            SystemInstances.OnlineMgr.AfterApplicationLogin += OnLoginOrLogout;
            SystemInstances.OnlineMgr.AfterApplicationLogout += OnLoginOrLogout;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SystemInstances.OnlineMgr.AfterApplicationLogin -= OnLoginOrLogout;
                SystemInstances.OnlineMgr.AfterApplicationLogout -= OnLoginOrLogout;
                // The tabs of pages not shown now (those shown go with the tab control).
                foreach (TabPage tab in _connectorPageTabs.Values.Where(tab => tab.Parent == null))
                    tab.Dispose();
            }
            base.Dispose(disposing);
        }

        private void OnLoginOrLogout(object sender, OnlineEventArgs e)
        {
            OnlineStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler OnlineStateChanged;

        /// <summary>The editors of the device's connectors (null before the first Reload).</summary>
        public ConnectorEditorFrame ConnectorEditors
        {
            get { return _connectorEditors; }
        }

        /// <summary>The communication pages of the device (null where no factory fits it).</summary>
        public ICommunicationEditor CommunicationEditor
        {
            get { return _communicationEditor; }
        }

        public IDeviceObject GetDeviceObject(bool bToModify)
        {
            IMetaObject mo = bToModify ? GetObjectToModify() : GetObjectToRead();
            return mo == null ? null : mo.Object as IDeviceObject;
        }

        public IEditor Editor
        {
            get { return this; }
        }

        public IEditorPage GetActiveEditorPage()
        {
            TabPage tab = _tabs.SelectedTab;
            return tab == null ? null : tab.Tag as IEditorPage;
        }

        /// <summary>The factory with the highest match (0 or more) for the device makes the pages.</summary>
        private void CreatePages()
        {
            IDeviceObject device = GetDeviceObject(false);
            if (device == null)
                return;
            IDeviceCommunicationEditorFactory best = null;
            int nBest = -1;
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IDeviceCommunicationEditorFactory).FullName, null))
            {
                IDeviceCommunicationEditorFactory factory = ComponentManager.Singleton.CreateInstance(guid) as IDeviceCommunicationEditorFactory;
                int nMatch = factory == null ? -1 : factory.GetMatch(device);
                if (nMatch > nBest)
                {
                    best = factory;
                    nBest = nMatch;
                }
            }
            if (best == null)
                return;
            _communicationEditor = best.Create(device);
            _communicationEditor.DeviceEditorFrame = this;
            foreach (IEditorPage page in _communicationEditor.Pages)
            {
                TabPage tab = new TabPage(page.PageName) { Tag = page };
                page.Control.Dock = DockStyle.Fill;
                tab.Controls.Add(page.Control);
                _tabs.TabPages.Add(tab);
            }
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            foreach (TabPage tab in _tabs.TabPages)
            {
                IVisibleEditor visible = tab.Tag as IVisibleEditor;
                if (visible != null)
                    visible.IsHidden = tab != _tabs.SelectedTab;
            }
        }

        #region IEditor

        public Guid ObjectGuid
        {
            get { return _objectGuid; }
        }

        public int ProjectHandle
        {
            get { return _nProjectHandle; }
        }

        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            _metaObject = null;
        }

        public IMetaObject GetObjectToRead()
        {
            if (_metaObject == null && SystemInstances.ObjectMgr.ExistsObject(_nProjectHandle, _objectGuid))
                _metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
            return _metaObject;
        }

        public IMetaObject GetObjectToModify()
        {
            if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
                return _metaObject;
            _metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
            return _metaObject;
        }

        /// <summary>The pages save into the device object taken for change, which is then stored. The communication
        /// pages take it when the user changes them; unchanged, they write nothing, so that committing an unchanged
        /// editor asks for no change (a project compare refuses any change to its project).</summary>
        public void Save(bool bCommit)
        {
            if (_communicationEditor != null && _metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
                _communicationEditor.Save(bCommit);
            if (_connectorEditors != null)
                _connectorEditors.Save(bCommit);
            if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
            {
                SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this);
                _metaObject = null;
            }
        }

        public void Reload()
        {
            _metaObject = null;
            if (_communicationEditor == null)
                CreatePages();
            if (_communicationEditor != null)
                _communicationEditor.Reload();
            if (_connectorEditors == null)
                CreateConnectorPages();
            else
                _connectorEditors.Reload();
            foreach (IoMappingEditorPage page in _tabs.TabPages.Cast<TabPage>().Select(tab => tab.Tag).OfType<IoMappingEditorPage>())
                page.Reload();
            foreach (ParameterEditorPage page in _tabs.TabPages.Cast<TabPage>().Select(tab => tab.Tag).OfType<ParameterEditorPage>())
                page.Reload();
        }

        /// <summary>After the communication pages, the pages of the editors of the device's connectors.</summary>
        private void CreateConnectorPages()
        {
            _connectorEditors = new ConnectorEditorFrame(this);
            _connectorEditors.CreateEditors();
            // An editor may make its pages in its Reload: the editors are loaded before their pages are read.
            _connectorEditors.Reload();
            _nFirstConnectorTab = _tabs.TabPages.Count;
            foreach (IEditorPage page in _connectorEditors.Pages)
                _tabs.TabPages.Add(TabOf(page));
            _connectorEditors.PagesChanged += (sender, e) => UpdateConnectorPages();
            // The generic parameter page and the I/O mapping page of each connector whose description names them.
            IDeviceObject device = GetDeviceObject(false);
            foreach (IConnector connector in device == null ? new IConnector[0] : device.Connectors.Cast<IConnector>().ToArray())
            {
                DeviceConnector deviceConnector = connector as DeviceConnector;
                if (deviceConnector != null && deviceConnector.ShowsEditor("ParameterEditor")
                    && !_connectorEditors.Editors.Any(editor => editor.ConnectorId == connector.ConnectorId && editor.HideGenericEditor))
                {
                    ParameterEditorPage parameters = new ParameterEditorPage(_connectorEditors, connector.ConnectorId) { Dock = DockStyle.Fill };
                    _tabs.TabPages.Add(new TabPage(parameters.PageName) { Tag = parameters, Controls = { parameters } });
                }
                if (deviceConnector == null || !deviceConnector.ShowsEditor("IoMappingEditor"))
                    continue;
                IoMappingEditorPage page = new IoMappingEditorPage(_connectorEditors, connector.ConnectorId) { Dock = DockStyle.Fill };
                TabPage tab = new TabPage(page.PageName) { Tag = page };
                tab.Controls.Add(page);
                _tabs.TabPages.Add(tab);
            }
            CreateStatusPage();
            UpdateVisibility();
        }

        private TabPage TabOf(IEditorPage page)
        {
            TabPage tab;
            if (!_connectorPageTabs.TryGetValue(page, out tab))
            {
                tab = new TabPage(page.PageName) { Tag = page };
                page.Control.Dock = DockStyle.Fill;
                tab.Controls.Add(page.Control);
                _connectorPageTabs.Add(page, tab);
            }
            return tab;
        }

        /// <summary>The connector editors' pages shown as the editors give them now (one changed its pages): the tabs of
        /// pages gone are taken out, those of new pages put in their place; the others stay as they are.</summary>
        private void UpdateConnectorPages()
        {
            IEditorPage[] pages = _connectorEditors.Pages;
            foreach (TabPage tab in _connectorPageTabs.Where(pair => !pages.Contains(pair.Key)).Select(pair => pair.Value))
                _tabs.TabPages.Remove(tab);
            for (int i = 0; i < pages.Length; i++)
            {
                if (!_tabs.TabPages.Contains(TabOf(pages[i])))
                    _tabs.TabPages.Insert(_nFirstConnectorTab + i, TabOf(pages[i]));
            }
            UpdateVisibility();
        }

        /// <summary>After the connectors' pages, the status page: for each connector of the device, the controls of
        /// the status-page factories (found by TypeGuid among the loaded parts) that match it, one below the other.</summary>
        private void CreateStatusPage()
        {
            IDeviceObject device = GetDeviceObject(false);
            if (device == null)
                return;
            TabPage tab = null;
            foreach (IStatusPageAdditionalControlFactory factory in StatusPageFactories())
            {
                if (factory == null)
                    continue;
                foreach (IConnector connector in device.Connectors)
                {
                    if (!factory.GetMatch(device, connector))
                        continue;
                    IStatusPageAdditionalControl additional = factory.GetAddtionalControl(device, connector);
                    additional.ConnectorId = connector.ConnectorId;
                    additional.ConnectorEditorFrame = _connectorEditors;
                    Control control = additional.GetControl();
                    if (tab == null)
                        tab = new TabPage("Status") { AutoScroll = true };
                    control.Dock = DockStyle.Top;
                    tab.Controls.Add(control);
                    control.BringToFront();
                }
            }
            if (tab != null)
                _tabs.TabPages.Add(tab);
        }

        /// <summary>The status-page factories: those found by TypeGuid, then those of the loaded parts marked by
        /// [AdditionalControlFactory] that have no TypeGuid.</summary>
        private static System.Collections.Generic.IEnumerable<IStatusPageAdditionalControlFactory> StatusPageFactories()
        {
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IStatusPageAdditionalControlFactory).FullName, null))
                yield return ComponentManager.Singleton.CreateInstance(guid) as IStatusPageAdditionalControlFactory;
            foreach (System.Reflection.Assembly assembly in System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Select(ComponentManager.Singleton.PlugInCache.Types, t => t.Type.Assembly)))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(e.Types, t => t != null));
                }
                foreach (Type type in types)
                {
                    if (type.IsAbstract || !typeof(IStatusPageAdditionalControlFactory).IsAssignableFrom(type) || TypeGuidAttribute.FromType(type) != null
                        || type.GetCustomAttributes(typeof(AdditionalControlFactoryAttribute), false).Length == 0)
                        continue;
                    yield return (IStatusPageAdditionalControlFactory)Activator.CreateInstance(type, true);
                }
            }
        }

        #endregion

        #region IView, IEditorView

        public Control Control
        {
            get { return this; }
        }

        public Control[] Panes
        {
            get { return new Control[] { this }; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return null; }
        }

        public string Caption
        {
            get { IMetaObject mo = GetObjectToRead(); return mo != null ? mo.Name : string.Empty; }
        }

        public string Description
        {
            get { return Caption; }
        }

        public DockingPosition DefaultDockingPosition
        {
            get { return DockingPosition.Document; }
        }

        public DockingPosition PossibleDockingPositions
        {
            get { return DockingPosition.Document; }
        }

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
        }

        /// <summary>The connector editors select the position (split into the position and the offset of an embedded
        /// object); the page that shows it comes to the front.</summary>
        public void Select(long nPosition, int nLength)
        {
            if (_connectorEditors == null)
                return;
            long lPosition;
            short nOffset;
            PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(nPosition, out lPosition, out nOffset);
            IEditorPage page = _connectorEditors.Select(lPosition, nOffset, nLength);
            foreach (TabPage tab in _tabs.TabPages)
            {
                if (page != null && tab.Tag == page)
                    _tabs.SelectedTab = tab;
            }
        }

        public void Mark(long nPosition, int nLength, object tag)
        {
        }

        public void UnmarkAll(object tag)
        {
        }

        public void GetSelection(out long nPosition, out int nLength)
        {
            nPosition = -1;
            nLength = 0;
        }

        public int ComparePositions(long nPosition1, long nPosition2)
        {
            return nPosition1.CompareTo(nPosition2);
        }

        #endregion
    }
}
