// Part of the stand-in for the platform: the visualization information service (created by GUID; part 073 holds it),
// as far as the visualization parts (064, 122) ask it.
using System;

namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualInformationService
    {
        /// <summary>Whether the application's visualization runs integrated (in the programming system) rather than on a target.</summary>
        bool UsesIntegratedVisualization(int nProjectHandle, Guid gdApplication);
    }
}
