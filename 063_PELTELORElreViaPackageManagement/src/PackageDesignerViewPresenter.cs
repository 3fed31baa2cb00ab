/*
 * Runs the package designer window: it handles the view's events to create, open, edit, check,
 * save, install and uninstall a package. It keeps three things in step: the package object model
 * in Manager.Package, the tree view that mirrors it, and the working folder under the package base
 * directory. Each tree node carries its model object in Tag, and node texts are also used as
 * folder names, so GetParentPathStrings and GetItemPath work out file locations from the tree.
 * Opening a package moves string-table file references into the file table and can move files so
 * the folders match the tree, with the user asked at most once per load. Context menus are built
 * from element factories, and cut, copy and paste work on a cloned node that the presenter holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagement.Properties;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls;
using Component = PELTELOR.ElreVia.PackageManagement.Component;
using System.Drawing;
using PELTELOR.ElreVia.Compression;



namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// presenter class of the mvp pattern for the package designer
    /// </summary>
    internal partial class PackageDesignerViewPresenter : IPackageDesignerViewPresenter
    {
        #region private fields
        /// <summary>
        /// The view whose events are subscribed in the constructor; every tree, grid and prompt
        /// operation goes through it.
        /// </summary>
        private IPackageDesignerView _view;
        /// <summary>
        /// The design context, created once per presenter. The constructor also publishes it as
        /// Manager.PackageDesignContext, so other code reaches the same instance.
        /// </summary>
        private IPackageDesignContext _context;
        /// <summary>
        /// Set by a successful install, or on open when the engine already reports this package id
        /// and version as installed. Null after a new package, and uninstall does nothing while it
        /// is null.
        /// </summary>
        private IPackageInstallationContext _installationContext;
        /// <summary>
        /// Backs IsPackageInstalled, which SetInstallButtonsEnabled uses to enable exactly one of
        /// the install and uninstall buttons.
        /// </summary>
        private bool _bIsPackageInstalled = false;
        /// <summary>
        /// Three-state answer to the folder-adjustment question: null means not asked yet, true or
        /// false is the user's answer. LoadFileTable and CreateComponentTree share it, so one
        /// answer covers a whole load, and OnViewOpenPackage resets it to null.
        /// </summary>
        private System.Nullable<bool> _bAdaptPackageDirectories = null;
        /// <summary>
        /// True only while OnViewOpenPackage runs. Item_PathChanged checks it so that the path
        /// rewrites made while loading do not prompt for profile-change items.
        /// </summary>
        private bool _bLoadingPackage = false;
        /// <summary>
        /// One font instance shared by every tree node and menu item that this presenter creates.
        /// </summary>
        private readonly Font _font = new Font("Tahoma", 8.25f);
        /// <summary>
        /// Root folders that items were moved out of while CreateComponentTree relocated files.
        /// CreatePackageTree deletes them after the tree is built.
        /// </summary>
        private LList<string> _convertedDirectories = new LList<string>();
        /// <summary>
        /// The clipboard for cut, copy and paste: a clone of the node taken when it was copied or
        /// cut. It stays set after a paste, so the same node can be pasted more than once.
        /// </summary>
        private TreeNode _nodeToCopy = null;
        #endregion
        #region initialization
        /// <summary>
        /// The view must be fully constructed, because every event handler is attached here and the
        /// context is created before any handler can run. A cast failure at the
        /// PackageDesignContext assignment would stop construction before any handler is attached.
        /// </summary>
        internal PackageDesignerViewPresenter(IPackageDesignerView view)
        {
            _view = view;
            _context = Manager.PackageEngine.CreatePackageDesignContext();
            Manager.PackageDesignContext = (PackageDesignContext)_context;
            // The zipped and unzipped save events share SavePackage and differ only in its second
            // argument.
            _view.SavePackage += new FileOperationEventHandler(OnViewSavePackage);
            _view.SavePackageUnzipped += new FileOperationEventHandler(OnViewSavePackageUnzipped);
            _view.CheckPackage += new EventHandler(OnViewCheckPackage);
            _view.NewPackage += new EventHandler(OnViewNewPackage);
            _view.CreateFactories += new EventHandler(OnViewCreateFactories);
            _view.DeleteNode += new EventHandler(OnViewDeleteNode);
            _view.DisplayContextMenu += new EventHandler(OnViewDisplayContextMenu);
            _view.OpenPackage += new FileOperationEventHandler(OnViewOpenPackage);
            _view.TreeViewNodeCopy += new EventHandler(OnTreeViewNodeCopy);
            _view.TreeViewNodePaste += new EventHandler(OnTreeViewNodePaste);
            _view.TreeViewNodeCut += new EventHandler(OnTreeViewNodeCut);
            _view.TreeViewNodeDelete += new EventHandler(OnTreeViewNodeDelete);
            _view.InstallPackage += new EventHandler(OnInstallPackage);
            _view.UninstallPackage += new EventHandler(OnUninstallPackage);
            // The handler that adds a project archive's items to the selected component is not in the source.
            //_view.ArchiveToPackage += new FileOperationEventHandler(OnArchiveToPackage);
            // Registered on the whole application domain for as long as the domain runs, not only
            // while this designer is open.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        /// <summary>
        /// Writes the package folder as plain files instead of an archive; SavePackage explains how
        /// the target folder is chosen.
        /// </summary>
        private void OnViewSavePackageUnzipped(object sender, FileEventArgs e)
        {
            SavePackage(e.Filename, false);
        }

        /// <summary>
        /// Adds DeviceDescriptions from foreign formats to the Package Tree
        /// </summary>
        /// <param name="converter">The converter object for the foreign format</param>
        /// <param name="item">The selected device item of the whole package</param>
        /// <param name="stOriginFilename">The path to the origin file of the device</param>
        public void AddForeignDeviceDescriptions(IDeviceDescriptionConverter converter, IItem item, string stOriginFilename)
        {
            // Each description the converter yields becomes a device description file next to a
            // copy of the original source file. Index 0 reuses the given item and every later
            // index gets a new sibling item in the tree.
            for (int i = 0; i < converter.DeviceDescriptionCount; i++)
            {
                // The converter writes into this stream. A second stream is then built from its
                // buffer, using the write position as the length, so only the bytes actually
                // written are saved.
                ChunkedMemoryStream DeviceDescriptionStream = new ChunkedMemoryStream();
                converter.GetDeviceDescription(i, DeviceDescriptionStream);
                ChunkedMemoryStream DeviceDescriptionFile = new ChunkedMemoryStream(DeviceDescriptionStream.ToArray(), 0, (int)DeviceDescriptionStream.Position);
                FileInfo info = new FileInfo(stOriginFilename);
                string placeinPackage;
                if(i == 0)  //First LD/SL is always in a device item previously created, so add it to that item
                {
                    placeinPackage = System.IO.Path.GetDirectoryName(Manager.PackageDesignerViewPresenter.CreateFilePath(item, stOriginFilename, null, PackageDesignerFileOptions.archive));
                    DirectoryOperation.FileCopy(stOriginFilename, System.IO.Path.Combine(placeinPackage, System.IO.Path.GetFileName(stOriginFilename)));
                    // The output name is the source name with its extension swapped for the index
                    // plus ".devdesc.xml". For example, "drive.src" gives "drive-0.devdesc.xml"
                    // for the first description and "drive-1.devdesc.xml" for the second.
                    string path = System.IO.Path.Combine(placeinPackage, info.Name.Replace(info.Extension, "-" + i.ToString() + ".devdesc.xml"));
                    Manager.SaveStreamToFile(DeviceDescriptionFile, path);
                    // Common.HandleDeviceDescription takes the saved file and returns the full
                    // path that becomes the item's Path.
                    string fullPath = Common.HandleDeviceDescription(path, item);
                    ((DeviceDescriptionItem)item).Path = new Path(fullPath, false);
                }
                else    //If LD/SL are in other devices, add them to a new device in the same manufacturer
                {
                    
                    // The new item is placed under the tree parent of the original item's node, so
                    // it sits beside that item. Its file location is then derived from the new
                    // node's position.
                    DeviceDescriptionItem DeviceDescription = new DeviceDescriptionItem();
                    TreeNode newTreeNode = CreateTreeNode(DeviceDescription, DeviceDescription.Kind.ToString().Replace("Item", ""));
                    // The node is added to the tree before CreateFilePath runs on the line below.
                    // The directory worked out for the new item depends on finding it in the tree.
                    AddObjectToTree(Manager.GetNodeByTag(item, _view.Tree.Nodes).Parent, newTreeNode, null);
                    
                    placeinPackage = System.IO.Path.GetDirectoryName(Manager.PackageDesignerViewPresenter.CreateFilePath(DeviceDescription, stOriginFilename, null, PackageDesignerFileOptions.archive));
                    DirectoryOperation.FileCopy(stOriginFilename, System.IO.Path.Combine(placeinPackage, System.IO.Path.GetFileName(stOriginFilename)));
                    string path = System.IO.Path.Combine(placeinPackage, info.Name.Replace(info.Extension, "-" + i.ToString() + ".devdesc.xml"));
                    Manager.SaveStreamToFile(DeviceDescriptionFile, path);
                    string fullPath = Common.HandleDeviceDescription(path, DeviceDescription);
                    DeviceDescription.Path = new Path(fullPath, false);
                    // The PathChanged handler is attached only after Path has been assigned, so
                    // that assignment does not reach Item_PathChanged.
                    DeviceDescription.PathChanged += Item_PathChanged;
                }
                DeviceDescriptionStream.Close();
            }
        }
        
        /// <summary>
        /// Creates an instance of the given type.
        /// </summary>
        private object CreateInstance(Type type, string stPath)
        {
            // The handler is attached before Path is set. Assigning a non-empty path therefore
            // already raises Item_PathChanged for the new instance.
            object newInstance = Activator.CreateInstance(type);
            if(newInstance is IPathBasedItem && !string.IsNullOrEmpty(stPath))
            {
                ((IPathBasedItem)newInstance).PathChanged += Item_PathChanged;
                ((IPathBasedItem)newInstance).Path = new Path(stPath, false);
            }
            return newInstance;
        }

        /// <summary>
        /// Called when uninstalling a package.
        /// </summary>
        /// <param name="sender">The sender can be ignored.</param>
        /// <param name="e">The event arguments can be ignored.</param>
        private void OnUninstallPackage(object sender, EventArgs e)
        {
            // Uninstalling works only on the context kept from the last install or detected on
            // open. The flag and the buttons are updated in finally, whether or not the engine
            // call succeeds.
            if (_installationContext != null)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    Manager.PackageEngine.Uninstall(_installationContext);
                    SystemInstances.Engine.MessageService.Information(Resources.PackageSuccessfullyUninstalled);
                    _bIsPackageInstalled = false;
                }
                catch (Exception)
                { 
                    throw;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                    SetInstallButtonsEnabled();
                }
            }
        }

        /// <summary>
        /// Called when installing a new package.
        /// </summary>
        /// <param name="sender">The sender can be ignored.</param>
        /// <param name="e">The event arguments can be ignored.</param>
        private void OnInstallPackage(object sender, EventArgs e)
        {
            // Constraints are checked without the interactive flag used by OnViewCheckPackage. A
            // failed check skips the install without touching the cursor or the buttons.
            if (_context.CheckContraints(false, _view.Tree))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // The manifest is regenerated from the current model before the installation
                    // context is created. The install therefore reflects the latest edits rather
                    // than a manifest from an earlier save.
                    Manager.PackageEngine.CreatePackageManifest(Manager.Package);
                    _installationContext = Manager.PackageEngine.CreateContext(Manager.Package);
                    Manager.PackageEngine.Install(_installationContext);
                    SystemInstances.Engine.MessageService.Information(Resources.PackageSuccessfullyInstalled);
                    _bIsPackageInstalled = true;
                }
                catch (Exception)
                {
                    _bIsPackageInstalled = false;
                    throw;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                    SetInstallButtonsEnabled();
                }
            }
        }

        /// <summary>
        /// Deletes a selected tree view node.
        /// </summary>
        /// <param name="sender">The sender can be ignored.</param>
        /// <param name="e">The event arguments can be ignored.</param>
        private void OnTreeViewNodeDelete(object sender, EventArgs e)
        {
            if (CanDelete)
            {
                DeleteNode();
            }
        }

        /// <summary>
        /// Cuts a tree view node.
        /// </summary>
        /// <param name="sender">The sender can be ignored.</param>
        /// <param name="e">The event arguments can be ignored.</param>
        private void OnTreeViewNodeCut(object sender, EventArgs e)
        {
            if (CanCut)
            {
                Copy();
                CutNode();
            }
        }

        /// <summary>
        /// Removes the selected node from the model and the tree. Unlike DeleteNode, it deletes no
        /// folders and detaches no event handlers.
        /// </summary>
        private void CutNode()
        {
            object objToRemove = _view.TreeViewSelectedNode.Tag;
            // A root node is removed from the package itself. Any other node needs a container
            // parent, or an exception is thrown and nothing is removed.
            if (_view.TreeViewSelectedNode.Parent == null)
            {
                Manager.Package.RemoveObject(objToRemove);
                _view.Tree.Nodes.Remove(_view.TreeViewSelectedNode);
            }
            else if (_view.TreeViewSelectedNode.Parent.Tag is IContainerObject)
            {
                ((IContainerObject)_view.TreeViewSelectedNode.Parent.Tag).RemoveObject(_view.TreeViewSelectedNode.Tag);
                _view.TreeViewSelectedNode.Parent.Nodes.Remove(_view.TreeViewSelectedNode);
            }
            else
            {
                throw new Exception(Resources.RemoveOperationIsNotDefinedYet);
            }
        }

        /// <summary>
        /// Pastes a tree view node. Triggered by keyboard shortcut handling!
        /// </summary>
        /// <param name="sender">The sender can be ignored.</param>
        /// <param name="e">The event arguments can be ignored.</param>
        private void OnTreeViewNodePaste(object sender, EventArgs e)
        {
            if (CanPaste)
            {
                Paste();
            }
        }

        /// <summary>
        /// Pastes a fresh clone of the clipboard node under the selected node. Nothing happens if
        /// the selected object does not accept the clone's tag as a child.
        /// </summary>
        private void Paste()
        {
            if (_nodeToCopy != null)
            {
                // Only the first matching type in the chain below gets its change handler. A tag
                // that is both path-based and an online help item gets only PathChanged.
                TreeNode newNode = (TreeNode)_nodeToCopy.Clone();
                // add change events
                if(newNode.Tag is IPathBasedItem)
                    ((IPathBasedItem)newNode.Tag).PathChanged += new PathChangedEventHandler(Item_PathChanged);
                else if(newNode.Tag is OnlineHelpFileItem)
                    ((OnlineHelpFileItem)newNode.Tag).CultureChanged += new OnlineHelpFileItem.CultureChangedEventHandler(OnlineHelpFileItem_CultureChanged);
                else if(newNode.Tag is IExternalCode2)
                    ((IExternalCode2)newNode.Tag).PathChanged += new PathChangedEventHandler(Item_PathChanged);
                else if(newNode.Tag is AbstractResourceFileItem)
                    ((AbstractResourceFileItem)newNode.Tag).CultureChanged += new AbstractResourceFileItem.CultureChangedEventHandler(ResourceFileItem_CultureChanged);
                // The object is added to the parent model before its node is added to the tree.
                // AddObjectToTree then numbers the node text against the existing siblings.
                if (_view.TreeViewSelectedNode.Tag is IPackageDesignEntity && AcceptsChild((IPackageDesignEntity)_view.TreeViewSelectedNode.Tag, newNode.Tag))
                {
                    AddObjectToParent(_view.TreeViewSelectedNode.Tag, newNode.Tag);
                    AddObjectToTree(_view.TreeViewSelectedNode, newNode, null);
                }
            }
        }

        /// <summary>
        /// Only container objects can take children. Any other parent throws, which leaves the tree
        /// untouched because the caller adds the node afterwards.
        /// </summary>
        private void AddObjectToParent(object parent, object child)
        {
            if (parent is IContainerObject)
            {
                ((IContainerObject)parent).AddObject(child);
            }
            else
            {
                throw new Exception(Resources.AddOperationIsNotDefinedYet);
            }
        }

        /// <summary>
        /// Passes the decision to the parent entity; CanPaste and Paste both use this check.
        /// </summary>
        private bool AcceptsChild(IPackageDesignEntity parent, object child)
        {
            return (parent.AcceptsChild(child));
        }

        /// <summary>
        /// Copies a tree view node. Triggered by keyboard shortcut handling!
        /// </summary>
        /// <param name="sender">The sender can be ignored.</param>
        /// <param name="e">The event arguments can be ignored.</param>
        private void OnTreeViewNodeCopy(object sender, EventArgs e)
        {
            if (CanCopy)
            {
                Copy();
            }
        }

        /// <summary>
        /// Stores a clone rather than the selected node, so later changes to the tree node itself
        /// do not alter what gets pasted.
        /// </summary>
        private void Copy()
        {
            _nodeToCopy = (TreeNode)_view.TreeViewSelectedNode.Clone();
        }

        /// <summary>
        /// Called when the user tries to open a saved package.
        /// </summary>
        /// <param name="sender">The sender is the object triggered the event.</param>
        /// <param name="e">The file arguments contain the filename of the package to load.</param>
        private void OnViewOpenPackage(object sender, FileEventArgs e)
        {
            // The flag is cleared in finally, so a failed load does not leave profile-change
            // prompts switched off.
            _bLoadingPackage = true;
            try
            {
            Messages.Clear();
            // Resetting the answer means each open can ask the folder-adjustment question once
            // more, through LoadFileTable and CreateComponentTree.
            _bAdaptPackageDirectories = null;
            Package package = null;
            // The file stream stays open only while the engine loads the package.
            using (Stream packageStream = File.OpenRead(e.Filename))
            {
                try
                {
                    // A ".package" file, matched case-insensitively, is read as a compressed
                    // archive. Any other file is taken to be inside an extracted package folder.
                    if (System.IO.Path.GetExtension(e.Filename).ToLowerInvariant() == ".package")
                    {
                        package = (Package)Manager.PackageEngine.LoadCompressedPackage(packageStream);
                    }
                    else
                    {
                        // The whole folder holding the chosen file is copied into a new temporary
                        // folder with a GUID name, and the package is loaded from that copy.
                        string stTemp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
                        if (!Directory.Exists(stTemp))
                        {
                            Directory.CreateDirectory(stTemp);
                        }
                        // Copies the folder of the chosen file, including sibling files, not just
                        // the file itself.
                        DirectoryOperation.CopyFolder(new FileInfo(e.Filename).DirectoryName, stTemp);
                        package = (Package)Manager.PackageEngine.LoadExtractedPackage(packageStream, stTemp);
                    }
                }
                catch(UnauthorizedAccessException)
                {
                    throw new Exception(Resources.ErrorFileCouldNotBeAccessed);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            // File table migration runs before the tree is built. CreateComponentTree reads the
            // folder answer that LoadFileTable may already have set.
            if (package != null)
            {
                // Marks the package installed only when the engine reports one with the same id
                // and version. The context found here is what a later uninstall uses.
                _installationContext = Manager.PackageEngine.GetInstalledPackage(package.Id, package.Version);
                _bIsPackageInstalled = (_installationContext != null);
                Manager.Package = package;
                LoadFileTable(package);
                CreatePackageTree(package);
            }
            SetInstallButtonsEnabled();
            }
            finally
            {
                _bLoadingPackage = false;
            }
        }

        /// <summary>
        /// Keeps the two buttons mutually exclusive, both driven by IsPackageInstalled.
        /// </summary>
        private void SetInstallButtonsEnabled()
        {
            _view.InstallButtonEnabled = !IsPackageInstalled;
            _view.UninstallButtonEnabled = IsPackageInstalled;
        }

        /// <summary>
        /// Moves the package file into a new subdirectory and changes the file table accordingly.
        /// If we do not find any $ string signs, no action will be taken at all.
        /// </summary>
        /// <param name="stId">The string id of the file table entry.</param>
        /// <param name="field">The localized file path.</param>
        /// <param name="bAdjustFolderStructure">True to move the packaged file into a new directory and update the paths in the file table, else false.</param>
        private void AddFileTableEntry(string stId, ILocalizedPath field, bool bAdjustFolderStructure)
        {
            //We have to set the neutral file first, cause we are getting the CultureInfo-String value from there for the localized files!
            //But before we actually have to move them now into the actual directory structure.
            string fileDirectory = null;
            // Moves one string-table entry, neutral path and localizations, into the file table
            // under the same id. When bAdjustFolderStructure is set, the files are also copied
            // into a folder created for that id.
            string neutralFilePath = null;

            // The neutral file is recorded first, as the existing comment above explains. Every
            // localized copy then goes into the same fileDirectory.
            if(bAdjustFolderStructure)
            {
                fileDirectory = DirectoryOperation.CreateLocalizedFilesDirectory(stId);
                neutralFilePath = DirectoryOperation.CopyLocalizedFile(new NeutralCulture(), fileDirectory, Manager.Package.StringTable.GetNeutralString(stId));
                Manager.Package.FileTable.SetNeutralString(stId, neutralFilePath);
            }
            else
            {
                Manager.Package.FileTable.SetNeutralString(stId, field.NeutralPath.ToString());
            }

            // The localizations come from the string table, so this must run before the entry is
            // deleted at the end.
            Dictionary<CultureInfo, string> dicCultureInfoToTranslatedPath = Manager.Package.StringTable.GetLocalizations(stId);
            string localizedFile;
            foreach(KeyValuePair<CultureInfo, string> item in dicCultureInfoToTranslatedPath)
            {
                if(bAdjustFolderStructure)
                {
                    localizedFile = DirectoryOperation.CopyLocalizedFile(item.Key, fileDirectory, item.Value);

                    //make a relative path
                    if (System.IO.Path.IsPathRooted(localizedFile))
                    {
                        // Rooted paths are made relative to the package base directory before
                        // being stored. Relative paths are stored unchanged.
                        localizedFile = DirectoryOperation.GetRelativePath(Manager.Package.BaseDirectory, localizedFile);
                    }
                    Manager.Package.FileTable.SetLocalizedString(stId, item.Key, localizedFile);
                }
                else
                {
                    Manager.Package.FileTable.SetLocalizedString(stId, item.Key, item.Value);
                }
            }
            // Once the neutral and localized values are in the file table, the string-table entry
            // is removed, so the id lives in only one table.
            Manager.Package.StringTable.DeleteEntry(stId);
        }

        /// <summary>
        /// Loads all path object entries into the file table from the path object.
        /// All included user strings are removed from the string table!
        /// </summary>
        /// <param name="objectToCheck">The object which should be checked for path objects (all nested too!).</param>
        private void LoadFileTable(object objectToCheck)
        {
            // Looks only at the public instance properties of the object passed in; nested objects
            // are not visited. A property counts when its type name matches ILocalizedPath and it
            // is browsable.
            PropertyInfo[] properties = objectToCheck.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            try
            {
                //convert properties to path, if any and add to filetable
                foreach(PropertyInfo info in properties.Where(p => p.PropertyType.Name == typeof(ILocalizedPath).Name && Serializer.IsBrowsable(p)).ToList())
                {
                    object property = info.GetValue(objectToCheck, null);
                    // A value starting with "$" refers to a string-table id; the characters after
                    // the "$" are the id.
                    if(property != null && property.ToString().StartsWith("$"))
                    {
                        // The neutral path is split on "/". For example, "docs/en/a.pdf" gives
                        // three parts, and "docs" is the root folder tested below.
                        string[] values = ((ILocalizedPath)property).NeutralPath.ToString().Split('/');
                        //If first section of a path equals the plugin folder -> do not show the message
                        if(values != null && values.Length > 1 && values[0] != new DirectoryInfo(DirectoryOperation.LocalizedFilesPath).Name)
                        {
                            // The user is asked only when the path has more than one part and its
                            // first folder is not the localized-files folder. The answer is kept
                            // in the shared field.
                            if(!_bAdaptPackageDirectories.HasValue)
                                _bAdaptPackageDirectories = (Core.PromptResult.Yes == _view.ShowMessage(Properties.Resources.AdjustPackageFolderMessageText, Properties.Resources.AdjustPackageFolderMessageCaption, Core.PromptChoice.YesNo, Core.PromptResult.Yes));
                        }
                        // The entry is migrated whether or not the user was asked. Only a stored
                        // "yes" turns on the folder move.
                        AddFileTableEntry(property.ToString().Substring(1), (ILocalizedPath)property, _bAdaptPackageDirectories != null && _bAdaptPackageDirectories.Value);

                        //Delete the root directory if we are actually adjusting files and a subdirectory is used and the root directory is not used by a relative path
                        if(values != null && values.Length > 1 && _bAdaptPackageDirectories != null && _bAdaptPackageDirectories.Value)
                        {
                            // After moving files, the old root folder under the base directory is
                            // deleted, unless a non-"$" localized path on the same object still
                            // resolves into that folder.
                            string stRootDirectory = System.IO.Path.Combine(Manager.Package.BaseDirectory, values[0]);
                            if(Directory.Exists(stRootDirectory) && !this.IsDirectoryUsedOnRelativePaths(objectToCheck, typeof(ILocalizedPath), stRootDirectory))
                                Directory.Delete(stRootDirectory, true);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception ends the scan at that property and is shown as an error.
                // Properties not yet processed stay in the string table.
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        /// <summary>
        /// Checks if the given directory is used on other relative paths of the passed object.
        /// </summary>
        /// <param name="objectToCheck">Object to check for the used relative path.</param>
        /// <param name="type">Type of the property to be checked.</param>
        /// <param name="stDirectory">The full directory of the file (e.g. C:\test)</param>
        /// <returns>True, if directory is used by another relative path.</returns>
        private bool IsDirectoryUsedOnRelativePaths(object objectToCheck, Type type, string stDirectory)
        {
            // Only ILocalizedPath properties whose value is not a "$" reference are checked. Each
            // value is combined with the base directory, and the directory of that file is
            // compared with stDirectory.
            bool bReturn = false;

            PropertyInfo[] properties = objectToCheck.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach(PropertyInfo info in properties.Where(p => p.PropertyType.Name == type.Name && Serializer.IsBrowsable(p)).ToList())
            {
                object property = info.GetValue(objectToCheck, null);
                if(type == typeof(ILocalizedPath) && property != null && !property.ToString().StartsWith("$"))
                {
                    // An exact string comparison against the normalized FullName. A match needs
                    // stDirectory in the same form and case; for example "C:\pkg\docs" matches a
                    // value "docs\a.pdf" when the base directory is "C:\pkg".
                    if(stDirectory == new FileInfo(System.IO.Path.Combine(Manager.Package.BaseDirectory, property.ToString())).Directory.FullName)
                    {
                        bReturn = true;
                    }
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Creates a TreeNode and displays it as a context menu. Child IPackageDesignEntity instances of the currently selected tree node will be checked
        /// whether they accept the context menu's items as a child.
        /// </summary>
        /// <param name="sender">The sender can be ignored.</param>
        /// <param name="e">The event arguments can be ignored.</param>
        private void OnViewDisplayContextMenu(object sender, EventArgs e)
        {
            // The menu is rebuilt each time it is requested, so the enabled states reflect the
            // current selection and clipboard. A null result, when nothing is selected, leaves the
            // tree with no context menu.
            _view.Tree.ContextMenuStrip = CreateContextMenu();
        }

        /// <summary>
        /// Deletes the currently selected tree view node.
        /// </summary>
        /// <param name="sender">The sender can be ignored.</param>
        /// <param name="e">The event arguments can be ignored.</param>
        private void OnViewDeleteNode(object sender, EventArgs e)
        {
            DeleteNode();
        }

        /// <summary>
        /// Fills the context menu.
        /// </summary>
        /// <param name="sender">The sender can be ignored.</param>
        /// <param name="e">The event arguments can be ignored.</param>
        private void OnViewCreateFactories(object sender, EventArgs e)
        {
            // The factories created here feed every context menu; CreateContextMenu reads them
            // from the view.
            _view.Factories = _context.CreateFactories();
        }

        /// <summary>
        /// Called when the user tries to create a new package.
        /// </summary>
        /// <param name="sender">The sender can be ignored.</param>
        /// <param name="e">The event arguments can be ignored.</param>
        private void OnViewNewPackage(object sender, EventArgs e)
        {
            CreateNewPackage();
        }

        /// <summary>
        /// Called when the user tries to check the package.
        /// </summary>
        /// <param name="sender">The sender can be ignored.</param>
        /// <param name="e">The event arguments can be ignored.</param>
        private void OnViewCheckPackage(object sender, EventArgs e)
        {
            // The same constraint check that saving and installing use, run with the flag set to
            // true.
            _context.CheckContraints(true, _view.Tree);
        }

        /// <summary>
        /// Called when the user tries to save the package.
        /// </summary>
        /// <param name="sender">The sender is the object triggered the event.</param>
        /// <param name="e">The event file arguments contain the filename of the package to save.</param>
        private void OnViewSavePackage(object sender, FileEventArgs e)
        {
            SavePackage(e.Filename, true);
        }

        /// <summary>
        /// Validates the model, writes the manifest into the base directory, then zips or copies
        /// that directory to the target. Outcomes are reported through the message service rather
        /// than by return value.
        /// </summary>
        private void SavePackage(string filename, bool bZipped)
        {
            bool bErrorOccured = false;
            Cursor.Current = Cursors.WaitCursor;
            // Empty folders are removed before validation, so they are neither checked nor
            // shipped.
            DirectoryOperation.DeleteEmptyDirectories(Manager.Package.BaseDirectory);
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("Filename");
            }

            // A failed check only shows a generic error. The manifest is not rewritten and nothing
            // is written to the target.
            if (_context.CheckContraints(false, _view.Tree))
            {
                Manager.PackageEngine.CreatePackageManifest(Manager.Package);
                // ZipUtil.ZipDirectory reports failure through its return value, which chooses
                // between the error and success messages.
                if(bZipped)
                {
                    if (!ZipUtil.ZipDirectory(Manager.Package.BaseDirectory, filename, true))
                        SystemInstances.Engine.MessageService.Error(Resources.ErrorDuringZip);
                    else
                        SystemInstances.Engine.MessageService.Information(Resources.PackageSuccesfullyCreated);
                }
                else
                {
                    try
                    {
                        // An existing directory target receives the package folder directly. For a
                        // file name, its parent directory is used; for example "C:\out\pkg.xml"
                        // copies into "C:\out".
                        if(DirectoryOperation.IsDirectory(filename))
                        {
                            DirectoryOperation.CopyFolder(Manager.Package.BaseDirectory, filename);
                        }
                        else
                        {
                            // Copy errors are shown with their message and suppress the success
                            // notice; they are not rethrown.
                            string stDirectory = System.IO.Path.GetDirectoryName(filename);
                            DirectoryOperation.CopyFolder(Manager.Package.BaseDirectory, stDirectory);
                        }
                    }
                    catch(Exception ex)
                    {
                        SystemInstances.Engine.MessageService.Error(Resources.ErrorDuringCopy + ex.Message);
                        bErrorOccured = true;
                    }
                    if(!bErrorOccured)
                        SystemInstances.Engine.MessageService.Information(Resources.PackageSuccesfullyCreated);
                }
            }
            else
                SystemInstances.Engine.MessageService.Error(Resources.PackageCreationError);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Answers a failed assembly lookup from the assemblies already loaded in the domain that
        /// raised it. It returns the first whose full name equals the requested name exactly;
        /// returning null lets the lookup fail as usual. The domain's list includes assemblies
        /// loaded with Assembly.LoadFrom, as in Item_PathChanged.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            AppDomain dom = (AppDomain)sender;
            foreach(Assembly ass in dom.GetAssemblies())
            {
                if(ass.FullName == args.Name)
                    return ass;
            }
            return null;
        }

        /// <summary>
        /// Starts over with an empty package holding one default component, and clears any
        /// installation state.
        /// </summary>
        private void CreateNewPackage()
        {
            Messages.Clear();
            // The previous package's working folder is deleted recursively before the new package
            // is created, and any unsaved content in it is lost.
            if(Manager.Package != null && Directory.Exists(Manager.Package.BaseDirectory))
                Directory.Delete(Manager.Package.BaseDirectory, true);
            // The context supplies the new package; it must be assigned to Manager.Package before
            // the component is built, because the component takes it as owner.
            Package newPackage = (Package)_context.CreateNewPackage();
            Manager.Package = newPackage;
            
            //Default Group 0: General
            Component group0 = new Component(Manager.Package);
            // The id comes from the design context published as Manager.PackageDesignContext,
            // which is the same object as _context.
            group0.Id = Manager.PackageDesignContext.GetUniqueId();
            newPackage.AddObject(group0);
            _installationContext = null;
            _bIsPackageInstalled = false;
            CreatePackageTree(Manager.Package);
            SetInstallButtonsEnabled();
        }

        /// <summary>
        /// Rebuilds the whole tree and both table grids from the package. Because a component
        /// node's parent is the package node, AddObjectToTree puts components and target directory
        /// definitions at root level just before the string table node.
        /// </summary>
        private void CreatePackageTree(Package package)
        {
            _view.Tree.Nodes.Clear();
            _view.StringTableControl = new TableControl(Manager.Package.StringTable, _view, DataGridViewValueColumnTypes.TextBox);
            _view.StringTableControl.Dock = DockStyle.Fill;
            _view.FileTableControl = new TableControl(Manager.Package.FileTable, _view, DataGridViewValueColumnTypes.Button);
            _view.FileTableControl.Dock = DockStyle.Fill;
            _view.PropertyGrid.SelectedObject = package;
            TreeNode packageNode = CreateTreeNode(package, "General");
            // The package node goes first. The two table nodes are appended after it, and later
            // root-level insertions are positioned relative to the string table node.
            _view.Tree.Nodes.Insert(0, packageNode);
            _view.Tree.SelectedNode = packageNode;
            TreeNode stringTableNode = CreateTreeNode(package.StringTable, typeof(StringTable).Name);
            _view.Tree.Nodes.Add(stringTableNode);
            TreeNode fileTableNode = CreateTreeNode(package.FileTable, typeof(FileTable).Name);
            _view.Tree.Nodes.Add(fileTableNode);
            // Building the component tree can move files; the root folders it empties are recorded
            // in _convertedDirectories.
            CreateComponentTree(package.Components.Cast<Component>().ToArray(), packageNode);
            CreateTargetDirectoryDefinitionsTree(package.GetTargetDirectoryDefinitions(), packageNode);
            // The emptied root folders are deleted only after the whole tree is built, so no item
            // still being processed reads from a deleted folder.
            foreach(string stPath in _convertedDirectories)
            {
                if(Directory.Exists(stPath))
                    Directory.Delete(stPath, true);
            }
        }

        /// <summary>
        /// Adds one node per definition. The node text is the type name, numbered by
        /// AddObjectToTree when siblings already exist.
        /// </summary>
        private void CreateTargetDirectoryDefinitionsTree(ITargetDirectoryDefinition[] targetDirectoryDefinitions, TreeNode pn)
        {
            if(targetDirectoryDefinitions != null && targetDirectoryDefinitions.Length > 0)
            {
                foreach(ITargetDirectoryDefinition item in targetDirectoryDefinitions)
                {
                    TargetDirectoryDefinition tdd = (TargetDirectoryDefinition)item;
                    TreeNode tn = CreateTreeNode(tdd, tdd.GetType().Name);
                    AddObjectToTree(pn, tn, tn.Text);
                }
            }
        }

        /// <summary>
        /// Builds the nodes for each component, its items, dependencies, child components and
        /// post-install actions, recursing for child components. When the user agrees, it also
        /// moves path-based item files so their folders match the node texts.
        /// </summary>
        private void CreateComponentTree(Component[] components, TreeNode parentNode)
        {
            TreeNode installationProcessInfoNode = null;
            TreeNode uninstallationProcessInfoNode = null;
            foreach (Component component in components)
            {
                // A component loaded without a profile selection list gets an empty one, so later
                // code can use it without a null check.
                if (component.ProfileSelectionList == null)
                {
                	component.ProfileSelectionList = new ProfileSelectionList();
                }
                TreeNode componentNode = CreateTreeNode(component, typeof(Component).Name);
                AddObjectToTree(parentNode, componentNode, null);
                if (component.Items != null && component.Items.Length > 0)
                {
                    foreach (IItem item in component.Items)
                    {
                        // Each item node is added before its path is examined, because the target
                        // folder below is derived from this node's text and ancestors.
                        TreeNode itemsNode = CreateTreeNode(item, item.Kind.ToString());
                        AddObjectToTree(componentNode, itemsNode, null);
                        // Only items with an InsertionPath and no InsertionPath2 are converted, so
                        // an item that already has InsertionPath2 is left as it is.
                        if(item is AddMenuCommandItem && (item as AddMenuCommandItem).InsertionPath2 == null && (item as AddMenuCommandItem).InsertionPath != null)
                            ((AddMenuCommandItem)item).InsertionPath2 = ConvertInsertionPathToInsertionPath2((AddMenuCommandItem)item);
                        // add change events
                        if (item is IPathBasedItem)
                        {
                            ((IPathBasedItem)item).PathChanged += new PathChangedEventHandler(Item_PathChanged);
                            //Check the used file paths
                            string[] paths = null;
                            // Ancestor texts come nearest first, then the item's own node text is
                            // put in front. For node "X" under root component "Component 2", dirs
                            // is ["X", "Component 2"].
                            LList<string> dirs = new LList<string>(this.GetParentPathStrings(item));
                            TreeNode parentNodeTN = Manager.GetNodeByTag(item, this._view.Tree.Nodes);
                            if (parentNodeTN != null)
                                dirs.Insert(0, parentNodeTN.Text);
                            else
                                dirs.Insert(0, item.GetType().Name.Replace("Item", ""));

                            // Walking dirs backwards gives the folders top-down. For the example
                            // above, usedDirectoryNames is ["Component 2", "X"] and stNewFileName
                            // is base\Component 2\X.
                            LList<string> usedDirectoryNames = new LList<string>();
                            string stNewFileName = Manager.Package.BaseDirectory;
                            // The walk order matches the order in which the folders nest on disk.
                            for(int i = dirs.Count() - 1; i >= 0; i--)
                            {
                                usedDirectoryNames.Add(dirs[i]);
                                stNewFileName = System.IO.Path.Combine(stNewFileName, dirs[i]);
                            }

                            // With the new directory structure with the file table, we have to ask 
                            // for changing the directory structure, if we have a different depth
                            // than 1.
                            if (((IPathBasedItem)item).Path.ToString().Contains(@"\"))
                                paths = ((IPathBasedItem)item).Path.ToString().Split(new char[] { '\\' });
                            else if (((IPathBasedItem)item).Path.ToString().Contains(@"/"))
                                paths = ((IPathBasedItem)item).Path.ToString().Split(new char[] { '/' });
                            // The question is asked at most once per load, and only for a path
                            // with at least one separator. A path without a separator leaves paths
                            // null and is never moved.
                            if (!_bAdaptPackageDirectories.HasValue)
                            {
                                if(paths != null && paths.Length > 1)
                                {
                                    // The user is asked when the tree is deeper than the stored
                                    // path, or when any leading folder differs. For example
                                    // "Component 2/X/a.dll" matches ["Component 2", "X"], while
                                    // "lib/a.dll" differs at "lib".
                                    if(usedDirectoryNames.Count > paths.Count())
                                        _bAdaptPackageDirectories = (Core.PromptResult.Yes == _view.ShowMessage(Properties.Resources.AdjustPackageFolderMessageText, Properties.Resources.AdjustPackageFolderMessageCaption, 
                                        Core.PromptChoice.YesNo, Core.PromptResult.Yes));
                                    else
                                    {
                                        // Only the first usedDirectoryNames.Count segments are
                                        // compared; the file name and deeper folders are not
                                        // checked.
                                        for(int i = 0; i < usedDirectoryNames.Count; i++)
                                        {
                                            if(usedDirectoryNames[i] != paths[i])
                                            {
                                                _bAdaptPackageDirectories = (Core.PromptResult.Yes == _view.ShowMessage(Properties.Resources.AdjustPackageFolderMessageText, Properties.Resources.AdjustPackageFolderMessageCaption, 
                                                    Core.PromptChoice.YesNo, Core.PromptResult.Yes));
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // The move runs only after an explicit "yes" and only for items whose
                            // path has a separator.
                            if(paths != null && _bAdaptPackageDirectories != null && _bAdaptPackageDirectories.Value)
                            {
                                // delete old path, because we create a new one. Else we would have
                                // the old file in the base directory
                                string stRootDirectory = System.IO.Path.Combine(Manager.Package.BaseDirectory, paths[0]);

                                if (paths.Length > 0)
                                {
                                    // stFilepath is the current location under the base directory,
                                    // and stNewFilepath starts as the target folder derived from
                                    // the tree.
                                    string stFilepath = System.IO.Path.Combine(Manager.Package.BaseDirectory, ((IPathBasedItem)item).Path.ToString());
                                    string stNewFilepath = stNewFileName;

                                    FileInfo file = null;
                                    DirectoryInfo directory = null;
                                    if (DirectoryOperation.IsDirectory(stFilepath))
                                        directory = new DirectoryInfo(stFilepath);
                                    else
                                        file = new FileInfo(stFilepath);

                                    // Despite the names, fullNameOld holds the target folder and
                                    // fullNameNew holds the folder currently holding the item. For
                                    // a directory item, that folder is the item path itself.
                                    string fullNameOld = new DirectoryInfo(stNewFilepath).FullName;
                                    string fullNameNew = directory != null ? directory.FullName : file.DirectoryName;

                                    // If the item already sits in its target folder, the rest of
                                    // this item's processing is skipped.
                                    if(object.Equals(fullNameOld, fullNameNew))
                                        continue;

                                    // The current root folder is marked for deletion unless the
                                    // target lies inside it. A separator is appended to both sides
                                    // so that "Comp" is not treated as containing "Component 2".
                                    if (!_convertedDirectories.Contains(stRootDirectory) && !(fullNameOld + System.IO.Path.DirectorySeparatorChar).StartsWith(new DirectoryInfo(stRootDirectory).FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                                        _convertedDirectories.Add(stRootDirectory);

                                    // The target folder must exist before any of the copy branches
                                    // below write into it.
                                    if (!Directory.Exists(stNewFilepath))
                                        Directory.CreateDirectory(stNewFilepath);

                                    if (paths.Length == 1)
                                    {
                                        DirectoryOperation.FileCopy(((IPathBasedItem)item).Path.ToString(), System.IO.Path.Combine(stNewFilepath, System.IO.Path.GetFileName(stFilepath)));
                                    }
                                    else if (paths.Length > 1)
                                    {
                                        // Plug-in items are checked with
                                        // Common.CheckAssemblyReferences. When that reports a file
                                        // that is not a plug-in, the whole current folder is
                                        // copied instead, and copy failures are ignored.
                                        if (item is IPlugInItem)
                                        {
                                            try
                                            {
                                                // Common.CheckAssemblyReferences is given the
                                                // current file path. The item's new path is still
                                                // set to the target folder plus the file name.
                                                Common.CheckAssemblyReferences(item, stFilepath, true, true);
                                            }
                                            catch(Core.Components.FileIsNotAPlugInException)
                                            {
                                                // The fallback copies the whole folder, so companion
                                                // files travel with the item.
                                                try
                                                {
                                                    DirectoryOperation.CopyFolder(fullNameNew, stNewFilepath);
                                                }
                                                catch
                                                {
                                                    //ignore, because this is not a mandatory plugin
                                                }
                                            }

                                            stNewFilepath = System.IO.Path.Combine(stNewFilepath, System.IO.Path.GetFileName(stFilepath));
                                        }
                                        else if (item is IDeviceDescriptionItem)
                                        {
                                            // Device descriptions, visualization styles and
                                            // visualization extensions each go through their own
                                            // Common helper, which returns the new path to store.
                                            stNewFilepath = Common.HandleDeviceDescription(stFilepath, item);
                                        }
                                        else if (item is IFolderItem)
                                        {
                                            //Copy complete folder and its contents
                                            stNewFilepath = System.IO.Path.Combine(stNewFilepath, (item as IFolderItem).Path.ToString());
                                            // A folder item's own path is added to the target
                                            // folder, and the whole folder is copied there.
                                            DirectoryOperation.CopyFolder(stFilepath, stNewFilepath);
                                        }
                                        else if (item is IVisualizationStyleItem)
                                        {
                                            stNewFilepath = Common.HandleVisuStyle(stFilepath, item);
                                        }
                                        else if (item is IVisualizationExtensionItem)
                                        {
                                            stNewFilepath = Common.HandleVisuExtension(stFilepath, item);
                                        }
                                        else
                                        {
                                            // For other items, the first stored segment is
                                            // replaced by the target folder and the remaining
                                            // segments are rebuilt below it. For example,
                                            // "lib/sub/a.txt" becomes target\sub\a.txt, with "sub"
                                            // created as needed and an existing file left alone.
                                            for (int iIndex = 1; iIndex < paths.Length; iIndex++)
                                            {
                                                stNewFilepath = System.IO.Path.Combine(stNewFilepath, paths[iIndex]);
                                                if(iIndex + 1 == paths.Length)
                                                {
                                                    if(!File.Exists(stNewFilepath))
                                                        DirectoryOperation.FileCopy(stFilepath, stNewFilepath);
                                                }
                                                else
                                                {
                                                    if(!Directory.Exists(stNewFilepath))
                                                        Directory.CreateDirectory(stNewFilepath);
                                                }
                                            }
                                        }
                                        ((IPathBasedItem)item).Path = new Path(stNewFilepath, false);
                                    }
                                }
                            }
                        }

                        // External call items get child nodes for their installation and
                        // uninstallation process info, but only for those parts that are set.
                        if (item is IExternalCallItem)
                        {
                            installationProcessInfoNode = CreateTreeNode(((IExternalCallItem)item).Installation, "Installation");
                            if (installationProcessInfoNode != null && installationProcessInfoNode.Tag != null)
                            {
                                AddObjectToTree(itemsNode, installationProcessInfoNode, installationProcessInfoNode.Text);
                            }
                            uninstallationProcessInfoNode = CreateTreeNode(((IExternalCallItem)item).Uninstallation, "Uninstallation");
                            if (uninstallationProcessInfoNode != null && uninstallationProcessInfoNode.Tag != null)
                            {
                                AddObjectToTree(itemsNode, uninstallationProcessInfoNode, uninstallationProcessInfoNode.Text);
                            }
                        }

                    }
                }
                // Dependency nodes are named after their concrete type; post-install action nodes
                // use their kind.
                if (component.Dependencies != null)
                {
                    foreach (IDependency item in component.Dependencies)
                    {
                        TreeNode dependenciesNode = CreateTreeNode(item, item.GetType().Name);
                        AddObjectToTree(componentNode, dependenciesNode, null);
                    }
                }

                // Child components recurse with this component's node as parent, so their items
                // take folder names nested under it.
                if (component.ChildComponents != null && component.ChildComponents.Length > 0)
                {
                    CreateComponentTree(component.ChildComponents.Cast<Component>().ToArray(), componentNode);
                }
                if (component.PostInstallActions != null && component.PostInstallActions.Length > 0)
                {
                    foreach (IPostInstallAction item in component.PostInstallActions)
                    {
                        TreeNode postInstallActionNode = CreateTreeNode(item, item.Kind.ToString());
                        AddObjectToTree(componentNode, postInstallActionNode, null);
                    }
                }
            }
        }

        /// <summary>
        /// Joins the path segments below the base directory. Only the first segment is swapped for
        /// its mapped value when the dictionary has one; for example ["lib", "a.dll"] with lib
        /// mapped to "C2" gives base\C2\a.dll.
        /// </summary>
        private string GetNewFileName(Dictionary<string,string> convertedDirectories, string[] paths)
        {
            string stDirectory = Manager.Package.BaseDirectory;
            for(int i = 0; i < paths.Length; i++)
            {
                string stConvertedDirectory;
                if(i == 0 && convertedDirectories.TryGetValue(paths[i], out stConvertedDirectory))
                {
                    stDirectory = System.IO.Path.Combine(stDirectory, stConvertedDirectory);
                }
                else
                {
                    stDirectory = System.IO.Path.Combine(stDirectory, paths[i]);
                }
            }
            return stDirectory;
        }

        /// <summary>
        /// Splits the old "::"-separated insertion path into one popup per segment, all sharing the
        /// item's insertion position. InsertionPath must not be null.
        /// </summary>
        private IInsertionPath ConvertInsertionPathToInsertionPath2(AddMenuCommandItem addMenuCommandItem)
        {
            if (addMenuCommandItem.InsertionPath == null)
                throw new ArgumentNullException("InsertionPath");

            InsertionPath ip2 = new InsertionPath();
            //Differ between normal InsertionPath and InsertionPath saved in tables
            bool bNotInTable = addMenuCommandItem.InsertionPath.ToString().StartsWith("$");

            // The split is done on the neutral string. For "File::Export" the result is two
            // segments and so two popups.
            string[] paths = Regex.Split(addMenuCommandItem.InsertionPath.NeutralString, @"::");
            List<IPopup> popups = new List<IPopup>();
            for(int i = 0; i < paths.Length; i++)
            {
                ILocalizedString stBuffer;
                if(bNotInTable)
                {
                    // For a "$" reference, each segment gets its own string-table entry, named
                    // after the original id plus "-" and the segment index when there is more than
                    // one segment. For example, id "menu" gives "menu-0" and "menu-1".
                    string stTemp = addMenuCommandItem.InsertionPath.ToString().Substring(1);
                    if(paths.Length > 1)
                        stTemp += "-" + i.ToString();
                    //add all other cultures
                    foreach (CultureInfo ci in addMenuCommandItem.InsertionPath.DefinedCultures)
                    {
                        // Each culture's translation is split the same way and its i-th part
                        // stored. A translation with fewer "::" parts than the neutral string
                        // throws IndexOutOfRangeException.
                        string[] paths2 = Regex.Split(Manager.Package.StringTable.GetLocalizedString(addMenuCommandItem.InsertionPath.ToString().Substring(1), ci), @"::");
                        Manager.Package.StringTable.SetLocalizedString(stTemp, ci, paths2[i]);
                    }

                    Manager.Package.StringTable.SetNeutralString(stTemp, paths[i]);
                    stBuffer = AbstractLocalizedString.Create("$" + stTemp, Manager.Package.StringTable);
                }
                else
                {
                    // A literal path becomes a localized string built directly from the segment
                    // text.
                    stBuffer = AbstractLocalizedString.Create(paths[i], Manager.Package.StringTable);
                }
                // Only Where and CommandGuid are copied from the item's insertion position; the
                // third argument is passed as null.
                IPopup buffer = new Popup(stBuffer, new PopupInsertionPosition(addMenuCommandItem.InsertionPosition.Where, addMenuCommandItem.InsertionPosition.CommandGuid, null));
                popups.Add(buffer);
            }
            ip2.Popups = popups.ToArray();
            return ip2;
        }
        #endregion
        #region public members and properties
        /// <summary>
        /// Reflects the last install, uninstall or open.
        /// </summary>
        public bool IsPackageInstalled
        {
            get
            {
                return _bIsPackageInstalled;
            }
        }

        /// <summary>
        /// Checks whether the node can be copied.
        /// </summary>
        /// <returns>True if yes, otherwise false.</returns>
        public bool CanCopy
        {
            get
            {
                // Any selected object except the string or file table and the package itself can
                // be copied.
                return (_view.TreeViewSelectedNode != null && _view.TreeViewSelectedNode.Tag != null && !(_view.TreeViewSelectedNode.Tag is ITable) && !(_view.TreeViewSelectedNode.Tag is IPackage));
            }
        }

        /// <summary>
        /// Checks whether the node can be cut.
        /// </summary>
        /// <returns>True if yes, otherwise false.</returns>
        public bool CanCut
        {
            get
            {
                // Cutting is a copy followed by a removal, so both conditions must hold.
                return CanCopy && CanDelete;
            }
        }

        /// <summary>
        /// Checks whether the node can be pasted.
        /// </summary>
        /// <returns>True if yes, otherwise false.</returns>
        public bool CanPaste
        {
            get
            {
                // Pasting needs a design entity selected, something on the clipboard, and the
                // selected entity's consent to take the clipboard tag as a child.
                return (_view.TreeViewSelectedNode != null && _view.TreeViewSelectedNode.Tag != null && _view.TreeViewSelectedNode.Tag is IPackageDesignEntity
                    && _nodeToCopy != null && AcceptsChild((IPackageDesignEntity)_view.TreeViewSelectedNode.Tag, _nodeToCopy.Tag));
            }
        }

        /// <summary>
        /// Builds the tree's context menu: fixed edit commands, plus an Add submenu filled from the
        /// view's factories that accept the selected object as parent.
        /// </summary>
        private ContextMenuStrip CreateContextMenu()
        {
            if (_view.TreeViewSelectedNode != null)
            {
                ContextMenuStrip menuStrip = new ContextMenuStrip();
                menuStrip.Renderer = new ProfessionalToolStripRenderer();
                menuStrip.Font = _font;

                // Every enabled state is computed now, so reopening the menu is what updates it.
                ToolStripMenuItem add = new ToolStripMenuItem(Resources.AddName, Resources.GrantPermissionSmall);
                ToolStripMenuItem delete = new ToolStripMenuItem(Resources.DeleteName, Resources.Delete, OnTreeViewNodeDelete);
                delete.Enabled = CanDelete;
                delete.ShortcutKeys = Keys.Delete;
                ToolStripSeparator toolStripSeparator = new ToolStripSeparator();
                ToolStripMenuItem cut = new ToolStripMenuItem(Resources.CutName, Resources.EditCut.ToBitmap(), new EventHandler(OnTreeViewNodeCut));
                cut.Enabled = CanCut;
                cut.ShortcutKeys = Keys.X | Keys.Control;
                ToolStripMenuItem copy = new ToolStripMenuItem(Resources.CopyName, Resources.EditCopy.ToBitmap(), new EventHandler(OnTreeViewNodeCopy));
                copy.Enabled = CanCopy;
                copy.ShortcutKeys = Keys.Insert | Keys.Control;
                ToolStripMenuItem paste = new ToolStripMenuItem(Resources.PasteName, Resources.EditPaste.ToBitmap(), new EventHandler(OnTreeViewNodePaste));
                paste.Enabled = CanPaste;
                paste.ShortcutKeys = Keys.V | Keys.Control;

                // Add is enabled when any factory accepts the selected object, including factories
                // the submenus below leave out.
                add.Enabled = _view.Factories.Any(p => p.AcceptsParent(_view.TreeViewSelectedNode.Tag));

                menuStrip.Items.AddRange(new ToolStripItem[] { add, delete, toolStripSeparator, cut, copy, paste });
                if (_view.TreeViewSelectedNode != null)
                {
                    if (_view.TreeViewSelectedNode.Tag is IComponent)
                    {
                        // Walks every FactoryCategory value. The four named categories each get a
                        // submenu, added even when it is empty; other values fall to the last
                        // branch.
                        List<FactoryCategory> categories = Enum.GetValues(typeof(FactoryCategory)).Cast<FactoryCategory>().ToList();//category value = list index
                        foreach(FactoryCategory category in categories)
                        {
                            ToolStripMenuItem item = null;
                            if(category == FactoryCategory.Content)
                            {
                                item = CreateToolStripMenuItem(Resources.ContextMenuItemsText);
                                foreach (IElementFactory factory in _view.Factories.Where(p => p.AcceptsParent(_view.TreeViewSelectedNode.Tag)
                                    && p is IElementFactory2 && ((IElementFactory2)p).Enabled && p.Category == FactoryCategory.Content)
                                    .OrderBy(t => t.Name).ToList())
                                {
                                    // The external call factory is not listed directly. It gets a
                                    // submenu whose two entries create an external call item with
                                    // either an installation or an uninstallation process info.
                                    if (factory is ExternalCallItemFactory)
                                    {
                                        ToolStripMenuItem externalCall = CreateToolStripMenuItem(Resources.ContextMenuExternalCallText);
                                        externalCall.DropDownItems.Add(new ToolStripMenuItem(Resources.ContextMenuInstallationText, null,
                                                (sender, e) => OnCreateExternalCallInstallation(new object(), new ContextMenuClickEventArgs(new ExternalCallItemFactory(), _view.TreeViewSelectedNode))));
                                        externalCall.DropDownItems.Add(new ToolStripMenuItem(Resources.ContextMenuUninstallationText, null,
                                                (sender, e) => OnCreateExternalCallUninstallation(new object(), new ContextMenuClickEventArgs(new ExternalCallItemFactory(), _view.TreeViewSelectedNode))));
                                        item.DropDownItems.Add(externalCall);
                                    }
                                    else
                                        item.DropDownItems.Add(CreateToolStripMenuItem(factory));
                                }
                            }
                            else if(category == FactoryCategory.Dependencies)
                            {
                                item = CreateToolStripMenuItem(Resources.ContextMenuDependenciesText);
                                // Same filter as for content: the factory accepts the selected
                                // tag, implements IElementFactory2 and is enabled, and the list is
                                // sorted by name.
                                _view.Factories.Where(p => p.AcceptsParent(_view.TreeViewSelectedNode.Tag)
                                    && p is IElementFactory2 && ((IElementFactory2)p).Enabled && p.Category == FactoryCategory.Dependencies)
                                    .OrderBy(t => t.Name).ToList()
                                    .ForEach(t =>
                                {
                                    item.DropDownItems.Add(CreateToolStripMenuItem(t));
                                });
                            }
                            else if(category == FactoryCategory.Components)
                            {
                                item = CreateToolStripMenuItem(Resources.ContextMenuComponentsText);
                                _view.Factories.Where(p => p.AcceptsParent(_view.TreeViewSelectedNode.Tag)
                                    && p is IElementFactory2 && ((IElementFactory2)p).Enabled && p.Category == FactoryCategory.Components)
                                    .OrderBy(t => t.Name).ToList()
                                    .ForEach(t =>
                                {
                                    item.DropDownItems.Add(CreateToolStripMenuItem(t));
                                });
                            }
                            else if(category == FactoryCategory.PostInstall)
                            {
                                item = CreateToolStripMenuItem(Resources.ContextMenuPostInstallActionsText);
                                foreach (IElementFactory f in _view.Factories.Where(p => p.AcceptsParent(_view.TreeViewSelectedNode.Tag)
                                    && p is IElementFactory2 && ((IElementFactory2)p).Enabled && p.Category == FactoryCategory.PostInstall)
                                    .OrderBy(t => t.Name).ToList())
                                {
                                    item.DropDownItems.Add(CreateToolStripMenuItem(f));
                                }
                            }
                            else
                            {
                                //Create the default items in the Add submenu
                                //I.e. only if a category is defined and no default category exist
                                _view.Factories.Where(p => p.AcceptsParent(_view.TreeViewSelectedNode.Tag)
                                        && p is IElementFactory2 && ((IElementFactory2)p).Enabled && p.Category == FactoryCategory.None)
                                        .OrderBy(t => t.Name).ToList()
                                        .ForEach(t =>
                                    {
                                        // This branch runs for each category value not handled
                                        // above. It adds the factories with category None directly
                                        // under Add rather than in a submenu.
                                        add.DropDownItems.Add(CreateToolStripMenuItem(t));
                                    });
                            }

                            if(item != null)
                                add.DropDownItems.Add(item);
                        }
                    }
                    else
                    {
                        //if no component or context is selected (root object is selected) --> show all content factories in root Add...
                        foreach(var item in _view.Factories.Where(p => p.AcceptsParent(_view.TreeViewSelectedNode.Tag)).OrderBy(t => t.Name).ToList())
                        {
                            // Outside a component, every accepting factory is listed flat by name,
                            // without the IElementFactory2 and Enabled filter.
                            add.DropDownItems.Add(this.CreateToolStripMenuItem(item));
                        }
                    }
                }
                return menuStrip;
            }
            return null;
        }

        /// <summary>
        /// Both external call entries share CreateProcessInfoTreeObjects and differ only in the
        /// factory they pass.
        /// </summary>
        private void OnCreateExternalCallUninstallation(object sender, ContextMenuClickEventArgs e)
        {
            this.CreateProcessInfoTreeObjects(new UninstallationFactory(), e);
        }

        private void OnCreateExternalCallInstallation(object sender, ContextMenuClickEventArgs e)
        {
            this.CreateProcessInfoTreeObjects(new InstallationFactory(), e);
        }

        /// <summary>
        /// Creates an external call item under the selected node with a new process info already
        /// set, adds a child node for that process info, and selects it.
        /// </summary>
        private void CreateProcessInfoTreeObjects(IElementFactory factory, ContextMenuClickEventArgs e)
        {
            string stText = null;
            // The item comes from e.Factory, an ExternalCallItemFactory, and is cast to
            // ExternalCallItem below.
            TreeNode newChild = this.CreateTreeNode(e.Parent, e.Factory);
            if(factory is InstallationFactory)
            {
                ((ExternalCallItem)newChild.Tag).Installation = new ProcessInfo();
                stText = Properties.Resources.InstallationDisplayText;
            }
            else if(factory is UninstallationFactory)
            {
                ((ExternalCallItem)newChild.Tag).Uninstallation = new ProcessInfo();
                stText = Properties.Resources.UninstallationDisplayText;
            }

            this.AddObjectToTree(e.Parent, newChild, null);
            // The process info node is created by the given factory with the new item's tag as
            // parent, and gets its display text from resources.
            TreeNode processInfoNode = this.CreateTreeNode(newChild, factory);
            this.AddObjectToTree(newChild, processInfoNode, stText);
            this._view.Tree.SelectedNode = processInfoNode;
        }

        /// <summary>
        /// Builds a menu entry for a factory. The click handler reads the selected node when
        /// clicked, not when the menu was built.
        /// </summary>
        private ToolStripMenuItem CreateToolStripMenuItem(IElementFactory ef)
        {
            ToolStripMenuItem tsi = new ToolStripMenuItem();
            tsi.Name = ef.Name;
            tsi.Image = ef.Icon != null ? ef.Icon.ToBitmap() : null;
            tsi.Size = new System.Drawing.Size(152, 22);
            tsi.Text = ef.Name;
            tsi.Font = _font;
            tsi.Tag = ef;
            tsi.ToolTipText = ef.Description;
            // A click creates the object through OnContextMenuClick.
            tsi.Click += new EventHandler((b,e) => OnContextMenuClick(new object(), new ContextMenuClickEventArgs(ef, _view.TreeViewSelectedNode)));
            return tsi;
        }

        /// <summary>
        /// Creates the object through the factory, adds its node under the selected node with the
        /// factory name as text, and selects it.
        /// </summary>
        private void OnContextMenuClick(object sender, ContextMenuClickEventArgs e)
        {
            TreeNode newChild = null;
            newChild = CreateTreeNode(e.Parent, e.Factory);
            AddObjectToTree(e.Parent, newChild, newChild.Text);
            _view.Tree.SelectedNode = newChild;
        }

        /// <summary>
        /// Adds a node with a numbered text. For package-level parents the node is inserted among
        /// the root nodes; for other parents it is appended and the parent expanded. The text is
        /// the alternative text, or the tag's type name with "Item" removed ("PostInstallAction"
        /// for post-install actions).
        /// </summary>
        private void AddObjectToTree(TreeNode parent, TreeNode objectToAdd, string stAlternativeText)
        {
            int newNodeTarget = 0;
            int treeNodeCount = 0;
            TreeNode lastStringTableChild = null;
            Func<TreeNode, bool> stringTableExpression = p => p.Tag != null && p.Tag.GetType().Name == typeof(StringTable).Name;
            Func<TreeNode, bool> expression = null;
            if (parent.Tag is IPackage)
            {//all (sub sub...) nodes can be anywhere, that is the reason to search in these tag nodes
                // Numbering under the package looks at all root nodes, because package children
                // are placed at root level; other parents look only at their own children.
                expression = CountNodes(objectToAdd, _view.Tree.Nodes.Cast<TreeNode>(), out treeNodeCount);
            }
            else
            {
                expression = CountNodes(objectToAdd, parent.Nodes.Cast<TreeNode>(), out treeNodeCount);
            }
            if (objectToAdd != null)
            {
                // treeNodeCount comes from CountNodes; CreateTreeNodeText adds the next number
                // when it is above zero.
                objectToAdd.Text = CreateTreeNodeText(!string.IsNullOrEmpty(stAlternativeText) ? stAlternativeText : objectToAdd.Tag.GetType().Name.Replace("Item", ""), treeNodeCount);
                if(objectToAdd.Tag is IPostInstallAction)
                {
                    objectToAdd.Text = CreateTreeNodeText(!string.IsNullOrEmpty(stAlternativeText) ? 
                        stAlternativeText : objectToAdd.Tag.GetType().Name.Replace("PostInstallAction", ""), treeNodeCount);
                }
                if (parent.Tag is IPackage)
                {
                    // Root insertions go just after the last root node matching the new node's
                    // type or text. If there is none, they go at the string table node's index, so
                    // they land before both table nodes.
                    lastStringTableChild = _view.Tree.Nodes.Cast<TreeNode>().FirstOrDefault<TreeNode>(stringTableExpression);
                    int indexOfStringTableNode = lastStringTableChild != null? lastStringTableChild.Index : 0;
                    // Counted again after the text was set, so the position search uses the new
                    // text.
                    expression = CountNodes(objectToAdd, _view.Tree.Nodes.Cast<TreeNode>(), out treeNodeCount);
                    if (treeNodeCount > 0)
                    {
                        newNodeTarget = _view.Tree.Nodes.Cast<TreeNode>().Last(expression).Index;
                    }

                    // Insert at indexOfStringTableNode pushes the table nodes down, so they stay
                    // after package content.
                    _view.Tree.Nodes.Insert(treeNodeCount <= 0 ? indexOfStringTableNode : newNodeTarget + 1, objectToAdd);
                }
                else
                {
                    parent.Nodes.Add(objectToAdd);
                    parent.Expand();
                }
                _view.Tree.Refresh();
            }
        }

        /// <summary>
        /// Returns the match rule used and sets nCount as the basis for numbering. With no sibling
        /// of the same tag type, the count is zero and the type rule is returned. Otherwise
        /// siblings whose text contains the new node's text, as passed through
        /// Common.ReplaceNumbers and trimmed, are counted; the highest number among them replaces
        /// that count when it is not zero.
        /// </summary>
        private Func<TreeNode, bool> CountNodes(TreeNode nodeToAdd, IEnumerable<TreeNode> nodesToSearch, out int nCount)
        {
            Func<TreeNode, bool> exactMatch = p => p.Tag.GetType() == nodeToAdd.Tag.GetType();
            Func<TreeNode, bool> sameText = p => p.Text.Contains(Common.ReplaceNumbers(nodeToAdd.Text).Trim());
            // Tags must be non-null, since both rules call GetType on every searched node.
            nCount = nodesToSearch.Count(exactMatch);
            if (nCount >= 1)
            {
                nCount = nodesToSearch.Count(sameText);
                if (nCount >= 1)
                {
                    int maxNumber = GetMaxNumber(nodesToSearch, nodeToAdd.Text);
                    if (maxNumber != 0)
                        nCount = maxNumber;
                }
                return sameText;
            }
            return exactMatch;
        }

        /// <summary>
        /// Returns the highest first run of digits found in matching node texts, or 0 when none has
        /// digits. For example, "Component 2" and "Component 5" give 5.
        /// </summary>
        private int GetMaxNumber(IEnumerable<TreeNode> nodesToSearch, string text)
        {
            int count = 0;
            foreach (TreeNode treeNode in nodesToSearch)
            {
                if (treeNode.Text.Contains(Common.ReplaceNumbers(text)) && Regex.Match(treeNode.Text, @"\d+").Success)
                {
                    // Only the first digit run in each text is read, parsed with invariant
                    // culture.
                    count = Math.Max(count, int.Parse(Regex.Match(treeNode.Text, @"\d+").Value, NumberFormatInfo.InvariantInfo));
                }
            }
            return count;
        }

        /// <summary>
        /// Every "Item" substring is removed from the text. For example, "PlugInItem" becomes
        /// "PlugIn".
        /// </summary>
        private TreeNode CreateTreeNode(object tag, string text)
        {
            TreeNode treeNode = new TreeNode() { Text = text.Replace("Item", ""), Tag = tag, NodeFont = _font };
            return treeNode;
        }

        /// <summary>
        /// The number appended is count plus one. For example, "Component" with count 1 becomes
        /// "Component 2", and count 0 leaves the text unchanged.
        /// </summary>
        private string CreateTreeNodeText(string text, int count)
        {
            return count > 0 ? text + " " + ++count : text;
        }

        /// <summary>
        /// Creates the object through the factory with the parent's tag and attaches every change
        /// handler that applies. These are separate checks, not a chain, so one object can get
        /// several handlers.
        /// </summary>
        private TreeNode CreateTreeNode(TreeNode parent, IElementFactory factory)
        {
            // Handlers are attached before the node exists, so later path or culture edits in the
            // property grid reach this presenter.
            object newInstance = factory.Create(parent.Tag);
            if(newInstance is AbstractResourceFileItem)
                ((AbstractResourceFileItem)newInstance).CultureChanged += new AbstractResourceFileItem.CultureChangedEventHandler(ResourceFileItem_CultureChanged);
            if(newInstance is OnlineHelpFileItem)
                ((OnlineHelpFileItem)newInstance).CultureChanged += new OnlineHelpFileItem.CultureChangedEventHandler(OnlineHelpFileItem_CultureChanged);
            if(newInstance is IPathBasedItem)
                ((IPathBasedItem)newInstance).PathChanged += new PathChangedEventHandler(Item_PathChanged);
            if((newInstance is IExternalDependency))
                ((IExternalCode2)((IExternalDependency)newInstance).ExternalCode).PathChanged += new PathChangedEventHandler(Item_PathChanged);
            TreeNode treeNode = CreateTreeNode(newInstance, factory.Name);
            return treeNode;
        }

        /// <summary>
        /// Detaches handlers, deletes the folder that belongs to the item, then removes it from the
        /// model and the tree. DeleteNode does not check CanDelete itself.
        /// </summary>
        private void DeleteNode()
        {
            TreeNode selected = _view.TreeViewSelectedNode;
            TreeNode parent = selected.Parent;
            // Handlers are detached before removal, so the deleted object no longer reaches this
            // presenter.
            if(selected.Tag is AbstractResourceFileItem)
                ((AbstractResourceFileItem)selected.Tag).CultureChanged -= new AbstractResourceFileItem.CultureChangedEventHandler(ResourceFileItem_CultureChanged);
            if(selected.Tag is OnlineHelpFileItem)
                ((OnlineHelpFileItem)selected.Tag).CultureChanged -= new OnlineHelpFileItem.CultureChangedEventHandler(OnlineHelpFileItem_CultureChanged);
            //delete the item's own folder, only if it lies below the package base folder..
            if(selected.Tag is IPathBasedItem && ((IPathBasedItem)selected.Tag).Path != null && ((IPathBasedItem)selected.Tag).Path.ToString() != null)
            {
                ((IPathBasedItem)selected.Tag).PathChanged -= Item_PathChanged;
                string stDir;
                // A relative item path is resolved against the base directory; a rooted path is
                // used as is.
                if(!System.IO.Path.IsPathRooted(((IPathBasedItem)selected.Tag).Path.ToString()))
                    stDir = System.IO.Path.Combine(Manager.Package.BaseDirectory, ((IPathBasedItem)selected.Tag).Path.ToString());
                else
                    stDir = ((IPathBasedItem)selected.Tag).Path.ToString();
                
                // The folder holding the item's file is deleted only when it exists and lies under
                // the base directory. A separator is appended before the case-insensitive prefix
                // test; for example, base C:\pkg and "C2\X\a.dll" delete C:\pkg\C2\X.
                string stBase = System.IO.Path.GetFullPath(Manager.Package.BaseDirectory).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                if(Directory.Exists(System.IO.Path.GetDirectoryName(stDir)) && System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(stDir)).StartsWith(stBase, StringComparison.OrdinalIgnoreCase))
                {
                    Directory.Delete(System.IO.Path.GetDirectoryName(stDir), true);
                }
            }
            else if(selected.Tag is IExternalCode2)
            {
                ((IExternalCode2)selected.Tag).PathChanged -= Item_PathChanged;
            }
            else
            {
                // For items without a path, the folder is rebuilt from the ancestor node texts,
                // top-down, plus the node's own text. If the folder exists and is not empty, it is
                // deleted recursively.
                string[] paths = Manager.PackageDesignerViewPresenter.GetParentPathStrings(selected.Tag);
                string stDirectory = String.Empty;
                for(int i = paths.Count() - 1; i >= 0; i--)
                {
                    if(i == paths.Count() - 1)
                        stDirectory = System.IO.Path.Combine(Manager.Package.BaseDirectory, paths[i]);
                    else
                        stDirectory = System.IO.Path.Combine(stDirectory, paths[i]);
                }

                //Add node text 
                stDirectory = System.IO.Path.Combine(paths.Count() == 0 ? Manager.Package.BaseDirectory : stDirectory, selected.Text);
                // An empty folder is removed by DeleteDirectoryIfEmpty itself; only when that
                // returns false does the recursive delete run.
                if(Directory.Exists(stDirectory) && !DirectoryOperation.DeleteDirectoryIfEmpty(stDirectory))
                {
                    Directory.Delete(stDirectory, true);
                }
            }
            
            // A root node is removed from the package directly. A nested node needs a container
            // parent, or an exception is thrown before its tree node is removed.
            if(parent == null)
            {
                Manager.Package.RemoveObject(selected.Tag);
                _view.Tree.Nodes.Remove(selected);
            }
            else
            {
                // Uses the selected node's parent, which is the parent captured at the start of
                // this method.
                if(selected.Parent.Tag is IContainerObject)
                {
                    ((IContainerObject)selected.Parent.Tag).RemoveObject(selected.Tag);
                }
                else
                {
                    throw new Exception(Resources.RemoveOperationIsNotDefinedYet);
                }
                parent.Nodes.Remove(selected);
            }
        }

        /// <summary>
        /// Returns the path that the design context assigns to a file for a path-based item or
        /// external code; any other sender gets null. When an old path is given, its extracted
        /// local file is deleted first.
        /// </summary>
        public string CreateFilePath(object sender, string stFilename, IPath oldPath, PackageDesignerFileOptions opt)
        {
            string result = null;

            //If new file is selected, then delete old file first
            if(oldPath != null)
                DirectoryOperation.DeleteFile(oldPath.ExtractedLocalPath);
            
            // Both supported sender types go through the same CheckDirectory call; the option
            // selects how the context places the file.
            if(sender is IPathBasedItem)
            {
                result = _context.CheckDirectory(sender, stFilename, opt);
            }
            else if(sender is IExternalCode2)
            {
                result = _context.CheckDirectory(sender, stFilename, opt);
            }
            return result;
        }

        /// <summary>
        /// When a plug-in item's path changes outside a package load and the user agrees, a
        /// profile-change item for that plug-in is added beside the selected node.
        /// </summary>
        private void Item_PathChanged(object sender, PathChangedEventArgs e)
        {
            if((sender is IPathBasedItem) && (sender is IPlugInItem) && !_bLoadingPackage
                && Core.PromptResult.Yes == _view.ShowMessage(Properties.Resources.CreateProfileChange, Properties.Resources.CreateProfileChangeCaption, 
                Core.PromptChoice.YesNo, Core.PromptResult.Yes))
            {
                ProfileChangeItem profileChangeItem = new ProfileChangeItem();
                // Loads the plug-in assembly into the current domain to read its attributes and
                // version.
                Assembly pluginAssembly = Assembly.LoadFrom(((IPathBasedItem)sender).Path.ExtractedLocalPath);
                object[] plugInGuidAttributes = pluginAssembly.GetCustomAttributes(typeof(Core.Components.PlugInGuidAttribute), true);
                if (plugInGuidAttributes != null && plugInGuidAttributes.Length == 1)
                {
                    profileChangeItem.PlugInGuid = ((Core.Components.PlugInGuidAttribute)plugInGuidAttributes[0]).Guid;
                }
                profileChangeItem.Version = pluginAssembly.GetName().Version;
                // The GUID is taken only when exactly one PlugInGuidAttribute is present;
                // otherwise it is left unset. The new node is placed under the selected node's
                // parent.
                TreeNode newTreeNode = CreateTreeNode(profileChangeItem, profileChangeItem.Kind.ToString().Replace("Item", ""));
                AddObjectToTree(_view.TreeViewSelectedNode.Parent, newTreeNode, null);
                if (_view.TreeViewSelectedNode.Parent.Tag is IContainerObject)
                {
                    ((IContainerObject)_view.TreeViewSelectedNode.Parent.Tag).AddObject(profileChangeItem);
                }
            }
        }

        /// <summary>
        /// On a culture change, the file is placed again through CheckDirectory with the culture
        /// option, using its archive path or an empty string. The item's Path is replaced only when
        /// a non-empty path comes back.
        /// </summary>
        private void OnlineHelpFileItem_CultureChanged(object sender, EventArgs e)
        {
            string stPath = _context.CheckDirectory(sender, ((OnlineHelpFileItem)sender).Path == null ? string.Empty : ((OnlineHelpFileItem)sender).Path.ArchivePath, PackageDesignerFileOptions.culture);
            if(!string.IsNullOrEmpty(stPath))
                ((OnlineHelpFileItem)sender).Path = new Path(stPath, true);
        }

        /// <summary>
        /// Same steps as for online help files, for resource file items.
        /// </summary>
        private void ResourceFileItem_CultureChanged(object sender, EventArgs e)
        {
            string stPath = _context.CheckDirectory(sender, ((AbstractResourceFileItem)sender).Path == null ? string.Empty : ((AbstractResourceFileItem)sender).Path.ArchivePath, PackageDesignerFileOptions.culture);
            if(!string.IsNullOrEmpty(stPath))
                ((AbstractResourceFileItem)sender).Path = new Path(stPath, true);
        }

        /// <summary>
        /// A menu entry for a submenu heading; it has no tag, image or click handler.
        /// </summary>
        private ToolStripMenuItem CreateToolStripMenuItem(string text)
        {
            ToolStripMenuItem tsi = new ToolStripMenuItem();
            tsi.Name = text;
            tsi.Size = new System.Drawing.Size(152, 22);
            tsi.Text = text;
            tsi.Font = _font;
            tsi.ToolTipText = text;
            return tsi;
        }

        /// <summary>
        /// Checks whether the node can be deleted.
        /// </summary>
        /// <returns>True if yes, otherwise false.</returns>
        public bool CanDelete
        {
            // The same rule as CanCopy: the two tables and the package node can never be deleted.
            get
            {
                return (_view.TreeViewSelectedNode != null && _view.TreeViewSelectedNode.Tag != null && !(_view.TreeViewSelectedNode.Tag is ITable) && !(_view.TreeViewSelectedNode.Tag is IPackage));
            }
        }
        
        /// <summary>
        /// Returns the item' filesystem path.
        /// </summary>
        /// <param name="obj">The object to get the path for.</param>
        /// <returns>The path for the according object.</returns>
        public string GetItemPath(object obj)
        {
            // The ancestor texts are applied top-down under the base directory, then the node's
            // own text, or its type name without "Item" when the object is not in the tree. For
            // example, node "X" under root "Component 2" gives base\Component 2\X.
            string[] parents = Manager.PackageDesignerViewPresenter.GetParentPathStrings(obj);
            string stPath = string.Empty;
            for(int nPos = parents.Count() - 1; nPos >= 0; nPos--)
            {
                if(nPos == parents.Count() - 1)
                    stPath = System.IO.Path.Combine(Manager.Package.BaseDirectory, parents[nPos]);
                else
                    stPath = System.IO.Path.Combine(stPath, parents[nPos]);
            }
            // An object with no ancestors keeps stPath empty, so the result is just its node text
            // without the base directory.
            TreeNode buffer = Manager.GetNodeByTag(obj, this._view.Tree.Nodes);

            if(buffer != null)
                stPath = System.IO.Path.Combine(stPath, buffer.Text);
            else
                stPath = System.IO.Path.Combine(stPath, obj.GetType().Name.Replace("Item", ""));
            return stPath;
        }

        /// <summary>
        /// Returns the texts of the node's ancestors, nearest parent first. For "X" under
        /// "Component 3" under root "Component 2", the result is ["Component 3", "Component 2"].
        /// </summary>
        public string[] GetParentPathStrings(object obj)
        {
            LList<string> pathList = new LList<string>();
            TreeNode treeNode = Manager.GetNodeByTag(obj, this._view.Tree.Nodes);
            // Stops at a root node or when the object has no node, returning an empty array.
            if(treeNode != null && treeNode.Parent != null)
                pathList.Add(treeNode.Parent.Text);
            else
                return pathList.ToArray();
            // Recursion follows the parent's tag, which must also be found through
            // Manager.GetNodeByTag for the walk to continue.
            pathList.AddRange(this.GetParentPathStrings(treeNode.Parent.Tag));
            return pathList.ToArray();
        }
        #endregion
    }
}
