/*
 * Imports a union element of a PLCopen XML document as a DUT object. Import uses the base class's
 * textual interface when one is available. Otherwise it builds the text from the element's
 * variable list wrapped in TYPE Name : UNION … END_UNION END_TYPE. The text goes into the DUT
 * interface's text document, customer add-data is applied, and AddObject inserts the object under
 * the parent with the build property read beforehand.
 */
using System;
using System.Xml;
using System.Xml.Schema;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class UnionPLCopenXMLImportObject : AbstractPLCopenXMLImportObject
    {
        private static IObjectFactory s_objectFactory = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"));
        private static readonly Guid GUID_DUTOBJECT = new System.Guid("{2DB5746D-D284-4425-9F7F-2663A34B0EBC}");

        private string _stName;

        #region Constructors
        internal UnionPLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement)
            : base(parent, rootElement)
        {
            // Only presence is checked, so an empty name passes; a missing one fails at
            // construction time.
            if (!rootElement.HasAttribute("name"))
            {
                throw new XmlSchemaException(Properties.Resources.ImportError_Union_NameMissing);
            }

            _stName = rootElement.GetAttribute("name");
        }
        #endregion


        public override IPLCopenXMLImportObject[] Children
        {
            get { return null; }
        }

        public override PLCopenXMLObjectType Type
        {
            get { return PLCopenXMLObjectType.DataType; }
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
            string stText = GetInterfaceAsPlainText(RootElement, true);
            if (stText == null)
            {
                IData[] pTempData;
                // For a union named U, the header is "TYPE U :\r\nUNION" and the footer is
                // "END_UNION\r\nEND_TYPE", with the member declarations placed between them.
                stText = ReadPPXVarListPlain(RootElement, "TYPE " + Name + " :\r\nUNION", "END_UNION\r\nEND_TYPE", out pTempData, reporter);
            }

            IBuildProperty bp = GetBuildProperty(RootElement, true, reporter);

            // Add Object
            IDUTObject dutObj = (IDUTObject)ComponentManager.Singleton.CreateInstance(GUID_DUTOBJECT);

            ((ITextVarDeclObject)dutObj.Interface).TextDocument.Text = stText;
            // Add-data is applied before AddObject, so it is part of the object as inserted.
            ReadCustomerAddData(RootElement["addData"], dutObj, PLCopenXMLObjectType.Union, reporter);

            return AddObject(nProjectHandle, parentObjectGuid, Name, (IObject)dutObj, bp, reporter);
        }

        protected override IObjectFactory ObjectFactory
        {
            get { return s_objectFactory; }
        }
    }
}
