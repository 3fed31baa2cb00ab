/*
 * Writes an application object as a resource element together with export objects built for its
 * contents. The constructor walks the application's sub-objects once and wraps each one it can
 * export through CreateObject. It also flattens the contents of any task configuration into the
 * same list, so tasks become direct children. Export writes children in a fixed order by type:
 * global variable lists, then tasks, then further types grouped through ExportChildrenEx, followed
 * by the build property and custom data. Whether a parent is required depends on whether the
 * application sits under another application.
 */
using System;
using System.Xml;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal class ResourcePLCopenXMLExportObject : AbstractPLCopenXMLExportObject
	{
		IPLCopenXMLExportObject[] _children;
		IApplicationObject _applicationObject;
		bool _bChildApplication;

		internal ResourcePLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, IApplicationObject applicationObject) : base(parent, nProjectHandle, objectGuid)
		{
			// The list is created lazily, so an application with nothing to export ends with
			// _children set to null rather than an empty array.
			LList<IPLCopenXMLExportObject> list = null;
			IMetaObjectStub mosPOU = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
			foreach (Guid subObjGuid in mosPOU.SubObjectGuids)
			{
				IMetaObjectStub mosSub = SystemInstances.ObjectMgr.GetMetaObjectStub(mosPOU.ProjectHandle, subObjGuid);
				// CreateObject returns null for sub-objects that have no export object; those
				// sub-objects are dropped.
				IPLCopenXMLExportObject item = AbstractPLCopenXMLExportObject.CreateObject(this, mosPOU.ProjectHandle, subObjGuid);
				if (item != null)
				{
					if (list == null)
						list = new LList<IPLCopenXMLExportObject>();
					list.Add(item);
				}
				// A task configuration's own sub-objects are added to the same flat list, after
				// the task configuration's own item if it produced one.
				if (typeof(ITaskConfigObject).IsAssignableFrom(mosSub.ObjectType))
				{
					foreach (Guid subsubObjGuid in mosSub.SubObjectGuids)
					{
						IPLCopenXMLExportObject subsubItem = AbstractPLCopenXMLExportObject.CreateObject(this, mosPOU.ProjectHandle, subsubObjGuid);
						if (subsubItem != null)
						{
							if (list == null)
								list = new LList<IPLCopenXMLExportObject>();
							list.Add(subsubItem);
						}
					}
				}
			}
			IMetaObjectStub mosParent = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mosPOU.ParentObjectGuid);
			// True when the application is nested under another application; RequiresParentObject
			// returns this value.
			this._bChildApplication = typeof(IApplicationObject).IsAssignableFrom(mosParent.ObjectType);
			this._children = list != null ? list.ToArray() : null;
			this._applicationObject = applicationObject;
		}

		public override IPLCopenXMLExportObject[] Children
		{
			get { return _children; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Resource; }
		}

		public override bool RequiresParentObject
		{
			get { return this._bChildApplication; }
		}

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			writer.WriteStartElement("resource");
			writer.WriteAttributeString("name", this.Name);
			bool bOpen = false;
			// With no children, none of the child sections are written, not even the
			// ExportChildrenEx groups, and bOpen stays false until the build property is written.
			if (_children != null)
			{
				foreach (IPLCopenXMLExportObject item in _children)
				{
					// Each child is cast to AbstractPLCopenXMLExportObject to reach Type,
					// MarkedForExport and Export; a child of any other type makes the cast throw.
					AbstractPLCopenXMLExportObject obj = (AbstractPLCopenXMLExportObject)item;
					// Global variable lists are written first and tasks second, each only when
					// marked for export, so they come before every grouped section.
					if (obj.Type == PLCopenXMLObjectType.GlobalVariableList && obj.MarkedForExport)
					{
						obj.Export(writer, settings, reporter);
					}
				}
				foreach (IPLCopenXMLExportObject item in _children)
				{
					AbstractPLCopenXMLExportObject obj = (AbstractPLCopenXMLExportObject)item;
					if (obj.Type == PLCopenXMLObjectType.Task && obj.MarkedForExport)
					{
						obj.Export(writer, settings, reporter);
					}
				}
				// The remaining child types go one at a time to ExportChildrenEx together with a
				// namespace string, in this order. The shared bOpen lets these groups and the
				// later build property and custom data use one open element.
				this.ExportChildrenEx(writer, "http://www.vendor.example/plcopenxml/datatype", PLCopenXMLObjectType.DataType, settings, reporter, ref bOpen);
				this.ExportChildrenEx(writer, "http://www.vendor.example/plcopenxml/interface", PLCopenXMLObjectType.Interface, settings, reporter, ref bOpen);
				this.ExportChildrenEx(writer, "http://www.vendor.example/plcopenxml/pou", PLCopenXMLObjectType.POU, settings, reporter, ref bOpen);
				this.ExportChildrenEx(writer, "http://www.vendor.example/plcopenxml/application", PLCopenXMLObjectType.Resource, settings, reporter, ref bOpen);
				this.ExportChildrenEx(writer, "http://www.vendor.example/plcopenxml/union", PLCopenXMLObjectType.Union, settings, reporter, ref bOpen);
				this.ExportChildrenEx(writer, "http://www.vendor.example/plcopenxml/libraries", PLCopenXMLObjectType.LibraryHeader, settings, reporter, ref bOpen);
				this.ExportChildrenEx(writer, "http://www.vendor.example/plcopenxml/customobject", PLCopenXMLObjectType.CustomObject, settings, reporter, ref bOpen);
			}
			IBuildProperty lbRes = _applicationObject.MetaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
			ExportBuildProperty(writer, lbRes, ref bOpen);
			ExportCustomerAddData(writer, ref bOpen, this._applicationObject, PLCopenXMLObjectType.Resource, reporter);
			if (bOpen)
				writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
