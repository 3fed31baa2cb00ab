/*
 * Offers one command that either opens the device repository dialog or runs a single-file device
 * import, depending on a feature setting. The import path gathers every converter factory's filter
 * pairs into one sorted list, shows an open-file dialog, and maps the chosen filter index back to
 * its factory. The file is imported through that factory's converter, except that names ending in
 * devdesc.xml are forced to the native converter. Each resulting description is copied into memory
 * and imported into the repository's first source. Afterwards the converter is cleaned up and the
 * device cache is saved. A companion type supplies the command category.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.DeviceRepository
{
  [TypeGuid("{9790AD8B-5ECD-4840-8CCE-BE68AAF1D5E9}")]
  [AssociatedOnlineHelpTopic("elrevia.chm::/Device_Repository.htm")]
  [AssociatedOnlineHelpTopic("core.DeviceRepository.Devices.chm::/Device_Repository....htm")]
  public class DeviceRepositoryCommand : IStandardCommand
  {
    /// <summary>
    /// Words under which the command is reached in batch mode; ExecuteBatch accepts no further
    /// arguments.
    /// </summary>
    private static readonly string[] BATCH_COMMAND = new string[] { "installation", "devicerepository" };

    /// <summary>
    /// Cached lazily by FeatureSettingsMgr and left null while no settings manager is available.
    /// </summary>
    private static IFeatureSettingsManager s_featureSettingsMgr;

    #region IStandardCommand Members

    /// <summary>
    /// Creates the batch argument list for this command.
    /// </summary>
    /// <returns>The batch argument list for this command.</returns>
    public string[] CreateBatchArguments()
    {
      return new string[] { };
    }
    
    /// <summary>
    /// Called after the command was added to the UI.
    /// </summary>
    public void AddedToUI()
    {
    }

    /// <summary>
    /// Called after the command was removed from the UI.
    /// </summary>
    public void RemovedFromUI()
    {
    }

    public Guid Category
    {
      get { return DeviceCommandCategory.TypeGuid; }
    }

    public string Name
    {
      get
      {
        // The same flag chosen by ExecuteBatch selects the text, so the label matches what the
        // command opens.
        if (DeviceRepositoryCommand.EnableRepositoryDialog)
          return Strings.DeviceRepositoryCommandName;
        else 
          return Strings.InstallDeviceCommandName;
      }
    }

    public string Description
    {
      get 
      {
        if (DeviceRepositoryCommand.EnableRepositoryDialog)
          return Strings.DeviceRepositoryCommandDescription;
        else
          return Strings.InstallDeviceCommandDescription; 
      }
    }

    public string ToolTipText
    {
      get { return Name; }
    }

    public System.Drawing.Icon SmallIcon
    {
      get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceRepository.Images.DeviceIconSmall.ico"); }
    }

    public System.Drawing.Icon LargeIcon
    {
      get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceRepository.Images.DeviceIconLarge.ico"); }
    }

    public bool Enabled
    {
      get { return true; }
    }

    public bool IsVisible(bool bContextMenu)
    {
      // Shown in menus and toolbars but never in context menus.
      return !bContextMenu;
    }

    public string[] BatchCommand
    {
      get { return DeviceRepositoryCommand.BATCH_COMMAND; }
    }

    public void ExecuteBatch(string[] arguments)
    {
			// Batch calls must pass an empty array, and they need a frame because both paths open
			// modal dialogs.
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

      if (DeviceRepositoryCommand.EnableRepositoryDialog)
      {
        DeviceRepositoryDialog dlg = new DeviceRepositoryDialog();  
        dlg.ShowDialog(SystemInstances.FrameForm);
        return;
      }

      OpenFileDialog openFileDialog = new OpenFileDialog();
      openFileDialog.DefaultExt = "devdesc.xml";
      // Keys are "description|pattern" pairs; the sorted order becomes the filter order, which
      // later lets FilterIndex map back to a factory.
      LSortedList<string, IDeviceDescriptionConverterFactory> converters =
        new LSortedList<string, IDeviceDescriptionConverterFactory>();

      foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(
        typeof(IDeviceDescriptionConverterFactory).FullName, null))
      {
        try
        {
          IDeviceDescriptionConverterFactory fac =
            (IDeviceDescriptionConverterFactory)ComponentManager.Singleton.CreateInstance(guid);
          Debug.Assert(fac != null);
          string[] fileFilters = fac.FileFilter.Split('|');
          // Walks the filter in pairs: "A|*.a|B|*.b" gives two entries, and an odd trailing
          // element is ignored. A factory that throws loses all of its entries.
          for (int i = 0; i < fileFilters.Length / 2; ++i)
          {
            converters.Add(fileFilters[i * 2] + "|" + fileFilters[i * 2 + 1], fac);
          }
        }
        catch {}
      }

      // Preselect the filter containing 'devdesc.xml'.
      // If no such filter exists, the first filter is preselected.
      int index = 1;
      LStringBuilder builder = new LStringBuilder();
      // FilterIndex is 1-based; the last key containing devdesc.xml wins. Otherwise it stays 1,
      // the first filter.
      foreach (KeyValuePair<string, IDeviceDescriptionConverterFactory> pair in converters)
      {
        if (pair.Key.Contains("devdesc.xml"))
          index = converters.IndexOfKey(pair.Key) + 1;
        builder.Append(pair.Key);
        builder.Append("|");
      }
      openFileDialog.FilterIndex = index;
      // Removes the trailing separator added after the last pair.
      openFileDialog.Filter = builder.ToString().Trim('|');
      openFileDialog.Title = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InstallDeviceDescriptionTitle");
      openFileDialog.Multiselect = false;
      Guid guidFileDialog = new Guid("{E841843B-387A-4658-9C67-D72235315AF8}");
      // Dialog folder and settings are restored and stored under this fixed GUID, so they persist
      // between runs of this command.
      Controls.Common.FileDialogHelper.RestoreState(openFileDialog, guidFileDialog);
      if (openFileDialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
      {
        Controls.Common.FileDialogHelper.StoreState(openFileDialog, guidFileDialog);
        // Same order as the builder, so the 1-based index minus one finds the factory of the
        // chosen filter.
        IDeviceDescriptionConverterFactory factory = converters.Values[openFileDialog.FilterIndex - 1];
        Debug.Assert(factory != null);
        IDeviceDescriptionConverter converter = factory.Create();
        IDeviceDescriptionConverter2 converter2 = converter as IDeviceDescriptionConverter2;
        if (converter != null)
        {
          // The file is converted and imported to ChunkedMemoryStream
          // so the file stays open as short as possible.
          int nImported = 0;
          FileStream fileStream = null;
          try
          {
            fileStream = File.OpenRead(openFileDialog.FileName);
            // Files ending in 'devdesc.xml' are always imported by the native converter,
            // all other files never by the native converter.
            if (openFileDialog.FileName.ToLowerInvariant().EndsWith("devdesc.xml"))
            {
              // A file named devdesc.xml chosen under another filter still goes to the native
              // converter. A non-devdesc file chosen under the native filter gets a fresh
              // converter from the chosen factory, and if that is native again it is kept.
              if (!(converter is NativeDeviceDescriptionConverter))
              {
                converter = new NativeDeviceDescriptionConverter();
                converter2 = converter as IDeviceDescriptionConverter2;
              }
            }
            else
            {
              if (converter is NativeDeviceDescriptionConverter)
              {
                converter = factory.Create();
                converter2 = converter as IDeviceDescriptionConverter2;
              }
            }
            if (converter2 != null)
              converter2.Import(fileStream, openFileDialog.FileName, NotificationHandler);
            else
              converter.Import(fileStream, openFileDialog.FileName);

            // Each description is written to a fresh memory stream, so the source file can be
            // closed in finally without waiting for the repository.
            for (int i = 0; i < converter.DeviceDescriptionCount; i++)
            {
              ChunkedMemoryStream newStream = new ChunkedMemoryStream();
              converter.GetDeviceDescription(i, newStream);
              // Copies only the bytes written so far (up to Position) into the stream handed to
              // the repository.
              ChunkedMemoryStream impStream = new ChunkedMemoryStream(newStream.ToArray(),
                0, (int)newStream.Position);
              ((DeviceRepository)Common.Repository).ConverterFactoryGuid =
                ((TypeGuidAttribute)factory.GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
              // Imports into the first repository source, passing the file's directory; a null
              // result counts as not imported.
              IDeviceIdentification device = Common.Repository.ImportDevice(impStream,
                Common.Repository.Sources[0], Path.GetDirectoryName(openFileDialog.FileName));
              ((System.IO.Stream)newStream).Close();
              if (device != null)
                nImported++;
            }
            // Success is reported only for one or more imported devices; zero imports show no
            // message.
            if (nImported == 1)
              SystemInstances.Engine.MessageService.Information(Strings.DeviceInstalledSuccessfully);
            else if (nImported > 1)
              SystemInstances.Engine.MessageService.Information(
                String.Format(Strings.DevicesInstalledSuccessfully, nImported));
          }
          catch (Exception e)
          {
						// Any failure while opening, converting or importing is shown as one error
						// with the file name and the exception message.
						string stMessage = SystemInstances.Engine.ResourceManager.GetString(
							typeof(Strings), "CannotImportDeviceDescription");
						string stReport = String.Format(
							stMessage, openFileDialog.FileName, e.Message);
            SystemInstances.Engine.MessageService.Error(stReport);
          }
          finally
          {
            if (fileStream != null)
              fileStream.Close();
          }
        }
        // Runs after success or failure, and the device cache is saved even when nothing was
        // imported.
        if (converter2 != null)
          converter2.CleanUp();
        ((DeviceRepository)Common.Repository).SaveDeviceCache();
      }
    }
    
    private void NotificationHandler(object sender, DeviceConverterNotificationEventArgs e)
    {
      // Each converter notification is shown as a separate warning naming the file.
      string message = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportDeviceDescriptionNotification");
      string data = string.Format(message, e.FileName, e.Message);
      SystemInstances.Engine.MessageService.Warning(data);
    }

    private static IFeatureSettingsManager FeatureSettingsMgr
    {
      get
      {
        // Stays null and is looked up again on each access until the system instance becomes
        // available.
        if (s_featureSettingsMgr == null
          && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFeatureSettingsManager).FullName))
        {
          s_featureSettingsMgr = (IFeatureSettingsManager)
            ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFeatureSettingsManager).FullName);
        }
        return s_featureSettingsMgr;
      }
    }

    /// <summary>
    /// This method checks the status of the device repository feature:
    /// if no settings manager is present, the feature is assumed to be enabled.
    /// Otherwise, it refers to the "device-management/enable-repository-dialog" feature settings value.
    /// </summary>
    public static bool EnableRepositoryDialog
    {
      get
      {
        IFeatureSettingsManager mgr = DeviceRepositoryCommand.FeatureSettingsMgr;
        // Missing manager or missing setting both default to the repository dialog.
        return mgr == null || mgr.GetFeatureSettingValue("device-management", "enable-repository-dialog", true);
      }
    }
    #endregion
  }


  [TypeGuid("{61ACA6D6-F298-47be-972E-99601E7E9410}")]
  public class DeviceCommandCategory : ICommandCategory
  {
    #region ICommandCategory Members
    public string Text
    {
      get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DeviceCommandCategoryText"); }
    }

    public string Description
    {
      get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DeviceCommandCategoryDescription"); }
    }

    public static Guid TypeGuid
    {
      // Reads the GUID from this type's own TypeGuid attribute, which
      // DeviceRepositoryCommand.Category returns.
      get { return ((TypeGuidAttribute)typeof(DeviceCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
    }

    #endregion
  }

}
