/*
 * Implements every IUniqueIdGenerator member explicitly by forwarding to the
 * DefaultUniqueIdGenerator base. Calls made through the interface therefore get the base class's
 * ID allocation, usage tracking and string persistence.
 */
namespace PELTELOR.ElreVia.TransitionObject
{
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Utilities;

    /// <summary>
    /// Implements the IUniqueIdGenerator interface to create only unique IDs
    /// </summary>
    class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
    {
		
		void IUniqueIdGenerator.Reset()
		{
			base.Reset();
		}
		
		long IUniqueIdGenerator.GetNext (bool saveAsUsed) 
		{
			return base.GetNext(saveAsUsed);
		}
		
		void IUniqueIdGenerator.Use(long id)
		{
			base.Use(id);
		}
		
		bool IUniqueIdGenerator.IsUsed(long id)
		{
			return base.IsUsed(id);
		}
		
		/// <summary>
		/// Takes the string produced by StoreToString.
		/// </summary>
		void IUniqueIdGenerator.RestoreFromString(string aStringRepresentation)
		{
			base.RestoreFromString(aStringRepresentation);
		}
		
		string IUniqueIdGenerator.StoreToString()
		{
			return base.StoreToString();
		}
    }
}
