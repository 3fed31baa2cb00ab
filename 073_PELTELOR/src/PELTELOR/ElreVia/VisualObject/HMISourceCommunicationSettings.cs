using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Used as a default class for (source) plc communication settings (if
    /// needed, will be stored in visu.xml file).
    /// </summary>
    [TypeGuid("{E0B57F03-EC1E-489c-B6E2-84C7D5517E45}")]
    [StorageVersionAttribute("3.4.3.0")]
    public class HMISourceCommunicationSettings :
        GenericObject2,
        IHMISourceCommunicationSettings
    {
        #region Serialized member fields
        /// <summary>
        /// Stores type of source communication setting.
        /// </summary>
		private HMISourceCommunicationType _commType;

        /// <summary>
        /// Stores settings for network scans trigged by HMI runtime.
        /// </summary>
        [DefaultSerializationAttribute("ScanSettings"),
		StorageVersion("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private HMISourceCommunicationNetworkScanSettings _scanSettings = new HMISourceCommunicationNetworkScanSettings();

        /// <summary>
        /// Stores login settings used during plc connect process.
        /// </summary>
        [DefaultSerializationAttribute("LoginSettings"),
		StorageVersion("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private HMISourceCommunicationLoginSettings _loginSettings = new HMISourceCommunicationLoginSettings();

        #endregion

        #region Serialization (Rough)
        [DefaultSerializationAttribute("CommType"),
        StorageVersion("3.4.3.0"),
        DefaultDuplication(DuplicationMethod.Cloned)]
        private int CommTypeSerialization
        {
            get { return (int)_commType; }
            set { _commType = (HMISourceCommunicationType)value; }
        }
        #endregion

        #region IHMISourceCommunicationSettings Members

        /// <summary>
        /// Gets or sets the type of communication settings to be gathered.
        /// </summary>
		public HMISourceCommunicationType CommunicationType
        {
            get { return _commType; }
            set { _commType = value; }
        }

        /// <summary>
        /// Gets reference to serializable scan settings.
        /// </summary>
        public IHMISourceCommunicationNetworkScanSettings ScanSettings
        {
            get { return _scanSettings; }
        }

        /// <summary>
        /// Gets reference to serializable login settings.
        /// </summary>
        public IHMISourceCommunicationLoginSettings LoginSettings
        {
            get { return _loginSettings; }
        }
        #endregion
    }
}
