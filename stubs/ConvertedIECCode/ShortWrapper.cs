// Part of the stand-in for the platform: the by-reference wrapper of a short of the converted IEC code
// (the missing ConvertedIECCode assembly): the called function writes the value, the caller reads it.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public class ShortWrapper
    {
        public short value;

        public ShortWrapper()
        {
        }

        public ShortWrapper(short value)
        {
            this.value = value;
        }
    }
}
