// Part of the stand-in for the platform: a view that declares its names with an auto declare service of its own.
namespace PELTELOR.ElreVia.AutoDeclare
{
    public interface IHasCustomizedAutoDeclareService
    {
        /// <summary>The view's own service; null where the standard one serves.</summary>
        IAutoDeclareService GetCustomizedAutoDeclareService();
    }
}
