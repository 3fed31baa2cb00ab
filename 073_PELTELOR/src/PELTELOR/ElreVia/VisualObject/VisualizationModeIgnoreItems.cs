// What the check of the visualization mode leaves out (a client being added or changed); the class was missing
// from the source and is written from its callers (VisualModeUtilities, VisualModeHelperUtilities).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualObject
{
    public class VisualizationModeIgnoreItems
    {
        /// <summary>Nothing is left out.</summary>
        public static readonly VisualizationModeIgnoreItems Nothing = new VisualizationModeIgnoreItems(null);

        public VisualizationModeIgnoreItems(IMetaObjectStub mosToIgnore)
        {
            MetaObjectStubToIgnore = mosToIgnore;
        }

        /// <summary>The object the check treats as not there; null for none.</summary>
        public IMetaObjectStub MetaObjectStubToIgnore { get; private set; }
    }
}
