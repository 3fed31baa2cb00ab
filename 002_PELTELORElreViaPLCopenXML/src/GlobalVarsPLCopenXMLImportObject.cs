/*
 * Imports a PLCopen globalVars element as a global variable list. The constructor only settles the
 * name. Import turns the declarations into IEC text, picks a persistent or normal list type from
 * what the reader reports, fills in the text, applies extra data, and adds the list below the
 * parent.
 */
using System;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.VarDeclObject;
using System.Globalization;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class GlobalVarsPLCopenXMLImportObject : AbstractPLCopenXMLImportObject
    {
        private static IObjectFactory s_objectFactory = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{5B8AA524-6574-48c0-B33E-215C0DABB02D}"));
        private static readonly Guid GUID_GVLOBJECT = new Guid("{FFBFA93A-B94D-45fc-A329-229860183B1D}");
        private static readonly Guid GUID_PERSISTENTGVLOBJECT = new Guid("{261bd6e6-249c-4232-bb6f-84c2fbeef430}");

        private string _stName;

        #region constructor

        internal GlobalVarsPLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement)
            : base(parent, rootElement)
        {
            _stName = rootElement.GetAttribute("name");
            if (string.IsNullOrEmpty(_stName))
            {
                // A nameless list gets a name generated from the hash of a fresh GUID, e.g. a hash
                // of -123456 gives GVL_123456, so importing the same file twice gives different
                // names.
                _stName = "GVL_" + Math.Abs(Guid.NewGuid().GetHashCode()).ToString(NumberFormatInfo.InvariantInfo);
            }
        }

        #endregion

        #region IPLCopenXMLImportObject Members

        public override IPLCopenXMLImportObject[] Children
        {
            get
            {
                // A variable list is a leaf of the import tree.
                return null;
            }
        }

        public override PLCopenXMLObjectType Type
        {
            get
            {
                return PLCopenXMLObjectType.globalVars;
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
            bool isPersistent;
            // A plain-text interface is preferred; only when none is found does the reader rebuild
            // the text from the structured variable list, wrapped in VAR_GLOBAL and END_VAR.
            string stIec = GetInterfaceAsPlainText(RootElement, true, out isPersistent);
            if (stIec == null)
            {
                IData[] dataContent;
                stIec = ReadPPXVarList(RootElement, "VAR_GLOBAL", "END_VAR", false, out isPersistent, out dataContent, reporter);
            }
            
            IBuildProperty build = GetBuildProperty(RootElement, true, reporter);

            // Whichever reader ran sets isPersistent, and that flag alone decides between the two
            // list component types.
            IGVLObject gvl = ComponentManager.Singleton.CreateInstance(isPersistent ? GUID_PERSISTENTGVLOBJECT : GUID_GVLOBJECT) as IGVLObject;
            ((ITextVarDeclObject)gvl.Interface).TextDocument.Text = stIec;
            ReadCustomerAddData(RootElement["addData"], gvl, PLCopenXMLObjectType.globalVars, reporter);

            return AddObject(nProjectHandle, parentObjectGuid, Name, gvl, build, reporter);
        }

        protected override IObjectFactory ObjectFactory
        {
            get { return s_objectFactory; }
        }
        #endregion
    }
}
