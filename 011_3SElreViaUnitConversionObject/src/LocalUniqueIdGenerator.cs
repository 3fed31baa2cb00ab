/*
 * Exposes DefaultUniqueIdGenerator through explicit IUniqueIdGenerator members, so callers that
 * hold the interface get the base behaviour; each member passes its argument to the base method of
 * the same name and returns its result.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.UnitConversionObject
{
	class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
	{
		#region IUniqueIdGenerator-Members

		void IUniqueIdGenerator.Reset()
		{
			base.Reset();
		}

		long IUniqueIdGenerator.GetNext(bool e)
		{
			return base.GetNext(e);
		}

		void IUniqueIdGenerator.Use(long e)
		{
			base.Use(e);
		}

		bool IUniqueIdGenerator.IsUsed(long e)
		{
			return base.IsUsed(e);
		}

		void IUniqueIdGenerator.RestoreFromString(string e)
		{
			base.RestoreFromString(e);
		}

		string IUniqueIdGenerator.StoreToString()
		{
			return base.StoreToString();
		}
		#endregion
	}
}
