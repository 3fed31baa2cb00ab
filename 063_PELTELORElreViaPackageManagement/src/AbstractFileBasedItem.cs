/*
 * Base class for package items that refer to one file inside the package. The XML constructor
 * stores the environment and lets the subclass check which child elements are allowed. It then
 * reads the required Path element into a Path bound to the package, and reads an optional
 * Annotation. Assigning Path raises PathChanged with the old and new values. The
 * ICustomTypeDescriptor members send property lookup to the subclass's GetCustomProperties and
 * send every other query to the default TypeDescriptor behaviour, so a property grid sees each
 * item through that filtered property set.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Drawing.Design;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PackageManagement
{
    [Serializable()]
    internal abstract class AbstractFileBasedItem : AbstractItem, IFileBasedItem, ICustomTypeDescriptor
    {
        /// <summary>
        /// Environment that subclasses use to reach installation services; the parameterless
        /// constructor fills it with a new EnvironmentImpl.
        /// </summary>
        protected IEnvironment _env;
        /// <summary>
        /// Backing store for Path; it holds the concrete Path type, which is why the setter casts
        /// the incoming IPath.
        /// </summary>
        private Path _path;

        /// <exclude/>
        [NonSerialized]
        private PathChangedEventHandler _onPathChanged;

        /// <summary>
        /// Called from the XML constructor before any child is read, so a subclass rejects
        /// unexpected elements before Path is parsed. The base constructor runs before the subclass
        /// constructor body, so an override must not depend on subclass fields.
        /// </summary>
        protected abstract void CheckAllowedElements(XmlElement element);

        /// <summary>
        /// Supplies the property set for both GetProperties overloads; the parameterless overload
        /// passes an empty attribute array.
        /// </summary>
        protected abstract PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes);

        protected AbstractFileBasedItem(IEnvironment env, XmlElement element, Package package)
        {
            // The null checks come before CheckAllowedElements, so missing input fails with
            // ArgumentNullException and not inside the subclass check.
            if (env == null)
                throw new ArgumentNullException("env");
            if (element == null)
                throw new ArgumentNullException("element");

            _env = env;

            CheckAllowedElements(element);
                     
            // Path is required here; package is passed on to Path, whose Initialize throws
            // ArgumentNullException when package is null.
            XmlElement pathElement = XmlHelper.GetRequiredSingleElement(element, "Path");
            _path = new Path(pathElement, package);
            _stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
        }

        //standard ctor needed for XML serialization
        protected AbstractFileBasedItem()
        {
            _env = new EnvironmentImpl();
            TypeDescriptor.GetClassName(typeof(IFileBasedItem));
        }

#region IFileBasedItem implementation

        /// <summary>
        /// The setter casts to the concrete Path, so an IPath of any other type throws
        /// InvalidCastException. The handler is copied to a local before the null test, so the test
        /// and the call use the same delegate even if a subscriber is removed in between.
        /// </summary>
        [Browsable(true)]
        [TypeConverter(typeof(PathConverter))]
        [Editor(typeof(PathEditor), typeof(UITypeEditor))]
        [Mandatory(MandatoryCheckType.Path)]
        [Mandatory(MandatoryCheckType.FileExists)]
        [LocalizedDisplayName("PropertyGridAbstractFileBasedItemDisplayNameAttributePath")]
        public IPath Path
        {
            get { return _path;  }
            set 
            {
                IPath oldPath = _path;
                _path = (Path)value;
                PathChangedEventHandler handler = _onPathChanged;
                if (handler != null)
                    handler(this, new PathChangedEventArgs(this, oldPath, _path));
            }
        }

        /// <summary>
        /// The data text is the path as written in the package archive, not the extracted local
        /// location.
        /// </summary>
        public override String GetDataText()
        {
            return Path.ArchivePath;
        }

        /// <summary>
        /// The accessors update _onPathChanged with a compare-and-swap loop. Each pass builds the
        /// combined or reduced delegate from the last value read and retries if another thread
        /// replaced the field between the read and the swap.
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

        protected virtual void OnPathChanged(PathChangedEventArgs e)
        {
            if (_onPathChanged != null)
                _onPathChanged(this, e);
        }
#endregion

#region IPackageDesignEntity members

        /// <summary>
        /// File-based items are leaves in the package design tree and accept no children.
        /// </summary>
        public bool AcceptsChild(object child)
        {
            return false;
        }

        #endregion

#region ICustomTypeDescriptor members

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        /// <summary>
        /// Every descriptor is owned by this instance.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetCustomProperties(attributes);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return GetCustomProperties(new Attribute[] { });
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public String GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }
#endregion
    }
}
