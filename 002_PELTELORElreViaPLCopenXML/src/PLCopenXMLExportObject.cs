/*
 * Builds export objects for POUs, interfaces and device configurations, and writes each one as
 * PLCopen XML. POU and interface exports first locate the compiled signature, or build one for
 * objects excluded from build. When no signature is found, they report an error and write nothing.
 * Optional trailing sections share a hasAddData flag passed by reference, so a single addData
 * wrapper is opened by whichever section writes first and closed once at the end. Configurations
 * collect their sub-objects as children and export nested configurations inside an addData entry
 * after the device data.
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
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;
using System.Diagnostics;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
	#region POUPLCopenXMLExportObject
	internal class POUPLCopenXMLExportObject : AbstractPLCopenXMLExportObject
	{
		private IPLCopenXMLExportObject[] _children;
		private IPOUObject _pouObject;

		internal POUPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, IPOUObject pouObject)
			: base(parent, nProjectHandle, objectGuid)
		{
			_children = CreateChildObjects(nProjectHandle, objectGuid);
			_pouObject = pouObject;
		}

		public override IPLCopenXMLExportObject[] Children
		{
			get { return _children; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Pou; }
		}

		public override bool RequiresParentObject
		{
			get { return false; }
		}

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			IPreCompileContext pReconCtx;
			// The compiled signature supplies the POU kind, name and interface details. It is null
			// when the object has not been compiled.
			ISignature signature = SystemInstances.LanguageModelMgr.FindSignature(ObjectGuid, out pReconCtx);

			IBuildProperty buildProp = _pouObject.MetaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;

			// Objects excluded from build have no compiled signature, so one is built from the
			// meta object instead. That lets them still be exported.
			if (signature == null && IsExcludedFromBuild(_pouObject.MetaObject))
				signature = CreateSignature(_pouObject.MetaObject);

			if (signature == null)
			{
				// Returning before WriteStartElement keeps the XML well formed: a missing
				// signature produces a reported error and no pou element.
				reporter.ReportError(ProjectHandle, ObjectGuid, PLCopenXML.Properties.Resources.ExportError_SignatureMissing);
				return;
			}

			writer.WriteStartElement("pou");
			writer.WriteAttributeString("name", Name);

			// Only program, function block and function are mapped. Any other POU type leaves the
			// pou element without a pouType attribute.
			switch(signature.POUType)
			{
				case Operator.Program:
					writer.WriteAttributeString("pouType", "program");
					break;
				case Operator.FunctionBlock:
					writer.WriteAttributeString("pouType", "functionBlock");
					break;
				case Operator.Function:
					writer.WriteAttributeString("pouType", "function");
					break;
			}

			// 1. Interface
			ExportInterface(	writer, ProjectHandle, ObjectGuid, 
									_pouObject.Interface, signature, signature.Name,														
									settings, reporter
							   );

			// 2. Actions
			ExportChildren(writer, "actions", PLCopenXMLObjectType.Action, settings, reporter);

			// 3. Transitions
			ExportChildren(writer, "transitions", PLCopenXMLObjectType.Transition, settings, reporter);

			// 4. Implementation
			if(_pouObject.Implementation != null)
				ExportBody(writer, ProjectHandle, ObjectGuid, _pouObject.Implementation, reporter);


			// Shared by steps 5 to 9. A section that writes data while the flag is false opens the
			// addData wrapper and sets the flag, and later sections append to the same wrapper.
			// For example, a POU with methods but no properties opens addData in step 5, and step
			// 6 adds nothing.
			bool hasAddData = false;

			// 5. Methods
			ExportChildrenEx(writer, "http://www.3s-software.com/plcopenxml/method", PLCopenXMLObjectType.Method, settings, reporter, ref hasAddData);
			
			// 6. Properties
			ExportChildrenEx(writer, "http://www.3s-software.com/plcopenxml/property", PLCopenXMLObjectType.Property, settings, reporter, ref hasAddData);
			
			// 7. BuildProperty, 8. Declarationstext, 9. Customer add/data
			ExportBuildProperty(writer, buildProp, ref hasAddData);
			// Plain-text declarations are written only when the export settings request them.
			if (settings.ExportDeclarationsAsPlainText)
				ExportInterfaceAsPlainText(writer, _pouObject.Interface, ref hasAddData);
			ExportCustomerAddData(writer, ref hasAddData, _pouObject, PLCopenXMLObjectType.Pou, reporter);
			// Closes the addData wrapper opened by whichever section wrote first. When no section
			// wrote anything, there is nothing to close.
			if (hasAddData)
				writer.WriteEndElement();
			writer.WriteEndElement(); // pou
		}
	}
	#endregion


	#region InterfacePLCopenXMLExportObject
	internal class InterfacePLCopenXMLExportObject : AbstractPLCopenXMLExportObject
	{
		private IPLCopenXMLExportObject[] _children;
		private IInterfaceObject _interfaceObject;

		internal InterfacePLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, IInterfaceObject interfaceObject)
			: base(parent, nProjectHandle, objectGuid)
		{
			_children = CreateChildObjects(nProjectHandle, objectGuid);
			_interfaceObject = interfaceObject;
		}

		public override IPLCopenXMLExportObject[] Children
		{
			get { return _children; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Interface; }
		}

		public override bool RequiresParentObject
		{
			get { return false; }
		}

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			IPreCompileContext pReconCtx;
			ISignature signature = SystemInstances.LanguageModelMgr.FindSignature(ObjectGuid, out pReconCtx);

			IBuildProperty buildProp = _interfaceObject.MetaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;

			// Same fallback as for POUs: an interface excluded from build gets a signature built
			// from its meta object.
			if (signature == null && IsExcludedFromBuild(_interfaceObject.MetaObject))
				signature = CreateSignature(_interfaceObject.MetaObject);

			if (signature == null)
			{
				reporter.ReportError(ProjectHandle, ObjectGuid, PLCopenXML.Properties.Resources.ExportError_SignatureMissing);
				return;
			}


			writer.WriteStartElement("Interface");
			writer.WriteAttributeString("name", Name);

			// 1. Methods
			ExportChildren(writer, "Methods", PLCopenXMLObjectType.Method, settings, reporter);
			
			// 2. Properties
			ExportChildren(writer, "Properties", PLCopenXMLObjectType.Property, settings, reporter);

			// Interfaces with a base expression get an Inheritance/Extends element, which holds
			// the expression's text form.
			if (signature is ISignature2 && ((ISignature2) signature).BaseExpression != null)
			{
				writer.WriteStartElement("Inheritance");
				writer.WriteElementString("Extends", ((ISignature2) signature).BaseExpression.ToString());
				writer.WriteEndElement();
			}

			// 3. Attributes, 4. BuildProperty, 5. Declarationstext
			ExportAttributesNoAddData(writer, signature);
			ExportBuildProperty(writer, buildProp);
			if (settings.ExportDeclarationsAsPlainText)
				ExportInterfaceAsPlainText(writer, _interfaceObject.Interface);

			// Documentation is written only for a non-empty signature comment. It comes before the
			// customer addData here, whereas data types write it after addData.
			if (signature is ISignature3 && !String.IsNullOrEmpty(((ISignature3)signature).Comment))
				ExportDocumentation(writer, ((ISignature3)signature).Comment);

			bool hasAddData = false;
			ExportCustomerAddData(writer, ref hasAddData, _interfaceObject, PLCopenXMLObjectType.Interface, reporter);
			if (hasAddData)
				writer.WriteEndElement();

			writer.WriteEndElement(); // Interface
		}
	}

	#endregion

	#region ConfigurationPLCopenXMLExportObject

	/// <summary>
	/// Exports a device, or an explicit connector, as a configuration element. Its sub-objects
	/// become children, and nested configurations are written inside the device's addData.
	/// </summary>
	internal class ConfigurationPLCopenXMLExportObject : AbstractPLCopenXMLExportObject
	{
		private IPLCopenXMLExportObject[] _children;
		private IDeviceObject _deviceObject;
		/// <summary>
		/// Exactly one of _deviceObject and _econ is set, depending on which constructor was used.
		/// Export branches on that.
		/// </summary>
		private IExplicitConnector _econ;

		internal ConfigurationPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, IDeviceObject deviceObject)
			: base(parent, nProjectHandle, objectGuid)
		{
			_deviceObject = deviceObject;
			// Children are gathered when the object is constructed, so the child list reflects the
			// sub-objects present at that moment.
			_children = GetChildren(nProjectHandle, objectGuid);
		}

		internal ConfigurationPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, IExplicitConnector econ)
			: base(parent, nProjectHandle, objectGuid)
		{
			_econ = econ;
			_children = GetChildren(nProjectHandle, objectGuid);
		}

		/// <summary>
		/// Collects the export objects for this configuration's sub-objects in a stable order.
		/// Sub-objects of a PLC logic child are added as direct children too. The result is null,
		/// not an empty array, when no sub-object yields an export object.
		/// </summary>
		private IPLCopenXMLExportObject[] GetChildren(int nProjectHandle, Guid objectGuid)
		{
			LList<IPLCopenXMLExportObject> lstChildren = null;
			IMetaObjectStub mosDeviceConfig = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);

			LList<IMetaObjectStub> lstSubObjects = new LList<IMetaObjectStub>();
			foreach (Guid guidChild in mosDeviceConfig.SubObjectGuids)
			{
				IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(mosDeviceConfig.ProjectHandle, guidChild);
				lstSubObjects.Add(mosChild);
			}

			// Sorting
			lstSubObjects.Sort(delegate(IMetaObjectStub mos1, IMetaObjectStub mos2)
			{
				// Direct device objects (Device.Port_XY) sorted by Index 
				int nMos1Index = typeof(IOrderedSubObjects).IsAssignableFrom(mos1.ObjectType) ? mos1.Index : -1;
				// Sub-objects whose type implements IOrderedSubObjects use their Index, and all
				// others get -1. For example, with "App", "GVL", a device at Index 2 and a device
				// at Index 0, the order is App, GVL, the Index 0 device, then the Index 2 device.
				int nMos2Index = typeof(IOrderedSubObjects).IsAssignableFrom(mos2.ObjectType) ? mos2.Index : -1;

				// Not both are device objects => sort by name
				if (nMos1Index < 0 && nMos2Index < 0)
					return mos1.Name.CompareTo(mos2.Name);

				// Both are device objects => sort by index
				if (nMos1Index >= 0 && nMos2Index >= 0)
					return nMos1Index - nMos2Index;

				// Only one is a device object => others before device objects
				if (nMos1Index >= 0)
					return 1;

				// mos1 is not an ordered object but mos2 is, so mos1 sorts first.
				return -1;
			});

			foreach (IMetaObjectStub mosChild in lstSubObjects)
			{
				Guid guidChild = mosChild.ObjectGuid;

				// A null result from CreateObject means there is no export object for that
				// sub-object, and it is skipped.
				IPLCopenXMLExportObject exportObject = CreateObject(this, mosDeviceConfig.ProjectHandle, guidChild);
				if (exportObject != null)
				{
					if (lstChildren == null)
						lstChildren = new LList<IPLCopenXMLExportObject>();

					lstChildren.Add(exportObject);
				}

				// The PLC logic node itself is handled above, and its sub-objects are also added
				// to this configuration's flat child list, without a nested level.
				if (typeof(IPlcLogicObject).IsAssignableFrom(mosChild.ObjectType))
				{
					foreach (Guid guidSubChild in mosChild.SubObjectGuids)
					{
						IPLCopenXMLExportObject exportObjectSub = AbstractPLCopenXMLExportObject.CreateObject(this, mosDeviceConfig.ProjectHandle, guidSubChild);
						if (exportObjectSub != null)
						{
							if (lstChildren == null)
								lstChildren = new LList<IPLCopenXMLExportObject>();

							lstChildren.Add(exportObjectSub);
						}
					}
				}
			}

			if (lstChildren == null)
				return null;

			return lstChildren.ToArray();
		}

		public override IPLCopenXMLExportObject[] Children
		{
			get { return _children; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Configuration; }
		}

		public override bool RequiresParentObject
		{
			get { return false; }
		}

		/// <summary>
		/// Writes non-configuration children first, then one addData holding the device or
		/// connector data and the nested configurations, then customer data. Only children marked
		/// for export are written.
		/// </summary>
		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			writer.WriteStartElement("configuration");
			writer.WriteAttributeString("name", Name);



			if (_children != null)
			{
				// Export all child objects first, but not configurations
				foreach (AbstractPLCopenXMLExportObject child in _children)
				{
					if (child.Type != PLCopenXMLObjectType.Configuration)
					{
						if (child.MarkedForExport)
							child.Export(writer, settings, reporter);
					}
				}
			}

			// Starts as true because the addData element is opened unconditionally just below, so
			// the closing WriteEndElement after the customer data always runs unless the helper
			// clears the flag.
			bool hasAddData = true;

			#region Add/Data header

			writer.WriteStartElement("addData");
			writer.WriteStartElement("data");

			if (_deviceObject != null)
			{
				// A device with no installed description aborts the export with an exception. The
				// one exception is a slot device with no device in it, which is allowed through.
				if (!CheckDevdescInstalled(_deviceObject.DeviceIdentification))
				{
					bool ignore = false;
					if (_deviceObject is ISlotDeviceObject)
					{
						ISlotDeviceObject slot = _deviceObject as ISlotDeviceObject;
						ignore = slot.GetDeviceObject() == null;
					}

					if(!ignore)
						throw new Exception("No devdesc installed for '" + _deviceObject.MetaObject.Name + "'");
				}

				// A non-empty dtmProgID attribute only produces a warning, and the device is still
				// exported.
				if (_deviceObject.Attributes["dtmProgID"] != null && _deviceObject.Attributes["dtmProgID"] != string.Empty)
				{
					string warning = string.Format(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ExportWarning_DtmsNotSupported, _deviceObject.MetaObject.Name);
					reporter.ReportWarning(_deviceObject.MetaObject.ProjectHandle, _deviceObject.MetaObject.ObjectGuid, warning);
				}

				writer.WriteAttributeString("name", "Device");
				writer.WriteAttributeString("handleUnknown", "discard");

				// hard coded component guid implementing IDeviceExporterFactory
				Guid deviceExporterFactoryGUID = new Guid("{034EF58E-3556-48c3-A4FF-38B0B25125C0}");
				// The device exporter comes from the component manager using a fixed component id.
				// The "PLCopen" exporter writes the device contents into the currently open data
				// element.
				IDeviceExporterFactory factory = (IDeviceExporterFactory)Core.Components.ComponentManager.Singleton.CreateInstance(deviceExporterFactoryGUID);
				Debug.Assert(factory != null);
				IDeviceExporter exporter = factory.CreateExporter("PLCopen");
				exporter.Export(writer, _deviceObject);
			}
			else if(_econ != null)
			{
				writer.WriteAttributeString("name", "ExplicitConnector");
				writer.WriteAttributeString("handleUnknown", "discard");
				writer.WriteStartElement("ExplicitConnector");
				writer.WriteAttributeString("connectorID", _econ.ConnectorId.ToString());
				writer.WriteEndElement();
			}

			writer.WriteEndElement(); // data

			#endregion

			#region child configurations

			// Nested configurations are exported recursively inside their own data entry. For each
			// marked child, this writes a full configuration element within the configurations
			// element.
			if (_children != null)
			{
				writer.WriteStartElement("data");
				writer.WriteAttributeString("name", "configurations");
				writer.WriteAttributeString("handleUnknown", "discard");

				writer.WriteStartElement("configurations");
				foreach (AbstractPLCopenXMLExportObject child in _children)
				{
					if (child.Type == PLCopenXMLObjectType.Configuration)
					{
						if (child.MarkedForExport)
							child.Export(writer, settings, reporter);
					}
				}
				writer.WriteEndElement(); // configurations

				writer.WriteEndElement();
			}

			#endregion

			ExportCustomerAddData(writer, ref hasAddData, _deviceObject, PLCopenXMLObjectType.Configuration, reporter);
			if (hasAddData)
				writer.WriteEndElement();
			writer.WriteEndElement(); // configuration
		}

		/// <summary>
		/// Returns false both when no description is found and when the device repository instance
		/// is unavailable.
		/// </summary>
		private bool CheckDevdescInstalled(IDeviceIdentification deviceID)
		{
			IDeviceDescription deviceDescription = null;
			IDeviceRepository deviceRepository = (IDeviceRepository)Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
			if (deviceRepository != null)
			{
				IRepositorySource source;
				deviceDescription = deviceRepository.GetDevice(deviceID, out source);
			}

			return deviceDescription != null;
		}

		/// <summary>
		/// Orders configurations by their meta object Index. For example, Index 3 compared with
		/// Index 1 gives 2, so this configuration sorts after the other one.
		/// </summary>
		internal int CompareTo(ConfigurationPLCopenXMLExportObject config)
		{
			IMetaObjectStub mos1 = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, ObjectGuid);
			IMetaObjectStub mos2 = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, config.ObjectGuid);

			return mos1.Index - mos2.Index;
		}
	}


	#endregion
}
