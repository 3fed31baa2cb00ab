using System.Collections.ObjectModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// The ordered, stored children of a container; it tells when an element is added or removed
	/// (a replaced element is removed, then the new one added). Stored with its container (hence its
	/// TypeGuid).
	/// </summary>
	[TypeGuid("{CBE0479D-DDCB-4973-A4EC-4E03D1135A2D}")]
	public class SFCElementList : Collection<ISFCElement>
	{
		public event SFCElementEventHandler ElementAdded;

		public event SFCElementEventHandler ElementRemoved;

		protected override void InsertItem(int index, ISFCElement item)
		{
			base.InsertItem(index, item);
			if (ElementAdded != null)
				ElementAdded(this, new SFCElementEventArgs(item));
		}

		protected override void RemoveItem(int index)
		{
			ISFCElement item = this[index];
			base.RemoveItem(index);
			if (ElementRemoved != null)
				ElementRemoved(this, new SFCElementEventArgs(item));
		}

		protected override void SetItem(int index, ISFCElement item)
		{
			RemoveItem(index);
			InsertItem(index, item);
		}

		protected override void ClearItems()
		{
			while (Count > 0)
				RemoveItem(Count - 1);
		}
	}
}
