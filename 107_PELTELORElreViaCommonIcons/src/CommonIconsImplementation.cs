/*
 * Supplies icons embedded under this namespace's Resources folder by building a resource name from
 * the icon name and passing it to the engine's resource manager.
 */
namespace PELTELOR.ElreVia.CommonIcons
{
    using PELTELOR.ElreVia;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using System.Drawing;

    [TypeGuid("{dfc507ec-a172-4d74-806c-991cb526148b}")]
    public class CommonIconsImplementation : ICommonIconsProvider
    {
        public Icon GetIcon(string stIconName)
        {
            // Pass the bare name without ".ico": "Save" becomes
            // "PELTELOR.ElreVia.CommonIcons.Resources.Save.ico".
            string name = string.Format("PELTELOR.ElreVia.CommonIcons.Resources.{0}.ico", stIconName);
            // base.GetType() gives the runtime type, which is a subclass if one is used, and it is
            // passed with the name to the lookup.
            return SystemInstances.Engine.ResourceManager.GetIcon(base.GetType(), name);
        }
    }
}
