// The visualization objects' common helpers: the names of the generated function blocks and data types and the
// platform services they ask; the class was missing from the source. The services of the visual elements (style
// utilities, compiler versions, profiles, element repository) are those of part 064's Common, which it extends.
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject
{
    internal abstract class Common : PELTELOR.ElreVia.VisualElem.Common
    {
        /// <summary>The ending of a visualization's function block type (as the elements name it).</summary>
        public static string VISU_FB_EXTENSION = Constants.VISU_FB_EXTENSION;

        /// <summary>The ending of a dialog visualization's interface data type (as the elements name it).</summary>
        public static string DIALOG_DUT_EXTENSION = Constants.DIALOG_STRUCT_EXTENSION;

        /// <summary>The internal global variable list of the data server (as part 011 names it).</summary>
        public static string GVL_DATASERVERINTERN = "__GVL_DataServer";

        /// <summary>The editor type of an image property with a default value.</summary>
        public const string ImageWithDefaultValue = "ImageWithDefaultValue";

        /// <summary>The function block type generated for the visualization of that name.</summary>
        public static string GetVisuTypename(string stVisuName)
        {
            return stVisuName + VISU_FB_EXTENSION;
        }

        /// <summary>The visualization's name from its function block type's name (GetVisuTypename reversed).</summary>
        public static string GetVisuName(string stVisuTypename)
        {
            if (stVisuTypename != null && stVisuTypename.EndsWith(VISU_FB_EXTENSION, System.StringComparison.Ordinal))
                return stVisuTypename.Substring(0, stVisuTypename.Length - VISU_FB_EXTENSION.Length);
            return stVisuTypename;
        }

        /// <summary>The ending of the function block that handles a visualization's inputs.</summary>
        public static string VISU_INPUT_FB_EXTENSION = "__inp";

        /// <summary>The function block type generated for the inputs of the visualization of that name.</summary>
        public static string GetVisuInputFbName(string stVisuName)
        {
            return stVisuName + VISU_INPUT_FB_EXTENSION;
        }

        /// <summary>Whether the generated code measures the time of the visualization's calls (off unless set).</summary>
        public static bool GenerateVisuMeasurementCode;

        /// <summary>Whether the generated code measures the time of each element's calls (off unless set).</summary>
        public static bool GenerateVisuElementMeasurementCode;

        public static ILibraryLoader LibraryLoader
        {
            get { return (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName); }
        }

        public static IDeviceRepository DeviceRepository
        {
            get { return (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName); }
        }

        /// <summary>Turns the z-order optimization of static elements off for all visualizations (off unless set).</summary>
        public static bool DisableStaticElementZOrderOptimization;

        private static IManagedLibraryManager s_managedLibMan;

        /// <summary>The managed library manager, created on first access.</summary>
        public static IManagedLibraryManager ManagedLibraryManager
        {
            get
            {
                if (s_managedLibMan == null)
                    s_managedLibMan = ComponentManager.Singleton.CreateInstanceOfManagedLibraryManager();
                return s_managedLibMan;
            }
        }

        /// <summary>The repository of the installed visualization styles (part 121's system instance).</summary>
        public static PELTELOR.ElreVia.VisualStyles.IVisualizationStylesRepository VisualStylesRepository
        {
            get { return ComponentManager.Singleton.InstanceFactory.GetSystemInstanceVisualStylesRepository(); }
        }

        /// <summary>What is known of the SVG files of the image pools (their profile), kept while their data stays the same.</summary>
        public static readonly SVGFileInfoCache SVGFileInfoCache = new SVGFileInfoCache();
    }

    /// <summary>The SVG profile of image files, by file and checksum (the class was missing from the source).</summary>
    public class SVGFileInfoCache
    {
        private readonly System.Collections.Generic.Dictionary<string, SVGProfileType> _profiles = new System.Collections.Generic.Dictionary<string, SVGProfileType>();

        /// <summary>Tiny where the svg element says baseProfile="tiny", else Full.</summary>
        public SVGProfileType DeriveSVGProfileType(PELTELOR.ElreVia.Core.External.IFileReference fr)
        {
            string stKey = fr.Id + "|" + fr.GetChecksum();
            SVGProfileType profile;
            lock (_profiles)
            {
                if (_profiles.TryGetValue(stKey, out profile))
                    return profile;
            }
            profile = SVGProfileType.Full;
            try
            {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.MemoryStream(fr.GetPhysicalData()), new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore }))
                {
                    if (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "svg"
                        && string.Equals(reader.GetAttribute("baseProfile"), "tiny", System.StringComparison.OrdinalIgnoreCase))
                        profile = SVGProfileType.Tiny;
                }
            }
            catch (System.Xml.XmlException)
            {
            }
            lock (_profiles)
                _profiles[stKey] = profile;
            return profile;
        }
    }
}
