/*
 * Describes a top-level device read from repository XML and owns the collection of its modules.
 * The constructor stores the string table and hands the reader to the shared base parser. That
 * parser calls back into ReadUnhandledToplevelNode for elements it has no case for; here only
 * DeviceIdentification is taken and everything else is skipped. Modules built against this device
 * are registered through AddModule, and the same collection is exposed as DevicesInSameContext so
 * module descriptions can reach their siblings.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Security.Cryptography;

namespace PELTELOR.ElreVia.DeviceRepository
{
	internal class DeviceDescription : DeviceDescriptionBase
	{
		/// <summary>
		/// Shared with every ModuleDescription whose master is this device, because
		/// ModuleDescription returns this collection from its own DevicesInSameContext.
		/// </summary>
		private DeviceCollection _modules = new DeviceCollection();

		internal DeviceDescription(LocalizedStringTable stringTable, LocalizedFileTable fileTable, XmlReader reader, IRepositorySource location)
        {
            this._strings = stringTable;

            this.LoadFromXml(stringTable, fileTable, reader, location, this);
        }

		internal void AddModule(ModuleDescription module)
		{
            // Rejects a second module with the same ModuleId. A module whose identification is not
            // a ModuleIdentification is added without any check. Example: with modules "A" and "B"
            // registered, adding another "B" throws and leaves the collection unchanged.
            if (module.DeviceIdentification is ModuleIdentification)
            {
                string moduleId = (module.DeviceIdentification as ModuleIdentification).ModuleId;

                foreach(ModuleDescription mod in _modules)
                {
                    if(mod.DeviceIdentification is ModuleIdentification)
                    {
                        ModuleIdentification ident = mod.DeviceIdentification as ModuleIdentification;
                        if (ident.ModuleId == moduleId)
                            throw new Exception(String.Format("ModuleID not unique '{0}'", ident.ModuleId));
                    }
                }
                
            }
			_modules.Add(module);
        }

		#region DeviceDescriptionBase implementation

		internal override DeviceCollection DevicesInSameContext
		{
			get
			{
				return this._modules;
			}
		}

		protected override void ReadUnhandledToplevelNode(System.Xml.XmlReader reader)
		{
			if (reader.Name == "DeviceIdentification")
			{
				this.SetIdentification(new DeviceIdentification(reader));
			}
			else
			{
				reader.Skip();
			}
		}

		#endregion
	}
}
