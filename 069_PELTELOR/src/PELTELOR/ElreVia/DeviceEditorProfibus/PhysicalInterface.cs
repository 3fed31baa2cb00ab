/*
 * Holds an interface type code and two untyped tables of transmission and reaction delays.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class PhysicalInterface
    {
        public long lInterfaceType;
        public System.Collections.Hashtable htTransmissionDelay = new System.Collections.Hashtable(); //bit per byte
        public System.Collections.Hashtable htReactionDelay = new System.Collections.Hashtable(); //bit per byte
    }
}
