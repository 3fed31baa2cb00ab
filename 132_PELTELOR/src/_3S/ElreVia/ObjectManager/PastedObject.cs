/*
 * Describes one object being pasted. It keeps the original parent guid, object guid and name next
 * to their current values, so that callers can remap guids and rename the object before insertion.
 * ReplaceGuid rewrites matching guids in the current parent, the object guid and the parent
 * entries of any SVFoldersProperty.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class PastedObject : IPastedObject2
	{
		private Guid _oldParentSVNodeGuid;
		private Guid _parentSVNodeGuid;
		private Guid _oldObjectGuid;
		private Guid _objectGuid;
		private IObject _obj;
		private string _stName;
		private string _stNameNew;
		private IObjectProperty[] _properties;
		private int _nPastePosition;
		private Guid _srcParentSVNodeGuid;
		private int _iSrcChildIndex;

		/// <summary>
		/// The old and current guids start out equal. A paste position of -1 means none has been
		/// set yet.
		/// </summary>
		public PastedObject(Guid parentSVNodeGuid, Guid srcParentSVNodeGuid, int iSrcChildIndex, Guid objectGuid, IObject obj, string stName, IObjectProperty[] properties)
		{
			_parentSVNodeGuid = parentSVNodeGuid;
			_oldParentSVNodeGuid = _parentSVNodeGuid;
			_objectGuid = objectGuid;
			_oldObjectGuid = _objectGuid;
			_obj = obj;
			_stName = stName;
			_stNameNew = stName;
			_properties = properties;
			_nPastePosition = -1;
			_srcParentSVNodeGuid = srcParentSVNodeGuid;
			_iSrcChildIndex =iSrcChildIndex;
		}

		/// <summary>
		/// Compares against the current values only, so OldParentSVNodeGuid and OldObjectGuid
		/// always keep the guids passed to the constructor. _properties must not be null, because
		/// it is enumerated.
		/// </summary>
		public void ReplaceGuid(Guid oldGuid, Guid newGuid)
		{
			if (_parentSVNodeGuid == oldGuid) _parentSVNodeGuid = newGuid;
			if (_objectGuid == oldGuid) _objectGuid = newGuid;
			foreach (IObjectProperty property in _properties) {
				if (property is SVFoldersProperty) {
					SVFoldersProperty svFoldersProperty = (SVFoldersProperty) property;
					Guid[] guids = svFoldersProperty.StructuredViews;
					System.Diagnostics.Debug.Assert(guids != null);
					// In each structured view of the property, a parent equal to oldGuid is
					// replaced by newGuid.
					foreach (Guid guid in guids) {
						if (svFoldersProperty.GetParentObject(guid) == oldGuid) svFoldersProperty.SetParentObject(guid, newGuid);
					}
				}
			}
		}

		#region IPastedObject Members

		public Guid OldParentSVNodeGuid
		{
			get { return _oldParentSVNodeGuid; }
		}

		public Guid ParentSVNodeGuid
		{
			get { return _parentSVNodeGuid; }
			set { _parentSVNodeGuid = value; }
		}

		public Guid OldObjectGuid
		{
			get { return _oldObjectGuid; }
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		public int PastePosition
		{
			get { return _nPastePosition; }
			set { _nPastePosition = value; }
		}

		public IObject Object
		{
			get { return _obj; }
			set { _obj = value; }
		}

		public string Name
		{
			get { return _stNameNew; }
		}

		public IObjectProperty[] Properties
		{
			get { return _properties; }
		}

		public bool NameChanged
		{
			// The comparison ignores case, so renaming "Pump" to "PUMP" reports no change.
			get { return (string.Compare(_stName, _stNameNew, true) != 0); }
		}

		public Guid SrcParentSVNodeGuid
		{
			get { return _srcParentSVNodeGuid; }
		}

		public int SrcChildIndex
		{
			get { return _iSrcChildIndex; }
		}

		/// <summary>
		/// Builds a new array that leaves out every property whose type guid matches, keeping the
		/// order of the rest. If nothing matches, the contents stay the same.
		/// </summary>
		public void RemoveProperty(Guid gdProperty)
		{
			LList<IObjectProperty> list = new LList<IObjectProperty>();
			foreach (IObjectProperty p in _properties) {
				if (gdProperty != TypeGuidAttribute.FromObject(p).Guid)
					list.Add(p);
			}
			_properties = list.ToArray();
		}

		#endregion

		#region IPastedObject2 Members

		public void ChangeName(string stNameNew)
		{
			_stNameNew = stNameNew;
		}

		#endregion
	}
}
