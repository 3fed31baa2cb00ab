/*
 * Produces a replacement module identification while a project loads, for modules with a DP module
 * slave child connector found by GetModuleChildConnector and a device description imported by
 * plugin version 3.5 or later. A numeric default module ID above 10000 yields a submodule index as
 * its remainder by 10000. Otherwise its low 16 bits index the user GSD's modules, or the device
 * GSD's when no user GSD exists, to find a module reference. The result is the device GSD ident
 * number in four hex digits, an underscore, then that index or reference; any unmet condition
 * returns null.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Config
{
    /// <summary>
    /// Class to update the module device id on loading a project.
    /// This is done e.g. for the correct library placeholder determination on loading a project 
    /// where no library placeholder determination was done on adding the module to the device tree
    /// because placeholders didn't exist at that time.
    /// Supported my GSD 3.5 or higher
    /// </summary>
    [TypeGuid("{3A280AC3-3DD5-4B04-8A2D-1154491BD550}")]
    class UpdateModuleDeviceIDFactory : IUpdateDeviceIDProvider
    {
        public IDeviceIdentification GetTargetDeviceID(int projectHandle, Guid objectGuid, IDeviceIdentification defaultID)
        {
            PELTELOR.ElreVia.DeviceEditorProfibus.Config.ProfibusConfigController controller = ProfibusConfigController.GetInstance();
            if (controller == null)
                return null;

            IDeviceManagerInfo info = controller.DeviceManager.CreateInfo(projectHandle, objectGuid);
            PELTELOR.ElreVia.DeviceEditorProfibus.Config.ConfigManager manager = controller.ConfigManager;
            IConnector connector = manager.GetModuleChildConnector(info);
            if ((connector != null) && (defaultID is IModuleIdentification))
            {

                IDeviceRepository deviceRepository = GetDeviceRepository();

                IModuleIdentification modId = defaultID as IModuleIdentification;

                uint defaultModuleId = 0;
                // A module ID that is not an unsigned integer ends with null.
                if (UInt32.TryParse(modId.ModuleId, out defaultModuleId) == true)
                {
                    // Used only on the branch where defaultModuleId is at most 10000, so there it
                    // equals defaultModuleId.
                    ushort moduleIndex = (ushort)(defaultModuleId & (0xFFFF));
                    // The parent device identification is rebuilt from the module identification's
                    // type, ID and version to fetch its description.
                    IDeviceIdentification parentDevId = deviceRepository.CreateDeviceIdentification(defaultID.Type, defaultID.Id, defaultID.Version);
                    IDeviceDescription6 parentDevDesc = deviceRepository.GetDevice(parentDevId) as IDeviceDescription6;
                    if (parentDevDesc != null && (Version)parentDevDesc.ImportPluginVersion >= import3500)
                    {
                        IDeviceObject parentDevObj = info.Object as IDeviceObject;
                        if (parentDevObj != null)
                        {
                            // The user GSD is the one buffered for this device object and may be
                            // null; the device GSD comes from the description's common DP file.
                            GsdFile userGsd = controller.GsdBuffer.GetGsd(parentDevObj);
                            IRepositoryFileReference gsdFileRef = parentDevDesc.DeviceInfo.AdditionalFiles[GsdDeviceDescriptionConverter.FILEKEY_COMMON_DP];
                            GsdFile deviceGsd = controller.GsdBuffer.GetGsd((IRepositoryFileReference)gsdFileRef);

                            if (defaultModuleId > 10000)
                            {
                                // For example, 10023 gives submodule index 23 and, with ident
                                // number 0x0809, the module ID "0809_23"; exactly 10000 takes the
                                // other branch.
                                ushort subModuleIndex = (ushort)(defaultModuleId % 10000);
                                string moduleId = string.Format("{0:X4}_{1}", deviceGsd.IdentNumber, subModuleIndex);
                                return deviceRepository.CreateModuleIdentification(defaultID.Type, defaultID.Id, defaultID.Version, moduleId);
                            }
                            else
                            {
                                // -1 means no module reference has been found yet.
                                long moduleReference = -1;
                                if (userGsd != null)
                                {
                                    foreach (Module userModule in userGsd.Modules)
                                    {
                                        // The first user module with this index decides. If its
                                        // reference is negative and the index lies inside the
                                        // device GSD's module list, the device module at that
                                        // position supplies the reference.
                                        if (userModule.Index == moduleIndex)
                                        {
                                            moduleReference = userModule.Reference;
                                            if (moduleReference >= 0 || moduleIndex >= deviceGsd.Modules.Count)
                                                break;

                                            // if the Index defined by the user is not available as sum or explicit index (although explicit modules have no user setable index) 
                                            // search module with corresponding device module index
                                            moduleReference = deviceGsd.Modules[moduleIndex].Reference;
                                            break;
                                        }
                                    }
                                }
                                else if (moduleIndex < deviceGsd.Modules.Count)
                                {
                                    // An index past the end of the device module list leaves the
                                    // reference at -1.
                                    moduleReference = deviceGsd.Modules[moduleIndex].Reference;
                                }
                                if (moduleReference >= 0)
                                {
                                    // The reference must also exist in the device GSD; for
                                    // example, reference 42 with ident 0x0809 gives "0809_42".
                                    foreach (Module gsdModule in deviceGsd.Modules)
                                    {
                                        if (gsdModule.Reference == moduleReference)
                                        {
                                            string moduleId = string.Format("{0:X4}_{1}", deviceGsd.IdentNumber, moduleReference);
                                            return deviceRepository.CreateModuleIdentification(defaultID.Type, defaultID.Id, defaultID.Version, moduleId);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Determine the device repository.
        /// </summary>
        /// <returns>The device repository instance</returns>
        internal static PELTELOR.ElreVia.DeviceObject.IDeviceRepository GetDeviceRepository()
        {
            // Resolved as a system instance by the interface's full type name; the result is null
            // if that instance is not an IDeviceRepository.
            return ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName) as IDeviceRepository;
        }

        #region private data

        private Version import3500 = new Version(3, 5, 0, 0);

        #endregion
    }
}
