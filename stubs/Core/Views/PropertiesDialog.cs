// Part of the stand-in for the platform: the Properties dialog of an object. It has a page for each
// loaded IPropertiesEditorViewFactory that accepts the object's type; the pages change one modifiable
// copy of the object (the dialog is their editor), OK stores it, Cancel drops it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Views
{
    public class PropertiesDialog : Form, IEditor
    {
        private readonly int _nProjectHandle;
        private readonly Guid _objectGuid;
        private readonly TabControl _tabs = new TabControl();
        private readonly List<IPropertiesEditorView> _pages = new List<IPropertiesEditorView>();
        private IMetaObject _metaObjectToModify;

        public PropertiesDialog(int nProjectHandle, Guid objectGuid)
        {
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            Text = "Properties - " + mos.Name;
            ClientSize = new Size(560, 440);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            Button ok = new Button { Text = "OK", Name = "OK", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(390, 405) };
            Button cancel = new Button { Text = "Cancel", Name = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(475, 405) };
            ok.Click += (s, e) => OnOK();
            AcceptButton = ok;
            CancelButton = cancel;
            _tabs.SetBounds(10, 10, 540, 385);
            _tabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] { _tabs, ok, cancel });

            foreach (IPropertiesEditorViewFactory factory in GetFactories(mos))
            {
                IPropertiesEditorView page = factory.Create(mos);
                if (page == null)
                    continue;
                page.Initialize(this);
                TabPage tab = new TabPage(factory.Name ?? factory.GetType().Name);
                page.Control.Dock = DockStyle.Fill;
                tab.Controls.Add(page.Control);
                _tabs.TabPages.Add(tab);
                _pages.Add(page);
                page.Reload();
            }
        }

        /// <summary>The loaded factories of property pages that accept the object's type.</summary>
        public static IPropertiesEditorViewFactory[] GetFactories(IMetaObjectStub mos)
        {
            List<IPropertiesEditorViewFactory> factories = new List<IPropertiesEditorViewFactory>();
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IPropertiesEditorViewFactory).FullName, null))
            {
                IPropertiesEditorViewFactory factory = ComponentManager.Singleton.CreateInstance(guid) as IPropertiesEditorViewFactory;
                if (factory != null && factory.AcceptsObjectType(mos.ObjectType, mos.EmbeddedObjectTypes))
                    factories.Add(factory);
            }
            return factories.ToArray();
        }

        /// <summary>The pages in the order of their tabs.</summary>
        public IPropertiesEditorView[] Pages
        {
            get { return _pages.ToArray(); }
        }

        /// <summary>Stores the changes of the pages and closes the dialog.</summary>
        private void OnOK()
        {
            try
            {
                Save(true);
            }
            catch (Exception e)
            {
                SystemInstances.Engine.MessageService.Error(e.Message);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>Changes that were not stored are dropped (the modifiable copy is given back uncommitted).</summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_metaObjectToModify != null)
            {
                IMetaObject mo = _metaObjectToModify;
                _metaObjectToModify = null;
                SystemInstances.ObjectMgr.SetObject(mo, false, this);
            }
            base.OnFormClosed(e);
        }

        public int ProjectHandle
        {
            get { return _nProjectHandle; }
        }

        public Guid ObjectGuid
        {
            get { return _objectGuid; }
        }

        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
        }

        /// <summary>The copy that the pages change, once they changed it; else the stored object.</summary>
        public IMetaObject GetObjectToRead()
        {
            return _metaObjectToModify ?? SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
        }

        /// <summary>One modifiable copy for all pages, taken on the first change.</summary>
        public IMetaObject GetObjectToModify()
        {
            if (_metaObjectToModify == null)
                _metaObjectToModify = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
            return _metaObjectToModify;
        }

        /// <summary>Lets the pages write what they hold, then stores the copy (with bCommit, as a committed change).</summary>
        public void Save(bool bCommit)
        {
            foreach (IPropertiesEditorView page in _pages)
                page.Save(bCommit);
            if (_metaObjectToModify != null)
            {
                IMetaObject mo = _metaObjectToModify;
                _metaObjectToModify = null;
                SystemInstances.ObjectMgr.SetObject(mo, bCommit, this);
            }
        }

        public void Reload()
        {
            foreach (IPropertiesEditorView page in _pages)
                page.Reload();
        }
    }
}
