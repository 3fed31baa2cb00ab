// Part of the stand-in for the platform: the engine's command manager (SystemInstances.Engine.CommandManager);
// the stand-in is PELTELOR.ElreVia.Core.Engine.CommandManager.
using System;

namespace PELTELOR.ElreVia.Core.Commands
{
    public interface ICommandManager
    {
        /// <summary>The command of the given TypeGuid, or null where no loaded part has it.</summary>
        ICommand GetCommand(Guid commandGuid);

        /// <summary>The commands of the loaded parts.</summary>
        ICommand[] Commands { get; }

        /// <summary>The commands of the loaded parts that belong to the given command category.</summary>
        ICommand[] GetCommands(Guid categoryGuid);

        /// <summary>The command whose batch words (BatchCommand) begin the tokens, the longest such; null for none.</summary>
        ICommand GetBatchCommand(string[] tokens);

        /// <summary>The command categories of the loaded parts.</summary>
        ICommandCategory[] Categories { get; }
    }

    public interface ICommandManager2 : ICommandManager
    {
        /// <summary>Runs a standard command as picking it in the menu does.</summary>
        void ExecuteStandardCommand(Guid commandGuid, bool bContextMenu);

        /// <summary>Runs the command in batch with the arguments; an unknown command is an ArgumentException.</summary>
        void ExecuteCommand(Guid commandGuid, params string[] arguments);
    }

    public interface ICommandManager3 : ICommandManager2
    {
        /// <summary>Before and after a command runs through the manager.</summary>
        event EventHandler<CommandExecutingEventArgs> CommandExecuting;

        event EventHandler<CommandExecutedEventArgs> CommandExecuted;

        bool GetCommandEnabled(Guid commandGuid);

        bool IsCommandVisible(Guid commandGuid, bool bContextMenu);

        /// <summary>The batch arguments that run the standard command on what is selected now (the
        /// commands of the stand-in take the selection from the frame, so none are needed).</summary>
        string[] CreateStandardCommandBatchArguments(Guid commandGuid, bool bContextMenu);

        /// <summary>The name of the command of the GUID; null where no loaded part has it.</summary>
        string GetCommandName(Guid commandGuid);

        /// <summary>The small icon of the command of the GUID; null where no loaded part has it.</summary>
        System.Drawing.Icon GetCommandSmallIcon(Guid commandGuid);

        /// <summary>The category of the command of the GUID; Guid.Empty where no loaded part has it.</summary>
        Guid GetCommandCategory(Guid commandGuid);
    }

    public interface ICommandManager4 : ICommandManager3
    {
    }
}
