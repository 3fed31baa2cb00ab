/*
 * Reads a configuration version from a device. Among connectors whose module type is the CAN local
 * device, the first whose host parameter set holds the requested parameter and whose value
 * converts to an unsigned 32-bit number yields a Version built from that number's four bytes. The
 * IEC converter comes from the shared language model manager. A null device, connector list or
 * converter gives null.
 */
using System;
using System.Text;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
    class ConfigVersionManager
    {
        #region static members
        public static Version GetConfigVersion(IDeviceObject device)
        {
            return ReadVersionParam(device, CANConstants.CAN_CONFIG_VERSION);
        }
        #endregion
        #region private methods
        /// <summary>
        /// Returns null when no connector qualifies. A connector whose value fails to convert is
        /// skipped, so a later connector can still supply the version.
        /// </summary>
        private static Version ReadVersionParam(IDeviceObject device, long lParamId)
        {
            Object value = null;
            TypeClass tc = default(TypeClass);

            IConverterFromIEC converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            if (device != null && device.Connectors != null && converterFromIEC != null)
            {
                foreach (IConnector conn in device.Connectors)
                {
                    if (conn.HostParameterSet != null && conn.ModuleType == CANConstants.CAN_LOCALDEVICE_MODULETYPE && conn.HostParameterSet.Contains(lParamId))
                    {
                        IParameter param = conn.HostParameterSet.GetParameter(lParamId);
                        converterFromIEC.GetInteger(param.Value, out value, out tc);

                        uint version = 0;
                        try
                        {
                            // Convert.ToUInt32 turns a null value into 0, which gives version
                            // 0.0.0.0. A negative or too-large value raises OverflowException, and
                            // the loop moves on to the next connector.
                            version = Convert.ToUInt32(value);
                        }
                        catch
                        {
                            continue;
                        }

                        // Die Versionskennung besteht aus 4 Byte
                        byte[] bytes = BitConverter.GetBytes(version);
                        if (bytes.Length != 4)
                            break;

                        // The highest byte becomes the major part. For example, 0x01020304 on a
                        // little-endian machine gives bytes 04 03 02 01, so the result is 1.2.3.4.
                        Version configVersion = new Version(bytes[3], bytes[2], bytes[1], bytes[0]);
                        return configVersion;

                    }
                }
            }
            // Reached when nothing matched or the converter, device or connector list was missing.
            return null;
        }
        #endregion
    }
}
