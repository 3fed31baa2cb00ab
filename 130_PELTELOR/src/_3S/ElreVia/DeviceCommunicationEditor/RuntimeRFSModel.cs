#region Using directives

using System;
using System.IO;
using System.Diagnostics;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Online;
using System.Collections;
using PELTELOR.ElreVia.Core;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// The underlying model to display the PLC FileSystemObjects (e.g. in the <see cref="RuntimeFSView" />.
	/// </summary>
	public class RuntimeRFSModel : AbstractTreeTableModel
	{
        #region constants
        // The column indices that the runtime file nodes read their cells by (written here: the
        // nodes name them, the class had lost them; the columns are added in this order).
        internal const int NAME = 0;
        internal const int SIZE = 1;
        internal const int DATEMODIFIED = 2;

        /// <summary>
        /// flag for a directory
        /// </summary>
        public const int DIRFLAG_DIR = 2;
        /// <summary>
        /// flag for a file
        /// </summary>
		public const int DIRFLAG_FILE = 0;
        /// <summary>
        /// the maximum interval
        /// </summary>
		internal const long MAX_INTERVAL = 300000000; // time to abort command in ext.unit of time
		#endregion
        #region fields
		/// <summary>
		/// Directories and files are collected apart so that all directories are shown before all
		/// files.
		/// </summary>
		private ArrayList _dtnodes;			// nodelist for the directory nodes
		private ArrayList _ftnodes;			// nodelist for the filenodes
		private DirectoryLevelUpRTNode _dln;		// root node 
		private IDirInfo[] _dirInfo;		// list of files	
		string _stPath;						// actual path

        // The online interface
        private IOnlineDevice3 _online;
        private bool _bWasConnected;
        private TreeTableView _view;
		/// <summary>
		/// Set while the single fallback refill of the root path runs after a failed listing. A
		/// second failure in a row reports the error instead of retrying again.
		/// </summary>
		private bool _bErrorRetry;
        /// <summary>
        /// True while a device request started by this model is outstanding. Read through
        /// IsInOnlineOperation.
        /// </summary>
        private bool _bIsInOnlineOperation;
		#endregion
        #region Construction
		/// <summary>
		/// Constructor.
		/// </summary>
		public RuntimeRFSModel(TreeTableView view)
		{
			// Same column order as the host model. AbstractRTFSNode reads cells by COLIDX_NAME 0,
			// COLIDX_SIZE 1 and COLIDX_CHANGEDATE 2.
			string stColumnNameFile = Strings.FileName;
			string stColumnNameFileSize = Strings.Size;
			string stColumnNameChangeDate = Strings.Modified;

			// add columns
			this.UnderlyingModel.AddColumn(
                stColumnNameFile,
                System.Windows.Forms.HorizontalAlignment.Left,
                IconLabelTreeTableViewRenderer.NormalString,
                IconTextBoxTreeTableViewEditor.TextBox, true);

			this.UnderlyingModel.AddColumn(
                stColumnNameFileSize,
                System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);
			
            this.UnderlyingModel.AddColumn(
                stColumnNameChangeDate,
                System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);
	
			_dtnodes = new ArrayList();
			_ftnodes = new ArrayList();
			// Starts at the device root, where the empty path stands for the root folders.
			_stPath = "";									
			_view = view;
		}
		#endregion
        #region public Properties
        /// <summary>
        /// return true if connection is still aktive
        /// </summary>
        public bool IsInOnlineOperation
        {
            get { return _bIsInOnlineOperation; }
        }

        /// <summary>
        /// reset the file node information
        /// </summary>
		public void Reset()
		{
			// reset file information
			_dtnodes.Clear();
			_ftnodes.Clear();
			
            // remove all file information from model
            // and add a point
            this.UnderlyingModel.ClearRootNodes();
            // The listing is replaced by a single RefreshNodeRT entry.
            this.UnderlyingModel.AddRootNode(new RefreshNodeRT());
		}

        /// <summary>
        /// returns the actual path
        /// </summary>
        public string CurrentPath
        {
            get { return _stPath; }
        }
		#endregion
        #region public Methods
        /// <summary>
        /// sets destination path from drop down combo
        /// </summary>
        /// <param name="destination">the new path</param>
        public void DropDownDestination(string destination)
        {
            // set path
            this._stPath = destination;
        }


        /// <summary>
        /// adds the destination to the current path  
        /// </summary>
        /// <param name="destination">the actual content of the textbox</param>
        /// <exception cref="System.ArgumentNullException">param destination cant be null </exception>
        public void Destination(string destination)
        {
            // only null is not allowed as destination
            if (destination == null)
                throw new ArgumentNullException();

            // empty string shows the root folders
            if (destination == "..")
            {
                // up one level
                LevelUpDestination();
            }
            else if (destination == "")
            {
                // show the root folders
                _stPath = "";
            }
            else
            {
                // go in this directory
                _stPath = Path.Combine(_stPath, destination);
            }
            // replace backslash with slash
            _stPath = _stPath.Replace('\\', '/');

        }

        /// <summary>
        /// change directory to the next level up
        /// </summary>
        public void LevelUpDestination()
        {
            // replace backslash with slash
            string dest = _stPath.Replace('\\', '/');
            // cut slash at the end
            if (dest.EndsWith("/"))
                dest = dest.Substring(0, dest.Length - 1);

            // search the next one
            int nLastSlash = dest.LastIndexOf('/');
            // not found return root
            if (nLastSlash < 0)
                dest = "";
            else
                // return the next level up
                dest = dest.Substring(0, nLastSlash+1);

            // Examples: "/a/b/" and "/a/b" both become "/a/", "/a" becomes "/", and "a" and "/"
            // become the empty root path. The result keeps its trailing slash, and backslashes
            // come out as '/'.
            _stPath = dest;
        }

        /// <summary>
        /// reads the directory content
        /// waits until the answer of the device
        /// </summary>
        /// <param name="cb">the progress bar</param>
        /// <param name="online">the device</param>
        /// <param name="stPath">the path</param>
        /// <returns>directory content as a list of IDirInfo</returns>
		internal IDirInfo[] GetDirectoryEntriesSync(IProgressCallback cb, IOnlineDevice3 online, string stPath)
		{
            try
            {
                // Kept so that the callback can release the shared connection on the same device.
                _online = online;

                // if path is empty get the root directories
                if (stPath.Length >= 0)
                {
                    // The state object is the key for SharedConnect and SharedDisconnect, and it
                    // carries the result back in Infos.
                    DirServiceStateInformation dirStateInfo = new DirServiceStateInformation(_online.CreateDirFunctionService());
                    if (cb != null)
                    {
                        // The connect hint is shown only when a connection still has to be made.
                        if (!_online.IsConnected)
                            cb.NextTask(Strings.TryToConnect, -1, "");
                    }
                    // Every path below must end in SharedDisconnect with this same state. The
                    // callback does it on completion, and the catch below does it on an exception.
                    _online.SharedConnect(dirStateInfo);
                    _bIsInOnlineOperation = true;
                    try
                    {
                        if (cb != null)
                            cb.NextTask(Strings.ReadingFileInfo, -1, "");

                        // read the directory 
                        IAsyncResult aMirg = dirStateInfo.DirService.BeginGetDirectoryInfos(this.GetDirectoryEntriesCallbackSync, dirStateInfo, stPath, _bWasConnected);

                        // wait for answer
                        if (aMirg.CompletedSynchronously)
                        {
                            // On synchronous completion Infos is filled here before the method
                            // returns.
                            GetDirectoryEntriesCallbackSync(aMirg);
                        }
                        else
                        { // if not finished wait
                            // Ticks are 100 ns, so a MAX_INTERVAL of 300000000 gives up after 30
                            // seconds.
                            long startTicks = DateTime.Now.Ticks;

                            // Infos stays null until the callback runs. The callback always stores
                            // at least an empty array, so a failed end call also ends the wait.
                            while (dirStateInfo.Infos == null)
                            {
                                // if user presses break: break
                                if (cb != null)
                                {
                                    if (cb.Aborting)
                                    {
                                        break;
                                    }
                                }

                                // Pumps the message queue so the UI keeps responding and
                                // cb.Aborting can change while this thread waits.
                                System.Windows.Forms.Application.DoEvents();
                                if ((DateTime.Now.Ticks - startTicks) > MAX_INTERVAL) // 300000000
                                {
                                    break;
                                }
                            }
                        }
                        // Null means the wait was aborted or timed out. An empty array means the
                        // device sent no entries or the end call failed.
                        return dirStateInfo.Infos;
                    }
                    catch
                    {
                        // Releases the connection taken above when an exception interrupts the
                        // request, then passes the error on to the outer handler.
                        _online.SharedDisconnect(dirStateInfo);
                        throw;
                    }
                    finally
                    {
                        _bIsInOnlineOperation = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is shown to the user and the listing is replaced by the refresh
                // entry. Callers then get null.
                SystemInstances.Engine.MessageService.Error(e.Message);
                // reset node information
                this.Reset();
            }
            return null;
		} 

        /// <summary>
        /// synchronous answer of the device
        /// </summary>
        /// <param name="asyncResult">the async result</param>
		public void GetDirectoryEntriesCallbackSync(IAsyncResult asyncResult) 
		{
            DirServiceStateInformation stateInfo = asyncResult.AsyncState as DirServiceStateInformation;
            try
            {
                stateInfo.Infos = stateInfo.DirService.EndGetDirectoryInfo(asyncResult);
            }
            catch (Exception e)
            {				
                // Set when EndGetDirectoryInfo throws, so that the wait loop in
                // GetDirectoryEntriesSync ends.
                stateInfo.Infos = new IDirInfo[0];
                SystemInstances.Engine.MessageService.Error(e.Message); 
            }
            finally
            {
                // Pairs with the SharedConnect in GetDirectoryEntriesSync, and runs whether or not
                // the result could be read.
                _online.SharedDisconnect(stateInfo);
            }
		}

        /// <summary>
		/// Refills this model
        /// waits for the result of the device
		/// </summary>
        /// <param name="online">the device</param>
        /// <param name="strPath">the path</param>
		public void RefillSync(IOnlineDevice3 online, string strPath)
		{
            _online = online;
            // The path is stored first because GetDirectoryEntriesCB uses it to decide whether a
            // level-up node belongs in the listing.
            _stPath = strPath;

            // if path is empty get the root directories
            if (_stPath.Length >= 0)
            {
                DirServiceStateInformation dirStateInfo = new DirServiceStateInformation(_online.CreateDirFunctionService());
                try
                {
                    _online.SharedConnect(dirStateInfo);
                    try
                    {
                        // read the directory 
                        IAsyncResult aMirg = dirStateInfo.DirService.BeginGetDirectoryInfos(GetDirectoryEntriesCB, dirStateInfo, strPath, _bWasConnected);
                        // Either way the listing is built in GetDirectoryEntriesCB, which also
                        // releases the connection.
                        if (aMirg.CompletedSynchronously)
                        {
                            GetDirectoryEntriesCB(aMirg);
                        }
                        else
                        {
                            // wait for answer
                            long startTime = DateTime.Now.Ticks;
                            // GetDirectoryEntriesCB always sets Infos to an empty array when it is
                            // done, which ends this loop. Otherwise the wait gives up after
                            // MAX_INTERVAL, 30 seconds.
                            while (dirStateInfo.Infos == null)
                            {
                                System.Windows.Forms.Application.DoEvents();
                                if ((DateTime.Now.Ticks - startTime) > MAX_INTERVAL)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Releases the connection when an exception interrupts the request. On
                        // completion GetDirectoryEntriesCB does it.
                        _online.SharedDisconnect(dirStateInfo);
                        throw;
                    }
                }
                catch (Exception e)
                {
                    // Errors are only reported, and the model keeps the nodes it already had.
                    SystemInstances.Engine.MessageService.Error(e.Message);
                }
            }
		}
		#endregion
        #region private Methods

        /// <summary>
        /// synchroner Answer of the device
        /// </summary>
        /// <param name="asyncResult">async result</param>
        public void GetDirectoryEntriesCB(IAsyncResult asyncResult)
        {
            // reset filenodes
            this.UnderlyingModel.ClearRootNodes();
            // The view and both node lists are emptied before reading, so a failed read leaves an
            // empty listing.
            _dtnodes.Clear();
            _ftnodes.Clear();

            DirServiceStateInformation dirStateInfo = asyncResult.AsyncState as DirServiceStateInformation;
            try
            {
                _dirInfo = dirStateInfo.DirService.EndGetDirectoryInfo(asyncResult);
				
				// create and store all filenodes
				if (_dirInfo != null)
				{
                    for (int i = 0; i < _dirInfo.Length; i++)
					{
                        // ignore current directory
                        if (_dirInfo[i].Name != ".")
                        {
                            // Entries named "." are skipped. Flag DIRFLAG_FILE (0) makes a file
                            // node, and any other flag goes down the directory branch.
                            if (_dirInfo[i].Flag == RuntimeRFSModel.DIRFLAG_FILE)
                            {
                                FileNodeRT fsNode = new FileNodeRT(_dirInfo[i].Name, this);
                                fsNode.EntryInfo = _dirInfo[i];
                                _ftnodes.Add(fsNode);
                            }
                            else
                            {
                                // create level-up node
                                if (_dirInfo[i].Name == ".." && _stPath != "")
                                {
                                    // ".." becomes the level-up node only below the root path. It
                                    // is added straight away, so it comes before every directory
                                    // and file.
                                    _dln = new DirectoryLevelUpRTNode(_dirInfo[i].Name);
                                    _dln.EntryInfo = _dirInfo[i];
                                    this.UnderlyingModel.AddRootNode(_dln);
                                }
                                else
                                {
                                    // Only DIRFLAG_DIR entries become directories. A ".." at the
                                    // root path and entries with any other flag are dropped.
                                    if (_dirInfo[i].Flag == RuntimeRFSModel.DIRFLAG_DIR && _dirInfo[i].Name != "..")
                                    {
                                        DirectoryNodeRT dtNote = new DirectoryNodeRT(_dirInfo[i].Name, this);
                                        dtNote.EntryInfo = _dirInfo[i];

                                        _dtnodes.Add(dtNote);
                                    }
                                }
                            }
                        }
					}
				}

                // add dir nodes
                for (int i = 0; i < _dtnodes.Count; i++)
                {
                    // Directories come first, then files, each group in the order the device sent
                    // it.
                    this.UnderlyingModel.AddRootNode((DirectoryNodeRT)_dtnodes[i]);
                }

				// add file nodes 
				for (int i = 0; i < _ftnodes.Count; i++)
				{
                    this.UnderlyingModel.AddRootNode((FileNodeRT)_ftnodes[i]);
                }
				
				// focus first one
				if (_view.Nodes.Count > 0)
				{
					// Selects the first row, which is the level-up node whenever there is one.
					_view.Nodes[0].Selected = true;
					_view.Nodes[0].Focus(0);
				}
				// A successful listing re-arms the single fallback to the root.
				_bErrorRetry = false;
            }
			catch (Exception e)
			{
				// The first failure retries once with the root path, and that nested RefillSync
				// runs this method again. A second failure in a row shows the error and re-arms
				// the retry.
				if (_bErrorRetry == false)
				{
					// if errors go to root
					_bErrorRetry = true;
					RefillSync(_online, "");
				}
				else
				{
					_bErrorRetry = false;
					SystemInstances.Engine.MessageService.Error(e.Message);
				}
			}
            finally
            {
                try
                {
                    // Disconnect errors are ignored so that the state below is always reset.
                    _online.SharedDisconnect(dirStateInfo);
                }
                catch
                {
                }
                _bIsInOnlineOperation = false;
                // Ends the wait loop in RefillSync, which polls Infos.
                dirStateInfo.Infos = new IDirInfo[0];
            }
        }
        /// <summary>
        /// call rename directory
        /// wait for the answer
        /// </summary>
        /// <param name="stNameOld">the old directory name</param>
        /// <param name="stNameNew">the new directory name</param>
		public void RaiseValueChangedDirSync(string stNameOld, string stNameNew)
		{
            // Uses the device stored by the last listing, so a listing must have run before a
            // rename.
            DirServiceStateInformation dirStateInfo = new DirServiceStateInformation(_online.CreateDirFunctionService());
            try
            {
                _online.SharedConnect(dirStateInfo);
                _bIsInOnlineOperation = true;
                // call rename directory function
                IDirectoryFunctionService2 srvDir = dirStateInfo.DirService as IDirectoryFunctionService2;
                // Renaming needs IDirectoryFunctionService2. Otherwise the NotSupportedException
                // goes to the catch below, which releases the connection and passes it on.
                if (srvDir == null)
                    throw new NotSupportedException(Strings.ErrRenameNotSupport);
                // The argument order is the new name first, then the old name.
                IAsyncResult aMirg = srvDir.BeginRenameDir(CBRenameDir, dirStateInfo, stNameNew, stNameOld);
                
                // wait for answer
                if (aMirg.CompletedSynchronously)
                {
                    CBRenameDir(aMirg);
                }
                else
                {
                    // wait for answer
                    long startTicks = DateTime.Now.Ticks;
                    // CBRenameDir sets Infos to an empty array when it is done, which ends this
                    // loop. Otherwise the wait gives up after MAX_INTERVAL.
                    while (dirStateInfo.Infos == null)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if ((DateTime.Now.Ticks - startTicks) > MAX_INTERVAL)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Releases the connection when an exception occurs, then passes the exception on
                // to the caller, which shows it. On completion CBRenameDir releases it.
                try
                {
                    _online.SharedDisconnect(dirStateInfo);
                }
                catch
                {
                }
                _bIsInOnlineOperation = false;
                throw;
            }
		}

        /// <summary>
        /// callback of the rename directory
        /// </summary>
        /// <param name="asRes">the frname status</param>
		public void CBRenameDir(IAsyncResult asRes)
		{
            DirServiceStateInformation dirStateInfo = asRes.AsyncState as DirServiceStateInformation;
            IDirectoryFunctionService2 srvDir = dirStateInfo.DirService as IDirectoryFunctionService2;
            try
            {
                srvDir.EndRenameDir(asRes);
            }
            catch (Exception e)
            {
                SystemInstances.Engine.MessageService.Error(e.Message);
			}
            finally
            {
                // if device is still connected then refill with the current path
                if (_online.IsConnected)
                {
                    // Refreshes the listing whether the rename worked or not, so the view shows
                    // the names the device actually has. RefillSync opens its own connection with
                    // a new state.
                    RefillSync(_online, _stPath);
                }
                
                try
                {
                    _online.SharedDisconnect(dirStateInfo);
                }
                catch
                {
                }
                _bIsInOnlineOperation = false;
                // Releases the wait loop in RaiseValueChangedDirSync.
                dirStateInfo.Infos = new IDirInfo[0];
            }
		}

        /// <summary>
        /// call renameFile 
        /// wait for the device to return
        /// </summary>
        /// <param name="e">the event</param>
        /// <param name="stNameOld">the old file name</param>
        /// <param name="stNameNew">the new file name</param>
        /// <exception cref="System.NotSupportedException">if function is not supported</exception>
		public void RaiseValueChangedFileSync(TreeTableModelEventArgs e, string stNameOld, string stNameNew)
		{
			// The change is raised before the device rename is attempted. A failed rename is
			// corrected by the refill in CBRenameFile.
			RaiseChanged(e);
            IDirectoryFunctionService2 dirfsrv = null;
            try
            {
                dirfsrv = _online.CreateDirFunctionService() as IDirectoryFunctionService2;
				if (dirfsrv == null)
				{
                    throw new NotSupportedException(Strings.ErrRenameNotSupport);
                }
                _online.SharedConnect(dirfsrv);
                _bIsInOnlineOperation = true;
                // The service itself serves as async state and as connection key, so the callback
                // can end the call without a DirServiceStateInformation. The argument order is the
                // new name, then the old name.
                IAsyncResult aMirg = dirfsrv.BeginRenameFile(CBRenameFile, dirfsrv, stNameNew, stNameOld);
                if (aMirg.CompletedSynchronously)
                {
                    CBRenameFile(aMirg);
                }
                else
                {
                    // wait for answer
                    long startTicks = DateTime.Now.Ticks;
                    // No state object carries a result here, so the wait polls IsCompleted, for up
                    // to MAX_INTERVAL.
                    while (!aMirg.IsCompleted)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if ((DateTime.Now.Ticks - startTicks) > MAX_INTERVAL)
                        {
                            break;
                        }
                    }
                }
            }
            // if something goesn wrong then disconnect
            catch
            {
                try
                {
                    _online.SharedDisconnect(dirfsrv);
                }
                catch
                {
                }
                _bIsInOnlineOperation = false;
            }
		}

        /// <summary>
        /// callback function if rename file is called
        /// </summary>
        /// <param name="asRes">the result</param>
		public void CBRenameFile(IAsyncResult asRes)
		{
            IDirectoryFunctionService2 dirfsrv = asRes.AsyncState as IDirectoryFunctionService2;
			try
			{
                dirfsrv.EndRenameFile(asRes);
            }
            catch (Exception e)
            {
                SystemInstances.Engine.MessageService.Error(e.Message);
                // if device is still connected then refill with the current path
                if (_online.IsConnected)
                {
                    // Only a failed rename refills, which restores the file name shown from the
                    // device.
                    RefillSync(_online, _stPath);
                }
            }
            finally
            {
                try
                {
                    _online.SharedDisconnect(dirfsrv);
                }
                catch
                {
                }
                _bIsInOnlineOperation = false;
            }
        }
        /// <summary>
        /// Determines whether this path is the same.
        /// </summary>
        /// <param name="stPath1">The path1 to compare.</param>
        /// <param name="stPath2">The path2 to compare.</param>
        private static bool PathEquals(string stPath1, string stPath2)
        {
            Debug.Assert(stPath1 != null);
            Debug.Assert(stPath2 != null);

            stPath1 = stPath1.Replace('/', '\\');
            stPath2 = stPath2.Replace('/', '\\');

            return stPath1 == stPath2;
        } 
        #endregion
	}
}
