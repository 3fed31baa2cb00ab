// Part of the stand-in for the platform: the command manager. It creates each command of the loaded
// parts once, by its TypeGuid, and runs it as the frame's menu does.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Engine
{
    public class CommandManager : ICommandManager7
    {
        /// <summary>The arguments that the command itself asks for (as the menu gets them).</summary>
        public string[] CreateStandardCommandBatchArguments(Guid commandGuid, bool bContextMenu)
        {
            ICommand command = GetCommand(commandGuid);
            return command != null ? command.CreateBatchArguments() : new string[0];
        }

        private readonly Dictionary<Guid, ICommand> _commands = new Dictionary<Guid, ICommand>();

        public ICommand GetCommand(Guid commandGuid)
        {
            lock (_commands)
            {
                ICommand command;
                if (!_commands.TryGetValue(commandGuid, out command))
                {
                    try
                    {
                        command = ComponentManager.Singleton.CreateInstance(commandGuid) as ICommand;
                    }
                    catch (ArgumentException)
                    {
                        command = null;
                    }
                    _commands[commandGuid] = command;
                }
                return command;
            }
        }

        /// <summary>A command is hidden where it says so itself; the frame hides no other.</summary>
        public bool GetCommandHidden(Guid commandGuid)
        {
            ICommand command = GetCommand(commandGuid);
            return command is IHasConditionalVisibility && ((IHasConditionalVisibility)command).Hidden;
        }

        public ICommand[] Commands
        {
            get
            {
                return ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ICommand).FullName, null)
                    .Select(GetCommand).Where(c => c != null).ToArray();
            }
        }

        public ICommandCategory[] Categories
        {
            get
            {
                return ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ICommandCategory).FullName, null)
                    .Select(g => ComponentManager.Singleton.CreateInstance(g) as ICommandCategory).Where(c => c != null).ToArray();
            }
        }

        public Guid GetCommandCategory(Guid commandGuid)
        {
            ICommand command = GetCommand(commandGuid);
            return command != null ? command.Category : Guid.Empty;
        }

        public string GetCommandName(Guid commandGuid)
        {
            ICommand command = GetCommand(commandGuid);
            return command != null ? command.Name : null;
        }

        /// <summary>The stand-in's menus show every command under its own name.</summary>
        public string GetCommandContextlessName(Guid commandGuid)
        {
            return GetCommandName(commandGuid);
        }

        public System.Drawing.Icon GetCommandSmallIcon(Guid commandGuid)
        {
            ICommand command = GetCommand(commandGuid);
            return command != null ? command.SmallIcon : null;
        }

        public ICommand[] GetCommands(Guid categoryGuid)
        {
            return Commands.Where(c => c.Category == categoryGuid).ToArray();
        }

        public ICommand GetBatchCommand(string[] tokens)
        {
            if (tokens == null)
                return null;
            return Commands
                .Where(c => c.BatchCommand != null && c.BatchCommand.Length > 0 && c.BatchCommand.Length <= tokens.Length
                    && c.BatchCommand.Select((word, i) => string.Equals(word, tokens[i], StringComparison.OrdinalIgnoreCase)).All(b => b))
                .OrderByDescending(c => c.BatchCommand.Length)
                .FirstOrDefault();
        }

        public void ExecuteCommand(Guid commandGuid, params string[] arguments)
        {
            ICommand command = GetCommand(commandGuid);
            if (command == null)
                throw new ArgumentException("No command with the GUID " + commandGuid.ToString("B") + " is loaded.");
            try
            {
                CommitEditors();
                CommandExecuting?.Invoke(this, new CommandExecutingEventArgs(commandGuid));
                command.ExecuteBatch(arguments ?? new string[0]);
                (SystemInstances.LanguageModelMgr as LanguageModel.LanguageModelManager)?.ReadAddedObjects();
                CommandExecuted?.Invoke(this, new CommandExecutedEventArgs(commandGuid, false));
            }
            catch (Exception exception)
            {
                // A handler that suppresses the message has taken the exception over; else it goes on to the caller.
                CommandExceptionEventArgs e = new CommandExceptionEventArgs(commandGuid, exception);
                CommandRaisedException?.Invoke(this, e);
                if (!e.MessageSuppressed)
                    throw;
            }
        }

        public event EventHandler<CommandExceptionEventArgs> CommandRaisedException;

        public event EventHandler<CommandExecutingEventArgs> CommandExecuting;

        public event EventHandler<CommandExecutedEventArgs> CommandExecuted;

        public void ExecuteStandardCommand(Guid commandGuid, bool bContextMenu)
        {
            ICommand command = GetCommand(commandGuid);
            if (command == null || !GetCommandEnabled(commandGuid))
                return;
            CommitEditors();
            CommandExecuting?.Invoke(this, new CommandExecutingEventArgs(commandGuid));
            string[] arguments = command is IStandardCommand2 ? ((IStandardCommand2)command).CreateBatchArguments(bContextMenu) : command.CreateBatchArguments();
            if (arguments != null)
                command.ExecuteBatch(arguments);
            CommandExecuted?.Invoke(this, new CommandExecutedEventArgs(commandGuid, arguments == null));
        }

        /// <summary>A command acts on the objects as the open editors show them: their changes are committed first (an
        /// editor holds its object to modify until then, so no child could be added to it).</summary>
        internal static void CommitEditors()
        {
            if (SystemInstances.Engine.EditorManager != null)
                SystemInstances.Engine.EditorManager.SaveAllEditors(true);
        }

        public bool GetCommandEnabled(Guid commandGuid)
        {
            ICommand command = GetCommand(commandGuid);
            return command != null && command.Enabled;
        }

        public bool IsCommandVisible(Guid commandGuid, bool bContextMenu)
        {
            ICommand command = GetCommand(commandGuid);
            if (command == null)
                return false;
            IStandardCommand standard = command as IStandardCommand;
            return standard == null || standard.IsVisible(bContextMenu);
        }
    }
}
