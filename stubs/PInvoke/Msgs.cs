// Part of the stand-in for the platform: the window message numbers of the platform's PInvoke
// library (the edit messages that a command sends to a focused text box or combo box).
namespace PELTELOR.ElreVia.PInvoke
{
    public enum Msgs
    {
        WM_CUT = 0x0300,
        WM_COPY = 0x0301,
        WM_PASTE = 0x0302,
        WM_CLEAR = 0x0303,
        WM_UNDO = 0x0304
    }
}
