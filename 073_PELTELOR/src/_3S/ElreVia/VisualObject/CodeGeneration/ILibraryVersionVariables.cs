/*
 * Provides identifiers of library version variables through
 * ILibraryIdentifiers.VersionIdentifiers.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    public interface ILibraryVersionVariables
    {
        // current versions
        String VisuElemBase_3_1_2_0 { get; }
        String VisuElemBase_3_1_3_0 { get; }
        String VisuElemBase_3_2_0_0 { get; }
        String VisuElemBase_3_3_2_0 { get;  }
        String VisuElemBase_3_4_2_0 { get;  }
        String VisuElemBase_3_4_4_0 { get;  }
        String VisuElemBase_3_5_4_0 { get;  }
        /// <summary>
        /// The VisuInputs members form a series separate from the VisuElemBase members above.
        /// </summary>
        String VisuInputs_3_3_1_0 { get; }
        String VisuInputs_3_3_2_0 { get; }
    }
}
