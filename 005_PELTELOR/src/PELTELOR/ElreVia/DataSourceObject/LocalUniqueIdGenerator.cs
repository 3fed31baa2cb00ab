/*
 * Exposes DefaultUniqueIdGenerator through IUniqueIdGenerator by explicit interface members that
 * each forward to the same-named base method, so ids issued, marked used, stored or restored all
 * share the base generator's state.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DataSourceObject
{
    internal class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
    {
        void IUniqueIdGenerator.Reset()
        {
            base.Reset();
        }

        long IUniqueIdGenerator.GetNext(bool shouldBeUsed)
        {
            return base.GetNext(shouldBeUsed);
        }

        void IUniqueIdGenerator.Use(long id)
        {
            base.Use(id);
        }

        bool IUniqueIdGenerator.IsUsed(long id)
        {
            return base.IsUsed(id);
        }

        void IUniqueIdGenerator.RestoreFromString(string stRestore)
        {
            base.RestoreFromString(stRestore);
        }

        string IUniqueIdGenerator.StoreToString()
        {
            return base.StoreToString();
        }

    }
}
