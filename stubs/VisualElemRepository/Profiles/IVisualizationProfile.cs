// Part of the stand-in for the platform: visualization profiles and extensions (implemented by
// part 122), as far as the repository tool reads them.
using System;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public interface IVisualizationProfile
    {
        string Name { get; }
        IVisualizationLibrary[] Libraries { get; }
        /// <summary>A number that tells the profile's libraries apart (equal libraries, equal number).</summary>
        long CalculateCompatibilityId();
    }

    public interface IVisualizationProfile2 : IVisualizationProfile
    {
        /// <summary>The profile's elements and libraries in the repository.</summary>
        IRepositoryProfile RepositoryProfile { get; }
    }

    public interface IVisualizationProfile3 : IVisualizationProfile2
    {
        IRepositoryProfile RepositoryProfile { get; }

        IProfileInformation ProfileInfo2 { get; }

        bool IsInterfaceVersionCompatible(IVisualizationExtension toCompare);
    }

    public interface IVisualizationExtension : IVisualizationProfile3
    {
        string DisplayName { get; }
        /// <summary>The extension's file name (without extension).</summary>
        string FileName { get; }

        bool Active { get; set; }
        string Company { get; }
        string ProfilePathToLink { get; set; }
        string Version { get; }
    }

    /// <summary>A library that a visualization profile uses.</summary>
    public interface IVisualizationLibrary
    {
        string Title { get; }
        string Company { get; }
        Version Version { get; }
    }
}
