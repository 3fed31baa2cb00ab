/*
 * Declares IETCNotification, an interface with no members to implement.
 */
namespace PELTELOR.ElreVia.Ethercat
{
    public interface IETCNotification
    {
    }
}
