/*
 * Exposes DefaultUniqueIdGenerator through IUniqueIdGenerator with explicit interface members,
 * each forwarding unchanged to the base method of the same name for reset, id allocation, use
 * tracking and string persistence.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualObject
{
	class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
	{
		#region IUniqueIdGenerator Members

		void IUniqueIdGenerator.Reset()
		{
			base.Reset();
		}

		long IUniqueIdGenerator.GetNext(bool alsoUse)
		{
			return base.GetNext(alsoUse);
		}

		void IUniqueIdGenerator.Use(long id)
		{
			base.Use(id);
		}

		bool IUniqueIdGenerator.IsUsed(long id)
		{
			return base.IsUsed(id);
		}

		void IUniqueIdGenerator.RestoreFromString(string store)
		{
			base.RestoreFromString(store);
		}

		string IUniqueIdGenerator.StoreToString()
		{
			return base.StoreToString();
		}

		#endregion
	}
}
