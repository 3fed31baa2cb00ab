/*
 * Writes data unit types as PLCopen XML. General data types become dataType elements with a
 * baseType and an optional initial value, and unions become union elements that list their
 * variables. Both look up the compiled signature the same way as other objects, and report an
 * error and write nothing when it is missing. Optional sections are gathered into one addData
 * wrapper tracked by hasAddData, and the signature comment is written as documentation after that
 * wrapper closes.
 */
using System;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Xml;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.Utilities;
using System.Collections.Generic;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
	#region DataTypePLCopenXMLExportObject
	internal class DataTypePLCopenXMLExportObject : AbstractPLCopenXMLExportObject
	{
		private PELTELOR.ElreVia.DUTObject.IDUTObject _dutObject;
		
		internal DataTypePLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, PELTELOR.ElreVia.DUTObject.IDUTObject dutObject)
			: base(parent, nProjectHandle, objectGuid)
		{
			_dutObject = dutObject;
		}

		public override IPLCopenXMLExportObject[] Children
		{
			get { return null; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Datatype; }
		}

		public override bool RequiresParentObject
		{
			get { return false; }
		}

		/// <summary>
		/// The order is baseType, optional initialValue, addData, then documentation. Inheritance
		/// and enum documentation are written here explicitly, before the shared helpers add their
		/// sections to the same wrapper.
		/// </summary>
		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			IPreCompileContext pReconCtx;
			ISignature signature = SystemInstances.LanguageModelMgr.FindSignature(ObjectGuid, out pReconCtx);

			IBuildProperty buildProp = _dutObject.MetaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;

			if (signature == null && IsExcludedFromBuild(_dutObject.MetaObject))
				signature = CreateSignature(_dutObject.MetaObject);

			if (signature == null)
			{
				reporter.ReportError(ProjectHandle, ObjectGuid, PLCopenXML.Properties.Resources.ExportError_SignatureMissing);
				return;
			}

			writer.WriteStartElement("dataType");
			writer.WriteAttributeString("name", Name);

			IExpression initExpr;
			IList<KeyValuePair<string, string>> enumTypeDocs;
			// Writes the baseType element and hands back, through out parameters, the type's
			// initial value expression and any per-enum-value documentation.
			ExportPPXDataType(writer, "baseType", ProjectHandle, ObjectGuid, signature, reporter, out initExpr, out enumTypeDocs);
			if (initExpr != null)
			{
				ExportPPXValue(writer, "initialValue", initExpr);
			}
			
			bool hasAddData = false;
			// A type with a base expression opens addData first and sets the flag, so the
			// following sections reuse that wrapper instead of opening another.
			if (signature is ISignature2 && ((ISignature2) signature).BaseExpression != null)
			{
				hasAddData = true;
				writer.WriteStartElement("addData");
				writer.WriteStartElement("data");
				writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/datatypeinheritance");
				writer.WriteAttributeString("handleUnknown", "implementation");
				writer.WriteStartElement("Inheritance");
				writer.WriteElementString("Extends", ((ISignature2) signature).BaseExpression.ToString());
				writer.WriteEndElement();
				writer.WriteEndElement();
			}

			if (enumTypeDocs != null && enumTypeDocs.Count > 0)
			{
				// Opens the wrapper only if inheritance did not already open it. This keeps
				// exactly one addData element per data type.
				if (!hasAddData)
				{
					writer.WriteStartElement("addData");
					hasAddData = true;
				}

				writer.WriteStartElement("data");
				writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/enumvaluedocumentation");
				writer.WriteAttributeString("handleUnknown", "implementation");
				writer.WriteStartElement("EnumValueDocumentation");
				// Each pair is an enum value name and its documentation text. WriteString escapes
				// the text, so markup in a comment is written as character data.
				foreach (KeyValuePair<string, string> kvp in enumTypeDocs)
				{
					writer.WriteStartElement("EnumValue");
					writer.WriteElementString("Name", kvp.Key);
					writer.WriteStartElement("Documentation");
					writer.WriteStartElement("xhtml");
					writer.WriteAttributeString("xmlns", "http://www.w3.org/1999/xhtml");
					writer.WriteString(kvp.Value);
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndElement();
			}

			// These helpers follow the same flag rule and may open addData themselves when nothing
			// above opened it.
			ExportAttributes(writer, signature, ref hasAddData);
			ExportBuildProperty(writer, buildProp, ref hasAddData);
			if (settings.ExportDeclarationsAsPlainText)
				ExportInterfaceAsPlainText(writer, _dutObject.Interface, ref hasAddData);
			ExportCustomerAddData(writer, ref hasAddData, _dutObject, PLCopenXMLObjectType.Datatype, reporter);
			// Closes the single addData wrapper if any section opened it.
			if (hasAddData)
				writer.WriteEndElement();

			if (signature is ISignature3 && !String.IsNullOrEmpty(((ISignature3) signature).Comment))
				ExportDocumentation(writer, ((ISignature3) signature).Comment);

			writer.WriteEndElement(); // dataType
		}
	}

	#endregion

	#region UnionPLCopenXMLExportObject

	internal class UnionPLCopenXMLExportObject : AbstractPLCopenXMLExportObject
	{
		private PELTELOR.ElreVia.DUTObject.IDUTObject _dutObject;

		internal UnionPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, PELTELOR.ElreVia.DUTObject.IDUTObject dutObject)
			: base(parent, nProjectHandle, objectGuid)
		{
			_dutObject = dutObject;
		}

		public override IPLCopenXMLExportObject[] Children
		{
			get { return null; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Union; }
		}

		public override bool RequiresParentObject
		{
			get { return false; }
		}

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			IPreCompileContext pReconCtx;
			ISignature signature = SystemInstances.LanguageModelMgr.FindSignature(ObjectGuid, out pReconCtx);

			IBuildProperty buildProp = _dutObject.MetaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;

			if (signature == null && IsExcludedFromBuild(_dutObject.MetaObject))
				signature = CreateSignature(_dutObject.MetaObject);

			if (signature == null)
			{
				reporter.ReportError(ProjectHandle, ObjectGuid, PLCopenXML.Properties.Resources.ExportError_SignatureMissing);
				return;
			}

			writer.WriteStartElement("union");
			writer.WriteAttributeString("name", Name);
			
			// Only declared variables whose original name contains no "__" are exported. For
			// example, "a" and "b" are kept, while "__x" and "a__b" are left out.
			LList<IVariable> varList = new LList<IVariable>();
			foreach (IVariable var in signature.All)
			{
				if (!var.OrgName.Contains("__"))
					varList.Add(var);
			}
			ExportVariables(writer, ProjectHandle, ObjectGuid, varList, reporter);
			
			bool hasAddData = false;
			// The union writes no addData of its own, so the flag starts false and the first
			// helper that writes opens the wrapper.
			ExportAttributes(writer, signature, ref hasAddData);
			ExportBuildProperty(writer, buildProp, ref hasAddData);
			if (settings.ExportDeclarationsAsPlainText)
				ExportInterfaceAsPlainText(writer, _dutObject.Interface, ref hasAddData);
			ExportCustomerAddData(writer, ref hasAddData, _dutObject, PLCopenXMLObjectType.Union, reporter);
			if (hasAddData)
				writer.WriteEndElement();

			if (signature is ISignature3 && !String.IsNullOrEmpty(((ISignature3) signature).Comment))
				ExportDocumentation(writer, ((ISignature3) signature).Comment);

			writer.WriteEndElement(); // union
		}
	}

	#endregion
}
