/*
 * Writes property objects as Property elements, with their get and set accessors inline. The
 * property's type is not read from the property object. Instead the signature of the parent object
 * is looked up, and the property is found in it as a variable with the same name, which supplies
 * the return type, attributes and comment. Accessors are found among the property's sub-objects by
 * checking each stub's type. The interface variant writes each accessor as a nearly empty element.
 * The POU variant looks up a signature for each accessor and writes its interface and body.
 */
using System;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal abstract class AbstractPropertyPLCopenXMLExportObject : AbstractPLCopenXMLExportObject
	{
		internal AbstractPropertyPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid) : base(parent, nProjectHandle, objectGuid)
		{
		}

		public override IPLCopenXMLExportObject[] Children
		{
			// Accessors are written inline by Export rather than exposed as children, so a
			// property is a leaf in the export tree.
			get { return null; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Property; }
		}

		public override bool RequiresParentObject
		{
			get { return true; }
		}
	}

	internal class InterfacePropertyPLCopenXMLExportObject : AbstractPropertyPLCopenXMLExportObject
	{
		private IInterfacePropertyObject _propertyObject;

		internal InterfacePropertyPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, IInterfacePropertyObject propertyObject) : base(parent, nProjectHandle, objectGuid)
		{
			_propertyObject = propertyObject;
		}

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			// The signature that describes the property belongs to the parent object, so the
			// lookup and the meta object read both use the parent GUID taken from this object's
			// stub.
			Guid parentGuid = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, this.ObjectGuid).ParentObjectGuid;
			IPreCompileContext context;
			ISignature sign = SystemInstances.LanguageModelMgr.FindSignature(parentGuid, out context);
			IMetaObject parentMO = SystemInstances.ObjectMgr.GetObjectToRead(this.ProjectHandle, parentGuid);
			IBuildProperty lbRes = parentMO.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
			// A signature is rebuilt only when the parent is excluded from build; otherwise a null
			// signature is reported below and nothing is written.
			if (sign == null && IsExcludedFromBuild(parentMO)) 
			{
				sign = CreateSignature(parentMO);
			}
			if (sign == null)
			{
				reporter.ReportError(this.ProjectHandle, this.ObjectGuid, Resources.ExportError_SignatureMissing);
				return;
			}
			// The property appears in the parent signature as a variable of the same name; an
			// unknown name reports the same missing-signature error and returns before any element
			// is opened.
			IVariable var = sign[this.Name];
			if (var == null)
			{
				reporter.ReportError(this.ProjectHandle, this.ObjectGuid, Resources.ExportError_SignatureMissing);
				return;
			}
			writer.WriteStartElement("Property");
			writer.WriteAttributeString("name", this.Name);
			// The interface element holds the return type taken from the variable's type and the
			// variable's attributes without add data. Documentation is added only when the
			// variable has a non-empty comment.
			writer.WriteStartElement("interface");
			ExportPPXDataType(writer, "returnType", var.Type, this.ProjectHandle, ObjectGuid, reporter);
			ExportAttributesNoAddData(writer, var);
			if (!string.IsNullOrEmpty(var.Comment))
			{
				ExportDocumentation(writer, var.Comment);
			}
			writer.WriteEndElement();

			// export accessor
			foreach (Guid accessor in SystemInstances.ObjectMgr.GetMetaObjectStub(this.ProjectHandle, this.ObjectGuid).SubObjectGuids)
			{
				// Each sub-object's type is checked on its stub before the object is loaded. Only
				// interface accessors are read in full and exported, in sub-object order; any
				// other sub-objects are skipped.
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(this.ProjectHandle, accessor);
				if (typeof(IInterfacePropertyAccessorObject).IsAssignableFrom(mos.ObjectType))
				{
					IInterfacePropertyAccessorObject accObj = SystemInstances.ObjectMgr.GetObjectToRead(this.ProjectHandle, mos.ObjectGuid).Object as IInterfacePropertyAccessorObject;
					this.ExportAccessor(writer, accObj, settings);
				}
			}

			IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(this.ProjectHandle, this.ObjectGuid);
			// The build property written for the Property element is read from the property's own
			// meta object, not from the parent read above.
			lbRes = metaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
			ExportBuildProperty(writer, lbRes);
			if (settings.ExportDeclarationsAsPlainText)
				ExportInterfaceAsPlainText(writer, this._propertyObject.Interface);

			// bOpen tells whether ExportCustomerAddData left an element open; if it did, that
			// element is closed before Property is closed.
			bool bOpen = false;
			ExportCustomerAddData(writer, ref bOpen, this._propertyObject, PLCopenXMLObjectType.Property, reporter);
			if (bOpen)
				writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>
		/// Interface accessors have no body, so only the build property and, when enabled, the
		/// plain-text declaration go inside the GetAccessor or SetAccessor element. Both are
		/// skipped when the accessor has no meta object, which leaves an empty element.
		/// </summary>
		private void ExportAccessor(XmlWriter writer, IInterfacePropertyAccessorObject accessorObject, IPLCopenXMLExportSettings settings)
		{
			writer.WriteStartElement(accessorObject.IsGetAccessor ? "GetAccessor" : "SetAccessor");
			if (accessorObject.MetaObject != null)
			{
				IBuildProperty lbRes = accessorObject.MetaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
				ExportBuildProperty(writer, lbRes);
				if (settings.ExportDeclarationsAsPlainText)
					ExportInterfaceAsPlainText(writer, accessorObject.Interface);
			}
			writer.WriteEndElement();
		}
	}

	internal class POUPropertyPLCopenXMLExportObject : AbstractPropertyPLCopenXMLExportObject
	{
		private IPropertyObject _propertyObject;

		internal POUPropertyPLCopenXMLExportObject (IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, IPropertyObject propertyObject) : base(parent, nProjectHandle, objectGuid)
		{
			_propertyObject = propertyObject;
		}

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			Guid parentGuid = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, this.ObjectGuid).ParentObjectGuid;
			IPreCompileContext context;
			// As in the interface variant, the signature comes from the parent object and the
			// property is found in it as a variable by name.
			ISignature sign = SystemInstances.LanguageModelMgr.FindSignature(parentGuid, out context);
			IMetaObject parentMO = SystemInstances.ObjectMgr.GetObjectToRead(this.ProjectHandle, parentGuid);
			IBuildProperty lbRes = parentMO.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
			if (sign == null && IsExcludedFromBuild(parentMO)) 
			{
				sign = CreateSignature(parentMO);
			}
			if (sign == null)
			{
				reporter.ReportError(this.ProjectHandle, this.ObjectGuid, Resources.ExportError_SignatureMissing);
				return;
			}
			// An unknown property name reports the missing-signature error and writes nothing for
			// this property.
			IVariable var = sign[this.Name];
			if (var == null)
			{
				reporter.ReportError(this.ProjectHandle, this.ObjectGuid, Resources.ExportError_SignatureMissing);
				return;
			}
			writer.WriteStartElement("Property");
			writer.WriteAttributeString("name", this.Name);
			writer.WriteStartElement("interface");
			ExportPPXDataType(writer, "returnType", var.Type, this.ProjectHandle, ObjectGuid, reporter);
			ExportAttributesNoAddData(writer, var);
			if (!string.IsNullOrEmpty(var.Comment))
			{
				ExportDocumentation(writer, var.Comment);
			}

			writer.WriteEndElement();

			// export accessor
			foreach (Guid accessorObjectGuid in SystemInstances.ObjectMgr.GetMetaObjectStub(this.ProjectHandle, this.ObjectGuid).SubObjectGuids)
			{
				// Sub-objects whose stub type is not a POU property accessor are skipped. The
				// accessor's GUID and the property name are passed on, so the accessor can look up
				// its own signature.
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(this.ProjectHandle, accessorObjectGuid);
				if (typeof(IPropertyAccessorObject).IsAssignableFrom(mos.ObjectType))
				{
					IPropertyAccessorObject accObj = SystemInstances.ObjectMgr.GetObjectToRead(this.ProjectHandle, mos.ObjectGuid).Object as IPropertyAccessorObject;
					this.ExportAccessor(writer, accObj, mos.ObjectGuid, this.Name, settings, reporter);
				}
			}
			IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(this.ProjectHandle, this.ObjectGuid);
			lbRes = metaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
			ExportBuildProperty(writer, lbRes);
			if (settings.ExportDeclarationsAsPlainText)
				ExportInterfaceAsPlainText(writer, this._propertyObject.Interface);

			bool bOpen = false;
			ExportCustomerAddData(writer, ref bOpen, this._propertyObject, PLCopenXMLObjectType.Property, reporter);
			if (bOpen)
				writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>
		/// Looks up the accessor's own signature and falls back to CreateSignature only when the
		/// accessor is excluded from build. It then writes the interface, body, build property,
		/// optional plain text and custom data. On a missing signature the error is reported
		/// against the property's GUID, not the accessor's, and only this accessor is skipped; the
		/// enclosing Property export carries on.
		/// </summary>
		private void ExportAccessor(XmlWriter writer, IPropertyAccessorObject accessorObject, Guid accessorObjectGuid, string stPropertyName, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			IPreCompileContext context;
			ISignature sign = SystemInstances.LanguageModelMgr.FindSignature(accessorObjectGuid, out context);
			// parentMO here is the accessor's own meta object, read by the accessor GUID.
			IMetaObject parentMO = SystemInstances.ObjectMgr.GetObjectToRead(this.ProjectHandle, accessorObjectGuid);
			IBuildProperty lbRes = parentMO.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
			if (sign == null && IsExcludedFromBuild(parentMO)) 
			{
				sign = CreateSignature(parentMO);
			}
			if (sign == null)
			{
				reporter.ReportError(this.ProjectHandle, this.ObjectGuid, Resources.ExportError_SignatureMissing);
				return;
			}
			writer.WriteStartElement(accessorObject.IsGetAccessor ? "GetAccessor" : "SetAccessor");
			// The property name, not the accessor's name, is given to ExportInterface.
			ExportInterface(writer, this.ProjectHandle, accessorObjectGuid, accessorObject.Interface, sign, stPropertyName, settings, reporter);
			ExportBody(writer, this.ProjectHandle, accessorObjectGuid, accessorObject.Implementation, reporter);

			ExportBuildProperty(writer, lbRes);
			if (settings.ExportDeclarationsAsPlainText)
				ExportInterfaceAsPlainText(writer, accessorObject.Interface);

			bool bOpen = false;
			// Custom data is tagged as PropertyAccessor, which keeps it apart from the custom data
			// of the property itself.
			ExportCustomerAddData(writer, ref bOpen, accessorObject, PLCopenXMLObjectType.PropertyAccessor, reporter);
			if (bOpen)
				writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
