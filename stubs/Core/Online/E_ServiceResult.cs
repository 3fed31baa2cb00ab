// Part of the stand-in for the platform: the result codes that a target sends in a service reply.
namespace PELTELOR.ElreVia.Core.Online
{
    public enum E_ServiceResult : ushort
    {
        _ERR_LOGIN_REQUIRED = 0x17,
        _ERR_UNKNOWN_COMMAND_GROUP = 0x301,
        _ERR_UNKNOWN_COMMAND_ELEMENT = 0x302
    }
}
