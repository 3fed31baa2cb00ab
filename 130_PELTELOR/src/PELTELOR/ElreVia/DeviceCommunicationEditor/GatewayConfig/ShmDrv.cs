/*
 * Describes a shared-memory gateway interface with two settings, a base name and a forced address.
 * It follows the same pattern as the other gateway drivers: a default setting list built on first
 * read, UpdateSetting to apply edited text, AddGatewayOnlineConfigSetting to record gateway
 * values, and IDataErrorInfo plus CheckError for validation. The setting key BaseName feeds the
 * inherited Name, so that key and the property name differ. Validation messages pass through the
 * shared _lastError field.
 */
#region using

using PELTELOR.ElreVia.Core.Components;
using System;
using System.Collections.Generic;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    [TypeGuidAttribute("{911D4AC9-E70E-4E6D-8812-5D0C9426A0F8}")]
    public class ShmDrv : AbstractDriver, System.ComponentModel.IDataErrorInfo, IGatewayConfigInterface
    {
        private List<GatewayDefaultConfigSetting> _InterfaceSettings;
        private List<GatewayOnlineConfigSetting> _InterfaceSettingsOnline = new List<GatewayOnlineConfigSetting>();
        readonly Guid _guidAssociatedDriver = Guid.NewGuid();

        public GatewayConfigInterfaceType InterfaceType
        {
            get { return GatewayConfigInterfaceType.SHARED_MEMORY; }
        }

        public string HumanReadableName
        {
            get { return Strings.InterfaceName_ShmMem; }
        }

        public Guid AssociatedDriverGuid
        {
            get { return _guidAssociatedDriver; }
        }

        /// <summary>
        /// Stores the text as is, into Name for the key BaseName or into ForcedAddress for the key
        /// ForcedAddress, without parsing; any other key or a null data is ignored.
        /// </summary>
        public void UpdateSetting(ConfigNodeData data)
        {
            if (data != null)
            {
                switch (data.ConfigString)
                {
                    case "BaseName":
                        Name = data.Setting;
                        break;

                    case "ForcedAddress":
                        ForcedAddress = data.Setting;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only for SHARED_MEMORY, appends one online entry for each default setting with a
        /// matching ConfigString; duplicates are not filtered.
        /// </summary>
        public void AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType AssociatedInterface, string ConfigString, string Value)
        {
            if (AssociatedInterface == GatewayConfigInterfaceType.SHARED_MEMORY)
            {
                foreach (GatewayDefaultConfigSetting DefaultEntry in this.InterfaceSettingsAvailable)
                {
                    if (DefaultEntry.ConfigString == ConfigString)
                    {
                        GatewayOnlineConfigSetting NewOnlineEntry = new GatewayOnlineConfigSetting(DefaultEntry, AssociatedInterface, ConfigString, Value);
                        _InterfaceSettingsOnline.Add(NewOnlineEntry);
                    }
                }
            }
        }

        public List<GatewayOnlineConfigSetting> InterfaceSettingsOnline
        {
            get
            {
                return _InterfaceSettingsOnline;
            }
        }

        /// <summary>
        /// Built on first read with two entries, BaseName then ForcedAddress, and cached for later
        /// reads.
        /// </summary>
        public List<GatewayDefaultConfigSetting> InterfaceSettingsAvailable
        {
            get
            {
                if (_InterfaceSettings == null)
                {
                    this._InterfaceSettings = new List<GatewayDefaultConfigSetting>();

                    GatewayDefaultConfigSetting Name =
                        new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.SHARED_MEMORY,
                        GatewayConfigNodeEditorType.EditorPlainText,
                        Res.ParamName,
                        "BaseName",
                        Strings.Docu_Name,
                        null,
                        true,
                        true);
                    this._InterfaceSettings.Add(Name);

                    // The numeric editor is given -1, 255 and -1, while CheckForcedAddress runs a
                    // uint check against 0u and 255u on any non-empty text.
                    List<string> rangeParam = new List<string>();
                    rangeParam.Add("-1");
                    rangeParam.Add("255");
                    rangeParam.Add("-1");
                    GatewayDefaultConfigSetting ForcedAddress =
                        new GatewayDefaultConfigSetting(
                        GatewayConfigInterfaceType.SHARED_MEMORY,
                        GatewayConfigNodeEditorType.EditorNumericalUpDown,
                        Res.ParamForcedAddress,
                        "ForcedAddress",
                        Strings.Docu_ForcedAddress,
                        rangeParam,
                        true,
                        true);
                    this._InterfaceSettings.Add(ForcedAddress);
                }

                return this._InterfaceSettings;
            }
        }

        /// <summary>
        /// Starts empty, which CheckForcedAddress treats as passing.
        /// </summary>
        private string _ForcedAddress = String.Empty;
        public string ForcedAddress
        {
            get { return _ForcedAddress; }
            set { _ForcedAddress = value; NotifyPropertyChanged("ForcedAddress"); }
        }

        private string _lastError = String.Empty;
        public string Error
        {
            get { return _lastError; }
        }

        /// <summary>
        /// For Name and ForcedAddress, the message written by the check is stored and returned; any
        /// other property name clears the message and returns empty, which a data-bound editor
        /// reads as no error. Only the messages are used here, not the checks' return values.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Name":
                        if (DriverManager != null)
                        {
                            DriverManager.CheckDriverName(this, out _lastError);
                        }
                        else
                        {
                            _lastError = String.Empty;
                        }
                        break;
                    case "ForcedAddress":
                        CheckForcedAddress(out _lastError);
                        break;
                    default:
                        _lastError = String.Empty;
                        break;
                } 
                 return _lastError;
            }
        }

        /// <summary>
        /// Returns true with an empty message for null or empty text; otherwise the result and
        /// message come from Validator.CheckNumber&lt;uint&gt; with bounds 0u and 255u.
        /// </summary>
        private bool CheckForcedAddress(out string message)
        {
            if (!String.IsNullOrEmpty(this.ForcedAddress))
            {
                return Validator.CheckNumber<uint>(ForcedAddress, out message, 0u, 255u);
            }
            message = String.Empty;
            return true;
        }

        /// <summary>
        /// True signals a problem. If the base check returns true, its message is kept and the
        /// address check is skipped; otherwise the address check runs, and if it fails the result
        /// is true with its message. With an empty ForcedAddress and a base check returning false,
        /// the result is false with an empty message.
        /// </summary>
        public override bool CheckError(out string message)
        {
            return base.CheckError(out message) || !CheckForcedAddress(out message);
        }
    }
}
