/*
 * Describes one module of a device, read from the same XML source and tied to its master
 * DeviceDescription. The constructor parses through the base class, where the ModuleId element
 * yields a ModuleIdentification built from the master's identification. It then appends the
 * module's dependent devices to the master's list. Sibling lookups use the master's module
 * collection.
 */
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceRepository
{
	internal class ModuleDescription : DeviceDescriptionBase
	{
		private DeviceDescription _master;

		internal ModuleDescription(DeviceDescription master, LocalizedStringTable stringTable, LocalizedFileTable fileTable, XmlReader reader, IRepositorySource location)
		{
			this._master     = master;
            
			this._strings    = stringTable;

			LoadFromXml(stringTable, fileTable, reader, location, this);

            this._master.DependentDeviceList.AddRange(this.DependentDeviceList);
		}

		#region DeviceDescriptionBase implementation

		internal override DeviceCollection DevicesInSameContext
		{
			get
			{
				return _master.DevicesInSameContext;
			}
		}

		internal DeviceDescription Master
		{
			get
			{
				return this._master;
			}
		}

		protected override void ReadUnhandledToplevelNode(System.Xml.XmlReader reader)
		{
			if (reader.Name == "ModuleId")
			{
				// ReadInnerXml returns the element content as the module id and moves past the
				// ModuleId end tag.
				this.SetIdentification(new ModuleIdentification(this._master.DeviceIdentification, reader.ReadInnerXml()));
			}
			else
			{
				reader.Skip();
			}
		}
		#endregion

	}
}
