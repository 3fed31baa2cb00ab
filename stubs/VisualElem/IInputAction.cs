// Part of the stand-in for the platform: the interface IInputAction of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IInputAction
    {
        void Save(System.Windows.Forms.Control control);

        /// <summary>Shows the action's settings in its control (as the element has them).</summary>
        void Load(System.Windows.Forms.Control control, IVisualElem elem);

        string GenerateSTCode(IInputCodeGenerationData data);
    }
}
