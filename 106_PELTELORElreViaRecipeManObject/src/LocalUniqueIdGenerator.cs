/*
 * Provides IUniqueIdGenerator through explicit interface members that each forward to the
 * DefaultUniqueIdGenerator method of the same name.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.RecipeManObject
{
    internal class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
    { 
        #region IUniqueIdGenerator 
        /// <summary>
        /// Calls made through the interface reach these wrappers, which pass arguments and results
        /// through to the base implementation unchanged.
        /// </summary>
        void IUniqueIdGenerator.Reset()
        {
            base.Reset();
        }
        long IUniqueIdGenerator.GetNext(bool reserve)
        {
            return base.GetNext(reserve);
        }
        void IUniqueIdGenerator.Use(long id)
        {
            base.Use(id);
        }
        bool IUniqueIdGenerator.IsUsed(long id)
        {
            return base.IsUsed(id);
        }
        void IUniqueIdGenerator.RestoreFromString(string stData)
        {
            base.RestoreFromString(stData);
        }
        string IUniqueIdGenerator.StoreToString()
        {
            return base.StoreToString();
        }
        #endregion // IUniqueIdGenerator
    }
}
