using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;

namespace PELTELOR.ElreVia.VisuGenerated.Assignments
{
    /// <summary>
    /// The local variables of a visualization (its parameters) by the create arguments of their name.
    /// </summary>
    internal sealed class LocalVisualizationVarRefMapping : Dictionary<IOnlineVarRefCreateArguments, ILocalVisualizationVarRef>
    {
    }
}
