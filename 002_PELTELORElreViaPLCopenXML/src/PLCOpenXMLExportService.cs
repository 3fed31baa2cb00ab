/*
 * Writes a chosen set of project objects to a stream as a PLCopen XML document in the tc6_0200
 * namespace. Export checks its arguments and raises an exporting event for each object. It then
 * flattens the object trees into a set and picks the root objects. Next it writes the file header,
 * content header, types and instances. After those it writes one shared addData element, which
 * receives global variable lists, interfaces, applications, unions, libraries, custom objects,
 * data from plug-in providers and, if requested, the folder structure. A ref flag passed through
 * those writers makes sure addData is opened at most once and closed only if it was opened;
 * exported events fire once the writer has been flushed.
 */
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VarDeclObject;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;

namespace PELTELOR.ElreVia.PLCopenXML
{
	/// <summary>
	/// Export service that turns AbstractPLCopenXMLExportObject trees into PLCopen XML; the only
	/// IPLCopenXMLExportObject implementation it accepts is AbstractPLCopenXMLExportObject.
	/// </summary>
	[TypeGuid("{6ACC2EB0-195F-4884-B197-68AD1D6FB791}")]
	public class PLCopenXMLExportService : IPLCopenXMLExportService3
	{
		#region Constants

		/// <summary>
		/// Property GUID used to read a folder's documentation text when the folder structure is
		/// written.
		/// </summary>
		private static readonly Guid GUID_DOCUMENTATIONPROPERTY = new Guid("{613C3058-08E8-47fc-A572-4B88D0C9FFC8}");
		/// <summary>
		/// GUID of the project information object that ExportContentHeader reads name, version,
		/// company, author and description from.
		/// </summary>
		private static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");

		/// <summary>
		/// Key in the project information values that holds all library categories as an
		/// ILibraryCategory array.
		/// </summary>
		private static readonly string PROPERTY_LIBRARYCATEGORIES = "LibraryCategories";
		/// <summary>
		/// Key that holds the selected category ids as a Guid array; it is resolved against the
		/// array under the key above.
		/// </summary>
		private static readonly string PROPERTY_LIBRARYCATEGORYIDS = "LibraryCategoryIds";

		#endregion

		#region IPLCopenXMLExportService members

		/// <summary>
		/// The export object gets a null parent, so the new object is top level.
		/// </summary>
		public IPLCopenXMLExportObject CreateExportObject(int nProjectHandle, Guid objectGuid)
		{
			return AbstractPLCopenXMLExportObject.CreateObject(null, nProjectHandle, objectGuid);
		}

		/// <summary>
		/// Same as the overload below, with the folder structure export turned off.
		/// </summary>
		public void Export(int nProjectHandle, IEnumerable<IPLCopenXMLExportObject> objects, Stream stream, IPLCopenXMLExportReporter reporter)
		{
			Export(nProjectHandle, objects, stream, false, reporter);
		}

		/// <summary>
		/// Builds default settings with plain-text declarations off and forwards to the
		/// settings-based overload, which does all the work.
		/// </summary>
		public void Export(int nProjectHandle, IEnumerable<IPLCopenXMLExportObject> objects, Stream stream, bool bExportFolderStructure, IPLCopenXMLExportReporter reporter)
		{
			var exportSettings = CreateExportSettings();
			exportSettings.ExportDeclarationsAsPlainText = false;
			exportSettings.ExportFolderStructure = bExportFolderStructure;
			Export(nProjectHandle, objects, stream, exportSettings, reporter);
		}

		/// <summary>
		/// Static and shared by every instance; the static constructor fills it once and nothing
		/// else in this class adds to it.
		/// </summary>
		private static LList<IPLCopenXMLAddDataProvider> _addDataProviders = new LList<IPLCopenXMLAddDataProvider>();

		/// <summary>
		/// Creates one instance of each plug-in type that implements IPLCopenXMLAddDataProvider. A
		/// type whose construction throws is skipped without a report, so one broken plug-in does
		/// not stop the service from loading.
		/// </summary>
		static PLCopenXMLExportService()
		{
			foreach (var i in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IPLCopenXMLAddDataProvider).FullName, null))
			{
				try
				{
					IPLCopenXMLAddDataProvider dp = (IPLCopenXMLAddDataProvider)ComponentManager.Singleton.CreateInstance(i);
					_addDataProviders.Add(dp);
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// Providers loaded by the static constructor; Export asks them for project-level data and
		/// ExportContentHeader asks them for content-header data.
		/// </summary>
		public static IPLCopenXMLAddDataProvider[] AddDataProviders
		{
			get
			{
				return _addDataProviders.ToArray();
			}
		}
		#endregion

		#region IPLCopenXMLExportService2 members
		public IPLCopenXMLExportSettings CreateExportSettings()
		{
			return new ExportSettings();
		}

		public void Export(int projectHandle, IEnumerable<IPLCopenXMLExportObject> objects, Stream stream, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			// Every argument is checked before any event is raised or any byte is written, so a
			// rejected call leaves the stream untouched.
			if (objects == null)
				throw new ArgumentNullException("objects");
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (reporter == null)
				throw new ArgumentNullException("reporter");
			if (settings == null)
				throw new ArgumentNullException("exportSettings");

			// A handler can abort the export here by setting an exception, which is thrown before
			// the XML writer is created.
			RaiseExportingEvent(objects);

			// Used as a set: values are always null, so an object reached twice, directly or as a
			// child, appears only once.
			var objectDict = new LDictionary<AbstractPLCopenXMLExportObject, object>();
			CollectObjects(objects, objectDict);
			var rootObjects = FindRootObjects(objectDict);

			// The writer is flushed but never closed, so the caller keeps ownership of the stream
			// and it stays open.
			var xmlWriter = new XmlTextWriter(stream, Encoding.UTF8);
			xmlWriter.Formatting = Formatting.Indented;

			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement("project");
			// Writing xmlns as a plain attribute makes the PLCopen namespace the default namespace
			// for the whole document.
			xmlWriter.WriteAttributeString("xmlns", "http://www.plcopen.org/xml/tc6_0200");

			// The elements come out in the order of these calls; the lazily opened addData
			// sections follow types and instances.
			ExportFileHeader(xmlWriter);
			ExportContentHeader(xmlWriter, projectHandle, reporter);
			ExportTypes(xmlWriter, rootObjects, settings, reporter);
			ExportInstances(xmlWriter, rootObjects, settings, reporter);

			// True once some writer below has opened the project-level addData element, so later
			// writers only add data children to it.
			var bAddDataWritten = false;

			ExportGlobalVars(xmlWriter, rootObjects, settings, reporter, ref bAddDataWritten);
			ExportInterfaces(xmlWriter, rootObjects, settings, reporter, ref bAddDataWritten);
			ExportApplications(xmlWriter, rootObjects, settings, reporter, ref bAddDataWritten);
			ExportUnions(xmlWriter, rootObjects, settings, reporter, ref bAddDataWritten);
			ExportLibraries(xmlWriter, rootObjects, settings, reporter, ref bAddDataWritten);
			ExportCustomObjects(xmlWriter, rootObjects, settings, reporter, ref bAddDataWritten);

			// Data from providers goes into the same addData element; WriteDataElements receives
			// the flag so it can open the element if nothing has opened it yet.
			var datas = new List<IData>();
			foreach(IPLCopenXMLAddDataProvider dp in PLCopenXMLExportService.AddDataProviders)
			{
				var xd = dp.GetAddDataProject(projectHandle, reporter);
				if(xd != null)
				{
					datas.AddRange(xd);
				}
			}
			AbstractPLCopenXMLExportObject.WriteDataElements(xmlWriter, datas.ToArray(), ref bAddDataWritten);

			// The folder structure is written last, after every object section, and it is given
			// the full flattened set so it can check which nested objects are marked.
			if(settings.ExportFolderStructure)
			{
				ExportFolderStructure(xmlWriter, projectHandle, rootObjects, objectDict.Keys, reporter, ref bAddDataWritten);
			}

			// If no section had anything to write, no addData element exists and there is nothing
			// to close.
			if(bAddDataWritten)
			{
				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
			xmlWriter.Flush();

			// This runs only if nothing above threw, so an export that fails midway raises no
			// exported events.
			RaiseExportedEvent(objects);
		}
		#endregion

		/// <summary>
		/// If the object manager lacks IObjectManager11, no events are raised and the export goes
		/// on. Only the objects passed in get an event, not the children that CollectObjects adds.
		/// </summary>
		private void RaiseExportingEvent(IEnumerable<IPLCopenXMLExportObject> objects)
		{
			var objectManager = SystemInstances.ObjectMgr as IObjectManager11;
			if(objectManager == null)
			{
				return;
			}

			ObjectCancelEventArgs ea;
			foreach(var exportObject in objects)
			{
				ea = new ObjectCancelEventArgs(exportObject.ProjectHandle, exportObject.ObjectGuid, -1);
				objectManager.RaiseObjectExporting(this, ea);
				if(ea.Exception != null)
				{
					// Throwing here ends the loop, so objects after the one that raised it get no
					// exporting event.
					throw ea.Exception;
				}
			}
		}

		/// <summary>
		/// Same walk as RaiseExportingEvent, but the event cannot cancel, and any exception a
		/// handler stores is ignored.
		/// </summary>
		private void RaiseExportedEvent(IEnumerable<IPLCopenXMLExportObject> objects)
		{
			var objectManager = SystemInstances.ObjectMgr as IObjectManager11;
			if(objectManager == null)
			{
				return;
			}

			ObjectEventArgs ea;
			foreach(var exportObject in objects)
			{
				ea = new ObjectEventArgs(exportObject.ProjectHandle, exportObject.ObjectGuid, -1);
				objectManager.RaiseObjectExported(this, ea);
			}
		}

		/// <summary>
		/// Walks each object and its Children depth first, adding every node whether or not it is
		/// marked for export. A null sequence, such as a leaf's Children, ends that branch.
		/// </summary>
		private static void CollectObjects(IEnumerable<IPLCopenXMLExportObject> objects, IDictionary<AbstractPLCopenXMLExportObject, object> objectDict)
		{
			if(objects != null)
			{
				foreach(var o in objects)
				{
					if(!(o is AbstractPLCopenXMLExportObject))
					{
						// The later steps depend on members of the abstract base class, so any
						// other implementation of the interface is rejected.
						throw new ArgumentException("Unknown IPLCopenXMLExportObject implementation");
					}

					objectDict[(AbstractPLCopenXMLExportObject)o] = null;
					CollectObjects(o.Children, objectDict); // insert sub-objects 
				}
			}
		}

		/// <summary>
		/// A marked object is a root when it has no parent or its parent is not marked. Example: A
		/// is marked and its child B is marked, so only A is a root. If A is unmarked, B becomes a
		/// root. Unmarked objects are never roots.
		/// </summary>
		private static IEnumerable<AbstractPLCopenXMLExportObject> FindRootObjects(IDictionary<AbstractPLCopenXMLExportObject, object> objectDict)
		{
			var rootObjects = new LList<AbstractPLCopenXMLExportObject>();

			foreach(var o in objectDict.Keys)
			{
				if(o.MarkedForExport)
				{
					// If no parent was specified
					// or the parent was not specified to be exported.
					if(o.Parent == null ||
						!o.Parent.MarkedForExport)
						rootObjects.Add(o);
				}
			}

			return rootObjects;
		}

		/// <summary>
		/// Company and product names keep the built-in defaults when the engine is not IEngine3 or
		/// the OEM lookup throws. The active profile name fills productVersion.
		/// </summary>
		private static void ExportFileHeader(XmlWriter writer)
		{
			string os = "Example Automation GmbH";
			string product = "ElreVia";
			if(SystemInstances.Engine is IEngine3)
			{
				try
				{
					os = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetStringValue(null, "Company");
					product = ((IEngine3)SystemInstances.Engine).OEMCustomization.ProductName;
				}
				catch
				{}
			}
			var profileName = ComponentManager.Singleton.ActiveProfileName;
			var creationDateTime = DateTime.Now;

			writer.WriteStartElement("fileHeader");
			writer.WriteAttributeString("companyName", os);
			writer.WriteAttributeString("productName", product);
			writer.WriteAttributeString("productVersion", profileName);
			// Local time in Unspecified mode is written without a UTC offset.
			writer.WriteAttributeString("creationDateTime", XmlConvert.ToString(creationDateTime, XmlDateTimeSerializationMode.Unspecified));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Builds the contentHeader element. Optional attributes are omitted when empty, and the
		/// element ends with its own addData block.
		/// </summary>
		private static void ExportContentHeader(XmlWriter writer, int nProjectHandle, IPLCopenXMLExportReporter reporter)
		{
			// The project name starts as the file name of the project path and is replaced by the
			// Title value when that value is a string.
			string projectName = Path.GetFileName(SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle).Path);
			string versionString = string.Empty;
			string organization = string.Empty;
			string author = string.Empty;
			string description = string.Empty;

			var propDict = new LDictionary<string, object>();

			// Any failure while reading project information is swallowed, and the empty defaults
			// and the file-name title stay in place.
			try
			{
				// first examine ProjectInformation object
				if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, GUID_PROJECTINFOOBJECT))
				{
					// check for ProjectInformation object
					var metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, GUID_PROJECTINFOOBJECT);
					var projectInfo = metaObject.Object as IProjectInfoObject;
					if(projectInfo != null)
					{
						var version = projectInfo.GetValue("Version") as IVersion;
						if(version != null)
							versionString = version.ToString();

						organization = projectInfo.GetValue("Company") as string;
						author = projectInfo.GetValue("Author") as string;
						description = projectInfo.GetValue("Description") as string;
											
						// use title if it is specified
						if (projectInfo.GetValue("Title") is string)
							projectName = projectInfo.GetValue("Title") as string;
					}

					// Every key of the project information is copied so the addData block below
					// can write all values, not only the ones used as attributes.
					foreach (string key in projectInfo.Keys)
					{
						propDict[key] = projectInfo.GetValue(key);
					}
				}
			}
			catch
			{
			}

			DateTime modificationDateTime = DateTime.Now;
			try
			{
				// Falls back to the current time when the project file's last write time cannot be
				// read.
				modificationDateTime = File.GetLastWriteTime(SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle).Path);
			}
			catch
			{
			}

			writer.WriteStartElement("contentHeader");
			writer.WriteAttributeString("name", projectName);

			if (!string.IsNullOrEmpty(versionString))
					writer.WriteAttributeString("version", versionString);

			writer.WriteAttributeString("modificationDateTime", XmlConvert.ToString(modificationDateTime, XmlDateTimeSerializationMode.Unspecified));
			if (!string.IsNullOrEmpty(organization))
				writer.WriteAttributeString("organization", organization);
			if (!string.IsNullOrEmpty(author))
				writer.WriteAttributeString("author", author);

			if (!string.IsNullOrEmpty(description))
					writer.WriteElementString("Comment", description);

			// mandatory
			ExportCoordinateInfo(writer);

			// This method opens its own addData below without checking the flag, so the flag
			// starts true. WriteDataElements then adds to that element instead of opening another,
			// and the close further down always runs. The flag is separate from the one in Export.
			bool bAddDataWritten = true; // see below

			// ElreVia extension
			writer.WriteStartElement("addData");
			writer.WriteStartElement("data");
			writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/projectinformation");
			writer.WriteAttributeString("handleUnknown", "implementation");
			writer.WriteStartElement("ProjectInformation");

					// Each value's runtime type picks the type attribute: string, boolean, number
					// (int only), date, version, or unknown. An unknown value is written as an
					// empty property element.
					foreach (KeyValuePair<string, object> kv in propDict)
					{
						writer.WriteStartElement("property");
						writer.WriteAttributeString("name", kv.Key);
						if (kv.Value is string)
						{
							writer.WriteAttributeString("type", "string");
							writer.WriteValue((string)kv.Value);
						}
						else if (kv.Value is bool)
						{
							writer.WriteAttributeString("type", "boolean");
							writer.WriteValue((bool)kv.Value);
						}
						else if (kv.Value is int)
						{
							writer.WriteAttributeString("type", "number");
							writer.WriteValue((int)kv.Value);
						}
						else if (kv.Value is DateTime)
						{
							writer.WriteAttributeString("type", "date");
							writer.WriteValue((DateTime)kv.Value);
						}
						else if (kv.Value is IVersion)
						{
							writer.WriteAttributeString("type", "version");
							writer.WriteValue(kv.Value.ToString());
						}
						else
						{
							writer.WriteAttributeString("type", "unknown");
						}
						writer.WriteEndElement();
					}

				// handling for library categories
				if (propDict.ContainsKey(PROPERTY_LIBRARYCATEGORIES) && propDict.ContainsKey(PROPERTY_LIBRARYCATEGORYIDS))
				{
					var allCategories = propDict[PROPERTY_LIBRARYCATEGORIES] as ILibraryCategory[];
					var selectedCategories = propDict[PROPERTY_LIBRARYCATEGORYIDS] as Guid[];

					if (allCategories != null && selectedCategories != null)
					{
						writer.WriteStartElement("property");
						writer.WriteAttributeString("name", "library-category-list");
						writer.WriteAttributeString("type", "library-category-list");
						writer.WriteValue(GetLibraryCategoriesString(allCategories, selectedCategories));
						writer.WriteEndElement(); // property
					}
				}

			writer.WriteEndElement(); // ProjectInformation
			writer.WriteEndElement(); // data
			{
				// Content-header data from providers goes inside the same addData element, after
				// ProjectInformation.
				var datas = new List<IData>();
				foreach (IPLCopenXMLAddDataProvider dp in PLCopenXMLExportService.AddDataProviders)
				{
					var xd = dp.GetAddDataContentHeader(nProjectHandle, reporter);
					if (xd != null)
					{
						datas.AddRange(xd);
					}
				}
				AbstractPLCopenXMLExportObject.WriteDataElements(writer, datas.ToArray(), ref bAddDataWritten);
			}
			if (bAddDataWritten)
			{
				writer.WriteEndElement(); // addData
			}

			writer.WriteEndElement(); // contentHeader
		}

		/// <summary>
		/// Builds one display path per selected id and joins them with "; ". Example: ids X and Y,
		/// where X is "Axis" under parent "Motion" and Y is "IO" with no parent, give "Motion|Axis;
		/// IO". If allCategories repeats an Id, the last entry wins.
		/// </summary>
		private static string GetLibraryCategoriesString(ILibraryCategory[] allCategories, Guid[] selectedCategories)
		{
			Debug.Assert(allCategories != null);
			Debug.Assert(selectedCategories != null);

			IDictionary<Guid, ILibraryCategory> categoryDict = new LDictionary<Guid, ILibraryCategory>();
			foreach (var category in allCategories)
			{
				categoryDict[category.Id] = category;
			}

			var names = new string[selectedCategories.Length];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = GetLibraryCategoryDisplayName(selectedCategories[i], categoryDict);
			}

			return string.Join("; ", names);
		}

		/// <summary>
		/// Starts at the category and walks up through parent ids, putting each name in front with
		/// "|" as separator. The walk stops at an empty parent id or at a parent id that is not in
		/// the dictionary. An id that is not found returns an empty string.
		/// </summary>
		private static string GetLibraryCategoryDisplayName(Guid categoryId, IDictionary<Guid, ILibraryCategory> allCategories)
		{
			if (allCategories == null)
				throw new ArgumentNullException("allCategories");

			var result = new LStringBuilder();
			ILibraryCategory category;
			allCategories.TryGetValue(categoryId, out category);
			while (category != null)
			{
				if (result.Length > 0)
				{
					result.Insert(0, "|");
				}
				result.Insert(0, category.DefaultName);

				if (category.ParentCategoryId == Guid.Empty)
				{
					break;
				}

				allCategories.TryGetValue(category.ParentCategoryId, out category);
			}

			return result.ToString();
		}

		/// <summary>
		/// Writes a scaling of x=1 and y=1 for the fbd, ld and sfc sections.
		/// </summary>
		private static void ExportCoordinateInfo(XmlWriter writer)
		{
			writer.WriteStartElement("coordinateInfo");
			writer.WriteStartElement("fbd");
			writer.WriteStartElement("scaling");
			writer.WriteAttributeString("x", "1");
			writer.WriteAttributeString("y", "1");
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteStartElement("ld");
			writer.WriteStartElement("scaling");
			writer.WriteAttributeString("x", "1");
			writer.WriteAttributeString("y", "1");
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteStartElement("sfc");
			writer.WriteStartElement("scaling");
			writer.WriteAttributeString("x", "1");
			writer.WriteAttributeString("y", "1");
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>
		/// Wraps dataTypes and then pous in one types element; both child elements are written even
		/// when they are empty.
		/// </summary>
		private static void ExportTypes(XmlWriter writer, IEnumerable<AbstractPLCopenXMLExportObject> rootObjects, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			writer.WriteStartElement("types");

			ExportDataTypes(writer, rootObjects, settings, reporter);
			ExportPous(writer, rootObjects, settings, reporter);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Only root objects are visited, so a marked data type whose parent is also marked is not
		/// written here.
		/// </summary>
		private static void ExportDataTypes(XmlWriter writer, IEnumerable<AbstractPLCopenXMLExportObject> rootObjects, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			writer.WriteStartElement("dataTypes");

			foreach (var o in rootObjects)
			{
				if (o.Type == PLCopenXMLObjectType.DataType &&
					o.MarkedForExport)
					o.Export(writer, settings, reporter);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Same filter as ExportDataTypes, applied to POU objects.
		/// </summary>
		private static void ExportPous(XmlWriter writer, IEnumerable<AbstractPLCopenXMLExportObject> rootObjects, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			writer.WriteStartElement("pous");

			foreach (var o in rootObjects)
			{
				if (o.Type == PLCopenXMLObjectType.Pou &&
					o.MarkedForExport)
					o.Export(writer, settings, reporter);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Each interface root gets its own data element with an extension name and handleUnknown
		/// set to implementation. The shared addData element is opened before the first one if
		/// nothing has opened it yet.
		/// </summary>
		private static void ExportInterfaces(XmlWriter writer, IEnumerable<AbstractPLCopenXMLExportObject> rootObjects, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter, ref bool bAddDataWritten)
		{
			foreach (var o in rootObjects)
			{
				if (o.Type == PLCopenXMLObjectType.Interface &&
					o.MarkedForExport)
				{
					if (!bAddDataWritten)
					{
						writer.WriteStartElement("addData");
						bAddDataWritten = true;
					}

					writer.WriteStartElement("data");
					writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/interface"); // ElreVia extension
					writer.WriteAttributeString("handleUnknown", "implementation");
					o.Export(writer, settings, reporter);
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Same pattern as ExportInterfaces, for application roots, under the application extension
		/// name.
		/// </summary>
		private static void ExportApplications(XmlWriter writer, IEnumerable<AbstractPLCopenXMLExportObject> rootObjects, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter, ref bool bAddDataWritten)
		{
			foreach (var o in rootObjects)
			{
				if (o.Type == PLCopenXMLObjectType.Application &&
					o.MarkedForExport)
				{
					if (!bAddDataWritten)
					{
						writer.WriteStartElement("addData");
						bAddDataWritten = true;
					}

					writer.WriteStartElement("data");
					writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/application"); // ElreVia extension
					writer.WriteAttributeString("handleUnknown", "implementation");
					o.Export(writer, settings, reporter);
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Same pattern as ExportInterfaces, for union roots.
		/// </summary>
		private static void ExportUnions(XmlWriter writer, IEnumerable<AbstractPLCopenXMLExportObject> rootObjects, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter, ref bool bAddDataWritten)
		{
			foreach (var o in rootObjects)
			{
				if (o.Type == PLCopenXMLObjectType.Union &&
					o.MarkedForExport)
				{
					if (!bAddDataWritten)
					{
						writer.WriteStartElement("addData");
						bAddDataWritten = true;
					}

					writer.WriteStartElement("data");
					writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/union"); // ElreVia extension
					writer.WriteAttributeString("handleUnknown", "implementation");
					o.Export(writer, settings, reporter);
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Same pattern as ExportInterfaces, for library roots.
		/// </summary>
		private static void ExportLibraries(XmlWriter writer, IEnumerable<AbstractPLCopenXMLExportObject> rootObjects, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter, ref bool bAddDataWritten)
		{
			foreach (var o in rootObjects)
			{
				if (o.Type == PLCopenXMLObjectType.Library &&
					o.MarkedForExport)
				{
					if (!bAddDataWritten)
					{
						writer.WriteStartElement("addData");
						bAddDataWritten = true;
					}

					writer.WriteStartElement("data");
					writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/libraries"); // ElreVia extension
					writer.WriteAttributeString("handleUnknown", "implementation");
					o.Export(writer, settings, reporter);
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Configuration roots go inside instances/configurations; both elements are written even
		/// when there are no configurations.
		/// </summary>
		private static void ExportInstances(XmlWriter writer, IEnumerable<AbstractPLCopenXMLExportObject> rootObjects, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			writer.WriteStartElement("instances");
			writer.WriteStartElement("configurations");

			foreach (var o in rootObjects)
			{
				if (o.Type == PLCopenXMLObjectType.Configuration &&
					o.MarkedForExport)
					o.Export(writer, settings, reporter);
			}

			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>
		/// Same lazy addData pattern as ExportInterfaces, for global variable list roots.
		/// </summary>
		private static void ExportGlobalVars(XmlWriter writer, IEnumerable<AbstractPLCopenXMLExportObject> rootObjects, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter, ref bool bAddDataWritten)
		{
			foreach (var o in rootObjects)
			{
				if (o.Type == PLCopenXMLObjectType.GVL &&
					o.MarkedForExport)
				{
					if (!bAddDataWritten)
					{
						writer.WriteStartElement("addData");
						bAddDataWritten = true;
					}

					writer.WriteStartElement("data");
					writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/globalvars"); // ElreVia extension
					writer.WriteAttributeString("handleUnknown", "implementation");
					o.Export(writer, settings, reporter);
					writer.WriteEndElement();
				}
			}
		}
		/// <summary>
		/// Same lazy addData pattern, for custom object roots.
		/// </summary>
		private static void ExportCustomObjects(XmlWriter writer, IEnumerable<AbstractPLCopenXMLExportObject> rootObjects, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter, ref bool bAddDataWritten)
		{
			foreach (var o in rootObjects)
			{
				if (o.Type == PLCopenXMLObjectType.CustomObject &&
					o.MarkedForExport)
				{
					if (!bAddDataWritten)
					{
						writer.WriteStartElement("addData");
						bAddDataWritten = true;
					}

					writer.WriteStartElement("data");
					writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/customobject"); // ElreVia extension
					writer.WriteAttributeString("handleUnknown", "implementation");
					o.Export(writer, settings, reporter);
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Writes a ProjectStructure tree with handleUnknown set to discard. If the object manager
		/// is not IObjectManager8, nothing is written and addData is not opened.
		/// </summary>
		private static void ExportFolderStructure(XmlWriter writer, int projectHandle, IEnumerable<AbstractPLCopenXMLExportObject> rootObjects, IEnumerable<AbstractPLCopenXMLExportObject> objects, IPLCopenXMLExportReporter reporter, ref bool bAddDataWritten)
		{
			if (!(SystemInstances.ObjectMgr is IObjectManager8))
				return;

			if (!bAddDataWritten)
			{
				writer.WriteStartElement("addData");
				bAddDataWritten = true;
			}

			writer.WriteStartElement("data");
			writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/projectstructure"); // ElreVia extension
			writer.WriteAttributeString("handleUnknown", "discard");
			writer.WriteStartElement("ProjectStructure");

			var psRoot = ((IObjectManager8)SystemInstances.ObjectMgr).GetProjectStructure(projectHandle);
			LList<IPSNode> processedNodes = new LList<IPSNode>();

			foreach (var o in rootObjects)
			{
				// For each root, the code climbs through parent folders to the topmost folder in
				// an unbroken chain of folders. Example: a root in folder B, which sits in folder
				// A, where A's parent is not a folder, starts from A.
				var node = psRoot.FindNode(o.ObjectGuid, true);

				IPSNode folderNode = null;
				if (node.ParentNode != null && node.ParentNode.IsFolder)
				{
					folderNode = node.ParentNode;
					while (folderNode != null && folderNode.ParentNode != null)
					{
						if (!folderNode.ParentNode.IsFolder)
							break;
						folderNode = folderNode.ParentNode;
					}
				}
				if (folderNode != null)
				{
					// Two roots under the same top folder would write that folder twice, so later
					// roots that reach an already processed folder are skipped.
					if (processedNodes.Contains(folderNode))
						continue;
					processedNodes.Add(folderNode);
					node = folderNode;
				}

				if (node.IsFolder)
				{
					writer.WriteStartElement("Folder");
					writer.WriteAttributeString("Name", node.GetName(true));

					// Documentation is written as xhtml text only when the object implements
					// IHasDocumentation and the property has non-empty text.
					var metaObject = node.GetObject(false);
					if (metaObject is IHasDocumentation)
					{
						var documentationProperty = metaObject.MetaObject.GetProperty(GUID_DOCUMENTATIONPROPERTY) as IDocumentationProperty;
						if(documentationProperty != null && !string.IsNullOrEmpty(documentationProperty.Documentation))
						{
							writer.WriteStartElement("Documentation");
							writer.WriteStartElement("xhtml");
							writer.WriteAttributeString("xmlns", "http://www.w3.org/1999/xhtml");
							writer.WriteString(documentationProperty.Documentation);
							writer.WriteEndElement();
							writer.WriteEndElement();
						}
					}
				}
				else
				{
					writer.WriteStartElement("Object");
					writer.WriteAttributeString("Name", node.GetName(true));
				}
				// Writes the node's descendants before its own element is closed, so the XML
				// nesting follows the project tree.
				WriteSubfolders(writer, node, objects);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>
		/// Walks the children of a node recursively. Plc logic and task configuration nodes are not
		/// written themselves; their children are written at the current level instead. Every other
		/// child is written only when HasToBeExported says so.
		/// </summary>
		private static void WriteSubfolders(XmlWriter writer, IPSNode psNode, IEnumerable<AbstractPLCopenXMLExportObject> objects)
		{
			var subNodes = psNode.GetNodes();
			foreach (var subNode in subNodes)
			{
				var mos = SystemInstances.ObjectMgr.GetMetaObjectStub(subNode.ProjectHandle, subNode.ObjectGuid);
				if (
					(typeof(IPlcLogicObject).IsAssignableFrom(mos.ObjectType)) ||
					(typeof(ITaskConfigObject).IsAssignableFrom(mos.ObjectType))
					)
				{
					// for plc logic objects the objects are listed at Application level
					// --> skip level, do not export
					WriteSubfolders(writer, subNode, objects);
				}
				else
				{
					if (HasToBeExported(subNode, objects))
					{
						if (subNode.IsFolder)
						{
							writer.WriteStartElement("Folder");
							writer.WriteAttributeString("Name", subNode.GetName(true));

							var metaObject = subNode.GetObject(false);
							if (metaObject is IHasDocumentation)
							{
								var documentationProperty = metaObject.MetaObject.GetProperty(GUID_DOCUMENTATIONPROPERTY) as IDocumentationProperty;
								if (documentationProperty != null && !string.IsNullOrEmpty(documentationProperty.Documentation))
								{
									writer.WriteStartElement("Documentation");
									writer.WriteStartElement("xhtml");
									writer.WriteAttributeString("xmlns", "http://www.w3.org/1999/xhtml");
									writer.WriteString(documentationProperty.Documentation);
									writer.WriteEndElement();
									writer.WriteEndElement();
								}
							}
						}
						else
						{
							writer.WriteStartElement("Object");
							writer.WriteAttributeString("Name", subNode.GetName(true));
						}
						WriteSubfolders(writer, subNode, objects);
						writer.WriteEndElement();
					}
				}
			}
		}

		/// <summary>
		/// A folder is exported when at least one descendant object needs exporting, so an empty
		/// folder returns false. An object node is exported only when the flattened set holds an
		/// entry with the same project handle and GUID that is marked. The search stops at the
		/// first match, even if that match is unmarked.
		/// </summary>
		private static bool HasToBeExported(IPSNode node, IEnumerable<AbstractPLCopenXMLExportObject> objects)
		{
			bool hasToBeExported = false;
			if (node.IsFolder)
			{
				var subNodes = node.GetNodes();
				foreach (var subNode in subNodes)
				{
					hasToBeExported = HasToBeExported(subNode, objects);
					if (hasToBeExported)
						break;
				}
			}
			else
			{
				bool bFound = false;
				foreach (var o in objects)
				{
					if (o.ProjectHandle == node.ProjectHandle && o.ObjectGuid == node.ObjectGuid)
					{
						if (!o.MarkedForExport)
							break;
						bFound = true;
						break;
					}
				}
				hasToBeExported = bFound;
			}
			return hasToBeExported;
		}

		/// <summary>
		/// Plain holder for the two settings; both default to false until set by the caller or by
		/// the bool overload of Export.
		/// </summary>
		private class ExportSettings : IPLCopenXMLExportSettings
		{
			#region IPLCopenXMLExportSettings implementation
			public bool ExportDeclarationsAsPlainText { get; set; }
			public bool ExportFolderStructure { get; set; }
			#endregion
		}
	}
}
