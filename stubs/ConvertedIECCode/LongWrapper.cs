// Part of the stand-in for the platform: the by-reference wrapper of a long of the converted IEC code
// (the missing ConvertedIECCode assembly): the called function writes the value, the caller reads it.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public class LongWrapper
    {
        public long value;

        public LongWrapper()
        {
        }

        public LongWrapper(long value)
        {
            this.value = value;
        }
    }
}
