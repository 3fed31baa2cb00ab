/*
 * Archives and restores the visualization styles a project uses. GetArchiveItemIds scans the
 * project's objects that are visual managers, resolves each configured style through the
 * repository, and returns each distinct style display name as an item id. SaveArchiveItem zips
 * every file in that style's folder into a temporary file and copies it to the archive stream.
 * ExtractArchiveItem reverses this. It writes the stream to a temporary zip and unpacks it into a
 * new temporary folder. It then compares that folder by file name and CRC32 with the installed
 * copy in the first repository source, and asks the handler whether to overwrite when they differ.
 * It installs from styledef.xml if allowed and deletes both temporary items.
 */
using System.Collections.Generic;
using System.IO;
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.Compression;
using PELTELOR.ElreVia.Compression.Checksums;
using PELTELOR.ElreVia.Compression.Zip;

namespace PELTELOR.ElreVia.VisualStyles
{

    [TypeGuid( "{594BD7CF-AEC4-4635-8CAB-D5EA34891332}" )]
    public class ProjectArchiveCategory : PELTELOR.ElreVia.ProjectArchive.IProjectArchiveCategory
    {

        /// <summary>
        /// A 4096-byte read buffer that every GetFileChecksum call reuses.
        /// </summary>
        static readonly byte[] s_buffer = new byte[4096];

        #region IProjectArchiveCategory Members

        /// <summary>
        /// Gets the category's name.
        /// </summary>
        public string Name
        {
            get
            {
                return Resources.Strings.ProjectArchiveCategoryName;
            }
        }

        /// <summary>
        /// Gets the category's description.
        /// </summary>
        public string Description
        {
            get
            {
                return Resources.Strings.ProjectArchiveCategoryDescription;
            }
        }

        /// <summary>
        /// Gets a value indicating whether category's archive items 
        /// should be selected when the "Archive all" command is invoked.
        /// </summary>
        public bool SelectByDefault
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the Archive Item Identifiers.
        /// </summary>
        /// <param name="nProjectHandle">The ElreVia project containing the archive items.</param>
        /// <returns>The archive item identifiers.</returns>
        public IEnumerable<string> GetArchiveItemIds( int nProjectHandle )
        {
            List<string> lstArchiveItemIds = new List<string>();

            // An object adds an id only if its type implements IVisualManagerObject and its view
            // settings implement IVisualManagerViewSettings5 with a style set.
            foreach( Guid objectId in Core.SystemInstances.ObjectMgr.GetAllObjects( nProjectHandle ) )
            {
                IMetaObjectStub metaObject = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectId);
                if( typeof( IVisualManagerObject ).IsAssignableFrom( metaObject.ObjectType ) )
                {
                    IVisualManagerObject vmo =
                        (IVisualManagerObject)Core.SystemInstances.ObjectMgr.GetObjectToRead( nProjectHandle, objectId ).Object;
                    IVisualManagerViewSettings5 vsettings = vmo.ViewSettings as IVisualManagerViewSettings5;
                    if( vsettings != null && vsettings.VisualizationStyle != null )
                    {
                        IRepositorySource source;
                        IVisualizationStyle style = Repository.Singleton.FindStyle( vsettings.VisualizationStyle, out source );
                        // Styles the repository cannot find are skipped. The Contains check keeps
                        // one id per style, in first-seen order, when several objects use the same
                        // style.
                        if( style != null && !lstArchiveItemIds.Contains( style.Identification.DisplayName ) )
                        {
                            lstArchiveItemIds.Add( style.Identification.DisplayName );
                        }
                    }
                }
            }

            return lstArchiveItemIds;
        }

        /// <summary>
        /// Gets the display name of the archive item with the specified identifier.
        /// </summary>
        /// <param name="stArchiveItemId">The identifier of the archive item.</param>
        /// <returns>The display name.</returns>
        public string GetArchiveItemDisplayName( string stArchiveItemId )
        {
            // Ids are already display names, so the id is shown unchanged.
            return stArchiveItemId;
        }

        /// <summary>
        /// All archive items have been saved; update stored paths if necessary.
        /// </summary>
        /// <param name="stProjectFilePath">The path of the saved archive file.</param>
        /// <param name="stArchiveItemIds">The archive item identifiers.</param>
        public void FinishArchiveItems( string stProjectFilePath, string[] stArchiveItemIds )
        {
        }

        /// <summary>
        /// Save the requested item into the supplied stream.
        /// </summary>
        /// <param name="nProjectHandle">The handle of the ElreVia project whose Archive Items are being saved.</param>
        /// <param name="stArchiveItemId">Identifier indicating the item being saved.</param>
        /// <param name="stream">Stream to receive the Archive Item data to save.</param>
        public void SaveArchiveItem( int nProjectHandle, string stArchiveItemId, Stream stream )
        {
            IRepositorySource source;
            IVisualizationStyle style = Repository.Singleton.FindStyle( stArchiveItemId, out source );
            // Only the folder holding the style's file matters. Its top-level files are archived,
            // and subfolders are not.
            string folder = Path.GetDirectoryName( source.GetFilePath( style.Identification ) );

            string [] paths = Directory.GetFiles( folder, "*.*" );
            string [] fileNames = new string[paths.Length];
            for( int i = 0; i < paths.Length; i++ )
            {
                // Entries are named by file name alone, so the zip is flat. For example, a path
                // ending in \Blue\styledef.xml is stored as styledef.xml.
                fileNames[i] = Path.GetFileName( paths[i] );
            }

            // Packing goes to a temporary path, which the finally block deletes even if packing or
            // copying throws.
            string tempZipName = Path.GetTempFileName();
            try
            {
                ZipHelper.Pack( tempZipName, paths, fileNames );
                using( FileStream tempZipFile = File.OpenRead( tempZipName ) )
                {
                    Utilities.CopyStream( tempZipFile, stream );
                }
            }
            finally
            {
                File.Delete( tempZipName );
            }
        }


        /// <summary>
        /// Computes a CRC32 over the whole file in 4096-byte chunks. FolderContentsEqual uses it to
        /// compare file contents.
        /// </summary>
        static long GetFileChecksum( string stPath )
        {
            Crc32 checksum = new Crc32();
            using( Stream stream = File.OpenRead( stPath ) )
            {
                int nBytesRead;
                while( ( nBytesRead = stream.Read( s_buffer, 0, s_buffer.Length ) ) > 0 )
                {
                    checksum.Update( s_buffer, 0, nBytesRead );
                }
            }
            return checksum.Value;
        }

        private string ExtractStreamToTempFile( Stream stream )
        {
            // GetTempFileName has already created an empty file, which FileMode.Create truncates.
            // The caller must delete the returned path.
            string stTempFile = Path.GetTempFileName();
            using( FileStream tempfile = File.Open( stTempFile, FileMode.Create ) )
            {
                Utilities.CopyStream( stream, tempfile );
            }
            return stTempFile;
        }

        private string ExtractZipToTempFolder( string stPath )
        {
            // A fresh GUID as the folder name keeps each extraction apart from earlier ones.
            string stTempFolder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
            Directory.CreateDirectory( stTempFolder );
            // The root is normalized to end in exactly one separator. Without it, the prefix test
            // below would also accept a sibling folder whose name starts with the same characters.
            string stTempFolderRoot = Path.GetFullPath( stTempFolder ).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar )
                + Path.DirectorySeparatorChar;
            ZipFile zip = null;
            try
            {
                zip = new ZipFile(stPath);

                foreach (ZipEntry zipEntry in zip)
                {
                    // Entry names with .. segments, or rooted names (which Path.Combine returns
                    // unchanged), resolve outside the root and are rejected before any file is
                    // written.
                    string stEntryPath = Path.GetFullPath( Path.Combine( stTempFolder, zipEntry.Name ) );
                    if( !stEntryPath.StartsWith( stTempFolderRoot, StringComparison.OrdinalIgnoreCase ) )
                    {
                        throw new InvalidDataException( "Archive entry '" + zipEntry.Name + "' lies outside the extraction folder." );
                    }

                    Stream zipStream = zip.GetInputStream(zipEntry);
                    using (FileStream out1 = File.Open(stEntryPath, FileMode.Create))
                    {
                        Utilities.CopyStream(zipStream, out1);
                    }
                }
            }
            catch
            {
                // On any failure the partly filled folder is removed before rethrowing, so the
                // caller never receives a folder to clean up.
                Directory.Delete( stTempFolder, true );
                throw;
            }
            finally
            {
                // Closes the zip on success and on failure.
                if (zip != null) zip.Close();
            }

            return stTempFolder;
        }

        private bool FolderContentsEqual( string stFolder1, string stFolder2 )
        {
            // Compares only top-level files, the same set SaveArchiveItem packs.
            string[] folder1Files = Directory.GetFiles( stFolder1 );
            string[] folder2Files = Directory.GetFiles( stFolder2 );
            if( folder1Files.Length != folder2Files.Length )
            {
                return false;
            }

            // Each list shares one folder prefix, so sorting orders both by file name. The names
            // are then matched pairwise, ignoring case.
            Array.Sort<string>( folder1Files );
            Array.Sort<string>( folder2Files );

            for( int i = 0; i < folder1Files.Length; ++i )
            {
                string stFile1 = Path.GetFileName( folder1Files[i] );
                string stFile2 = Path.GetFileName( folder2Files[i] );
                if( !stFile1.Equals( stFile2, StringComparison.OrdinalIgnoreCase ) )
                {
                    return false;
                }

                // Equal CRC32 values are taken to mean equal contents. For example, two folders
                // with the same two file names but one edited file differ at that file's checksum,
                // and the method returns false.
                long ulChecksum1 = GetFileChecksum( folder1Files[i] );
                long ulChecksum2 = GetFileChecksum( folder2Files[i] );
                if( ulChecksum1 != ulChecksum2 )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Extract the requested item from the supplied stream.
        /// </summary>
        /// <param name="stProjectFilePath">The path of the ElreVia project file.</param>
        /// <param name="stArchiveItemId">Identifier indicating the item being extracted.</param>
        /// <param name="stream">Stream containing the ArchiveItem definition to be extracted.</param>
        /// <param name="notifyHandler">Client specified callback.</param>
        /// <returns><see langword="true"/> to continue the extract process; <see langword="false"/> to abort the process.</returns>
        public bool ExtractArchiveItem(
            string stProjectFilePath,
            string stArchiveItemId,
            Stream stream,
            IExtractProjectArchiveNotifyHandler notifyHandler )
        {
            if( stArchiveItemId == null )
            {
                throw new ArgumentNullException( "stArchiveItemId" );
            }

            if( stream == null )
            {
                throw new ArgumentNullException( "stream" );
            }

            if( notifyHandler == null )
            {
                throw new ArgumentNullException( "notifyHandler" );
            }

            string stTempZipPath = null;
            string stTempExtractedFolderPath = null;

            try
            {
                stTempZipPath = ExtractStreamToTempFile( stream );
                stTempExtractedFolderPath = ExtractZipToTempFolder( stTempZipPath );

                // Sources[0] is both the install target and the only place searched for an
                // existing copy.
                IRepositorySource installFolder = Repository.Singleton.Sources[0];
                IVisualizationStyle styleInRepo = Repository.Singleton.FindStyle(
                    stArchiveItemId,
                    installFolder );
                // An absent style is installed without asking. An existing one defaults to No, so
                // identical contents are left alone and the method returns true.
                PromptOverwriteResult overwriteOption = ( styleInRepo == null )
                    ? PromptOverwriteResult.Yes
                    : PromptOverwriteResult.No;

                if( styleInRepo != null )
                {
                    string stRepoFolderPath = Path.GetDirectoryName( installFolder.GetFilePath( styleInRepo.Identification ) );
                    if( !FolderContentsEqual( stTempExtractedFolderPath, stRepoFolderPath ) )
                    {
                        if( notifyHandler != null )
                        {
                            overwriteOption = notifyHandler.PromptOverwrite( stArchiveItemId, null );
                        }

                        // No skips this item but continues the extract, and Cancel returns false
                        // to stop the whole process. Any other answer falls through to the install
                        // check.
                        switch( overwriteOption )
                        {
                            case PromptOverwriteResult.No:
                                return true;

                            case PromptOverwriteResult.Cancel:
                                return false;
                        }
                    }
                }

                if( overwriteOption == PromptOverwriteResult.Yes )
                {
                    // Installs from styledef.xml at the root of the extracted folder, which is
                    // where SaveArchiveItem's flat zip places that file.
                    Repository.Singleton.InstallVisualizationStyle(
                        installFolder,
                        Path.Combine( stTempExtractedFolderPath, "styledef.xml" ) );
                }
            }
            finally
            {
                // Cleanup also runs after the early returns, and only for temporary items that
                // were created. If unpacking failed, the folder path is still null because
                // ExtractZipToTempFolder already removed it.
                if( stTempZipPath != null )
                {
                    File.Delete( stTempZipPath );
                }

                if( stTempExtractedFolderPath != null )
                {
                    Directory.Delete( stTempExtractedFolderPath, true );
                }
            }
            return true;
        }

        #endregion
    }
}
