/*
 * Supplies the shared machinery for script tree wrappers: access to the project structure for the
 * wrapper's handle, wrapping of project-structure nodes into new script objects, and lazy
 * enumerators for depth-first traversal, name matching and path search that back find and
 * get_children in subclasses. It also resolves the three supported structured views and creates
 * folder objects tied to a view.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
	/// <summary>
	/// Wrapper for a <see cref="IPSNode"/>. Since API objects must not be kept as long as the project is open, we wrap
	/// them in a new object every time some API query returns a tree object.
	/// </summary>
	/// <typeparam name="T">type of the wrapped tree object</typeparam>
	internal abstract class TreeObject<T> : IScriptTreeObject
		where T : IScriptTreeObject, IBaseObject<T>
	{
        public IExtendedObject<T> Extender { get; protected set; }
		public abstract IExtendedObject<IScriptProject> project { get; }

		protected IProjectStructure ProjectStructure
		{
			get
			{
				IObjectManager8 om;
				try
				{
					// A failed cast is turned into InvalidOperationException, so callers see one
					// exception type when the object manager is too old.
					om = (IObjectManager8) SystemInstances.ObjectMgr;
				}
				catch (InvalidCastException)
				{
					throw new InvalidOperationException(Resource1.ObjectManager8Needed);
				}
				return om.GetProjectStructure(handle);
			}
		}

		protected IList<IExtendedObject<IScriptObject>> Wrap(IEnumerable<IPSNode> nodes)
		{
			// A new list is built on each call and holds a new wrapper per node.
			List<IExtendedObject<IScriptObject>> result = new List<IExtendedObject<IScriptObject>>();
			foreach (IPSNode child in nodes)
			{
				result.Add(Wrap(child));
			}
			return result;
		}

		protected IExtendedObject<IScriptObject> Wrap(IPSNode node)
		{
			// Wrappers are keyed by this project and the node's object guid, and are always
			// IScriptObject whatever T is.
			return ScriptDriverProjects.Instance.CreateScriptObject(project, node.ObjectGuid);
		}

		protected IEnumerable<IPSNode> FindPath(IEnumerable<IPSNode> nodes, string stCurrentPath, string[] path, int iOffset)
		{
			foreach (IPSNode node in Match(nodes, stCurrentPath))
			{
				// iOffset is the index of the next path element; when it equals the path length,
				// stCurrentPath was the last element and the matched nodes are results.
				if (iOffset == path.Length)
				{
					yield return node;
				}
				else
				{
					foreach (IPSNode child in FindPath(node.GetNodes(), path[iOffset], path, iOffset + 1))
					{
						yield return child;
					}
				}
			}
		}

		protected IEnumerable<IPSNode> TraverseRecursive(IEnumerable<IPSNode> nodes)
		{
			foreach (IPSNode node in nodes)
			{
				// Each node is yielded before its subtree, giving pre-order.
				yield return node;
				foreach (IPSNode child in TraverseRecursive(node.GetNodes()))
				{
					yield return child;
				}
			}
		}

		protected IEnumerable<IPSNode> FindRecursive(IEnumerable<IPSNode> nodes, string stName)
		{
			// Every descendant at any depth is filtered by name, so same-named nodes at different
			// levels are all returned.
			foreach (IPSNode node in Match(TraverseRecursive(nodes), stName))
			{
				yield return node;
			}
		}

		protected IEnumerable<IPSNode> Match(IEnumerable<IPSNode> nodes, string stName)
		{
			foreach (IPSNode node in nodes)
			{
				// Comparison is ordinal and case-insensitive; a null stName throws
				// NullReferenceException.
				if (stName.Equals(node.GetName(false), StringComparison.OrdinalIgnoreCase))
				{
					yield return node;
				}
			}
		}

		public abstract IList<IExtendedObject<IScriptObject>> find(params string[] namePath);
		public abstract IList<IExtendedObject<IScriptObject>> find(string stName, bool recursive);
		public abstract IList<IExtendedObject<IScriptObject>> get_children(bool bRecursive);
		public abstract bool is_root { get; }
		public abstract int handle { get; }

		protected IStructuredView GetStructuredView(Guid guid)
		{
			// Only the POU, module and device view guids are accepted; any other guid throws
			// KeyNotFoundException.
			if (guid == Common.GUID_SV_POU || guid == Common.GUID_SV_MOD || guid == Common.GUID_SV_DEV)
			{
				return Common.ObjectManager.GetStructuredView(handle, guid);
			}
			throw new KeyNotFoundException();
		}

		protected IFolderObject CreateFolderForSV(IStructuredView structuredView)
		{
			// FolderObject must be created by component mgr, because the interfaces ISerializableConnector and
			// IPreprocessable are not part of the core dll!
			IFolderObject folder = (IFolderObject) ComponentManager.Singleton.InstanceFactory.CreateInstance(Common.GUID_FOLDEROBJECT, null);
			// The folder takes the view's guid so that it belongs to the view it is created for.
			folder.StructuredViewGuid = structuredView.StructuredViewGuid;
			return folder;
		}
	}
}
