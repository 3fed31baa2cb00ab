// Part of the stand-in for the platform: the item interfaces of the network languages (FBD, LD, IL)
// that part 111 implements: an item with an id, and its editing marks.
namespace PELTELOR.ElreVia.NWLObject
{
    public interface INWLItem
    {
        long Id { get; set; }
    }

    public interface IModification
    {
        bool Added { get; set; }

        bool Deleted { get; set; }

        bool Changed { get; set; }

        bool Accepted { get; set; }

        bool DeletedAfter { get; set; }

        bool DeletedBefore { get; set; }
    }
}
