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
        PropagateFilterToChildren = 0x02
    }

    public interface IInputAssistantCategory
    {
        /// <summary>The name the dialog shows for the category.</summary>
        string Name { get; set; }
    }

    public interface IInputAssistantCategory2 : IInputAssistantCategory
    {
        void SetFlag(CategoryFlags flag, bool bSetTrue);
    }

    /// <summary>The user-defined types, limited to the POU kinds given.</summary>
    public interface IStructuredTypesInputAssistantCategory : IInputAssistantCategory2
    {
        Operator[] POUTypes { get; set; }
    }

    public interface IInputAssistantService
    {
        /// <summary>Shows the dialog with the categories for the application; the text picked, null where
        /// the user cancelled. The formatters may be null.</summary>
        string Invoke(IInputAssistantCategory[] categories, object dataTypesFormatter, object forFormatter1, object forFormatter2,
            object forFormatter3, object standardFunctionsFormatter, int nProjectHandle, Guid applicationGuid, IWin32Window owner);
    }
}
