using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Diagnostics;
using PELTELOR.ElreVia.SQLite3;

namespace PELTELOR.ElreVia.PackageManagement {

    /// <summary>
    ///   Represents the database of the package manager.
    /// </summary>
    internal abstract class AbstractPackageDatabase : IDisposable {

        #region Constructors

        /// <summary>
        ///   Initializes members of the <see cref="AbstractPackageDatabase"/> class.
        /// </summary>
        /// <param name="env"> The current run-time environment. </param>
        protected AbstractPackageDatabase(IEnvironment env) {
            if (env == null)
                throw new ArgumentNullException("env");

            // the package database lives within the the ELREVIA root folder, because it should
            // be shared by all ELREVIA instances

            this.PackageDBFolder = System.IO.Path.Combine(env.ComponentManager.RootFolder, "PackageDB");
            // The folder must exist before SQLite can create the database file inside it.
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(this.PackageDBFolder))
                Directory.CreateDirectory(this.PackageDBFolder);

            // Stored package files, logs and icons are resolved relative to this folder.
            _stFileStorageFolder = System.IO.Path.Combine(this.PackageDBFolder, "FileStorage");
            if (!Directory.Exists(_stFileStorageFolder))
                Directory.CreateDirectory(_stFileStorageFolder);

            // The database file has no extension and shares its name with the folder that holds
            // it.
            string stPackageDB = System.IO.Path.Combine(this.PackageDBFolder, "PackageDB");

            // the data creation script only creates missing tables, so existing databases
            // keep their contents

            using (SQLiteConnection conn = new SQLiteConnection(stPackageDB))
                conn.ExecuteBatch(GetDataDefinition());

            // This is the only connection used by later queries. Dispose sets it to null, and the
            // readers check for null to detect disposal.
            _conn = new SQLiteConnection(stPackageDB);
        }
        #endregion

        /// <summary>
        /// Reads the schema script embedded in this assembly. The resource name must match exactly.
        /// If the resource is absent, GetManifestResourceStream returns null and the StreamReader
        /// constructor throws ArgumentNullException.
        /// </summary>
        private string GetDataDefinition() {
            string script = string.Empty;
            Assembly assembly = Assembly.GetExecutingAssembly();
            using (StreamReader rd = new StreamReader(assembly.GetManifestResourceStream("PELTELOR.ElreVia.PackageManagement.Resources.SqlCreateDb.sql"))) {
                script = rd.ReadToEnd();
                }
            return script;
        }

        #region IDisposable Members

        /// <summary>
        /// Calling this more than once has no further effect. Afterwards every reader throws
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose() {
            if (_conn != null) {
                _conn.Close();
                _conn = null;
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        ///   Adds the details of a newly installed package to the database.
        /// </summary>
        /// <param name="context"> The information about the installed package and its components. </param>
        /// <returns> The string to be used as the key for this package installation. </returns>
        /// <remarks> <paramref name="context"/> MUST NOT be <c>null</c>. </remarks>
        /// <seealso cref="DeleteInstallation"/>
        internal abstract string AddInstallation(IPackageInstallationContext context);

        /// <summary> 
        ///   Deletes the details of an installed package from the database.
        /// </summary>
        /// <param name="stKey"> Key of the package installation. </param>
        /// <remarks> <paramref name="stKey"/> MUST EXIST. </remarks>
        /// <seealso cref="AddInstallation"/>
        internal abstract void DeleteInstallation(string stKey);

        /// <summary>
        /// Reference counters are keyed by the pair of item kind and item data id, the same pair
        /// GetReferenceCount reads.
        /// </summary>
        internal abstract void InitializeReferenceCounter(string stItemKind, string stItemDataId, int nRefCount);
        internal abstract void DeleteReferenceCounter(string stItemKind, string stItemDataId);
        internal abstract void IncrementReferenceCounter(string stItemKind, string stItemDataId);
        internal abstract void DecrementReferenceCounter(string stItemKind, string stItemDataId);
        /// <summary>
        /// Checksums use the same kind/id pair that GetRememberedItemChecksum reads.
        /// </summary>
        internal abstract void RememberItemChecksum(string stItemKind, string stItemDataId, string stChecksum);
        internal abstract void ForgetRememberedChecksum(string stItemKind, string stItemDataId);

        internal abstract void AddLog(string stKey, string stAction, DateTime dtTimestamp, string stLogInformation);

        internal abstract void AddTargetProfile(string stKey, string stProfile);

        internal abstract void AddLibraryInfo(string key, string displayName);
        internal abstract void AddPluginInfo(string key, string guid, string version);

        internal abstract bool DoesRequireElevation();
        
        #region Properties

        /// <summary> Gets the location of the file storage folder. </summary>
        internal string FileStorageFolder { get { return _stFileStorageFolder; } }
        #endregion

        /// <summary>
        ///   Gets the reference count of an item.
        /// </summary>
        /// <param name="stItemKind">
        ///   Item kind (e.g., <c>PACKAGE</c>, <c>PLUGIN</c> or <c>COMPONENT</c>).
        /// </param>
        /// <param name="stItemDataId">
        ///   The unique identifier of the item within the package kind.
        /// </param>
        /// <returns>
        ///   The number of references to this item, if there is an entry; <c>null</c>, otherwise.
        /// </returns>
        /// <exception cref="ObjectDisposedException">
        ///   The database has already been disposed.
        /// </exception>
        internal int? GetReferenceCount(string stItemKind, string stItemDataId) {
            // A disposed database is reported before any argument is examined.
            if (_conn == null)
                throw new ObjectDisposedException("PackageDatabase");
            Debug.Assert(stItemKind != null);
            Debug.Assert(stItemDataId != null);

            stItemKind   = ToSql(stItemKind);
            stItemDataId = ToSql(stItemDataId);

            string stQuery = string.Format(
                "SELECT ref_count FROM REFERENCE_COUNTERS " +
                "WHERE item_kind='{0}' AND item_data_id='{1}';",
                stItemKind,
                stItemDataId
            );

            string stRefCount = ExecuteSingleKeyQuery(stQuery);

            // No row yields null. A stored value that is not an integer makes int.Parse throw
            // FormatException.
            return (stRefCount != null) ? (int?)int.Parse(stRefCount) : null;
        }

        
        /// <summary>
        ///   Gets the database key of an installation package.
        /// </summary>
        /// <param name="id">
        ///   The unique identifier of the package.
        /// </param>
        /// <param name="version">
        ///   The version number of the package.
        /// </param>
        /// <returns>
        ///   Key of the package installation.
        /// </returns>
        /// <exception cref="ObjectDisposedException">
        ///   The database has already been disposed.
        /// </exception>
        internal string GetInstallationKey(Guid id, Version version) {
            if (this.Connection == null)
                throw new ObjectDisposedException("PackageDatabase");
            if (version == null)
                throw new ArgumentNullException("version");

            // create the query

            string stId       = ToSql(id);
            string stNiceName = ToSql(version);

            string stQuery = string.Format(
                "SELECT key FROM PACKAGE_INSTALLATIONS " +
                "WHERE cached_id='{0}' AND cached_version='{1}';",
                stId,
                stNiceName
            );

            // execute the query

            return ExecuteSingleKeyQuery(stQuery);
        }

        /// <summary>
        ///   Gets the selected components of a package installation.
        /// </summary>
        /// <param name="stKey">
        ///   Key of the package installation.
        /// </param>
        /// <returns>
        ///   Unique identifiers of the components within the package whose installation has
        ///   been selected by the user; <c>null</c>, if the selected components could not be
        ///   retrieved.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="stKey"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        ///   The database has already been disposed.
        /// </exception>
        internal int[] GetSelectedComponentIds(string stKey) {
            // Here the argument is checked before disposal, so a null key is reported even on a
            // disposed database.
            if (stKey == null)
                throw new ArgumentNullException("stKey");
            if (this.Connection == null)
                throw new ObjectDisposedException("PackageDatabase");

            string stQuery = string.Format(
                "SELECT selected_component_id FROM SELECTED_COMPONENTS " +
                "WHERE package_installation_key='{0}';",
                ToSql(stKey)
            );

            string[] ast = ExecuteMultipleKeysQuery(stQuery);
            if (ast == null)
                return null;

            // Each stored id must be an integer, otherwise int.Parse throws.
            int[] an = new int[ast.Length];
            for (int i = 0; i < ast.Length; i++)
                an[i] = int.Parse(ast[i]);

            return an;
        }

        /// <summary>
        ///   Gets the checksum of a file or a folder.
        /// </summary>
        /// <param name="stItemKind">
        ///   For package files, this parameter should be <c>PACKAGE_FILE</c>; for
        ///   files, the "virtual path" within the installation folder; for folders a
        ///   trailing <c>/</c> is optional.
        /// </param>
        /// <param name="stItemDataId">
        ///   Package key, for package files; installation key, for folders and normal
        ///   files.
        /// </param>
        /// <returns>
        ///   The remembered checksum of the item; <c>null</c>, if there is no remembered
        ///   checksum.
        /// </returns>
        /// <exception cref="ObjectDisposedException">
        ///   The database has already been disposed.
        /// </exception>
        internal string GetRememberedItemChecksum(string stItemKind, string stItemDataId) {
            if (this.Connection == null)
                throw new ObjectDisposedException("PackageDatabase");
            Debug.Assert(stItemKind != null);
            Debug.Assert(stItemDataId != null);

            stItemKind = ToSql(stItemKind);
            stItemDataId = ToSql(stItemDataId);

            string stQuery = string.Format(
                "SELECT checksum FROM ITEM_CHECKSUMS WHERE item_kind='{0}' AND item_data_id='{1}';", stItemKind, stItemDataId);

            return ExecuteSingleKeyQuery(stQuery);
        }

        /// <summary>
        ///   Gets all installation keys that exist in the database.
        /// </summary>
        /// <returns> The available installation keys. </returns>
        /// <exception cref="ObjectDisposedException">
        ///   Database has already been disposed.
        /// </exception>
        internal string[] GetInstallationKeys() {
            if (this.Connection == null)
                throw new ObjectDisposedException("PackageDatabase");

            string stQuery = "SELECT key FROM PACKAGE_INSTALLATIONS;";
            return ExecuteMultipleKeysQuery(stQuery);
        }

        /// <summary>
        /// Return the installation key of the the last installed Store package.
        /// </summary>
        /// <returns>A string for the installation key.</returns>
        internal string GetLastInstalledStoreInstallationKey() {
            if (this.Connection == null)
                throw new ObjectDisposedException("PackageDatabase");
            // Picks the installation whose timestamp equals the greatest timestamp among store
            // installations, meaning those with a non-null, non-empty SKU number. The subquery and
            // the outer query must use the same SKU filter. Otherwise a newer non-store
            // installation could set the maximum and nothing would match. When several store
            // installations share that timestamp, the first row returned wins. With no store
            // installation the result is null.
            string stQuery = "SELECT pi.key FROM PACKAGE_INSTALLATIONS pi, PACKAGE_ORIGIN po WHERE pi.timestamp = (SELECT max(pi1.timestamp) FROM PACKAGE_INSTALLATIONS pi1, PACKAGE_ORIGIN po1 WHERE pi1.key = po1.key and po1.sku_number is not null and po1.sku_number != '') and pi.key = po.key and po.sku_number is not null and po.sku_number != '';";
            return ExecuteSingleKeyQuery(stQuery);
        }


        /// <summary>
        ///   Obtains detailed information about an installation.
        /// </summary>
        /// <param name="stKey"> The key of the package installation. </param>
        /// <returns>
        ///   The detailed information about the installation which matches the specified key;
        ///   <c>null</c>, if no matching installation could be found.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="stKey"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        ///   Database has already been disposed.
        /// </exception>
        internal IPackageInstallationInfo GetInstallationInfo(string stKey) {
            if (stKey == null)
                throw new ArgumentNullException("stKey");
            if (this.Connection == null)
                throw new ObjectDisposedException("PackageDatabase");

            // the query

            IList<IPluginInfo> pluginInfos = new List<IPluginInfo>();
            IList<ILibraryInfo> libraryInfos = new List<ILibraryInfo>();
            bool isHidden = false;

            // Plugin and library lists are collected before the installation row is read. They are
            // discarded when the key turns out to be unknown.
            string stQuery = string.Format(
                "SELECT plugin_guid, plugin_version FROM PACKAGE_PLUGIN WHERE package_key='{0}';",
                ToSql(stKey)
            );

            // execute the query

            using (ISQLiteResultSet rs = Connection.ExecuteSql(stQuery)) {
                // process all records

                foreach (SQLiteResultRow result in rs) {
                    // Unlike ToGuid and ToVersion, these constructors throw on a null or malformed
                    // stored value instead of substituting a default.
                    Guid guid = new Guid(result.GetValue(0));
                    Version version = new Version(result.GetValue(1));
                    PluginInfo tempPluginInfo = new PluginInfo();

                    tempPluginInfo.PluginGuid = guid;
                    tempPluginInfo.PluginVersion = version;
                    pluginInfos.Add(tempPluginInfo);
                }
            }

            stQuery = string.Format(
                "SELECT display_name FROM PACKAGE_LIBRARY WHERE package_key='{0}';",
                ToSql(stKey)
            );

            // execute the query

            using (ISQLiteResultSet rs = Connection.ExecuteSql(stQuery)) {
                // process all records
                foreach (SQLiteResultRow result in rs) {
                    string displayName = result.GetValue(0);
                    LibraryInfo tempLibraryInfo = new LibraryInfo();
                    tempLibraryInfo.DisplayName = displayName;
                    libraryInfos.Add(tempLibraryInfo);
                }
            }


            stQuery = string.Format(
               "SELECT hide_in_ui FROM PACKAGE_HIDE WHERE package_installation_key='{0}';",
               ToSql(stKey)
            );

            using (ISQLiteResultSet rs = Connection.ExecuteSql(stQuery)) {
                foreach (SQLiteResultRow result in rs) {
                    string hideInUI = result.GetValue(0);
                    // TryParse sets isHidden to false when it fails. If several rows exist, the
                    // last row decides, and a bad last row turns an earlier true back to false.
                    bool.TryParse(hideInUI, out isHidden);
                }
            }

            // The LEFT OUTER JOIN keeps installations without a PACKAGE_ORIGIN row. For those, url
            // and sku_number come back null, and the code then treats them as non-store
            // installations with an Unknown update state.
            stQuery = string.Format(
                "SELECT pi.timestamp, pi.cached_id, pi.cached_version, pi.cached_name, pi.cached_vendor, " +
                "pi.cached_copyright, pi.cached_description, pi.cached_icon, pi.cached_required_installer_version, po.url, po.sku_number " +
                "FROM PACKAGE_INSTALLATIONS pi LEFT OUTER JOIN PACKAGE_ORIGIN po ON pi.key = po.key WHERE pi.key='{0}';",
                ToSql(stKey)
            );

            // The update table is read before the row is known to exist, so it is fetched even
            // when the key is unknown.
            IDictionary<string, IUpdateInfo> availableUpdates = UpdateManager.Instance().GetUpdateDictionary();

            // execute the query

            using (ISQLiteResultSet rs = Connection.ExecuteSql(stQuery)) {
                // process all records

                foreach (SQLiteResultRow result in rs) {
					// get all values of the result row

					DateTime       dtInstalled         = ToDateTime(result.GetValue(0));
					Guid	       id                  = ToGuid(result.GetValue(1));
					Version        version             = ToVersion(result.GetValue(2));
					ILocalizedString name              = GetString(result.GetValue(3));
					ILocalizedString vendor            = GetString(result.GetValue(4));
					ILocalizedString copyright         = GetString(result.GetValue(5));
					ILocalizedString description       = GetString(result.GetValue(6));
					// GetIcon yields null when the column is empty or the file is absent from file
					// storage.
					Icon	       icon                = GetIcon  (result.GetValue(7));
					// Column 8 is the required installer version. An empty value becomes 0.0.0.0.
					Version	       stNiceName          = ToVersion(result.GetValue(8));
					string	       stUrl               = result.GetValue(9);
                    string         storeSKUNumber      = result.GetValue(10);

                    // the package comes from the store if it has an SKU number
                    bool strFromStore = false;
                    IStoreInfo storeInfo = null;
                    // A non-empty SKU number is the only thing that marks a package as coming from
                    // the store.
                    if (!string.IsNullOrEmpty(storeSKUNumber)) {
                        storeInfo = new StoreInfo(storeSKUNumber);
                        strFromStore = true;
                    }

                    IUpdateInfo updateInfo;
                    // Only installations with an origin URL are looked up in the update table. All
                    // others get an Unknown update state, as do ids missing from the table.
                    if (!String.IsNullOrEmpty(stUrl)) {
                        // The update table is keyed by the default Guid format, without braces.
                        // The SQL lookups use the braced "B" format instead.
                        string idString = id.ToString();
                        if (availableUpdates.ContainsKey(idString)) {
                            updateInfo = availableUpdates[idString];
                        }
                        else {
                            updateInfo = new UpdateInfo(UpdateType.Unknown);
                        }
                    }
                    else {
                        updateInfo = new UpdateInfo(UpdateType.Unknown);
                    }

                    // Returns on the first row. The plugin, library and hidden values gathered
                    // above are attached to it.
                    IPackageInstallationInfo info = new PackageInstallationInfo(id, version, name, vendor, copyright, description, 
                                                                                icon, stNiceName, dtInstalled, stUrl, storeInfo, 
                                                                                strFromStore, updateInfo, pluginInfos, 
                                                                                libraryInfos,
                                                                                isHidden);
                    
                    // we are done

                    return info;
				}
			}

            // there is no installation for the specified key
            return null;
		}

        /// <summary>
        ///   Gets the file name of a stored package file.
        /// </summary>
        /// <param name="stKey">
        ///   Key of the package installation.
        /// </param>
        /// <returns>
        ///   Full path to the package file; <c>null</c>, if the specified installation is
        ///   unknown.
        /// </returns>
        /// <remarks>
        ///   Note that a <c>null</c> return value may also indicate that the required setting
        ///   is not yet stored in the database.
        /// </remarks>
        internal string GetPackageFile(string stKey) {
            if (stKey == null)
                throw new ArgumentNullException("stKey");
            if (this.Connection == null)
                throw new ObjectDisposedException("PackageDatabase");

            string stQuery = string.Format(
                "SELECT package_file FROM PACKAGE_INSTALLATIONS WHERE key='{0}';",
                ToSql(stKey)
            );

            string stFile = ExecuteSingleKeyQuery(stQuery);
            // Stored names are relative to the file storage folder. System.IO.Path.Combine returns the
            // stored value unchanged if it is already rooted.
            return (stFile != null) ? System.IO.Path.Combine(this.FileStorageFolder, stFile) : null;
        }

        /// <summary>
        ///   Gets the selected target profiles of a package installation.
        /// </summary>
        /// <param name="stKey">
        ///   Key of the package installation.
        /// </param>
        /// <returns>
        ///   Unique identifiers of the target profiles for which the package has been
        ///   installed.
        /// </returns>
        internal string[] GetSelectedTargetProfiles(string stKey) {
            if (stKey == null)
                throw new ArgumentNullException("stKey");
            if (this.Connection == null)
                throw new ObjectDisposedException("PackageDatabase");

            string stQuery = string.Format(
                "SELECT selected_target_profile FROM SELECTED_TARGET_PROFILES " +
                "WHERE package_installation_key='{0}';",
                ToSql(stKey)
            );

            return ExecuteMultipleKeysQuery(stQuery);
        }

        /// <summary>
        ///   Gets the target directories of a package installation.
        /// </summary>
        /// <param name="stKey">
        ///   Key of the package installation.
        /// </param>
        /// <returns>
        ///   Table with full paths of the target directories where the components of that
        ///   packages have been installed; empty, if the installation is unknown.
        /// </returns>
        internal IDictionary<int, string> GetTargetDirectories(string stKey) {
            if (stKey == null)
                throw new ArgumentNullException("stKey");
            if (this.Connection == null)
                throw new ObjectDisposedException("PackageDatabase");

            Dictionary<int, string> targetDirs = new Dictionary<int,string>();

            string stQuery = string.Format(
                "SELECT target_directory_id, target_directory FROM TARGET_DIRECTORIES " +
                "WHERE package_installation_key='{0}';",
                ToSql(stKey)
            );

            using (ISQLiteResultSet rs = Connection.ExecuteSql(stQuery)) {
                foreach (SQLiteResultRow result in rs) {
                    // An empty directory id becomes -1. A duplicate id keeps the last row's
                    // directory.
                    int nKey       = ToInt(result.GetValue(0));
                    string stValue = result.GetValue(1);
                    targetDirs[nKey] = stValue;
                }
            }

            return targetDirs;
        }

        /// <summary>
        ///   Retrieves the log of a package installation.
        /// </summary>
        /// <param name="stKey"> Key of the package installation. </param>
        /// <param name="stAction"> Log type. </param>
        /// <returns> Content of the log file; empty string, if there is no such log. </returns>
        internal string GetLog(string stKey, string stAction) {
            if (this.Connection == null)
                throw new ObjectDisposedException("PackageDatabase");

            // Both arguments must be non-null, since ToSql requires it.
            stKey = ToSql(stKey);
            stAction = ToSql(stAction);

            string stQuery = string.Format(
                "SELECT log_file FROM LOGS " +
                "WHERE package_installation_key='{0}' AND action='{1}';",
                stKey,
                stAction
            );
            string stFile = ExecuteSingleKeyQuery(stQuery);
            // A missing LOGS row gives an empty string. A row whose file has been removed makes
            // File.ReadAllText throw instead.
            if (stFile == null)
                return string.Empty;

            stFile = System.IO.Path.Combine(this.FileStorageFolder, stFile);
            return File.ReadAllText(stFile);
        }

        /// <summary>
        /// A missing PACKAGE_HIDE row means the package is shown.
        /// </summary>
        internal bool GetHideInUI(string stKey) {
            if (stKey == null)
                throw new ArgumentNullException("stKey");

            if (this.Connection == null)
                throw new ObjectDisposedException("PackageDatabase");

            string stQuery = string.Format(
                "SELECT hide_in_ui FROM PACKAGE_HIDE " +
                "WHERE package_installation_key='{0}';",
                ToSql(stKey)
            );

            string stValue = ExecuteSingleKeyQuery(stQuery);
            if (stValue == null)
                return false;

            bool result = false;
            // Accepts "True"/"false" in any letter case. Other text such as "1" counts as not
            // hidden.
            if (!bool.TryParse(stValue, out result))
                return false;

            return result;
        }


        #endregion

        #region Properties

        /// <summary> Gets the database connection. </summary>
        protected SQLiteConnection Connection { get { return _conn; } }

        /// <summary> Gets the location of the package database folder. </summary>
        protected string PackageDBFolder { get; private set; }

        #endregion

        #region Protected Methods

        /// <summary>
        ///   Executes a query that returns a single key.
        /// </summary>
        /// <param name="stQuery"> SQL query. </param>
        /// <returns>
        ///   If one exists, the only value of the first record of the query result;
        ///   <c>null</c>, otherwise.
        /// </returns>
        protected string ExecuteSingleKeyQuery(string stQuery) {
            Debug.Assert(_conn != null);
            Debug.Assert(stQuery != null);

            using (ISQLiteResultSet rs = _conn.ExecuteSql(stQuery)) {
                // Only the first row's first column is used. Without ORDER BY, which row comes
                // first is not defined by SQL when several match.
                foreach (SQLiteResultRow result in rs)
                    return result.GetValue(0);
            }

            // the single key does not exist
            return null;
        }

        /// <summary>
        ///   Executes a query that returns more than one key.
        /// </summary>
        /// <param name="stQuery"> SQL query. </param>
        /// <returns> Query result, row by row. </returns>
        protected string[] ExecuteMultipleKeysQuery(string stQuery) {
            Debug.Assert(_conn != null);
            Debug.Assert(stQuery != null);

            List<string> strList = new List<string>();

            using (ISQLiteResultSet rs = _conn.ExecuteSql(stQuery)) {
                foreach (SQLiteResultRow result in rs)
                    strList.Add(result.GetValue(0));
            }

            // Never null: no matching rows give an empty array.
            return strList.ToArray();
        }

        /// <summary>
        ///   Gets a localized string from its unique identifier.
        /// </summary>
        /// <param name="stKey">
        ///   Key of the localized string in teh database.
        /// </param>
        /// <returns>
        ///   The <see cref="LocalizedStringFromDatabase"/> of the specified key.
        /// </returns>
        protected ILocalizedString GetString(string stKey) {
            Debug.Assert(stKey != null);

            string stQuery = string.Format(
                "SELECT text FROM STRINGS WHERE key='{0}';",
                ToSql(stKey)
            );
            string stNeutral = ExecuteSingleKeyQuery(stQuery);
            // A missing STRINGS row gives empty neutral text with no translations, and the
            // translation table is then not queried.
            if (stNeutral == null)
                return new LocalizedStringFromDatabase(string.Empty, new Dictionary<CultureInfo,string>());

            stQuery = string.Format(
                "SELECT culture, text FROM LOCALIZED_STRINGS " +
                "WHERE string_key='{0}';",
                ToSql(stKey)
            );

            Dictionary<CultureInfo,string> localized = new Dictionary<CultureInfo, string>();
            using (ISQLiteResultSet rs = Connection.ExecuteSql(stQuery)) {
                foreach (SQLiteResultRow result in rs) {
                    // An empty culture maps to the invariant culture. An unknown culture name
                    // throws CultureNotFoundException. A culture that appears twice keeps its last
                    // text.
                    CultureInfo ci = ToCultureInfo(result.GetValue(0));
                    string      st = result.GetValue(1);
                    localized[ci] = st;
                }
            }

            return new LocalizedStringFromDatabase(stNeutral, localized);
        }

        /// <summary>
        ///   Gets the icon that is stored in the specified file.
        /// </summary>
        /// <param name="stFile"> File name of the icon. </param>
        /// <returns>
        ///   The icon that is stored in the file; <c>null</c>, if the file name is
        ///   <c>null</c> or if the file does not exist.
        /// </returns>
        protected Icon GetIcon(string stFile) {
            Stream stream = CreateFileStorageDataStream(stFile);
            if (stream == null)
                return null;

            // The stream is closed even when the Icon constructor throws on invalid data.
            try {
                return new Icon(stream);
            }
            finally {
                stream.Close();
            }
        }


        /// <summary>
        ///   Creates a <see cref="Stream"/> for a file in the file storage location.
        /// </summary>
        /// <param name="stFile"> File name of one of the stored files. </param>
        /// <returns>
        ///   Stream that can be used to read from the specified file; <c>null</c>, if the
        ///   file name is of <c>null</c> or if it does not exist.
        /// </returns>
        protected Stream CreateFileStorageDataStream(string stFile) {
            // A null or empty name and a missing file both give null rather than an exception, so
            // callers must check for null.
            if (string.IsNullOrEmpty(stFile))
                return null;

            stFile = System.IO.Path.Combine(this.FileStorageFolder, stFile);
            if (!File.Exists(stFile))
                return null;

            // The caller owns the returned stream and must close it.
            return File.OpenRead(stFile);
        }

        #region SQL Conversion

        /// <summary>
        ///   Converts appropriate characters in a string to their escaped counterparts for
        ///   use in SQL queries.
        /// </summary>
        /// <param name="st">
        ///   The string to be converted.
        /// </param>
        /// <returns>
        ///   The converted string.
        /// </returns>
        protected static string ToSql(string st) {
            Debug.Assert(st != null);
            // Doubles each single quote so the value can sit inside a '...' literal, e.g. it's
            // becomes it''s. Only quotes are changed, so the result is meant only for quoted
            // string literals. A null argument fails here.
            return st.Replace("'", "''");
        }


        /// <summary>
        ///   Converts a <see cref="Guid"/> (that is, a global unique identifier) to its
        ///   string representation that can be used in an SQL query.
        /// </summary>
        /// <param name="guid">
        ///   The identifier to be converted.
        /// </param>
        /// <returns>
        ///   The converted identifier.
        /// </returns>
        protected static string ToSql(Guid guid) {
            // The "B" format wraps the id in braces, e.g.
            // "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}". Stored ids are compared as text, so they
            // only match when written in this same braced form.
            return ToSql(guid.ToString("B"));
        }

        /// <summary>
        ///   Converts a <see cref="Version"/> (that is, a version number) to its string
        ///   representation that can be used in an SQL query.
        /// </summary>
        /// <param name="version">
        ///   The version to be converted.
        /// </param>
        /// <returns>
        ///   The converted version.
        /// </returns>
        /// <remarks>
        ///   <paramref name="version"/> MUST NOT be <c>null</c>.
        /// </remarks>
        protected static string ToSql(Version version) {
            Debug.Assert(version != null);
            return ToSql(version.ToString());
        }

        /// <summary>
        ///   Converts a <see cref="DateTime"/> to its string representation that can be
        ///   used in an SQL query.
        /// </summary>
        /// <param name="dt">
        ///   The date to be converted.
        /// </param>
        /// <returns>
        ///   The converted date.
        /// </returns>
        protected static string ToSql(DateTime dt) {
            // In a custom format string, ':' is replaced by the culture's TimeSeparator. A culture
            // with another separator would therefore change the stored layout. The culture's
            // format is cloned so only the separator changes.
            if (CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator != ":") {
                // we take away localizations of the time separator, 
                // because sort criterions actually can not be guaranteed
                DateTimeFormatInfo newFormat = (DateTimeFormatInfo)CultureInfo.CurrentCulture.DateTimeFormat.Clone();
                newFormat.TimeSeparator = ":";
                return ToSql(dt.ToString("yyyy-MM-ddTHH:mm:sszzz", newFormat));
            }
            // The separator is already ':' here, so the current culture's format gives the same
            // layout as the branch above.
            return ToSql(dt.ToString("yyyy-MM-ddTHH:mm:sszzz"));
        }

        /// <summary>
        ///   Converts an integer to its string representation that can be used in an SQL
        ///   query.
        /// </summary>
        /// <param name="n">
        ///   The number to be converted.
        /// </param>
        /// <returns>
        ///   The converted number.
        /// </returns>
        protected static string ToSql(int n) {
            // Invariant formatting keeps the digits and the minus sign independent of the user's
            // culture.
            return ToSql(n.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        ///   Converts a <see cref="CultureInfo"/> to its string representation that can be
        ///   used in an SQL query.
        /// </summary>
        /// <param name="culture">
        ///   The culture to be converted.
        /// </param>
        /// <returns>
        ///   The converted culture.
        /// </returns>
        protected static string ToSql(CultureInfo culture) {
            Debug.Assert(culture != null);
            // The invariant culture's Name is the empty string, which ToCultureInfo maps back to
            // the invariant culture.
            return ToSql(culture.Name);
        }

        /// <summary>
        ///   Converts a string that can be used in an SQL query to the corresponding
        ///   <see cref="DateTime"/> value.
        /// </summary>
        /// <param name="st">
        ///   The string to be converted.
        /// </param>
        /// <returns>
        ///   Formatted date.
        /// </returns>
        /// <remarks>
        ///   If <paramref name="st"/> is <c>null</c> or an empty string, then
        ///   <see cref="DateTime.MinValue"/> is returned.
        /// </remarks>
        protected static DateTime ToDateTime(string st) {
            // TryParse uses the current culture and leaves MinValue when parsing fails. Unreadable
            // text is therefore indistinguishable from an empty column.
            DateTime dt = DateTime.MinValue;

            if (!String.IsNullOrEmpty(st))
                DateTime.TryParse(st, out dt);

            return dt;
        }

        /// <summary>
        ///   Converts a string that can be used in an SQL query to the corresponding
        ///   <see cref="Guid"/>, that is, a global unique identifier.
        /// </summary>
        /// <param name="st">
        ///   The string to be converted.
        /// </param>
        /// <returns>
        ///   The converted identifier.
        /// </returns>
        /// <remarks>
        ///   If <paramref name="st"/> is <c>null</c> or an empty string, then
        ///   <see cref="Guid.Empty"/> is returned.
        /// </remarks>
        protected static Guid ToGuid(string st) {
            if (String.IsNullOrEmpty(st))
                return Guid.Empty;

            // Accepts the braced and the plain form. Any other text throws FormatException.
            return new Guid(st);
        }

        /// <summary>
        ///   Converts a string that can be used in an SQL query to the corresponding
        ///   <see cref="Version"/>, that is, a version number.
        /// </summary>
        /// <param name="st">
        ///   The string to be converted, e.g., "1.0.2.3".
        /// </param>
        /// <returns>
        ///   The converted version.
        /// </returns>
        /// <remarks>
        ///   If <paramref name="st"/> is <c>null</c> or an empty string, then the null
        ///   version { 0, 0, 0, 0 } is returned.
        /// </remarks>
        protected static Version ToVersion(string st) {
            if (String.IsNullOrEmpty(st))
                return new Version(0, 0, 0, 0);

            return new Version(st);
        }


        /// <summary>
        ///   Converts a string that can be used in an SQL query to the corresponding
        ///   <see cref="int"/>, that is, an integer.
        /// </summary>
        /// <param name="st">
        ///   The string to be converted, e.g., "127".
        /// </param>
        /// <returns>
        ///   The converted number.
        /// </returns>
        /// <remarks>
        ///   If <paramref name="st"/> is <c>null</c> or an empty string, then -1 is returned.
        /// </remarks>
        protected static int ToInt(string st) {
            // -1 marks an empty value, so valid stored ids must not themselves be -1.
            if (String.IsNullOrEmpty(st))
                return -1;

            // Parses with the current culture. Non-numeric text throws FormatException.
            return int.Parse(st);
        }

        /// <summary>
        ///   Converts a string that can be used in an SQL query to the corresponding
        ///   <see cref="CultureInfo"/>.
        /// </summary>
        /// <param name="st">
        ///   The string to be converted.
        /// </param>
        /// <returns>
        ///   The converted culture, i.e., a <see cref="CultureInfo"/> instance.
        /// </returns>
        /// <remarks>
        ///   If <paramref name="st"/> is <c>null</c> or an empty string, then
        ///   <see cref="CultureInfo.InvariantCulture"/> is returned.
        /// </remarks>
        protected static CultureInfo ToCultureInfo(string st) {
            if (String.IsNullOrEmpty(st))
                return CultureInfo.InvariantCulture;

            // An unknown culture name throws CultureNotFoundException.
            return new CultureInfo(st);
        }

        #endregion // SQL Conversion

        #endregion

        #region Instance Fields

        /// <summary>
        ///   The SQLite connection of the database.
        /// </summary>
        private SQLiteConnection _conn;


        /// <summary>
        /// Set once in the constructor. The folder is created there if it does not exist.
        /// </summary>
        private string _stFileStorageFolder;


        #endregion
    }
}
