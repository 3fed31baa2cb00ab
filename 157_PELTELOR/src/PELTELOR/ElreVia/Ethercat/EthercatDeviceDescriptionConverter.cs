/*
 * Reads EtherCAT XML device descriptions and module files into a shared builder list, and supplies
 * helpers for hex values and identifiers. Import clears stored ESI messages and the builder list,
 * then reads the stream. For an EtherCATInfo document, ReadEthercatFile wraps each device and
 * passes it to AddDeviceDesc; for a module document, ReadEthercatModuleFile does the same with
 * each module. AddDeviceDesc filters entries during a reimport and drops modules whose id is
 * already listed. ShowError writes to the Messages list when one exists, otherwise to the engine's
 * message service.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Ethercat.EtherCATInfoClass;
using PELTELOR.ElreVia.Ethercat.EtherCATModuleClass;

namespace PELTELOR.ElreVia.Ethercat
{
	[TypeGuid("{C4AFD144-43DA-4046-8C57-EDD48E9BE8ED}")]
    public partial class EthercatDeviceDescriptionConverter : IDeviceDescriptionConverter4, IDeviceDescriptionConverterMessages
	{
        /// <summary>
        /// Returns the same list that ShowError appends to, so callers see errors collected during
        /// conversion instead of popups.
        /// </summary>
        public List<ConverterMessage> Messages
        {
            get
            {
                return this._messages;
            }
        }

        /// <summary>
        /// When true, AddDeviceDesc keeps only the description whose id equals _stReimportDeviceId,
        /// and ShowError stays silent if there is no message list.
        /// </summary>
        protected bool _bReimportInProgress=false;
        private string _stTempPath;
        
        /// <summary>
        /// Routing rule: a non-null message list takes every error as an Error-severity entry; with
        /// no list, the error is shown through the message service unless a reimport is running, in
        /// which case it is dropped.
        /// </summary>
        internal void ShowError(string stError)
        {
            if (_messages == null)
            {
                if (!_bReimportInProgress)
                    SystemInstances.Engine.MessageService.Error(stError);
            }
            else
            {
                _messages.Add(new ConverterMessage(DeviceDescriptionMessageSeverity.Error, stError, string.Empty));
            }
        }

        /// <summary>
        /// Clearing the ESI message category and the builder list first means the list afterwards
        /// holds only results from this stream; the method returns true whenever reading ends
        /// without an exception.
        /// </summary>
        public bool Import(Stream stream, string stStreamName)
        {
            SystemInstances.MessageStorage.ClearMessages(ESIMessageCategory.Instance);
            _devdescbuilders.Clear();
            ReadEthercatXMLFile(stream, stStreamName);
            return true;
        }

        /// <summary>
        /// Uppercases the input, parses it as hex when it contains "#X" (each "#X" is removed) or
        /// else as decimal, and returns uppercase hex with no leading zeros; "#x1A" and "26" both
        /// give "1A", while text that fails to parse or lies outside the uint range throws.
        /// </summary>
        internal static string GetStringValueHex(string stValue)
        {
            stValue = stValue.ToUpperInvariant();
            uint uiValue;
            if (stValue.Contains("#X"))
            {
                if (uint.TryParse(stValue.Replace("#X", ""), System.Globalization.NumberStyles.HexNumber, null, out uiValue))
                {
                    return uiValue.ToString("X");
                }
            }
            else if (uint.TryParse(stValue, out uiValue))
            {
                return uiValue.ToString("X");
            }
            throw new Exception("Could not parse value " + stValue);
        }

        /// <summary>
        /// Uppercases the character and checks its code against '0' to '9' and 'A' to 'F', so 'f'
        /// counts as a hex digit and 'g' does not.
        /// </summary>
        public static bool IsHexDigit(Char c)
        {
            int iPosDigit, iPosFirstDigit;
            int iInt;
            char cDigit;

            cDigit = '0';

            iPosFirstDigit = Convert.ToInt32(cDigit);
            iPosDigit = Convert.ToInt32('A');
            c = Char.ToUpper(c);
            iInt = Convert.ToInt32(c);

            if (iInt >= iPosDigit && iInt < iPosDigit + 6)
            {
                return true;
            }
            if (iInt >= iPosFirstDigit && iInt < iPosFirstDigit + 10)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// GetBytes passes only two filtered hex characters here, so the parse sees valid input.
        /// </summary>
        private static byte HexToByte(string hex)
        {
            if (hex.Length > 2 || hex.Length <= 0)
                throw new ArgumentException("hex must be 1 or 2 characters in length");
            byte newByte;
            byte.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out newByte);
            return newByte;
        }

        /// <summary>
        /// Keeps only hex digits and counts every dropped character in discarded; an odd leftover
        /// digit is also dropped and counted. For "0A-1 F3" the '-' and the space are discarded,
        /// leaving "0A1F3", the trailing '3' goes too, so discarded is 3 and the result is {0x0A,
        /// 0x1F}.
        /// </summary>
        public static byte[] GetBytes(string hexString, out int discarded)
        {
            discarded = 0;
            string newString = "";
            char c;
            int i;
            for (i = 0; i < hexString.Length; i++)
            {
                c = hexString[i];
                if (IsHexDigit(c))
                    newString += c;
                else
                    ++discarded;
            }
            if (newString.Length % 2 != 0)
            {
                discarded++;
                newString = newString.Substring(0, newString.Length - 1);
            }

            int byteLength = newString.Length / 2;
            byte[] bytes = new byte[byteLength];
            string hex;
            int j = 0;
            for (int iBytes = 0; iBytes < bytes.Length; ++iBytes)
            {
                hex = new String(new Char[] { newString[j], newString[j + 1] });
                bytes[iBytes] = HexToByte(hex);
                j = j + 2;
            }
            return bytes;
        }

        /// <summary>
        /// During a reimport, a logical device's id is its instance name plus " FSoE", plus the
        /// safety module's CRC when that module has a type and a non-empty CRC; devices and modules
        /// use GetDeviceIdString. A mismatching id drops the value, and values of other types pass
        /// through unfiltered.
        /// </summary>
        private void AddDeviceDesc(object value)
        {
            if (_bReimportInProgress)
            {
                string currentDeviceId;
                if (value is ETCLogicalDevice)
                {
                    currentDeviceId = (value as ETCLogicalDevice).sInstanceName + " FSoE";
                    EtherCATInfoDescriptionsModule safetymodule = (value as ETCLogicalDevice).SafetyModule;
                    if (safetymodule != null && safetymodule.Type != null && !String.IsNullOrEmpty(safetymodule.Crc32)) currentDeviceId += (" " + safetymodule.Crc32.ToString());
                    if (currentDeviceId != _stReimportDeviceId) return;
                }
                else if (value is ETCDevice)
                {
                    currentDeviceId = (value as ETCDevice).GetDeviceIdString();
                    if (currentDeviceId != _stReimportDeviceId) return;
                }
                if (value is ETCModule)
                {
                    currentDeviceId = (value as ETCModule).GetDeviceIdString();
                    if (currentDeviceId != _stReimportDeviceId) return;
                }
            }
            // Only modules are deduplicated: a module whose id is already in the list is skipped,
            // while devices are always appended.
            foreach (object devdescbuilder in _devdescbuilders)
            {
                if (devdescbuilder is ETCModule && value is ETCModule && (devdescbuilder as ETCModule).GetDeviceIdString() == (value as ETCModule).GetDeviceIdString())
                {
                    return;
                }
            }
            _devdescbuilders.Add(value);
        } 

        /// <summary>
        /// Keeps ASCII letters and digits, prefixes '_' when the text starts with a digit, and
        /// replaces any other character by its UTF-8 bytes as two hex digits each; "1a-b" becomes
        /// "_1a2Db" and 'ä' becomes "C3A4". An empty input throws on stBase[0].
        /// </summary>
        internal static String BuildStringIdentifier(String stBase)
        {
            var invalidBytes = new char[1];
            var builder = new StringBuilder(stBase.Length * 2);
            if ("0123456789".IndexOf(stBase[0]) >= 0)
                builder.Append('_');
            foreach (Char c in stBase)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
                    builder.Append(c);
                else
                {
                    invalidBytes[0] = c;
                    Byte[] b = Encoding.UTF8.GetBytes(invalidBytes);
                    for (int iByte = 0; iByte < b.Length; ++iByte)
                    {
                        builder.AppendFormat("{0:X2}", b[iByte]);
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Keeps ASCII letters and digits and collapses each run of other characters into a single
        /// '_'. The leading-digit underscore counts as such a run, so "1 Axis-2" becomes
        /// "_1_Axis_2". An empty input throws on stBase[0].
        /// </summary>
        public static String BuildIecIdentifier(String stBase)
        {
            bool bUnderscoreAdded = false;
            StringBuilder SBIdentifier = new StringBuilder();
            if ("0123456789".IndexOf(stBase[0]) >= 0)
            {
                SBIdentifier.Append('_');
                bUnderscoreAdded = true;
            }
            for (int index = 0; index < stBase.Length; index++)
            {
                char c = stBase[index];

                if ((c >= '0') && (c <= '9')
                    || (c >= 'a') && (c <= 'z')
                    || (c >= 'A') && (c <= 'Z'))
                {
                    SBIdentifier.Append(c);
                    bUnderscoreAdded = false;
                }
                else if (!bUnderscoreAdded)
                {
                    SBIdentifier.Append('_');
                    bUnderscoreAdded = true;
                }
            }
            string stIdentifier = SBIdentifier.ToString();
            // The first token of the result is scanned; if it is not an identifier, for example a
            // keyword, a trailing '_' is added to make it one.
            IScanner Scanner = SystemInstances.LanguageModelMgr.CreateScanner(stIdentifier, false, false, false, false);
            IToken Token;
            Scanner.GetNext(out Token);
            if (Token.Type != TokenType.Identifier)
                return stIdentifier + '_';

            return stIdentifier;
        }
        
        /// <summary>
        /// Returns null when the root element does not match EtherCATModule; the resolver is
        /// cleared so external entities and DTDs referenced by the XML are not loaded.
        /// </summary>
        private EtherCATModule ReadModuleFile(Stream fsSource)
        {
            EtherCATModule retval = null;
            XmlTextReader xmlReader = new XmlTextReader(fsSource);
            if (xmlReader != null)
            {
                xmlReader.XmlResolver = null;
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(EtherCATModule));
                if (xmlSerializer.CanDeserialize(xmlReader))
                {
                    object deserialized = xmlSerializer.Deserialize(xmlReader);
                    Type t = deserialized.GetType();
                    if (deserialized is EtherCATModule)
                    {
                        retval = (EtherCATModule)deserialized;
                    }
                }
                xmlReader.Close();
            }
            return retval;
        }

        /// <summary>
        /// Each module in the file becomes an ETCModule carrying the file's vendor and the full
        /// path of the stream name, which is resolved against the current directory when it is
        /// relative.
        /// </summary>
        private void ReadEthercatModuleFile(Stream fsSource, string fsName)
        {
            EtherCATModule newEntry = ReadModuleFile(fsSource);
            if (newEntry != null)
            {
                ETCModule end;
                foreach (ModuleType module in newEntry.Modules)
                {
                    end = new ETCModule();
                    end.Vendor = newEntry.Vendor;
                    end.Module = module;
                    string fullPath = Path.GetFullPath(fsName);
                    end.sFileName = fullPath;
                    AddDeviceDesc(end);
                }
            }
        }

        /// <summary>
        /// Handles EtherCATInfo documents the same way as module files: each device is wrapped with
        /// the file's vendor and full path, converted by CreateETCDevice, and passed through
        /// AddDeviceDesc. A document with a different root adds nothing and reports no error.
        /// </summary>
        private void ReadEthercatFile(Stream fsSource, string fsName)
        {
            EtherCATInfo newEntry = null;
            XmlTextReader xmlReader = new XmlTextReader(fsSource);
            if (xmlReader != null)
            {
                xmlReader.XmlResolver = null;
                if (fsSource != null)
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(EtherCATInfo));
                    if (xmlSerializer.CanDeserialize(xmlReader))
                    {
                        object deserialized = xmlSerializer.Deserialize(xmlReader);
                        Type t = deserialized.GetType();
                        if (deserialized is EtherCATInfo)
                        {
                            newEntry = (EtherCATInfo)deserialized;
                            ETCXmlDevice end;
                            string fullPath;
                            foreach (EtherCATInfoDescriptionsDevice device in newEntry.Descriptions.Devices)
                            {
                                end = new ETCXmlDevice();
                                fullPath = Path.GetFullPath(fsName);
                                end.sFileName = fullPath;
                                end.Device = device;
                                end.Vendor = newEntry.Vendor;
                                AddDeviceDesc(CreateETCDevice(end));
                            }
                        }
                    }
                }
                xmlReader.Close();
            }
        }
	}
}
