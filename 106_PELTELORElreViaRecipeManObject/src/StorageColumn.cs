using System;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// The columns in the source files
    /// </summary>
    enum StorageColumn : int
    {
        /// <summary>
        /// Each number is the column position in the source files, so reordering changes which
        /// column is read.
        /// </summary>
        VariableName = 0,
        Value = 1,
        Type = 2,
        Name = 3,
        Comment = 4,
        Min = 5,
        Max = 6,
        Invalid = 7
    }    
}
