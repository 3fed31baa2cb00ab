/*
 * Creates EDS converters for the host and supplies the file-open filter and display name from the
 * GenericStrings resources through the engine's resource manager. The filter resource,
 * FileFilterWithDCF or FileFilterWithoutDCF, is chosen by the same IsDCFSupported setting that
 * Import checks before accepting a .dcf name.
 */
using System.Text;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using System.CodeDom.Compiler;
using PELTELOR.ElreVia.IniFiles;
using System.Resources;

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    [TypeGuid("{1CE4A9C1-37D3-496c-9E80-CD99AD3807EE}")]
    public class EdsDeviceDescriptionConverterFactory : IDeviceDescriptionConverterFactory
    {
        #region IDeviceDescriptionConverterFactory Members

        public string FileFilter
        {
            get {
                if (EDSConverterCustomization.IsDCFSupported)
                {
                    return SystemInstances.Engine.ResourceManager.GetString(typeof(GenericStrings), "FileFilterWithDCF");
                }
                else
                {
                    return SystemInstances.Engine.ResourceManager.GetString(typeof(GenericStrings), "FileFilterWithoutDCF");
                }
            }
            
        }

        /// <summary>
        /// Each call returns a new converter, so the detected type and collected messages are never
        /// shared between converters.
        /// </summary>
        public IDeviceDescriptionConverter Create()
        {
            return new EdsDeviceDescriptionConverter();
        }

        #endregion

        #region INameable Members

        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(GenericStrings), "EdsDeviceDescriptionConverter_Name"); }
        }

        #endregion
    }
}
