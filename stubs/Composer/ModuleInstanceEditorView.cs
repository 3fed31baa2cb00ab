// Part of the stand-in for the platform: the application composer's editor of a module instance, an
// editor view whose tabs are the sub-editors that the composer's extensions make visible for the
// instance (IModuleInstanceSubeditorFactory.IsVisible), each reloaded with the instance; a right-click in a tab opens
// the frame's context menu.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Composer
{
    [TypeGuid("{6F0E3B52-8C1D-4A7E-9B25-0D4C7A1E5F93}")]
    public class ModuleInstanceEditorViewFactory : IModelessEditorViewFactory
    {
        public string Name
        {
            get { return "Module Instance Editor"; }
        }

        public string Description
        {
            get { return "Edits a module instance of the application composer"; }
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
            return typeof(IModuleInstanceObject).IsAssignableFrom(objectType);
        }

        public IEditorView Create()
        {
            return new ModuleInstanceEditorView();
        }
    }

    public class ModuleInstanceEditorView : UserControl, IModuleInstanceEditor
    {
        private readonly TabControl _tabs = new TabControl();
        private int _nProjectHandle;
        private Guid _objectGuid;
        private IMetaObject _metaObject;

        public ModuleInstanceEditorView()
        {
            _tabs.Dock = DockStyle.Fill;
            Controls.Add(_tabs);
        }

        /// <summary>The factory of the selected tab.</summary>
        public IModuleInstanceSubeditorFactory SelectedEditorFactory
        {
            get { return _tabs.SelectedTab == null ? null : ((KeyValuePair<IModuleInstanceSubeditorFactory, IModuleInstanceSubeditor>)_tabs.SelectedTab.Tag).Key; }
        }

        public IModuleInstanceSubeditor SelectedEditor
        {
            get { return _tabs.SelectedTab == null ? null : ((KeyValuePair<IModuleInstanceSubeditorFactory, IModuleInstanceSubeditor>)_tabs.SelectedTab.Tag).Value; }
        }

        /// <summary>A tab for each sub-editor that an extension shows for the instance.</summary>
        private void CreateTabs(IModuleInstanceObject mio)
        {
            foreach (IComposerExtension2 extension in ComposerHelper.Extensions)
            {
                foreach (IModuleInstanceSubeditorFactory factory in extension.SubeditorFactories ?? new IModuleInstanceSubeditorFactory[0])
                {
                    if (!factory.IsVisible(mio))
                        continue;
                    IModuleInstanceSubeditorFactory2 factory2 = factory as IModuleInstanceSubeditorFactory2;
                    IModuleInstanceSubeditor editor = factory2 != null ? factory2.Create(this) : factory.Create();
                    TabPage tab = new TabPage(factory.GetDisplayName(mio)) { Tag = new KeyValuePair<IModuleInstanceSubeditorFactory, IModuleInstanceSubeditor>(factory, editor) };
                    editor.Control.Dock = DockStyle.Fill;
                    tab.Controls.Add(editor.Control);
                    ShowContextMenuOnRightClick(editor.Control);
                    _tabs.TabPages.Add(tab);
                }
            }
        }

        /// <summary>A right-click in a sub-editor opens the frame's context menu (its commands decide by the clicked place).</summary>
        private static void ShowContextMenuOnRightClick(Control control)
        {
            control.MouseUp += (s, e) =>
            {
                if (e.Button == MouseButtons.Right && SystemInstances.Engine.Frame != null)
                    SystemInstances.Engine.Frame.DisplayContextMenu(Guid.Empty, null, null, control, e.Location);
            };
            control.ControlAdded += (s, e) => ShowContextMenuOnRightClick(e.Control);
            foreach (Control child in control.Controls)
                ShowContextMenuOnRightClick(child);
        }

        private IModuleInstance GetInstance(bool bToModify)
        {
            IMetaObject mo = bToModify ? GetObjectToModify() : GetObjectToRead();
            return mo == null ? null : mo.Object as IModuleInstance;
        }

        /// <summary>The top-level instances of the project.</summary>
        private IList<IModuleInstance> GetToplevelInstances()
        {
            List<IModuleInstance> instances = new List<IModuleInstance>();
            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(_nProjectHandle))
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, guid);
                if (!typeof(IModuleInstanceObject).IsAssignableFrom(stub.ObjectType))
                    continue;
                IModuleInstanceObject mio = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, guid).Object as IModuleInstanceObject;
                if (mio.ToplevelInfo != null)
                    instances.Add(mio);
            }
            return instances;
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

        public void Save(bool bCommit)
        {
            if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
            {
                SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this);
                _metaObject = null;
            }
        }

        /// <summary>The sub-editors show the instance as it is stored now.</summary>
        public void Reload()
        {
            _metaObject = null;
            IModuleInstanceObject mio = GetInstance(false) as IModuleInstanceObject;
            if (mio == null)
                return;
            if (_tabs.TabPages.Count == 0)
                CreateTabs(mio);
            foreach (TabPage tab in _tabs.TabPages)
                ((KeyValuePair<IModuleInstanceSubeditorFactory, IModuleInstanceSubeditor>)tab.Tag).Value.Reload(GetInstance, GetToplevelInstances);
        }

        #endregion

        #region IView, IEditorView

        public IEditor Editor
        {
            get { return this; }
        }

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

        /// <summary>The standard commands (cut, copy, paste, undo, ...) go to the selected sub-editor.</summary>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            return SelectedEditor != null && SelectedEditor.CanExecuteStandardCommand(commandGuid);
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
            if (SelectedEditor != null)
                SelectedEditor.ExecuteStandardCommand(commandGuid);
        }

        public void Select(long nPosition, int nLength)
        {
            if (SelectedEditor != null)
                SelectedEditor.Select((uint)nPosition, nLength);
        }

        public void Mark(long nPosition, int nLength, object tag)
        {
        }

        public void UnmarkAll(object tag)
        {
        }

        public void GetSelection(out long nPosition, out int nLength)
        {
            uint uiPosition = 0;
            nLength = 0;
            if (SelectedEditor != null)
                SelectedEditor.GetSelection(out uiPosition, out nLength);
            nPosition = SelectedEditor == null ? -1 : uiPosition;
        }

        public int ComparePositions(long nPosition1, long nPosition2)
        {
            return nPosition1.CompareTo(nPosition2);
        }

        #endregion
    }
}
