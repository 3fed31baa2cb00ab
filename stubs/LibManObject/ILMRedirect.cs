// Part of the stand-in for the platform: the library manager's redirect of a library entry to the
// project that holds the library.
namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILMRedirect
    {
        /// <summary>The handle of the project the entry leads to.</summary>
        int RedirectHandle { get; }
    }
}
