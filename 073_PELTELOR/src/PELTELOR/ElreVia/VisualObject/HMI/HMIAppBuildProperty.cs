/*
 * Object property storing a single Guid, DataGuid, which is serialized under the name "DataGuid"
 * and is not copied when the object is duplicated.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    [TypeGuid("{80EB12BA-E1E7-497e-8DE2-B14A15DFB24E}")]
    [StorageVersion("3.4.3.0")]
    public class HMIAppBuildProperty : GenericObject2, IObjectProperty
    {
        /// <summary>
        /// Reads the Guid from the class's TypeGuid attribute, so it always matches the attribute
        /// value declared above.
        /// </summary>
        public static Guid TypeGuid
        {
            get { return (typeof(HMIAppBuildProperty).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0] as TypeGuidAttribute).Guid; }
        }

        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("DataGuid")]
        [DefaultDuplication(DuplicationMethod.None)]
        Guid _dataGuid;
        public Guid DataGuid
        {
            get { return _dataGuid; }
            set { _dataGuid = value; }
        }
    }
}
