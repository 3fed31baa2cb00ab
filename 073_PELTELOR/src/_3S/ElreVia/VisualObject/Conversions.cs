namespace PELTELOR.ElreVia.VisualObject
{
    using System;

    /// <summary>
    /// Enumeration for the information about what conversions have
    /// to be done.
    /// </summary>
    [Flags]
    internal enum Conversions : ulong
    {
        /// <summary>
        /// No Conversion
        /// </summary>
        NoConversion                        = 0,
        /// <summary>
        /// Adds the SetVisuFlags code to all internal type references where necessary.
        /// </summary>
        AddSetVisuFlagsInternal             = 1,

        /// <summary>
        /// All Conversions
        /// </summary>
        AllConversions                      = ulong.MaxValue
    }   
}
