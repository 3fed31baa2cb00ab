using System;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    /// <summary>
    /// Represents Guid for Namespace and Objects
    /// </summary>
	abstract class Guids
    {
        public static readonly Guid NamespaceGuid = new Guid("{A66C3527-4F4E-49FD-B735-0E1C105F914A}");
        /// <summary>
        /// Create passes this to the component manager, so it must be the guid under which
        /// UnitConversionObject is known there.
        /// </summary>
        public static readonly Guid UnitConversionObject = new Guid("{9031C721-D39F-4557-8A8F-AB12B4A71EBC}");
        
    }
}
