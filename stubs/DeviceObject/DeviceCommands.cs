// Part of the stand-in for the platform: the device commands (Add, Insert, Plug and Update Device) of
// the device command category. Picked in the window they ask for the device in the device catalogue;
// in batch (as the script driver of part 094 runs them) their arguments are
//   add, insert: project handle, parent guid (empty: top level), index (-1: at the end), type, id, version, [module id], name
//   plug:        project handle, slot guid, type, id, version, [module id], name
//   update:      project handle, type, id, version, ["-M=" module id], device guid
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public abstract class DeviceCommand : IStandardCommand
    {
        private static readonly Guid GUID_DEVICECOMMANDCATEGORY = new Guid("{61ACA6D6-F298-47be-972E-99601E7E9410}");

        public Guid Category
        {
            get { return GUID_DEVICECOMMANDCATEGORY; }
        }

        public abstract string Name { get; }

        public abstract string Description { get; }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return null; }
        }

        public abstract bool Enabled { get; }

        public abstract string[] BatchCommand { get; }

        public abstract string[] CreateBatchArguments();

        public abstract void ExecuteBatch(string[] arguments);

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu || Enabled;
        }

        /// <summary>The one object selected in the primary project, null for none.</summary>
        protected static IMetaObject SelectedObject
        {
            get
            {
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                ISVNode[] nodes = project == null ? null : project.SelectedSVNodes;
                return nodes == null || nodes.Length != 1 || nodes[0].IsFolder ? null : nodes[0].GetObjectToRead();
            }
        }

        protected static DeviceObject SelectedDevice
        {
            get
            {
                IMetaObject mo = SelectedObject;
                return mo == null ? null : mo.Object as DeviceObject;
            }
        }

        protected void CheckArgumentCount(string[] arguments, int nMin, int nMax)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            if (arguments.Length < nMin)
                throw new BatchTooFewArgumentsException(BatchCommand, arguments.Length, nMin);
            if (arguments.Length > nMax)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, nMax);
        }

        protected int IntArgument(string[] arguments, int nIndex)
        {
            int nValue;
            if (!int.TryParse(arguments[nIndex], NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue))
                throw new BatchWrongArgumentTypeException(BatchCommand, nIndex, typeof(int).FullName);
            return nValue;
        }

        protected Guid GuidArgument(string[] arguments, int nIndex)
        {
            Guid guid;
            if (!Guid.TryParse(arguments[nIndex], out guid))
                throw new BatchWrongArgumentTypeException(BatchCommand, nIndex, typeof(Guid).FullName);
            return guid;
        }

        /// <summary>The arguments type, id, version and (for a module) module id of a description.</summary>
        protected static string[] IdentificationArguments(IDeviceIdentification identification)
        {
            IModuleIdentification module = identification as IModuleIdentification;
            string[] arguments = { identification.Type.ToString(CultureInfo.InvariantCulture), identification.Id, identification.Version };
            return module == null || string.IsNullOrEmpty(module.ModuleId) ? arguments : arguments.Concat(new[] { module.ModuleId }).ToArray();
        }

        /// <summary>Asks for the device (and its name); null where the user cancels.</summary>
        protected static IDeviceDescription AskDevice(AddDeviceContext context, string stTitle, string[] interfaces, bool bWithName, out string stName, Guid? nameParentGuid = null)
        {
            using (DeviceCatalogueDialog dialog = new DeviceCatalogueDialog(stTitle, context, interfaces, bWithName))
            {
                dialog.NameParentGuid = nameParentGuid;
                stName = null;
                if (dialog.ShowDialog(SystemInstances.FrameForm) != DialogResult.OK || dialog.SelectedDevice == null)
                    return null;
                stName = dialog.DeviceName;
                return dialog.SelectedDevice;
            }
        }

        /// <summary>Adds a device of the description under the parent (Guid.Empty: at the top) at the index
        /// (-1: at the end), with its functional children and slots. A parent device must take the device
        /// by one of its child connectors there.</summary>
        internal static Guid AddDevice(int nProjectHandle, Guid parentGuid, int nIndex, IDeviceIdentification identification, string stName)
        {
            DeviceObject device = new DeviceObject(identification);
            // The device's own rule for its name, as Add Object asks the new object's.
            if (!device.CheckName(stName))
                throw new ObjectNameInvalidException(nProjectHandle, Guid.Empty, stName);
            if (parentGuid != Guid.Empty)
            {
                IMetaObject parent = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, parentGuid);
                string[] free = parent.Object is IDeviceObject ? ((IDeviceObject)parent.Object).GetPossibleInterfacesForInsert(nIndex)
                    : parent.Object is IExplicitConnector ? ((IExplicitConnector)parent.Object).GetPossibleInterfacesForInsert(nIndex) : new string[0];
                if (!device.GetInterfaces(ConnectorRole.Child).Intersect(free).Any())
                    throw new InvalidOperationException(string.Format("The device '{0}' can't be inserted under '{1}': no connector there takes it.", device.DeviceInfo.Name, parent.Name));
            }
            // One step of the undo manager: Undo takes back the device with its children, also the Library
            // Administration that the reading of its new application puts in.
            IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
            undoMgr.BeginCompoundAction("Add Device");
            try
            {
                Guid guid = SystemInstances.ObjectMgr.AddObject(nProjectHandle, parentGuid, Guid.NewGuid(), device, stName, nIndex);
                new DeviceObjectFactory().ObjectCreated(nProjectHandle, guid);
                (SystemInstances.LanguageModelMgr as Core.LanguageModel.LanguageModelManager)?.ReadAddedObjects();
                return guid;
            }
            finally
            {
                undoMgr.EndCompoundAction();
            }
        }

        /// <summary>Runs add or insert from its arguments.</summary>
        protected void ExecuteAddOrInsert(string[] arguments)
        {
            CheckArgumentCount(arguments, 7, 8);
            IDeviceIdentification identification = DeviceObjectFactory.Identify(IntArgument(arguments, 3), arguments[4], arguments[5], arguments.Length == 8 ? arguments[6] : null);
            AddDevice(IntArgument(arguments, 0), GuidArgument(arguments, 1), IntArgument(arguments, 2), identification, arguments[arguments.Length - 1]);
        }

        /// <summary>Asks for a device for the parent at the index and gives the arguments of add or insert.</summary>
        protected string[] AskAddOrInsert(AddDeviceContext context, Guid parentGuid, int nIndex, string[] interfaces)
        {
            string stName;
            IDeviceDescription device = AskDevice(context, Name, interfaces, true, out stName, parentGuid);
            if (device == null)
                return null;
            return new[] { SystemInstances.Engine.Projects.PrimaryProject.Handle.ToString(CultureInfo.InvariantCulture), parentGuid.ToString(), nIndex.ToString(CultureInfo.InvariantCulture) }
                .Concat(IdentificationArguments(device.DeviceIdentification)).Concat(new[] { stName }).ToArray();
        }
    }

    /// <summary>Adds a device at the end of the selected device's children, or at the top of the project
    /// where no object is selected; a selected device that takes no more children, or another object, offers nothing.</summary>
    [TypeGuid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}")]
    public class AddDeviceCommand : DeviceCommand
    {
        public override string Name
        {
            get { return "Add Device..."; }
        }

        public override string Description
        {
            get { return "Adds a device of the device repository to the project."; }
        }

        public override bool Enabled
        {
            get
            {
                // an object selected that is no device (the Application) takes no device, as AddDevice says
                DeviceObject parent = SystemInstances.Engine.Projects.PrimaryProject == null ? null : SelectedDevice;
                return SystemInstances.Engine.Projects.PrimaryProject != null && (SelectedObject == null || parent != null && parent.GetPossibleInterfacesForInsert(-1).Length > 0);
            }
        }

        public override string[] BatchCommand
        {
            get { return new[] { "device", "add" }; }
        }

        public override string[] CreateBatchArguments()
        {
            DeviceObject parent = SelectedDevice;
            string[] interfaces = parent == null ? new string[0] : parent.GetPossibleInterfacesForInsert(-1);
            if (interfaces.Length == 0)
                return AskAddOrInsert(AddDeviceContext.Add, Guid.Empty, -1, null);
            return AskAddOrInsert(AddDeviceContext.Add, parent.MetaObject.ObjectGuid, -1, interfaces);
        }

        public override void ExecuteBatch(string[] arguments)
        {
            ExecuteAddOrInsert(arguments);
        }
    }

    /// <summary>Inserts a device before the selected device, under the same parent.</summary>
    [TypeGuid("{99c26731-71f6-42cd-8184-434991a5bbc2}")]
    public class InsertDeviceCommand : DeviceCommand
    {
        public override string Name
        {
            get { return "Insert Device..."; }
        }

        public override string Description
        {
            get { return "Inserts a device of the device repository before the selected device."; }
        }

        public override bool Enabled
        {
            get
            {
                IMetaObject mo = SelectedObject;
                return mo != null && mo.Object is DeviceObject && mo.ParentObjectGuid != Guid.Empty;
            }
        }

        public override string[] BatchCommand
        {
            get { return new[] { "device", "insert" }; }
        }

        public override string[] CreateBatchArguments()
        {
            IMetaObject selected = SelectedObject;
            IMetaObject parent = SystemInstances.ObjectMgr.GetObjectToRead(selected.ProjectHandle, selected.ParentObjectGuid);
            int nIndex = parent.Object is IOrderedSubObjects ? ((IOrderedSubObjects)parent.Object).GetChildIndex(selected.ObjectGuid) : -1;
            string[] interfaces = parent.Object is IDeviceObject ? ((IDeviceObject)parent.Object).GetPossibleInterfacesForInsert(nIndex) : new string[0];
            return AskAddOrInsert(AddDeviceContext.Insert, parent.ObjectGuid, nIndex, interfaces);
        }

        public override void ExecuteBatch(string[] arguments)
        {
            ExecuteAddOrInsert(arguments);
        }
    }

    /// <summary>Plugs a device into the selected slot.</summary>
    [TypeGuid("{3c9bacd6-cc7d-4ae7-90a6-d35fe7685028}")]
    public class PlugDeviceCommand : DeviceCommand
    {
        public override string Name
        {
            get { return "Plug Device..."; }
        }

        public override string Description
        {
            get { return "Plugs a device of the device repository into the selected slot."; }
        }

        public override bool Enabled
        {
            get { return SelectedDevice is SlotDeviceObject; }
        }

        public override string[] BatchCommand
        {
            get { return new[] { "device", "plug" }; }
        }

        public override string[] CreateBatchArguments()
        {
            SlotDeviceObject slot = (SlotDeviceObject)SelectedDevice;
            string stName;
            IDeviceDescription device = AskDevice(AddDeviceContext.Plug, Name, new[] { slot.SlotInterface }, true, out stName);
            if (device == null)
                return null;
            return new[] { slot.MetaObject.ProjectHandle.ToString(CultureInfo.InvariantCulture), slot.MetaObject.ObjectGuid.ToString() }
                .Concat(IdentificationArguments(device.DeviceIdentification)).Concat(new[] { stName }).ToArray();
        }

        /// <summary>The slot becomes the device (keeping its guid) under the name; a device plugged in
        /// before is unplugged first.</summary>
        public override void ExecuteBatch(string[] arguments)
        {
            CheckArgumentCount(arguments, 6, 7);
            int nProjectHandle = IntArgument(arguments, 0);
            Guid slotGuid = GuidArgument(arguments, 1);
            IDeviceIdentification identification = DeviceObjectFactory.Identify(IntArgument(arguments, 2), arguments[3], arguments[4], arguments.Length == 7 ? arguments[5] : null);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, slotGuid);
            SlotDeviceObject slot = mo.Object as SlotDeviceObject;
            if (slot == null)
                throw new InvalidOperationException(string.Format("'{0}' is no slot of a device.", mo.Name));
            DeviceObject device = new DeviceObject(identification);
            if (!device.GetInterfaces(ConnectorRole.Child).Contains(slot.SlotInterface))
                throw new InvalidOperationException(string.Format("The device '{0}' doesn't fit the slot '{1}' ({2}).", device.DeviceInfo.Name, mo.Name, slot.SlotInterface));
            // One step of the undo manager: Undo takes back the whole plug.
            IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
            undoMgr.BeginCompoundAction(Name);
            try
            {
                if (!slot.IsEmpty)
                    ((IDeviceObject8)SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, mo.ParentObjectGuid).Object).UnplugDeviceFromSlot(slotGuid);
                mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, slotGuid);
                ((SlotDeviceObject)mo.Object).SetIdentification(identification);
                SlotDeviceObject.SetObjectUndoable(mo, true);
                SystemInstances.ObjectMgr.RenameObject(nProjectHandle, slotGuid, arguments[arguments.Length - 1]);
                new DeviceObjectFactory().ObjectCreated(nProjectHandle, slotGuid);
            }
            finally
            {
                undoMgr.EndCompoundAction();
            }
        }
    }

    /// <summary>Makes the selected device a device of another description (another version, say); its
    /// name, children and the values of the parameters that both descriptions have stay.</summary>
    [TypeGuid("{361c88a2-559e-4893-9fc5-c2fc635dcbc4}")]
    public class UpdateDeviceCommand : DeviceCommand
    {
        public override string Name
        {
            get { return "Update Device..."; }
        }

        public override string Description
        {
            get { return "Updates the selected device to another device description."; }
        }

        public override bool Enabled
        {
            get
            {
                DeviceObject device = SelectedDevice;
                return device != null && !device.IsEmpty;
            }
        }

        public override string[] BatchCommand
        {
            get { return new[] { "device", "update" }; }
        }

        public override string[] CreateBatchArguments()
        {
            DeviceObject device = SelectedDevice;
            string[] interfaces = device.GetInterfaces(ConnectorRole.Child);
            string stName;
            IDeviceDescription description = AskDevice(AddDeviceContext.Update, Name, interfaces.Length == 0 ? null : interfaces, false, out stName);
            if (description == null)
                return null;
            string[] identification = IdentificationArguments(description.DeviceIdentification);
            if (identification.Length == 4)
                identification[3] = "-M=" + identification[3];
            return new[] { device.MetaObject.ProjectHandle.ToString(CultureInfo.InvariantCulture) }
                .Concat(identification).Concat(new[] { device.MetaObject.ObjectGuid.ToString() }).ToArray();
        }

        public override void ExecuteBatch(string[] arguments)
        {
            CheckArgumentCount(arguments, 5, 6);
            int nProjectHandle = IntArgument(arguments, 0);
            Guid deviceGuid = GuidArgument(arguments, arguments.Length - 1);
            string stModuleId = arguments.Length == 6 && arguments[4].StartsWith("-M=") ? arguments[4].Substring(3) : null;
            IDeviceIdentification identification = DeviceObjectFactory.Identify(IntArgument(arguments, 1), arguments[2], arguments[3], stModuleId);
            DeviceManager.RaiseDeviceUpdating(nProjectHandle, deviceGuid, identification);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, deviceGuid);
            DeviceObject device = mo.Object as DeviceObject;
            if (device == null || device.IsEmpty)
            {
                SystemInstances.ObjectMgr.SetObject(mo, false, null);
                throw new InvalidOperationException(string.Format("'{0}' is no device.", mo.Name));
            }
            IDeviceIdentification identificationOld = device.DeviceIdentification;
            DeviceManager.UpdateDevice(device, identification);
            // One step of the undo manager: Undo takes back the whole update.
            IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
            undoMgr.BeginCompoundAction(Name);
            try
            {
                SlotDeviceObject.SetObjectUndoable(mo, true);
                new DeviceObjectFactory().ObjectCreated(nProjectHandle, deviceGuid);
            }
            finally
            {
                undoMgr.EndCompoundAction();
            }
            DeviceManager.RaiseDeviceUpdated(nProjectHandle, deviceGuid, identificationOld);
        }
    }
}
