/*
 * Holds the parsed content of a device or module description and answers the repository's device
 * description interfaces from it. LoadFromXml walks the element children with an XmlReader and
 * fills the identification, info, connectors, logical devices, functional attributes, child
 * objects, compatible versions and dependent devices. Elements it has no case for go to the
 * subclass through ReadUnhandledToplevelNode. The raw Device XML node is read later and on demand
 * by DeviceNode, which loads the description file, checks its signature if it has one, and passes
 * it to ReadDeviceDescription; that method also merges Strings sections into the shared string
 * table and hands Module nodes to sibling module descriptions. Parameter sets, attributes and
 * custom items come from a device object that is created lazily through a component factory.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Security.Cryptography;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceRepository
{
    #region DeviceDescriptionBase
    internal abstract class DeviceDescriptionBase : PELTELOR.ElreVia.DeviceObject.IDeviceDescription9
    {
        #region Constructors
        internal DeviceDescriptionBase()
        {
        }
        #endregion

        #region XmlParsing Methods
        /// <summary>
        /// Expects the reader on the start tag of the description element and leaves it on the node
        /// after that element's end. Every branch of the child loop must also leave the reader past
        /// the child it handled, or the loop would stall or lose siblings.
        /// </summary>
        internal void LoadFromXml(LocalizedStringTable stringTable, LocalizedFileTable fileTable, XmlReader reader, IRepositorySource location, DeviceDescriptionBase owner)
        {
            string val = reader.GetAttribute("hideInCatalogue");
            this._location = location;
            // hideInCatalogue is true for "1" or for "true" in any casing, and false for any other
            // value; when the attribute is absent the flag keeps its default of false.
            if (val != null)
            {
                if (val == "1" || (val.ToUpperInvariant() == "TRUE"))
                {
                    this._bHideInCatalogue = true;
                }
                else
                {
                    this._bHideInCatalogue = false;
                }
            }

            // An empty element has no children and is not checked for the required
            // DeviceIdentification and DeviceInfo; the final Read then just steps past it.
            if (!reader.IsEmptyElement)
            {
                reader.Read(); // read <DeviceDescription>
                // The loop ends on the end tag of the description element, or at the end of input
                // where NodeType is None.
                while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "DeviceInfo":
                                {
                                    // DeviceInfo gets the device type only when
                                    // DeviceIdentification was already read and is not a module
                                    // identification; otherwise it gets -1. So for a device to
                                    // pass its type, the identification element must come before
                                    // DeviceInfo in the XML.
                                    int type = -1;
                                    if (this._identification != null && !(this._identification is PELTELOR.ElreVia.Core.Device.IModuleIdentification))
                                        type = this._identification.Type;
                                    this._info = new DeviceInfo(stringTable, fileTable, reader, location, type);
                                }
                                break;
                            case "Connector":
                                this._connectors.Add(new Connector(stringTable, reader, owner));
                                break;
                            case "LogicalDevice":
                                this._logicalDevices.Add(new LogicalDevice(reader));
                                break;
                            case "Functional":
                                {
                                    // The inner loop stops on the Functional end tag and the Read
                                    // after it consumes that tag; for an empty <Functional/> the
                                    // same Read steps past the whole element.
                                    if (!reader.IsEmptyElement)
                                    {
                                        reader.Read();

                                        while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                                        {
                                            if (reader.NodeType == XmlNodeType.Element)
                                            {
                                                switch (reader.Name)
                                                {
                                                    case "Attribute":
                                                        {
                                                            string strName = reader.GetAttribute("name");
                                                            // ReadElementString returns the element text and
                                                            // moves past the Attribute end tag, so no extra Read
                                                            // is needed here.
                                                            this._htAttributes.Add(strName, reader.ReadElementString());
                                                        }
                                                        break;
                                                    case "ChildObject":
                                                        {
                                                            // Guid.Empty and null stand for a missing ObjectGuid
                                                            // or ObjectName in this element.
                                                            Guid guidObj = Guid.Empty;
                                                            string strName = null;
                                                            if (!reader.IsEmptyElement)
                                                            {
                                                                reader.Read();

                                                                while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                                                                {
                                                                    if (reader.NodeType == XmlNodeType.Element)
                                                                    {
                                                                        switch (reader.Name)
                                                                        {
                                                                            case "ObjectGuid":
                                                                                // Malformed GUID text makes the Guid constructor
                                                                                // throw a FormatException, which aborts the whole
                                                                                // load.
                                                                                guidObj = new Guid(reader.ReadElementString());
                                                                                break;
                                                                            case "ObjectName":
                                                                                strName = reader.ReadElementString();
                                                                                break;
                                                                            default:
                                                                                reader.Skip();
                                                                                break;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        reader.Skip();
                                                                    }
                                                                }
                                                            }

                                                            // Consumes the ChildObject end tag, or the whole
                                                            // element when it was empty.
                                                            reader.Read();

                                                            // A child object is kept only when it has both a
                                                            // non-empty name and a non-empty GUID; for a
                                                            // repeated GUID the first entry wins and later ones
                                                            // are dropped.
                                                            if (!string.IsNullOrEmpty(strName) && guidObj != Guid.Empty && !this._htChildObjects.ContainsKey(guidObj))
                                                            {
                                                                this._htChildObjects.Add(guidObj, strName);
                                                            }
                                                        }
                                                        break;
                                                    default:
                                                        reader.Skip();
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                reader.Skip();
                                            }
                                        }
                                    }

                                    reader.Read();
                                }
                                break;
                            case "CompatibleVersions":
                                {
                                    if (!reader.IsEmptyElement)
                                    {
                                        reader.Read();

                                        while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                                        {
                                            if (reader.NodeType == XmlNodeType.Element)
                                            {
                                                switch (reader.Name)
                                                {
                                                    case "Version":
                                                        this._liCompatibleVersions.Add(reader.ReadElementString());
                                                        break;
                                                    default:
                                                        reader.Skip();
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                reader.Skip();
                                            }
                                        }
                                    }
                                    // Consumes the CompatibleVersions end tag, or the whole
                                    // element when it was empty.
                                    reader.Read();
                                }
                                break;
                            case "DependentDevice":
                                {
                                    if (!reader.IsEmptyElement)
                                    {
                                        // The flag is reset and read only for a non-empty
                                        // DependentDevice element; Boolean.TryParse accepts "true"
                                        // or "false" in any casing and yields false for anything
                                        // else.
                                        string autoInsert = reader.GetAttribute("AutoInsertDependentDevices");
                                        this._bAutoInsertDependentDevices = false; // default behavior: do not auto insert
                                        if (!string.IsNullOrEmpty(autoInsert))
                                        {
                                            Boolean.TryParse(autoInsert, out this._bAutoInsertDependentDevices);
                                        }

                                        reader.Read();

                                        while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                                        {
                                            // This loop does not itself advance the reader past
                                            // DeviceIdentification elements, so it relies on the
                                            // DeviceIdentification constructor moving past the
                                            // element.
                                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "DeviceIdentification")
                                            {
                                                DeviceIdentification id = new DeviceIdentification(reader);
                                                if (id != null)
                                                {
                                                    this._alDependentDevices.Add(id);
                                                }
                                            }
                                            else
                                            {
                                                reader.Skip();
                                            }
                                        }

                                    }
                                    // Consumes the DependentDevice end tag, or the whole element
                                    // when it was empty.
                                    reader.Read();
                                }
                                break;
                            default:
                                // The subclass must consume or skip the element: DeviceDescription
                                // takes DeviceIdentification here and ModuleDescription takes
                                // ModuleId.
                                this.ReadUnhandledToplevelNode(reader);
                                break;
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                }

                // Both checks run after all children are read, so only the presence of these
                // elements matters here, not their order.
                if (this._identification == null)
                {
                    throw new XmlException("Missing element <DeviceIdentification>");
                }
                if (this._info == null)
                {
                    throw new XmlException("Missing element <DeviceInfo>");
                }
            }

            reader.Read();
        }
        #endregion

        #region Overridden methods
        /// <summary>
        /// Two descriptions are equal when their identifications are equal, whatever their concrete
        /// type; GetHashCode uses the same identification so hashing agrees with equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            IDeviceDescription desc = obj as IDeviceDescription;
            if (desc == null)
            {
                return false;
            }

            return this.DeviceIdentification.Equals(desc.DeviceIdentification);
        }

        public override int GetHashCode()
        {
            return this.DeviceIdentification.GetHashCode();
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// A null collection is ignored and the current references stay in place.
        /// </summary>
        public void SetFileReferences(RepositoryFileReferenceCollection fileRefs)
        {
            if (fileRefs != null)
                this._fileRefs = fileRefs;
        }

        #endregion

        #region IDeviceDescription Members

        public IDeviceIdentification DeviceIdentification
        {
            get
            {
                return this._identification;
            }
        }

        public IDeviceInfo DeviceInfo
        {
            get
            {
                return this._info;
            }
        }

        public IRepositoryFileReferenceCollection FileReferences
        {
            get
            {
                return this._fileRefs;
            }
        }

        public IConnectorCollection Connectors
        {
            get
            {
                return _connectors;
            }
        }

        /// <summary>
        /// This getter and the Attributes and CustomItems getters go through the lazily created
        /// DeviceObject, and they return null when it could not be created.
        /// </summary>
        public IParameterSet DeviceParameterSet
        {
            get
            {
                if (null != this.DeviceObject)
                    return this.DeviceObject.DeviceParameterSet;

                return null;
            }
        }

        public IDeviceAttributesCollection Attributes
        {
            get
            {
                if (null != this.DeviceObject)
                    return this.DeviceObject.Attributes;

                return null;
            }
        }

        public bool HideInCatalogue
        {
            get
            {
                return _bHideInCatalogue;
            }
        }

        public bool AllowTopLevel
        {
            get
            {
                // Lowercasing makes the interface check case-insensitive, so "Common.LogicalIO"
                // also blocks top-level use. A single connector with that interface or with the
                // child role rules the device out; with no connectors it is allowed.
                if (null != this.Connectors)
                    foreach (IConnector conn in this.Connectors)
                    {
                        if (conn.Interface.ToLowerInvariant().Equals("common.logicalio"))
                        {
                            return false; // Not allowed as top level
                        }

                        if (conn.ConnectorRole == ConnectorRole.Child)
                        {
                            return false; // Not allowed as top level
                        }
                    }
                return true; // Allowed as top level by default
            }
        }

        public ICustomItemList CustomItems
        {
            get
            {
                if (null != this.DeviceObject)
                    return this.DeviceObject.CustomItems;

                return null;
            }
        }

        /// <summary>
        /// Takes the device node the repository returns for this identification and uses only its
        /// first ExtendedSettings child in that node's namespace. It returns the first child of
        /// that element matching name and namespaceUri, or null if either one is missing.
        /// </summary>
        public XPathNavigator GetExtendedSettings(string name, string namespaceUri)
        {
            XPathNavigator nav = Common.Repository.GetXmlDeviceNode(this._identification).CreateNavigator();
            XPathNodeIterator nodeSettings = nav.SelectChildren("ExtendedSettings", nav.NamespaceURI);
            if (nodeSettings.MoveNext())
            {
                XPathNodeIterator nodePersistence = nodeSettings.Current.SelectChildren(name, namespaceUri);
                if (nodePersistence.MoveNext())
                {
                    return nodePersistence.Current;
                }
            }

            return null;
        }
        #endregion

        #region IDeviceDescription2 Members
        public IStringTable2 StringTable
        {
            get
            {
                return this._strings;
            }
        }
        #endregion

        #region IDeviceDescription3 Members
        public IStringTable3 StringTable3
        {
            get
            {
                // Null when the string table does not implement IStringTable3.
                return this._strings as IStringTable3;
            }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Walks the direct children of a DeviceDescription node. Strings sections are merged into
        /// the string table and the Device element becomes this description's device node. Each
        /// Module with a ModuleId child is matched to the sibling ModuleDescription built for the
        /// same master identification and id, and that sibling receives the Module element as its
        /// device node. Modules with no matching sibling are ignored.
        /// </summary>
        internal void ReadDeviceDescription(XmlNode xnDescription, IRepositorySource location)
        {
            foreach (XmlNode xn in xnDescription)
            {
                if (xn.NodeType == XmlNodeType.Element)
                {
                    switch (xn.Name)
                    {
                        case "Strings":
                            {
                                XmlNodeReader reader = new XmlNodeReader(xn);
                                // A new XmlNodeReader starts before its node; this Read moves it
                                // onto the Strings element before it is handed to the string
                                // table.
                                reader.Read();
                                if (this._strings != null)
                                {
                                    this._strings.AddStringTable(reader, false);
                                }
                            }
                            break;
                        case "Device":
                            {
                                this._deviceNode = xn as XmlElement;
                                break;
                            }
                        case "Modules":
                            {
                                DeviceCollection modlns = this.DevicesInSameContext;

                                foreach (XmlNode node in xn.ChildNodes)
                                {
                                    if (node.NodeType == XmlNodeType.Element && node.Name == "Module" && null != node["ModuleId"])
                                    {
                                        string id = node["ModuleId"].InnerText;

                                        ModuleIdentification modIdent = new ModuleIdentification(this._identification, id);

                                        IDeviceDescription desc = modlns.GetDevice(modIdent);
                                        if (null != desc)
                                        {
                                            ModuleDescription modDesc = (ModuleDescription)desc;

                                            modDesc._deviceNode = node as XmlElement;
                                        }

                                    }
                                }

                                break;
                            }
                    }
                }
            }

            // After the inline sections, an ExternalStrings entry in DeviceInfo's additional files
            // may point to a separate XML file. Its Strings children are merged the same way, but
            // only when its root element is named ExternalStrings.
            if (null != this._info && null != this._info.AdditionalFiles)
            {
                // we also may have a reference to additional strings, let's load them into the strings table
                IRepositoryFileReference externalStrings = this._info.AdditionalFiles["ExternalStrings"];
                if (null != externalStrings)
                {
                    System.IO.Stream stream = externalStrings.OpenFileStream();
                    try
                    {
                        XmlDocument xdoc = new XmlDocument();
                        xdoc.Load(stream);

                        XmlElement docElement = xdoc.DocumentElement;
                        if (null != docElement)
                        {
                            if (String.Equals(docElement.Name, "ExternalStrings"))
                            { 
                                //handle ExternalStrings
                                foreach (XmlNode xn in docElement.ChildNodes)
                                {
                                    if ((xn.NodeType == XmlNodeType.Element) && (xn.Name == "Strings"))
                                    {
                                        XmlNodeReader reader = new XmlNodeReader(xn);
                                        reader.Read();
                                        if (this._strings != null)
                                        {
                                            this._strings.AddStringTable(reader, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The stream is closed even when loading or merging throws; the exception
                        // still propagates to the caller.
                        if (null != stream)
                            stream.Close();
                    }
                }

            }
        }

        /// <summary>
        /// Returns the cached device node, or on first use loads this identification's description
        /// file from its repository source and parses it with ReadDeviceDescription, which fills
        /// the cache. When the file does not exist or has no Device element, null is returned and
        /// the next access tries again. Without a location there is no file to read, and the result
        /// is null.
        /// </summary>
        internal XmlNode DeviceNode
        {
            get
            {
                if (null != this._deviceNode)
                    return this._deviceNode;

                if (null != this._location)
                {
                    // Read device node on demand
                    string path = FileSystemRepository.GetPath(this._location, this._identification);
                    if (File.Exists(path))
                    {
                        XmlDocument xmlDoc = DeviceDescriptionFile.GetXmlDeviceDescriptionDoc(path);

                        // verify signature if one present
                        XmlNodeList xnlSignatures = xmlDoc.GetElementsByTagName("Signature");
                        // The signature is checked only when the document contains a Signature
                        // element. An unsigned file is accepted as it is, while a signed one that
                        // fails verification throws CryptographicException.
                        if (xnlSignatures != null && xnlSignatures.Count > 0)
                        {
                            CspParameters cspParams = new CspParameters();
                            cspParams.KeyContainerName = FileSystemRepository.SIGNATURE;
                            // The RSA key comes from the key container named by
                            // FileSystemRepository.SIGNATURE.
                            RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams);
                            if (!FileSystemRepository.VerifyXml(xmlDoc, rsaKey))
                            {
                                throw new CryptographicException("Verification failed: Document is not valid");
                            }
                        }

                        // Only the first DeviceDescription element is parsed; a file without one
                        // throws XmlException.
                        XmlNodeList lstDeviceDescNodes = xmlDoc.GetElementsByTagName("DeviceDescription");
                        if (lstDeviceDescNodes.Count > 0)
                        {
                            this.ReadDeviceDescription(lstDeviceDescNodes[0], this._location);
                        }
                        else
                        {
                            throw new XmlException("Invalid device description: Node 'DeviceDescription' not found.");
                        }
                    }
                    return this._deviceNode;
                }

                return null;
            }
        }

        
        #endregion

        #region Protected methods

        /// <summary>
        /// Called from the subclasses' ReadUnhandledToplevelNode; LoadFromXml throws afterwards if
        /// this was never called for a non-empty element.
        /// </summary>
        protected void SetIdentification(DeviceIdentification id)
        {
            this._identification = id;
        }
        #endregion

        #region Functional information

        /// <summary>
        /// Looks up a value collected from Functional/Attribute elements by their name attribute;
        /// GetFunctionalAttribute forwards here.
        /// </summary>
        internal string GetAttribute(string stKey)
        {
            string stValue;
            this._htAttributes.TryGetValue(stKey, out stValue);
            return stValue;
        }

        internal LDictionary<string, string> FuncAttributes
        {
            get
            {
                return this._htAttributes;
            }
        }

        internal LDictionary<Guid, string> FuncChildObjects
        {
            get
            {
                return this._htChildObjects;
            }
        }

        internal LogicalDeviceList LogicalDeviceList
        {
            get
            {
                return this._logicalDevices;
            }
        }

        #endregion
        
        #region IDeviceDescription4 Members
        /// <summary>
        /// Flattens the matching devices of all logical devices, in list order, into a new array.
        /// Duplicates across logical devices are kept, and with no logical devices the result is an
        /// empty array.
        /// </summary>
        public IDeviceIdentification[] MatchingLogicalDevices
        {
            get
            {
                LList<IDeviceIdentification> matchingLogicalDevicesList = new LList<IDeviceIdentification>();

                foreach (LogicalDevice logicalDevice in this._logicalDevices)
                {
                    foreach (IDeviceIdentification identification in logicalDevice.MatchingDevices)
                    {
                        matchingLogicalDevicesList.Add(identification);
                    }
                }
                IDeviceIdentification[] matchingLogicalDeviceIdentifications = new IDeviceIdentification[matchingLogicalDevicesList.Count];
                matchingLogicalDevicesList.CopyTo(matchingLogicalDeviceIdentifications);

                return matchingLogicalDeviceIdentifications;
            }
        }

        #endregion
        #region IDeviceDescription5 Members
        private LList<String> _liCompatibleVersions = new LList<String>();
        private System.Version _importPlugVersion = new System.Version(3, 4, 3, 0); 
        /// <summary>
        /// Builds a new list on each call, so callers that change it do not touch the versions read
        /// from CompatibleVersions/Version elements.
        /// </summary>
        public List<String> CompatibleVersions
        {
            get
            {
                List<String> liVersions = new List<String>();
                liVersions.AddRange(this._liCompatibleVersions);
                return liVersions;
            }
        }

        public System.Version ImportPluginVersion
        {
            get
            {
                return this._importPlugVersion;
            }
            set
            {
                this._importPlugVersion = value;
            }
        }
		#endregion
		#region IDeviceDescription6 Members
		private bool _bDevDescInvalid = false;
		public bool DevDescInvalid
		{
			get
			{
				return this._bDevDescInvalid;
			}
			set
			{
				this._bDevDescInvalid = value;
			}
		}
		#endregion
		#region IDeviceDescription7 Members
        private System.Version _externalConverterPlugVersion = new System.Version(3, 5, 2, 0);
        private bool _bExternalConverterPluginVersionSpecified = false;
		public bool ExternalConverterPluginVersionSpecified
		{
			get
			{
                return this._bExternalConverterPluginVersionSpecified;
			}
			set
			{
                this._bExternalConverterPluginVersionSpecified = value;
			}
		}
		public System.Version ExternalConverterPluginVersion
		{
			get
			{
                return this._externalConverterPlugVersion;
			}
			set
			{
                this._externalConverterPlugVersion = value;
			}
        }
        #endregion
		#region IDeviceDescription8 Members
        private bool _bExternalConverterInvalid = false;
		public bool ExternalConverterInvalid
		{
			get
			{
                return this._bExternalConverterInvalid;
			}
			set
			{
                this._bExternalConverterInvalid = value;
			}
		}
		#endregion
		#region IDeviceDescription9 Members

		public string GetFunctionalAttribute(string stKey)
		{
			return this.GetAttribute(stKey);
		}
        #endregion
        #region Dependent Devices
        private LList<DeviceIdentification> _alDependentDevices = new LList<DeviceIdentification>();

        /// <summary>
        /// Returns the live list: ModuleDescription appends its own dependent devices to its
        /// master's list through this property, so a device's list includes those of its modules.
        /// </summary>
        public LList<DeviceIdentification> DependentDeviceList
        {
            get
            {
                return this._alDependentDevices;
            }
        }

        public IDeviceIdentification[] DependentDevices
        {
            get
            {
                return this._alDependentDevices.ToArray();
            }
        }

        /// <summary>
        /// False unless a non-empty DependentDevice element set it through its
        /// AutoInsertDependentDevices attribute.
        /// </summary>
        public bool AutoInsertDependentDevices
        {
            get
            {
                return this._bAutoInsertDependentDevices;
            }
        }

        private bool _bAutoInsertDependentDevices;
        #endregion
        #region Utility Members

        public static readonly Guid GUID_DEVICEOBJECTFACTORY = new Guid("{84d12aa5-3225-473b-9df6-18af40889bdf}");

		/// <summary>
		/// Created on first access through the object factory registered under
		/// GUID_DEVICEOBJECTFACTORY, from the identification's type as a string, id and version; a
		/// module identification adds its ModuleId as a fourth argument. Any exception is swallowed
		/// and the field stays null, so the getter returns null and tries again on the next access.
		/// </summary>
		internal IDeviceObject DeviceObject
		{
			get
			{
                if (this._deviceObject == null)
				{
					try
					{
						PELTELOR.ElreVia.Core.Objects.IObjectFactory factory = ComponentManager.Singleton.CreateInstance(GUID_DEVICEOBJECTFACTORY) as IObjectFactory;
						// If we have a module
						if (this._identification is PELTELOR.ElreVia.Core.Device.IModuleIdentification)
						{
							// ... create a device object with the moduleid as well
                            string id = ((PELTELOR.ElreVia.Core.Device.IModuleIdentification)this._identification).ModuleId;
                            this._deviceObject = (IDeviceObject)factory.Create(
								this._identification.Type.ToString(),
								this._identification.Id,
								this._identification.Version,
								id);
						}
						else
						{
							// ... otherwise create device object without the moduleid
                            this._deviceObject = (IDeviceObject)factory.Create(
								this._identification.Type.ToString(),
								this._identification.Id,
								this._identification.Version);
						}
                    }
					catch
					{
					}					
				}
                return this._deviceObject;
			}
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Set through SetIdentification while parsing; null until then.
        /// </summary>
        public DeviceIdentification _identification;
        private DeviceInfo _info;
        private ConnectorList _connectors = new ConnectorList();
        
        private RepositoryFileReferenceCollection _fileRefs = new RepositoryFileReferenceCollection();

        private LogicalDeviceList _logicalDevices = new LogicalDeviceList();

        private LDictionary<string, string> _htAttributes = new LDictionary<string, string>();

        private LDictionary<Guid, string> _htChildObjects = new LDictionary<Guid, string>();

        /// <summary>
        /// Filled by ReadDeviceDescription, either from this description's own Device element or,
        /// for a module, from the master file's matching Module element.
        /// </summary>
        public XmlElement _deviceNode;

        /// <summary>
        /// Set by LoadFromXml and used by DeviceNode to locate the description file.
        /// </summary>
        public IRepositorySource _location;

        private bool _bHideInCatalogue;

        private IDeviceObject _deviceObject;

        #endregion
        #region Abstract methods and properties
        /// <summary>
        /// Called for each top-level element LoadFromXml has no case for; the implementation must
        /// leave the reader past that element.
        /// </summary>
        protected abstract void ReadUnhandledToplevelNode(XmlReader reader);

        /// <summary>
        /// The collection in which ReadDeviceDescription looks up modules by ModuleIdentification.
        /// </summary>
        internal abstract DeviceCollection DevicesInSameContext
        {
            get;
        }

        /// <summary>
        /// Set by the subclass constructors before they call LoadFromXml.
        /// </summary>
        protected LocalizedStringTable _strings;

        #endregion
    }
    #endregion
}
