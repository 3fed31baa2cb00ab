/*
 * Records installed packages in a SQLite database and in a folder of stored files. A second class
 * accepts the same calls and does nothing. EffectivePackageDatabase builds each SQL statement as
 * text, runs it on the inherited Connection, and disposes every result set it does not read.
 * Installing zips the package's base directory into file storage, stores localized strings and the
 * icon, inserts the main PACKAGE_INSTALLATIONS row and reads its key back; that key then fills the
 * origin, component, profile, directory and hide tables, and DeleteInstallation removes the same
 * rows and files. Reference counters and item checksums live in separate tables keyed by kind and
 * id, changed by reading then writing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

using PELTELOR.ElreVia.SQLite3;
using PELTELOR.ElreVia.Compression;

namespace PELTELOR.ElreVia.PackageManagement
{
	internal class EffectivePackageDatabase : AbstractPackageDatabase
	{
		/// <summary>
		/// One static buffer shared by every instance; AddFileStorageData uses its length as the
		/// chunk size when copying a stream into a stored file.
		/// </summary>
		static readonly byte[] BUFFER = new byte[1024768]; // 1 MB

		internal EffectivePackageDatabase(IEnvironment env)
			: base(env)
		{
		}

		/// <summary>
		/// Returns the key of the new PACKAGE_INSTALLATIONS row, which later calls such as
		/// AddTargetProfile, AddLog, AddLibraryInfo and DeleteInstallation take as stKey. The
		/// context's Package must be a Package and an IPackage3, and the context an
		/// IPackageInstallationContext4, or the casts throw InvalidCastException.
		/// </summary>
		internal override string AddInstallation(IPackageInstallationContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			// A null Connection is reported as a disposed database; checking here, before
			// AddPackageFile, means no zip is written for it.
			if (Connection == null)
			{
				throw new ObjectDisposedException("PackageDatabase");
			}

			// The stored objects are created before the main insert because the row holds
			// references to them: the zip file name, the string keys and the icon file name.
			string stBaseDir = ((Package)context.Package).BaseDirectory;
			string stPackageFile = AddPackageFile(stBaseDir);
			string stTimestamp = ToSql(context.Timestamp);
			string stPackageID = ToSql(context.Package.Id);
			string stPackageVersion = ToSql(context.Package.Version);
			string stPackageName = AddString(context.Package.Name);
			string stPackageVendor = AddString(context.Package.Vendor);
			string stPackageCopyright = AddString(context.Package.Copyright);
			string stPackageDescription = AddString(context.Package.Description);
			string stPackageIcon = AddIcon(context.Package.Icon);
			string stPackageRIV = ToSql(context.Package.RequiredInstallerVersion);
			string stSqlCommand = string.Format("INSERT INTO PACKAGE_INSTALLATIONS (package_file, timestamp, cached_id, cached_version, cached_name, cached_vendor, cached_copyright, cached_description, cached_icon, cached_required_installer_version) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}');", stPackageFile, stTimestamp, stPackageID, stPackageVersion, stPackageName, stPackageVendor, stPackageCopyright, stPackageDescription, stPackageIcon, stPackageRIV);
			Connection.ExecuteSql(stSqlCommand).Dispose();

			//determine the / a auto-increment key of the insert execution
			stSqlCommand = string.Format("SELECT key FROM PACKAGE_INSTALLATIONS WHERE cached_id='{0}' AND cached_version='{1}';", stPackageID, stPackageVersion);
			// The new row is found by its id and version, so this lookup relies on that pair
			// matching one installation row; whatever ExecuteSingleKeyQuery returns becomes the
			// key for every linked table below.
			string stPackageKey = ExecuteSingleKeyQuery(stSqlCommand);
			Debug.Assert(stPackageKey != null);

			//add package origin
			string stPackageURL = string.Empty;
			// A missing origin URL or SKU is stored as empty text rather than skipped, so every
			// installation gets exactly one PACKAGE_ORIGIN row.
			if (((IPackage3)context.Package).OriginURL != null)
			{
				stPackageURL = ((IPackage3)context.Package).OriginURL;
			}
			string stPackageSKUNumber = string.Empty;
			if (((IPackage3)context.Package).StoreInfo != null)
			{
				stPackageSKUNumber = ((IPackage3)context.Package).StoreInfo.SKUNumber;
				// For a store package, a ReminderDate whose year equals DateTime.MaxValue.Year
				// (9999) is replaced with the current time plus 14 days; any other date is kept.
				DateTime reminderDate = OptionHelper.ReminderDate;
				if (reminderDate.Year == DateTime.MaxValue.Year)
				{
					OptionHelper.ReminderDate = DateTime.Now.AddDays(14);
				}
			}
			stSqlCommand = string.Format("INSERT INTO PACKAGE_ORIGIN (key, url, sku_number) VALUES ('{0}', '{1}', '{2}');", stPackageKey, ToSql(stPackageURL), ToSql(stPackageSKUNumber ?? string.Empty));
			Connection.ExecuteSql(stSqlCommand).Dispose();

			//add package selected components
			var stComponents = context.GetSelectedComponents();
			// Each selected component id gets its own SELECTED_COMPONENTS row linked by the
			// installation key.
			foreach (int stComponent in stComponents)
			{
				string stCompID = ToSql(stComponent);
				stSqlCommand = string.Format("INSERT INTO SELECTED_COMPONENTS (selected_component_id, package_installation_key) VALUES ('{0}', '{1}');", stCompID, stPackageKey);
				Connection.ExecuteSql(stSqlCommand).Dispose();
			}

			//add target profile information
			var stProfiles = context.GetSelectedTargetProfiles();
			foreach (string stProfile in stProfiles)
			{
				AddTargetProfile(stPackageKey, stProfile);
			}

			//add target directories
			var aTargetDirDefinition = context.Package.GetTargetDirectoryDefinitions();
			// A definition whose directory the context returns as null is skipped, so only
			// resolved directories get a TARGET_DIRECTORIES row.
			if (aTargetDirDefinition != null)
			{
				foreach (ITargetDirectoryDefinition next in aTargetDirDefinition)
				{
					string stDir = context.GetTargetDirectory(next.Id);
					if (stDir == null)
					{
						continue;
					}

					stDir = ToSql(stDir);
					string stDirDefinitionID = ToSql(next.Id);
					stSqlCommand = string.Format("INSERT INTO TARGET_DIRECTORIES (target_directory_id, target_directory, package_installation_key) VALUES ('{0}', '{1}', '{2}');", stDirDefinitionID, stDir, stPackageKey);
					Connection.ExecuteSql(stSqlCommand).Dispose();
				}
			}

			// add hide flag
			bool bHideInUI = ((IPackageInstallationContext4)context).HideInUI;
			// The bool is formatted by string.Format, so the column receives the text "True" or
			// "False".
			stSqlCommand = string.Format("INSERT INTO PACKAGE_HIDE (package_installation_key, hide_in_ui) VALUES ('{0}', '{1}');", stPackageKey, bHideInUI);
			Connection.ExecuteSql(stSqlCommand).Dispose();

			return stPackageKey;
		}

		/// <summary>
		/// Adds a library name for a package unless the same key and name pair already exists; a
		/// null name is stored as empty text. count(*) yields one row, so the loop sets bRedundant
		/// once: a count of 2 gives true and the insert is skipped, a count of 0 lets it run.
		/// </summary>
		internal override void AddLibraryInfo(string stKey, string displayName)
		{
			displayName = ToSql(displayName ?? string.Empty);
			var sql = string.Format("SELECT count(*) FROM PACKAGE_LIBRARY WHERE package_key='{0}' and display_name='{1}';", stKey, displayName);
			bool bRedundant = false;
			using (ISQLiteResultSet rs = Connection.ExecuteSql(sql))
			{
				foreach (var row in rs)
				{
					var count = int.Parse(row.GetValue(0));
					bRedundant = count > 0;
				}
			}
			if (!bRedundant)
			{
				sql = string.Format("INSERT INTO PACKAGE_LIBRARY (package_key, display_name) VALUES ('{0}', '{1}');", stKey, displayName);
				Connection.ExecuteSql(sql).Dispose();
			}
		}

		/// <summary>
		/// Same check-then-insert as AddLibraryInfo, but the key, GUID and version together must be
		/// new; a null GUID or version becomes empty text before both the check and the insert.
		/// </summary>
		internal override void AddPluginInfo(string stKey, string guid, string version)
		{
			guid = ToSql(guid ?? string.Empty);
			version = ToSql(version ?? string.Empty);
			var sql = string.Format("SELECT count(*) FROM PACKAGE_PLUGIN WHERE package_key='{0}' and plugin_guid='{1}' and plugin_version='{2}';", stKey, guid, version);
			bool bRedundant = false;
			using (ISQLiteResultSet rs = Connection.ExecuteSql(sql))
			{
				foreach (var row in rs)
				{
					var count = int.Parse(row.GetValue(0));
					bRedundant = count > 0;
				}
			}
			if (!bRedundant)
			{
				sql = string.Format("INSERT INTO PACKAGE_PLUGIN (package_key, plugin_guid, plugin_version) VALUES ('{0}', '{1}', '{2}');", stKey, guid, version);
				Connection.ExecuteSql(sql).Dispose();
			}
		}

		/// <summary>
		/// Called once per profile by AddInstallation; there is no duplicate check, so adding the
		/// same profile twice makes two rows.
		/// </summary>
		internal override void AddTargetProfile(string stKey, string stProfile)
		{
			string sql = string.Format("INSERT INTO SELECTED_TARGET_PROFILES (selected_target_profile, package_installation_key) VALUES ('{0}', '{1}');", ToSql(stProfile), stKey);
			Connection.ExecuteSql(sql).Dispose();
		}

		/// <summary>
		/// Child rows go first. The PACKAGE_INSTALLATIONS row must be read before its own delete,
		/// because only it holds the zip file name, the cached string keys and the icon file name
		/// that are removed along with it.
		/// </summary>
		internal override void DeleteInstallation(string stKey)
		{
			if (stKey == null)
			{
				throw new ArgumentNullException("stKey");
			}

			if (Connection == null)
			{
				throw new ObjectDisposedException("PackageDatabase");
			}

			//Delete target directories
			string stSqlCommand = string.Format("DELETE FROM TARGET_DIRECTORIES WHERE package_installation_key='{0}';", stKey);
			Connection.ExecuteSql(stSqlCommand).Dispose();
			
			//Delete target profile
			stSqlCommand = string.Format("DELETE FROM SELECTED_TARGET_PROFILES WHERE package_installation_key='{0}';", stKey);
			Connection.ExecuteSql(stSqlCommand).Dispose();
			
			//Delete components
			stSqlCommand = string.Format("DELETE FROM SELECTED_COMPONENTS WHERE package_installation_key='{0}';", stKey);
			Connection.ExecuteSql(stSqlCommand).Dispose();
			
			//Delete all other dependend data
			stSqlCommand = string.Format("SELECT package_file, cached_name, cached_vendor, cached_copyright, cached_description, cached_icon FROM PACKAGE_INSTALLATIONS WHERE key='{0}';", stKey);
			using (ISQLiteResultSet rs = Connection.ExecuteSql(stSqlCommand))
			{
				// Only the first matching row is used; the break ends the loop once its files and
				// strings are removed.
				foreach (SQLiteResultRow row in rs)
				{
					string stPackageFile = row.GetValue(0);
					string stCachedName = row.GetValue(1);
					string stCachedVendor = row.GetValue(2);
					string stCachedCopyright = row.GetValue(3);
					string stCachedDescription = row.GetValue(4);
					string stCachedIcon = row.GetValue(5);

					DeleteFileStorageData(stPackageFile);
					DeleteString(stCachedName);
					DeleteString(stCachedVendor);
					DeleteString(stCachedCopyright);
					DeleteString(stCachedDescription);
					DeleteFileStorageData(stCachedIcon);
					break;
				}
			}
			
			// delete package origin
			stSqlCommand = string.Format("DELETE FROM PACKAGE_ORIGIN WHERE key='{0}';", stKey);
			Connection.ExecuteSql(stSqlCommand).Dispose();
			
			// delete package plugins
			stSqlCommand = string.Format("DELETE FROM PACKAGE_PLUGIN WHERE package_key='{0}';", stKey);
			Connection.ExecuteSql(stSqlCommand).Dispose();
			
			// delete package libraries
			stSqlCommand = string.Format("DELETE FROM PACKAGE_LIBRARY WHERE package_key='{0}';", stKey);
			Connection.ExecuteSql(stSqlCommand).Dispose();
			
			//Delete package
			stSqlCommand = string.Format("DELETE FROM PACKAGE_INSTALLATIONS WHERE key='{0}';", stKey);
			Connection.ExecuteSql(stSqlCommand).Dispose();

			// delete hide flag
			stSqlCommand = string.Format("DELETE FROM PACKAGE_HIDE WHERE package_installation_key='{0}';", stKey);
			Connection.ExecuteSql(stSqlCommand).Dispose();
		}

		/// <summary>
		/// Inserts a new counter row with the given starting count; nothing checks for an existing
		/// row with the same kind and id.
		/// </summary>
		internal override void InitializeReferenceCounter(string stItemKind, string stItemDataId, int nRefCount)
		{
			if (Connection == null)
			{
				throw new ObjectDisposedException("PackageDatabase");
			}
			
			// These asserts act only in debug builds; in release a null kind or id goes on to
			// ToSql.
			Debug.Assert(stItemKind != null);
			Debug.Assert(stItemDataId != null);
			stItemKind = ToSql(stItemKind);
			stItemDataId = ToSql(stItemDataId);
			string stRefCount = ToSql(nRefCount);
			
			string stSqlCommand = string.Format("INSERT INTO REFERENCE_COUNTERS (item_kind, item_data_id, ref_count) VALUES ('{0}', '{1}', '{2}');", stItemKind, stItemDataId, stRefCount);
			Connection.ExecuteSql(stSqlCommand).Dispose();
		}

		internal override void DeleteReferenceCounter(string stItemKind, string stItemDataId)
		{
			if (Connection == null)
			{
				throw new ObjectDisposedException("PackageDatabase");
			}
			
			Debug.Assert(stItemKind != null);
			Debug.Assert(stItemDataId != null);
			stItemKind = ToSql(stItemKind);
			stItemDataId = ToSql(stItemDataId);

			string stSqlCommand = string.Format("DELETE FROM REFERENCE_COUNTERS WHERE item_kind='{0}' AND item_data_id='{1}';", stItemKind, stItemDataId);
			Connection.ExecuteSql(stSqlCommand).Dispose();
		}

		/// <summary>
		/// Read-modify-write on the stored count: a stored 3 is parsed, becomes 4 and is written
		/// back. The row must already exist, since int.Parse throws on a null result.
		/// </summary>
		internal override void IncrementReferenceCounter(string stItemKind, string stItemDataId)
		{
			if (Connection == null)
			{
				throw new ObjectDisposedException("PackageDatabase");
			}
			
			Debug.Assert(stItemKind != null);
			Debug.Assert(stItemDataId != null);
			stItemKind = ToSql(stItemKind);
			stItemDataId = ToSql(stItemDataId);

			string stSqlCommand = string.Format("SELECT ref_count FROM REFERENCE_COUNTERS WHERE item_kind='{0}' AND item_data_id='{1}';", stItemKind, stItemDataId);
			string stRefCount = ExecuteSingleKeyQuery(stSqlCommand);
			Debug.Assert(stRefCount != null);
			int nRefCount = int.Parse(stRefCount);
			stRefCount = ToSql(nRefCount + 1);
			
			stSqlCommand = string.Format("UPDATE REFERENCE_COUNTERS SET ref_count='{0}' WHERE item_kind='{1}' AND item_data_id='{2}';", stRefCount, stItemKind, stItemDataId);
			Connection.ExecuteSql(stSqlCommand).Dispose();
		}

		/// <summary>
		/// Mirrors IncrementReferenceCounter: a stored 1 becomes 0. The row stays whatever the
		/// value; removing it is DeleteReferenceCounter's job.
		/// </summary>
		internal override void DecrementReferenceCounter(string stItemKind, string stItemDataId)
		{
			if (Connection == null)
			{
				throw new ObjectDisposedException("PackageDatabase");
			}
			
			Debug.Assert(stItemKind != null);
			Debug.Assert(stItemDataId != null);
			stItemKind = ToSql(stItemKind);
			stItemDataId = ToSql(stItemDataId);

			string stSqlCommand = string.Format("SELECT ref_count FROM REFERENCE_COUNTERS WHERE item_kind='{0}' AND item_data_id='{1}';", stItemKind, stItemDataId);
			string stRefCount = ExecuteSingleKeyQuery(stSqlCommand);
			Debug.Assert(stRefCount != null);
			int nRefCount = int.Parse(stRefCount);
			stRefCount = ToSql(nRefCount - 1);
			
			stSqlCommand = string.Format("UPDATE REFERENCE_COUNTERS SET ref_count='{0}' WHERE item_kind='{1}' AND item_data_id='{2}';", stRefCount, stItemKind, stItemDataId);
			Connection.ExecuteSql(stSqlCommand).Dispose();
		}

		/// <summary>
		/// Updates the checksum when ExecuteSingleKeyQuery finds a row for the kind and id
		/// (non-null key), otherwise inserts one, so each pair keeps a single current checksum.
		/// </summary>
		internal override void RememberItemChecksum(string stItemKind, string stItemDataId, string stChecksum)
		{
			if (Connection == null)
			{
				throw new ObjectDisposedException("PackageDatabase");
			}
			
			Debug.Assert(stItemKind != null);
			Debug.Assert(stItemDataId != null);
			Debug.Assert(stChecksum != null);
			stItemKind = ToSql(stItemKind);
			stItemDataId = ToSql(stItemDataId);
			stChecksum = ToSql(stChecksum);
			
			string stSqlCommand = string.Format("SELECT key FROM ITEM_CHECKSUMS WHERE item_kind='{0}' AND item_data_id='{1}';", stItemKind, stItemDataId);
			string stChecksumKey = ExecuteSingleKeyQuery(stSqlCommand);
			if (stChecksumKey != null)
			{
				stSqlCommand = string.Format("UPDATE ITEM_CHECKSUMS SET checksum='{0}' WHERE item_kind='{1}' AND item_data_id='{2}';", stChecksum, stItemKind, stItemDataId);
				Connection.ExecuteSql(stSqlCommand).Dispose();
			}
			else
			{
				stSqlCommand = string.Format("INSERT INTO ITEM_CHECKSUMS (item_kind, item_data_id, checksum) VALUES ('{0}', '{1}', '{2}');", stItemKind, stItemDataId, stChecksum);
				Connection.ExecuteSql(stSqlCommand).Dispose();
			}
		}

		internal override void ForgetRememberedChecksum(string stItemKind, string stItemDataId)
		{
			if (Connection == null)
			{
				throw new ObjectDisposedException("PackageDatabase");
			}
			
			Debug.Assert(stItemKind != null);
			Debug.Assert(stItemDataId != null);
			stItemKind = ToSql(stItemKind);
			stItemDataId = ToSql(stItemDataId);
			
			string stSqlCommand = string.Format("DELETE FROM ITEM_CHECKSUMS WHERE item_kind='{0}' AND item_data_id='{1}';", stItemKind, stItemDataId);
			Connection.ExecuteSql(stSqlCommand).Dispose();
		}
		
		/// <summary>
		/// The log text is not put in the table. It is written to a new file in file storage, and
		/// LOGS keeps that file's name with the key, action and timestamp.
		/// </summary>
		internal override void AddLog(string stKey, string stAction, DateTime dtTimestamp, string stLogInformation)
		{
			if (stKey == null)
			{
				throw new ArgumentNullException("stKey");
			}
			
			if (stAction == null)
			{
				throw new ArgumentNullException("stAction");
			}
			
			if (stLogInformation == null)
			{
				throw new ArgumentNullException("stLogInformation");
			}
			
			if (Connection == null)
			{
				throw new ObjectDisposedException("PackageDatabase");
			}
			
			stKey = ToSql(stKey);
			stAction = ToSql(stAction);
			string stTimestamp = ToSql(dtTimestamp);
			
			string stFileName;
			using (MemoryStream ms = new MemoryStream())
			{
				using (StreamWriter sw = new StreamWriter(ms))
				{
					sw.Write(stLogInformation);
					sw.Flush();
					// Rewinding after the flush lets AddFileStorageData read from the start; left
					// at the end, the copy would read nothing and create an empty file.
					ms.Position = 0;
					stFileName = AddFileStorageData(ms);
				}
			}
			
			string stSqlCommand = string.Format("INSERT INTO LOGS (package_installation_key, action, timestamp, log_file) VALUES ('{0}', '{1}', '{2}', '{3}');", stKey, stAction, stTimestamp, stFileName);
			Connection.ExecuteSql(stSqlCommand).Dispose();
		}
		
		/// <summary>
		/// Returns the stored file's name, or the converted empty string when there is no icon;
		/// DeleteInstallation later passes this value to DeleteFileStorageData.
		/// </summary>
		private string AddIcon(System.Drawing.Icon icon)
		{
			if (icon == null)
			{
				return ToSql(string.Empty);
			}
			
			using (MemoryStream ms = new MemoryStream())
			{
				icon.Save(ms);
				ms.Position = 0;
				return AddFileStorageData(ms);
			}
		}

		/// <summary>
		/// Names the file with a fresh GUID in its default hyphenated form and copies the stream
		/// from its current position to the end in BUFFER-sized chunks. Returns the converted GUID
		/// as the storage reference.
		/// </summary>
		private string AddFileStorageData(Stream stream)
		{
			Debug.Assert(stream != null);
			
			string stGuid = Guid.NewGuid().ToString();
			string stFile = System.IO.Path.Combine(FileStorageFolder, stGuid);
			using (Stream fs = File.Create(stFile))
			{
				int nCount;
				while ((nCount = stream.Read(BUFFER, 0, BUFFER.Length)) > 0)
				{
					fs.Write(BUFFER, 0, nCount);
				}
			}
			return ToSql(stGuid);
		}

		/// <summary>
		/// A null name, or one with no matching file, is ignored, so removing an installation whose
		/// files are already gone does not throw.
		/// </summary>
		private void DeleteFileStorageData(string st)
		{
			if (st == null)
			{
				return;
			}
			
			string stFile = System.IO.Path.Combine(FileStorageFolder, st);
			if (!File.Exists(stFile))
			{
				return;
			}
			
			File.Delete(stFile);
		}
		
		/// <summary>
		/// Returns the STRINGS key for the neutral text, or the converted "0" when there is no
		/// string. The random GUID in the dummy column is new for each insert, so selecting by it
		/// finds the row just added and yields its auto-increment key. Each defined culture then
		/// gets a LOCALIZED_STRINGS row under that key.
		/// </summary>
		private string AddString(ILocalizedString lst)
		{
			if (lst == null)
			{
				return ToSql("0");
			}

			Debug.Assert(Connection != null);
			string stDummy = ToSql(Guid.NewGuid());
			string stText = ToSql(lst.NeutralString);
			string stSqlCommand = string.Format("INSERT INTO STRINGS (dummy, text) VALUES ('{0}', '{1}');", stDummy, stText);
			Connection.ExecuteSql(stSqlCommand).Dispose();
			
			//determine the / a auto-increment key of the insert execution
			stSqlCommand = string.Format("SELECT key FROM STRINGS WHERE dummy='{0}';", stDummy);
			string stStringKey = ExecuteSingleKeyQuery(stSqlCommand);
			Debug.Assert(stStringKey != null);
			
			if (lst.DefinedCultures != null)
			{
				foreach (CultureInfo ci in lst.DefinedCultures)
				{
					string stCulture = ToSql(ci);
					string stLocalizedText = ToSql(lst.GetLocalizedString(ci));
					stSqlCommand = string.Format("INSERT INTO LOCALIZED_STRINGS (string_key, culture, text) VALUES ('{0}', '{1}', '{2}');", stStringKey, stCulture, stLocalizedText);
					Connection.ExecuteSql(stSqlCommand).Dispose();
				}
			}
			
			return stStringKey;
		}

		/// <summary>
		/// Removes the neutral row and all localized rows for one key read from a cached column; a
		/// null key does nothing.
		/// </summary>
		private void DeleteString(string st)
		{
			if (st == null)
			{
				return;
			}

			Debug.Assert(Connection != null);
			string stSqlCommand = string.Format("DELETE FROM STRINGS WHERE key='{0}';", st);
			Connection.ExecuteSql(stSqlCommand).Dispose();
			
			stSqlCommand = string.Format("DELETE FROM LOCALIZED_STRINGS WHERE string_key='{0}';", st);
			Connection.ExecuteSql(stSqlCommand).Dispose();
		}
		
		/// <summary>
		/// Zips the whole base directory tree into one file named by a GUID in braces form ("B"
		/// format) and returns that name for the package_file column.
		/// </summary>
		private string AddPackageFile(string stBaseDir)
		{
			Debug.Assert(stBaseDir != null);
			
			List<string> names = new List<string>();
			List<string> files = new List<string>();
			CollectZipContents(string.Empty, stBaseDir, names, files);

			string stGuid = Guid.NewGuid().ToString("B");
			string stPackageFile = System.IO.Path.Combine(FileStorageFolder, stGuid);
			ZipHelper.Pack(stPackageFile, files.ToArray(), names.ToArray());
			return ToSql(stGuid);
		}

		/// <summary>
		/// Walks the tree depth first, adding each file's full path to files and its path relative
		/// to the root to names at the same index. For a root holding a.txt and sub\b.dll, names
		/// gets "a.txt" and "sub\b.dll", because combining the empty base with a name returns the
		/// name.
		/// </summary>
		private static void CollectZipContents(string stSrcBase, string stSrcCurrent, List<string> names, List<string> files)
		{
			Debug.Assert(stSrcBase != null);
			Debug.Assert(stSrcCurrent != null);
			Debug.Assert(names != null);
			Debug.Assert(files != null);
			
			string[] stFileNames = Directory.GetFiles(stSrcCurrent);
			foreach (string stFileName in stFileNames)
			{
				names.Add(System.IO.Path.Combine(stSrcBase, System.IO.Path.GetFileName(stFileName)));
				files.Add(stFileName);
			}
			
			string[] stDirectories = Directory.GetDirectories(stSrcCurrent);
			foreach (string stDirectory in stDirectories)
			{
				CollectZipContents(System.IO.Path.Combine(stSrcBase, System.IO.Path.GetFileName(stDirectory)), stDirectory, names, files);
			}
		}

		/// <summary>
		/// Elevation is needed exactly when the package database folder cannot be written to.
		/// </summary>
		internal override bool DoesRequireElevation()
		{
			bool bCanModifyDB = Common.WriteAccess(PackageDBFolder);
			return !bCanModifyDB;
		}
	}

    /// <summary>
    /// Accepts every database call and records nothing: AddInstallation returns a fixed key, every
    /// other change is an empty method, and elevation is never required.
    /// </summary>
    internal class SimulatingPackageDatabase : AbstractPackageDatabase
    {
        internal SimulatingPackageDatabase(IEnvironment env)
            : base(env)
        {
        }

        internal override string AddInstallation(IPackageInstallationContext context)
        {
            return "<SimulatedInstallation>";
        }	
    
        internal override void DeleteInstallation(string stKey)
        {
        }

        internal override void InitializeReferenceCounter(string stItemKind, string stItemDataId, int nRefCount)
        {
        }
        
        internal override void DeleteReferenceCounter(string stItemKind, string stItemDataId)
        {
        }
        
        internal override void IncrementReferenceCounter(string stItemKind, string stItemDataId)
        {
        }
        
        internal override void DecrementReferenceCounter(string stItemKind, string stItemDataId)
        {
        }

        internal override void RememberItemChecksum(string stItemKind, string stItemDataId, string stChecksum)
        {
        }

        internal override void ForgetRememberedChecksum(string stItemKind, string stItemDataId)
        {
        }
        
        internal override void AddLog(string stKey, string stAction, DateTime dtTimestamp, string stLogInformation)
        {
        }

		internal override void AddTargetProfile(string stKey, string stProfile)
		{
		}

		internal override void AddLibraryInfo(string stKey, string displayName)
		{
		}

		internal override void AddPluginInfo(string stKey, string guid, string version)
		{
		}

		internal override bool DoesRequireElevation()
		{
			return false;
		}
	}
}
