/*
 * Hosts the SFC option pages, a flags tab and a build tab, each bound to its own options provider
 * that the constructor attaches and loads. ValidateAndFlush checks the build page for a version
 * error and only then flushes both providers. Save flushes and then revisits every SFC action and
 * every SFC program or function block of the primary project, storing unchanged those that follow
 * the defaults. The apply-to-all button flushes and then switches every such object to the
 * defaults, using the same object filter.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.POUObject;

namespace PELTELOR.ElreVia.SFCObject
{
    [AssociatedOnlineHelpTopic("core.SFCObject.Options.chm::/core_sfcobject_options_home.htm")]
    public class OptionControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// The providers are field initializers, so they exist before this body runs. The designer
        /// code sets both Provider properties to null, so these lines must come after
        /// InitializeComponent to replace them before Reload.
        /// </summary>
        public OptionControl()
        {
            InitializeComponent();
            _flagsControl.Provider = _flagsProvider;
            _flagsControl.Reload();
            _buildControl.Provider = _buildProvider;
            _buildControl.Reload();    
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // adjust column widths only when panel is visible so that texts fit into the columns
            _flagsControl.AdjustColumnWidths(true);
        }
      
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionControl));
            this.tabControl = new System.Windows.Forms.TabControl();
            this._flagsTabPage = new System.Windows.Forms.TabPage();
            this._flagsControl = new PELTELOR.ElreVia.SFCObject.FlagsControl();
            this._buildTabPage = new System.Windows.Forms.TabPage();
            this._buildControl = new PELTELOR.ElreVia.SFCObject.BuildControl();
            this._applyToAllButton = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this._flagsTabPage.SuspendLayout();
            this._buildTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this._flagsTabPage);
            this.tabControl.Controls.Add(this._buildTabPage);
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            // 
            // _flagsTabPage
            // 
            this._flagsTabPage.Controls.Add(this._flagsControl);
            resources.ApplyResources(this._flagsTabPage, "_flagsTabPage");
            this._flagsTabPage.Name = "_flagsTabPage";
            // 
            // _flagsControl
            // 
            resources.ApplyResources(this._flagsControl, "_flagsControl");
            this._flagsControl.Name = "_flagsControl";
            this._flagsControl.Provider = null;
            this._flagsControl.ReadOnly = false;
            // 
            // _buildTabPage
            // 
            this._buildTabPage.Controls.Add(this._buildControl);
            resources.ApplyResources(this._buildTabPage, "_buildTabPage");
            this._buildTabPage.Name = "_buildTabPage";
            // 
            // _buildControl
            // 
            resources.ApplyResources(this._buildControl, "_buildControl");
            this._buildControl.Name = "_buildControl";
            this._buildControl.Provider = null;
            // 
            // _applyToAllButton
            //
            resources.ApplyResources(this._applyToAllButton, "_applyToAllButton");
            this._applyToAllButton.Name = "_applyToAllButton";
            this._applyToAllButton.UseVisualStyleBackColor = true;
            this._applyToAllButton.Click += new System.EventHandler(this._applyToAllButton_Click);
            this.Controls.Add(this._applyToAllButton);
            this.Controls.Add(this.tabControl);
            resources.ApplyResources(this, "$this");
            this.Name = "OptionControl";
            this.tabControl.ResumeLayout(false);
            this._flagsTabPage.ResumeLayout(false);
            this._buildTabPage.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Returns false with stMessage and failedControl filled from the build page and nothing
        /// flushed. Otherwise it flushes the build settings before the flag settings and returns
        /// true. The flag settings are not validated here.
        /// </summary>
        public bool ValidateAndFlush(ref string stMessage, ref Control failedControl)
        {
          
            if (_buildControl.GetError(ref stMessage, ref failedControl))
            {
                return false;
            }
            
            _buildProvider.Flush();
            _flagsProvider.Flush();

            return true;
        }

        /// <summary>
        /// Returns true after a successful flush even when there is no primary project; it returns
        /// false only when validation fails, with the ref arguments describing the error.
        /// </summary>
        public bool Save(ref string stMessage, ref Control failedControl)
        {
            if (ValidateAndFlush(ref stMessage, ref failedControl))
            {
                if (SystemInstances.Engine.Projects.PrimaryProject != null)
                {
                    int nProject = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                    foreach (Guid g in SystemInstances.ObjectMgr.GetAllObjects(nProject))
                    {
                        // Each guid from GetAllObjects is checked with ExistsObject before its
                        // stub is read.
                        if (SystemInstances.ObjectMgr.ExistsObject(nProject, g))
                        {
                            // The filter below matches an action whose single embedded object is
                            // an SFC implementation, or a POU with exactly two embedded objects,
                            // declaration first and SFC implementation second. For example,
                            // embedded types [VarDecl, SFC] match, while [SFC, VarDecl] or three
                            // entries do not.
                            IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProject, g);
                            // action?
                            if ((typeof(IActionObject).IsAssignableFrom(stub.ObjectType) &&
                                stub.EmbeddedObjectTypes != null &&
                                stub.EmbeddedObjectTypes.Length == 1 &&
                                typeof(ISFCImplementationObject).IsAssignableFrom(stub.EmbeddedObjectTypes[0]))
                                || (
                                // function block or program?
                                typeof(IPOUObject).IsAssignableFrom(stub.ObjectType) &&
                                stub.EmbeddedObjectTypes != null &&
                                stub.EmbeddedObjectTypes.Length == 2 &&
                                typeof(IVarDeclObject).IsAssignableFrom(stub.EmbeddedObjectTypes[0]) &&
                                typeof(ISFCImplementationObject).IsAssignableFrom(stub.EmbeddedObjectTypes[1])))
                            {
                                // Read access is enough to check the flag; only objects that
                                // follow the defaults are fetched again for modification.
                                IMetaObject obj = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
                                if (obj != null)
                                {
                                    SFCProperty sfcProp = obj.GetProperty(SFCProperty.Guid) as SFCProperty;
                                    System.Diagnostics.Debug.Assert(sfcProp != null);
                                    if (sfcProp.UseDefaults == true)
                                    {
                                        // save the object unchanged to trigger an update
                                        IMetaObject objModify = SystemInstances.ObjectMgr.GetObjectToModify(stub.ProjectHandle, stub.ObjectGuid);
                                        SystemInstances.ObjectMgr.SetObject(objModify, true, null);
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A failed validation is dropped here: the message and control are discarded and nothing
        /// is applied.
        /// </summary>
        private void _applyToAllButton_Click(object sender, EventArgs e)
        {
            String sMessage = null;
            Control failedControl = null;
            if (!ValidateAndFlush(ref sMessage, ref failedControl))
            {
                return;
            }
            this.ApplyToAllSFCObjects();
        }

        /// <summary>
        /// Unlike Save, this forces UseDefaults to true on every matching object and stores it. It
        /// neither validates nor flushes, so callers that want the edited values applied must flush
        /// first, as the button handler does.
        /// </summary>
        public void ApplyToAllSFCObjects()
        {
            if (SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                int nProject = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                foreach (Guid g in SystemInstances.ObjectMgr.GetAllObjects(nProject))
                {
                    if (SystemInstances.ObjectMgr.ExistsObject(nProject, g))
                    {
                        IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProject, g);
                        // action?
                        if ((typeof(IActionObject).IsAssignableFrom(stub.ObjectType) &&
                            stub.EmbeddedObjectTypes != null &&
                            stub.EmbeddedObjectTypes.Length == 1 &&
                            typeof(ISFCImplementationObject).IsAssignableFrom(stub.EmbeddedObjectTypes[0]))
                            || (
                            // function block or program?
                            typeof(IPOUObject).IsAssignableFrom(stub.ObjectType) &&
                            stub.EmbeddedObjectTypes != null &&
                            stub.EmbeddedObjectTypes.Length == 2 &&
                            typeof(IVarDeclObject).IsAssignableFrom(stub.EmbeddedObjectTypes[0]) &&
                            typeof(ISFCImplementationObject).IsAssignableFrom(stub.EmbeddedObjectTypes[1])))
                        {
                            // Fetched for modification directly, because every matching object is
                            // written.
                            IMetaObject obj = SystemInstances.ObjectMgr.GetObjectToModify(stub.ProjectHandle, stub.ObjectGuid);
                            if (obj != null)
                            {
                                SFCProperty sfcProp = obj.GetProperty(SFCProperty.Guid) as SFCProperty;
                                System.Diagnostics.Debug.Assert(sfcProp != null);
                                sfcProp.UseDefaults = true;
                                SystemInstances.ObjectMgr.SetObject(obj, true, null);
                            }
                        }
                    }
                }
            }
        }
        #region members
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage _flagsTabPage;
        private FlagsControl _flagsControl;
        private System.Windows.Forms.TabPage _buildTabPage;
        private BuildControl _buildControl;
        /// <summary>
        /// Both providers live as long as this control and are shared with the child controls,
        /// which edit them until ValidateAndFlush runs.
        /// </summary>
        OptionsFlagsProvider _flagsProvider = new OptionsFlagsProvider();
        OptionsBuildOptionsProvider _buildProvider = new OptionsBuildOptionsProvider();

        private System.Windows.Forms.Button _applyToAllButton;

        private System.ComponentModel.Container components = null;
        #endregion
	

    }
}
