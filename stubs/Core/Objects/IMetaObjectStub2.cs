// Part of the stand-in for the platform: the interface IMetaObjectStub2 of the visualization (part 073 names it; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IMetaObjectStub2 : IMetaObjectStub
    {
        /// <summary>The time of the object's last change (as IMetaObject3.TimeStamp).</summary>
        long TimeStamp { get; }
    }
}
