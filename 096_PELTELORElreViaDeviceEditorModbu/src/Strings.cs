/*
 * Gives typed access to localized texts: each property looks its key up, in the current UI
 * culture, through one shared resource manager.
 */
namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The part's localized texts (Strings.resx).
    /// </summary>
    internal class Strings
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // Created on first access and reused for every later lookup; the base name must
                // match the embedded resource's name in this assembly.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("PELTELOR.ElreVia.DeviceEditorModbusSerialSlave.Strings", typeof(Strings).Assembly);
                return resourceMan;
            }
        }

        internal static string ConfigPageName
        {
            // Reads CurrentUICulture on each call, so a culture change shows on the next read; a
            // missing key yields null.
            get { return ResourceManager.GetString("ConfigPageName", CultureInfo.CurrentUICulture); }
        }

        internal static string InputsDescription
        {
            get { return ResourceManager.GetString("InputsDescription", CultureInfo.CurrentUICulture); }
        }

        internal static string OutputsDescription
        {
            get { return ResourceManager.GetString("OutputsDescription", CultureInfo.CurrentUICulture); }
        }
    }
}
