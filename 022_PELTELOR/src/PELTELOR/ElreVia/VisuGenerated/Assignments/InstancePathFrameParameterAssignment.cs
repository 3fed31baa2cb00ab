using System;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuGenerated.Assignments
{
    /// <summary>
    /// A frame parameter whose value is the instance path (a quoted string) of another parameter
    /// (attribute ParameterStringOf); placeholders in it are replaced as in a string literal.
    /// </summary>
    public class InstancePathFrameParameterAssignment : FrameParameterAssignment
    {
        public InstancePathFrameParameterAssignment(string stParameter, string stValue, BasicTypeNodeFlags type)
            : base(stParameter, stValue, type, null)
        {
        }
    }
}
