// Part of the stand-in for the platform: the attribute that names the item type of an array
// parameter for the platform's XML serializer (PELTELOR.ElreVia.Core.Serializer).
using System;

namespace PELTELOR.ElreVia.Core.Serializer
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue, AllowMultiple = true)]
    public sealed class XmlArrayItemTypeAttribute : Attribute
    {
        public XmlArrayItemTypeAttribute(Type itemType)
        {
            ItemType = itemType;
        }

        public Type ItemType { get; private set; }
    }
}
