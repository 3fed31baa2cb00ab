using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// This class extends the <see cref="DefaultUniqueIdGenerator"/> implementation with support for batch UniqueId-generation.
	/// </summary>
	class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
	{
		#region IUniqueIdGenerator Members

		/// <summary>
		/// Clears all used ID's.
		/// </summary>
		void IUniqueIdGenerator.Reset()
		{
			// Each explicit member forwards to the base method of the same name, so calls through
			// IUniqueIdGenerator and through the class behave alike.
			base.Reset();
		}

		/// <summary>
		/// Generates a unique ID.
		/// </summary>
		/// <param name="bReserve">True to put the generated ID immediately into the list of the reserved ids</param>
		/// <returns>A unique ID.</returns>
		long IUniqueIdGenerator.GetNext(bool bReserve)
		{
			return base.GetNext(bReserve);
		}

		/// <summary>
		/// Marks the given ID as used. Call this method to tell the UniqueIdGenerator to supress the ID which was used externally.
		/// </summary>
		/// <param name="id">ID to be marked as used.</param>
		void IUniqueIdGenerator.Use(long id)
		{
			base.Use(id);
		}

		/// <summary>
		/// Returns true if the given ID has already been used (reserved or taken).
		/// </summary>
		/// <param name="id">ID to be tested.</param>
		/// <returns></returns>
		bool IUniqueIdGenerator.IsUsed(long id)
		{
			return base.IsUsed(id);
		}

		/// <summary>
		/// Restores the generator from a temporary position string.
		/// </summary>
		void IUniqueIdGenerator.RestoreFromString(string stState)
		{
			// Expects a string produced by StoreToString.
			base.RestoreFromString(stState);
		}

		/// <summary>
		/// Stores the current generator position to a temporary string.
		/// </summary>
		string IUniqueIdGenerator.StoreToString()
		{
			return base.StoreToString();
		}

		#endregion
	}
}
