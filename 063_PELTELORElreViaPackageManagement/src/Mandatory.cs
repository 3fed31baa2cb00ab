using System;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>What the designer's check (Constraints) requires of a property's value.</summary>
    internal enum MandatoryCheckType
    {
        String, Guid, Enumeration, Object, Path, FileExists, DirectoryExits, Version, Null
    }

    /// <summary>Marks a property whose value the designer's check requires; a property may carry several.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    internal class Mandatory : Attribute
    {
        public Mandatory(MandatoryCheckType type)
        {
            Type = type;
        }

        public MandatoryCheckType Type { get; private set; }
    }
}
