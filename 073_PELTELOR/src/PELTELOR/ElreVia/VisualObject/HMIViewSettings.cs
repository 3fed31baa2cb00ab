/*
 * Persisted view settings for an HMI visualization client: antialiasing, start visualization and
 * best fit. Each is serialized under its own name and not copied on duplication.
 */
using PELTELOR.ElreVia.Core.Objects;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
    [TypeGuid("{2023D78F-DEA7-47bd-A77D-C8B9ADB5130D}")]
    [StorageVersion("3.4.3.0")]
    public class HMIViewSettings : GenericObject2, ICommonVisualizationClientViewSettings3
    {
        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("Antialiasing")]
        [DefaultDuplication(DuplicationMethod.None)]
        bool _bAntiAliasing = false;

        public bool AntiAliasing
        {
            get { return _bAntiAliasing; }
            set { _bAntiAliasing = value; }
        }

        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("StartVisu")]
        [DefaultDuplication(DuplicationMethod.None)]
        string _stStartVisu = string.Empty;
        /// <summary>
        /// The setter accepts null as given; nothing replaces it with an empty string.
        /// </summary>
        public string StartVisu
        {
            get { return _stStartVisu; }
            set { _stStartVisu = value; }
        }

        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("BestFit")]
        [DefaultDuplication(DuplicationMethod.None)]
        bool _bBestFit = true;
        public bool BestFit
        {
            get { return _bBestFit; }
            set { _bBestFit = value; }
        }
    }
}
