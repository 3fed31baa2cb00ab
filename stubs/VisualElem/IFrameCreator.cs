// Part of the stand-in for the platform: the interface IFrameCreator of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IFrameCreator
    {
        /// <summary>The visualizations the frame shows (their paths), as found from the application given.</summary>
        void SetContainedVisualizations(string[] stsNewVisus, int nProjectHandle, System.Guid gdUsingApplication);
        /// <summary>The value of a parameter (an interface variable) of a contained visualization.</summary>
        void SetVisualizationParameter(string stVisuName, string stParameterName, string stValue);
    }
}
