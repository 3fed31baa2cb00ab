using System;

using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
    #region HMI VisuObject

    /// <summary>
    /// Visu implementation used to compile visus downloaded to HMI Targets.
    /// </summary>
    [TypeGuid("{3CD53FD7-21FE-42c9-9B1B-656E5877FEBE}")]
    [StorageVersionAttribute("3.4.3.0")]
    public class HMIVisualizationObject : 
                                            HMIVisualizationClientBase,
                                            IHMIVisualizationObject2
	{
        #region Object Instance Properties
        /// <summary>
        /// Gets the namespace guid.
        /// </summary>
        /// <value>The namespace.</value>
        public override Guid Namespace { get { return Guids.HMIVisuNamespace; } }

        /// <summary>
        /// Gets the type of the object.
        /// </summary>
        /// <value>The type of the object.</value>
        public static Guid TypeGuid
        {
            get { return ((TypeGuidAttribute)typeof(HMIVisualizationObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
        }

        #endregion

        #region Object Class Implementation
        /// <summary>
        /// Checks whether the object can have a child of the given type as subordinate node.
        /// </summary>
        /// <param name="childObjectType">GUID of the proposed child type.</param>
        /// <returns>
        ///     True, if the child type would be acceptable, else false.
        /// </returns>
        public override bool AcceptsChildObject(Type childObjectType)
        {
            return HMIVisualizationCommon.AcceptsChildObject(childObjectType);
        }

        /// <summary>
        /// Checks whether the object can have a parent of given GUID type.
        /// </summary>
        /// <param name='parentObject'>Instance of the proposed parent class</param>
        /// <returns>
        ///     True, if one instance of the parentType class can hold one or more
        ///     instances of the present class, else false.
        /// </returns>
        public override bool AcceptsParentObject(IObject parentObject)
        {
            return HMIVisualizationCommon.AcceptsParentObject(parentObject);
        }

        /// <summary>
        /// Checks the object relationship to another objects of certain type.
        /// The Namespace property provides the type for the range of children
        /// currently being checked.
        /// </summary>
        /// <param name='parentObject'>Instance of the parent class</param>
        /// <param name="childObjects">Array of child objects to check.</param>
        /// <returns>
        ///     0 when okay,
        ///     1 when the child were accepted but structural problems occurred,
        ///     2 when the child were not accepted.
        /// </returns>
        public override int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return HMIVisualizationCommon.CheckRelationships(parentObject, childObjects);
        }

        /// <summary>
        /// Checks whether <paramref name="stName"/> seems to contain a valid name.
        /// </summary>
        /// <param name="stName">Name to check.</param>
        /// <returns>True if the name is valid, false otherwise.</returns>
        public override bool CheckName(string stName)
        {
            return Utilities.CheckIdentifier(stName);
        }
        #endregion

        #region Public properties

        #region IVisualizationObject

        /// <summary>
        /// Gets a reference to the communication settings object,
        /// needed by the visualization management.
        /// </summary>
        public ICommunicationSettings HMICommunicationSettings
        {
            get { return _commSettings; }
        }

        /// <summary>
        /// Gets or set the device identification of the hmi target.
        /// </summary>
        public IDeviceIdentification HMIDeviceIdentification
        {
            get { return _devIdent; }
            set { _devIdent = value; }
        }

        /// <summary>
        /// Gets or set the guid of a child device object, which will be loaded to
        /// the target as well as HMI download is performed.
        /// </summary>
        public Guid HMIDeviceGuid
        {
            get { return _gdHMIDeviceObject; }
            set { _gdHMIDeviceObject = value; }
        }

        /// <summary>
        /// Build type information for the HMI transfer.
        /// </summary>
        public IHMIBuildType BuildType
        {
            get { return _buildType; }
        }

        /// <summary>
        /// Gets the settings for the HMI used to read/write
        /// values from/to PLC beeing connected to a (source) HMI.
        /// </summary>
        public IHMISourceCommunicationSettings HMI2PlcCommunicationSettings
        {
            get { return _sourcePlcCommSettings; }
        }

        /// <summary>
        /// Gets or sets the time to transfer the visualization file to the visu target (either offline or online).
        /// </summary>
        public HMIBuildTime BuildTime
        {
            get { return _buildTime; }
            set { _buildTime = value; }
        }
        #endregion

        #region VisualizationObjectBase
        /// <summary>
        /// Online commands like writing and reading variables require
        /// downloaded data. As HMI visualizations are not downloaded,
        /// this information is provided to every consumer.
        /// </summary>
        public override bool RequiresDownloadedVisualization
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Common view settings concerning the visu client.
        /// </summary>
        public ICommonVisualizationClientViewSettings CommonViewSettings
        {
            get { return _hmiViewSettings; }
        }
        #endregion

        /// <summary>
        /// Gets or sets the visualization style of the hmi.
        /// </summary>
        public string VisualizationStyle
        {
            get { return _stVisualizationStyle; }
            set { _stVisualizationStyle = value; }
        }
        #endregion

        #region Serialized member fields
        /// <summary>
        /// Built time for visu file.
        /// </summary>
        private HMIBuildTime _buildTime = HMIBuildTime.Offline;

        /// <summary>
        /// View specific settings.
        /// </summary>
        [DefaultSerializationAttribute("HMIViewSettings"),
         DefaultDuplication(DuplicationMethod.Cloned),
	     StorageVersion("3.4.3.0")]
        private HMIViewSettings _hmiViewSettings = new HMIViewSettings();

        /// <summary>
        /// Communication settings.
        /// </summary>
        [DefaultSerializationAttribute("HMIComm"),
         DefaultDuplication(DuplicationMethod.Cloned),
	     StorageVersion("3.4.3.0")]
        private HMICommSettings _commSettings = new HMICommSettings();
        
        /// <summary>
        /// Build type information.
        /// </summary>
        [DefaultSerializationAttribute("BuildType"),
         DefaultDuplication(DuplicationMethod.Skip),
	     StorageVersion("3.4.3.0")]
        private HMIBuildTypeInfo _buildType =
            new HMIBuildTypeInfo();

        /// <summary>
        /// Specifies (optional) settings for the communication with the device
        /// used to poll values from.
        /// </summary>
        [DefaultSerializationAttribute("SourceComm"),
         DefaultDuplication(DuplicationMethod.Cloned),
	     StorageVersion("3.4.3.0")]
        private HMISourceCommunicationSettings 
            _sourcePlcCommSettings =
                new HMISourceCommunicationSettings();
        
        /// <summary>
        /// GUID of the device item, which will be downloaded with
        /// device images/data while visu is downloaded.
        /// </summary>
        [DefaultSerializationAttribute("HMIDeviceObjGuid"),
         DefaultDuplication(DuplicationMethod.Cloned),
	     StorageVersion("3.4.3.0")]
        private Guid _gdHMIDeviceObject = Guid.NewGuid();
        #endregion

        /// <summary>
        /// Identified device for which to build the project.
        /// </summary>
        private IDeviceIdentification _devIdent;

        #region Visualization config serialization support
        /// <summary>
        /// The actual visualization style - required for XML serialization support.
        /// </summary>
        [DefaultSerializationAttribute("VisualizationStyle"),
         DefaultDuplication(DuplicationMethod.Cloned),
	     StorageVersion("3.4.4.0")]
        private string _stVisualizationStyle;
        #endregion Visualization config serialization support

        #region Build-Time serialization support
        [DefaultSerializationAttribute("BuildTime"),
         StorageVersion("3.4.3.0"),
         DefaultDuplicationAttribute(DuplicationMethod.Cloned)]
        private int BuildTimeSerialization
        {
            get { return (int)_buildTime; }
            set { _buildTime = (HMIBuildTime)value; }
        }
        #endregion Build-Time serialization support

        #region Device Identification serialization support
        [DefaultSerializationAttribute("DeviceIdent"),
         StorageVersion("3.4.3.0"),
         DefaultDuplicationAttribute(DuplicationMethod.Cloned)]
        private SerializableDeviceIdentification DeviceIdentificationSerialization
        {
            get
            {
                return (_devIdent != null)
                    ? new SerializableDeviceIdentification(_devIdent)
                    : null;
            }
            set
            {
                if (value != null)
                    _devIdent = value.DeviceIdentification;
                else
                    _devIdent = null;
            }
        }
        #endregion Device Identification serialization support
    }
    #endregion
}
