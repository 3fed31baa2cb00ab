// Part of the stand-in for the platform: the input assistant (a dialog that picks a type, POU or
// variable from the language model) and its categories (part 080 InputAssistant implements them).
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.InputAssistant
{
    [Flags]
    public enum CategoryFlags
    {
        None = 0,
        /// <summary>The category also lists what the last compile gave.</summary>
        IncludeCompileRes = 0x01,
        /// <summary>The category's filter also holds for the entries below those it lists.</summary>
        PropagateFilterToChildren = 0x02,
        /// <summary>The entries are given with their arguments (a call's parameter list).</summary>
        CATFLAG_ARGUMENTMODE = 0x04,
        IncludeRetain = 0x08,
        Itself = 0x10,
        ExpandTypes = 0x20,
        Sort = 0x40,
        NoSort = 0x80,
        IncludeBroken = 0x100,
        ExpandGlobalVAR = 0x200,
        ExpandLocalVAR = 0x400,
        ExpandPOU = 0x800,
        HideLibManager = 0x1000,
        HideParester = 0x2000,
        NoPouInterfaceInDecl = 0x4000,
        NoStructuredView = 0x8000,
        RequireAutoDeclare = 0x10000,
        SignaturesSelectable = 0x20000,
        ParameterCategoryExcludeFromAll = 0x40000,
        CatFlagDisplayAddress = 0x80000,
        CatFlagDisplayOrigin = 0x100000,
        CatFlagDisplayType = 0x200000,
        CatFlagFormatParameters = 0x400000,
        CatFlagShowNamespace = 0x800000,
        CatFlagStructuredView = 0x1000000,
        CatFlagVariableFilter = 0x2000000,
        WHOLE_CONTAINER_ACCEPTED = 0x4000000,
        ENDLESS = 0x8000000
    }

    /// <summary>Whether the input assistant offers the signature.</summary>
    public delegate bool AcceptSignatureEventHandler(IPreCompileContext pcc, ISignature signature, ISignature signParent, ISignature signCurrent);

    public interface IInputAssistantCategory
    {
        /// <summary>The name the dialog shows for the category.</summary>
        string Name { get; set; }
        /// <summary>The entries of the category for the object given; a tree where bStructuredView.</summary>
        IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid);
        bool IsEmpty(int nProjectHandle, Guid objectGuid);
        bool Sorted { get; }
        bool EnableStructuredView { get; }
    }

    public interface IInputAssistantCategory2 : IInputAssistantCategory
    {
        void SetFlag(CategoryFlags flag, bool bSetTrue);
        bool GetFlag(CategoryFlags flag);
    }

    /// <summary>The user-defined types, limited to the POU kinds given.</summary>
    public interface IStructuredTypesInputAssistantCategory : IInputAssistantCategory2
    {
        Operator[] POUTypes { set; }
    }

    /// <summary>The POUs of the kinds given that the callback accepts.</summary>
    public interface IPOUsInputAssistantCategory : IInputAssistantCategory2
    {
        Operator[] POUTypes { set; }

        AcceptSignatureEventHandler CallbackSignature { set; }
    }

    public interface IInputAssistantService
    {
        /// <summary>Shows the dialog with the categories for the application; the text picked, null where
        /// the user cancelled. The formatters may be null.</summary>
        string Invoke(IInputAssistantCategory[] categories, object dataTypesFormatter, object forFormatter1, object forFormatter2,
            object forFormatter3, object standardFunctionsFormatter, int nProjectHandle, Guid applicationGuid, IWin32Window owner);
    }
}
