// Part of the stand-in for the platform: the entries, categories, targets and providers of the input assistant (part 080 implements the categories and entries).
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.InputAssistant
{
    [Flags]
    public enum ItemFlags
    {
        None = 0,
        IsGVL = 0x01,
        IsQualifiedOnly = 0x02,
        QualifiedOnly = 0x04,
        GVLPrefixIsDescription = 0x08,
        ItemFlagNormalVariable = 0x10,
        InstancePath = 0x20,
        /// <summary>A global variable; with GVLPrefix its list's prefix goes before its name.</summary>
        VariableGlobal = 0x40,
        GVLPrefix = 0x80
    }

    /// <summary>What a variables category lists.</summary>
    public enum Filter
    {
        NoFilter, Standard, ExternalInterface, VariableOutput, VariableInOut, FileDevice, BasicMapping, IoConfig_Globals,
        StorageSpecification, IoMapping, VarAll, VarEditor, VarInput, VarOutput, VarIoMapping, VarParam, VarConstant, VarDirectLocation
    }

    public delegate bool AcceptOperatorEventHandler(Operator op, string stOperator);
    public delegate bool AcceptVariableEventHandler(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent);
    public delegate bool AcceptSubSignatureEventHandler(IPreCompileContext pcc, ISignature signature, ISignature signSub);

    public interface IInputAssistantItem
    {
        string Name { get; }
        string QualifiedName { get; }
        string Type { get; }
        Icon Icon { get; }
        string Comment { get; }
        bool Selectable { get; }
        string HtmlDocumentation { get; }
        IInputAssistantItem[] GetItems();
        /// <summary>Adds the entries reachable by the access path (e.g. "fb.") to items.</summary>
        void AddIntelliSenseItems(string stAccessPath, Dictionary<string, IInputAssistantItem> items);
    }

    public interface IInputAssistantItem2 : IInputAssistantItem
    {
        /// <summary>Version 2 lets the picker set whether the entry can be chosen.</summary>
        new bool Selectable { get; set; }
    }

    public interface IInputAssistantItem5 : IInputAssistantItem2
    {
        string Namespace { get; }
        string Origin { get; }
        bool GetFlag(ItemFlags itemFlag);
        /// <summary>The prefix of the global variable list of a global variable.</summary>
        string GVLPrefix { get; }
    }

    /// <summary>An entry shown with a picture (image pools).</summary>
    public interface IInputAssistantItem6 : IInputAssistantItem5
    {
        Image Image { get; }
    }

    public interface IVariableInputAssistantItem : IInputAssistantItem
    {
        IPreCompileContext PreCompileContext { get; }
        IVariable Variable { get; }
    }

    public interface ISignatureInputAssistantItem : IInputAssistantItem
    {
        IPreCompileContext PreCompileContext { get; }
        ISignature Signature { get; }
    }

    public interface IParameterInputAssistantItem : IInputAssistantItem
    {
    }

    /// <summary>Formats the argument list inserted after a call's name.</summary>
    public interface IInputAssistantArgumentsFormatter
    {
        string FormatString(ISignature signature);
    }

    public interface IStandardTypesInputAssistantCategory : IInputAssistantCategory
    {
        IInputAssistantArgumentsFormatter ArgumentsFormatter { get; set; }
        AcceptOperatorEventHandler CallbackOperator { set; }
    }

    public interface IVariablesInputAssistantCategory : IInputAssistantCategory2
    {
        TypeClass[] typeClasses { set; }
        AcceptSignatureEventHandler CallbackSignature { set; }
        AcceptVariableEventHandler CallbackVariable { set; }
    }

    public interface IVariablesInputAssistantCategory2 : IVariablesInputAssistantCategory
    {
        void SetFilter(Filter filter);
    }

    /// <summary>Gives entries that a category shows in front of its own.</summary>
    public interface IAdditionalInputAssistantItemsProvider
    {
        IInputAssistantItem[] GetAdditionalItems();
    }

    public interface IRegisterAdditionalInputAssistantItemsProvider
    {
        void SetProvider(IAdditionalInputAssistantItemsProvider provider);
    }

    /// <summary>Icon and documentation of signatures that generated code brings (attribute 'generated_intellisense_item').</summary>
    public interface IGeneratedCodeInputAssistantItemProvider
    {
        Icon SmallIcon { get; }
        string Provider { get; }
        string GetHtmlDocumentation(string stName);
        Icon GetEmbeddedItemIcon(string stName, string stEmbeddedName);
        string GetEmbeddedItemHtmlDocumentation(string stName, string stEmbeddedName);
    }

    /// <summary>An image pool category: a pick comes back as category.name.</summary>
    public interface IInputAssistantImageListCategory : IInputAssistantCategory
    {
    }

    /// <summary>An image category whose pick is "&lt;default&gt;".</summary>
    public interface IInputAssistantImageDefaultCategory : IInputAssistantCategory
    {
    }

    /// <summary>A control that takes the input assistant's pick (Edit > Input Assistant).</summary>
    public interface IInputAssistantTarget
    {
        bool IsEnabled { get; }
        IInputAssistantCategory[] GetInputAssistantCategories();
        void InputAssistantCompleted(string stText);
        IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter { get; }
        IInputAssistantArgumentsFormatter ActionArgumentsFormatter { get; }
        IInputAssistantArgumentsFormatter ProgramArgumentsFormatter { get; }
        IInputAssistantArgumentsFormatter MethodArgumentsFormatter { get; }
        IInputAssistantArgumentsFormatter FunctionArgumentsFormatter { get; }
    }

    public interface IInputAssistantTarget2 : IInputAssistantTarget
    {
        /// <summary>The object whose scope the dialog shows; Guid.Empty for the front editor's.</summary>
        Guid InputAssistantGuid { get; }
    }

    public interface IInputAssistantTarget3 : IInputAssistantTarget
    {
        bool IsDeclarationEditor();
        void InputAssistantCompleted(string stText, string stArguments, IInputAssistantCategory2 category);
    }
}
