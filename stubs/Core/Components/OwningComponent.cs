// Part of the stand-in for the platform: the component (a plug-in) that holds a type.
namespace PELTELOR.ElreVia.Core.Components
{
    public abstract class OwningComponent
    {
    }

    public class OwningPlugInComponent : OwningComponent
    {
        public OwningPlugInComponent(PlugInName plugInName)
        {
            PlugInName = plugInName;
        }

        public PlugInName PlugInName { get; private set; }
    }
}
