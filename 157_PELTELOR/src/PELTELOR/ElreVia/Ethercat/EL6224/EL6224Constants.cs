/*
 * Holds one shared numeric ID, IOLinkIdentParamID, set to 1003.
 */
namespace PELTELOR.ElreVia.Ethercat.EL6224
{
    public class EL6224Constants
    {
        public EL6224Constants()
        {

        }

        public static int IOLinkIdentParamID = 1003;
    }   
}
