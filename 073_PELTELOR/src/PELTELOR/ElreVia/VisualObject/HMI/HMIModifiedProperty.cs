/*
 * Object property carrying no data fields; its only member, TypeGuid, returns the Guid given in
 * the class's TypeGuid attribute.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    [TypeGuid("{3315612A-1D58-4a25-89F0-466F5772272A}")]
    [StorageVersion("3.4.4.0")]
    public class HMIModifiedProperty : GenericObject2, IObjectProperty
    {
        public static Guid TypeGuid
        {
            get { return (typeof(HMIModifiedProperty).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0] as TypeGuidAttribute).Guid; }
        }
    }
}
