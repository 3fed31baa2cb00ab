/*
 * Imports a vendor-defined object from an Object element and, recursively, the Object elements
 * under its ChildObjects. The constructor checks the element and resolves the object factory at
 * once, so a malformed element throws an XmlSchemaException while the import tree is built rather
 * than during Import. Import then creates the component named by TypeGuid, lets it read its own
 * Data element, and adds it below the given parent. The resolved factory reaches the base class
 * through ObjectFactory.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class CustomerSpecificPLCopenXMLImportObject : AbstractPLCopenXMLImportObject
    {
        private string _stName;
        private IPLCopenXMLImportObject[] _children;
        private IObjectFactory _objectFactory;
        /// <summary>
        /// Component type created in Import; the factory GUID is only needed to resolve
        /// _objectFactory and is not kept.
        /// </summary>
        private Guid _guidCustomerObject;

        #region constructor

        internal CustomerSpecificPLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement)
            : base(parent, rootElement)
        {
            // The attribute is spelled Name with a capital N here, unlike the lowercase name read
            // by the standard PLCopen elements.
            if (!rootElement.HasAttribute("Name"))
                throw new XmlSchemaException(Resources.ImportError_CustomObject_NameMissing);

            _stName = rootElement.GetAttribute("Name");

            XmlElement typeGuidElement = rootElement["TypeGuid"];
            Guid guidFactory;
            if (typeGuidElement == null)
                throw new XmlSchemaException(Resources.ImportError_CustomObject_TypeGuidMissing);
            if (!Guid.TryParse(typeGuidElement.InnerText, out _guidCustomerObject))
                throw new XmlSchemaException(Resources.ImportError_CustomObject_InvalidTypeGuid);
            
            XmlElement factoryTypeGuidElement = rootElement["FactoryTypeGuid"];
            if (factoryTypeGuidElement == null)
                throw new XmlSchemaException(Resources.ImportError_CustomObject_FactoryTypeGuidMissing);
            if (!Guid.TryParse(factoryTypeGuidElement.InnerText, out guidFactory))
                throw new XmlSchemaException(Resources.ImportError_CustomObject_InvalidFactoryTypeGuid);
            
            // A well-formed GUID that no registered factory answers to gets the same invalid
            // factory message as an unparsable one.
            _objectFactory = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactory(guidFactory);
            if (_objectFactory == null)
                throw new XmlSchemaException(Resources.ImportError_CustomObject_InvalidFactoryTypeGuid);

            LList<IPLCopenXMLImportObject> children = new LList<IPLCopenXMLImportObject>();
            XmlElement childObjectsElement = rootElement["ChildObjects"];
            if (childObjectsElement != null)
            {
                // Only direct Object elements count; text, comments and other element names under
                // ChildObjects are skipped, and each child recurses through this constructor with
                // this object as parent.
                foreach (XmlNode node in childObjectsElement.ChildNodes)
                {
                    if (node is XmlElement && node.Name == "Object")
                    {
                        children.Add(new CustomerSpecificPLCopenXMLImportObject(this, (XmlElement)node));
                    }
                }
            }

            _children = children.ToArray();
        }
        #endregion

        #region IPLCopenXMLImportObject Members

        public override IPLCopenXMLImportObject[] Children
        {
            get
            {
                return _children;
            }
        }

        public override PLCopenXMLObjectType Type
        {
            get
            {
                return PLCopenXMLObjectType.customObject;
            }
        }

        public override string Name
        {
            get
            {
                return _stName;
            }
        }

        public override Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter)
        {
            // The created instance must implement ICustomPLCopenXMLObject; a GUID that is unknown
            // or names another component type ends the import with an XmlSchemaException.
            ICustomPLCopenXMLObject customerObject = ComponentManager.Singleton.CreateInstance(_guidCustomerObject) as ICustomPLCopenXMLObject;
            if (customerObject == null)
                throw new XmlSchemaException(Resources.ImportError_CustomObject_InvalidTypeGuid);
            IBuildProperty build = GetBuildProperty(RootElement, false, reporter);

            // The component reads its own payload before it is added; with no Data child the
            // indexer yields null and that null is passed on.
            customerObject.Import(nProjectHandle, parentObjectGuid, RootElement["Data"], reporter);
            return AddObject(nProjectHandle, parentObjectGuid, Name, customerObject, build, reporter);
        }

        protected override IObjectFactory ObjectFactory
        {
            get { return _objectFactory; }
        }

        #endregion
    }
}
