/*
 * Implements IUniqueIdGenerator explicitly, forwarding each of its six members unchanged to the
 * same-named methods inherited from DefaultUniqueIdGenerator, so callers using the interface get
 * exactly the base behavior.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.GVLObject
{
	/////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// IUniqueIdGenerator implementation for GVLObject library.
	/// </summary>
	internal class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
	{
		#region IUniqueIdGenerator Members

		void IUniqueIdGenerator.Reset() {
			base.Reset();
		}

		/// <summary>
		/// The reserve flag is passed through as given.
		/// </summary>
		long IUniqueIdGenerator.GetNext(bool reserve) {
			return base.GetNext(reserve);
		}

		void IUniqueIdGenerator.Use(long id) {
			base.Use(id);
		}

		bool IUniqueIdGenerator.IsUsed(long id) {
			return base.IsUsed(id);
		}

		void IUniqueIdGenerator.RestoreFromString(string strIn) {
			base.RestoreFromString(strIn);
		}

		string IUniqueIdGenerator.StoreToString() {
			return base.StoreToString();
		}
		#endregion
	}
}
