// Part of the stand-in for the platform: the visual interface service {45B724B3-...} of the visualization
// (part 073, not built; parts 064, 083 and 053 create it by its GUID): the variables of a visualization's
// interface declaration, as the stand-in's language model parses it.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject
{
    [TypeGuid("{45B724B3-D433-4D3D-BD0D-71042292ED0B}")]
    public class VisualInterfaceService : IVisualInterfaceService2
    {
        private IVisualObject _visualObject;

        public void Initialize(IVisualObject visualObject)
        {
            _visualObject = visualObject;
        }

        /// <summary>The VAR_INPUT, VAR_OUTPUT and VAR_IN_OUT variables of the declaration (Inputs: the
        /// VAR_INPUTs alone; InputsOutputs: without the outputs); the locals are no part of the interface.</summary>
        public IVisualInterfaceVariable[] GetVariables(GetVariablesRequest request)
        {
            string stDeclaration = GetDeclarationForLanguageModel();
            IParser3 parser = SystemInstances.LanguageModelMgr.CreateParser(SystemInstances.LanguageModelMgr.CreateScanner("FUNCTION_BLOCK VisualInterface\n" + stDeclaration + "\nEND_FUNCTION_BLOCK")) as IParser3;
            ISignature signature = parser != null ? parser.ParseInterface() : null;
            List<IVisualInterfaceVariable> variables = new List<IVisualInterfaceVariable>();
            if (signature == null || signature.All == null)
                return variables.ToArray();
            foreach (IVariable variable in signature.All)
            {
                Operator kind;
                if (variable.GetFlag(VarFlag.IN_OUT))
                    kind = Operator.VarInOut;
                else if (variable.GetFlag(VarFlag.INPUT))
                    kind = Operator.VarInput;
                else if (variable.GetFlag(VarFlag.OUTPUT))
                    kind = Operator.VarOutput;
                else
                    continue;
                if ((request == GetVariablesRequest.Inputs && kind != Operator.VarInput) ||
                    (request == GetVariablesRequest.InputsOutputs && kind == Operator.VarOutput))
                    continue;
                variables.Add(new Variable(variable, kind));
            }
            return variables.ToArray();
        }

        public string GetDeclarationForLanguageModel()
        {
            if (_visualObject == null)
                throw new InvalidOperationException("The instance is not initialized correctly");
            return _visualObject.Interface != null ? _visualObject.Interface.Text : string.Empty;
        }

        private sealed class Variable : IVisualInterfaceVariable1
        {
            private readonly IVariable _variable;
            private readonly Operator _kind;

            internal Variable(IVariable variable, Operator kind)
            {
                _variable = variable;
                _kind = kind;
            }

            public string Name { get { return _variable.Name; } }
            public string OrgName { get { return _variable.OrgName; } }
            public string Type { get { return _variable.Type != null ? _variable.Type.ToString() : string.Empty; } }
            public Operator VariableType { get { return _kind; } }
        }
    }
}
