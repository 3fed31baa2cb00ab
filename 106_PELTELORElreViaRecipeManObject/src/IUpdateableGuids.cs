using System;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// This interface is used to update Guids that where used
    /// to compare objects that would usually provide a value,
    /// but that could not be read (e.g. in library mode)
    /// </summary>
    interface IUpdateableGuids
    {
        /// <summary>
        /// This method is used to update the guids that where originally
        /// acquired in library mode
        /// </summary>
        void UpdateGuids();

        /// <summary>
        /// Provides the guid that is either acquired single or updated later
        /// to compare two objects that would provide it
        /// </summary>
        /// <returns>the guid for comparison</returns>
        /// <see cref="IUpdateableGuids.UpdateGuids"/>
        Guid GetComparisonGuid();
    }
}
