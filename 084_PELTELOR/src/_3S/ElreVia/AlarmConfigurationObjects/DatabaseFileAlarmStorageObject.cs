/*
 * Describes a device-side SQLite alarm storage that supplies a language model through a code
 * generator and, during download, makes sure its subdirectory and database file exist on the
 * device. OnDuringDownload fixes the database file name and opens a shared connection.
 * CreateSubdirectory and its callback validate or create the subdirectory. CheckDatabaseFileExists
 * and its callback then list that directory and copy the embedded database resource over when the
 * file is missing. The shared connection is released by the step that ends this chain, and the
 * file name field must be set before any callback runs.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Reflection;
  using System.Windows.Forms;

  using PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration;
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.LanguageModel;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.Core.Online;
  using PELTELOR.ElreVia.DeviceObject;

  /// <summary>
  /// Describes an alarm storage where corresponding alarm/event data is stored in a sqllite-database file (on device side).
  /// </summary>
  [StorageVersion("3.4.3.0")]
  [TypeGuid("{5BD56248-46FC-4108-BE33-ED01AD87D070}")]
  internal sealed class DatabaseFileAlarmStorageObject : AbstractAlarmStorageObject, ILanguageModelProvider3
  {
    #region Member variables

    /// <summary>
    /// Values of IDirInfo.Flag that CreateSubdirectoryCB treats as a plain file and as a directory
    /// when an existing entry matches the subdirectory name.
    /// </summary>
    private const uint FILE = 0;
    private const uint DIRECTORY = 2;

    /// <summary>
    /// Holding the language model related data, e.g. needed for end user access via selection lists.
    /// </summary>
    [DefaultSerialization("LanguageModelData")]
    [StorageVersion("3.4.4.0")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    private DatabaseFileAlarmStorageLanguageModelData _databaseFileAlarmStorageLanguageModelData = new DatabaseFileAlarmStorageLanguageModelData();

    /// <summary>
    /// Null until OnDuringDownload runs; the asynchronous callbacks and DownloadDatabaseFile rely
    /// on it to download and disconnect.
    /// </summary>
    private IOnlineDevice3 _onlineDevice;
    /// <summary>
    /// Compared case-insensitively against device directory listings and used as the target file
    /// name of the download.
    /// </summary>
    private string _stDatabaseFileName;

    #endregion /Member variables

    #region IDatabaseFileAlarmStorageObject

    /// <summary>
    /// Gets the namespace of this object.
    /// </summary>
    public override Guid Namespace
    {
      get
      {
        return Guids.ALARM_STORAGE_NAMESPACE;
      }
    }

    #endregion IDatabaseFileAlarmStorageObject - end

    #region Language model provider

    internal string MessageGuidPragma
    {
      get
      {
        Guid guid = Guid.Empty;
        if (null != _metaObject)
        {
          guid = _metaObject.ObjectGuid;
        }
        // Doubled braces are escapes in string.Format; the result reads {nobp}{messageguid
        // '<guid>'} followed by a newline.
        return string.Format("{{nobp}}{{messageguid '{0}'}}\n", guid);
      }
    }

    public string GetLanguageModel2(out List<List<string>> codeTables)
    {
      // Hands the generator a fresh empty list; GetLanguageModel passes null instead.
      codeTables = new List<List<string>>();

      return DoGetLanguageModel(codeTables);
    }

    public bool NeedsContextForLanguageModelProvision
    {
      get
      {
        return false;
      }
    }

    public string GetLanguageModel()
    {
      return DoGetLanguageModel(null);
    }

    private string DoGetLanguageModel(List<List<string>> codeTables)
    {
      // A new generator is created on each call, so no generator state is kept between language
      // model requests.
      DatabaseFileAlarmStorageSTCodeGenerator stCodeGenerator = new DatabaseFileAlarmStorageSTCodeGenerator(this);

      return stCodeGenerator.GetLanguageModel(codeTables);
    }

    #endregion /Language model provider

    internal DatabaseFileAlarmStorageLanguageModelData LanguageModelData
    {
      get
      {
        return _databaseFileAlarmStorageLanguageModelData;
      }
    }

    internal void OnDuringDownload(OnlineEventArgs e)
    {
      // The object named by the event's GUID provides the file name; for example, Storage1 gives
      // Storage1.alarmstorage.sqlite. This must happen before the directory callbacks run, because
      // they compare against it.
      IMetaObject thisMos = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, e.GuidObject);

      _stDatabaseFileName = string.Format("{0}.alarmstorage.sqlite", thisMos.Name);

      IMetaObjectStub deviceMos = AlarmCommon.ObjectManagerUtilities.FindOwningObject(_metaObject.ProjectHandle, _metaObject.ObjectGuid, typeof(IDeviceObject));
      _onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(deviceMos.ObjectGuid) as IOnlineDevice3;
      IDirectoryFunctionService directoryFunctionService = _onlineDevice.CreateDirFunctionService();
      try
      {
        // After a successful connect the connection is not released here; the callback chain
        // started by CreateSubdirectory disconnects it.
        _onlineDevice.SharedConnect(directoryFunctionService);
        try
        {
	        CreateSubdirectory(directoryFunctionService);
        }
	      catch
	      {
	        // Only a synchronous failure reaches this point, so the connection is released before
	        // the exception is rethrown to the outer handler, which reports its message.
	        _onlineDevice.SharedDisconnect(directoryFunctionService);
	        throw;
	      }
      }
      catch (Exception ex)
      {
        // Errors are reported to the message service instead of being propagated to the caller of
        // the download event.
        SystemInstances.Engine.MessageService.Error(ex.Message);
      }
    }

    private void CreateSubdirectory(IDirectoryFunctionService directoryFunctionService)
    {
      // An empty name or "." means the database sits in the device's default directory, so no
      // subdirectory is validated or created.
      if (string.IsNullOrEmpty(Subdirectory) ||
        Subdirectory.Equals("."))
      {
        // Simply check the existence of the database file and download if required...
        CheckDatabaseFileExists(directoryFunctionService);
        return;
      }

      // Lists the device's top-level directory (empty path) to find out whether an entry with the
      // subdirectory name already exists.
      IAsyncResult asyncResult = directoryFunctionService.BeginGetDirectoryInfos(CreateSubdirectoryCB, directoryFunctionService, string.Empty, true);
      if (asyncResult.CompletedSynchronously)
      {
	      CreateSubdirectoryCB(asyncResult);	
      }      
    }

    private void CreateSubdirectoryCB(IAsyncResult asyncResult)
    {
      IDirectoryFunctionService directoryFunctionService = asyncResult.AsyncState as IDirectoryFunctionService;
      try
      {
        bool bContinue = true;
        IDirInfo[] infos = directoryFunctionService.EndGetDirectoryInfo(asyncResult);

        bool bIsAmbiguousWithFile = false;
        int iIndex = 0; 
        if (null != infos)
        {
          string stSubdirectory = Subdirectory;
          // Only a single directory level is accepted: a name such as logs/alarms is rejected, as
          // is any name containing "..". Both cases end the chain with a disconnect below.
          if (stSubdirectory.Contains("/") ||
            stSubdirectory.Contains("\\"))
          {
            SystemInstances.Engine.MessageService.Error(Strings.NestedSubdirectory_Error);
            bContinue = false;
          }
          else if (stSubdirectory.Contains(".."))
          {
            SystemInstances.Engine.MessageService.Error(Strings.InvalidSubdirectoryName_Error);
            bContinue = false;
          }

          if (bContinue)
          {
            // Case-insensitive search for an entry with the same name; iIndex stays on the match
            // so its flag can be checked afterwards.
            while (!bIsAmbiguousWithFile &&
              iIndex < infos.Length)
            {
              if (stSubdirectory.Equals(infos[iIndex].Name, StringComparison.OrdinalIgnoreCase))
              {
                bIsAmbiguousWithFile = true;
              }
              else
              {
                iIndex++;
              }
            }
          }
        }

        if (bContinue)
        {
          // A matching directory is reused, a matching file blocks creation, and any other flag
          // value falls through to the database check. When nothing matched, or the listing was
          // null and the name checks were skipped, the subdirectory is created.
          if (bIsAmbiguousWithFile) 
          {
            switch (infos[iIndex].Flag)
            {
              case DIRECTORY:
                // NOP
                break;
              case FILE:
                bContinue = false;
                SystemInstances.Engine.MessageService.Error(Strings.InvalidSubdirectory_Error);
                break;
              default:
                break;
            }
          }
          else
          {
            // Create subdirectory if it doesn't exist yet (two-stage step)...
            directoryFunctionService.CreateDirectory(Subdirectory);
          }
        }

        // Continuing hands disconnecting over to the next listing callback; on the stop path this
        // method releases the connection itself.
        if (bContinue)
        {
          // Check existence of the database file...
          CheckDatabaseFileExists(directoryFunctionService);
        }
        else
        {
          _onlineDevice.SharedDisconnect(directoryFunctionService);
        }
      }
      catch (Exception)
      {
        // Any exception, such as from EndGetDirectoryInfo or CreateDirectory, is reported with a
        // generic message, and the connection is released.
        SystemInstances.Engine.MessageService.Error(Strings.ProblemWhileCreateDirectory_Error);
        _onlineDevice.SharedDisconnect(directoryFunctionService);
      }
    }

    private void CheckDatabaseFileExists(IDirectoryFunctionService directoryFunctionService)
    {
      // An empty string lists the top-level directory; otherwise the subdirectory is listed as
      // returned by Subdirectory, so "." is listed as ".".
      string stFullDirectoryToSearch = string.Empty;
      if (!string.IsNullOrEmpty(Subdirectory))
      {
        stFullDirectoryToSearch = Subdirectory;
      }

      IAsyncResult asyncResult = directoryFunctionService.BeginGetDirectoryInfos(GetDirectoryEntriesCB, directoryFunctionService, stFullDirectoryToSearch, true);
      if (asyncResult.CompletedSynchronously)
      {
	      GetDirectoryEntriesCB(asyncResult);
      }      
    }

    private void GetDirectoryEntriesCB(IAsyncResult asyncResult)
    {
      IDirectoryFunctionService directoryFunctionService = asyncResult.AsyncState as IDirectoryFunctionService;
      try
      {
        try
        {
          IDirInfo[] infos = directoryFunctionService.EndGetDirectoryInfo(asyncResult);
          bool bFound = false;
          if (null != infos)
          {
            int iIndex = 0;
            while (!bFound &&
              iIndex < infos.Length)
            {
              // Case-insensitive match against the name fixed in OnDuringDownload.
              if (_stDatabaseFileName.Equals(infos[iIndex].Name, StringComparison.OrdinalIgnoreCase))
              {
                bFound = true;
              }
              else
              {
                iIndex++;
              }
            }
          }

          if (!bFound)
          {
	          // The file is copied only when it is missing, so an existing database on the device
	          // is not overwritten.
	          DownloadDatabaseFile();
          }
        }
        catch (Exception ex)
        {
          // When the subdirectory name is longer than 50 characters, a generic download error is
          // shown instead of the exception text.
          int nSubdirectoryPathMaxLength = 50;

          if ((null != Subdirectory) && (nSubdirectoryPathMaxLength < Subdirectory.Length))
          {
            // Subdirectory name maybe too long?
            SystemInstances.Engine.MessageService.Error(Strings.ProblemWhileDownloadingStorageFile_Error);
          }
          else
          {
            SystemInstances.Engine.MessageService.Error(ex.Message);
          }
        }
      }
      finally
      {
	      // Runs on both success and failure, ending the shared connection opened in
	      // OnDuringDownload; AsyncState is the directory service passed to the Begin call.
	      _onlineDevice.SharedDisconnect(asyncResult.AsyncState);
      }      
    }

    private void DownloadDatabaseFile()
    {
      Assembly assembly = Assembly.GetAssembly(GetType());
      // The template database ships as an embedded resource of this assembly.
      Stream stream = assembly.GetManifestResourceStream("PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmStorage.sqlite");

      string stSubdirectory = string.Empty;
      if (!string.IsNullOrEmpty(Subdirectory))
      {
        // Uses a forward slash as separator: logs and Storage1.alarmstorage.sqlite give
        // logs/Storage1.alarmstorage.sqlite. With no subdirectory, the bare file name is used.
        stSubdirectory = string.Format("{0}/", Subdirectory);
      }
      string stDatabaseFilePath = string.Format("{0}{1}", stSubdirectory, _stDatabaseFileName);

      IFileDownload2 fileDownload = ((IOnlineDevice2)_onlineDevice).CreateFileDownload(stream, stDatabaseFilePath) as IFileDownload2;
      IAsyncResult asyncResult = fileDownload.BeginDownload(true, null, null);
      try
      {
        // Polls every 100 ms and pumps Windows messages with Application.DoEvents, so the UI keeps
        // responding while this method waits for the download.
        while (!asyncResult.AsyncWaitHandle.WaitOne(100, false))
        {
          Application.DoEvents();
          if (asyncResult.IsCompleted)
          {
            break;
          }
        }
      }
      catch (Exception ex)
      {
        SystemInstances.Engine.MessageService.Error(ex.Message);
      }
      finally
      {
	      // The resource stream is closed once the wait loop ends, before EndDownload completes
	      // the operation.
	      stream.Close();
      }      
			
      fileDownload.EndDownload(asyncResult);
    }

    internal string Subdirectory
    {
      get
      {
        // Strips one leading ./ or .\ so that ./logs becomes logs; a bare "." and null are
        // returned unchanged.
        string stSubDirectory = _stSubDirectory;
        if (null != stSubDirectory)
        {
          if (stSubDirectory.StartsWith("./") || 
            stSubDirectory.StartsWith(".\\"))
          {
            stSubDirectory = stSubDirectory.Substring(2);
          }
        }

        return stSubDirectory;
      }
    }
  }
}
