/*
 * Exposes DefaultUniqueIdGenerator through explicit IUniqueIdGenerator implementations. Each one
 * forwards to the base member of the same name, so all id allocation, usage tracking and string
 * persistence behaviour comes from the base class.
 */
namespace PELTELOR.ElreVia.MethodObject
{
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Utilities;

    /// <summary>
    /// only used for IUniqueIdGenerator
    /// </summary>
    internal class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
    {
        void IUniqueIdGenerator.Reset()
        {
            base.Reset();
        }

        //intentionally hidden
        long IUniqueIdGenerator.GetNext(bool markAsUsed)
        {
            // markAsUsed is passed through unchanged; the base class decides whether the returned
            // id is recorded.
            return base.GetNext(markAsUsed);
        }

        //intentionally hidden
        void IUniqueIdGenerator.Use(long id)
        {
            base.Use(id);
        }

        //intentionally hidden
        bool IUniqueIdGenerator.IsUsed(long id)
        {
            return base.IsUsed(id);
        }

        //intentionally hidden
        void IUniqueIdGenerator.RestoreFromString(string idsizedged)
        {
            base.RestoreFromString(idsizedged);
        }
        //intentionally hidden
        string IUniqueIdGenerator.StoreToString()
        {
            return base.StoreToString();
        }

    }
}
