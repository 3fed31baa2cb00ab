// Part of the stand-in for the platform: the two-dimensional array function block of generated visualization code
// (the missing VisuInterfaceExtensions assembly), as far as part 082 calls it.
namespace PELTELOR.ElreVia.VisuInterfaceExtensions
{
    using PELTELOR.ElreVia.ConvertedIECCode;

    public interface IVisuFbAnalyzeTwoDimensionalArray
    {
        void SetLowerBoundX(int value, IGlobalContext globalContext);
        void SetUpperBoundX(int value, IGlobalContext globalContext);
        void SetLowerBoundY(int value, IGlobalContext globalContext);
        void SetUpperBoundY(int value, IGlobalContext globalContext);
    }
}
