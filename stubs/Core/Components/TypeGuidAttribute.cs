// Part of the stand-in for the platform: the attribute that gives a plug-in class its type GUID.
using System;

namespace PELTELOR.ElreVia.Core.Components
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct | AttributeTargets.Enum, Inherited = false)]
    public class TypeGuidAttribute : Attribute
    {
        public TypeGuidAttribute(string stGuid)
        {
            Guid = new Guid(stGuid);
        }

        public Guid Guid { get; private set; }

        /// <summary>The attribute of the object's class, or null where it has none.</summary>
        public static TypeGuidAttribute FromObject(object obj)
        {
            return obj == null ? null : FromType(obj.GetType());
        }

        public static TypeGuidAttribute FromType(Type type)
        {
            if (type == null)
                return null;
            object[] attrs = type.GetCustomAttributes(typeof(TypeGuidAttribute), false);
            return attrs.Length > 0 ? (TypeGuidAttribute)attrs[0] : null;
        }
    }
}
