/*
 * Gives scripts a handle on one object in a project, identified by the owning project and a
 * non-empty guid. It keeps no node of its own: every property, rename, move, remove and search
 * looks up the current project-structure node by guid through PSNode. Child lists and search
 * results come from the TreeObject helpers and are wrapped as new script objects. XML and native
 * export are delegated to the owning project's base object, and XML import goes to
 * ScriptProject.ImportXml with this object's handle and guid. Native import runs a
 * component-created import service while a message service collects errors, and equality and
 * hashing both use handle plus guid.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
	internal sealed class ScriptObject
		: TreeObject<IScriptObject>, IScriptObject4, IEquatable<IScriptObject>, IEquatable<IExtendedObject<IScriptObject>>
	{
		private readonly Guid _guid;
		private readonly IExtendedObject<IScriptProject> _project;

		/// <summary>
		/// Guid.Empty is rejected because the guid is the only key PSNode uses to find this
		/// object's node; Extender is assigned only after guid and project are stored.
		/// </summary>
		internal ScriptObject(IExtendedObject<IScriptProject> project, Guid newGuid)
		{
			if (newGuid.Equals(Guid.Empty))
			{
				throw new ArgumentException(Resource1.ScriptObjectsNeedANonEmptyGuid);
			}
			this._guid = newGuid;

			this._project = project;
			
			this.Extender = Common.ScriptEngine.CreateExtendedObject<IScriptObject>(this);
		}

		public override IExtendedObject<IScriptProject> project
		{
			get
			{
				return _project;
			}
		}

		public string export_xml(IExportReporter reporter, string stPath, bool bRecursive)
		{
			// Shorthand for the full overload with folder structure and plain text both turned
			// off.
			return export_xml(reporter, stPath, bRecursive, false, false);
		}

		public void import_xml(IImportReporter reporter, string dataOrPath)
		{
			// The import targets this object, passing its handle and guid, without importing
			// folder structure.
			ScriptProject.ImportXml(reporter, dataOrPath, handle, guid, false);
		}


            public Guid guid
        {
            get { return _guid; }
        }

        public Guid type
        {
            get
            {
                // Maps the node's .NET object type to its GUID through TypeGuidAttribute;
                // GuidFromType throws InvalidOperationException when the type carries no such
                // attribute.
                return GuidFromType(this.PSNode.ObjectType);
            }
        }

        public override bool is_root
        {
            get
            {
                return false;
            }
        }

        public override int handle
        {
            get
            {
                // The handle belongs to the project, so it is read from the project's base object
                // cast to IScriptTreeObject; that cast throws if the base object does not
                // implement it.
                return ((IScriptTreeObject)project.BaseObject).handle;
            }
        }

        public IList<Guid> embedded_object_types
        {
            get
            {
                // Each embedded type is mapped separately, so a single type without
                // TypeGuidAttribute makes the whole property throw.
                Type[] types = this.PSNode.EmbeddedObjectTypes;
                Guid[] result = Array.ConvertAll<Type, Guid>(
                    types, GuidFromType);
                return result;
            }
        }

        public string get_name(bool bResolveLocalizedDisplayName)
        {
            return this.PSNode.GetName(bResolveLocalizedDisplayName);
        }

        public void rename(string stNewName)
        {
            // The object must allow renaming and accept the new name before the node is renamed;
            // otherwise ObjectNameInvalidException carries handle, guid and the rejected name.
            IObject obj = this.PSNode.GetObject(false);
            if (!obj.CanRename || !obj.CheckName(stNewName))
            {
                throw new ObjectNameInvalidException(handle, guid, stNewName);
            }
            this.PSNode.Rename(stNewName);
        }

        public int index
        {
            get { return PSNode.Index; }
        }

        public bool is_folder
        {
            get { return PSNode.IsFolder; }
        }

        public object parent
        {
            get
            {
                // A top-level node has no parent node, so the project wrapper is returned instead
                // of a script object; callers must handle both types.
                IPSNode parentNode = this.PSNode.ParentNode;
                if (parentNode == null)
                {
                    return project;
                }
                else
                {
                    return this.Wrap(parentNode);
                }
            }
        }

        public override IList<IExtendedObject<IScriptObject>> get_children(bool bRecursive)
        {
            if (bRecursive)
            {
                // Recursive listing is depth-first pre-order, so each node appears before its
                // descendants.
                return this.Wrap(this.TraverseRecursive(this.PSNode.GetNodes()));
            }
            else
            {
                return this.Wrap(this.PSNode.GetNodes());
            }
        }

        public override IList<IExtendedObject<IScriptObject>> find(params string[] namePath)
        {
            // The first path element is matched against direct children and each later one against
            // the children of the previous matches; find("A", "B") returns every child named B of
            // every child named A. An empty array throws IndexOutOfRangeException at namePath[0].
            return this.Wrap(this.FindPath(this.PSNode.GetNodes(), namePath[0], namePath, 1));
        }

        public override IList<IExtendedObject<IScriptObject>> find(string stName, bool recursive)
        {
            if (recursive)
            {
                // Names are compared case-insensitively; the recursive search covers descendants
                // at every depth.
                return this.Wrap(this.FindRecursive(this.PSNode.GetNodes(), stName));
            }
            else
            {
                return this.Wrap(this.Match(this.PSNode.GetNodes(), stName));
            }
        }

        public void remove()
        {
            this.PSNode.Remove();
        }

        public void move(IExtendedObject<IScriptObject> newParent, int nNewIndex)
        {
            // The target node is located by the new parent's guid before the move.
            this.PSNode.Move(ProjectStructure.FindNode(newParent.BaseObject.guid, true), nNewIndex);
        }

        public void move(IExtendedObject<IScriptProject> newParent, int nNewIndex)
        {
            // With the project as new parent, the target is requested from FindNode with
            // Guid.Empty.
            this.PSNode.Move(ProjectStructure.FindNode(Guid.Empty, true), nNewIndex);
        }

        public string export_xml(IExportReporter reporter, string stPath, bool bRecursive, bool bExportFolderStructure)
        {
            return export_xml(reporter, stPath, bRecursive, bExportFolderStructure, false);
        }

        public void import_xml(IImportReporter reporter, string dataOrPath, bool bImportFolderStructure)
        {
            ScriptProject.ImportXml(reporter, dataOrPath, this.handle, this.guid, bImportFolderStructure);
        }

        public void export_native(string destination, bool includeChildren, string profileName, INativeExportReporter reporter)
        {
            // Native export needs IScriptProject2 and exports this object as the only item in the
            // list.
            IScriptProject2 project = this.project.BaseObject as IScriptProject2;
            if (project == null)
            {
                throw new InvalidOperationException(Resource1.NativeExportNeedsIScriptProject2);
            }

            project.export_native(
                    new[] { Extender },
                    destination,
                    includeChildren,
                    false,
                    profileName,
                    reporter);
		}

        public NativeImportResult import_native(IEnumerable<string> filenames, NativeImportFilter filter, INativeImportHandler handler)
        {
            // The message service stays installed for the whole import and is disposed by the
            // using block; any error text it collects is rethrown as an Exception after the
            // import.
            using (IErrorCatchingMessageService messageService = MessageServiceHandler.InstallMessageService())
            {
                INativeXmlImportService importService = (INativeXmlImportService)ComponentManager.Singleton.InstanceFactory.CreateInstance(Common.NativeImportGuid, null);
                {
                    // Only services that implement INativeXmlImportService2 get the error-handling
                    // flags; others keep their defaults.
                    var importService2 = importService as INativeXmlImportService2;
                    if (importService2 != null)
                    {
                        importService2.ErrorHandling = ErrorHandling.SkipObject | ErrorHandling.SkipFileOnErrorFallbackToOverwriteDialog;
                    }
                }
                EntryFilter f = ScriptProject.WrapEntryFilter(filter);
                INativeImportProgressReporter r = NativeImportProgressReporter.Wrap(handler, project);
                NativeXmlImportResult result = importService.Import(PSNode, filenames, f, r);
                // If any error message was collected, the import result is discarded and an
                // exception is thrown instead.
                if (!string.IsNullOrEmpty(messageService.ErrorMessage))
                {
                    throw new Exception(messageService.ErrorMessage);
                }
                return (NativeImportResult)result;
            }
        }

        public NativeImportResult import_native(string filename, NativeImportFilter filter, INativeImportHandler handler)
        {
            // Wraps the single file in an array and uses the multi-file overload.
            return import_native(new[] { filename }, filter, handler);
        }

        private IPSNode PSNode
        {
            get
            {
                // The node is looked up again on every access and never cached, so each member
                // reads the current project structure.
                return this.ProjectStructure.FindNode(_guid, true);
            }
        }

		public bool Equals(IScriptObject other)
		{
			// Two objects are equal when guid and handle match, the handle meaning the same
			// project; the other side's handle is read through an IScriptTreeObject cast.
			return ReferenceEquals(this, other) || (other != null && this.guid == other.guid && this.handle == ((IScriptTreeObject)other).handle);
		}

		public bool Equals(IExtendedObject<IScriptObject> other)
		{
			return other != null && this.Equals(other.BaseObject);
		}

		public override bool Equals(object obj)
		{
			// Accepts both a plain IScriptObject and its extended wrapper as equal candidates.
			return ReferenceEquals(this, obj) || this.Equals(obj as IScriptObject) || this.Equals(obj as IExtendedObject<IScriptObject>);
		}

		public override int GetHashCode()
		{
			// Built from the same handle and guid that Equals compares, so equal objects get equal
			// hashes.
			return this.handle.GetHashCode() + this.guid.GetHashCode();
		}

        public override string ToString()
        {
            // Extension type names go in braces, e.g. ScriptObject{A, B}(Project=3, Name=x,
            // guid=...); with no extensions the builder is cleared, giving ScriptObject(Project=3,
            // ...). Project shows the handle.
            StringBuilder extraInterfaces = new StringBuilder();
            extraInterfaces.Append('{');
            foreach (Object o in this.Extender.Extensions)
            {
                if (extraInterfaces.Length > 1)
                {
                    extraInterfaces.Append(", ");
                }
                extraInterfaces.Append(o.GetType().Name);
            }
            if (extraInterfaces.Length > 1)
            {
                extraInterfaces.Append('}');
            }
            else
            {
                extraInterfaces.Length = 0;
            }

            return string.Format("ScriptObject{0}(Project={1}, Name={2}, guid={3})",
                    extraInterfaces, this.handle, this.get_name(false), this.guid);
        }
		
		private static Guid GuidFromType(Type t)
		{
			TypeGuidAttribute attrib = TypeGuidAttribute.FromType(t);
			if (attrib == null)
			{
				throw new InvalidOperationException(string.Format(Resource1.ObjectTypeNotAvailable, t.Name));
			}
			return attrib.Guid;
		}

		public void create_folder(string stFolderName)
		{
			// try to find structured view in parent structure of object
			IStructuredView outView;
			// A folder object uses its own structured view; any other object walks up to its
			// topmost ancestor, the one whose ParentObjectGuid is empty, and picks the device,
			// module or POU view by that ancestor's type.
			IMetaObjectStub curObject = Common.ObjectManager.GetMetaObjectStub(handle, guid);
			if (typeof(IFolderObject).IsAssignableFrom(curObject.ObjectType))
			{
				IFolderObject folder = (IFolderObject) Common.ObjectManager.GetObjectToRead(handle, guid).Object;
				outView = GetStructuredView(folder.StructuredViewGuid);
			}
			else
			{
				while (curObject.ParentObjectGuid != Guid.Empty)
				{
					curObject = Common.ObjectManager.GetMetaObjectStub(handle, curObject.ParentObjectGuid);
				}

				if (typeof(PELTELOR.ElreVia.DeviceObject.IDeviceObject).IsAssignableFrom(curObject.ObjectType))
				{
					outView = GetStructuredView(Common.GUID_SV_DEV);
				}
				else if (typeof(PELTELOR.ElreVia.Composer.IModuleInstanceObject).IsAssignableFrom(curObject.ObjectType))
				{
					outView = GetStructuredView(Common.GUID_SV_MOD);
				}
				else
				{
					outView = GetStructuredView(Common.GUID_SV_POU);
				}
			}

			// The new folder is added under this object's node in the chosen view, with a fresh
			// guid, the given name and index -1; GetStructuredView throws KeyNotFoundException if
			// a folder's view guid is not one of the three known views.
			ISVNode write = outView.GetNode(guid);
			IFolderObject folder2 = CreateFolderForSV(outView);
			write.AddObject(Guid.NewGuid(), folder2, stFolderName, -1);
		}

		public string export_xml(IExportReporter reporter, string stPath, bool bRecursive, bool bExportFolderStructure, bool bPlainText)
		{
            // The cast throws InvalidCastException if the project's base object does not implement
            // IScriptProject7.
            IScriptProject7 project = (IScriptProject7)this.project.BaseObject;
			return project.export_xml(reporter, new[] { Extender}, stPath, bRecursive, bExportFolderStructure, bPlainText);
		}
	}
}
