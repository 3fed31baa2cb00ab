/*
 * Implements the unique id generator interface explicitly, forwarding each member unchanged to the
 * DefaultUniqueIdGenerator base. Calls made through the interface therefore behave exactly like
 * the base methods. Reset, id allocation, use tracking and string persistence all come from the
 * base.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.InterfaceObject
{
	/// <summary>
	/// Local specialization of the ElreVia DefaultUniqueIdGenerator
	/// </summary>
	internal class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
	{
		/// <summary>
		/// Standard constructor
		/// </summary>
		public LocalUniqueIdGenerator() { }

		#region Interface members of IUniqueIdGenerator
		void IUniqueIdGenerator.Reset()
		{
			base.Reset();
		}

		/// <summary>
		/// Register is passed through as given, so the base decides whether the returned id is
		/// marked as used.
		/// </summary>
		long IUniqueIdGenerator.GetNext(bool Register)
		{
			return base.GetNext(Register);
		}

		void IUniqueIdGenerator.Use(long nId)
		{
			base.Use(nId);
		}

		bool IUniqueIdGenerator.IsUsed(long nId)
		{
			return base.IsUsed(nId);
		}

		void IUniqueIdGenerator.RestoreFromString(string stData)
		{
			base.RestoreFromString(stData);
		}

		string IUniqueIdGenerator.StoreToString()
		{
			return base.StoreToString();
		}
		#endregion
	}
}
