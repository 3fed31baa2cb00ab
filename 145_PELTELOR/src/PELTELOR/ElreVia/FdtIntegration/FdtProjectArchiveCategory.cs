/*
 * Archives the FDT bulk data of each top-level device as a zip, keyed by ids of the form
 * "device.projectid.zip". GetArchiveItemIds builds these ids from the device objects that have an
 * entry in the FDT frame project list. SaveArchiveItem zips the bulk data folder named by the id's
 * middle part into a temp file and copies it into the archive stream. ExtractArchiveItem does the
 * reverse: it copies the stream to a temp zip and unzips it into that folder, asking the notify
 * handler first if the folder already exists. Display name, save and extract all read ids by
 * splitting on '.', and they only act when the split gives exactly three parts.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.Compression;

using OEMFDTContainer.Runtime;

namespace PELTELOR.ElreVia.FdtIntegration
{
    [TypeGuid ("{1B515979-B1F3-4fd2-AECB-4A48C67DEA6F}")]
    public class FdtProjectArchiveCategory : IProjectArchiveCategory
    {
        public FdtProjectArchiveCategory ()
        {
            // The integration object is fetched once here, and GetArchiveItemIds reads its frame
            // project list on every call.
            fdt = FdtHelper.GetFdtIntegration ();
        }

        #region IProjectArchiveCategory Members

        public string Name
        {
            get
            {
                return Strings.FdtCategoryName;
            }
        }

        public string Description
        {
            get
            {
                return Strings.FdtCategoryDesc;
            }
        }

        public bool SelectByDefault
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Walks every object of the project and keeps only device objects with no parent, so each
        /// top-level device yields at most one id.
        /// </summary>
        public IEnumerable<string> GetArchiveItemIds (int nProjectHandle)
        {
            List<string> archiveItemIds = new List<string>();

            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects (nProjectHandle))
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub (nProjectHandle, guid);

                if (typeof (IDeviceObject).IsAssignableFrom (stub.ObjectType) &&
                    stub.ParentObjectGuid == Guid.Empty)
                {
                    OEMFDTContainer.Runtime.IFrameProject frameProject;
                    // Devices with no entry in the frame project list are skipped, so they produce
                    // no archive item.
                    if (fdt.FrameProjectList.TryGetValue (guid, out frameProject))
                    {
                        Guid frameProjGuid = new Guid (frameProject.ProjectID);
                        IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead (nProjectHandle, guid);
                        IDeviceObject device = mo.Object as IDeviceObject;
                        if (device != null)
                        {
                            // For a device named "Pump", the id is "Pump.", then the string form
                            // of ProjectID, then ".zip". SaveArchiveItem and ExtractArchiveItem
                            // later take that middle part as the bulk data folder name.
                            string id = string.Format ("{0}.{1}.zip", device.MetaObject.Name, frameProject.ProjectID.ToString ());
                            archiveItemIds.Add (id);
                        }
                    }
                }
            }

            return archiveItemIds;
        }

        /// <summary>
        /// Returns the device-name part of a three-part id. Any other part count gives an empty
        /// string.
        /// </summary>
        public string GetArchiveItemDisplayName (string stArchiveItemId)
        {
            //split it to get the device name out of it.
            string [] parts = stArchiveItemId.Split ('.');
            if (parts.Length == 3)
                return parts[0];
            return string.Empty;
        }

        /// <summary>
        /// Writes nothing to the stream unless the id splits into exactly three parts.
        /// </summary>
        public void SaveArchiveItem (int nProjectHandle, string stArchiveItemId, Stream stream)
        {
            //Extract the GUID of the FrameProject from the archive item id
            string[] asParts = stArchiveItemId.Split ('.');

            if (asParts.Length == 3)
            {
                string stBulkDataPath = GetBulkDataPath (asParts[1]);

                string stTemp=string.Empty;
                Stream zipStream = null;

                if (stBulkDataPath!=string.Empty)
                {
                    // The zip is built in a temp file because ZipUtil writes to a path and not to
                    // a stream. The temp file's contents are then copied into the archive stream.
                    stTemp = Path.GetTempFileName ();
                    
                    try
                    {
                        //Create the Zip File
                        ZipUtil.ZipDirectory (stBulkDataPath, stTemp, true);

                        zipStream = File.OpenRead (stTemp);
                        int count;
                        // Copies in chunks through the shared 64 KB buffer until Read returns 0.
                        while ((count = zipStream.Read (s_buffer, 0, s_buffer.Length)) > 0)
                            stream.Write (s_buffer, 0, count);
                    }
                    finally
                    {
                        if (zipStream != null)
                            zipStream.Close ();
                        // The read stream is closed before the delete so the file is not held
                        // open. The delete also runs when zipping or copying throws.
                        DeleteTempFile (stTemp);
                    }
                }
            }
        }

        /// <summary>
        /// Tries repeatedly to delete a file.
        /// </summary>
        /// <param name="stTemp">the file path.</param>
        private void DeleteTempFile(string stTemp)
        {
            // Makes up to 10 delete attempts 250 ms apart, which is about 2.5 s at most, and stops
            // as soon as the file is gone. A null path is skipped. Exceptions from File.Delete are
            // not caught here.
            if (stTemp != null)
            {
                // it may take some time until the FileStream is closed inside of ZipUtil
                for (int i = 0; i < 10; i++)
                {
                    if (File.Exists(stTemp))
                        File.Delete(stTemp);

                    if (!File.Exists(stTemp))
                        break;

                    System.Threading.Thread.Sleep(250);
                }
            }
        }

        private static string GetBulkDataPath (string stGuid)
        {
            // Maps a project id string to its folder under the FDT bulk data directory.
            return Path.Combine (FdtHelper.GetBulkDataDirectory (), stGuid);
        }

        public bool ExtractArchiveItem (string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            string[] asParts = stArchiveItemId.Split ('.');
            Guid parsedGuid;

            // Returns false without touching the stream if the id does not have three parts or its
            // middle part is not a GUID.
            if (asParts.Length == 3 && Guid.TryParse (asParts[1], out parsedGuid))
            {
                string stGuid = asParts[1];
                string stDeviceName = asParts[0];
                string stTarget = GetBulkDataPath (stGuid);
                // Starts as No, so with a null handler an existing folder is left untouched and
                // the default case returns true.
                PromptOverwriteResult answer = PromptOverwriteResult.No;
                
                if (Directory.Exists (stTarget))
                {
                    if (notifyHandler != null)
                        answer = notifyHandler.PromptOverwrite (string.Format (Strings.ConfirmOverwriteBulkData, stDeviceName), null);
                
                    switch (answer)
                    {
                        case PromptOverwriteResult.Cancel:
                            return false;
                        case PromptOverwriteResult.Yes:
                                // A trailing backslash is removed first so that "_Backup_" plus
                                // the current tick count extends the folder name itself. Without
                                // that, the suffix would create a subfolder.
                                string stTargetBackup = stTarget.EndsWith ("\\")? stTarget.Substring (0, stTarget.LastIndexOf ("\\")) : stTarget;
                                stTargetBackup = stTargetBackup + "_Backup_" + DateTime.Now.Ticks;

                                try
                                {
                                    // The old folder is moved aside before unzipping, and the
                                    // backup is deleted only after Extract succeeds. If deleting
                                    // the backup fails, that is only logged and true is still
                                    // returned.
                                    Directory.Move (stTarget, stTargetBackup);
                                    if (Extract (stream, stTarget, stArchiveItemId))
                                    {
                                        try
                                        {
                                            Directory.Delete (stTargetBackup, true);
                                        }
                                        catch (Exception e)
                                        {
                                            FdtHelper.LogFdtMessage (LogEventTypeEnum.ERROR, "source",
                                                string.Format (Strings.ErrorRemoveBulkDataBackup, stDeviceName) + " " + e.Message);
                                        }
                                        return true;
                                    }
                                    else
                                        return false;
                                }
                                catch (Exception e)
                                {
                                    // On a failed move or unzip the error is logged, the backup
                                    // folder stays and false is returned.
                                    FdtHelper.LogFdtMessage (LogEventTypeEnum.ERROR, "source",
                                        string.Format (Strings.ErrorRestoreBulkData, stDeviceName) + " " + e.Message);
                                    return false;
                                }
                        // A No answer keeps the existing bulk data and counts the item as handled.
                        default:
                            return true;
                    }
                }

                // If no folder exists yet, the zip is unpacked straight into the target.
                return Extract (stream, stTarget, stArchiveItemId);
            }

            return false;
        }

        /// <summary>
        /// Spools the stream to a temp file named after the archive item id, for example
        /// "Pump.&lt;projectid&gt;.zip" in the temp directory, and unzips it into stTarget. It
        /// returns true on success and lets unzip errors propagate to the caller.
        /// </summary>
        private bool Extract (Stream stream, string stTarget, string stArchiveItemId)
        {
            string stTemp = null;
            FileStream tmpFile = null;
            try
            {
                stTemp = Path.Combine (Path.GetTempPath (), Path.GetFileName (stArchiveItemId));
                tmpFile = File.Create (stTemp);
                int count;
                while ((count = stream.Read (s_buffer, 0, s_buffer.Length)) > 0)
                    tmpFile.Write (s_buffer, 0, count);
                tmpFile.Close ();
                // Clearing the reference keeps the finally block from closing the file a second
                // time after the normal close.
                tmpFile = null;
            }
            finally
            {
                if (tmpFile != null)
                    tmpFile.Close ();
            }

            try
            {
                ZipUtil.Unzip (stTemp, stTarget);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
				// Removes the temp zip whether unzipping succeeded or threw.
				DeleteTempFile(stTemp);
            }
        }

        /// <summary>
        /// Needs no work after all items are processed.
        /// </summary>
        public void FinishArchiveItems (string stProjectFilePath, string[] stArchiveItemIds)
        {
        }
        #endregion

        FdtIntegration fdt;
        /// <summary>
        /// Shared by every instance as the copy buffer for both SaveArchiveItem and Extract.
        /// </summary>
        static readonly byte[] s_buffer = new byte[64 * 1024];
    }
}
