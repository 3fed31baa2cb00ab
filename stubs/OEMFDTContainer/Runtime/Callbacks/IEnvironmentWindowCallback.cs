// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the DTM user interface's side of a window
// that the frame hosts it in (asked before the window closes).
namespace OEMFDTContainer.Runtime.Callbacks
{
    public interface IEnvironmentWindowCallback
    {
        void CloseRequest(bool bForce);
    }

    public interface IEnvironmentWindowCallback2 : IEnvironmentWindowCallback
    {
        void CloseRequest(bool bForce, bool bByUser);
    }
}
