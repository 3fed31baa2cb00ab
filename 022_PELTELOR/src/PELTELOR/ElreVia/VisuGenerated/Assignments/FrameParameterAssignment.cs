using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuGenerated.Assignments
{
    /// <summary>
    /// The value that a frame (or dialog) gives one parameter of the visualization it shows.
    /// </summary>
    [DebuggerDisplay("FrameParameterAssignment: {_stParameter} := {_stValue}")]
    public class FrameParameterAssignment : IFrameParameterAssignment
    {
        string _stParameter;
        string _stValue;
        BasicTypeNodeFlags _type;
        string _stIECType;
        TypeClass _class = TypeClass.TypeNone;

        public FrameParameterAssignment(string stParameter, string stValue, BasicTypeNodeFlags type, string stIECType)
        {
            _stParameter = stParameter;
            _stValue = stValue;
            _type = type;
            _stIECType = stIECType;
        }

        /// <summary>
        /// From a frame's parameter node: its name, its value text, its flags and its type.
        /// </summary>
        public FrameParameterAssignment(IBasicTypeNode2 btn2)
            : this(((ITypeNode)btn2).Name, btn2.Value != null ? btn2.Value.ToString() : null, btn2.Flags,
                   ((ITypeNode)btn2).Type != null ? ((ITypeNode)btn2).Type.Name : null)
        {
        }

        public string Parameter
        {
            get { return _stParameter; }
        }

        public string Value
        {
            get { return _stValue; }
            set { _stValue = value; }
        }

        public BasicTypeNodeFlags Type
        {
            get { return _type; }
        }

        /// <summary>
        /// The IEC type of the parameter as declared.
        /// </summary>
        public string IECType
        {
            get { return _stIECType; }
        }

        /// <summary>
        /// The type class of a local visualization variable, set when the assignments are checked.
        /// </summary>
        public TypeClass Class
        {
            get { return _class; }
            set { _class = value; }
        }
    }
}
