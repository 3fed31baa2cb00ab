// Part of the stand-in for the platform: the visualization object (part 073, not built) and its
// interface service, as far as the library manager editor (part 083) reads visualizations.
using System.Drawing;
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualObject : PELTELOR.ElreVia.Core.Objects.IObject
    {
        /// <summary>The declaration of the visualization's interface variables.</summary>
        ITextDocument Interface { get; }

        /// <summary>The visual elements of the visualization.</summary>
        PELTELOR.ElreVia.VisualElem.IVisualElemList VisualElemList { get; }

        PELTELOR.ElreVia.Core.Objects.IMetaObject MetaObject { get; }
        Guid ApplicationGuid { get; }
        Size Size { get; }
    }

    /// <summary>The visual property of a visualization's object.</summary>
    public interface IVisualProperty3
    {
        /// <summary>An internal visualization is not shown to library users.</summary>
        bool Internal { get; }
    }

    public enum GetVariablesRequest
    {
        All,
        // Part 064 asks for the visualization's parameters (its interface variables) under this name.
        Parameters = All,
        // Part 053 asks for the visualization's own interface variables under this name.
        NoRecursion = All,
        // Only the inputs; the inputs and outputs (the parameters a dialog passes in and back), as 073's
        // interface service distinguishes them; part 064's older spellings are aliases.
        Inputs = 201,
        InputsOutputs = 202,
        AllLocal = All,
        FromInput = Inputs,
        OnlyDialogRelevant = InputsOutputs,
        // Part 073: all variables with the inputs marked; the interface read for a call, for the declaration,
        // for a device dialog; Default and Parameter are its spellings of All.
        All2 = 203,
        Calling = 204,
        InterfaceDeclaration = 205,
        DeviceDialog = 206,
        Default = All,
        Parameter = All,
        // Part 073's code generation: the interface of a dialog (inputs and outputs both), the local inputs and in-outs.
        Both = 207,
        LocalIoAndInOut = 208,
        // Part 022: a dialog's variables, passed by reference or by name (its inputs and outputs).
        VariablesByOnlineVarRefCreateArguments = InputsOutputs,
        VariablesByName = InputsOutputs,
        // Part 022: the variables of a dialog's interface (it keeps the inputs and in-outs).
        Local = All
    }

    public interface IVisualInterfaceVariable
    {
        string Name { get; }
        string Type { get; }
        Operator VariableType { get; }
    }

    public interface IVisualInterfaceService
    {
        void Initialize(IVisualObject visualObject);
        IVisualInterfaceVariable[] GetVariables(GetVariablesRequest request);
    }

    /// <summary>A visual interface variable that also knows its name as declared (Name may differ in case).</summary>
    public interface IVisualInterfaceVariable1 : IVisualInterfaceVariable
    {
        string OrgName { get; }
    }

    public interface IVisualInterfaceService2 : IVisualInterfaceService
    {
        /// <summary>The interface declaration as the language model parses it.</summary>
        string GetDeclarationForLanguageModel();
    }
}
