using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// One record of a multiple addition (AddMultipleObjectsAction): what to add where, and the
	/// callbacks that report the outcome of each pass.
	/// </summary>
	internal interface IMultipleAdditionData
	{
		ParentInfo GetParentInfo();
		Guid ExpectedGuid { get; }
		string Name { get; }
		Type ObjectType { get; }
		IObject GetObject();
		IObjectProperty[] GetProperties();
		IPastedObject PastedObject { get; }
		int Index { get; }
		void WasAdded(Guid actualGuid);
		void WasMerged(Guid mergeTarget);
		void ChildrenAdded();
		void Loaded();
		void ExceptionDuringAddition(Exception ex);
		void ExceptionDuringEvent(Exception ex);
		void EventsCalled();
	}
}
