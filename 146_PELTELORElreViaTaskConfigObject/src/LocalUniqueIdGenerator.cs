/*
 * Exposes DefaultUniqueIdGenerator through explicit IUniqueIdGenerator implementations, each
 * forwarding unchanged to the base method, so ID allocation, usage tracking and string persistence
 * all behave as in the base class.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TaskConfigObject
{
	public class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
	{
		void IUniqueIdGenerator.Reset()
		{
			base.Reset();
		}

		long IUniqueIdGenerator.GetNext(bool bContinuous)
		{
			return base.GetNext(bContinuous);
		}

		void IUniqueIdGenerator.Use(long lId)
		{
			base.Use(lId);
		}

		bool IUniqueIdGenerator.IsUsed(long lId)
		{
			return base.IsUsed(lId);
		}

		void IUniqueIdGenerator.RestoreFromString(string stPersistedObjects)
		{
			base.RestoreFromString(stPersistedObjects);
		}

		string IUniqueIdGenerator.StoreToString()
		{
			return base.StoreToString();
		}
	}
}
