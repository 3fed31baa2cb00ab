/*
 * Three data holders that the package designer and loader read from XML.
 * MinimumPlugInVersionDependency holds a plugin GUID, a minimum Version and an optional
 * annotation. ExternalDependency wraps an ExternalCode, which names an assembly file by
 * package-relative Path and a type name as text. Each type has an XML constructor that checks the
 * allowed child elements before reading, plus a parameterless constructor for serialization.
 * Property-grid attributes drive display, editing and mandatory checks. ExternalCode raises
 * PathChanged when its assembly path is replaced, using the same compare-and-swap subscription
 * pattern as AbstractFileBasedItem.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.PackageManagement
{

#region class MinimumPlugInVersionDependency

    /// <summary>
    /// Specifies a minimum version that a plugin on the <see cref="ITargetContext">target machine</see> must have in order to enable installation of the package.
    /// This class is immutable.
    /// </summary>
    [Serializable()]
    internal class MinimumPlugInVersionDependency : AbstractAnnotation, IMinimumPlugInVersionDependency2, IHasAssociatedOnlineHelpTopic
    {
        /// <summary>
        /// Set by the XML constructor or by the setters; the parameterless constructor leaves both
        /// at their defaults.
        /// </summary>
        Guid _plugInGuid;
        Version _minimumVersion;

        internal MinimumPlugInVersionDependency(XmlElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            // Rejects attributes and any child other than PlugIn, Version and Annotation before
            // any value is read.
            XmlHelper.CheckAllowedElementsNoAttributes(element, new String[] { "PlugIn", "Version", "Annotation" });

            // PlugIn and Version are required and are parsed into typed values by XmlHelper;
            // Annotation may be absent.
            _plugInGuid = XmlHelper.GetRequiredGuidElement(element, "PlugIn");
            _minimumVersion = XmlHelper.GetRequiredVersionElement(element, "Version");
            _stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
        }

        internal MinimumPlugInVersionDependency()
        {
        }

        /// <summary>
        /// <see cref="Guid"/> of the plugin on the <see cref="ITargetContext">target machine</see>
        /// </summary>
        /// <value>
        /// <see cref="Guid"/> of the plugin on the <see cref="ITargetContext">target machine</see>
        /// </value>
        [LocalizedDisplayName("PropertyGridMinimumPlugInVersionDependencyDisplayNameAttributePlugIn")]
        [Mandatory(MandatoryCheckType.Guid)]
        [TypeConverter(typeof(GuidConverter))]
        [Browsable(true)]
        [LocalizedDescription("PropertyGridMinimumPlugInVersionDependencyDescriptionAttributePlugIn")]
        public Guid PlugInGuid
        {
            get
            {
                return _plugInGuid;
            }
            set
            {
                _plugInGuid = value;
            }
        }

        /// <summary>
        /// The minimum version that a plugin on the <see cref="ITargetContext">target machine</see> must have in order to enable installation of the package.
        /// </summary>
        /// <value>
        /// The minimum version that a plugin on the <see cref="ITargetContext">target machine</see> must have in order to enable installation of the package.
        /// </value>
        [SerializeAs("Version")]
        [TypeConverter(typeof(VersionConverter))]
        [Mandatory(MandatoryCheckType.Version)]
        [LocalizedDisplayName("PropertyGridMinimumPlugInVersionDependencyDisplayNameAttributeVersion")]
        [LocalizedDescription("PropertyGridMinimumPlugInVersionDependencyDescriptionAttributeVersion")]
        [Browsable(true)]
        public Version MinimumVersion
        {
            get
            {
                return _minimumVersion;
            }
            set
            {
                _minimumVersion = value;
            }
        }

        /// <summary>
        /// Dependencies are leaves in the designer tree and accept no children.
        /// </summary>
        public bool AcceptsChild(object child)
        {
            return false;
        }

        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            return "ELREVIA_Package_Designer.chm::/PD_MinimumPlugInVersionDependency.htm";
        }
    }

#endregion

#region class ExternalDependency

    [Serializable()]
    internal class ExternalDependency : IExternalDependency2, IHasAssociatedOnlineHelpTopic
    {
        /// <summary>
        /// Both constructors create an ExternalCode, so this is not null after construction; the
        /// setter can still replace it, including with null.
        /// </summary>
        private ExternalCode _externalCode;

        internal ExternalDependency(XmlElement element, Package package)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            // The element is passed straight to ExternalCode, which does its own child-element
            // checks.
            _externalCode = new ExternalCode(element, package);
        }

        //XmlSerializer needs a parameterless ctor!
        internal ExternalDependency()
        {
            _externalCode = new ExternalCode();
        }

        [LocalizedDisplayName("PropertyGridExternalDependencyDisplayNameAttributeExternalCode")]
        [TypeConverter(typeof(ExternalCodeConverter))]
        [Browsable(true)]
        [LocalizedDescription("PropertyGridExternalDependencyDescriptionAttribute")]
        public IExternalCode ExternalCode
        {
            get { return _externalCode; }
            // The cast requires the concrete ExternalCode; any other IExternalCode implementation
            // throws InvalidCastException.
            set { _externalCode = (ExternalCode)value; }
        }

        public bool AcceptsChild(object child)
        {
            return false;
        }

        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            return "ELREVIA_Package_Designer.chm::/PD_ExternalDependency.htm";
        }
    }
#endregion

#region class ExternalCode
    [Serializable()]
    internal class ExternalCode : IExternalCode2
    {
        /// <summary>
        /// The assembly location inside the package and the type name to use from it, both as read
        /// from XML.
        /// </summary>
        private Path _assemblyPath;
        private string _stAssemblyType;   

        // We must have state which can flow in pure XML format. Additional runtime fields
        // (anonymous or non-serialized)are allowed.

        //if a property gets changed, where more than one listener is interested in,
        //we need an explict, non-serializable event with accessors. Do NOT mix [NonSerialized]
        //with the field like events!
        [NonSerialized]
        PathChangedEventHandler _onPathChanged;

        internal ExternalCode(XmlElement element, Package package)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            // AssemblyPath and AssemblyType are the only allowed children, and both are required
            // below.
            XmlHelper.CheckAllowedElementsNoAttributes(element, new String[] { "AssemblyPath", "AssemblyType" });

            XmlElement assemblyPathElement = XmlHelper.GetRequiredSingleElement(element, "AssemblyPath");
            _assemblyPath = new Path(assemblyPathElement, package);
            // The type name is kept as the element's raw inner text, without trimming.
            _stAssemblyType = XmlHelper.GetRequiredSingleElement(element, "AssemblyType").InnerText;
        }

        /// <summary>
        /// Leaves both fields null; they are filled later through the properties.
        /// </summary>
        internal ExternalCode()
        {
        }

        [Editor(typeof(PathEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PathConverter))]
        [Mandatory(MandatoryCheckType.Path)]
        [Mandatory(MandatoryCheckType.FileExists)]
        [LocalizedDisplayName("PropertyGridExternalCodeDisplayNameAttributeAssemblyPath")]
        [LocalizedDescription("PropertyGridExternalCodeDescriptionAttributeAssemblyPath")]
        public IPath AssemblyPath
        {
            get { return _assemblyPath;  }
            // The old value is captured before assignment so listeners receive both values; the
            // local copy of the delegate keeps the null test and the call on the same instance.
            set 
            {
                IPath oldPath = _assemblyPath;
                _assemblyPath = (Path)value;
                PathChangedEventHandler handler = _onPathChanged;
                if (handler != null)
                    handler(this, new PathChangedEventArgs(this, oldPath, _assemblyPath));
            }
        }

        /// <summary>
        /// The String mandatory check marks the type name as required in the designer.
        /// </summary>
        [Mandatory(MandatoryCheckType.String)]
        [LocalizedDescription("PropertyGridExternalCodeDescriptionAttributeAssemblyType")]
        [LocalizedDisplayName("PropertyGridExternalCodeDisplayNameAttributeAssemblyAssemblyType")]
        public string AssemblyType
        {
            get { return _stAssemblyType; }
            set { _stAssemblyType = value; }
        }

        protected virtual void OnPathChanged(PathChangedEventArgs e)
        {
            if (_onPathChanged != null)
                _onPathChanged(this, e);
        }

        /// <summary>
        /// Same compare-and-swap loop as AbstractFileBasedItem.PathChanged: it builds the new
        /// delegate from the last value seen and retries if another thread changed the field in
        /// between.
        /// </summary>
        public event PathChangedEventHandler PathChanged
        {
            add
            {
                PathChangedEventHandler oldHandler, assumedHandler = _onPathChanged;
                do
                {
                    oldHandler = assumedHandler;
                    PathChangedEventHandler newHandler = (PathChangedEventHandler)Delegate.Combine(oldHandler, value);
                    assumedHandler = System.Threading.Interlocked.CompareExchange<PathChangedEventHandler>(ref _onPathChanged, newHandler, oldHandler);
                }
                while (assumedHandler != oldHandler);
            }
            remove
            {
                PathChangedEventHandler oldHandler, assumedHandler = _onPathChanged;
                do
                {
                    oldHandler = assumedHandler;
                    PathChangedEventHandler newHandler = (PathChangedEventHandler)Delegate.Remove(oldHandler, value);
                    assumedHandler = System.Threading.Interlocked.CompareExchange<PathChangedEventHandler>(ref _onPathChanged, newHandler, oldHandler);
                }
                while (assumedHandler != oldHandler);
            }
        }
	}
#endregion
}
