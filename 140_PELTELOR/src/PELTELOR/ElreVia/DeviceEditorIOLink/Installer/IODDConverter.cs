/*
 * Turns an IO-Link IODD XML file into a single DeviceDescription for the device installer. Import
 * picks the module type from the file name and loads the IODD through IODDTools. It then checks
 * the CRC stamp and profile header, and copies texts, identity, files, events and an optional
 * editor into the description held by DevDescTools. GetDeviceDescription serializes that
 * description as XML, so it is meant to follow an Import that returned true;
 * DeviceDescriptionCount is 1 only after such an Import. Each rejected check shows an error
 * message box and makes Import return false.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Installer
{
    [TypeGuid("{59A66A7A-BB9D-404A-A587-63B66DBEC605}")]
    public class IODDConverter : IDeviceDescriptionConverter
    {
        /// <summary>
        /// Holds the description under construction; it is created fresh by each Import and read by
        /// GetDeviceDescription.
        /// </summary>
        private DevDescTools devDescTools;
        /// <summary>
        /// Parsed IODD plus the module type it was loaded for.
        /// </summary>
        private IODDTools ioddTools;
        private int deviceDescriptionCount;
        /// <summary>
        /// Chooses where the device icon file is written during AddMetaInforamtions.
        /// </summary>
        private bool localIconPath;

        #region IDeviceDescriptionConverter Members

        public int DeviceDescriptionCount
        {
            get { return deviceDescriptionCount; }
        }

        /// <summary>
        /// Writes the description built by the last successful Import and returns the device name
        /// resolved from the primary language; nIndex does not change the result because only one
        /// description is held.
        /// </summary>
        public string GetDeviceDescription(int nIndex, System.IO.Stream writeStream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceDescription));
            serializer.Serialize(writeStream, devDescTools.DevDesc);
            writeStream.Flush();

            return devDescTools.DevDesc.Device.DeviceInfo.Name.Value;
        }

        public bool Import(Stream stream, string stStreamName)
        {
            // Reset first so a rejected file leaves the count at zero.
            deviceDescriptionCount = 0;
            string sFileName = Path.GetFileName(stStreamName);
            int nModuleType = 0;

            // The type comes from the file name suffix, case-insensitively; if both tests matched,
            // the later 1.1 test would win. Example: 'Vendor-Dev-IODD1.1.xml' yields
            // CT_IOLINK_DEVICE_11.
            if (sFileName.ToLower().IndexOf("1.0.1.xml") != -1)
            {
                nModuleType = Constants.CT_IOLINK_DEVICE_101;
            }

            if (sFileName.ToLower().IndexOf("1.1.xml") != -1)
            {
                nModuleType = Constants.CT_IOLINK_DEVICE_11;
            }

            if (nModuleType == 0)
            {
                MessageBox.Show(Strings.CanNotDetermineFiletype + "\n" + Strings.CancleInstallation, Strings.IODDInstallationError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            ioddTools = new IODDTools(nModuleType);
            devDescTools = new DevDescTools();
            // Both the identification and the first connector take the module type;
            // AddDeviceIdentification and AddGenericEditor later find the connector by this value.
            devDescTools.DevDesc.Device.DeviceIdentification.Type = nModuleType;
            devDescTools.DevDesc.Device.Connector[0].ModuleType = nModuleType;

            ioddTools.LoadIODD(stream);

            // Validation runs after loading because it reads the parsed Stamp and ProfileHeader.
            if (!CheckIODDFile(stream))
            {
                return false;
            }

            devDescTools.AddAdditionalFile(Path.GetFileName(stStreamName), "IODDFile");
            // Language files sit beside the IODD and share its base name plus a two-character
            // suffix, e.g. 'Dev-IODD1.1-de.xml'.
            string sLanguageFileName = Path.GetFileNameWithoutExtension(stStreamName) + "-??.xml";
            string[] allLanguageFiles = Directory.GetFiles(Path.GetDirectoryName(stStreamName), sLanguageFileName, SearchOption.TopDirectoryOnly);
            
            foreach (string languageFile in allLanguageFiles)
            {
                string langFileName = Path.GetFileNameWithoutExtension(languageFile);
                // The last three characters include the hyphen, so 'Dev-IODD1.1-de' gives '-de'
                // and the key 'IODDLanguageFile-de'.
                string sLang = langFileName.Substring(langFileName.Length - 3,3);
                devDescTools.AddAdditionalFile(Path.GetFileName(languageFile), "IODDLanguageFile" + sLang);
                using (Stream langsteam = File.Open(languageFile, FileMode.Open, FileAccess.Read))
                {
                    ioddTools.AddAdditionalLanguageFile(langsteam);
                    langsteam.Close();
                }
            }

            // These steps run after every language file is loaded, so AddLanguages sees all the
            // additional languages.
            AddLanguages();
            AddMetaInforamtions(stStreamName);
            AddDeviceIdentification();
            AddEvents(ioddTools.IODD.ProfileBody.DeviceFunction.EventCollection, ioddTools.IODD.ExternalTextCollection.PrimaryLanguage);
            AddGenericEditor();

            // Only reached when every check passed.
            deviceDescriptionCount = 1;
            return true;
        }

        public bool LocalIconPath
        {
            get { return localIconPath; }
            set { localIconPath = value; }
        }
        #endregion

        /// <summary>
        /// Copies each external text into the description's string tables, keyed by text id, under
        /// the language entry returned by GetDevDescLanguage for that language code.
        /// </summary>
        private void AddLanguages()
        {   
            // Handle PrimaryLanguage file - add string to en/de/...
            DeviceDescriptionStringsLanguage primaryLanguage = devDescTools.GetDevDescLanguage(ioddTools.IODD.ExternalTextCollection.PrimaryLanguage.Lang);

            foreach (TextDefinitionT text in ioddTools.IODD.ExternalTextCollection.PrimaryLanguage.Text)
            {
                primaryLanguage.String.Add(new DeviceDescriptionStringsLanguageString(text.Id, text.Value));
            }

            // Handle all additional languages
            DeviceDescriptionStringsLanguage lang;
            foreach (LanguageT language in ioddTools.IODD.ExternalTextCollection.Language)
            {
                lang = devDescTools.GetDevDescLanguage(language.Lang);
                foreach (TextDefinitionT text in language.Text)
                {
                    lang.String.Add(new DeviceDescriptionStringsLanguageString(text.Id, text.Value));
                }
            }
        }

        /// <summary>
        /// Rewinds the stream and hashes the whole file, so the result does not depend on where
        /// LoadIODD left the position. It then requires profile identification 0 and a profile
        /// revision that matches the module type.
        /// </summary>
        private bool CheckIODDFile(Stream stream)
        {
            stream.Position = 0;
            BinaryReader br = new BinaryReader(stream);
            byte[] filedata = br.ReadBytes((int)br.BaseStream.Length);
            uint crc = CRC32.calculateChecksum(filedata);

            // IODD v1.0:
            // CRC is not to be evaluated and should be set to 1337 according to §11.6 of the standard
            if (ioddTools.IODD.Stamp.Crc != 1337 && ioddTools.IODD.Stamp.Crc != crc)
            {
                MessageBox.Show(Strings.CRCnotValidMessage + "\n" + Strings.CancleInstallation, Strings.IODDInstallationError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            
            if ((int)ioddTools.IODD.ProfileHeader.ProfileIdentification != 0)
            {
                MessageBox.Show(Strings.WrongIODDProfileID + "\n" + Strings.CancleInstallation, Strings.IODDInstallationError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Notice the difference between the two ProfileHeaders of 1.0.1 and 1.1
            // IODDProfileHeaderRevision1_0: Item10 (Revision 1.00), IODDProfileHeaderRevision1_1: Item (Revision 1)
            // Item and Item10 are both of the IODD HeaderTProfileRevision enum
            if (ioddTools.ModuleType == Constants.CT_IOLINK_DEVICE_101 && ioddTools.IODD.ProfileHeader.ProfileRevision != ProfileHeaderTProfileRevision.Item10)
            {
                MessageBox.Show(Strings.WrongIODDprofileRevision + "\nExpected: 1.00 \n" + Strings.CancleInstallation, Strings.IODDInstallationError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            else if(ioddTools.ModuleType == Constants.CT_IOLINK_DEVICE_11 && ioddTools.IODD.ProfileHeader.ProfileRevision != ProfileHeaderTProfileRevision.Item11)
            {
                MessageBox.Show(Strings.WrongIODDprofileRevision + "\nExpected: 1.1 \n" + Strings.CancleInstallation, Strings.IODDInstallationError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills identification, name, description, vendor, image, icon and extra files from the
        /// IODD identity. The Id joins vendor id as four hex digits and device id as six, e.g.
        /// vendor 26 and device 4096 give '001a001000'. The name is stored both as a
        /// 'localStrings:' reference to its text id and as the resolved primary-language text.
        /// </summary>
        private void AddMetaInforamtions(string stStreamName)
        {
            // Device identification
            devDescTools.DevDesc.Device.DeviceIdentification.Id = String.Format("{0:x4}{1:x6}",ioddTools.IODD.ProfileBody.DeviceIdentity.VendorId,ioddTools.IODD.ProfileBody.DeviceIdentity.DeviceId);
            devDescTools.DevDesc.Device.DeviceIdentification.Version = ioddTools.IODD.DocumentInfo.Version;

            //Device name
            string text = ioddTools.IODD.ProfileBody.DeviceIdentity.DeviceName.TextId;
            devDescTools.DevDesc.Device.DeviceInfo.Name.Name = "localStrings:" + text;
            string primaryName = ioddTools.GetTextPrimaryLang(text);
            devDescTools.DevDesc.Device.DeviceInfo.Name.Value = primaryName;

            // Device description
            devDescTools.DevDesc.Device.DeviceInfo.Description.Value = "IO-Link device based on an IODD file";

            // Device vendor
            devDescTools.DevDesc.Device.DeviceInfo.Vendor.Value = ioddTools.IODD.ProfileBody.DeviceIdentity.VendorName;
            
            // more files
            if (ioddTools.IODD.ProfileBody.DeviceIdentity.VendorLogo != null)
            {
                devDescTools.AddAdditionalFile(ioddTools.IODD.ProfileBody.DeviceIdentity.VendorLogo.Name, "VendorLogo");
            }

            // The first variant with a symbol also becomes the device image; every variant's
            // symbol is added under 'DeviceSymbol_' plus its product id.
            foreach (DeviceVariantT deviceVariant in ioddTools.IODD.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant)
            {
                if(deviceVariant.DeviceSymbol != null)
                {
                    if (devDescTools.DevDesc.Device.DeviceInfo.Image == null)
                    {
                        devDescTools.AddFile(deviceVariant.DeviceSymbol, "DeviceImage");
                        devDescTools.DevDesc.Device.DeviceInfo.Image = new FileRefType("localFiles:DeviceImage", deviceVariant.DeviceSymbol);
                    }
                    devDescTools.AddAdditionalFile(deviceVariant.DeviceSymbol, "DeviceSymbol_" + deviceVariant.ProductId);
                }
            }

            List<ConnectionT> connections = ioddTools.IODD.CommNetworkProfile.TransportLayers.PhysicalLayer.Connection;
            if (connections != null)
            {
                foreach (var connection in connections)
                {
                    if(connection.ConnectionSymbol != null)
                    {
                        // Connection symbols use their own file name as the key.
                        devDescTools.AddAdditionalFile(connection.ConnectionSymbol, connection.ConnectionSymbol);
                    }
                }
            }

            String sIconName = "IO-Link_Device.ico";
            String sIconPath = "";
            // With LocalIconPath the icon is written next to the IODD file and registered by bare
            // name; otherwise it goes to the temp folder and is registered by full path. Either
            // way Icon refers to the bare file name.
            if (LocalIconPath)
            {
                sIconPath = Path.Combine(Path.GetDirectoryName(stStreamName), sIconName);
                devDescTools.AddFile(sIconName, "DeviceIcon");
            }
            else
            {
                sIconPath = Path.Combine(Path.GetTempPath(), sIconName);
                devDescTools.AddFile(sIconPath, "DeviceIcon");
            }

            // The icon must be embedded as
            // "PELTELOR.ElreVia.DeviceEditorIOLink.Resources.IO-Link_Device.ico". It is copied to
            // disk in 4096-byte chunks until Read returns 0.
            using (Stream streamIcon = ResourceManager.GetStreamFromResource("Resources." + sIconName))
            using (Stream output = File.OpenWrite(sIconPath))
            {
                int bytesRead = 0;
                byte[] buffer = new byte[4096];
                while ((bytesRead = streamIcon.Read(buffer, 0, 4096)) != 0)
                {
                    output.Write(buffer, 0, bytesRead);
                }
                streamIcon.Close();
                output.Close();
            }

            // Device icon
            devDescTools.DevDesc.Device.DeviceInfo.Icon = new FileRefType("localFiles:DeviceIcon", sIconName);
            devDescTools.DevDesc.Device.DeviceInfo.Icon.Value = sIconName;
        }

        private void AddDeviceIdentification()
        {
            // Import set the module type on Connector[0], so this search finds at least that
            // connector.
            DeviceDescriptionDeviceConnector connector = devDescTools.DevDesc.Device.Connector.Find(delegate(DeviceDescriptionDeviceConnector c)
                                      {
                                          return c.ModuleType == ioddTools.ModuleType;
                                      });

            // Looks for the host parameter whose id is DEVICEINFO; if none exists the identity
            // values are not written.
            ParameterType parameter = (ParameterType)connector.HostParameterSet.Find(delegate(object o)
            {
                return (long)((ParameterType)o).ParameterId == Constants.DEVICEINFO;
            });


            if (parameter != null)
            {
                // Element order is fixed: vendor id, device id, minimum cycle time, physics, SIO
                // support, each written as the first text of the default value.
                parameter.Default[0].Element[0].Text[0] = ioddTools.IODD.ProfileBody.DeviceIdentity.VendorId.ToString();
                parameter.Default[0].Element[1].Text[0] = ioddTools.IODD.ProfileBody.DeviceIdentity.DeviceId.ToString();
                parameter.Default[0].Element[2].Text[0] = ioddTools.IODD.CommNetworkProfile.TransportLayers.PhysicalLayer.MinCycleTime.ToString();
                parameter.Default[0].Element[3].Text[0] = ioddTools.IODD.CommNetworkProfile.TransportLayers.PhysicalLayer.Physics.ToString();
                parameter.Default[0].Element[4].Text[0] = ioddTools.IODD.CommNetworkProfile.TransportLayers.PhysicalLayer.SioSupported.ToString();
            }
        }

        /// <summary>
        /// Rebuilds the 'IODD_Events' enum type with one entry per IODD event; nothing changes when
        /// there is no event collection or no such enum type.
        /// </summary>
        private void AddEvents(EventCollectionT events, LanguageT primaryLanguage)
        {
            if (events == null)
            {
                return;
            }

            object en = Array.Find(devDescTools.DevDesc.Types.Items,
                delegate(object o)
                {
                    return (o is EnumdefType) && ((EnumdefType)o).Name == "IODD_Events";
                });

            if (en == null)
            {
                return;
            }

            EnumdefType enumdef = (EnumdefType)en;

            // Clearing only when events exist keeps the existing entries for an empty collection.
            if (events.Event.Count > 0)
            {
                enumdef.Enum.Clear();
            }

            foreach (EventDescT e in events.Event)
            {
                EnumdefTypeEnum newEnum = new EnumdefTypeEnum();

                string nameText = String.Empty;
                string descText = String.Empty;
                if (primaryLanguage != null)
                {
                    // Scans all texts; on duplicate ids the last match wins, and an unmatched id
                    // leaves an empty string.
                    foreach (TextDefinitionT text in primaryLanguage.Text)
                    {
                        if (text.Id == e.Name.TextId)
                        {
                            nameText = text.Value;
                        }

                        if (e.Description != null && text.Id == e.Description.TextId)
                        {
                            descText = text.Value;
                        }
                    }
                }

                if (e.Description != null)
                {
                    newEnum.Description = new StringRefType(String.Format("localStrings:{0}", e.Description.TextId), descText);
                }

                newEnum.VisibleName = new StringRefType(String.Format("localStrings:{0}", e.Name.TextId), nameText);
                // Identifier and value both come from the event code, e.g. code 16912 gives
                // 'ev_16912' and value '16912'.
                newEnum.Identifier = String.Format("ev_{0}", e.Code);
                newEnum.Value = new ValueType();
                newEnum.Value.Text = new List<string>();
                newEnum.Value.Text.Add(e.Code.ToString());
                enumdef.Enum.Add(newEnum);
            }
        }

        /// <summary>
        /// Adds the process data editor appearance only when vendor and device ids equal the
        /// generic constants.
        /// </summary>
        private void AddGenericEditor()
        {
            // Temp solution to add IOLink process editor to generic device
            if (ioddTools.IODD.ProfileBody.DeviceIdentity.VendorId == Constants.GENERIC_VENDOR && ioddTools.IODD.ProfileBody.DeviceIdentity.DeviceId == Constants.GENERIC_DEVICE)
            {
                DeviceDescriptionDeviceConnector connector = devDescTools.DevDesc.Device.Connector.Find(delegate(DeviceDescriptionDeviceConnector c)
                                      {
                                          return c.ModuleType == ioddTools.ModuleType;
                                      });

                connector.Appearance.Add("IOLinkProcessDataEditor");
            }
        }
    }
}
