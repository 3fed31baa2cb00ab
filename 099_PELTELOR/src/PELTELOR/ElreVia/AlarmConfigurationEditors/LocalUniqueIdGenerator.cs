/*
 * Exposes DefaultUniqueIdGenerator through an explicit IUniqueIdGenerator implementation, where
 * each of the six members forwards to the matching base method.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors
{
    /// <summary>
    /// Because the implementation is explicit, these members are reachable only through an
    /// IUniqueIdGenerator reference.
    /// </summary>
    internal sealed class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
    {
        void IUniqueIdGenerator.Reset()
        {
            base.Reset();
        }

        long IUniqueIdGenerator.GetNext(bool fAllowInRestore)
        {
            return base.GetNext(fAllowInRestore);
        }

        void IUniqueIdGenerator.Use(long id)
        {
            base.Use(id);
        }

        bool IUniqueIdGenerator.IsUsed(long id)
        {
            return base.IsUsed(id);
        }

        void IUniqueIdGenerator.RestoreFromString(string restoreData)
        {
            base.RestoreFromString(restoreData);
        }

        string IUniqueIdGenerator.StoreToString()
        {
            return base.StoreToString();
        }
    }
}
