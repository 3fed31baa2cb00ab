// Part of the stand-in for the platform: the parameter interfaces of versions 14 and 15 (they add nothing
// that the parts use beyond IParameter13), which the stand-in device's parameters implement.
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IParameter14 : IParameter13
    {
        /// <summary>Marks the parameter as a logical one (no channel of the physical device).</summary>
        void SetLogicalParameter(bool bLogical);
    }

    public interface IParameter15 : IParameter14 { }
}
