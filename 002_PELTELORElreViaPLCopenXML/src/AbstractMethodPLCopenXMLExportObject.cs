/*
 * Writes method objects into the PLCopenXML stream as a Method element. The abstract base sets
 * what the two kinds of method have in common: no child export objects, the Method type, and a
 * parent object that must be present for export. Both concrete classes run the same steps in the
 * same order: look up the signature, open the element, write the interface, build property,
 * optional plain-text declaration and custom data, then close. The POU variant also writes an
 * implementation body; the interface variant does not.
 */
using System;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.MethodObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal abstract class AbstractMethodPLCopenXMLExportObject : AbstractPLCopenXMLExportObject
	{
		protected AbstractMethodPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid) : base(parent, nProjectHandle, objectGuid)
		{
		}

		public override IPLCopenXMLExportObject[] Children
		{
			// A method is a leaf in the export tree, so callers get null here rather than an empty
			// array.
			get {return null;}
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Method; }
		}

		public override bool RequiresParentObject
		{
			get { return true; }
		}
	}

	#region InterfaceMethodPLCopenXMLExportObject
	internal class InterfaceMethodPLCopenXMLExportObject : AbstractMethodPLCopenXMLExportObject
	{
		private IInterfaceMethodObject _methodObject;

		internal InterfaceMethodPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, IInterfaceMethodObject methodObject) : base(parent, nProjectHandle, objectGuid)
		{
			this._methodObject = methodObject;
		}

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			IPreCompileContext context;
			// The compiled signature is looked up by this object's GUID; the out context is
			// required by the call but is not used afterwards.
			ISignature sign = SystemInstances.LanguageModelMgr.FindSignature(this.ObjectGuid, out context);
			IBuildProperty lbRes = _methodObject.MetaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
			// A missing signature is rebuilt from the meta object only when the method is excluded
			// from build; any other null falls through to the error below.
			if (sign == null && IsExcludedFromBuild(this._methodObject.MetaObject)) 
			{
				sign = CreateSignature(this._methodObject.MetaObject);
			}
			// Returning before WriteStartElement means a method without a signature leaves no
			// partial element in the output; the problem goes to the reporter instead of being
			// thrown.
			if (sign == null)
			{
				reporter.ReportError(this.ProjectHandle, ObjectGuid, Resources.ExportError_SignatureMissing);
				return;
			}
			writer.WriteStartElement("Method");
			writer.WriteAttributeString("name", this.Name);
			// The signature's own name, not this.Name, is passed to ExportInterface as the
			// interface name.
			ExportInterface(writer, this.ProjectHandle, ObjectGuid, _methodObject.Interface, sign, sign.Name, settings, reporter);

			ExportBuildProperty(writer, lbRes);
			if (settings.ExportDeclarationsAsPlainText)
				ExportInterfaceAsPlainText(writer, _methodObject.Interface);

			// bOpen reports whether ExportCustomerAddData left an element open; if it did, that
			// element is closed first so that the closing order matches the nesting before Method
			// is closed.
			bool bOpen = false;
			ExportCustomerAddData(writer, ref bOpen, this._methodObject, PLCopenXMLObjectType.Method, reporter);
			if (bOpen)
				writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
	#endregion

	#region POUMethodPLCopenXMLExportObject
	internal class POUMethodPLCopenXMLExportObject : AbstractMethodPLCopenXMLExportObject
	{
		private IPOUMethodObject _methodObject;

		internal POUMethodPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, IPOUMethodObject methodObject) : base(parent, nProjectHandle, objectGuid)
		{
			this._methodObject = methodObject;
		}

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			IPreCompileContext context;
			ISignature sign = SystemInstances.LanguageModelMgr.FindSignature(this.ObjectGuid, out context);
			IBuildProperty lbRes = _methodObject.MetaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
			// Same fallback rule as the interface variant: a signature is rebuilt only for a
			// method excluded from build, otherwise null leads to the error below.
			if (sign == null && IsExcludedFromBuild(this._methodObject.MetaObject)) 
			{
				sign = CreateSignature(this._methodObject.MetaObject);
			}
			if (sign == null)
			{
				reporter.ReportError(this.ProjectHandle, ObjectGuid, Resources.ExportError_SignatureMissing);
				return;
			}
			writer.WriteStartElement("Method");
			writer.WriteAttributeString("name", this.Name);
			ExportInterface(writer, this.ProjectHandle, ObjectGuid, _methodObject.Interface, sign, sign.Name, settings, reporter);
			// Only the POU variant writes a body. It sits between the interface and the build
			// property, so the element order matches the interface variant with the body added.
			ExportBody(writer, this.ProjectHandle, ObjectGuid, _methodObject.Implementation, reporter);

			ExportBuildProperty(writer, lbRes);
			if (settings.ExportDeclarationsAsPlainText)
				ExportInterfaceAsPlainText(writer, _methodObject.Interface);

			bool bOpen = false;
			ExportCustomerAddData(writer, ref bOpen, this._methodObject, PLCopenXMLObjectType.Method, reporter);
			if (bOpen)
				writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
	#endregion
}
