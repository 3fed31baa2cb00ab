/*
 * Edits one data source object of a project, identified by a project handle and an object GUID,
 * inside a tab control. SetObject binds the ids and drops any cached meta object. GetObjectToRead
 * and GetObjectToModify fetch the object from the object manager on demand and cache it, Save
 * writes a modifiable one back and drops it, and Reload refreshes the tab pages. The general item
 * page is created in the constructor, while a communication page is requested from the object's
 * provider at Reload time and added once. The text-editing members of IEditor have no effect here.
 */
#define DEBUG
using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DataSourceObject;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DataSourceEditor
{
    [TypeGuid("{F69FFFE7-0A6B-454b-BC34-7125BB8DCF6B}")]
    [AssociatedOnlineHelpTopic(@"ELREVIA.chm::/Data_Source_configuration.htm")]
    public class DataSourceEditor : UserControl, IEditor, IEditorView
    {
        /// <summary>
        /// Created with this editor and always shown on the first tab; a communication tab, if any,
        /// follows it.
        /// </summary>
        DataSourceItemEditor _itemEditor = null;
        /// <summary>
        /// Stays null until a provider returns a page. After that its tab is added once, and later
        /// reloads only refresh it.
        /// </summary>
        IDataSourceEditorPage _comEditor;

        /// <summary>
        /// The object cached from the object manager; null means the next read fetches it again.
        /// IsToModify tells whether it was obtained for modification.
        /// </summary>
        IMetaObject _metaObject;

        int _nProjectHandle;  // only in use AFTER the first SetObject
        Guid _objectGuid;     //    "   "   "    "   "   "      "

        /// <summary>
        /// Set only while Save runs. Reload returns at once while it is set, so a reload reached
        /// during the write leaves the cached object alone.
        /// </summary>
        bool _bDuringSave = false;

        private System.Windows.Forms.TabControl _tabControl;
        private System.ComponentModel.Container components = null;

        public DataSourceEditor()
        {
            InitializeComponent();
            _itemEditor = new DataSourceItemEditor(this);
            TabPage tabPage = new TabPage();
            tabPage.Text = _itemEditor.PageName;
            tabPage.Controls.Add(_itemEditor.Control);
            _itemEditor.Control.Dock = DockStyle.Fill;
            _tabControl.TabPages.Add(tabPage);

        }
               
        #region IEditorView Members

        public int ProjectHandle
        {
            get
            {
                return _nProjectHandle;
            }
        }

        public Guid ObjectGuid
        {
            get
            {
                return _objectGuid;
            }
        }

        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
            // Dropping the cache makes the next GetObjectToRead or GetObjectToModify fetch the
            // object for the new ids.
            _metaObject = null;
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
        }
       
        public void Reload()
        {
            if (_bDuringSave)
                return;

            if (_metaObject != null)
            {
                Debug.Assert(!_metaObject.IsToModify);
                // discard current changes by discarding the meta object
                _metaObject = null;
            }
            else
            { 
                GetObjectToRead();
            }
       

            _itemEditor.Reload();
            IDataSourceObject dso = (IDataSourceObject)_metaObject.Object;
            IDataSourceProvider provider = dso.Provider;
            if (provider!=null)
            {
                // A null page from the provider leaves _comEditor null, so each later Reload asks
                // the provider again.
                if (_comEditor == null)
                {
                    _comEditor = provider.CreateCommunicationPage(this);
                    if (_comEditor != null)
                    {
                        TabPage tabPage = new TabPage();
                        tabPage.Text = _comEditor.PageName;
                        tabPage.Controls.Add(_comEditor.Control);
                        _comEditor.Control.Dock = DockStyle.Fill;
                        _tabControl.TabPages.Add(tabPage);
                        _comEditor.Reload();
                    }
                }
                else
                    _comEditor.Reload();
            }
            

        }

        public void Save(bool bCommit)
        {
            try
            {
                _bDuringSave = true;
                // Only an object fetched for modification is written. A read-only cache, or no
                // cache at all, means there is nothing to save.
                if (_metaObject != null && _metaObject.IsToModify)
                {
                    SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this);
                    // Dropping the object after the write means the next access fetches the stored
                    // state afresh.
                    _metaObject = null;
                }
            }
            finally
            {
                _bDuringSave = false;
            }
        }

        #endregion

        #region IDataSourceEditor Members

        public IMetaObject GetObjectToRead()
        {
            // Returns whatever is cached, which may already be a modifiable object.
            if (_metaObject == null)
                _metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);

            return _metaObject;
        }

        public IMetaObject GetObjectToModify()
        {
            try
            {
                // Reuses an existing modifiable object so that edits already made through it are
                // kept.
                if (_metaObject != null && _metaObject.IsToModify)
                    return _metaObject;

                _metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
                return _metaObject;
            }
            catch
            {
                // Any exception from the object manager yields null and leaves the previous cache
                // in place, since the assignment never ran.
                return null;
            }
        }
        #endregion

        #region IEditor Members

        public IEditor Editor
        {
            get { return this; }
        }

        public void Mark(long nPosition, int nLength, object tag)
        {
            // nothing to do here since we do not have editable text
        }

        public void UnmarkAll(object tag)
        {
            // nothing to do here since we do not have editable and markable text
        }

        public void Select(long nPosition, int nLength)
        {
            // nothing to do here since we do not have editable text
        }

        public void GetSelection(out long nPosition, out int nLength)
        {
            // nothing to do here since we do not have editable text
            nPosition = 0;
            nLength = 0;
        }

        public int ComparePositions(long nPosition1, long nPosition2)
        {
            // nothing to do here since we do not have editable text
            return 0;
        }

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // Every standard command is reported as unavailable.
            return false;
        }

        public Control[] Panes
        {
            // No extra panes exist, and callers get null rather than an empty array.
            get { return null; }
        }

        #endregion

        #region IEditorView Members

        public Control Control
        {
            get { return this; }
        }

        public Icon LargeIcon
        {
            get {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DataSourceEditor.Resources.DataSourceLarge.ico");
            }
        }

        public string Description
        {
            // Both the description and the caption below are looked up through the object manager
            // on each access rather than cached.
            get { return SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid); }
        }

        public string Caption
        {
            get { return SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name; }
        }

        public DockingPosition DefaultDockingPosition
        {
            get { return DockingPosition.Document; }
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
            // nothing to do here
        }

        public Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DataSourceEditor.Resources.DataSourceSmall.ico");
            }
        }

        public DockingPosition PossibleDockingPositions
        {
            get { return DockingPosition.Document; }
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        public IDataSourceObject CurrentDataSourceObject
        {
            get
            {
                // Loads the object on first use, so this works before Reload has run as long as
                // SetObject has set the ids.
                GetObjectToRead();
                Debug.Assert(_metaObject!=null);
                return (IDataSourceObject)_metaObject.Object;
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public override bool Equals(object obj)
        {
            DataSourceEditor editor;
            // Two editors count as equal when they are bound to the same project handle and object
            // GUID, whatever their cached state. GetHashCode XORs the same two values, so equal
            // editors hash alike.
            return ((editor = obj as DataSourceEditor) != null
                && (_nProjectHandle == editor._nProjectHandle)
                && (_objectGuid == editor._objectGuid));
        }

        public override int GetHashCode()
        {
            return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode();
        }
        
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataSourceEditor));
            this._tabControl = new System.Windows.Forms.TabControl();
            this.SuspendLayout();
            // 
            // _tabControl
            // 
            resources.ApplyResources(this._tabControl, "_tabControl");
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            // 
            // DataSourceEditor
            // 
            this.Controls.Add(this._tabControl);
            resources.ApplyResources(this, "$this");
            this.Name = "DataSourceEditor";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
