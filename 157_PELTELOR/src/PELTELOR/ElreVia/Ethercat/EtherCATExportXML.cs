/*
 * Fills the master section of an EtherCAT configuration object from a device's connector
 * parameters, converts IEC direct addresses into bit offsets, and decides whether a meta object is
 * excluded from the build. ExportMasterParameters reads the MAC addresses and flags from every
 * connector and writes two flags into class fields. It also reads mailbox and EoE counters from
 * class fields, so those must already be filled when it runs or the optional sections are left
 * out. It ends by attaching a fixed, ordered list of broadcast init commands to the master.
 */
namespace PELTELOR.ElreVia.Ethercat
{
    #region Using
    using System;
    using System.Collections.Generic;
    using System.Xml.Schema;
    using System.Windows.Forms;
    using PELTELOR.ElreVia;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Utilities;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.DeviceObject;
    using PELTELOR.ElreVia.PlcLogicObject;
    using PELTELOR.ElreVia.LibManObject;
    using PELTELOR.ElreVia.DeviceEditor;
    using PELTELOR.ElreVia.Controls;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.DeviceEditorEthercat;
    using PELTELOR.ElreVia.DeviceScan;

    #endregion

    /// ---------------------------------------------------------------------------------------------
    /// <summary>
    ///   ENI Export</summary>
    /// ---------------------------------------------------------------------------------------------
    public partial class EtherCATExportXML
    {
        /// <summary>
        /// Does nothing when master is null, so config.Master then keeps whatever it held before;
        /// otherwise it replaces config.Master with a new object.
        /// </summary>
        private void ExportMasterParameters(IDeviceObject master, EtherCATConfigClass.EtherCATConfigConfig config)
        {
            if (master != null)
            {
                config.Master = new EtherCATConfigClass.EtherCATConfigConfigMaster();

                config.Master.Info = new EtherCATConfigClass.EtherCATConfigConfigMasterInfo();

                string strName = master.MetaObject.Name;

                config.Master.Info.Name = strName;

                // The EtherType is a fixed two-byte value that does not depend on any device
                // parameter.
                config.Master.Info.EtherType = new byte[] { 0xa4, 0x88 };

                // Both addresses start empty and are filled one 32-bit half at a time from
                // connector parameters; their IsValid result below decides whether the entered
                // value or the fallback is exported.
                MacAddress macSource = new MacAddress();
                MacAddress macDest = new MacAddress();


                // Every connector is scanned and none is skipped, so when several connectors carry
                // the same parameter, the last one in the collection wins.
                foreach (IConnector connector in master.Connectors)
                {
                    if (connector.HostParameterSet.Contains(ETCConstants.ETC_MACADR1))
                    {
                        string strMacAddress = connector.HostParameterSet.GetParameter(ETCConstants.ETC_MACADR1).Value;

                        // An empty value leaves this half untouched. A non-numeric value still
                        // overwrites it, because uint.TryParse sets the out value to 0 when
                        // parsing fails.
                        if (strMacAddress.Length > 0)
                        {
                            uint uiMacAddressValue;
                            uint.TryParse(strMacAddress, out uiMacAddressValue);
                            macSource.FirstDWord = uiMacAddressValue;
                        }
                    }

                    if (connector.HostParameterSet.Contains(ETCConstants.ETC_MACADR2))
                    {
                        string strMacAddress = connector.HostParameterSet.GetParameter(ETCConstants.ETC_MACADR2).Value;

                        if (strMacAddress.Length > 0)
                        {
                            uint uiMacAddressValue;
                            uint.TryParse(strMacAddress, out uiMacAddressValue);
                            macSource.SecondDWord = uiMacAddressValue;
                        }
                    }

                    if (connector.HostParameterSet.Contains(ETCConstants.ETC_MACADRDEST1))
                    {
                        string strMacAddress = connector.HostParameterSet.GetParameter(ETCConstants.ETC_MACADRDEST1).Value;

                        if (strMacAddress.Length > 0)
                        {
                            uint uiMacAddressValue;
                            uint.TryParse(strMacAddress, out uiMacAddressValue);
                            macDest.FirstDWord = uiMacAddressValue;
                        }
                    }

                    if (connector.HostParameterSet.Contains(ETCConstants.ETC_MACADRDEST2))
                    {
                        string strMacAddress = connector.HostParameterSet.GetParameter(ETCConstants.ETC_MACADRDEST2).Value;

                        if (strMacAddress.Length > 0)
                        {
                            uint uiMacAddressValue;
                            uint.TryParse(strMacAddress, out uiMacAddressValue);
                            macDest.SecondDWord = uiMacAddressValue;
                        }
                    }

                    if (connector.HostParameterSet.Contains(ETCConstants.ETC_AUTOCONFIG))
                    {
                        string strAutoConfig = connector.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOCONFIG).Value;

                        // The value is read as an integer: any non-zero number enables
                        // auto-config, while "0", an empty value or text that does not parse
                        // yields false.
                        int intVal;
                        int.TryParse(strAutoConfig, out intVal);
                        _bAutoConfig = (intVal != 0) ? true : false;
                    }

                    if (connector.HostParameterSet.Contains(ETCConstants.ETC_MASTER_CUSTOMENIEXPORT))
                    {
                        // The value is parsed as a boolean: only text bool.TryParse accepts as
                        // true (for example "True" or "true") enables the custom export, and
                        // anything else, including "1", gives false.
                        string strAutoConfig = connector.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_CUSTOMENIEXPORT).Value;

                        bool boolVal;
                        bool.TryParse(strAutoConfig, out boolVal);
                        _bCustomENIExport = boolVal;
                    }

                }
                // If the source address is not valid, six 0xff bytes are exported in its place,
                // the same fallback used for the destination below.
                if (macSource.IsValid)
                {
                    config.Master.Info.Source = macSource.GetMacAddressArray;
                }
                else
                {
                    byte[] byteMac = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
                    config.Master.Info.Source = byteMac;
                }

                if (macDest.IsValid) //Wenn keine Destination Address eingegeben ist, dann 255.255.255.255.255.255.
                {
                    config.Master.Info.Destination = macDest.GetMacAddressArray;
                }
                else
                {
                    byte[] byteMac = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
                    config.Master.Info.Destination = byteMac;
                }

                // The mailbox-states block is written only when the mailbox offset is positive;
                // its start address is cast from the unsigned field to int.
                if (_iMailboxOffset > 0)
                {
                    config.Master.MailboxStates = new EtherCATConfigClass.EtherCATConfigConfigMasterMailboxStates();
                    config.Master.MailboxStates.StartAddr = (int)_uiImageMailboxStartAddress;
                    config.Master.MailboxStates.Count = _iNumberMailboxFMMUSlaves;
                }
                // EoE settings appear only when at least two EoE ports are counted. MaxMACs and
                // MaxFrames are fixed, and only MaxPorts comes from the count.
                if (_uiEoeCount > 1)
                {
                    config.Master.EoE = new EtherCATConfigClass.EtherCATConfigConfigMasterEoE();
                    config.Master.EoE.MaxMACs = 0;
                    config.Master.EoE.MaxFrames = 120;
                    config.Master.EoE.MaxPorts = (int)_uiEoeCount;
                }
                #region InitCmd
                // The commands are collected in this list in the order they are added, and that
                // order is kept in the InitCmds array. Moving a line changes the order in the
                // exported file.
                List<EtherCATConfigClass.ECatCmdType> listECatCmdType = new List<EtherCATConfigClass.ECatCmdType>();

                List<EtherCATConfigClass.TransitionType> listTrasitionType = new List<EtherCATConfigClass.TransitionType>();
                // This single-transition list (IP only) is passed to every command except "clear
                // fmmu", which gets its own list below.
                listTrasitionType.Add(EtherCATConfigClass.TransitionType.IP);

                EtherCATConfigClass.ECatCmdType cmd;
                cmd = FillEcatCmd(listTrasitionType, ECatCommands.CMD_BRD, 0, 0x130, new byte[] { 0x00, 0x00 }, "read slave count", EtherCATConfigClass.ECatCmdTypeRequires.cycle, true, 0);
                listECatCmdType.Add(cmd);

                cmd = FillEcatCmd(listTrasitionType, ECatCommands.CMD_BRD, 0, 0x130, new byte[] { 0x00, 0x00 }, "read slave count", EtherCATConfigClass.ECatCmdTypeRequires.cycle, true, 0);
                listECatCmdType.Add(cmd);

                cmd = FillEcatCmd(listTrasitionType, ECatCommands.CMD_BWR, 0, 0x200, new byte[] { 0x04, 0x00 }, "enable ECAT IRQ", EtherCATConfigClass.ECatCmdTypeRequires.cycle, true, 3);
                listECatCmdType.Add(cmd);
                cmd = FillEcatCmd(listTrasitionType, ECatCommands.CMD_BWR, 0, 0x10, new byte[] { 0x00, 0x00 }, "clear configured addresses", EtherCATConfigClass.ECatCmdTypeRequires.cycle, true, 3);
                listECatCmdType.Add(cmd);
                cmd = FillEcatCmd(listTrasitionType, ECatCommands.CMD_BWR, 0, 0x300, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }, "clear crc register", EtherCATConfigClass.ECatCmdTypeRequires.cycle, true, 3);
                listECatCmdType.Add(cmd);
                List<EtherCATConfigClass.TransitionType> listTrasitionType1 = new List<EtherCATConfigClass.TransitionType>();
                listTrasitionType1.Add(EtherCATConfigClass.TransitionType.IP);
                listTrasitionType1.Add(EtherCATConfigClass.TransitionType.PI);
                listTrasitionType1.Add(EtherCATConfigClass.TransitionType.BI);
                listTrasitionType1.Add(EtherCATConfigClass.TransitionType.SI);
                listTrasitionType1.Add(EtherCATConfigClass.TransitionType.OI);
                // "clear fmmu" alone is tied to the IP, PI, BI, SI and OI transitions. Like "clear
                // sm" and "clear dc system time", it passes an integer count (256, or 256 / 8 =
                // 32) instead of an explicit data array.
                cmd = FillEcatCmd(listTrasitionType1, ECatCommands.CMD_BWR, 0, 0x600, 256, "clear fmmu", EtherCATConfigClass.ECatCmdTypeRequires.cycle, true, 3);
                listECatCmdType.Add(cmd);
                cmd = FillEcatCmd(listTrasitionType, ECatCommands.CMD_BWR, 0, 0x800, 256, "clear sm", EtherCATConfigClass.ECatCmdTypeRequires.cycle, true, 3);
                listECatCmdType.Add(cmd);
                cmd = FillEcatCmd(listTrasitionType, ECatCommands.CMD_BWR, 0, 0x910, 256 / 8, "clear dc system time", EtherCATConfigClass.ECatCmdTypeRequires.cycle, true, 3);
                listECatCmdType.Add(cmd);
                cmd = FillEcatCmd(listTrasitionType, ECatCommands.CMD_BWR, 0, 0x981, new byte[] { 0x0 }, "clear dc cycle cfg", EtherCATConfigClass.ECatCmdTypeRequires.cycle, true, 3);
                listECatCmdType.Add(cmd);
                cmd = FillEcatCmd(listTrasitionType, ECatCommands.CMD_BWR, 0, 0x930, new byte[] { 0x00, 0x10 }, "reset dc speed", EtherCATConfigClass.ECatCmdTypeRequires.cycle, true, 3);
                listECatCmdType.Add(cmd);
                cmd = FillEcatCmd(listTrasitionType, ECatCommands.CMD_BWR, 0, 0x930 + 4, new byte[] { 0x00, 0x0c }, "configure dc filter", EtherCATConfigClass.ECatCmdTypeRequires.cycle, true, 3);
                listECatCmdType.Add(cmd);
                cmd = FillEcatCmd(listTrasitionType, ECatCommands.CMD_BWR, 0, 0x103, new byte[] {0x00 }, "disable second physical address", EtherCATConfigClass.ECatCmdTypeRequires.cycle, true, 3);
                listECatCmdType.Add(cmd);

                // The array is sized from the list and filled index by index, so it holds exactly
                // the commands added above, in the same order.
                config.Master.InitCmds = new EtherCATConfigClass.ECatCmdType[listECatCmdType.Count];
                for (int i = 0; i < listECatCmdType.Count; i++)
                {
                    config.Master.InitCmds[i] = listECatCmdType[i];
                }
                #endregion

            }
        }


        /// <summary>
        ///   Returns the bit address at given IEC-address.</summary>
        /// <param name="stIecAddress">IEC address to check</param>
        /// <returns>bit address</returns>
        private int GetIecBitAdress(string stIecAddress)
        {
            // The IEC address is tokenized with the language model scanner. Only when it matches a
            // complete direct variable is a bit offset computed from its trailing numeric parts.
            DirectVariableLocation eLocation;
            DirectVariableSize eSize;
            int[] aiParts;
            bool bIncomplete;
            int iBitAddress = 0;
            IScanner iScanner = SystemInstances.LanguageModelMgr.CreateScanner(stIecAddress, false, false, false, false);
            IToken iToken;

            // A match length of 0 means the text is not a direct variable, and 0 is returned.
            int iLen = iScanner.Match(TokenType.DirectVariable, true, out iToken);

            if (iLen > 0)
            {
                iScanner.GetDirectVariable(iToken, out eLocation, out eSize, out aiParts, out bIncomplete);

                // An incomplete address also returns 0. A caller therefore gets the same result as
                // for an address that really starts at bit 0.
                if (!bIncomplete)
                {
                    switch (eSize)
                    {
                        // Bit addresses combine the byte part and the bit part: if the last two
                        // parts are 2 and 3, the result is 2 * 8 + 3 = 19.
                        case DirectVariableSize.X:
                            iBitAddress = aiParts[aiParts.Length - 2] * 8 + aiParts[aiParts.Length - 1];
                            break;
                        // For byte, word, double word and long sizes, only the last part is used,
                        // scaled by the size in bits. For example, a last part of 3 gives 24 for
                        // B, 48 for W, 96 for D and 192 for L.
                        case DirectVariableSize.B:
                            iBitAddress = aiParts[aiParts.Length - 1] * 8;
                            break;  
                        case DirectVariableSize.W:
                            iBitAddress = aiParts[aiParts.Length - 1] * 16;
                            break;
                        case DirectVariableSize.D:
                            iBitAddress = aiParts[aiParts.Length - 1] * 32;
                            break;
                        case DirectVariableSize.L:
                            iBitAddress = aiParts[aiParts.Length - 1] * 64;
                            break;
                    }
                }
            }
            // Any size not listed in the switch leaves the result at 0.
            return iBitAddress;
        }

        #region IsExcludedFromBuild

        /// <summary>
        ///   Checks whether the given meta object is configured to be excluded from building.</summary>
        /// <param name="metaObject">Meta object to check</param>
        /// <returns>true, if the object is configured to be excluded from building, otherwise false</returns>
        private static bool IsExcludedFromBuild(IMetaObject metaObject)
        {
            // When the language model manager implements ILanguageModelManager17, its answer for
            // the object's project handle and GUID is returned directly, and the property scan
            // below is not used.
            if (SystemInstances.LanguageModelMgr is ILanguageModelManager17)
                return ((ILanguageModelManager17)SystemInstances.LanguageModelMgr).IsExcludedFromBuild(metaObject.ProjectHandle, metaObject.ObjectGuid);

            // Otherwise the object's properties are scanned, and the first build property with
            // ExcludeFromBuild set returns true. An object without such a property returns false.
            foreach (IObjectProperty property in metaObject.Properties)
            {
                if (property is IBuildProperty && ((IBuildProperty)property).ExcludeFromBuild)
                    return true;
            }
            return false;
        }

        #endregion
    }
}
