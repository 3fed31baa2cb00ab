/*
 * Caches parsed GSD files by repository file reference, so devices that name the same reference
 * under FILEKEY_COMMON_DP in DeviceInfo.AdditionalFiles share one GsdFile. UpdateGsdReferences
 * fills the cache in advance, and GetGsdReference only reads it. GetGsd loads the file when it is
 * not yet cached. LoadGsdFile opens the stream, runs GsdFile.Import and closes the stream again. A
 * failed load is reported through the message service and stored as null.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using System.IO;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	class GsdFileBuffer
	{
		/// <summary>
		/// Keys use the dictionary's default comparer. A null value marks a file that failed to
		/// load, and ContainsKey still returns true for it, so that file is not loaded again until
		/// Clear empties the cache.
		/// </summary>
		private Dictionary<IRepositoryFileReference, GsdFile> gsdFiles = new Dictionary<IRepositoryFileReference, GsdFile>();

		internal void Clear()
		{
			gsdFiles.Clear();
		}

		internal void UpdateGsdReferences(List<IDeviceObject> devices)
		{
			IRepositoryFileReference fref;
			GsdFile gsd;
			foreach (IDeviceObject dev in devices)
			{
				fref = GetFileRef(dev);
				if (fref != null)
				{
					if (!gsdFiles.ContainsKey(fref))
					{
						// at the moment we always load all gsd files
						gsd = LoadGsdFile(dev);
						// (replace) reference to recent loaded file
						// (Attention: GetGsdReference should return a null if gsd file couldn't be loaded)
						gsdFiles[fref] = gsd;
					}
				}
			}
		}

		internal GsdFile GetGsdReference(IDeviceObject device)
		{
			// Never loads anything. A device whose file has not been cached by UpdateGsdReferences
			// or GetGsd gets null, just like a device whose file failed to load.
			IRepositoryFileReference fref = GetFileRef(device);
			if (fref != null && gsdFiles.ContainsKey(fref))
			{
				return gsdFiles[fref];
			}
			return null;
		}
		internal GsdFile GetGsd(IDeviceObject device)
		{
			IRepositoryFileReference fref = GetFileRef(device);
			if (fref != null)
			{
				return GetGsd(fref);
			}
			return null;
		}
		internal GsdFile GetGsd(IRepositoryFileReference fileRef)
		{
			if (!gsdFiles.ContainsKey(fileRef))
			{
				GsdFile gsd = LoadGsdFile(fileRef);
				gsdFiles[fileRef] = gsd;
			}
			// After the store above, the key is present, so this returns either the cached file or
			// the freshly loaded one, and that result can be null.
			if (gsdFiles.ContainsKey(fileRef))
				return gsdFiles[fileRef];

			return null;
		}

		internal IRepositoryFileReference GetFileRef(IDeviceObject device)
		{
			// Returns null only when AdditionalFiles is null. Otherwise it returns whatever that
			// collection yields for FILEKEY_COMMON_DP.
			if (device.DeviceInfo.AdditionalFiles != null)
			{
				IRepositoryFileReference fref = device.DeviceInfo.AdditionalFiles[GsdDeviceDescriptionConverter.FILEKEY_COMMON_DP];
				return fref;
			}
			return null;
		}

		internal GsdFile LoadGsdFile(IDeviceObject device)
		{
			IRepositoryFileReference fref = GetFileRef(device);
			if (fref != null)
			{
				return LoadGsdFile(fref);
			}
			return null;
		}

		internal GsdFile LoadGsdFile(IRepositoryFileReference fileref)
		{
            if (fileref != null)
            {
                ErrorLog errLog = new ErrorLog();
                Stream stream = null;
                try
                {
                    stream = fileref.OpenFileStream();
                    // Falls back to the IRepositoryFileReference2 name, or to null when the
                    // reference does not implement that interface.
                    string fullname = fileref is IRepositoryFileReference2 ? ((IRepositoryFileReference2)fileref).Name : null;
                    if (stream is FileStream)
                    {
                        // use full path and filename of GSD file
                        fullname = (stream as FileStream).Name;
                    }
                    GsdFile gsdF = new GsdFile(stream, fullname, errLog);
                    gsdF.Import();
                    return gsdF;
                }
                catch (System.Exception e)
                {
                    // Any exception from opening or importing is shown as an information message
                    // and the method ends by returning null. The finally block still closes the
                    // stream.
                    SystemInstances.Engine.MessageService.Information(e.Message);
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }
            return null;
		}
	}
}
