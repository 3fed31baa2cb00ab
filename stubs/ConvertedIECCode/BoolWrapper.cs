// Part of the stand-in for the platform: the by-reference wrapper of a bool of the converted IEC code
// (the missing ConvertedIECCode assembly): the called function writes the value, the caller reads it.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public class BoolWrapper
    {
        public bool value;

        public BoolWrapper()
        {
        }

        public BoolWrapper(bool value)
        {
            this.value = value;
        }
    }
}
