/*
 * Pairs an offset with a block of constant bytes; data stays null until assigned.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class ExtUserPrmDataConst
    {
        public ExtUserPrmDataConst(long lOffset)
        {
            this.lOffset = lOffset;
        }

        public long lOffset;
        public byte[] data;
    }
}
