/*
 * Object property with no data fields of its own; its TypeGuid returns the Guid from the class's
 * TypeGuid attribute.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    [TypeGuid("{7AAFC8AF-1617-4bf2-A282-14AAC98C5725}")]
    [StorageVersion("3.4.4.0")]
    public class HMILoginPrgProperty : GenericObject2, IObjectProperty
    {
        public static Guid TypeGuid
        {
            get { return (typeof(HMILoginPrgProperty).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0] as TypeGuidAttribute).Guid; }
        }
    }
}
