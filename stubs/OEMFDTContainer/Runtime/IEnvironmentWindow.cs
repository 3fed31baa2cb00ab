// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the frame's window and modal dialog that a
// DTM user interface is shown in.
namespace OEMFDTContainer.Runtime
{
    public interface IEnvironmentWindow
    {
        void CloseWindow();

        void Resize(int length, int width);
    }

    public interface IEnvironmentDialog
    {
        void ShowModal();

        object AddActiveXControl(string progID);

        bool Sizable { get; set; }
    }
}
