// Part of the stand-in for the platform: the HMI editors' controller (part 073, not built), as far as the data sources (part 005) allow implicit changes.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IHMIController
    {
    }

    public interface IHMIController2 : IHMIController
    {
        void AllowImplicitChanges(bool bAllow);
    }
}
