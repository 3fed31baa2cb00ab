/*
 * Exports a customer-specific object as an Object element. The object writes its own payload
 * inside Data and, through ref parameters, hands back a name and a type GUID and factory GUID. The
 * name is then set as an attribute on Data, and the two GUIDs are written as braced strings. Child
 * objects and the build property come last, before the Object element closes.
 */
using System;
using System.Xml;
using PELTELOR.ElreVia.PLCopenXML;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal class CustomerSpecificPLCopenXMLExportObject
		: AbstractPLCopenXMLExportObject
	{

		private IPLCopenXMLExportObject[] _children;
		private ICustomPLCopenXMLObject _customObject;

		/// <summary>
		/// Children are built once here from the project handle and GUID, so Children never changes
		/// after construction.
		/// </summary>
		internal CustomerSpecificPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, ICustomPLCopenXMLObject customObject) : base(parent, nProjectHandle, objectGuid)
		{
			_children = CreateChildObjects(nProjectHandle, objectGuid);
			_customObject = customObject;
		}

		#region Overrides
		public override IPLCopenXMLExportObject[] Children
		{
			get { return _children; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.CustomerSpecific; }
		}

		public override bool RequiresParentObject
		{
			get { return _customObject.RequiresParentObject; }
		}

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			// The custom object must also implement IObject, because the cast throws otherwise.
			IBuildProperty bp = ((IObject)_customObject).MetaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;

			writer.WriteStartElement("Object");
			writer.WriteAttributeString("Name", ((IObject)_customObject).MetaObject.Name);

			writer.WriteStartElement("Data");
			Guid guidObjType = Guid.Empty;
			Guid guidObjFactory = Guid.Empty;
			string otherObjName = null;
			// All three values start empty and hold only what the custom object's Export assigns
			// to them.
			_customObject.Export(writer, reporter, ref otherObjName, ref guidObjType, ref guidObjFactory);
			writer.WriteAttributeString("Name", otherObjName);
			writer.WriteEndElement();

			writer.WriteStartElement("TypeGuid");
			// Guid.ToString() gives the hyphenated form, so curly braces are added around it.
			writer.WriteString("{" + guidObjType.ToString() + "}");
			writer.WriteEndElement();

			writer.WriteStartElement("FactoryTypeGuid");
			writer.WriteString("{" + guidObjFactory.ToString() + "}");
			writer.WriteEndElement();

			// Children are written under ChildObjects before the build property, inside the
			// still-open Object element.
			ExportChildren(writer, "ChildObjects", PLCopenXMLObjectType.CustomerSpecific, settings, reporter);
			AbstractPLCopenXMLExportObject.ExportBuildProperty(writer, bp);

			writer.WriteEndElement(); //Object

		}
		#endregion

	}
}
