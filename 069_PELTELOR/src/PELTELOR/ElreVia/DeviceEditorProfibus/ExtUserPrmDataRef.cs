/*
 * Pairs an offset with a reference number, which defaults to 0.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class ExtUserPrmDataRef
    {
        public ExtUserPrmDataRef(long lOffset)
        {
            this.lOffset = lOffset;
        }

        public long lOffset;
        public long lRefNumber;
    }
}
