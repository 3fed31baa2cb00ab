/*
 * Turns one action element of an import document into an action object and adds it to the project.
 * The constructor reads and checks the name attribute, so a missing name fails while the tree of
 * import objects is being built, not at import time. Import builds the object from the element's
 * body, build settings and customer addData, then hands it to AddObject under the parent's guid.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Core.Components;
using static PELTELOR.ElreVia.Core.SystemInstances;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal class ActionPLCopenXMLImportObject : AbstractPLCopenXMLImportObject
	{
		private static IObjectFactory s_objectFactory = ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{00393DE5-D8B3-4ff3-845F-37AAB59A22C5}"));
		private static readonly Guid GUID_ACTIONOBJECT = new Guid("{8AC092E5-3128-4e26-9E7E-11016C6684F2}");
		private string _stName;

		internal ActionPLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement)
			: base(parent, rootElement)
		{
			if (!rootElement.HasAttribute("name"))
				throw new XmlSchemaException(PLCopenXML.Properties.Resources.ImportError_Action_NameMissing);
			_stName = rootElement.GetAttribute("name");
		}

		/// <summary>
		/// An action has no nested import objects, so this returns null rather than an empty array.
		/// </summary>
		public override IPLCopenXMLImportObject[] Children
		{
			get { return null; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Action; }
		}

		public override string Name
		{
			get { return _stName; }
		}

		public override Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter)
		{
			XmlElement bodyElement = RootElement["body"];
			IActionObject action = (IActionObject)ComponentManager.Singleton.CreateInstance(GUID_ACTIONOBJECT);
			if (bodyElement != null)
			{
				IImplementationObject impl = ReadPPXBody(bodyElement, action, reporter);
				// The implementation read from the body is attached only when the created object
				// supports IActionObject2. Otherwise the body is parsed but its result is dropped.
				if (impl != null && action is IActionObject2)
					((IActionObject2)action).SetImplementation(impl);
			}
			//Documentation ignorieren
			XmlElement e = RootElement["documentation"];
			if (e != null)
				reporter.ReportWarning(PLCopenXML.Properties.Resources.ImportWarning_Action_DocumentationIgnored);
			IBuildProperty buildProperty = AbstractPLCopenXMLImportObject.GetBuildProperty(RootElement, true, reporter);
			ReadCustomerAddData(RootElement["addData"], action, PLCopenXMLObjectType.Action, reporter);
			return AddObject(nProjectHandle, parentObjectGuid, Name, action, buildProperty, reporter);
		}

		protected override IObjectFactory ObjectFactory
		{
			get { return s_objectFactory; }
		}
	}
}
