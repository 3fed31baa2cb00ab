/*
 * Writes the library manager's contents as one Libraries element with a Library child per item
 * returned by GetAllLibraries. Each Library carries its name and namespace, plus extra attributes
 * for each optional item interface the item implements, and a nested Parameters list when
 * parameter values exist. Customer add data is written after the library list, inside the same
 * Libraries element.
 */
using System;
using System.Collections.Generic;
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
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.LibManObject;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.PLCopenXML
{
	#region LibrariesPLCopenXMLExportObject
	internal class LibrariesPLCopenXMLExportObject : AbstractPLCopenXMLExportObject
	{
		private ILibManObject _libManObject;
		/// <summary>
		/// Resolver id treated as the default: a placeholder whose ResolverGuid equals this value
		/// gets no ResolverGuid attribute, so only other resolvers appear in the output.
		/// </summary>
		private static readonly Guid GUID_PLACEHOLDERRESOLUTION =
			new Guid("{b303f5ce-75ff-4668-a777-7da8debb449c}");

		internal LibrariesPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, ILibManObject libManObject) : base (parent, nProjectHandle, objectGuid)
		{
			_libManObject = libManObject;
		}

		/// <summary>
		/// Libraries are written inline by Export, so there are no child export objects.
		/// </summary>
		public override IPLCopenXMLExportObject[] Children
		{
			get { return null; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Libraries; }
		}

		public override bool RequiresParentObject
		{
			get { return false; }
		}

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			writer.WriteStartElement("Libraries");

			ILibManItem[] allLibraries = _libManObject.GetAllLibraries(false);
			foreach (ILibManItem libManItem in allLibraries)
			{
				writer.WriteStartElement("Library");
				writer.WriteAttributeString("Name", libManItem.Name);
				writer.WriteAttributeString("Namespace", libManItem.Namespace);

				// These checks are independent rather than else-if, so an item implementing
				// several extended interfaces gets every matching attribute. Booleans go through
				// XmlConvert and come out as lowercase "true" or "false".
				if (libManItem is IExtendedLibManItemAttributes)
				{
					IExtendedLibManItemAttributes extAttr = (IExtendedLibManItemAttributes)libManItem;
					writer.WriteAttributeString("HideWhenReferencedAsDependency", XmlConvert.ToString(extAttr.HideWhenReferencedAsDependency));
					writer.WriteAttributeString("PublishSymbolsInContainer", XmlConvert.ToString(extAttr.PublishSymbolsInContainer));
				}
				if (libManItem is IExtendedLibManItemAttributes2)
				{
					IExtendedLibManItemAttributes2 extAttr = (IExtendedLibManItemAttributes2)libManItem;
					writer.WriteAttributeString("SystemLibrary", XmlConvert.ToString(extAttr.SystemLibrary));
				}
				if (libManItem is IExtendedLibManItemAttributes3)
				{
					IExtendedLibManItemAttributes3 extAttr = (IExtendedLibManItemAttributes3)libManItem;
					writer.WriteAttributeString("LinkAllContent", XmlConvert.ToString(extAttr.LinkAllContent));
				}
				if (libManItem is IPlaceholderLibManItem)
				{
					IPlaceholderLibManItem phItem = (IPlaceholderLibManItem)libManItem;
					writer.WriteAttributeString("DefaultResolution", phItem.DefaultResolution);
				}
				if (libManItem is IPlaceholderLibManItem2)
				{
					IPlaceholderLibManItem2 phItem = (IPlaceholderLibManItem2)libManItem;
					// For example, a placeholder resolved by the default resolver writes only
					// DefaultResolution, while one with any other resolver also writes
					// ResolverGuid in Guid.ToString() form.
					if (phItem.ResolverGuid != GUID_PLACEHOLDERRESOLUTION)
						writer.WriteAttributeString("ResolverGuid", phItem.ResolverGuid.ToString());
				}
				// Every attribute write must come before this block, because once Parameters is
				// started, any later WriteAttributeString would land on Parameters instead of
				// Library.
				if (libManItem is ILibManItem3)
				{
					ILibManItem3 item3 = (ILibManItem3)libManItem;
					// Parameters is only emitted for a non-null, non-empty dictionary, so an item
					// with zero parameter values gets no empty Parameters element.
					if (item3.GetParameterValues() != null && item3.GetParameterValues().Count > 0)
					{
						writer.WriteStartElement("Parameters");
						foreach (KeyValuePair<String, IExpression> kvp in item3.GetParameterValues())
						{
							writer.WriteStartElement("Parameter");
							writer.WriteAttributeString("Name", kvp.Key);
							// A null expression still produces a Parameter element carrying only
							// Name, so the key is kept in the output.
							if (kvp.Value != null)
								writer.WriteAttributeString("Value", kvp.Value.ToString());
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}

			{
				// The helper reports through this ref flag whether it left an enclosing element
				// open. That element must be closed here, before Libraries ends, or the nesting of
				// the XML breaks.
				bool noAddData = false;
				ExportCustomerAddData(writer, ref noAddData, _libManObject, PLCopenXMLObjectType.Libraries, reporter);
				if (noAddData)
					writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
	#endregion
}
