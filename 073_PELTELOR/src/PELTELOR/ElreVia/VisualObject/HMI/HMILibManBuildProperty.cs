/*
 * Object property holding an array of library ids, serialized as "AddedLibs" and not copied on
 * duplication.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    [TypeGuid("{7D1970B6-23DD-4863-AFBD-AB90CDABD842}")]
    [StorageVersion("3.4.4.0")]
    public class HMILibManBuildProperty : GenericObject2, IObjectProperty
    {
        public static Guid TypeGuid
        {
            get { return (typeof(HMILibManBuildProperty).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0] as TypeGuidAttribute).Guid; }
        }

        [StorageVersion("3.4.4.0")]
        [DefaultSerialization("AddedLibs")]
        [DefaultDuplication(DuplicationMethod.None)]
        long[] _addedLibs = new long[] { };

        public long[] AddedLibraries
        {
            get { return _addedLibs; }
            set
            {
                // To clear the list, assign an empty array rather than null.
                if (null == value) throw new ArgumentNullException("AddedLibraries");
                _addedLibs = value;
            }
        }
    }
}
