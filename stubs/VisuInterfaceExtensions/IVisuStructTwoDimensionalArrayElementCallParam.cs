// Part of the stand-in for the platform: the call parameters of the two-dimensional array element in generated
// visualization code (the missing VisuInterfaceExtensions assembly), as far as part 082 reads and writes them.
namespace PELTELOR.ElreVia.VisuInterfaceExtensions
{
    public interface IVisuStructTwoDimensionalArrayElementCallParam
    {
        short Get_m_icalltype();
        IVisuFbAnalyzeTwoDimensionalArray Get_m_pvisufbanalyzetwodimensionalarray();
        bool Get_m_xenablemonitoring();
        int Get_m_diyindexfrom();
        int Get_m_diyindexto();
        int Get_m_diindexx();
        int Get_m_diindexy();
        float Get_m_rvalue();
        void Set_m_rvalue(float value);
        void Set_m_svalue(string value);
        object Get_m_pbyvalue();
        void Set_m_pbyvalue(object value);
        short Get_m_itype();
        void Set_m_itype(short value);
        void Set_m_xtypemismatch(bool value);
        void Set_m_xindexoutofbounds(bool value);
        void Set_m_dichecksum(int value);
    }
}
