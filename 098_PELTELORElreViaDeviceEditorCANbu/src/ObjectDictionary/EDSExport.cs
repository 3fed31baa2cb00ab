/*
 * Writes a slave's object dictionary to an EDS file chosen in a save dialog, then installs that
 * file as a device. A converter component, created by a fixed Guid, turns the file into device
 * descriptions, and each description is imported into the first device repository source. Failure
 * to create the converter or to import the file is reported through the message service and stops
 * installation. A failing single description is skipped.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
   internal class EDSExport
   {
      public void ExportEDSFile(string stDeviceName, CANSlaveParams slaveparams)
      {

         SaveFileDialog saveFileDialog1 = new SaveFileDialog();
         
         saveFileDialog1.DefaultExt = ".eds";
         saveFileDialog1.Filter = "CANopen eds files (*.eds)|*.eds";
         // The file name defaults to the device name; cancelling the dialog does nothing.
         saveFileDialog1.FileName = stDeviceName;
         if (saveFileDialog1.ShowDialog() == DialogResult.OK)
         {
            SaveEdsFile(saveFileDialog1.FileName, slaveparams);
         }
      }
   #region private method
      private bool SaveEdsFile(string stFileName, CANSlaveParams slaveparams)
      {
         // Installation runs only when the dictionary export returns true.
         if (!slaveparams.OD.Export(stFileName, slaveparams))
            return false;

         InstallDevice(stFileName);

         return true;
      }

      private static bool InstallDevice(string stFileName)
      {
         IDeviceDescriptionConverter eds2xmlConvert;

         Guid uiID = new Guid(0x1ce4a9c1, 0x37d3, 0x496c, 0x9e, 0x80, 0xcd, 0x99, 0xad, 0x38, 0x07, 0xee);
         IDeviceDescriptionConverterFactory instance;
         try
         {
            instance = (IDeviceDescriptionConverterFactory)ComponentManager.Singleton.CreateInstance(uiID);
            Debug.Assert(instance != null);
            eds2xmlConvert = instance.Create();
         }
         catch (Exception e)
         {
            SystemInstances.Engine.MessageService.Error(string.Format("Could not create the device description converter '{0}': {1}",uiID,e.Message));
            return false;
         }

         bool ok = false;

         try
         {
            // The file is opened read-only and closed after Import. A false result from Import
            // gets its own message below.
            using (FileStream fs = File.OpenRead(stFileName))
               ok = eds2xmlConvert.Import(fs, stFileName);
         }
         catch (Exception e)
         {
            SystemInstances.Engine.MessageService.Error(string.Format("Could not import device file '{0}': {1}", stFileName, e.Message));
            return false;
         }

         if (!ok)
         {
            SystemInstances.Engine.MessageService.Error(string.Format("Could not import device file '{0}'", stFileName));
            return false;
         }

         // Each description is written into a new memory stream, rewound to 0 so the repository
         // reads it from the start, and imported with the EDS file's folder. An exception there
         // moves on to the next description, and the method still returns true.
         for (int i = 0; i < eds2xmlConvert.DeviceDescriptionCount; i++)
         {
            try
            {
               MemoryStream ms = new MemoryStream();
               eds2xmlConvert.GetDeviceDescription(i, ms);
               ms.Position = 0;
               string stDirectory = Path.GetDirectoryName(stFileName);
               DeviceRepository.ImportDevice(ms, DeviceRepository.Sources[0], stDirectory); //0-> Default Repository
            }
            catch{}
         }

         return true;
      }
   #region helper
      /// <summary>
      /// Resolved on every access from the instance factory, keyed by the interface's full type
      /// name.
      /// </summary>
      private static IDeviceRepository DeviceRepository
      {
         get
         {
            return (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
         }
      }

      #endregion
   #endregion
   }
}
