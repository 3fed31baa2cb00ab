using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Logging;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	#region ComponentList


	/// <summary>
	/// Maps component ids to their ComponentInfo objects. Keys are boxed uint values, so a lookup
	/// with an int of the same value does not match them.
	/// </summary>
	internal class ComponentList
	{
		#region Members

		Hashtable _htComponents = new Hashtable();

		#endregion


		#region Methods

		#region Public

		/// <summary>
		/// Deletes all components
		/// </summary>
		public void Clear()
		{
			_htComponents.Clear();
		}

		/// <summary>
		/// True if the requested component is already known in this list otherwise false.
		/// </summary>
		/// <param name="uiCmpId">untique ComponentId</param>
		/// <returns>True if the requested component is already known in this list otherwise false.</returns>
		public bool Contains(uint uiCmpId)
		{
			return _htComponents.Contains(uiCmpId);
		}

		/// <summary>
		/// adds a new ComponentInfo for a known identifier of loggercomponent.
		/// </summary>
		/// <param name="uiCmpId">unique ComponentId</param>
		public ComponentInfo Add(uint uiCmpId)
		{
			ComponentInfo component = new ComponentInfo(uiCmpId);
			// Hashtable.Add throws ArgumentException for an id that is already present, so check
			// Contains before adding.
			_htComponents.Add(uiCmpId, component);
			return component;
		}

		/// <summary>
		/// Returns a ComponentInfo object for the requeted complnentId.
		/// </summary>
		public ComponentInfo this[uint uiCmpId]
		{
			get
			{
				// An unknown id gives null here rather than an exception.
				return (ComponentInfo)_htComponents[uiCmpId];
			}
		}
		/// <summary>
		/// Returns all CmpIds in a collection.
		/// </summary>
		public ICollection Keys
		{
			get
			{
				return _htComponents.Keys;
			}
		}
		#endregion //Public
		#region Internal
		/// <summary>
		/// Removes all Eventhandler from Objects
		/// </summary>
		public void ClearEvents()
		{
			// Only the stored ComponentInfo objects are affected; the list keeps its entries.
			foreach (ComponentInfo info in _htComponents.Values)
			{
				info.ClearEvents();
			}
		}
		#endregion //Internal
		#endregion //Methods

	}
	#endregion //class ComponentList

}
