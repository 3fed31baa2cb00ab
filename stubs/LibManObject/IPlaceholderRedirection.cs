// Part of the stand-in for the platform: a library manager's redirections of placeholders to other
// resolutions (part 027's library manager object).
namespace PELTELOR.ElreVia.LibManObject
{
    public interface IPlaceholderRedirection
    {
        string[] GetRedirectedPlaceholderNames();
        string GetRedirectedPlaceholderResolution(string stPlaceholderName);
        void SetRedirectedPlaceholderResolution(string stPlaceholderName, string stPlaceholderResolution);
    }
}
