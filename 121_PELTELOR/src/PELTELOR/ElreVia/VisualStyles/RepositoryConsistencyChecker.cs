/*
 * Validates a repository folder against its format marker and the style definitions in its
 * subfolders, collecting messages instead of failing. Check first tests the repository name, then
 * runs DoChecks, which reads the format info of the root, applies root-level rules and hands each
 * nested folder to CheckSubDir. All three share one Errors list. An exception escaping DoChecks
 * outside CheckSubDir becomes one message and ends the remaining checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.VisualStyles.Resources;

namespace PELTELOR.ElreVia.VisualStyles
{
    internal class RepositoryConsistencyChecker
    {
        /// <summary>
        /// Collects formatted messages; ErrorMessages hands out an array copy, so later additions
        /// do not change a collection already returned.
        /// </summary>
        private class Errors
        {
            public void Add(string stPattern, params object[] args)
            {
                this._lstErrors.Add(string.Format(stPattern, args));
            }

            public ICollection<string> ErrorMessages
            { get { return this._lstErrors.ToArray(); } }

            private List<string> _lstErrors = new List<string>();
        }

        private string _stRootFolder;
        private string _stReposName;

        internal RepositoryConsistencyChecker(string stRootFolder, string stReposName)
        {
            if (stRootFolder == null)
                throw new ArgumentNullException("stRootFolder");

            if (stReposName == null)
                throw new ArgumentNullException("stReposName");

            _stRootFolder = stRootFolder;
            _stReposName = stReposName;
        }

        /// <summary>
        /// Returns true only when no message was recorded; an invalid name does not stop the folder
        /// checks, so one call can report both.
        /// </summary>
        internal bool Check(out IEnumerable<string> messages)
        {
            Errors e = new Errors();
            if (!Utilities.IsValidIdentifier(_stReposName))
                e.Add(Strings.InvalidRepositoryName, _stReposName);

            try { DoChecks(e); }
            catch (Exception ex) { e.Add("{0}", ex.Message); }

            messages = e.ErrorMessages;
            return e.ErrorMessages.Count == 0;
        }

        private void DoChecks(Errors errors)
        {
            // A root folder that does not exist yet is not an error.
            if (!Directory.Exists(this._stRootFolder))
                return;

            FormatInfo info = FormatInfo.FromFolder(this._stRootFolder);

            if (info == null)
            {
               // An existing but empty folder without format info is accepted, so a freshly
               // created repository passes before anything is written into it.
               if (Directory.GetFileSystemEntries(this._stRootFolder).Length == 0)
                   return;
               //format info file is missing but the directory is finally not empty 
               errors.Add(Strings.FormatInfoFileMissingOrInvalid, _stRootFolder);
               return;
            }
            // Only major version 1 is understood; any other stops the checks after a single
            // message.
            if (info.MajorVersion != 1)
            {
                errors.Add(Strings.InvalidRepositoryVersion, _stRootFolder);
                return;
            }

            // Minor version 0 is strict: the root may hold only the format info file, matched
            // ignoring case, and each style folder only its definition, referenced images and
            // thumbs.db. Minor 1 or higher skips these unexpected-file checks.
            bool bAllowAdditionalFiles = info.MinorVersion > 0;

            if (!bAllowAdditionalFiles)
            {
                foreach (string stFile in Directory.GetFiles(this._stRootFolder))
                {
                    if (!Path.GetFileName(stFile).Equals(FormatInfo.FormatInfoFile, StringComparison.OrdinalIgnoreCase))
                        errors.Add(Strings.UnexpectedFile, Path.GetFileName(stFile), Path.GetDirectoryName(stFile));
                }
            }

            // AllDirectories sends every nested folder, not only direct children, through
            // CheckSubDir.
            string[] vstSubdirs = Directory.GetDirectories(this._stRootFolder, "*", SearchOption.AllDirectories);
            foreach (string stSubdir in vstSubdirs)
                CheckSubDir(stSubdir, bAllowAdditionalFiles, errors);
        }


        private void CheckSubDir(string stDir, bool bAllowAdditionalFiles, Errors errors)
        {
            string[] vstFilesInfoFiles = Directory.GetFiles(stDir);
            // Folders holding only subfolders are skipped, so intermediate levels of the tree
            // produce no messages.
            if (vstFilesInfoFiles.Length == 0)
                return;

            Dictionary<string, object> filenames = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string stFile in vstFilesInfoFiles)
                filenames[Path.GetFileName(stFile)] = null;

            // Without styledef.xml each file in the folder is reported, whatever the minor
            // version.
            if (!filenames.ContainsKey("styledef.xml"))
            {
                foreach (string stFile in vstFilesInfoFiles)
                    errors.Add(Strings.UnexpectedFile, Path.GetFileName(stFile), Path.GetDirectoryName(stFile));

                return;
            }
            filenames.Remove("styledef.xml");

            const string SZ_XP_THUMBS = "thumbs.db";
            IVisualizationStyle style;
            string stPath;
            try{
                style = StylesParser.ParseFile(Path.Combine(stDir, "styledef.xml"));
                // The folder a style belongs in is derived from its identification; both paths are
                // normalized before comparing, and a definition stored elsewhere is reported
                // without checking that folder's other files.
                stPath = Utilities.NormalizePath(RepositorySource.FolderPathFromIdent(_stRootFolder, style.Identification), true);

                if (stPath != Utilities.NormalizePath(stDir, true))
                {
                    errors.Add(Strings.UnxpectedStyleDefinition, style.Identification.DisplayName, stDir);
                    return;
                }
                //all current files referenced in the style def file are allowed?
                foreach (IVisualizationStyleEntry oEntry in style.StyleEntries)
                {
                    if (oEntry.Type == VisualizationStyleEntryType.Image)
                        filenames.Remove(Path.GetFileName(((IVisualizationStyleImage)oEntry.Value).ImageFilePath));
                }

                if (!bAllowAdditionalFiles) 
                {
                    foreach (string stRest in filenames.Keys) 
                    {
                        if (!stRest.Equals(SZ_XP_THUMBS, StringComparison.OrdinalIgnoreCase))
                            errors.Add(Strings.UnexpectedFile, stRest, stDir);
                    }
                }
            }
            catch(Exception ex){
                // Any parse or path failure in this folder becomes one message naming the
                // definition file, and checking continues with the next folder.
                errors.Add(Strings.InvalidStylesDefinitionFile, Path.Combine(stDir, "styledef.xml"), ex.Message);
            }
        }
    }
}
