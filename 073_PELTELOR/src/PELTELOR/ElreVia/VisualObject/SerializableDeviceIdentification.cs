/*
 * Copies the type, id and version of an IDeviceIdentification into three serializable fields so
 * HMIVisualizationObject can persist it. On each read it rebuilds a new identification from those
 * fields through the device repository.
 */
using System;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
    [TypeGuid("{26D34CE9-EBE3-4e0c-A2D3-502A216F9F86}")]
    [StorageVersionAttribute("3.4.3.0")]
    public class SerializableDeviceIdentification :
        GenericObject2
    {
        [DefaultSerializationAttribute("Type"),
		 StorageVersion("3.4.3.0"),
		 DefaultDuplication(DuplicationMethod.Cloned)]
        private int _type;

        [DefaultSerializationAttribute("Id"),
		 StorageVersion("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private string _id;

        [DefaultSerializationAttribute("Version"),
		 StorageVersion("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private string _version;

        /// <summary>
        /// Leaves type at 0 and id and version null until the fields are assigned.
        /// </summary>
        public SerializableDeviceIdentification()
        {
        }

        public SerializableDeviceIdentification(IDeviceIdentification ident) :this()
        {
            // Null is rejected; HMIVisualizationObject stores null instead of creating a wrapper
            // when it has no identification.
            if (ident == null)
                throw new ArgumentNullException("ident");
            _id = ident.Id;
            _type = ident.Type;
            _version = ident.Version;
        }

        public IDeviceIdentification DeviceIdentification
        {
            // Creates a new identification on every read rather than caching one.
            get { return Common.DeviceRepository.CreateDeviceIdentification(_type, _id, _version); }
        }
    }
}
