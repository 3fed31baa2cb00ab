/*
 * Builds a tree of browser nodes in one of two ways: recursively from an object stub and its
 * sub-objects, or from a Node element and its Node children. Save writes the tree back in that
 * element form, so nodes read from a saved cache repeat the saved values.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.LibManObject
{
	/// <summary>
	/// An object of a library in the library browser cache: made from the library's objects or read
	/// back from the cache's XML, which Save writes.
	/// </summary>
	class LibraryBrowserNode : ILibraryBrowserNode2
	{
		readonly LibraryBrowserNode _parent;
		readonly string _stName;
		readonly Guid _objectGuid;
		readonly string _stComment;
		readonly bool _bIsHidden;
		readonly bool _bProvidesLanguageModel;
		readonly bool _bIsExcludedFromBuild;
		readonly LibraryBrowserNode[] _nodes;

		/// <summary>
		/// A missing or malformed ObjectGuid attribute makes new Guid throw a FormatException, and
		/// the whole load fails.
		/// </summary>
		internal LibraryBrowserNode(LibraryBrowserNode parent, XmlElement element)
		{
			_parent = parent;
			_stName = element.GetAttribute("Name");
			_objectGuid = new Guid(element.GetAttribute("ObjectGuid"));
			// An absent Comment stays null rather than empty. This matches Save, which writes the
			// attribute only when it is non-null.
			_stComment = element.HasAttribute("Comment") ? element.GetAttribute("Comment") : null;
			// Only the exact text "true" sets a flag; "True", "1" or a missing attribute all read
			// as false.
			_bIsHidden = element.GetAttribute("IsHidden") == "true";
			_bProvidesLanguageModel = element.GetAttribute("ProvidesLanguageModel") == "true";
			_bIsExcludedFromBuild = element.GetAttribute("IsExcludedFromBuild") == "true";
			List<LibraryBrowserNode> nodes = new List<LibraryBrowserNode>();
			foreach (XmlNode child in element.ChildNodes)
				if (child is XmlElement && child.Name == "Node")
					nodes.Add(new LibraryBrowserNode(this, (XmlElement)child));
			_nodes = nodes.ToArray();
		}

		internal LibraryBrowserNode(LibraryBrowserNode parent, IMetaObjectStub ms, IPreCompileContext pcc)
		{
			_parent = parent;
			_stName = ms.Name;
			_objectGuid = ms.ObjectGuid;
			// Set when the object's type implements ILanguageModelProvider. In this constructor,
			// Comment stays null and the hidden and excluded flags stay false.
			_bProvidesLanguageModel = typeof(ILanguageModelProvider).IsAssignableFrom(ms.ObjectType);
			List<LibraryBrowserNode> nodes = new List<LibraryBrowserNode>();
			// Recurses through every sub-object in order, so the whole subtree below the stub is
			// built at once.
			foreach (Guid subObjectGuid in ms.SubObjectGuids)
				nodes.Add(new LibraryBrowserNode(this, SystemInstances.ObjectMgr.GetMetaObjectStub(ms.ProjectHandle, subObjectGuid), pcc));
			_nodes = nodes.ToArray();
		}

		public string Name
		{
			get { return _stName; }
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		public ILibraryBrowserNode Parent
		{
			get { return _parent; }
		}

		public ILibraryBrowserNode[] Nodes
		{
			get { return _nodes; }
		}

		public string Comment
		{
			get { return _stComment; }
		}

		public bool IsHidden
		{
			get { return _bIsHidden; }
		}

		public bool ProvidesLanguageModel
		{
			get { return _bProvidesLanguageModel; }
		}

		public bool IsExcludedFromBuild
		{
			get { return _bIsExcludedFromBuild; }
		}

		internal void Save(XmlWriter writer)
		{
			writer.WriteStartElement("Node");
			writer.WriteAttributeString("Name", _stName);
			writer.WriteAttributeString("ObjectGuid", _objectGuid.ToString());
			if (_stComment != null)
				writer.WriteAttributeString("Comment", _stComment);
			writer.WriteAttributeString("IsHidden", _bIsHidden ? "true" : "false");
			writer.WriteAttributeString("ProvidesLanguageModel", _bProvidesLanguageModel ? "true" : "false");
			writer.WriteAttributeString("IsExcludedFromBuild", _bIsExcludedFromBuild ? "true" : "false");
			// Children are written inside this element before it is closed, giving the nesting
			// that the XML constructor reads back.
			foreach (LibraryBrowserNode node in _nodes)
				node.Save(writer);
			writer.WriteEndElement();
		}
	}
}
