// Part of the stand-in for the platform: names the value under which GenericObject2 stores a field
// or property.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DefaultSerializationAttribute : Attribute
    {
        private readonly string _stName;

        public DefaultSerializationAttribute(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            _stName = stName;
        }

        public string Name
        {
            get { return _stName; }
        }

        /// <summary>The name of the stored value (part 038 dumps it).</summary>
        public string ValueName
        {
            get { return _stName; }
        }
    }
}
