// Part of the stand-in for the platform: the call parameters of a combo box element in generated visualization code
// (the missing VisuInterfaceExtensions assembly), as far as part 082 names them.
namespace PELTELOR.ElreVia.VisuInterfaceExtensions
{
    public interface IVisuStructElementCallParam
    {
        /// <summary>Sets the selection text shown by the combo box.</summary>
        void Set_pstseltext(char[] value);
    }
}
