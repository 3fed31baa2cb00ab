/*
 * Picks and builds the editor for a connector by its module type. GetMatch scores 100 for the
 * local CAN device type or the CANopen safety device type and -1 for any other type. Create
 * returns the matching editor for those same two types. A static class keeps two public Guid-keyed
 * maps, one per editor kind, which every caller in the process shares.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.OnlineHelp;

using PELTELOR.ElreVia.DeviceEditorCANbusDevice.EditorPages;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.Safety;


using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
   #region Factory

   [TypeGuid("{96B1AC91-8F89-4b0c-911E-EE6AB187C50A}")]
   public class CANbusLocalDeviceEditorFactory : IConnectorEditorFactory
   {
      /// <summary>
      /// Both supported types score the same 100, so the score alone does not show which of the two
      /// editors Create will build.
      /// </summary>
      public int GetMatch(IDeviceObject deviceObject, IConnector connector)
      {
         if (connector.ModuleType == CANConstants.CAN_LOCALDEVICE_MODULETYPE
             || connector.ModuleType == CANopenSafetyConstants.CANOPENSAFETYDEVICE_MODULETYPE)
         {
            return 100;
         }
         return -1;
      }

      public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
      {
         if(connector.ModuleType == CANConstants.CAN_LOCALDEVICE_MODULETYPE)
            return new CANBusLocalDeviceEditor();
         else if (connector.ModuleType == CANopenSafetyConstants.CANOPENSAFETYDEVICE_MODULETYPE)
            return new CANopenSafetySlaveDeviceEditor();

         // Reached only for module types that GetMatch scores -1.
         return null;
      }
   }
   #endregion

   /// <summary>
   /// Static Class to exchange device-specific editors by their GUID
   /// </summary>
   public static class Exchange
   {
      #region public vars
      /// <summary>
      /// Static and public, so the non-safety editors stored here can be read and changed by any
      /// code.
      /// </summary>
      public static Dictionary<Guid, CANBusLocalDeviceEditor> dtUnsafeEditorByGuid = new Dictionary<Guid,CANBusLocalDeviceEditor>();
      /// <summary>
      /// Same as the map above, but for safety slave editors.
      /// </summary>
      public static Dictionary<Guid, CANopenSafetySlaveDeviceEditor> dtSafeEditorByGuid = new Dictionary<Guid, CANopenSafetySlaveDeviceEditor>();
      #endregion
   }
}
