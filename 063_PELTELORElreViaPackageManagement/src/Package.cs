using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Reflection;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.PackageManagement.Properties;
namespace PELTELOR.ElreVia.PackageManagement
{
    [Serializable]
    class Package : AbstractAnnotation, IPackage4, IContainerObject, IHasAssociatedOnlineHelpTopic
    {
        #region Private consts

        private const UInt32 DRIVE_UNKNOWN = 0;
        private const UInt32 DRIVE_NO_ROOT_DIR = 1;
        private const UInt32 DRIVE_REMOVABLE = 2;
        private const UInt32 DRIVE_FIXED = 3;
        private const UInt32 DRIVE_REMOTE = 4;
        private const UInt32 DRIVE_CDROM = 5;
        private const UInt32 DRIVE_RAMDISK = 6;

        #endregion // Private consts

        #region Private fields

        private string              _stBaseDir;
        private PackageEngine       _packageEngine;

        private StringTable         _stringTable = new StringTable();
        private FileTable           _fileTable = new FileTable();
        private Dictionary<int, Component>
                                    _allComponents = new Dictionary<int, Component>();

        private Guid                _id;
        private Version             _version;
        private ILocalizedString    _lstName;
        private ILocalizedString    _lstVendor;
        private ILocalizedString    _lstCopyright;
        private ILocalizedString    _lstDescription;
        private Icon                _icon;
        private ILocalizedPath      _html;
        private ILocalizedPath      _licenseAgreement;
        private Version             _requiredInstallerVersion;
        private TargetDirectoryDefinition[] 
                                    _targetDirectoryDefinitions;
        private IComponent[]    _components;
        private ILocalizedPath      _readMe;
        private StoreInfo           _storeInfo;
        private string              _originURL;

		private bool				_checkFileReferences = true;

        #endregion // Private fields

        #region Accessors

		[Browsable(false)]
		public bool CheckFileReferences
		{
			// Set only by the parsing constructor. Instances built for the serializer keep the
			// default true.
			get { return _checkFileReferences; }
		}
        [Browsable(true)]
        [Mandatory(MandatoryCheckType.Guid)]
        [System.ComponentModel.TypeConverter(typeof(GuidConverter))]
        [LocalizedDisplayNameAttribute("PropertyGridPackageDisplayNameAttributeId")]
        [LocalizedDescriptionAttribute("PropertyGridPackageDescriptionId")]
        public Guid     Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [Mandatory(MandatoryCheckType.Version)]
        [TypeConverter(typeof(VersionConverter))]
        [Browsable(true)]
        [LocalizedDisplayNameAttribute("PropertyGridPackageDisplayNameAttributeVersion")]
        [LocalizedDescriptionAttribute("PropertyGridPackageDescriptionVersion")]
        public Version  Version
        {
            get { return _version; }
            set { _version = value; }
        }

        [Mandatory(MandatoryCheckType.String)]
        [TypeConverter(typeof(LocalizedStringConverter))]
        [LocalizedDisplayNameAttribute("PropertyGridPackageDisplayNameAttributeName")]
        [LocalizedDescriptionAttribute("PropertyGridPackageDescriptionAttributeName")]
        [Browsable(true)]
        public ILocalizedString    Name
        {
            get { return _lstName; }
            set { _lstName = value; }
        }

        [TypeConverter(typeof(LocalizedStringConverter))]
        [Browsable(true)]
        [LocalizedDisplayNameAttribute("PropertyGridPackageDisplayNameAttributeVendor")]
        [LocalizedDescriptionAttribute("PropertyGridPackageDescriptionVendor")]
        public ILocalizedString Vendor
        {
            get { return _lstVendor; }
            set { _lstVendor = value; }
        }

        [TypeConverter(typeof(LocalizedStringConverter))]
        [Browsable(true)]
        [LocalizedDisplayNameAttribute("PropertyGridPackageDisplayNameAttributeCopyright")]
        [LocalizedDescriptionAttribute("PropertyGridPackageDescriptionCopyright")]
        public ILocalizedString    Copyright
        {
            get { return _lstCopyright; }
            set { _lstCopyright = value; }
        }

        [TypeConverter(typeof(LocalizedStringConverter))]
        [Browsable(true)]
        [LocalizedDisplayNameAttribute("PropertyGridPackageDisplayNameAttributeDescription")]
        [LocalizedDescriptionAttribute("PropertyGridPackageDescriptionDescription")]
        public ILocalizedString    Description
        {
            get { return _lstDescription; }
            set { _lstDescription = value; }
        }
		
        [LocalizedDisplayNameAttribute("PropertyGridPackageDisplayNameAttributeIcon")]
        [LocalizedDescriptionAttribute("PropertyGridPackageDescriptionIcon")]
        [Browsable(true)]
        public Icon     Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        [LocalizedDisplayNameAttribute("PropertyGridPackageDisplayNameAttributeHtml")]
        [LocalizedDescriptionAttribute("PropertyGridPackageDescriptionHTML")]
        [Mandatory(MandatoryCheckType.FileExists)]
        [TypeConverter(typeof(LocalizedPathConverter))]
        [SerializeAs("HTML")]
        [Browsable(true)]
        public ILocalizedPath      Html
        {
            get { return _html; }
            set { _html = value; }
        }

        [LocalizedDisplayNameAttribute("PropertyGridPackageDisplayNameAttributeLicenseAgreement")]
        [LocalizedDescriptionAttribute("PropertyGridPackageDescriptionLicenseAgreement")]
        [Mandatory(MandatoryCheckType.FileExists)]
        [TypeConverter(typeof(LocalizedPathConverter))]
        [Browsable(true)]
        public ILocalizedPath      LicenseAgreement
        {
            get { return _licenseAgreement; }
            set { _licenseAgreement = value; }
        }

        [LocalizedDisplayNameAttribute("PropertyGridPackageDisplayNameAttributeRequiredInstallerVersion")]
        [LocalizedDescriptionAttribute("PropertyGridPackageDescriptionRequiredInstallerVersion")]
        [TypeConverter(typeof(RequiredInstallerConverterVersion))]
        [Browsable(true)]
        public Version  RequiredInstallerVersion
        {
            get { return _requiredInstallerVersion; }
            set { _requiredInstallerVersion = value; }
        }

        [LocalizedDisplayNameAttribute("PropertyGridPackageDisplayNameAttributeReadMe")]
        [LocalizedDescriptionAttribute("PropertyGridPackageDescriptionReadMe")]
        [Mandatory(MandatoryCheckType.FileExists)]
        [TypeConverter(typeof(LocalizedPathConverter))]
        [Browsable(true)]
        public ILocalizedPath      ReadMe
        {
            get { return _readMe; }
            set { _readMe = value; }
        }
		
        /// <summary>
        /// A list of directories into which an installation can place some of its files
        /// </summary>
        /// <returns></returns>
        public ITargetDirectoryDefinition[] GetTargetDirectoryDefinitions()
        {
            return _targetDirectoryDefinitions;
        }

        /// <summary>
        /// Finds a target directory by its id
        /// </summary>
        /// <param name="nId">The target directory's id</param>
        /// <returns></returns>
        public ITargetDirectoryDefinition FindTargetDirectoryDefinition(int nId)
        {
            // Linear search that returns the first match, or null when none matches.
            foreach (ITargetDirectoryDefinition targetDirectoryDefinition in _targetDirectoryDefinitions)
            {
                if (targetDirectoryDefinition.Id == nId)
                {
                    return targetDirectoryDefinition;
                }
            }
            return null;
        }

        /// <summary>
        /// Components are directly contained in the package. One these components
        /// may have subcomponents.
        /// </summary>
        /// <returns></returns>
        [Browsable(false)]
        [Mandatory(MandatoryCheckType.Enumeration)]
        public IComponent[] Components
        {
            get { return _components; }
            // The value must be a Component[] at run time. Any other IComponent[] throws
            // InvalidCastException.
            set { _components = (Component[])value; }
        }
		
        /// <summary>
        /// Returns an array of all components, also recursively including all subcomponents.
        /// </summary>
        /// <returns></returns>
        public IComponent[] GetComponentsRecursively()
        {
            // Returns a new array on each call. It holds only components passed to
            // RegisterComponent, in dictionary order, which is not defined.
            return new List<Component>(_allComponents.Values).ToArray();
        }

        
        /// <summary>
        /// Finds a component by its id.
        /// </summary>
        /// <param name="nId">The component's id</param>
        /// <returns></returns>
        public IComponent FindComponent(int nId)
        {
            Component component;
            // When the id is not found, component keeps its default, so null is returned.
            _allComponents.TryGetValue(nId, out component);
            return component;
        }
		
        /// <summary>
        /// Recursively checks cyclic references of all components
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.Xml.Schema.XmlSchemaException">One or more components have
        /// cyclic references.
        /// </exception>
        public void AssertValidComponentReferences()
        {
			foreach (IComponent component in GetComponentsRecursively())
			{
				// The value is discarded on purpose. Reading RequiredComponents is the only work
				// this loop does, so the documented XmlSchemaException can only come from that
				// getter. Deleting the read as an unused local would remove the check.
				object requiredComponents = component.RequiredComponents;
			}
        }

        /// <summary>
        /// Registers a component in the '_allComponents' table such that is can be found by 'FindComponent'.
        /// For internal use only.
        /// </summary>
        /// <param name="component">The component to register</param>
        internal void RegisterComponent(Component component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            // Ids must be unique across the package. A second component with the same id makes the
            // manifest invalid rather than replacing the first.
            if (_allComponents.ContainsKey(component.Id))
            {
                throw new XmlSchemaException(string.Format(Resources.DuplicateComponent, component.Id));
            }
            _allComponents[component.Id] = component;
        }

		/// <summary>
		/// Empty constructor that is needed for the serializer.
		/// </summary>
		internal Package()
        {
			_components = new IComponent[0];
			_targetDirectoryDefinitions = new TargetDirectoryDefinition[0];
			RequiredInstallerVersion = new Version("3.4.1.0");
        }
		
        /// <summary>
        /// Package constructor.
        /// </summary>
        /// <param name="element">The corresponding package element from 'package.xml'.</param>
        /// <param name="stBaseDir">Package base directory (local).</param>
        /// <param name="packageEngine">An instance of PackageEngine (which creates instances of Package).</param>
        internal Package(IEnvironment env, XmlElement element, string stBaseDir, PackageEngine packageEngine, bool checkFileReferences)
        {
            if (env       == null) { throw new ArgumentNullException("env"); }
            if (element       == null) { throw new ArgumentNullException("element"); }
            if (stBaseDir == null) { throw new ArgumentNullException("stBaseDir"); }
            if (packageEngine == null) { throw new ArgumentNullException("packageEngine"); }

			// Stored only, not used while parsing here.
			_checkFileReferences = checkFileReferences;
			
			// Only accept local directories
			string stRootDir = System.IO.Path.GetPathRoot(stBaseDir);
			// Removable, fixed and CD-ROM drives fall through to default and are accepted. Only
			// the four listed types are refused. The check runs before any field is set and before
			// origin.xml is read.
			UInt32 type = GetDriveType(stRootDir);
			switch (type)
			{
				case DRIVE_UNKNOWN: // The drive type cannot be determined.
				case DRIVE_NO_ROOT_DIR: // The root path is invalid; for example, there is no volume mounted at the specified path.
				case DRIVE_REMOTE: // The drive is a remote (network) drive.
				case DRIVE_RAMDISK: // The drive is a RAM disk.
					throw new InvalidOperationException(Resources.LocalDriveRequired);
				default:
					break;
			}

			_stBaseDir = stBaseDir;
			_packageEngine = packageEngine;
			
            // origin.xml is optional. ReadOrigin catches every exception, so this call never stops
            // construction.
            ReadOrigin(stBaseDir);

			// General is read before any allowed-element check. A package that needs a newer
			// installer is then refused with the version message, even if its manifest holds
			// elements this version does not allow.
			XmlElement eleGeneral = XmlHelper.GetRequiredSingleElement(element, "General");
			// A missing element yields 0.0.0.0. No assembly version is below that, so the check
			// below always passes.
			_requiredInstallerVersion = XmlHelper.GetOptionalVersionElement(eleGeneral, "RequiredInstallerVersion", new Version(0, 0, 0, 0));
			Version installerVersion = Assembly.GetExecutingAssembly().GetName().Version;
			if (installerVersion < _requiredInstallerVersion)
			{
				throw new InvalidOperationException(string.Format(Resources.RequiredInstallerVersion, _requiredInstallerVersion, installerVersion));
			}

			XmlHelper.CheckAllowedElementsNoAttributes(element, new string[] { "Strings", "General", "TargetDirectoryDefinitions", "Components" });
			
			XmlElement eleStrings = XmlHelper.GetOptionalSingleElement(element, "Strings");
			if (eleStrings != null)
			{
				_stringTable.Parse(eleStrings);
			}
			
			XmlHelper.CheckAllowedElementsNoAttributes(eleGeneral, new string[] { "Id", "Version", "Name", "Vendor", "Copyright", "Description", "Icon", "HTML", "RequiredInstallerVersion", "LicenseAgreement", "ReadMe", "Annotation" });
			_id = XmlHelper.GetRequiredGuidElement(eleGeneral, "Id");
			_version = XmlHelper.GetRequiredVersionElement(eleGeneral, "Version");
			
			_lstName = XmlHelper.GetRequiredLocalizedStringElement(eleGeneral, "Name", _stringTable);
			// Absent optional strings become empty strings. An absent icon or path becomes null.
			_lstVendor = XmlHelper.GetOptionalLocalizedStringElement(eleGeneral, "Vendor", string.Empty, _stringTable);
			_lstCopyright = XmlHelper.GetOptionalLocalizedStringElement(eleGeneral, "Copyright", string.Empty, _stringTable);
			_lstDescription = XmlHelper.GetOptionalLocalizedStringElement(eleGeneral, "Description", string.Empty, _stringTable);
			_icon = XmlHelper.GetOptionalIconElement(eleGeneral, "Icon", null, stBaseDir);
			_html = XmlHelper.GetOptionalLocalizedPathElement(eleGeneral, "HTML", null, this);
			_licenseAgreement = XmlHelper.GetOptionalLocalizedPathElement(eleGeneral, "LicenseAgreement", null, this);
			_readMe = XmlHelper.GetOptionalLocalizedPathElement(eleGeneral, "ReadMe", null, this);
            // _stAnnotation is inherited from AbstractAnnotation. It is optional here.
            _stAnnotation = XmlHelper.GetOptionalStringElement(eleGeneral, "Annotation");

			// TargetDirectories
			XmlElement d_eleTargetDirectoryDefinitionList = XmlHelper.GetOptionalSingleElement(element, "TargetDirectoryDefinitions");
			List<TargetDirectoryDefinition> targetDirectoryDefinitions = new List<TargetDirectoryDefinition>();
			if (d_eleTargetDirectoryDefinitionList != null)
			{
				XmlHelper.CheckAllowedElementsNoAttributes(d_eleTargetDirectoryDefinitionList, new string[] { "TargetDirectoryDefinition" });
				// Only element children are parsed, so comments and whitespace nodes are skipped.
				foreach (XmlNode node in d_eleTargetDirectoryDefinitionList.ChildNodes)
				{
					if (node.NodeType == XmlNodeType.Element)
					{
						TargetDirectoryDefinition targetDirectoryDefinition = new TargetDirectoryDefinition((XmlElement)node, this);
						// Each new id is compared with every earlier one. A duplicate throws
						// XmlSchemaException and the whole package is refused.
						foreach (TargetDirectoryDefinition entry in targetDirectoryDefinitions)
						{
							if (targetDirectoryDefinition.Id == entry.Id)
							{
								throw new XmlSchemaException(string.Format(Resources.DuplicateTargetDirectoryDefinition, targetDirectoryDefinition.Id));
							}
						}
						targetDirectoryDefinitions.Add(targetDirectoryDefinition);
					}
				}
			} // if eleTargetDirectories exists
			// Without the element this is an empty array, never null.
			_targetDirectoryDefinitions = targetDirectoryDefinitions.ToArray();

			XmlElement eleComponents = XmlHelper.GetRequiredSingleElement(element, "Components");
			XmlHelper.CheckAllowedElementsNoAttributes(eleComponents, new string[] { "Component" });
			List<Component> lstComponents = new List<Component>();
			// An empty Components element gives an empty array. A missing one has already thrown
			// at the required lookup.
			foreach (XmlNode node in eleComponents.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					// A null parent marks a top-level component.
					Component component = new Component(env, (XmlElement)node, this, null);
					// Add to array of top-level components
					lstComponents.Add(component);
					// Add to tables allowing us to find components by their Id
					RegisterComponent(component);
				}
			}
			_components = lstComponents.ToArray();
        }

        #endregion // Public accessors

        #region Private fields access

        /// <summary>
        /// For internal use only.
        /// </summary>
        internal StringTable StringTable
        {
            get { return _stringTable; }
            set { _stringTable = value; }
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        internal FileTable FileTable
        {
            get { return _fileTable; }
            set { _fileTable = value; }
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        [Browsable(false)]
        public string BaseDirectory
        {
            get { return _stBaseDir; }
            set { _stBaseDir = value; }
        }

        [Browsable(false)]
        public string OriginURL
        {
            get { return _originURL; }
        }
        /// <summary>
        /// Optional. Contains information (part number, part name) about the product as displayed in the web store.
        /// If present, the installer tries to match the part number with a number printed on the Elrevia package stick.
        /// If the part number matches the development environment can connect to the web store to retrieve license
        /// information about the package (trial license, already bought license) and can offer the user buy options.
        /// </summary>
        [Browsable(false)]
        [TypeConverter(typeof(StoreInfoConverter))]
        [LocalizedDisplayNameAttribute("PropertyGridPackageDisplayNameAttributeStoreInfo")]
        [LocalizedDescriptionAttribute("PropertyGridPackageDescriptionStoreInfo")]
        public IStoreInfo StoreInfo
        {
            get { return _storeInfo; }
            // The value must be a StoreInfo or null. Another IStoreInfo throws
            // InvalidCastException.
            set { _storeInfo = (StoreInfo)value; }
        }

        #endregion // Private fields access


        #region Private methods

        /// <summary>
        /// Retrieves the drive type from Kernel32.dll: 
        /// Checks whether a disk drive is a removable, fixed, CD-ROM, RAM disk, or network drive.
        /// </summary>
        /// <param name="rootPathName">
        /// The root directory for the drive.
        /// If this parameter is NULL, the function uses the root of the current directory.
        /// </param>
        /// <returns>
        /// The drive type (one of the DRIVE_* values).
        /// </returns>
        [DllImport("kernel32.dll")]
        static extern uint GetDriveType(string rootPathName);

        /// <summary>
        /// Reads the origin URL and the store info from the optional 'origin.xml' in the package base directory.
        /// </summary>
        /// <param name="stBaseDir">Package base directory (local).</param>
        private void ReadOrigin(string stBaseDir)
        {
            try
            {
                XDocument docOrigin;
                // DTDs are ignored and no resolver is set, so loading never fetches external
                // entities.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                settings.IgnoreWhitespace = true;
                using (XmlReader reader = XmlReader.Create(System.IO.Path.Combine(stBaseDir, "origin.xml"), settings))
                {
                    docOrigin = XDocument.Load(reader);
                }

                try
                {
                    // Only the first URL element anywhere in the document is used. If origin.xml
                    // loads but has no URL, _originURL stays null rather than empty.
                    IEnumerable<XElement> urls = from origin in docOrigin.Descendants("URL")
                                                 select origin;
                    foreach (XElement url in urls)
                    {
                        _originURL = url.Value;
                        break;
                    }
                }
                catch (Exception)
                {
                    _originURL = string.Empty;
                }

                try
                {
                    // Likewise only the first SKUNumber counts. Without one, _storeInfo keeps its
                    // previous value.
                    IEnumerable<XElement> skuNumbers = from origin in docOrigin.Descendants("SKUNumber")
                                                       select origin;
                    foreach (XElement skuNumber in skuNumbers)
                    {
                        _storeInfo = new StoreInfo(skuNumber.Value);
                        break;
                    }
                }
                catch (Exception)
                {
                    _originURL = string.Empty;
                }
            }
            catch (Exception)
            {
                // Reached when the file is missing or is not well-formed XML. OriginURL then reads
                // as empty and StoreInfo as null.
                _originURL = string.Empty;
                _storeInfo = null;
            }
        }

        #endregion // Private methods

        /// <summary>
        /// Gets the unique array of all ids of all components
        /// </summary>
        /// <returns>Array of all ids of all components</returns>
        internal List<int> GetComponentIdList()
        {
            List<int> protocolList = new List<int>();
            GetComponentIdListRecursively(_components, protocolList);
            return protocolList;
        }
		
        /// <summary>
        /// Recursively collects the ids of all components
        /// </summary>
        /// <param name="component">Array of components of a parent component. At top level, this is the components list of the package.</param>
        /// <param name="protocolList">Working list with component ids</param>
        void GetComponentIdListRecursively(IComponent[] component, List<int> protocolList)
        {
            // Depth-first, so each parent id comes before its children's ids. Every entry must be
            // a Component, or the cast throws.
            for (int i = 0; i < component.Length; i++)
            {
				Component comp = (Component)component[i];
                protocolList.Add(comp.Id);
                if (comp.ChildComponents != null && comp.ChildComponents.Count() > 0)
                {
                    GetComponentIdListRecursively(comp.ChildComponents, protocolList);
                }
            }
        }
		
        /// <summary>
        /// Gets the package's target directory ids
        /// </summary>
        /// <returns>The array of all target directory ids</returns>
        internal List<int> GetTargetDirectoryDefinitionIds()
        {
            List<int> protocolList = new List<int>();
            if (_targetDirectoryDefinitions != null)
            {
                // Ids come back in the order of the array, which for a parsed package is manifest
                // order.
                for (int i = 0; i < _targetDirectoryDefinitions.Count(); i++)
                {
                    protocolList.Add(_targetDirectoryDefinitions[i].Id);
                }
            }
            return protocolList;
        }

        #region IContainerObject methods
		
        /// <summary>
        /// Evaluates whether the object accept child objects. Part of IContainerObject.
        /// </summary>
        /// <param name="child">The package's child element.</param>
        public bool AcceptsChild(object child)
        {
            // AddObject and RemoveObject silently ignore any other type, so callers should ask
            // here first.
            if (child is IComponent || child is ITargetDirectoryDefinition)
                return true;

            return false;
        }
		
        /// <summary>
        /// Adds a child object to the package. Part of IContainerObject.
        /// </summary>
        /// <param name="obj">Which object to add to the package. Has to be of type IComponent or ITargetDirectoryDefinition.</param>
        public void AddObject(object obj)
        {
            if (obj is IComponent)
            {
                AddComponent((IComponent)obj);
            }
            else if (obj is ITargetDirectoryDefinition)
            {
                // The object must be a TargetDirectoryDefinition. Another
                // ITargetDirectoryDefinition throws InvalidCastException.
                AddTargetDirectoryDefinition((TargetDirectoryDefinition)obj);
            }
        }
		
        /// <summary>
        /// Removes a child object from the container. Part of IContainerObject.
        /// </summary>
        /// <param name="obj">The object to remove from the package. Has to be of type IComponent or ITargetDirectoryDefinition.</param>
        public void RemoveObject(object obj)
        {
            if (obj is IComponent)
            {
                DeleteComponent((IComponent)obj);
            }
            else if (obj is ITargetDirectoryDefinition)
            {
                DeleteTargetDirectoryDefinition((TargetDirectoryDefinition)obj);
            }
        }
		
        #endregion // IContainerObject methods

        #region IHasAssociatedOnlineHelpTopic

        /// <summary>
        /// Online help keyword
        /// </summary>
        /// <returns></returns>
        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        /// <summary>
        /// Path and Html file name to the package view online help
        /// </summary>
        /// <returns></returns>
        public string GetOnlineHelpUrl()
        {
            // A compiled help file name, then "::", then the topic page inside it.
            return "ELREVIA_Package_Designer.chm::/PD_Overview.htm";
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Add component to package at top level.
        /// </summary>
        /// <param name="component">Component to add. Has to be of type IComponent</param>
        private void AddComponent(IComponent component)
        {
            List<IComponent> lstComponents;
            if (_components != null)
            {
                lstComponents = _components.ToList();
            }
            else
            {
                lstComponents = new List<IComponent>();
            }
            // Appended at top level only. RegisterComponent is not called, so FindComponent and
            // GetComponentsRecursively do not see the new component.
            lstComponents.Add(component);
            // A new array replaces the old one, so arrays already handed out by Components keep
            // their old contents.
            _components = lstComponents.ToArray();
        }
		
        /// <summary>
        /// Delete component from package.
        /// </summary>
        /// <param name="component">Component to delete. Has to be of type IComponent</param>
        private void DeleteComponent(IComponent component)
        {
            if (_components != null)
            {
                List<IComponent> lstComponents = _components.ToList();
                // Removes the first equal entry; an absent component is a no-op. Subcomponents and
                // _allComponents are left unchanged.
                lstComponents.Remove(component);
                _components = lstComponents.ToArray();
            }
        }
		
        /// <summary>
        /// Delete target directory from package
        /// </summary>
        /// <param name="targetDirectoryDefinition">Target directory to delete</param>
        private void DeleteTargetDirectoryDefinition(TargetDirectoryDefinition targetDirectoryDefinition)
        {
            if (_targetDirectoryDefinitions != null)
            {
                List<TargetDirectoryDefinition> lstTargetDirectoryDefinitions = _targetDirectoryDefinitions.ToList();
                // Removes the first equal entry; an absent definition is a no-op.
                lstTargetDirectoryDefinitions.Remove(targetDirectoryDefinition);
                _targetDirectoryDefinitions = lstTargetDirectoryDefinitions.ToArray();
            }
        }
		
        /// <summary>
        /// Add target directory to package at top level.
        /// </summary>
        /// <param name="targetDirectoryDefinition">Target directory to add</param>
        private void AddTargetDirectoryDefinition(TargetDirectoryDefinition targetDirectoryDefinition)
        {
            List<TargetDirectoryDefinition> lstTargetDirectoryDefinitions;
            if (_targetDirectoryDefinitions != null)
            {
                lstTargetDirectoryDefinitions = _targetDirectoryDefinitions.ToList();
            }
            else
            {
                lstTargetDirectoryDefinitions = new List<TargetDirectoryDefinition>();
            }
            lstTargetDirectoryDefinitions.Add(targetDirectoryDefinition);
            // Ids are not compared here as they are while parsing. FindTargetDirectoryDefinition
            // then returns the earliest entry with a given id.
            _targetDirectoryDefinitions = lstTargetDirectoryDefinitions.ToArray();
        }
		
        #endregion // Private methods
    }
}
