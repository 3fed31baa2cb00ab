using System;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.External;

namespace PELTELOR.ElreVia.LibManObject
{
    public partial class LibraryLoader
    {
        /// <summary>
        /// Loads the managed library (if not already loaded): opens its project read-only, a compiled
        /// library with the language model of its archive. Returns the exception on failure, null on
        /// success.
        /// </summary>
        internal Exception TryLoadLibrary(IManagedLibrary library, string stPath, string stProjectId, bool loadLMImmediately)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            if (stPath == null)
                throw new ArgumentNullException("stPath");
            return TryLoadLibraryProject(stPath, stProjectId ?? library.DisplayName, Guid.Empty, loadLMImmediately);
        }

        /// <summary>Loads the library project of the file (an unmanaged library), if not already loaded.</summary>
        internal Exception TryLoadLibrary(string stPath)
        {
            if (stPath == null)
                throw new ArgumentNullException("stPath");
            return TryLoadLibraryProject(stPath, Path.GetFileNameWithoutExtension(stPath), Guid.Empty, false);
        }

        /// <summary>Loads a library of another format, converted by the converter of the factory.</summary>
        internal Exception TryLoadLibrary(string stPath, Guid converterFactoryGuid)
        {
            if (stPath == null)
                throw new ArgumentNullException("stPath");
            return TryLoadLibraryProject(stPath, Path.GetFileNameWithoutExtension(stPath), converterFactoryGuid, false);
        }

        /// <summary>The project is opened with the id stDisplayName (the library's display name, or the
        /// id of a temporary library).</summary>
        private Exception TryLoadLibraryProject(string stPath, string stDisplayName, Guid converterFactoryGuid, bool loadLMImmediately)
        {
            // The canonical path is the key of the loaded libraries, not a path of the file system.
            string stKey = Common.CanonicalizePath(stPath);
            // A library already loaded, or being loaded further up (a dependency cycle), is not loaded again.
            if (_projectHandles.ContainsKey(stKey) || _currentlyLoading.Contains(stKey))
                return null;
            if (!File.Exists(stPath))
                return new FileNotFoundException(string.Format(Strings.CouldNotOpenLibrary, stDisplayName), stPath);
            _currentlyLoading.Add(stKey);
            IProject project = null;
            try
            {
                bool bCompiled = IsCompiledLibrary(stPath);
                Guid[] attributes = bCompiled
                    ? new Guid[] { ProjectAttributes.Library, ProjectAttributes.CompiledLibrary, ProjectAttributes.ReadOnly }
                    : new Guid[] { ProjectAttributes.Library, ProjectAttributes.ProvidesLanguageModel, ProjectAttributes.ReadOnly };
                if (converterFactoryGuid != Guid.Empty)
                {
                    string stConverted = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), Path.GetFileNameWithoutExtension(stPath) + ".library");
                    Directory.CreateDirectory(Path.GetDirectoryName(stConverted));
                    project = SystemInstances.Engine.Projects.ImportProject(stPath, stConverted, converterFactoryGuid, attributes);
                }
                else
                {
                    // A library project open already (a library object's, the element repository's) is taken as it is.
                    project = SystemInstances.Engine.Projects.GetProjectByPath(stPath);
                    if (project == null || !project.Library)
                        project = SystemInstances.Engine.Projects.OpenProject(stPath, stDisplayName, attributes);
                }
                if (bCompiled)
                {
                    ManagedLibraryNotLicensedException notLicensedException;
                    ProvideLanguageModelForCompiledLibrary(project, stDisplayName, loadLMImmediately, out notLicensedException);
                    if (notLicensedException != null)
                    {
                        project.Close();
                        return notLicensedException;
                    }
                }
                // The reference to the library file is the primary project's (of none while it is being opened).
                IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
                IFileReference fr = SystemInstances.Engine.FileReferenceManager.CreateExternalFile(null, primaryProject != null ? primaryProject.Handle : -1, Guid.Empty, false, Guid.Empty, stPath);
                fr.DataChanged += OnFileReferenceDataChanged;
                _projectHandles[stKey] = project.Handle;
                _fileReferences[stKey] = fr;
                return null;
            }
            catch (Exception ex)
            {
                if (project != null && !_projectHandles.ContainsKey(stKey))
                    project.Close();
                return ex;
            }
            finally
            {
                _currentlyLoading.Remove(stKey);
            }
        }
    }
}
