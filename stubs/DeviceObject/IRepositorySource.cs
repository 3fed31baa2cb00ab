// Part of the stand-in for the platform: a location of the device repository (a folder, given as
// file: URL) and the ordered list of locations.
using System.Collections;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IRepositorySource
    {
        string RepositoryName { get; set; }

        string LocationUrl { get; set; }

        /// <summary>The location the program brings (it can't be renamed, moved or removed).</summary>
        bool Internal { get; }
    }

    /// <summary>The IRepositorySource entries, the first taking precedence.</summary>
    public interface IRepositorySourceCollection : ICollection
    {
        IRepositorySource this[int nIndex] { get; }

        IRepositorySource AddRepositorySource(string stName);

        void RemoveRepositorySource(IRepositorySource src);

        /// <summary>Removes the location, with bDestroy its folder too.</summary>
        void RemoveRepositorySource(IRepositorySource src, bool bDestroy);

        void MoveRepository(IRepositorySource src, int nIndex);
    }
}
