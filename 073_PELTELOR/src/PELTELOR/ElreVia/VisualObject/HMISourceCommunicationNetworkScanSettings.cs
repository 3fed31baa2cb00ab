using System;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters;

using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Specifies settings for network scan.
    /// </summary>
    [TypeGuid("{46C78977-9011-41d7-B496-46734157005D}")]
    [StorageVersionAttribute("3.4.3.0")]
    public class HMISourceCommunicationNetworkScanSettings :
        GenericObject2,
        IHMISourceCommunicationNetworkScanSettings2
    {
        #region Network Scan Settings
        /// <summary>
        /// Contains the scan flags as authored through <see cref="ScanFlags"/>.
        /// </summary>
        private HMISourceCommunicationNetworkScanFlags _scanFlags = HMISourceCommunicationNetworkScanFlags.ForFirstMatch;

        [DefaultSerializationAttribute("ScanFlags"),
         StorageVersion("3.4.4.0"),
         DefaultDuplication(DuplicationMethod.Cloned)]
        private uint ScanFlagsForSerialize
        {
            get
            {
                return (uint)(int)this._scanFlags;
            }
            set
            {
                this._scanFlags = (HMISourceCommunicationNetworkScanFlags)(int)value;
            }
        }
        #endregion Network Scan Settings

        #region IHMISourceCommunicationNetworkScanSettings2 Members

        [DefaultSerializationAttribute("PlcName"),
         StorageVersion("3.4.3.0"),
         DefaultDuplication(DuplicationMethod.Cloned)]
        private string _stPlcName = string.Empty;

        /// <summary>Gets or sets the name of the plc to be connected.</summary>
        /// <remarks>Might be ignored if invalid or not specified (empty string).</remarks>
        /// <exception cref="System.ArgumentNullException">If set would be invoked with a null value.</exception>
        public string PlcName
        {
            get
            {
                return _stPlcName;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("PlcName");
                }

                _stPlcName = value;
            }
        }

       /// <summary>Gets or sets whether the connection should be established
        /// only if only one such plc has been found during device scan.</summary>
        public bool ConnectOnlyIfUnique
        {
            get {
                // We're using ForFirstMatch for legacy reasons
                // (was not compatible initially with ForExactMatch)
                return ((this._scanFlags & 
                        HMISourceCommunicationNetworkScanFlags.ForFirstMatch) != 0);
            }

            set
            {
                if (value)
                {
                    this._scanFlags |= (HMISourceCommunicationNetworkScanFlags.ForFirstMatch);
                    this._scanFlags &= ~(HMISourceCommunicationNetworkScanFlags.ForExactMatch);
                }
                else
                {
                    this._scanFlags |= (HMISourceCommunicationNetworkScanFlags.ForExactMatch);
                    this._scanFlags &= ~(HMISourceCommunicationNetworkScanFlags.ForFirstMatch);
                }
            }
        }

        /// <summary>Gets or sets the scan flags.</summary>
        /// <exception cref="System.ArgumentException">If set would be invoked with a flag combination
        /// which does not contain exactly one of <see cref="HMISourceCommunicationNetworkScanFlags.ForExactMatch"/>
        /// or <see cref="HMISourceCommunicationNetworkScanFlags.ForFirstMatch"/>.</exception>
        public HMISourceCommunicationNetworkScanFlags ScanFlags
        {
            get
            {
                return _scanFlags;
            }

            set
            {
                HMISourceCommunicationNetworkScanFlags ec = (HMISourceCommunicationNetworkScanFlags.ForExactMatch | HMISourceCommunicationNetworkScanFlags.ForFirstMatch);
                if (((value & ec) == 0) ||
                    ((value & ec) == ec))
                {
                    throw new ArgumentException("Invalid flag combination, either ForExactMatch or ForFirstMatch must be set");
                }

                this._scanFlags = value;
            }
        }

        static private IConverterFromIEC s_ConverterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

        /// <summary>Gets or sets the type of the PLC target device to be detected.</summary>
        /// <remarks>Expected to be a valid integer literal (i.e. 4096).</remarks>
        /// <exception cref="System.ArgumentNullException">If set would be invoked with a null value.</exception>
        /// <exception cref="System.ArgumentException">If set would be invoked with a non-empty value not representing an integer literal.</exception>
        public string PlcTargetType
        {
            get
            {
                return _stTargetType;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("PlcTargetType");
                }

                int i;
                if (! ParseIntegralValue(value, out i))
                {
                    throw new ArgumentException("Not a valid integer literal");
                }

                _stTargetType = value;
            }
        }

        [DefaultSerializationAttribute("PlcTargetTypeAsString"),
         StorageVersion("3.4.4.0"),
         DefaultDuplication(DuplicationMethod.Cloned)]
        private string _stTargetType = "4096";

        /// <summary>Gets or sets the ID of the PLC target device to be detected.</summary>
        /// <remarks>Expected to be a valid integer literal (i.e. 0).</remarks>
        /// <exception cref="System.ArgumentNullException">If set would be invoked with a null value.</exception>
        public string PlcTargetId
        {
            get
            {
                return _stTargetId;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("PlcTargetId");
                }

                _stTargetId = value;
            }
        }

        [DefaultSerializationAttribute("PlcTargetId"),
         StorageVersion("3.4.4.0"),
         DefaultDuplication(DuplicationMethod.Cloned)]
        private string _stTargetId = string.Empty;

        /// <summary>Gets or sets the required version of the PLC target device to be detected.</summary>
        /// <remarks>Expected to be a valid device version (i.e. 3.5.4.0).</remarks>
        /// <exception cref="System.ArgumentNullException">If set would be invoked with a null value.</exception>
        public string PlcTargetVersion
        {
            get
            {
                return _stTargetVersion;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("PlcTargetVersion");
                }

                _stTargetVersion = value;
            }
        }

        [DefaultSerializationAttribute("PlcTargetVersion"),
         StorageVersion("3.4.4.0"),
         DefaultDuplication(DuplicationMethod.Cloned)]
        private string _stTargetVersion = string.Empty;

        /// <summary>Gets or sets the parent target of the PLC target device to be detected.</summary>
        /// <exception cref="System.ArgumentNullException">If set would be invoked with a null value.</exception>
        public string PlcChildOf
        {
            get
            {
                return _stPlcChildOf;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("PlcChildOf");
                }

                _stPlcChildOf = value;
            }
        }

        [DefaultSerializationAttribute("PlcChildOf"),
         StorageVersion("3.4.4.0"),
         DefaultDuplication(DuplicationMethod.Cloned)]
        private string _stPlcChildOf = string.Empty;

        internal int PlcTargetTypeAsInt
        {
            get {
                int iValue;

                bool bValid = ParseIntegralValue(this._stTargetType, out iValue);

                Debug.Assert(bValid, "bValid");

                return iValue;
            }
        }

        private static bool ParseIntegralValue(string st, out int iValue)
        {
            object vLiteral = null;
            TypeClass typeClass = default(TypeClass);

            try
            {
                s_ConverterFromIEC.GetInteger(st, ref vLiteral, ref typeClass);

                iValue = Convert.ToInt32(vLiteral);

                return true;
            }
            catch
            {
                iValue = 0;

                return false;
            }
        }

        #endregion
    }
}
