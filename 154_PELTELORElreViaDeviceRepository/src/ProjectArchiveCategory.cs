using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Compression;
using PELTELOR.ElreVia.Compression.Checksums;
using PELTELOR.ElreVia.Compression.Zip;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceRepository
{
    /// <summary>
    /// Project archive category that stores the device descriptions used by the project, one
    /// archive item per description, and restores them into the device repository.
    /// </summary>
    [TypeGuid("{0C63867F-2B92-4c54-9F06-A94C6A675069}")]
    public class ProjectArchiveCategory : IProjectArchiveCategory2
    {


        #region IProjectArchiveCategory Implementations

        /// <summary>
        /// Reading of the category name to appear in the project archive dialog.
        /// </summary>
        public String Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ProjectArchiveCategoryName"); }
        }

        /// <summary>
        /// Reading of the category description to appear in the project archive dialog.
        /// </summary>
        public String Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ProjectArchiveCategoryDescription"); }
        }


        /// <summary>
        /// The default selection state of the project archive category. If True items
        /// will be added to the archive without user interaction and if False items will not be added by default.
        /// </summary>
        public bool SelectByDefault
        {
            get { return true; }
        }


        /// <summary>
        /// Report a list of item names that can be selected by the user and can be archived.
        /// </summary>
        public IEnumerable<string> GetArchiveItemIds(int nProjectHandle)
        {
            // Only the primary project has archive items; any other handle gets an empty list.
            if (SystemInstances.Engine.Projects.PrimaryProject == null || SystemInstances.Engine.Projects.PrimaryProject.Handle != nProjectHandle)
                return new string[0];

            LList<string> listDevicesForArchive = new LList<string>();

            //get a list of all devices in device repository
            IDeviceRepository repo = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            if (repo == null)
                return listDevicesForArchive;
            IDeviceCollection devices = repo.GetAllDevices();



            //iterate over all device objects in project and select just these devices from the above list, which are used in the project
            foreach (IProject proj in SystemInstances.Engine.Projects.Projects)
            {
                // Objects of every open project are scanned, not only those of nProjectHandle.
                Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(proj.Handle);

                foreach (Guid guid in objectGuids)
                {
                    //check the meta objects only, we could determine all devices only meta stub object
                    IMetaObjectStub meta = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, guid);
                    // Checking the stub type first avoids loading every project object for
                    // reading.
                    if (meta != null && typeof(IDeviceObject).IsAssignableFrom(meta.ObjectType))
                    {
                        //get the object suitable for reading
                        IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(proj.Handle, guid);
                        if (metaObj != null && typeof(IDeviceObject).IsAssignableFrom(metaObj.Object.GetType()))
                        {
                            // check the namespace of object, other objects might have same device name,id and version
                            IDeviceObject v = (IDeviceObject)metaObj.Object;
                            // Objects without a namespace and module identifications are not
                            // archived as devices.
                            if (v.Namespace != Guid.Empty && !(v.DeviceIdentification is IModuleIdentification))
                            {
                                IDeviceIdentification devId = v.DeviceIdentification;
                                // Prefer the identification without simulation so the lookup
                                // matches the stored description rather than a simulated one.
                                if (v is IDeviceObject5)
                                    devId = (v as IDeviceObject5).DeviceIdentificationNoSimulation;

                                foreach (IDeviceDescription devDscr in devices)
                                {
                                    // Matched by name, id and version; the type is written into
                                    // the item id but not compared here.
                                    if (devDscr.DeviceInfo.Name == v.DeviceInfo.Name
                                        && (devDscr.DeviceIdentification.Id == devId.Id && devDscr.DeviceIdentification.Version == devId.Version))
                                    {
                                        // Item id layout: name, id, version, type and ".zip",
                                        // joined by ARCHIVE_ITEM_SEPARATOR. For example name
                                        // "PLC", id "0001", version "1.0", type 4096 gives "PLC
                                        // 0001     1.0     4096     .zip". The Get...FromItemId
                                        // helpers split on this layout, so a field that itself
                                        // holds five spaces in a row would shift every later
                                        // field.
                                        string stDevice = String.Format("{0}     {1}     {2}     {3}     {4}", v.DeviceInfo.Name.Trim(), devId.Id.Trim(), devId.Version.Trim(), devId.Type.ToString(), ".zip");
                                        // Several device objects can use the same description; the
                                        // item id is added only once.
                                        if (!listDevicesForArchive.Contains(stDevice))
                                            listDevicesForArchive.Add(stDevice);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return listDevicesForArchive;
        }

        /// <summary>
        /// Extensibility Point: Returns the display name of an archive item
        /// </summary>
        public string GetArchiveItemDisplayName(string stArchiveItemId)
        {
            // The display name is the first field of the item id.
            return GetDeviceNameFromItemId(stArchiveItemId);
        }
        
        /// <summary>
        /// Saves the device cache and resets the list of inserted devices.
        /// </summary>
        public void FinishArchiveItems(string stProjectFilePath, string[] stArchiveItemIds)
        {
            // Null repository paths mean the default repository.
            FinishArchiveItems(stProjectFilePath, null,null,stArchiveItemIds);
        }

        /// <summary>
        /// Saves the device cache and resets the list of inserted devices.
        /// </summary>
        public void FinishArchiveItems(string stProjectFilePath, string stDeviceRepositoryPath, string stLibraryRepositoryPath, string[] stArchiveItemIds)
        {
            // Cast to the concrete repository for SaveDeviceCache, which pairs with
            // ImportDeviceNoSaveDeviceCache used during extraction.
            DeviceRepository repo = (DeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            if (repo != null)
                repo.SaveDeviceCache();
            // _htInserted is static and remembers the devices handled in this extraction run;
            // clearing it lets the next run import them again.
            _htInserted.Clear();
        }

        /// <summary>
        /// Extracts the device name form archive item id.
        /// </summary>
        /// <param name="stArchiveItemId">The st archive item id.</param>
        /// <returns></returns>
        private static string GetDeviceNameFromItemId(string stArchiveItemId)
        {
            // Without a separator the whole item id is taken as the device name.
            int ndx = stArchiveItemId.IndexOf(ARCHIVE_ITEM_SEPARATOR);
            if (ndx >= 0)
            {
                return stArchiveItemId.Substring(0, ndx);
            }
            return stArchiveItemId;
        }

        /// <summary>
        /// Extracts the device ID from archive item id
        /// </summary>
        /// <param name="stArchiveItemId">The st archive item id.</param>
        /// <returns></returns>
        private static string GetDeviceIDFromItemId(string stArchiveItemId)
        {
            //we need the second string and we know that the strings are separated vi ARCHIVE_ITEM_SEPARATOR
            int ndx = stArchiveItemId.IndexOf(ARCHIVE_ITEM_SEPARATOR);
            // If no separator exists, ndx is -1 and the search starts at 0; the ndx check keeps
            // the whole id as the result.
            int ndx2 = stArchiveItemId.IndexOf(ARCHIVE_ITEM_SEPARATOR, ndx+1);
            if (ndx >= 0 && ndx2>=0)
            {
                return stArchiveItemId.Substring(ndx + ARCHIVE_ITEM_SEPARATOR.Length, ndx2 - ndx - ARCHIVE_ITEM_SEPARATOR.Length);
            }
            return stArchiveItemId;
        }

        /// <summary>
        /// Extracts the device version from archive item id
        /// </summary>
        /// <param name="stArchiveItemId">The st archive item id.</param>
        /// <returns></returns>
        private static string GetDeviceVersionFromItemId(string stArchiveItemId)
        {
            //we need the third string and we know that the strings are separated vi ARCHIVE_ITEM_SEPARATOR
            int ndx = stArchiveItemId.IndexOf(ARCHIVE_ITEM_SEPARATOR);
            int ndx2 = stArchiveItemId.IndexOf(ARCHIVE_ITEM_SEPARATOR, ndx + 1);
            int ndx3 = stArchiveItemId.IndexOf(ARCHIVE_ITEM_SEPARATOR, ndx2+1);
            // With fewer than three separators the whole item id is returned, which then matches
            // no stored version.
            if (ndx2 >= 0 && ndx3>=0)
            {
                return stArchiveItemId.Substring(ndx2 + ARCHIVE_ITEM_SEPARATOR.Length, ndx3 - ndx2 - ARCHIVE_ITEM_SEPARATOR.Length);
            }
            return stArchiveItemId;
        }

        /// <summary>
        /// Extracts the device type from archive item id
        /// </summary>
        /// <param name="stArchiveItemId">The st archive item id.</param>
        /// <returns></returns>
        private static string GetDeviceTypeFromItemId(string stArchiveItemId)
        {
            //we need the fourth string and we know that the strings are separated vi ARCHIVE_ITEM_SEPARATOR
            int ndx = stArchiveItemId.IndexOf(ARCHIVE_ITEM_SEPARATOR);
            int ndx2 = stArchiveItemId.IndexOf(ARCHIVE_ITEM_SEPARATOR, ndx + 1);
            int ndx3 = stArchiveItemId.IndexOf(ARCHIVE_ITEM_SEPARATOR, ndx2 + 1);
            // The type needs a fourth separator, which exists only because ".zip" trails it in the
            // item id.
            int ndx4 = stArchiveItemId.IndexOf(ARCHIVE_ITEM_SEPARATOR, ndx3 + 1);
            if (ndx3 >= 0 && ndx4 >= 0)
            {
                return stArchiveItemId.Substring(ndx3 + ARCHIVE_ITEM_SEPARATOR.Length, ndx4 - ndx3 - ARCHIVE_ITEM_SEPARATOR.Length);
            }
            // Null here makes Int32.TryParse fail, so callers fall back to -1, which matches any
            // type.
            return null;
        }



        /// <summary>
        /// Escape the value of string according to IETF RFC 2396: Uniform Resource Identifiers (URI): Generic Syntax.
        /// </summary>
        /// <param name="stName">Name to be escaped.</param>
        /// <returns>Escaped value for stName.</returns>
        private static string EscapeString(string stName)
        {
            Char[] pch = new Char[1];
            LStringBuilder ret = new LStringBuilder(stName.Length * 2);
            foreach (Char ch in stName)
            {
                // Letters, digits and "_-. " are kept; every other character becomes one "%XX" per
                // UTF-8 byte, for example 'ü' becomes "%C3%BC" and '/' becomes "%2F".
                if ('a' <= ch && ch <= 'z' || 'A' <= ch && ch <= 'Z' || '0' <= ch && ch <= '9' || "_-. ".IndexOf(ch) >= 0)
                    ret.Append(ch);
                else
                {
                    // escape character in uri
                    pch[0] = ch;
                    byte[] utf8Bytes = Encoding.UTF8.GetBytes(pch);
                    for (int i = 0; i < utf8Bytes.Length; i++)
                        ret.AppendFormat("%{0:X2}", utf8Bytes[i]);
                }
            }
            return ret.ToString();
        }



        /// <summary>
        /// Saves the device archive item with the specified archive item id into specified stream.
        /// </summary>
        /// <param name="nProjectHandle">The n project handle.</param>
        /// <param name="stArchiveItemId">The st archive item id.</param>
        /// <param name="stream">The stream.</param>
        public void SaveArchiveItem(int nProjectHandle, string stArchiveItemId, Stream stream)
        {
            //first check if device is in the device repository, if not, no need to archive it
            IDeviceRepository repo = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            if (repo == null)
                return;
            IDeviceCollection devices = repo.GetAllDevices();

            //extract the device name from the archive item id
            string deviceName = GetDeviceNameFromItemId(stArchiveItemId);

            int deviceType;
            if (!Int32.TryParse(GetDeviceTypeFromItemId(stArchiveItemId), out deviceType))
                deviceType = -1;

            string deviceId = GetDeviceIDFromItemId(stArchiveItemId);
            string deviceVersion = GetDeviceVersionFromItemId(stArchiveItemId);

            string stDevicePath = String.Empty;
            foreach (IDeviceDescription devDscr in devices)
            {
                if (devDscr.DeviceInfo.Name == deviceName)
                {
                    // -1 means the type could not be read from the item id and acts as a wildcard.
                    if (deviceType == -1 || devDscr.DeviceIdentification.Type == deviceType)
                    {
                        //found one matching the device id and version, extract physical device path to the object
                        if (devDscr.DeviceIdentification.Id == deviceId && devDscr.DeviceIdentification.Version == deviceVersion)
                        {
                            // The first description matching name, type, id and version decides
                            // the folder that is archived.
                            stDevicePath = GetDevicePath(devDscr.DeviceIdentification);
                            break;
                        }
                    }
                }
            }


            string stTempArchive = String.Empty;

            // When no description matches, nothing is written to the stream.
            if (stDevicePath != String.Empty)
            {
                //first we get the files of the device into single archive phisically - we need a temp zippfile for that
                string[] stFilesPath = Directory.GetFiles(stDevicePath, "*.*");
                string[] stFiles = new string[stFilesPath.Length];
                for (int i = 0; i < stFilesPath.Length; i++)
                    stFiles[i] = Path.GetFileName(stFilesPath[i]);

                //create a temporary archive
                stTempArchive = Path.GetTempFileName();
                try
                {
                    // A failure while packing does not stop the copy below; the stream then gets
                    // whatever the temp file holds, which can be zero bytes.
                    ZipHelper.Pack(stTempArchive, stFilesPath, stFiles);
                }
                catch //file corrupted?
                {}
                //so far so good, now we write the temp archive to the stream
                FileStream fs = null;

                try
                {
                    fs = File.OpenRead(stTempArchive);

                    int nBytesRead;
                    // s_buffer is static and shared by every read loop in this class, so these
                    // methods must not run at the same time.
                    while ((nBytesRead = fs.Read(s_buffer, 0, s_buffer.Length)) > 0)
                    {
                        stream.Write(s_buffer, 0, nBytesRead);
                    }
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }
            }

            //delete temp archive

            if (stTempArchive != null)
            {
                // Deletion is checked and repeated up to MAX_COUNT_CLEANUP_RETRIES times with
                // MIN_TIME_WAIT_FOR_RETRY_MS between tries, so at most 10 × 250 ms = 2.5 s of
                // waiting.
                for (int i = 0; i < MAX_COUNT_CLEANUP_RETRIES; ++i)
                {
                    if (File.Exists(stTempArchive))
                        File.Delete(stTempArchive);
                    // check if it was really cleaned up..
                    if (!File.Exists(stTempArchive))
                        break;
                    System.Threading.Thread.Sleep(MIN_TIME_WAIT_FOR_RETRY_MS);
                }
            }
        }

        /// <summary>
        /// Get the device location (path) in a repository source
        /// </summary>
        /// <param name="source">source where to look for the device</param>
        /// <param name="devId">the device identification</param>
        /// <returns>device location (Path) or String.Empty if the device repository is not available</returns>
        private string GetDevicePath(IRepositorySource source, IDeviceIdentification devId)
        {
            IDeviceRepository repo = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            if (repo == null)
                return String.Empty;

            // LocalPath turns the source's file URL into a file system path.
            Uri url = new Uri(source.LocationUrl);
            string stDevicePath = url.LocalPath;
            string escapedId = EscapeString(devId.Id);
            string escapedVer = EscapeString(devId.Version);
            // Folder layout read here: <source folder>\<type>\<escaped id>\<escaped version>\. For
            // example type 4096, id "A/B", version "1.0" gives "...\4096\A%2FB\1.0\".
            stDevicePath = Path.Combine(stDevicePath, devId.Type.ToString() + "\\" + escapedId + "\\" + escapedVer + "\\");
            return stDevicePath;
        }

        /// <summary>
        /// Get the device location (path) in all device repository sources
        /// </summary>
        /// <param name="devId">the device identification</param>
        /// <returns>device location (Path) or String.Empty if the device repository is not available</returns>
        private string GetDevicePath(IDeviceIdentification devId)
        {
            IDeviceRepository repo = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            if (repo == null)
                return String.Empty;

            IRepositorySource src;
            // GetDevice reports through src the repository source that holds the device; that
            // source decides the base folder.
            DeviceDescriptionBase desc = (DeviceDescriptionBase)repo.GetDevice(devId, out src);
            Uri url = new Uri(src.LocationUrl);
            string stDevicePath = url.LocalPath;
            string escapedId = EscapeString(devId.Id);
            string escapedVer = EscapeString(devId.Version);
            stDevicePath = Path.Combine(stDevicePath, devId.Type.ToString() + "\\" + escapedId + "\\" + escapedVer + "\\");
            return stDevicePath;
        }


        /// <summary>
        /// Gets the the CRC checksum of a file
        /// </summary>
        /// <param name="stPath">The path.</param>
        /// <returns></returns>
        static long GetFileChecksum(string stPath)
        {
            // CRC32 over the whole file, compared with the CRC computed while extracting the
            // archived copy.
            Crc32 crc = new Crc32();
            using (Stream stream = File.OpenRead(stPath))
            {
                int nSize;
                while ((nSize= stream.Read(s_buffer, 0, s_buffer.Length)) > 0)
                {
                   crc.Update(s_buffer,0,nSize);
                }
            }
            return crc.Value;
        }
        
        /// <summary>
        /// Extracts the device archive item from archive stream into file system
        /// </summary>
        /// <param name="stProjectFilePath">The project file path.</param>
        /// <param name="stArchiveItemId">The st archive item id.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="notifyHandler">The notify handler.</param>
        public bool ExtractArchiveItem(string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            // Null repository paths mean the default repository is used.
            return ExtractArchiveItem(stProjectFilePath, null,null,stArchiveItemId,stream,notifyHandler);
        }

        /// <summary>
        /// Extracts the device archive item from archive stream into file system
        /// </summary>
        /// <param name="stProjectFilePath">The project file path.</param>
        /// <param name="stDeviceRepositoryPath">Name or location of the device repository to import into. The default repository is used if it is NULL or not found.</param>
        /// <param name="stLibraryRepositoryPath">The library repository path.</param>
        /// <param name="stArchiveItemId">The st archive item id.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="notifyHandler">The notify handler.</param>
        public bool ExtractArchiveItem(string stProjectFilePath, string stDeviceRepositoryPath, string stLibraryRepositoryPath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            int deviceType;
            if (!Int32.TryParse(GetDeviceTypeFromItemId(stArchiveItemId), out deviceType))
                deviceType = -1;

            //extract the device name from the archive item id
            string deviceName = GetDeviceNameFromItemId(stArchiveItemId);
            string stDeviceID = GetDeviceIDFromItemId(stArchiveItemId);
            string stDeviceVersion = GetDeviceVersionFromItemId(stArchiveItemId);

            DeviceRepository repo = (DeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            if (repo == null)
                return false;

            //find the device repository matching the given name or location
            IRepositorySource source = FindDeviceRepository(stDeviceRepositoryPath);

            IDeviceCollection devices;
                
            // Without a matching source, devices from all repositories are searched, and
            // GetDevicePath resolves the folder through the repository.
            if (source != null)
                devices = repo.GetAllDevices(source);            
            else
                devices = repo.GetAllDevices();

            //get device desscription
            bool isNewDevice = false;
            IDeviceDescription desc = null;
            foreach (IDeviceDescription devDscr in devices)                
            {
                if (devDscr.DeviceInfo.Name == deviceName && devDscr.DeviceIdentification.Id == stDeviceID && devDscr.DeviceIdentification.Version == stDeviceVersion)
                {
                    if (devDscr.DeviceIdentification.Type == deviceType || deviceType==-1)
                    {
                        desc = devDscr;
                        string[] counter;
                        // The same device name with the same id and version was already handled in
                        // this run, so the item is done.
                        if (_htInserted.TryGetValue(deviceName, out counter) && counter[0] == stDeviceID && counter[1] == stDeviceVersion)
                            return true;
                        // Set when a matching description already exists in the repository; only
                        // then is the archived copy compared and a prompt possible.
                        isNewDevice = true;
                        break;
                    }
                }
            }
            // Keyed by device name only, so the first id and version seen for a name is the one
            // remembered.
            if (!_htInserted.ContainsKey(deviceName))
                _htInserted.Add(deviceName, new string[] { stDeviceID, stDeviceVersion });

            string stTempZipFile = null;
            string stTempDir = null;
            FileStream tempStream = null;
            try
            {
                // The temp zip is named after the escaped device name in the shared temp folder,
                // so items with the same device name use the same file.
                stTempZipFile = Path.Combine(Path.GetTempPath(), EscapeDeviceName(deviceName) + ".zip");
                tempStream = File.Create(stTempZipFile);
                int nSize;
                while ((nSize = stream.Read(s_buffer, 0, s_buffer.Length)) > 0)
                {
                    tempStream.Write(s_buffer, 0, nSize);
                }
                tempStream.Close();
                tempStream = null;
            }

            catch
            {
                if (tempStream != null)
                    tempStream.Close();
                throw;
            }
            
            //unzip it into a temp file
            tempStream = File.Open(stTempZipFile, FileMode.Open);
            // An empty archive entry, for example one saved when packing failed, skips the import
            // and the method returns true.
            if (tempStream != null && tempStream.Length > 0)
            {
                try
                {
                   ZipFile zip = new ZipFile(tempStream);
                   stTempDir = Path.GetTempPath();
                   // A new GUID folder per call keeps extractions from mixing files in the shared
                   // temp folder.
                   stTempDir = Path.Combine(stTempDir, Guid.NewGuid().ToString());
                   FileSystemHelper.CreateDirectoryIfNotExisting(stTempDir);

                   //unzip the zip entries
                    string stDevice = string.Empty;
                    string stExistingDevice = string.Empty;
                    bool bIdentical = true;
                    // With no matching description there is nothing to compare against, so the
                    // device is imported without a prompt.
                    if (desc != null)
                    {
                        if (source != null)
                            stExistingDevice = GetDevicePath(source, desc.DeviceIdentification);
                        else
                            stExistingDevice = GetDevicePath(desc.DeviceIdentification);
                    }
                    else
                        bIdentical = false;

                    foreach (ZipEntry ent in zip)
                    {
                        string stZipedFile = stTempDir + "\\" + ent.Name;
                        // Entries whose names resolve outside the temporary folder, such as
                        // "..\x", are skipped, so nothing is written outside stTempDir.
                        if (!IsPathInsideDirectory(stTempDir, stZipedFile))
                            continue;
                        Stream s = zip.GetInputStream(ent);
                        FileStream oneFileStream = null;
                       
                        // The CRC is computed while writing, so each extracted file is read only
                        // once before it is compared.
                        Crc32 chksum = new Crc32();
                        try
                        {
                        oneFileStream = File.Create(stZipedFile);
                        if (oneFileStream != null)
                        {
                            int Size;
                            while ((Size = s.Read(s_buffer, 0, s_buffer.Length)) > 0)
                            {
                                oneFileStream.Write(s_buffer, 0, Size);
                                chksum.Update(s_buffer, 0, Size);
                            }
                            oneFileStream.Close();
                        }
                        }
                        finally
                        {
                            if (oneFileStream != null)
                                oneFileStream.Close();
                            s.Close();
                        }

                        //now we check if the item already exist in filesystem or it has to be added
                        //we do nothing if files are identical.
                        if (!String.IsNullOrEmpty(stExistingDevice))
                        {
                            // Each archived file is compared with the file of the same name in the
                            // existing device folder. Any missing or different file makes the
                            // device count as changed; extra files present only in the existing
                            // folder are not checked.
                            string dstPath = Path.Combine(stExistingDevice,ent.Name);
                            if (File.Exists(dstPath))
                            {
                                //verify the file integrity
                                long existingChecksum = GetFileChecksum(dstPath);
                                if (existingChecksum != chksum.Value)
                                    bIdentical = false;                                    
                            }
                            else
                                bIdentical = false; //not identical or not exist
                        }
                        
                        // Only device.xml is passed to the import; the other extracted files serve
                        // the comparison.
                        if (ent.Name == "device.xml")
                            stDevice = stZipedFile;
                    }

                    // The device exists and every archived file matches it, so nothing is
                    // imported.
                    if (isNewDevice && bIdentical)
                        return true;

                   // if the device already exists and differs -> dialog
                    if (isNewDevice && bIdentical == false)
                    {
                        // Without a handler the answer defaults to YesToAll.
                        PromptOverwriteResult prompt = PromptOverwriteResult.YesToAll;
                        if (notifyHandler != null)
                            prompt = notifyHandler.PromptOverwrite(deviceName, null);

                        // Yes and YesToAll fall through to the import below. No returns false,
                        // while any other answer returns true without importing.
                        switch (prompt)
                        {
                            case PromptOverwriteResult.Yes:
                                break;
                            case PromptOverwriteResult.YesToAll:
                                break;
                            case PromptOverwriteResult.No:
                                return false;
                            default:
                                return true;
                        }
                    }


                   if (stDevice != string.Empty)
                   {
                       try
                       {
                           // The device cache is not saved per item; FinishArchiveItems saves it
                           // once after all items are extracted.
                           repo.ImportDeviceNoSaveDeviceCache(stDevice, source);
                       }
                       catch(Exception e)
                       {
                           // Import errors are reported to the handler and do not change the
                           // return value.
                           if (notifyHandler != null)
                               notifyHandler.PromptError(stDevice, e.ToString());
                       }
                   }

                    zip.Close();
                }
                finally //close the temp file
                {
                    // This finally block also runs for the early returns above (identical device,
                    // prompt answers), so the temp folder and temp zip are removed on every path
                    // past the unzip.
                    if (stTempDir != null)
                    {
                        for (int i = 0; i < MAX_COUNT_CLEANUP_RETRIES; ++i)
                        {
                            if (Directory.Exists(stTempDir))
                                Directory.Delete(stTempDir, true);
                            // check if it was really cleaned up..
                            if (!Directory.Exists(stTempDir))
                                break;
                            System.Threading.Thread.Sleep(MIN_TIME_WAIT_FOR_RETRY_MS);
                        }
                    }

                    // The temp zip stream is closed before its file is deleted; deleting a file
                    // that is still open would fail.
                    if (tempStream != null)
                        tempStream.Close();

                    if (stTempZipFile != null)
                    {
                        for (int i = 0; i < MAX_COUNT_CLEANUP_RETRIES; ++i)
                        {
                            if (File.Exists(stTempZipFile))
                                File.Delete(stTempZipFile);
                            // check if it was really cleaned up..
                            if (!File.Exists(stTempZipFile))
                                break;
                            System.Threading.Thread.Sleep(MIN_TIME_WAIT_FOR_RETRY_MS);
                        }
                    }
                }
            }
            else if (tempStream != null)
            {
                tempStream.Close();
                File.Delete(stTempZipFile);
            }

            return true;
        }
        #endregion


        #region private helpers
        private static IDeviceRepository DeviceRepository
        {
            get { return (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName); }
        }


        /// <summary>
        /// Finds the device repository.
        /// </summary>
        private static IRepositorySource FindDeviceRepository(string stRootPathOrName)
        {
            // A source is matched by name first, then by location URL, both case-insensitive. A
            // null or unknown name yields null, and callers then use all repositories.
            foreach (IRepositorySource source in DeviceRepository.Sources)
            {
                if (stRootPathOrName != null && String.Compare(source.RepositoryName, stRootPathOrName, StringComparison.OrdinalIgnoreCase) == 0)
                    return source;//we got the repository by name
                if (stRootPathOrName != null && String.Compare(source.LocationUrl, stRootPathOrName, StringComparison.OrdinalIgnoreCase) == 0)
                    return source;//we got the repository by location
            }
            return null;
        }

        private static bool IsPathInsideDirectory(string stBaseDir, string stPath)
        {
            string stBase = Path.GetFullPath(stBaseDir);
            // The trailing separator stops "C:\tmp\abc" from also accepting "C:\tmp\abcd\x".
            if (!stBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                stBase += Path.DirectorySeparatorChar;
            return Path.GetFullPath(stPath).StartsWith(stBase, StringComparison.OrdinalIgnoreCase);
        }

        private static string EscapeDeviceName(string stName)
        {
            System.Diagnostics.Debug.Assert(stName != null);
            // Each character that is invalid in a file name is replaced by its URI escape, so '<'
            // becomes "%3C"; a character that EscapeDataString leaves unchanged is removed.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                string stChar = new string(c, 1);
                string stEsc = System.Uri.EscapeDataString(stChar);
                if (stChar == stEsc)
                    stEsc = string.Empty;
                stName = stName.Replace(stChar, stEsc);
            }
            return stName;
        }

        #endregion

        #region private data
        /// <summary>
        /// Must equal the separator written by the format string in GetArchiveItemIds.
        /// </summary>
        private const string ARCHIVE_ITEM_SEPARATOR = "     ";
        private const int MAX_COUNT_CLEANUP_RETRIES = 10;
        private const int MIN_TIME_WAIT_FOR_RETRY_MS = 250;
        /// <summary>
        /// 64 KiB buffer reused by all stream copies in this class.
        /// </summary>
        static private readonly byte[] s_buffer = new byte[64 * 1024];
        /// <summary>
        /// Static, shared by all instances: device name to {id, version} handled in the current
        /// extraction run.
        /// </summary>
        private static LDictionary<string, string[]> _htInserted = new LDictionary<string, string[]>();
        #endregion
    }
}
