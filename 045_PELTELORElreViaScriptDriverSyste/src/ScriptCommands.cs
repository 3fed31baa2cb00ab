/*
 * Keeps one shared table of script wrappers for the engine's commands, keyed by each command's
 * type guid. The table is built when the lazy instance is first read and is never refreshed, so
 * commands registered later are not included; indexing and enumeration both use it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverSystem
{
	internal class ScriptCommands : IScriptCommands
	{
		/// <summary>
		/// Default Lazy&lt;T&gt; mode builds the instance once, thread-safely, on first access to
		/// Value.
		/// </summary>
		internal static readonly Lazy<ScriptCommands> S_INSTANCE = new Lazy<ScriptCommands>();

		/// <summary>
		/// ToDictionary throws ArgumentException if two commands report the same type guid.
		/// </summary>
		private readonly Dictionary<Guid, ScriptCommand> _commands = SystemInstances.Engine.CommandManager.Commands
		                                                                            .ToDictionary(
		                                                                                          command
		                                                                                          =>
		                                                                                          TypeGuidAttribute.FromObject(
		                                                                                                                       command)
		                                                                                                                 .Guid,
		                                                                                          command =>
		                                                                                          new ScriptCommand(command));

		public IScriptCommand this[Guid guid]
		{
			// An unknown guid throws KeyNotFoundException.
			get { return _commands[guid]; }
		}

		public IEnumerator<IScriptCommand> GetEnumerator()
		{
			return _commands.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _commands.Values.GetEnumerator();
		}
	}
}
