/*
 * Shows a form where the user picks a managed library for the object passed to Initialize, and
 * turns that pick into an AbstractAddInfo stored in AddResult. Initialize walks up from the object
 * to a parent device, builds a device-specific filter from that device's target settings, and
 * gives the browser control a callback that decides which libraries are visible. The callback
 * combines three filters: the device filter, a category filter for applications and use cases that
 * advanced mode turns off, and plug-in filter providers. OK or a double-click looks up the
 * selected library and chooses one of three results: a placeholder reference, a versionless
 * reference, or a direct library reference. Category answers and provider instances are cached in
 * static fields, which every dialog shares.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
    public class AddManagedLibraryDialog2 : Form
    {
        /// <summary>
        /// The project handle and object GUID are stored by Initialize. Each parent walk starts
        /// from this object, and filter providers receive both values.
        /// </summary>
        private int _projectHandle;
        private Guid _objectGuid;
        /// <summary>
        /// This is built from the device profile's "library-manager-filter" subsection. It stays
        /// null when there is no device above the object or the profile lacks that section chain.
        /// </summary>
        private LibraryManagerFilter _filter;
        /// <summary>
        /// This is true whenever a device identification was found above the object, even when no
        /// filter section exists.
        /// </summary>
        private bool _belowDevice;
        private bool _primaryProjectIsLibrary;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public AddManagedLibraryDialog2()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the dialog with the specified project and object.
        /// </summary>
        /// <param name="projectHandle">The project handle.</param>
        /// <param name="objectGuid">The object unique ID.</param>
        public void Initialize(int projectHandle, Guid objectGuid)
        {
            _projectHandle = projectHandle;
            _objectGuid = objectGuid;
            // The browser control calls this callback for each library to decide whether to show
            // it. The callback reads _filter, _belowDevice and _primaryProjectIsLibrary, which are
            // assigned below.
            _browserControl.Initialize(new LibraryBrowserControl2.FilterCallback(LibraryBrowserFilterCallback));

            // get informations about the device
            IDeviceIdentification devId = null;

            IMetaObjectStub parentDevice = GetParentDeviceObject();
            // GetDeviceIdentification returns null for a null stub, so devId is null exactly when
            // no device ancestor exists or the device yields no identification.
            devId = GetDeviceIdentification(parentDevice);

            _filter = null;
            _belowDevice = false;

            if (devId != null)
            {
                _belowDevice = true;
                ITargetSettings profile = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devId);
                // Every level is checked separately because the profile, its sections, the
                // section, its subsections or the subsection itself may each be missing.
                if (profile != null && profile.Sections != null && profile.Sections["library-management"] != null &&
                    profile.Sections["library-management"].SubSections != null &&
                    profile.Sections["library-management"].SubSections["library-manager-filter"] != null)
                {
                    ITargetSection subSection =
                        profile.Sections["library-management"].SubSections["library-manager-filter"];
                    _filter = new LibraryManagerFilter(subSection);
                }
            }

            // The extension is compared case-insensitively, so a primary project at "X.LIBRARY"
            // also counts as a library project.
            _primaryProjectIsLibrary = (SystemInstances.Engine.Projects.PrimaryProject != null)
                && string.Equals(System.IO.Path.GetExtension(SystemInstances.Engine.Projects.PrimaryProject.Path), ".library", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This becomes true only through the Advanced button, and each OK attempt resets it to
        /// false.
        /// </summary>
        public bool DisplayLegacyDialog { get; private set; }

        /// <summary>
        /// This stays null until an OK attempt finds the selected library. The Advanced button
        /// clears it.
        /// </summary>
        public AbstractAddInfo AddResult { get; private set; }

        // LibraryBrowserControl2

        private void OnBrowserControlSelectionChanged(object sender, EventArgs e)
        {
            string displayName;
            Guid libraryId;
            // GetSelection's boolean result enables or disables OK directly, so OK is usable only
            // while something is selected.
            _okButton.Enabled = _browserControl.GetSelection(out displayName, out libraryId);
        }


        // _okButton

        private void OnOkButtonClick(object sender, System.EventArgs e)
        {
            // Both outputs are cleared first, so an attempt that stops early leaves no value from
            // an earlier click.
            AddResult = null;
            DisplayLegacyDialog = false;

            string displayName;
            Guid libraryId;
            if (!_browserControl.GetSelection(out displayName, out libraryId))
            {
                // _okButton carries no DialogResult (Mono closes a modal form as soon as a button
                // sets it, before this handler runs); OK is set once both checks passed.
                DialogResult = DialogResult.None; // cancel closing of the dialog
                return;
            }

            IManagedLibraryRepository repository;
            // The library is looked up by its full display name. If none is found, the dialog
            // stays open and AddResult remains null.
            IManagedLibrary library = Common.ManagedLibraryMgr.FindLibrary(displayName, out repository);
            if (library == null)
            {
                DialogResult = DialogResult.None; // cancel closing of the dialog
                return;
            }
            // From here on the dialog closes with OK. The branches below only decide which
            // AddResult to build.
            DialogResult = DialogResult.OK;

            string title;
            AbstractVersion version;
            string company;
            Common.ParseDisplayName(displayName, out title, out version, out company);
            // If ParseDisplayName yields title "Util" and company "Vendor", this becomes "Util, *
            // (Vendor)": the same library with any version.
            string referenceWithoutFallbackVersion = string.Format("{0}, * ({1})", title, company);

            // if this is a placeholder, add a placeholder-reference (pointing to the fallback resolution)
            // or directly the referenced library if there is no default resolution for this placeholder

            PELTELOR.ElreVia.ProjectInfoObject.IProjectInfoObject projectInfo = library.ProjectInfo;
            // With no project info, all three lookups below give null, so the code falls through
            // to the device placeholder check.
            object placeholderInfo = (projectInfo != null)
                ? projectInfo.GetValue("Placeholder")
                : null;

            // The library's own placeholder takes precedence over the container and interface
            // checks.
            if (placeholderInfo != null && placeholderInfo is string)
            {
                string placeholder = (string)placeholderInfo;
                string defaultResolution = referenceWithoutFallbackVersion;
                // If the project already resolves this placeholder, no redirection is passed.
                // Otherwise the full display name, including its version, is passed as the
                // redirection.
                string redirection = IsPlaceholderDefined(placeholder) ? null : displayName;
                AddResult = new AddPlaceholderInfo(placeholder, defaultResolution, redirection, null);
                return;
            }

            object isContainer = (projectInfo != null) ? projectInfo.GetValue("IsContainerLibrary") : null;
            if (isContainer != null && isContainer is bool)
            {
                // Container libraries keep their full display name, so the exact version is
                // referenced.
                if ((bool)isContainer)
                {
                    AddResult = new AddLibraryInfo(displayName, null);
                    return;
                }
            }

            object isInterface = (projectInfo != null) ? projectInfo.GetValue("IsInterfaceLibrary") : null;
            if (isInterface != null && isInterface is bool)
            {
                if ((bool)isInterface)
                {
                    // store library as reference with version, e.g. 'MC_Interface, * (Company)'
                    AddResult = new AddLibraryInfo(referenceWithoutFallbackVersion, null);
                    return;
                }
            }

            // check whether the library is a placeholder-resolved library
            // by using Device's placeholder settings

            IMetaObjectStub parentDevice = GetParentDeviceObject();
            // The device is looked up again here because Initialize keeps only derived flags, not
            // the device identification. A missing device leaves the profile null.
            IDeviceIdentification devId = parentDevice != null ? GetDeviceIdentification(parentDevice) : null;
            ITargetSettings profile = devId != null ? SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devId) : null;

            string placeholder2;
            string defaultResolution2;
            string namespace2;
            // When the device profile maps a placeholder to this library, a placeholder reference
            // is added. It uses the versionless reference as the default resolution and the
            // namespace found for that placeholder.
            if (Common.FindPlaceholderForLibrary(profile, displayName, out placeholder2, out defaultResolution2, out namespace2))
            {
                AddResult = new AddPlaceholderInfo(placeholder2, referenceWithoutFallbackVersion, null, namespace2);
                return;
            }

            // no placeholder for the selected library within the device - add library directly
            AddResult = new AddLibraryInfo(displayName, null);
        }

        /// <summary>
        /// This returns true when the loader resolves the placeholder to a non-null custom
        /// resolution for the parent application, or for Guid.Empty when there is none. It returns
        /// false when the loader lacks ILibraryLoader12, which makes the OK handler pass a
        /// redirection.
        /// </summary>
        private bool IsPlaceholderDefined(string placeholder)
        {
            ILibraryLoader12 genericLoader = Common.LibraryLoader as ILibraryLoader12;
            if (genericLoader == null)
                return false;
            IMetaObjectStub parentApplication = GetParentApplicationObject();

            string resolution;
            bool isFallbackResolution;
            string customResolution = genericLoader.ResolvePlaceholderLibrary(_projectHandle,
                parentApplication != null ? parentApplication.ObjectGuid : Guid.Empty,
                placeholder, null, false, genericLoader.DefaultPlaceholderResolverTypeGuid, out resolution, out isFallbackResolution);

            return customResolution != null;
        }

        /// <summary>
        /// The walk starts at the object itself, so a device object counts as its own parent
        /// device. It climbs through ParentObjectGuid and returns null once a parent GUID is
        /// Guid.Empty.
        /// </summary>
        private IMetaObjectStub GetParentDeviceObject()
        {
            int handle = _projectHandle;
            Guid guid = _objectGuid;
            while (guid != Guid.Empty)
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(handle, guid);
                Debug.Assert(mos != null);
                if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(mos.ObjectType))
                {
                    // found!
                    return mos;
                }
                guid = mos.ParentObjectGuid;
            }
            return null;
        }

        /// <summary>
        /// This is the same upward walk as GetParentDeviceObject, but it stops at the first stub
        /// whose type is or implements IApplicationObject.
        /// </summary>
        private IMetaObjectStub GetParentApplicationObject()
        {
            int handle = _projectHandle;
            Guid guid = _objectGuid;
            while (guid != Guid.Empty)
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(handle, guid);
                Debug.Assert(mos != null);
                if (typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(mos.ObjectType))
                {
                    // found!
                    return mos;
                }
                guid = mos.ParentObjectGuid;
            }
            return null;
        }

        private IDeviceIdentification GetDeviceIdentification(IMetaObjectStub mos)
        {
            if (mos == null)
                return null;
            // An IDeviceProperty on the stub gives the identification without loading the object,
            // and the first one found is used.
            foreach (IObjectProperty prop in mos.Properties)
            {
                if (prop is DeviceObject.IDeviceProperty)
                {
                    return ((DeviceObject.IDeviceProperty)prop).DeviceIdentification;
                }
            }
            IMetaObject obj = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);

            // for audit-trail projects we must use the real device identification without the simulation flag
            if (obj.Object is DeviceObject.IDeviceObject5)
            {
                return ((DeviceObject.IDeviceObject5)obj.Object).DeviceIdentificationNoSimulation;
            }
            else if (obj.Object is DeviceObject.IDeviceObject)
            {
                return ((DeviceObject.IDeviceObject)obj.Object).DeviceIdentification;
            }

            return null;
        }


        // _browserControl

        private void OnBrowserControlItemDoubleClick(object sender, EventArgs e)
        {
            // The handler sets OK when a library was found and otherwise keeps the dialog open.
            OnOkButtonClick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only a null library is rejected outright. Libraries or managers that lack the version-2
        /// interfaces are always shown.
        /// </summary>
        private bool LibraryBrowserFilterCallback(IManagedLibrary library, bool advanced)
        {
            if (library == null)
                return false;

            IManagedLibrary2 library2 = library as IManagedLibrary2;
            if (library2 == null)
                return true;

            IManagedLibraryManager2 managedLibraryMgr = Common.ManagedLibraryMgr as IManagedLibraryManager2;
            if (managedLibraryMgr == null)
                return true;

            // The && operators stop at the first rejecting filter, so filter providers are created
            // only when some library passes the first two filters.
            return DeviceSpecificFilter(library2, managedLibraryMgr) &&
                ApplicationAndUseCaseFilter(library2, managedLibraryMgr, advanced) &&
                FilterProviderFilter(library2, advanced);
        }

        /// <summary>
        /// A device filter, when present, decides alone. Without one, everything is shown below a
        /// device or in a library project. Otherwise a library is hidden if any of its categories,
        /// or any ancestor of them, is named "Target".
        /// </summary>
        private bool DeviceSpecificFilter(IManagedLibrary2 library, IManagedLibraryManager2 managedLibraryMgr)
        {
            if (_filter != null)
            {
                return _filter.Match(library, managedLibraryMgr);
            }

            if (_belowDevice)
            {
                return true; // no additional filter below IO device
            }

            if (_primaryProjectIsLibrary)
            {
                return true; // no additional filter when adding library to a library project
            }

            Guid[] categories = library.CategoryIds;
            if (categories == null)
            {
                return true; // shouldn't happen
            }

            foreach (Guid categoryId in categories)
            {
                bool isTarget;
                // The cache is keyed by the library's own category id, so each id's ancestor chain
                // is walked at most once for the whole process.
                if (!s_categoryIsTarget.TryGetValue(categoryId, out isTarget))
                {
                    PELTELOR.ElreVia.ProjectInfoObject.ILibraryCategory category = managedLibraryMgr.GetLibraryCategory(categoryId);
                    s_categoryIsTarget[categoryId] = false; // already insert now so while-loop is not executed multiple times in case of circular dependencies

                    isTarget = false;
                    // The walk climbs parent categories until GetLibraryCategory returns null. For
                    // example, a category whose grandparent is "Target" is cached as true.
                    for (; category != null; category = managedLibraryMgr.GetLibraryCategory(category.ParentCategoryId))
                    {
                        if (category.DefaultName == "Target")
                        {
                            s_categoryIsTarget[categoryId] = true;
                            isTarget = true;
                            break;
                        }
                    }
                }

                if (isTarget)
                {
                    // device-specific filter does not apply to libraries that also belong to the "Target" category
                    return false;
                }
            }

            // device-specific filter does apply to all other libraries
            return true;
        }

        /// <summary>
        /// In advanced mode every library passes. Otherwise a library is shown only if some
        /// category or ancestor is named "Application" or "Use Cases". A library with no categories
        /// is shown.
        /// </summary>
        private bool ApplicationAndUseCaseFilter(IManagedLibrary2 library, IManagedLibraryManager2 managedLibraryMgr, bool advanced)
        {
            if (advanced)
                return true;

            Guid[] categories = library.CategoryIds;
            if (categories == null || categories.Length == 0)
            {
                return true; // shouldn't happen
            }

            foreach (Guid categoryId in categories)
            {
                bool isApplicationOrUseCase;
                if (!s_categoryIsApplicationOrUseCase.TryGetValue(categoryId, out isApplicationOrUseCase))
                {
                    PELTELOR.ElreVia.ProjectInfoObject.ILibraryCategory category = managedLibraryMgr.GetLibraryCategory(categoryId);
                    s_categoryIsApplicationOrUseCase[categoryId] = false; // already insert now so while-loop is not executed multiple times in case of circular dependencies

                    isApplicationOrUseCase = false;
                    for (; category != null; category = managedLibraryMgr.GetLibraryCategory(category.ParentCategoryId))
                    {
                        if (category.DefaultName == "Application" || category.DefaultName == "Use Cases")
                        {
                            s_categoryIsApplicationOrUseCase[categoryId] = true;
                            isApplicationOrUseCase = true;
                            break;
                        }
                    }
                }

                if (isApplicationOrUseCase)
                {
                    // if at least one of the categories is "Application" or "Use Cases", we don't filter the library
                    return true;
                }
            }

            // all other libraries are only shown in advanced mode
            return false;
        }

        private bool FilterProviderFilter(IManagedLibrary2 library, bool advanced)
        {
            // Providers are created once per process, on the first call, from the plug-in cache. A
            // provider whose creation throws is skipped.
            if (s_filterProviders == null)
            {
                s_filterProviders = new LList<ILibraryFilterProvider>();

                foreach (Guid providerType in PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ILibraryFilterProvider).FullName, null))
                {
                    try
                    {
                        ILibraryFilterProvider provider = (ILibraryFilterProvider)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(providerType);
                        s_filterProviders.Add(provider);
                    }
                    catch
                    {
                    }
                }
            }

            // Any provider returning false hides the library. Providers are asked in the order the
            // plug-in cache returned their types.
            foreach (ILibraryFilterProvider provider in s_filterProviders)
            {
                if (!provider.DisplayLibrary(_projectHandle, _objectGuid, library.DisplayName, advanced))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// These caches are static and private, and this class only adds entries. A category's
        /// answer is therefore fixed after its first lookup.
        /// </summary>
        private static LDictionary<Guid, bool> s_categoryIsTarget = new LDictionary<Guid, bool>();
        private static LDictionary<Guid, bool> s_categoryIsApplicationOrUseCase = new LDictionary<Guid, bool>();
        private static LList<ILibraryFilterProvider> s_filterProviders = null;

        // _advancedButton

        private void OnAdvancedButtonClick(object sender, EventArgs e)
        {
            // The designer gives this button DialogResult.OK, so the form closes with OK. The
            // caller tells this case apart from a real selection through DisplayLegacyDialog.
            AddResult = null; // legacy dialog is used for configuration
            DisplayLegacyDialog = true;
        }


        // _cancelButton

        private void OnCancelButtonClick(object sender, System.EventArgs e)
        {
            // The designer gives this button DialogResult.Cancel, so the form closes after the
            // browser control's own Cancel runs.
            _browserControl.Cancel();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer's component container is disposed here. The controls are disposed
            // by the Form base class.
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddManagedLibraryDialog2));
            this._browserControl = new PELTELOR.ElreVia.LibManEditor.LibraryBrowserControl2();
            this._cancelButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._advancedButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _browserControl
            // 
            resources.ApplyResources(this._browserControl, "_browserControl");
            this._browserControl.Cursor = System.Windows.Forms.Cursors.Default;
            this._browserControl.Name = "_browserControl";
            this._browserControl.SelectionChanged += new System.EventHandler(this.OnBrowserControlSelectionChanged);
            this._browserControl.ItemDoubleClick += new System.EventHandler(this.OnBrowserControlItemDoubleClick);
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // _advancedButton
            // 
            resources.ApplyResources(this._advancedButton, "_advancedButton");
            this._advancedButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._advancedButton.Name = "_advancedButton";
            this._advancedButton.UseVisualStyleBackColor = true;
            this._advancedButton.Click += new System.EventHandler(this.OnAdvancedButtonClick);
            // 
            // AddManagedLibraryDialog2
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._advancedButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._browserControl);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddManagedLibraryDialog2";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// InitializeComponent subscribes SelectionChanged and ItemDoubleClick on this control to
        /// the handlers above.
        /// </summary>
        private LibraryBrowserControl2 _browserControl;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _advancedButton;
    }
}
