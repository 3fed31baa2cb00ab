using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// Represents an object of the user management.
	/// </summary>
	internal class DeviceRightsObject : IDeviceRightsObject
	{
		#region Fields

		/// <summary>
		/// Name of the object.
		/// </summary>
		private string _stName;

		/// <summary>
		/// Parent object of this object.
		/// </summary>
		private IDeviceRightsObject _parentObject;

		/// <summary>
		/// Child objects of this object.
		/// </summary>
		private IDeviceRightsObject[] _childObjects = new IDeviceRightsObject[0];

		/// <summary>
		/// Explicitly allowed permissions set for this object and certain groups.
		/// </summary>
		private LDictionary<string, DevicePermissions> _explicitelyAllowedPermissions =
			new LDictionary<string, DevicePermissions>();

		/// <summary>
		/// Explicitly denied permissions set for this object and certain groups.
		/// </summary>
		private LDictionary<string, DevicePermissions> _explicitelyDeniedPermissions =
			new LDictionary<string, DevicePermissions>();
		#endregion

		#region Construction

		/// <summary>
		/// Intializes a new instance of the DeviceRightsObject class.
		/// </summary>
		internal DeviceRightsObject() { }

		/// <summary>
		/// Initializes a new instance of the DeviceRightsObject class from an XmlElement.
		/// </summary>
		/// <param name="droParent">Parent right management object.</param>
		/// <param name="element">Specifies from which XmlElement the rights management object should be constructed.</param>
		/// <exception cref="ArgumentNullException">element is null.</exception>
		internal DeviceRightsObject(DeviceRightsObject droParent, System.Xml.XmlElement element)
		{
			// A null element throws before any field is set, so the object is never half-built.
			if (element == null) throw new ArgumentNullException("element");

			// Nested Object elements get this instance as parent through the recursive call below,
			// so one root element builds the whole tree.
			_parentObject = droParent;

			// GetAttribute gives an empty string, never null, when Name is missing, so Name is not
			// null after loading from XML.
			_stName = element.GetAttribute("Name");

			LList<DeviceRightsObject> childs = new LList<DeviceRightsObject>();
			// Only Allowed, Denied and Object elements are read. Text, comments and elements with
			// other names are skipped.
			foreach (System.Xml.XmlNode node in element.ChildNodes)
			{
				if (node is System.Xml.XmlElement && node.Name == "Allowed")
				{
					System.Xml.XmlElement childElement = (System.Xml.XmlElement) node;
					string stGroup = childElement.GetAttribute("Group");
					DevicePermissions permissions = XmlHelper.ReadPermissionsAttribute(childElement);
					// A repeated Group overwrites the earlier entry, so the last element for a
					// group wins.
					_explicitelyAllowedPermissions[stGroup] = permissions;
				}
				else if (node is System.Xml.XmlElement && node.Name == "Denied")
				{
					System.Xml.XmlElement childElement = (System.Xml.XmlElement)node;
					string stGroup = childElement.GetAttribute("Group");
					DevicePermissions permissions = XmlHelper.ReadPermissionsAttribute(childElement);
					_explicitelyDeniedPermissions[stGroup] = permissions;
				}
				else if (node is System.Xml.XmlElement && node.Name == "Object")
				{
					// The recursion goes as deep as the XML nesting.
					DeviceRightsObject childObject = new DeviceRightsObject(this, (System.Xml.XmlElement) node);
					childs.Add(childObject);
				}
			}
			// Children keep their document order.
			_childObjects = childs.ToArray();
		}

		/// <summary>
		/// Changes the name of this object.
		/// </summary>
		/// <param name="stName">New name.</param>
		/// <exception cref="ArgumentNullException">stName is null.</exception>
		internal void SetName(string stName)
		{
			if (stName == null) throw new ArgumentNullException("stName");
			_stName = stName;
		}
		
		/// <summary>
		/// Changes the parent object of this object.
		/// </summary>
		/// <param name="parentObject">New parent object.</param>
		internal void SetParentObject(IDeviceRightsObject parentObject)
		{
			// Only this side of the link changes. The ChildObjects of the old or new parent are
			// not touched here.
			_parentObject = parentObject;
		}

		/// <summary>
		/// Changes the child object of this object.
		/// </summary>
		/// <param name="childObjects">New child object.</param>
		/// <exception cref="ArgumentNullException">childObjects is null.</exception>
		internal void SetChildObjects(IDeviceRightsObject[] childObjects)
		{
			if (childObjects == null) throw new ArgumentNullException("childObjects");
			// The array is stored as given, so later changes by the caller show through
			// ChildObjects.
			_childObjects = childObjects;
		}

		#endregion

		#region IDeviceRightsObject implementation

		/// <summary>
		/// Gets the name of this object.
		/// </summary>
		public string Name
		{
			get { return _stName; }
		}

		/// <summary>
		/// Gets the parent object of this object.
		/// </summary>
		public IDeviceRightsObject ParentObject
		{
			get { return _parentObject; }
		}
		
		/// <summary>
		/// Gets the child objects of this object.
		/// </summary>
		public IDeviceRightsObject[] ChildObjects
		{
			// This returns the stored array itself, so writing to its elements changes this
			// object's children.
			get { return _childObjects; }
		}
		
		/// <summary>
		/// Gets the explicitely set permissions for a group.
		/// </summary>
		/// <param name="stGroup">Group.</param>
		/// <param name="explicitelyAllowedPermissions">Defines explicitely allowed permissions.</param>
		/// <param name="explicitelyDeniedPermissions">Defines explicitely denied permissions.</param>
		/// <returns>True if there are explicitely set permissions for the group; otherwise false.</returns>
		/// <exception cref="ArgumentNullException">stGroup is null.</exception>
		public bool GetPermissions(string stGroup, out DevicePermissions explicitelyAllowedPermissions, out DevicePermissions explicitelyDeniedPermissions)
		{
			if (stGroup == null) throw new ArgumentNullException("stGroup");

			// True when the group has an allowed or a denied entry. A mask without an entry for
			// the group is given as zero.
			if (_explicitelyAllowedPermissions.ContainsKey(stGroup) || _explicitelyDeniedPermissions.ContainsKey(stGroup))
			{
				explicitelyAllowedPermissions = _explicitelyAllowedPermissions.ContainsKey(stGroup) ? _explicitelyAllowedPermissions[stGroup] : (DevicePermissions)0;
				explicitelyDeniedPermissions = _explicitelyDeniedPermissions.ContainsKey(stGroup) ? _explicitelyDeniedPermissions[stGroup] : (DevicePermissions)0;
				return true;
			}
			else
			{
				explicitelyAllowedPermissions = 0;
				explicitelyDeniedPermissions = 0;
				return false;
			}
		}

		/// <summary>
		/// Sets the explicitely set permissions for a group.
		/// </summary>
		/// <param name="stGroup">Group.</param>
		/// <param name="explicitelyAllowedPermissions">Defines explicitely allowed permissions.</param>
		/// <param name="explicitelyDeniedPermissions">Defines explicitely denied permissions.</param>
		/// <exception cref="ArgumentNullException">stGroup is null.</exception>
		public void SetPermissions(string stGroup, DevicePermissions explicitelyAllowedPermissions, DevicePermissions explicitelyDeniedPermissions)
		{
			if (stGroup == null) throw new ArgumentNullException("stGroup");
			// Both maps are written together, so GetPermissions finds the group afterwards.
			_explicitelyAllowedPermissions[stGroup] = explicitelyAllowedPermissions;
			_explicitelyDeniedPermissions[stGroup] = explicitelyDeniedPermissions;
		}
		
		/// <summary>
		/// Gets the groups for which permissions are explicitely supported.
		/// </summary>
		public string[] Groups
		{
			// A group that appears only under Denied is listed too.
			get
			{
				LList<string> groups = new LList<string>(_explicitelyAllowedPermissions.Keys);
				foreach (string stGroup in _explicitelyDeniedPermissions.Keys)
					if (!groups.Contains(stGroup))
						groups.Add(stGroup);
				return groups.ToArray();
			}
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Saves the rights object to permanent storage.
		/// </summary>
		/// <param name="writer">XmlWriter with which the storage is accessed.</param>
		/// <exception cref="ArgumentNullException">writer is null.</exception>
		internal void Save(System.Xml.XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			// The layout matches what the constructor reads: all Allowed entries, then all Denied
			// entries, then nested Object elements.
			writer.WriteStartElement("Object");
			writer.WriteAttributeString("Name", _stName);
			foreach (KeyValuePair<string, DevicePermissions> pair in _explicitelyAllowedPermissions)
			{
				writer.WriteStartElement("Allowed");
				writer.WriteAttributeString("Group", pair.Key);
				XmlHelper.WritePermissionsAttribute(pair.Value, writer);
				writer.WriteEndElement(); // Allowed
			}
			foreach (KeyValuePair<string, DevicePermissions> pair in _explicitelyDeniedPermissions)
			{
				writer.WriteStartElement("Denied");
				writer.WriteAttributeString("Group", pair.Key);
				XmlHelper.WritePermissionsAttribute(pair.Value, writer);
				writer.WriteEndElement(); // Denied
			}
			// The foreach casts each child to DeviceRightsObject, so any other IDeviceRightsObject
			// in the array throws InvalidCastException here.
			foreach (DeviceRightsObject child in _childObjects)
			{
				child.Save(writer);
			}
			
			writer.WriteEndElement(); // Object
		}

		#endregion

	}
}
