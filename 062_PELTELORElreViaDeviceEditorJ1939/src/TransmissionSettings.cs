using System;
using PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    /// <summary>
    /// Combines all PDO parameters which are edited with the PDODialog
    /// </summary>
    public class TransmissionSettings
    {
        /// <summary>
        /// Destination address of the pdo
        /// </summary>
        public byte byDestination = 0;

        /// <summary>
        /// TransmissionMode of the pdo
        /// </summary>
        public TransmissionMode eMode = TransmissionMode.CHANGE_OF_STATE;

        /// <summary>
        /// Cyclictime in multiple of msec
        /// </summary>
        public uint uiCycleTimeFactor;

        /// <summary>
        /// Transmission mode in human readable
        /// </summary>
        public String TransmissionModeString
        {
            get
            {
                // An unknown mode gives an empty string rather than an exception.
                switch (eMode)
                {
                    case TransmissionMode.CHANGE_OF_STATE:
                        return Strings.TransmissionModeCoS;
                    case TransmissionMode.APPLICATION_TRIGGERED:
                        return Strings.TransmissionModeTriggered;
                    case TransmissionMode.CYCLIC:
                        return Strings.TransmissionModeCyclic;
                    case TransmissionMode.ON_REQUEST:
                        return Strings.TransmissionModeOnRequest;
                    default:
                        return String.Empty;
                }
            }
            set
            {
                // Matched against the localized texts of the getter. Unrecognized text leaves
                // eMode unchanged, and a null value throws NullReferenceException.
                if (value.ToString().Equals(Strings.TransmissionModeCoS))
                    eMode = TransmissionMode.CHANGE_OF_STATE;
                else if (value.ToString().Equals(Strings.TransmissionModeCyclic))
                    eMode = TransmissionMode.CYCLIC;
                else if (value.ToString().Equals(Strings.TransmissionModeOnRequest))
                    eMode = TransmissionMode.ON_REQUEST;
                else if (value.ToString().Equals(Strings.TransmissionModeTriggered))
                    eMode = TransmissionMode.APPLICATION_TRIGGERED;
            }
        }
    }
}
