/*
 * Reads extra settings for a generic EtherNet/IP device from one host parameter of a connector. It
 * keeps them in public fields and in an EthernetIPConnection object. ReadGenericeDeviceOptions
 * first calls GenericConnection on that object, then looks up the parameter by its fixed ID. For
 * each known sub-element name that is present, it overwrites one field with the parsed value.
 * Absent sub-elements leave their fields as they are, so the initializer values, or whatever
 * GenericConnection left, apply unless the parameter overrides them.
 */
using System;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
    public class GenericDeviceOptions
    {
        /// <summary>
        /// ID of the host parameter whose sub-elements carry the options.
        /// </summary>
        private const long DEVICEOPTIONS_PARAMETER_ID = (long)0x1000;
        /// <summary>
        /// Sub-element names that the reader looks up; each maps to one field.
        /// </summary>
        private const string DEVICEOPTIONS_MAXCONNECTION = "MaxConnection";
        private const string DEVICEOPTIONS_RPI_DEFAULT = "RPI_Default";
        private const string DEVICEOPTIONS_CREATEONLYBYTECHANNELS = "CreateOnlyByteChannels";
        private const string DEVICEOPTIONS_OTNULLSUPPORTED = "OTNullSupported";
        private const string DEVICEOPTIONS_OTMULTICASTSUPPORTED = "OTMulticastSupported";
        private const string DEVICEOPTIONS_OTPOINT2POINTSUPPORTED = "OTPoint2PointSupported";
        private const string DEVICEOPTIONS_TONULLSUPPORTED = "TONullSupported";
        private const string DEVICEOPTIONS_TOMULTICASTSUPPORTED = "TOMulticastSupported";
        private const string DEVICEOPTIONS_TOPOINT2POINTSUPPORTED = "TOPoint2PointSupported";
        private const string DEVICEOPTIONS_OTFIXEDSIZE = "OTFixedSize";
        private const string DEVICEOPTIONS_OTVARIABLESIZE = "OTVariableSize";
        private const string DEVICEOPTIONS_TOFIXEDSIZE = "TOFixedSize";
        private const string DEVICEOPTIONS_TOVARIABLESIZE = "TOVariableSize";
        private const string DEVICEOPTIONS_SHOWUSERPARAMETERPAGE = "ShowUserParameterPage";

        /// <summary>
        /// Option flags. The reader sets only _bOnlyByteChannels and _bShowUserParameterPage; the
        /// two RunIdle flags keep their initial values in this class.
        /// </summary>
        public bool _bOnlyByteChannels = false;
        public bool _bOTRunIdleEnabled = true;
        public bool _bTORunIdleEnabled = false;
        public bool _bShowUserParameterPage = true;

        /// <summary>
        /// read genetic deviceoptions
        /// </summary>
        /// <param name="con">Contains extended paramaters for generic EIP-Device</param>
        public void ReadGenericeDeviceOptions(DeviceObject.IConnector con)
        {
            // Runs before any option is read, so the values parsed below are applied on top of
            // what this call sets.
            _genericconnection.GenericConnection();
            // If the parameter is missing, null or has no sub-elements, nothing else changes.
            if (con.HostParameterSet.Contains(DEVICEOPTIONS_PARAMETER_ID))
            {
                DeviceObject.IParameter param = con.HostParameterSet.GetParameter(DEVICEOPTIONS_PARAMETER_ID);

                if (param != null && param.HasSubElements)
                {
                    string value;
                    // bool_value is reused for each flag, and bool.TryParse sets it to false on
                    // failure, so text such as yes turns the flag off instead of leaving it
                    // unchanged.
                    bool bool_value = false;
                    if (param.SubElements.Contains(DEVICEOPTIONS_MAXCONNECTION))
                    {
                        value = param.SubElements[DEVICEOPTIONS_MAXCONNECTION].Value;
                        // An unparsable value sets _uiMaxConnection to 0, replacing the
                        // UInt32.MaxValue default.
                        uint.TryParse(value, out _uiMaxConnection);
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_RPI_DEFAULT))
                    {
                        value = param.SubElements[DEVICEOPTIONS_RPI_DEFAULT].Value;
                        // Parsed directly into the connection's uiRPI field; a failure stores 0
                        // there.
                        uint.TryParse(value, out _genericconnection.uiRPI);
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_CREATEONLYBYTECHANNELS))
                    {
                        value = param.SubElements[DEVICEOPTIONS_CREATEONLYBYTECHANNELS].Value;
                        // A failure stores false directly in the field.
                        bool.TryParse(value, out _bOnlyByteChannels);
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_OTNULLSUPPORTED))
                    {
                        value = param.SubElements[DEVICEOPTIONS_OTNULLSUPPORTED].Value;
                        bool.TryParse(value, out bool_value);
                        _genericconnection.OTNullSupported = bool_value;
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_OTMULTICASTSUPPORTED))
                    {
                        value = param.SubElements[DEVICEOPTIONS_OTMULTICASTSUPPORTED].Value;
                        bool.TryParse(value, out bool_value);
                        _genericconnection.OTMulticastSupported = bool_value;
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_OTPOINT2POINTSUPPORTED))
                    {
                        value = param.SubElements[DEVICEOPTIONS_OTPOINT2POINTSUPPORTED].Value;
                        bool.TryParse(value, out bool_value);
                        _genericconnection.OTPoint2PointSupported = bool_value;
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_TONULLSUPPORTED))
                    {
                        value = param.SubElements[DEVICEOPTIONS_TONULLSUPPORTED].Value;
                        bool.TryParse(value, out bool_value);
                        _genericconnection.TONullSupported = bool_value;
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_TOMULTICASTSUPPORTED))
                    {
                        value = param.SubElements[DEVICEOPTIONS_TOMULTICASTSUPPORTED].Value;
                        bool.TryParse(value, out bool_value);
                        _genericconnection.TOMulticastSupported = bool_value;
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_TOPOINT2POINTSUPPORTED))
                    {
                        value = param.SubElements[DEVICEOPTIONS_TOPOINT2POINTSUPPORTED].Value;
                        bool.TryParse(value, out bool_value);
                        _genericconnection.TOPoint2PointSupported = bool_value;
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_OTFIXEDSIZE))
                    {
                        value = param.SubElements[DEVICEOPTIONS_OTFIXEDSIZE].Value;
                        bool.TryParse(value, out bool_value);
                        _genericconnection.OTFixedSizeSupported = bool_value;
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_OTVARIABLESIZE))
                    {
                        value = param.SubElements[DEVICEOPTIONS_OTVARIABLESIZE].Value;
                        bool.TryParse(value, out bool_value);
                        _genericconnection.OTVariableSizeSupported = bool_value;
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_TOFIXEDSIZE))
                    {
                        value = param.SubElements[DEVICEOPTIONS_TOFIXEDSIZE].Value;
                        bool.TryParse(value, out bool_value);
                        _genericconnection.TOFixedSizeSupported = bool_value;
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_TOVARIABLESIZE))
                    {
                        value = param.SubElements[DEVICEOPTIONS_TOVARIABLESIZE].Value;
                        bool.TryParse(value, out bool_value);
                        _genericconnection.TOVariableSizeSupported = bool_value;
                    }
                    if (param.SubElements.Contains(DEVICEOPTIONS_SHOWUSERPARAMETERPAGE))
                    {
                        value = param.SubElements[DEVICEOPTIONS_SHOWUSERPARAMETERPAGE].Value;
                        // Any text other than true or false, in any letter case, stores false here
                        // even though the default is true.
                        bool.TryParse(value, out _bShowUserParameterPage);
                    }
                }
            }
        }
        /// <summary>
        /// Created together with this object and changed in place by the reader; the connection
        /// settings are read from it.
        /// </summary>
        public EtherNetIP.EthernetIPConnection _genericconnection = new EtherNetIP.EthernetIPConnection();
        /// <summary>
        /// Stays UInt32.MaxValue unless the MaxConnection option is present.
        /// </summary>
        public uint _uiMaxConnection = UInt32.MaxValue;
    }
}
