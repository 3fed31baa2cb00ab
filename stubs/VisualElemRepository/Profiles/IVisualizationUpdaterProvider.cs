// Part of the stand-in for the platform: the updaters that a visualization profile switch runs (part 122 provides
// and calls them; no part defines them): for a visualization, for an element instance in it, for a library manager.
using System;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public interface IVisualizationUpdater
    {
        void ChangeToNewerVersion(IVisualObject visualizationToUpdate);
        void ChangeToOlderVersion(IVisualObject visualizationToUpdate);
    }

    public interface IVisualizationElementUpdater
    {
        void ChangeToNewerVersion(int nProjectHandle, Guid gdVisualObject, IVisualElem elemInstanceToUpdate);
        void ChangeToOlderVersion(int nProjectHandle, Guid gdVisualObject, IVisualElem elemInstanceToUpdate);
    }

    public interface IVisualizationUpdaterProvider
    {
        IVisualizationElementUpdater CreateElementUpdater(string stUpdaterKey, string stElementTypeName, Version changingVersion);
        IVisualizationUpdater CreateVisualizationUpdater(string stUpdaterKey, Version changingVersion);
    }

    public interface ILibrariesUpdater
    {
        void ChangeToNewerVersion(ILibManObject libmanToUpdate);
        void ChangeToOlderVersion(ILibManObject libmanToUpdate);
    }

    public interface ILibrariesUpdaterProvider
    {
        ILibrariesUpdater CreateUpdater(string stUpdaterKey, Version changingVersion);
    }
}
