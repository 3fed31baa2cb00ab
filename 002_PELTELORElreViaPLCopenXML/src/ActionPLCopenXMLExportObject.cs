/*
 * Writes an action object as an action element containing its implementation body, build property
 * and custom data; actions have no children and must be exported under a parent object.
 */
using System;
using System.Xml;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.ActionObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal class ActionPLCopenXMLExportObject : AbstractPLCopenXMLExportObject
	{
		private IActionObject _actionObject;

		internal ActionPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, IActionObject actionObject) : base(parent, nProjectHandle, objectGuid)
		{
			this._actionObject = actionObject;
		}

		public override IPLCopenXMLExportObject[] Children
		{
			get { return null; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Action; }
		}

		public override bool RequiresParentObject
		{
			get { return true; }
		}

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			writer.WriteStartElement("action");
			writer.WriteAttributeString("name", this.Name);
			AbstractPLCopenXMLExportObject.ExportBody(writer, this.ProjectHandle, ObjectGuid, this._actionObject.Implementation, reporter);
			IBuildProperty lbRes = this._actionObject.MetaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
			// The same bOpen flag goes through both ExportBuildProperty and ExportCustomerAddData,
			// so both can write into one shared open element, which is closed once below if it is
			// still open.
			bool bOpen = false;
			ExportBuildProperty(writer, lbRes, ref bOpen);
			ExportCustomerAddData(writer, ref bOpen, this._actionObject, PLCopenXMLObjectType.Action, reporter);
			if (bOpen)
				writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
