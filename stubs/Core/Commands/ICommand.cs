// Part of the stand-in for the platform: the commands that the parts offer, their categories, and
// the exception for a wrong number of batch arguments. The main frame lists each command in the
// menu of its category; picking it runs ExecuteBatch(CreateBatchArguments()) (IStandardCommand2: CreateBatchArguments(bContextMenu)).
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Commands
{
    public interface ICommand
    {
        Guid Category { get; }
        string Name { get; }
        string Description { get; }
        string ToolTipText { get; }
        Icon SmallIcon { get; }
        Icon LargeIcon { get; }
        bool Enabled { get; }
        string[] BatchCommand { get; }

        /// <summary>Asks the user for the command's arguments; null cancels.</summary>
        string[] CreateBatchArguments();

        void ExecuteBatch(string[] arguments);
        void AddedToUI();
        void RemovedFromUI();
    }

    public interface IStandardCommand : ICommand
    {
        bool IsVisible(bool bContextMenu);
    }

    public interface ICommandCategory
    {
        string Text { get; }
        string Description { get; }
    }

    public class BatchTooFewArgumentsException : ArgumentException
    {
        public BatchTooFewArgumentsException(string[] batchCommand, int nGiven, int nExpected)
            : base(string.Format("The command '{0}' takes {2} argument(s); {1} were given.", string.Join(" ", batchCommand ?? new string[0]), nGiven, nExpected))
        {
        }
    }

    /// <summary>A command that needs the user interface was run where there is none (batch).</summary>
    public class BatchInteractiveException : InvalidOperationException
    {
        public BatchInteractiveException(string[] batchCommand)
            : base(string.Format("The command '{0}' needs the user interface and can't be run in batch.", string.Join(" ", batchCommand ?? new string[0])))
        {
        }
    }

    public class BatchWrongArgumentTypeException : ArgumentException
    {
        public BatchWrongArgumentTypeException(string[] batchCommand, int nArgument, string stExpectedType)
            : base(string.Format("Argument {1} of the command '{0}' must be of type {2}.", string.Join(" ", batchCommand ?? new string[0]), nArgument, stExpectedType))
        {
        }
    }

    /// <summary>A command failed while it ran in batch (the message tells why).</summary>
    public class BatchExecutionException : InvalidOperationException
    {
        public BatchExecutionException(string[] batchCommand, string stMessage)
            : base(string.Format("The command '{0}' failed: {1}", string.Join(" ", batchCommand ?? new string[0]), stMessage))
        {
        }
    }

    public class BatchTooManyArgumentsException : ArgumentException
    {
        public BatchTooManyArgumentsException(string[] batchCommand, int nGiven, int nExpected)
            : base(string.Format("The command '{0}' takes {2} argument(s); {1} were given.", string.Join(" ", batchCommand ?? new string[0]), nGiven, nExpected))
        {
        }
    }
}
