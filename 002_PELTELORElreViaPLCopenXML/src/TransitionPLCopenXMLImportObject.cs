/*
 * Turns one transition element of a PLCopenXML import into a transition object and adds it to the
 * project under the given parent. Import reads the body into the object only when the created
 * object also implements ITransitionObject2. It then reports any documentation as ignored, applies
 * the build property and customer add data, and calls AddObject.
 */
using System;
using System.Xml;
using System.Xml.Schema;

using PELTELOR.ElreVia.Core.Objects;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal class TransitionPLCopenXMLImportObject : AbstractPLCopenXMLImportObject
	{
		private string _stName;

		internal TransitionPLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement)
			: base(parent, rootElement)
		{
			// A missing name attribute aborts construction with an XmlSchemaException; an empty
			// value is accepted.
			if (!rootElement.HasAttribute("name"))
				throw new XmlSchemaException(Resources.ImportError_Transition_NameMissing);
			_stName = rootElement.GetAttribute("name");
		}

		#region IPLCopenXMLImportObject Members

		public override IPLCopenXMLImportObject[] Children
		{
			get { return null; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Transition; }
		}

		public override string Name
		{
			get { return _stName; }
		}

		#endregion

		#region Public Methods

		public override Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter)
		{
			// read body
			XmlElement bodyElement = RootElement["body"];
			ITransitionObject item = (ITransitionObject)ComponentManager.Singleton.CreateInstance(GUID_TRANSITIONOBJECT);
			// If the created object lacks ITransitionObject2, the body is dropped without any
			// warning.
			if (bodyElement != null && item is ITransitionObject2)
			{
				IImplementationObject implementationObject = ReadPPXBody(bodyElement, item, reporter);
				if (implementationObject != null)
					((ITransitionObject2)item).SetImplementation(implementationObject);
			}

			// documentation
			XmlElement documentationElement = RootElement["documentation"];
			// Transitions keep no documentation, so a documentation element only raises a warning.
			if (documentationElement != null)
				reporter.ReportWarning(Resources.ImportWarning_Transition_DocumentationIgnored);

			// build property
			IBuildProperty buildProperty = GetBuildProperty(RootElement, true, reporter);

			// customer add data
			ReadCustomerAddData(RootElement["addData"], item, PLCopenXMLObjectType.Transition, reporter);

			// The hard cast to IObject throws if the created transition does not implement it; the
			// returned Guid is the result of this import.
			return AddObject(nProjectHandle, parentObjectGuid, Name, (IObject)item, buildProperty, reporter);
		}

		#endregion

		#region AbstractPLCopenXMLImportObject Overrides

		protected override IObjectFactory ObjectFactory
		{
			get { return s_objectFactory; }
		}

		#endregion

		#region Private Fields and Members

		/// <summary>
		/// The factory is looked up once and returned by ObjectFactory for every instance.
		/// </summary>
		private static IObjectFactory s_objectFactory = ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{49F5A79E-8F4C-4bb7-9D1E-B78C0AA7A4F8}"));
		private static readonly Guid GUID_TRANSITIONOBJECT = new Guid("{A10C6218-CB94-436f-91C6-E1652575253D}");

		#endregion
	}
}
