/*
 * Represents a configuration element, and any configurations nested in its addData, as import
 * objects whose real import is done by a device importer. The constructor walks the element once.
 * Resource children become resource import objects. A Device or ExplicitConnector data entry
 * yields an importer from a component-created factory. A configurations data entry recurses into
 * new configuration objects, numbered in document order. Import runs that importer, then rereads
 * the created object so customer addData can be applied to it, and CompareTo orders sibling
 * configurations by their number.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal class ConfigurationPLCopenXMLImportObject : AbstractPLCopenXMLImportObject, IPLCopenXMLConfigImportObject
	{
		private static IObjectFactory s_objectFactory = ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{84d12aa5-3225-473b-9df6-18af40889bdf}"));
		private string _stName;
		private int _index;
		private IPLCopenXMLImportObject[] _children;
		private IPLCopenDeviceImporter importer;
		private IDeviceManager _DeviceManager;
		/// <summary>
		/// Every new configuration starts out marked for import.
		/// </summary>
		private bool _MarkedForImport = true;

		public override bool AcceptsParentObject(IObject parentObject)
		{
			// A configuration whose addData held neither a Device nor an ExplicitConnector entry
			// has no importer, so it accepts no parent.
			return PLCopenDeviceImporter != null && PLCopenDeviceImporter.AcceptsParentObject(parentObject);
		}

		public IPLCopenDeviceImporter PLCopenDeviceImporter
		{
			get { return importer; }
			set { importer = value; }
		}

		public bool MarkedForImport
		{
			get { return _MarkedForImport; }
			set { _MarkedForImport = value; }
		}

		internal ConfigurationPLCopenXMLImportObject(IPLCopenXMLImportObject parent, int index, XmlElement rootElement)
			: base(parent, rootElement)
		{
			_index = index;
			if (!rootElement.HasAttribute("name"))
				throw new XmlSchemaException(PLCopenXML.Properties.Resources.ImportError_Configuration_NameMissing);
			_stName = rootElement.GetAttribute("name");
			LList<IPLCopenXMLImportObject> children = new LList<IPLCopenXMLImportObject>();

			//resources
			foreach (XmlNode n in rootElement.ChildNodes)
				if (n is XmlElement && n.Name == "resource")
					children.Add(new ResourcePLCopenXMLImportObject(this, (XmlElement)n));

			//configurations
			XmlElement addData = rootElement["addData"];
			if (addData != null)
			{
				foreach (XmlNode data in addData.ChildNodes)
				{
					if (data.Name == "data")
					{
						string simpleData = data.Attributes["name"].Value;
						if (simpleData == "Device")
						{
							IPLCopenDeviceImporterFactory factory = GetImporterFactory();
							foreach (XmlNode e in data.ChildNodes)
							{
								if (e.Name == "Device")
								{
									// Only the first Device child is used, because the break ends
									// the search there.
									importer = factory.CreateImporter(this, index, e);
									break;
								}
							}
							// Create default importer to handle also missings device data 
							if (importer == null)
							{
								// Passing null lets the factory build a default importer when the
								// Device entry has no Device element. The check is on the shared
								// field, so an importer already set by an earlier
								// ExplicitConnector entry is kept instead.
								importer = factory.CreateImporter(this, index, null);
							}
						}
                        else if (simpleData == "ExplicitConnector")
                        {
                            foreach (XmlNode e in data.ChildNodes)
                            {
                                if (e.Name == "ExplicitConnector")
                                {
                                    IPLCopenDeviceImporterFactory factory = GetImporterFactory();
                                    // This assigns the same field as the Device branch, so an
                                    // ExplicitConnector entry that comes after a Device entry
                                    // replaces that entry's importer.
                                    importer = factory.CreateImporter(this, index, e);

                                    break;
                                }
                            }

                        }
                        else if (simpleData == "configurations")
						{
							//recursive
							XmlElement configs = data["configurations"];
							if (configs != null)
							{
								// The index counts only element children, so comments and
								// whitespace do not shift it: the first nested configuration gets
								// 0, the next gets 1.
								int i = 0;
								foreach (XmlNode e in configs.ChildNodes)
									if (e is XmlElement)
									{
										ConfigurationPLCopenXMLImportObject c = new ConfigurationPLCopenXMLImportObject(this, i++, e as XmlElement);
										children.Add(c);
									}
							}
						}
					}
				}
			}
			_children = children.ToArray();
		}

		/// <summary>
		/// The factory is obtained through the component manager on every call and is not cached.
		/// </summary>
		private static IPLCopenDeviceImporterFactory GetImporterFactory()
		{
			Guid GUID_DEVICEIMPORTERFACTORY = new Guid("{BA96D5DF-9F29-43F3-B5BD-4C613474D548}");
			return (IPLCopenDeviceImporterFactory)ComponentManager.Singleton.CreateInstance(GUID_DEVICEIMPORTERFACTORY);
		}


		public override IPLCopenXMLImportObject[] Children
		{
			get { return _children; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Configuration; }
		}

		public override string Name
		{
			get { return _stName; }
		}

		public IDeviceManager DeviceManager
		{
			get
			{
				// The device manager is resolved from the system instances on first access, then
				// cached in the field for later calls.
				if (_DeviceManager == null)
					_DeviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
				return _DeviceManager;
			}
		}

		public override Guid Import(int nProjectHandle, Guid parentGuid, IPLCopenXMLImportReporter reporter)
		{
			if (importer != null)
			{
				// The device importer creates the project object. Its guid is then used to reread
				// that object, so the configuration's customer addData lands on the object that
				// was actually imported.
				Guid guid = importer.Import(nProjectHandle, parentGuid, reporter);
				IMetaObject meta = ObjectMgr.GetObjectToRead(nProjectHandle, guid);
				ReadCustomerAddData(RootElement["addData"], meta.Object, PLCopenXMLObjectType.Configuration, reporter);
				return guid;
			}
			// With no importer, nothing is created and Guid.Empty is returned.
			return Guid.Empty;
			
		}

		private int GetFixedIndex(XmlNode deviceNode)
		{
			if (deviceNode.Attributes != null)
			{
				foreach(XmlAttribute attr in deviceNode.Attributes)
				{
					if (attr.Name == "fixedIndex")
					{
						int i = 0;
						if (int.TryParse(attr.Value, out i))
							return i;
					}
				}
			}
			return -1; 
		}

		/// <summary>
		/// Places each sub-object guid at the position the object reports for it. For example,
		/// sub-objects A and B with child indices 1 and 0 give [B, A]. If the object does not
		/// implement IOrderedSubObjects, the array has the same length but every entry stays
		/// Guid.Empty.
		/// </summary>
		internal static Guid[] GetOrderedSubGuids(IMetaObject meta)
		{
			Guid[] unOrderdGuids = meta.SubObjectGuids;
			Guid[] orderdGuids = new Guid[unOrderdGuids.Length];
			IOrderedSubObjects orderedSubs = meta.Object as IOrderedSubObjects;
			if (orderedSubs != null)
			{
				foreach (Guid g in unOrderdGuids)
				{
					int i = orderedSubs.GetChildIndex(g);
					orderdGuids[i] = g;
				}
			}
			return orderdGuids;
		}

		private XmlNode GetDeviceNode()
		{
			if (RootElement.Name == "configuration" )
			{
				string name = RootElement.Attributes["name"] != null ? RootElement.Attributes["name"].Value : "";
				XmlElement addData = RootElement["addData"];
				if (addData != null)
				{
					foreach (XmlNode data in addData.ChildNodes)
					{
						if (data.Name == "data")
						{
							string simpleData = data.Attributes["name"].Value;
							if (simpleData == "Device")
							{
								foreach (XmlNode e in data.ChildNodes)
								{
									if (e.Name == "Device")
										return e;
								}
							}
						}
					}
				}
			}
			return null;
		}


		protected override IObjectFactory ObjectFactory
		{
			get { return s_objectFactory; }
		}

		public override int CompareTo(IPLCopenXMLImportObject other)
		{
			// Two configurations compare by their construction index, which keeps siblings in
			// document order. Any other pairing falls back to the base comparison.
			if (other is ConfigurationPLCopenXMLImportObject)
			{
				return _index.CompareTo(((ConfigurationPLCopenXMLImportObject)other)._index);
			}
			else
				return base.CompareTo(other);
		}
		
    }
}
