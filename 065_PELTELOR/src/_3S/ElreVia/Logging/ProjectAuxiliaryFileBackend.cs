using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Logging
{
	/// <summary>
	/// This backend can store its data in auxiliary files of the current primary project. 
	/// The name of the files is 3S_Logging_#_Category, where # is the index number. File 
	/// with index 0 has a special function: It holds an index for all the other files (if existing).
	/// </summary>
	/// <remarks>
	/// Index files stores the number of excisting entries and the timestamp of the first log 
	/// of it. Each file can hold up to 1.000 log entries.
	/// <para>The content of the written files are generated depending on the actual implementation of
	/// <see cref="IFileFormatBackend"/> that is stored in member _backend of the instance.</para>
	/// </remarks>
	[TypeGuid("{E0B49505-F518-4663-B084-7AC1D68AF268}")]
	public class ProjectAuxiliaryFileBackend: ILogBackend, ILogBackendProjectOnly
	{
		#region private members
		/// <summary>
		/// A batch is never split, so a batch larger than this still lands in a single file.
		/// </summary>
		private const int LOGFILEENTRIES_COUNT = 1000;

		private IFileFormatBackend _backend = new BinaryFileFormatBackend();
		private ILogCategory _category;
		private LogIndexFileContent _index = null;
		#endregion

		#region public members
		/// <summary>
		/// Counts the entries in the old single file plus the counts recorded in the index. The
		/// index is loaded on first use and then cached.
		/// </summary>
		public int EntriesCount
		{
			get
			{
				if (Core.SystemInstances.Engine.Projects.PrimaryProject == null)
				{
					throw new InvalidOperationException("No primary project");
				}
				if (_category == null)
				{
					throw new InvalidOperationException("No category assigned");
				}

				int count = 0;
				int iProjHandle = Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;

				// check old format
				if (OldAuxiliaryFileExists())
				{
					count += _backend.ReadEntriesCount(iProjHandle, GetAuxiliaryFileNameOld(_category));
				}

				if (_index == null)
				{
					ReadIndexFile();
				}
				if (_index != null)
				{
					for (int i = 0; i < _index.EntryCount; i++)
					{
						count += _index[i].EntriesCount;
					}
				}
				return count;
			}
		}
		
		public void Save(ILogEntry[] entries)
		{
			if (entries == null)
				throw new ArgumentNullException("entries");
			if (Core.SystemInstances.Engine.Projects.PrimaryProject == null)
			{
				throw new InvalidOperationException("No primary project");
			}
			if (entries.Length == 0)
			{
				return;
			}

			int iProjHandle = Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;

			// Creates an empty index when the project has none, so the first Save starts file
			// number 1.
			AssureIndexAvailable();
			
			bool bNewFile;
			// The whole batch goes to the last file unless it would exceed 1000 entries. Example:
			// if the last file holds 990, saving 20 starts a new file, while saving 10 fills it to
			// 1000.
			int iFileIndex = DeriveFileIndexForAppending(entries.Length, out bNewFile);
			string stFileName = GetAuxiliaryFileName(iFileIndex);

			MemoryStream seekableAndReadableStream;
			// The data file is written before the index, so the index only counts entries that are
			// already stored.
			_backend.AppendEntries(entries, iProjHandle, stFileName, out seekableAndReadableStream);
			PutAuxiliaryFile(iProjHandle, stFileName, seekableAndReadableStream);

			// the index file
			seekableAndReadableStream = new MemoryStream(200);
			if (bNewFile)
			{
				// The first entry's timestamp becomes the new file's first-entry time.
				_index.AppendNewFile(entries.Length, entries[0].TimeStamp, seekableAndReadableStream);
			}
			else
			{
				_index.IncreaseLastFilesEntries(entries.Length, seekableAndReadableStream);
			}
			PutAuxiliaryFile(iProjHandle, GetAuxiliaryIndexFileName(_category), seekableAndReadableStream);
		}

		/// <summary>
		/// Offsets count the old single-file entries first, then the files in index order. Each
		/// call returns entries only from the one container holding iOffset, so a page can be
		/// shorter than iMaxNumOfEntries. Page on by the returned length until an empty result, as
		/// ClearBefore does.
		/// </summary>
		public void Read(int iMaxNumOfEntries, int iOffset, out ILogEntry[] readEntries)
		{
			if (Core.SystemInstances.Engine.Projects.PrimaryProject == null)
			{
				throw new InvalidOperationException("No primary project");
			}
			if (_category == null)
			{
				throw new InvalidOperationException("No category assigned");
			}

			List<ILogEntry> list = new List<ILogEntry>();


			int iProjHandle = Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
			int iCount = 0;

			// check old format
			if (OldAuxiliaryFileExists())
			{
				iCount = _backend.ReadEntriesCount(iProjHandle, GetAuxiliaryFileNameOld(_category));
				if (iOffset < iCount)
				{
					MemoryStream stream_tmp;
					ILogEntry[] oldEntries = _backend.ReadContent(iProjHandle, GetAuxiliaryFileNameOld(_category), 
						out stream_tmp);

					Debug.Assert(iCount == oldEntries.Length);
					int iUpper = Math.Min(iOffset + iMaxNumOfEntries, oldEntries.Length);
					for (int i = iOffset; i < iUpper; i++)
					{
						list.Add(oldEntries[i]);
					}
					iMaxNumOfEntries -= iUpper;
				}
			}

			if (iMaxNumOfEntries > 0)
			{
				// new version
				if (_index == null)
				{
					ReadIndexFile();
				}
				if (_index != null)
				{
					// This is the running start offset of file i, counted after the old file's
					// entries.
					int iIndexCount = iCount;
					for (int i = 0; i < _index.EntryCount && iMaxNumOfEntries > 0; i++)
					{
						if (iOffset >= iIndexCount && iOffset < iIndexCount + _index[i].EntriesCount)
						{
							MemoryStream stream_tmp;
							ILogEntry[] entries = _backend.ReadContent(iProjHandle, GetAuxiliaryFileName(i), 
								out stream_tmp);

							int iUpper = Math.Min(iOffset-iIndexCount + iMaxNumOfEntries, entries.Length);
							for (int j = iOffset - iIndexCount; j < iUpper; j++)
							{
								list.Add(entries[j]);
							}
							iMaxNumOfEntries -= iUpper;
						}
						iIndexCount += _index[i].EntriesCount;
					}
				}
			}

			readEntries = list.ToArray();
		}

		/// <summary>
		/// Removes all log entries in the current category
		/// </summary>
		public void Clear()
		{
			if (Core.SystemInstances.Engine.Projects.PrimaryProject == null)
			{
				throw new InvalidOperationException("No primary project");
			}
			int iProjHandle = Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
			
			// check old format
			if (OldAuxiliaryFileExists())
			{
				Core.SystemInstances.ObjectMgr.PutAuxiliaryFileEntry(iProjHandle, GetAuxiliaryFileNameOld(_category), null);
			}

			if (_index == null)
			{
				ReadIndexFile();
			}
			if (_index != null)
			{
				// delete all files that are stored in the index
				for (int i = 0; i < _index.EntryCount; i++)
				{
					string stFileName = GetAuxiliaryFileName(i);
					Core.SystemInstances.ObjectMgr.PutAuxiliaryFileEntry(iProjHandle, stFileName, null);
				}

				// delte index file
				Core.SystemInstances.ObjectMgr.PutAuxiliaryFileEntry(iProjHandle, GetAuxiliaryIndexFileName(_category), null);

				// Dropped so that the next Save builds a fresh index.
				_index = null;
			}
		}
		
		/// <summary>
		/// Loads every entry into memory, keeps those at or after time, and rewrites them as one
		/// batch. Entries from the old single file end up in the new format.
		/// </summary>
		public void ClearBefore(DateTime time)
		{
			if (Core.SystemInstances.Engine.Projects.PrimaryProject == null)
			{
				throw new InvalidOperationException("No primary project");
			}

			int iProjHandle = Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
			List<ILogEntry> list = new List<ILogEntry>();
			int index = 0;
			ILogEntry[] read;
			while (true)
			{
				Read(LOGFILEENTRIES_COUNT, index, out read);
				Debug.Assert(read != null);
				if (read.Length == 0)
					break;

				list.AddRange(read);
				index += read.Length;
			}
			// Entries stamped exactly at time are kept.
			list.RemoveAll(delegate(ILogEntry val) { return val.TimeStamp < time; });

			Clear();
			Save(list.ToArray());
		}

		public ILogCategory Category
		{
			get { return _category; }
			// The setter leaves any cached index in place. Reset drops it.
			set { _category = value; }
		}

		/// <summary>
		/// Forces the next access to reload the index from the project.
		/// </summary>
		public void Reset()
		{
			_index = null;
		}
		#endregion

		#region events
		private LogCategoryEventHandler _Invalidated;
		protected virtual void OnInvalidated(ILogCategory category)
		{
			if(_Invalidated != null)
				_Invalidated(category);
		}

		public event LogCategoryEventHandler Invalidated
		{
			add { _Invalidated += value; }
			remove { _Invalidated -= value; }
		}
		#endregion

		#region private methods
		/// <summary>
		/// Index position i maps to file number i+1, which keeps number 0 for the index file.
		/// </summary>
		private string GetAuxiliaryFileName(int iIndex)
		{
			if (_category == null)
			{
				throw new InvalidOperationException("No category set");
			}
			return GetAuxiliaryFileName(_category, iIndex+1);
		}

		/// <summary>
		/// Writing leaves the stream at its end, so it is rewound before it is handed over.
		/// </summary>
		private void PutAuxiliaryFile(int nProjectHandle, string stFileName, Stream seekableAndReadableStream)
		{
			seekableAndReadableStream.Position = 0;
			Core.SystemInstances.ObjectMgr.PutAuxiliaryFileEntry(nProjectHandle, stFileName, seekableAndReadableStream);
		}

		private static string GetAuxiliaryIndexFileName(ILogCategory category)
		{
			// The index file is number 0 of the current naming. The old single file uses the
			// 3S_Logging_0_ prefix instead.
			return String.Format("3S_Logging_1_0_{0}", GetAuxiliaryName(category));
		}

		private static string GetAuxiliaryFileName(ILogCategory category, int iIndex)
		{
			Debug.Assert(iIndex > 0);
			return String.Format("3S_Logging_1_{0}_{1}", iIndex, GetAuxiliaryName(category));
		}

		private static string GetAuxiliaryFileNameOld(ILogCategory category)
		{
			return String.Format("3S_Logging_0_{0}", GetAuxiliaryName(category));
		}

		private static string GetAuxiliaryName(ILogCategory category)
		{
			Debug.Assert(category != null);
			// The "N" format gives 32 hex digits without hyphens. The escaped subcategory key
			// keeps subcategories of one category in separate files.
			string result = Utilities.GetCategoryGuid(category).ToString("N");
			if (category.SubCategory != null)
				result += PELTELOR.ElreVia.Utilities.EscapeHelper.EscapePathChars(category.SubCategory.ComparisonKey);
			return result;
		}

		/// <summary>
		/// Returns whether for the current category of the instance the previous auxiliary file format exists&mdash;or whether
		/// the current one is applicable.
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// The older file format offered the possibility to hold all log entries in just one container to use. Now, the index file 
		/// creates file holding log entries with noticable less. Only old files are supported, i.e. when this method returns <c>true</c>,
		/// no new file is to be created.
		/// </remarks>
		private bool OldAuxiliaryFileExists()
		{
			IProject project = Core.SystemInstances.Engine.Projects.PrimaryProject;
			if (project == null)
			{
				throw new InvalidOperationException("Primary Project must exist");
			}

			string stOldFormatFilename = GetAuxiliaryFileNameOld(_category);
			return Core.SystemInstances.ObjectMgr.ExistsAuxiliaryFileEntry(project.Handle, stOldFormatFilename);
		}
		
		private void ReadIndexFile()
		{
			IProject project = Core.SystemInstances.Engine.Projects.PrimaryProject;
			if (project == null)
			{
				throw new InvalidOperationException("Primary Project must exist");
			}

			if (Core.SystemInstances.ObjectMgr.ExistsAuxiliaryFileEntry(
				project.Handle,
				GetAuxiliaryIndexFileName(_category)))
			{
				MemoryStream stream = new MemoryStream();
				Core.SystemInstances.ObjectMgr.GetAuxiliaryFileEntry(
					project.Handle,
					GetAuxiliaryIndexFileName(_category),
					stream);

				stream.Position = 0;
				// Load expects the stream rewound to its start.
				_index = LogIndexFileContent.Load(stream);
			}
		}
		
		private void AssureIndexAvailable()
		{
			if (_index == null)
			{
				ReadIndexFile();
			}
			if (_index == null)
			{
				_index = new LogIndexFileContent();
			}	
		}

		/// <summary>
		/// Returns the index position, not the file number.
		/// </summary>
		private int DeriveFileIndexForAppending(int iEntriesCount, out bool bNewFile)
		{
			Debug.Assert(_index != null);

			bNewFile = false;
			int iFileIndex;
			if (_index.EntryCount == 0)
			{
				iFileIndex = 0;
				bNewFile = true;
			}
			else
			{
				iFileIndex = _index.EntryCount - 1;
				if (_index[iFileIndex].EntriesCount + iEntriesCount > LOGFILEENTRIES_COUNT)
				{
					bNewFile = true;
					iFileIndex++;
				}
			}

			return iFileIndex;
		}
		#endregion

		#region private types
		private class TimeRelativeDelegateHelper
		{
			private DateTime _dt;
			public TimeRelativeDelegateHelper(DateTime time)
			{
				_dt = time;
			}

			public bool Before(DateTime dt)
			{
				return dt < _dt;
			}
			public bool After(DateTime dt)
			{
				return dt > _dt;
			}
		}
		#endregion
	}
}
