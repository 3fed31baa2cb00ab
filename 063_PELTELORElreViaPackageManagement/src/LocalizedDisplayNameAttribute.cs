using System;
using System.ComponentModel;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// The display name of a property in the property grid, read from PropertyGridStrings by its
    /// resource name; the name itself where no text is found.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false)]
    internal class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly string _stResourceName;

        public LocalizedDisplayNameAttribute(string stResourceName)
        {
            _stResourceName = stResourceName;
        }

        public override string DisplayName
        {
            get { return PropertyGridStrings.ResourceManager.GetString(_stResourceName, PropertyGridStrings.Culture) ?? _stResourceName; }
        }
    }

    /// <summary>
    /// The description of a property in the property grid, read from PropertyGridStrings by its
    /// resource name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false)]
    internal class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _stResourceName;

        public LocalizedDescriptionAttribute(string stResourceName)
        {
            _stResourceName = stResourceName;
        }

        public override string Description
        {
            get { return PropertyGridStrings.ResourceManager.GetString(_stResourceName, PropertyGridStrings.Culture) ?? _stResourceName; }
        }
    }
}
