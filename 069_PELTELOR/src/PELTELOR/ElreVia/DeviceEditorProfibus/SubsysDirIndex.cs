/*
 * Pairs an index type code with a subsystem type code.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class SubsysDirIndex
    {
        public long lTypeofIndex;
        public long lTypeofSubsys;
    }
}
