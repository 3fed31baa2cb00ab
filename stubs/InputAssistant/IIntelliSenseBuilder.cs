// Part of the stand-in for the platform: the completion list builder {DA319510-D724-48b0-8081-EEF7095DF53D}
// (the input assistant's categories flattened to the entries of an access path) and the argument
// formatters' flags.
using System;

namespace PELTELOR.ElreVia.InputAssistant
{
    public interface IIntelliSenseBuilder
    {
        /// <summary>The categories whose entries are listed.</summary>
        IInputAssistantCategory[] Categories { get; set; }

        /// <summary>The entries for the access path ("" for all) in the object's scope.</summary>
        IInputAssistantItem[] GetItems(string stAccessPath, int nProjectHandle, Guid objectGuid);
    }

    [Flags]
    public enum FormatterFlags
    {
        None = 0,
        /// <summary>The arguments go into a declaration (an initial value), not a call.</summary>
        IsDeclaration = 1
    }

    public interface IInputAssistantArgumentsFormatter2 : IInputAssistantArgumentsFormatter
    {
        void SetFlag(FormatterFlags flag, bool bValue);

        bool GetFlag(FormatterFlags flag);
    }
}
