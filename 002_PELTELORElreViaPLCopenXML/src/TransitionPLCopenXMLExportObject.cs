/*
 * Writes a transition object as a transition element containing its implementation body, build
 * property and custom data; transitions have no children and must be exported under a parent
 * object.
 */
using System;
using System.Xml;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.TransitionObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal class TransitionPLCopenXMLExportObject : AbstractPLCopenXMLExportObject
	{
		private ITransitionObject _transitionObject;

		internal TransitionPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, ITransitionObject transitionObject) : base(parent, nProjectHandle, objectGuid)
		{
			this._transitionObject = transitionObject;
		}

		public override IPLCopenXMLExportObject[] Children
		{
			get { return null; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Transition; }
		}

		public override bool RequiresParentObject
		{
			get { return true; }
		}

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			writer.WriteStartElement("transition");
			writer.WriteAttributeString("name", this.Name);
			AbstractPLCopenXMLExportObject.ExportBody(writer, this.ProjectHandle, ObjectGuid, this._transitionObject.Implementation, reporter);
			IBuildProperty lbRes = this._transitionObject.MetaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
			// ExportBuildProperty and ExportCustomerAddData share this flag, so they can write
			// into one open element; a single conditional WriteEndElement closes it before the
			// transition element is closed.
			bool bOpen = false;
			ExportBuildProperty(writer, lbRes, ref bOpen);
			ExportCustomerAddData(writer, ref bOpen, this._transitionObject, PLCopenXMLObjectType.Transition, reporter);
			if (bOpen)
				writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
