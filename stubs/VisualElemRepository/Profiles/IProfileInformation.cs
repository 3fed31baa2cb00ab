// Part of the stand-in for the platform: the information of a visualization profile (IProfileInformation,
// IVersionInfo; part 122 implements them), as far as the parts built on them read it.
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public interface IProfileInformation
    {
        IVersionInfo InterfaceVersionInfo { get; }

        IVersionInfo LanguageModelVersionInfo { get; }
    }

    public interface IVersionInfo
    {
        int MajorVersion { get; }

        int MinorVersion { get; }

        /// <summary>Whether this version is at least nMajor.nMinor.</summary>
        bool GE(int nMajor, int nMinor);

        bool IsEqual(IVersionInfo vi);
    }
}
