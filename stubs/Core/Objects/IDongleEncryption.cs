// Part of the stand-in for the platform: project encryption bound to licence dongles
// (implemented by part 132's DongleEncryption), and the compression level of a project file.
namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IDongleEncryption
    {
        string[] GetRegisteredDongles();
        bool IsDongleRegistered(string stId);
        void RegisterDongle(string stId);
        void UnregisterDongle(string stId);
        string GetDongleComment(string stId);
        void SetDongleComment(string stId, string stComment);
        string GetDongleSerialNumber(string stId);
    }

    public enum ProjectCompressionLevel
    {
        None,
        Fast,
        Default,
        Maximum
    }
}
