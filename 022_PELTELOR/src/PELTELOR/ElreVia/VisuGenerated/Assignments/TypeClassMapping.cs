using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated.Assignments
{
    /// <summary>
    /// The type classes of the local visualization variables by their type name.
    /// </summary>
    internal sealed class TypeClassMapping : Dictionary<string, TypeClass>
    {
        internal TypeClass GetValue(string stType)
        {
            return this[stType];
        }
    }
}
