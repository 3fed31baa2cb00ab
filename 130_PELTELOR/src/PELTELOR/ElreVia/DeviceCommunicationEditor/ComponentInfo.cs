using System;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>Contains information about a corresponding own log component.</summary>
	public class ComponentInfo:AbstractCategory
	{
		private uint _uiCmpId;

		/// <summary>Creates a corresponding own log component info.</summary>
		/// <param name="uiCmpId">The component id of the corresponding own log component.</param>
		public ComponentInfo(uint uiCmpId)
		{
			_uiCmpId		= uiCmpId;
			// uint.MaxValue marks the all-components entry. Any other id stays unnamed until Name
			// is set.
			if (_uiCmpId == uint.MaxValue)
				_stName		= Strings.Logger_AllComponents;
		}

		/// <summary>Gets or sets the name of the component.</summary>
		public override string Name
		{
			get
			{
				// An unnamed component shows its id in hex. For example, id 255 gives "<FF>".
				return _stName ?? string.Format("<{0:X}>", _uiCmpId);
			}
			set
			{
				_stName		= value;
				if (NameChanged != null)
					NameChanged(this, new EventArgs());
			}
		}

		/// <summary>Gets the component id.</summary>
		public uint CmpId
		{
			get
			{
				return _uiCmpId;
			}
		}

		/// <summary>Notifies the name of the component has changed.</summary>
		public event EventHandler NameChanged;

		/// <summary>Removes all event handlers.</summary>
		public void ClearEvents()
		{
			NameChanged	= null;
		}
	}
}
