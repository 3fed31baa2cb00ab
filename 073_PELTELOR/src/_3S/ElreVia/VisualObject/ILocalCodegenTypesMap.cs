namespace PELTELOR.ElreVia.VisualObject
{
    using System;

    /// <summary>
    /// Represents the mapping provider 
    /// </summary>
    public interface ILocalCodegenTypesMap
    {
        /// <summary>
        /// Gets an alternative name that has to be used when generating the code for a type.
        /// </summary>
        /// <param name="stType">Type.</param>
        /// <returns>An alternative name to represent the type or <c>null</c> if the given type should be used. </returns>
        String GetNamespacePrefix(String stType);
    }
}
