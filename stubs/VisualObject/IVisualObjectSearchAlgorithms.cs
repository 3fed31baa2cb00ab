// Part of the stand-in for the platform: the visualization search algorithms (part 073, not built), as far as the data server (part 005) asks them.
using System;

namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualObjectSearchAlgorithms
    {
        /// <summary>The dotted path of the visualization (device.application.visualization).</summary>
        string GetVisualizationPath(int nProjectHandle, Guid objectGuid);
        bool FindVisualization(string stPath, out int iProjectHandle, out Guid gdObject);
        string GetLibraryDisplayName(int iProjectHandle);
    }

    public interface IVisualObjectSearchAlgorithms2 : IVisualObjectSearchAlgorithms
    {
        /// <summary>The path of the visualization as seen from the application of the other project.</summary>
        string GetVisualizationPathWithContext(int nProjectHandle, Guid objectGuid, int nProjectHandleApp, Guid applicationGuid);

        /// <summary>Finds the visualization of the name as seen from the application; false if none.</summary>
        bool FindVisualization(string stName, int nProjectHandle, Guid applicationGuid, out int nFoundProjectHandle, out Guid foundObjectGuid);

        /// <summary>Finds the visualization of the (qualified) name in the project, whatever application; false if none.</summary>
        bool FindVisualization(string stName, int nProjectHandle, out int nFoundProjectHandle, out Guid foundObjectGuid);
    }
}
