/*
 * Holds one library for the library browser: its name plus the array of top-level browser nodes.
 * The nodes come from one of three sources: a Library element saved earlier by Save, a managed
 * library file, or an open project handle with its precompile context. For a library file, a
 * license-required library is opened read-only and its nodes are read from an XML cache entry
 * stored in the project. Any other library is loaded temporarily and its nodes are built from its
 * objects.
 */
using System.Xml;
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManObject
{
	class LibraryBrowserLibrary: ILibraryBrowserLibrary
	{
		/// <summary>
		/// Key of the auxiliary file entry in the project that holds the saved browser XML.
		/// </summary>
		const string LIBRARY_BROWSER_CACHE_ENTRY_ID = "__browser_cache__";

		string _stName;
		LibraryBrowserNode[] _nodes;
		
		internal LibraryBrowserLibrary(XmlElement element)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			_stName = element.GetAttribute("Name");
			_nodes = GetNodesFromXml(element);
		}

		internal LibraryBrowserLibrary(IManagedLibrary library, string stPath)
		{
			if (library == null)
				throw new ArgumentNullException("library");

			_stName = library.DisplayName;

			// A library that does not implement IManagedLibrary3 is treated as not requiring a
			// license.
			bool bLicenseRequired = library is IManagedLibrary3 && ((IManagedLibrary3)library).LicenseRequired;

			if (bLicenseRequired)
			{
				// System and non-free library have a special cache file
				IProject project = null;
				try
				{
					project = SystemInstances.Engine.Projects.OpenProject(stPath, new Guid[] { ProjectAttributes.ReadOnly });
					// Without the entry _nodes stays null and becomes an empty array at the end of
					// the constructor.
					if (SystemInstances.ObjectMgr.ExistsAuxiliaryFileEntry(project.Handle, LIBRARY_BROWSER_CACHE_ENTRY_ID))
					{
						ChunkedMemoryStream stream = new ChunkedMemoryStream();
						try
						{
							SystemInstances.ObjectMgr.GetAuxiliaryFileEntry(project.Handle, LIBRARY_BROWSER_CACHE_ENTRY_ID, stream);
							// Rewinds the stream so the document is loaded from its start.
							stream.Position = 0;
							XmlDocument doc = new XmlDocument();
							// No resolver, so loading does not fetch external resources such as
							// DTDs.
							doc.XmlResolver = null;
							doc.Load(stream);
							_nodes = GetNodesFromXml(doc.DocumentElement);
						}
						finally
						{
							if (stream != null)
								stream.Dispose();
						}
					}
				}
				finally
				{
					if (project != null)
						project.Close();
				}
			}
			else
			{
				string tempProjectId = null;
				try
				{
					IFileReference fileReference;
					// The returned id names both the temporary project and the library context;
					// the context is matched case-insensitively and may stay null.
					tempProjectId = Common.LibraryLoader.LoadTemporaryLibrary(library, stPath, out fileReference);
					IProject tempProject = null;
					foreach (IProject p in SystemInstances.Engine.Projects.Projects)
					{
						if (p.Id == tempProjectId)
						{
							tempProject = p;
							break;
						}
					}

					IPreCompileContext pcc = null;
					foreach (IPreCompileContext pcc2 in SystemInstances.LanguageModelMgr.LibraryContexts)
					{
						if (string.Equals(pcc2.LibraryPath, tempProjectId, StringComparison.OrdinalIgnoreCase))
						{
							pcc = pcc2;
							break;
						}
					}

					if (tempProject != null)
						this._nodes = GetNodesFromCompileContext(tempProject.Handle, pcc);
				}
				finally
				{
					// The temporary library is unloaded even when building the nodes throws; the
					// exception itself still propagates.
					if (tempProjectId != null)
						Common.LibraryLoader.UnloadTemporaryLibrary(tempProjectId);
				}
			}
			if (_nodes == null)
				_nodes = new LibraryBrowserNode[0];
		}

		internal LibraryBrowserLibrary(int projectHandle, IPreCompileContext pcc, string name)
		{
			_stName = name;
			_nodes = GetNodesFromCompileContext(projectHandle, pcc);
		}

		public string Name
		{
			get
			{
				return _stName;
			}
		}

		public ILibraryBrowserNode[] Nodes
		{
			get
			{
				return _nodes;
			}
		}

		internal void Save(XmlWriter writer)
		{
			writer.WriteStartElement("Library");
			writer.WriteAttributeString("Name", _stName);
			foreach (LibraryBrowserNode node in _nodes)
			{
				node.Save(writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Children other than Node elements are ignored, and a Node that fails to parse is
		/// skipped; a null element gives an empty array.
		/// </summary>
		private static LibraryBrowserNode[] GetNodesFromXml(XmlElement element)
		{
			LList<LibraryBrowserNode> tempNodes = new LList<LibraryBrowserNode>();
			if (element != null)
			{
				foreach (XmlNode node in element.ChildNodes)
				{
					if (node is XmlElement && node.Name == "Node")
					{
						try
						{
							LibraryBrowserNode n = new LibraryBrowserNode(null, (XmlElement)node);
							tempNodes.Add(n);
						}
						catch { }
					}
				}
			}
			return tempNodes.ToArray();
		}

		private static LibraryBrowserNode[] GetNodesFromCompileContext(int projectHandle, IPreCompileContext pcc)
		{
	        Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(projectHandle);
			LList<LibraryBrowserNode> nodes = new LList<LibraryBrowserNode>();
			foreach (Guid guid in guids)
			{
				try
				{
					IMetaObjectStub ms = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, guid);
					// Only objects without a parent become nodes here; an object whose stub cannot
					// be read is skipped.
					if (ms.ParentObjectGuid == Guid.Empty)
					{
						LibraryBrowserNode node = new LibraryBrowserNode(null, ms, pcc);
						nodes.Add(node);
					}
				}
				catch { }
			}

			return (LibraryBrowserNode[])nodes.ToArray();
		}
	}
}
