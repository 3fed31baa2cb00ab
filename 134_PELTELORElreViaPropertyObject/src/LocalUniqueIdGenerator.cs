/*
 * Exposes the inherited default unique-ID generator through explicit IUniqueIdGenerator members,
 * each forwarding straight to the base implementation, so callers holding the interface get the
 * same reset, allocation, reservation and string save/restore behaviour.
 */
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.PropertyObject
{
	/// <summary>
	/// Local UUID generator
	/// </summary>
	internal class LocalUniqueIdGenerator : PELTELOR.ElreVia.Utilities.DefaultUniqueIdGenerator, PELTELOR.ElreVia.Core.Objects.IUniqueIdGenerator
	{
		public LocalUniqueIdGenerator()
		{ }

		void IUniqueIdGenerator.Reset()
		{
			base.Reset();
		}

		long IUniqueIdGenerator.GetNext(bool c)
		{
			return base.GetNext(c);
		}

		void IUniqueIdGenerator.Use(long c)
		{
			base.Use(c);
		}

		bool IUniqueIdGenerator.IsUsed(long c)
		{
			return base.IsUsed(c);
		}

		void IUniqueIdGenerator.RestoreFromString(string c)
		{
			base.RestoreFromString(c);
		}

		string IUniqueIdGenerator.StoreToString()
		{
			return base.StoreToString();
		}
	};
}
