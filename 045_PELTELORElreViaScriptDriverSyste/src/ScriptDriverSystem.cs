/*
 * Provides the script-facing objects for messages and user interaction. Common finds the
 * IScriptDriverProjects plugin on first use and keeps it. ScriptMessage exposes a core message as
 * script properties, probing IMessage2, IMessage3 and IMessage4 for the optional fields and giving
 * null, zero or empty when a level is missing. ScriptUiBase sends messages and prompts either to
 * the engine's current service or to the handler's saved original, and uses the richest overload
 * the service supports. ScriptUi shows WinForms dialogs, and ScriptNoUi asks for the same input on
 * the console. Multi-part results reach scripts as Python tuples built by the executor's engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ScriptDriverSystem.UI;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Common;

namespace PELTELOR.ElreVia.ScriptDriverSystem
{
	public class Common
	{
		internal static IScriptDriverProjects Projects
		{
			get
			{
				// The plugin is cached only after a successful lookup, so while none is installed
				// every access throws again.
				if (s_Projects == null)
				{
					Guid[] ids = ComponentManager.Singleton.PlugInCache.GetTypes(typeof(IScriptDriverProjects).FullName, null);
					if (ids.Length == 0)
					{
						throw new InvalidOperationException(Resource1.ScriptDriverProjectsPluginIsNotInstalled);
					}
					// When several plugin types are registered, the first id returned wins.
					s_Projects = (IScriptDriverProjects)ComponentManager.Singleton.InstanceFactory.CreateInstance(ids[0], null);
				}
				return s_Projects;
			}
		}
		private static IScriptDriverProjects s_Projects;
	}

	public class ScriptMessage : IScriptMessage
	{
		private readonly PELTELOR.ElreVia.Core.Messages.IMessage _message;

		internal ScriptMessage(PELTELOR.ElreVia.Core.Messages.IMessage message)
		{
			_message = message;
		}

		internal static IScriptMessage Create(PELTELOR.ElreVia.Core.Messages.IMessage message)
		{
			return new ScriptMessage(message);
		}

		public IExtendedObject<IScriptProject> project
		{
			get
			{
				// A negative handle means the message belongs to no project. Each access asks the
				// plugin for a new script project object.
				if (_message.ProjectHandle < 0)
					return null;
				return Common.Projects.CreateScriptProject(_message.ProjectHandle);
			}
		}

		public IExtendedObject<IScriptObject> @object
		{
			get
			{
				// Requires both a project and an object id, and goes through project, so it also
				// needs the plugin.
				if (_message.ProjectHandle < 0 || _message.ObjectGuid == Guid.Empty)
					return null;
				return Common.Projects.CreateScriptObject(this.project, _message.ObjectGuid);
			}
		}

		public long position
		{
			get { return _message.Position; }
		}

		public string position_text
		{
			get
			{
				// Returns null unless the message has a project, an object and a non-zero
				// position. Otherwise the object is opened for reading and asked to turn the
				// position into text.
				if (_message.ProjectHandle < 0 || _message.ObjectGuid == Guid.Empty || _message.Position == 0)
					return null;
				IMetaObject obj = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(_message.ProjectHandle, _message.ObjectGuid);
				return obj.Object.GetPositionText(_message.Position);
			}
		}

		public short position_offset
		{
			get { return _message is PELTELOR.ElreVia.Core.Messages.IMessage2 ? (_message as PELTELOR.ElreVia.Core.Messages.IMessage2).PositionOffset : (short)0; }
		}

		public short length
		{
			get { return _message.Length; }
		}

		public string text
		{
			get { return _message.Text; }
		}

		public PELTELOR.ElreVia.Core.Messages.Severity severity
		{
			get { return _message.Severity; }
		}

		public Color FontColor
		{
			get
			{
				if (_message is PELTELOR.ElreVia.Core.Messages.IMessage2)
					return (_message as PELTELOR.ElreVia.Core.Messages.IMessage2).FontColor;
				return Color.Empty;
			}
		}

		public bool has_details_handler
		{
			get { return _message is PELTELOR.ElreVia.Core.Messages.IMessage3 && (_message as PELTELOR.ElreVia.Core.Messages.IMessage3).DetailsHandler != null; }
		}

		public void call_details_handler()
		{
			var message3 = _message as PELTELOR.ElreVia.Core.Messages.IMessage3;
			// Scripts should check has_details_handler first, since the call throws when the
			// message is below IMessage3 or has no handler.
			if (message3 == null || message3.DetailsHandler == null)
				throw new InvalidOperationException("Message has no Details handler!");
			// The handler receives the wrapped core message, not this script wrapper.
			message3.DetailsHandler(_message, message3.DetailsHandlerData);
		}

		public System.Drawing.Icon icon
		{
			get
			{
				if (_message is PELTELOR.ElreVia.Core.Messages.IMessage4)
					return (_message as PELTELOR.ElreVia.Core.Messages.IMessage4).Icon;
				return null;
			}
		}

		public uint? number
		{
			get
			{
				if (_message is PELTELOR.ElreVia.Core.Messages.IMessage4)
					return (_message as PELTELOR.ElreVia.Core.Messages.IMessage4).Number;
				return null;
			}
		}

		public string prefix
		{
			get
			{
				if (_message is PELTELOR.ElreVia.Core.Messages.IMessage4)
					return (_message as PELTELOR.ElreVia.Core.Messages.IMessage4).Prefix;
				return null;
			}
		}

		public override string ToString()
		{
			return _message.Text;
		}
	}

	abstract class ScriptUiBase
	{
		internal readonly SystemImpl _system;

		internal ScriptUiBase(SystemImpl system)
		{
			_system = system;
		}

		private IMessageService MessageService
		{
			get
			{
				// When prompt_handling contains the MessageServiceOrNothing bits, the engine's
				// current service is used, which during a run is the handler's wrapper, so the log
				// and forward flags apply. Otherwise the call goes straight to the saved original
				// and bypasses them.
				return _system.prompt_handling.HasFlag(PromptHandling.MessageServiceOrNothing) ? (IMessageService)SystemInstances.Engine.MessageService : _system.MessageServiceHandler.OriginalService;
			}
		}

		public void error(string message, string messageKey, params object[] arguments)
		{
			var service = MessageService;
			// A message key or any argument makes the call special. Only then, and only on an
			// IMessageService3, is the keyed overload used. Otherwise the key and arguments are
			// dropped and the plain text is sent.
			bool special = !string.IsNullOrEmpty(messageKey) || (arguments != null && arguments.Length > 0);
			if (special && service is PELTELOR.ElreVia.Core.IMessageService3)
				(service as PELTELOR.ElreVia.Core.IMessageService3).Error(message, messageKey, arguments);
			else
				service.Error(message);
		}

		public void warning(string message, string messageKey, params object[] arguments)
		{
			var service = MessageService;
			bool special = !string.IsNullOrEmpty(messageKey) || (arguments != null && arguments.Length > 0);
			if (special && service is PELTELOR.ElreVia.Core.IMessageService3)
				(service as PELTELOR.ElreVia.Core.IMessageService3).Warning(message, messageKey, arguments);
			else
				service.Warning(message);
		}

		public void info(string message, string messageKey, params object[] arguments)
		{
			var service = MessageService;
			bool special = !string.IsNullOrEmpty(messageKey) || (arguments != null && arguments.Length > 0);
			if (special && service is PELTELOR.ElreVia.Core.IMessageService3)
				(service as PELTELOR.ElreVia.Core.IMessageService3).Information(message, messageKey, arguments);
			else
				service.Information(message);
		}

		public PromptResult prompt(
				string message,
				PromptChoice choice,
				PromptResult default_result,
				string store_description,
				string store_key,
				string messageKey,
				params object[] arguments
			)
		{
			var service = MessageService;
			bool store = !string.IsNullOrWhiteSpace(store_key);
			bool special = !string.IsNullOrEmpty(messageKey) || (arguments != null && arguments.Length > 0);
			// The two store values must both be set or both be blank, and whitespace counts as
			// blank. For example, store_key "k" with an empty description throws.
			if (store == string.IsNullOrWhiteSpace(store_description))
				throw new ArgumentException("store_key and store_description must be set both, or none of them!");
			// Keyed prompts take precedence. A stored-answer prompt on a service below
			// IMessageService2 silently loses its store key.
			if (special && service is PELTELOR.ElreVia.Core.IMessageService3)
			{
				if (store)
					return (service as PELTELOR.ElreVia.Core.IMessageService3).Prompt(message, choice, default_result, store_description, store_key, messageKey, arguments);
				return (service as PELTELOR.ElreVia.Core.IMessageService3).Prompt(message, choice, default_result, messageKey, arguments);
			}
			if (store && service is PELTELOR.ElreVia.Core.IMessageService2)
				return (service as PELTELOR.ElreVia.Core.IMessageService2).Prompt(message, choice, default_result, store_description, store_key);
			return service.Prompt(message, choice, default_result);
		}

		public IList<object> select_many(string message,
				PromptChoice choice,
				PromptResult defaultresult,
				IList<object> items,
				string message_key,
				params object[] arguments
			)
		{
			if (items == null)
				throw new ArgumentNullException("items");
			bool special = !string.IsNullOrEmpty(message_key) || (arguments != null && arguments.Length > 0);
			// An object[] is passed through as is, and any other list is copied, so the selection
			// indices line up with actual.
			var actual = (items as object[]) ?? items.ToArray();
			
			bool[] selection = null;
			PromptResult result;
			IMessageService service = MessageService;
			if (special && service is PELTELOR.ElreVia.Core.IMessageService3)
				result = (service as PELTELOR.ElreVia.Core.IMessageService3).Prompt(message, actual, choice, defaultresult, out selection, message_key, arguments);
			else
				result = service.Prompt(message, actual, choice, defaultresult, out selection);
			
			// Returns the tuple (result, tuple of one bool per item, tuple built from the items
			// and that selection).
			return (IList<object>)_system.Executor.Engine.CreatePythonTuple(
				new object[]
				{
					result,
					(IList<object>)_system.Executor.Engine.CreatePythonTuple(selection.Select(b => (object)b)),
					(IList<object>)_system.Executor.Engine.CreatePythonTuple(new SelectedElementsSequence(actual, selection))
				}
				);
		}


		public IList<object> choose(string message,
			IList<object> options,
			int initial_selection,
			bool cancellable,
			string messageKey,
			params object[] arguments)
		{
			if (options == null) throw new ArgumentException("options");
			// Options that are not already a string[] are shown by their ToString text, but the
			// returned element is the original option object.
			string[] options_as_string = options as string[] ?? options.Select(o => o.ToString()).ToArray();
			var service = MessageService;
			if (service is PELTELOR.ElreVia.Core.IMessageService4)
			{
				int result = (service as PELTELOR.ElreVia.Core.IMessageService4).MultipleChoicePrompt(message, options_as_string, initial_selection, cancellable, messageKey, arguments);
				// A non-negative index returns (index, option). For example, options ["a", "b"]
				// and an answer of 1 give (1, "b"). A negative answer returns (answer, None).
				if (result >= 0) return _system.Executor.Engine.CreatePythonTuple(new object[] { result, options[result] });
				return _system.Executor.Engine.CreatePythonTuple(new object[] { result, null });
			}
			throw new NotImplementedException(Resource1.ChooseNeedsIMessageService4);
		}

		public void reset_stored_result(string store_key)
		{
			var service = MessageService;
			// Does nothing when the service lacks IMessageService4.
			if (service is PELTELOR.ElreVia.Core.IMessageService4)
				(service as PELTELOR.ElreVia.Core.IMessageService2).ResetStoredResult(store_key);
		}
	}

	class ScriptUi : ScriptUiBase, IScriptUI
	{
		internal ScriptUi(SystemImpl system) : base(system) { }

		public object open_file_dialog(
				string title,
				string filename,
				string directory,
				string filter,
				int? filterIndex,
				string default_extension,
				Guid? stateguid,
				bool multiselect = false,
				bool check_file_exists = true,
				bool check_path_exists = true
		   )
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = title ?? Resource1.OpenFileTitle;
				if (filename != null)
					dialog.FileName = filename;
				// With no directory given, the dialog starts in the process's current directory.
				// RestoreDirectory puts that directory back after the dialog closes.
				dialog.InitialDirectory = directory ?? Environment.CurrentDirectory;
				dialog.RestoreDirectory = true;
				if (filter != null)
					dialog.Filter = filter;
				if (filterIndex.HasValue)
					dialog.FilterIndex = filterIndex.Value;
				if (default_extension != null)
					dialog.DefaultExt = default_extension;
				// Saved dialog state is applied after the explicit settings, so for this key it
				// overrides them. State is stored back only after OK.
				if (stateguid.HasValue)
					FileDialogHelper.RestoreState(dialog, stateguid.Value);
				dialog.Multiselect = multiselect;
				dialog.CheckFileExists = check_file_exists;
				dialog.CheckPathExists = check_path_exists;
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					if (stateguid.HasValue)
						FileDialogHelper.StoreState(dialog, stateguid.Value);
					// Multiselect returns a tuple of paths, while single select returns one
					// string. Cancel returns null in both cases.
					if (multiselect)
						return (IList<object>)_system.Executor.Engine.CreatePythonTuple(dialog.FileNames);
					return dialog.FileName;
				}
			}
			return null;
		}

		public string save_file_dialog(
				string title,
				string filename,
				string directory,
				string filter,
				int? filterIndex,
				string default_extension,
				Guid? stateguid,
				bool check_file_exists,
				bool check_path_exists,
				bool check_overwrite,
				bool check_create
			)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Title = title ?? Resource1.SaveFileTitle;
				if (filename != null)
					dialog.FileName = filename;
				dialog.InitialDirectory = directory ?? Environment.CurrentDirectory;
				dialog.RestoreDirectory = true;
				if (filter != null)
					dialog.Filter = filter;
				if (filterIndex.HasValue)
					dialog.FilterIndex = filterIndex.Value;
				if (default_extension != null)
					dialog.DefaultExt = default_extension;
				if (stateguid.HasValue)
					FileDialogHelper.RestoreState(dialog, stateguid.Value);
				dialog.CheckFileExists = check_file_exists;
				dialog.CheckPathExists = check_path_exists;
				dialog.OverwritePrompt = check_overwrite;
				dialog.CreatePrompt = check_create;
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					if (stateguid.HasValue)
						FileDialogHelper.StoreState(dialog, stateguid.Value);
					return dialog.FileName;
				}
			}
			return null;
		}

		public string browse_directory_dialog(
				string message,
				string path,
				Environment.SpecialFolder root_folder,
				bool new_folder_button
			)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.Description = message;
				// The dialog is given an empty string instead of null when no start path is
				// passed.
				dialog.SelectedPath = path ?? "";
				dialog.RootFolder = root_folder;
				dialog.ShowNewFolderButton = new_folder_button;
				if (dialog.ShowDialog() == DialogResult.OK)
					return dialog.SelectedPath;
			}
			return null;
		}

		public string query_string(
				string message,
				string text,
				bool multi_line,
				bool cancellable
			)
		{
			// The flag picks the dialog type, and both give null on cancel.
			if (multi_line)
			{
				using (MultilineTextDialog dialog = new MultilineTextDialog())
				{
					dialog.Message = message;
					dialog.Cancellable = cancellable;
					dialog.UserString = text;
					if (dialog.ShowDialog() == DialogResult.OK)
						return dialog.UserString;
				}
			}
			else
			{
				using (TextDialog dialog = new TextDialog())
				{
					dialog.Message = message;
					dialog.Cancellable = cancellable;
					dialog.UserString = text;
					if (dialog.ShowDialog() == DialogResult.OK)
						return dialog.UserString;
				}
			}
			return null;
		}

		public string query_password(
				string message,
				string password,
				bool cancellable = false
			)
		{
			using (PasswordDialog dialog = new PasswordDialog())
			{
				dialog.Message = message;
				dialog.Cancellable = cancellable;
				dialog.Password = password;
				if (dialog.ShowDialog() == DialogResult.OK)
					return dialog.Password;
			}
			return null;
		}

		public IList<object> query_credentials(
				string message,
				string username,
				string password,
				bool cancellable
			)
		{
			using (UsernamePasswordDialog dialog = new UsernamePasswordDialog())
			{
				dialog.Message = message;
				dialog.Cancellable = cancellable;
				dialog.Password = password;
				dialog.Username = username;
				if (dialog.ShowDialog() == DialogResult.OK)
					return (IList<object>)_system.Executor.Engine.CreatePythonTuple(new object[] { dialog.Username, dialog.Password });
			}
			return null;
		}
	}

	class ScriptNoUi : ScriptUiBase, IScriptUI
	{
		internal ScriptNoUi(SystemImpl system) : base(system) { }

		/// <summary>
		/// Prints the message, an abort hint when cancelling is allowed, and a "-&gt;" marker, then
		/// reads a line that can be masked. Callers such as query_credentials treat a null result
		/// as an abort.
		/// </summary>
		private string AskString(string stMessage, bool bCancellable, bool bHidden = false)
		{
			Console.WriteLine(stMessage);
			if (bCancellable)
				Console.WriteLine(Resource1.ControlZAborts);
			Console.Write("->");
			return ConsoleUtils.ReadLine(bCancellable, null, bHidden);
		}


		public object open_file_dialog(
				string title,
				string filename,
				string directory,
				string filter,
				int? filterIndex,
				string default_extension,
				Guid? stateguid,
				bool multiselect,
				bool check_file_exists,
				bool check_path_exists
		   )
		{
			// Console mode ignores the filter, directory, state and check options, and the title
			// becomes the input prompt. Entry can always be aborted, and the typed text is
			// returned as one string even when multiselect is set.
			Console.WriteLine(Resource1.OpenFileTitle);
			return AskString(title, true);
		}

		public string save_file_dialog(
				string title,
				string filename,
				string directory,
				string filter,
				int? filterIndex,
				string default_extension,
				Guid? stateguid,
				bool check_file_exists,
				bool check_path_exists,
				bool check_overwrite,
				bool check_create
			)
		{
			Console.WriteLine(Resource1.SaveFileTitle);
			return AskString(title, true);
		}
		public string browse_directory_dialog(
				string message,
				string path,
				Environment.SpecialFolder root_folder,
				bool new_folder_button
			)
		{
			Console.WriteLine(Resource1.ChooseDirectoryTitle);
			return AskString(message, true);
		}

		public string query_string(
				string message,
				string text,
				bool multi_line,
				bool cancellable
			)
		{
			// Every call prints the header, including single-line entry that falls through to
			// AskString.
			Console.WriteLine(Resource1.TextEntry);
			if (multi_line)
			{
				Console.WriteLine(message);
				if (cancellable)
					Console.WriteLine(Resource1.MultilineAbortable);
				else
					Console.WriteLine(Resource1.MultilineMenu);
				StringBuilder result = new StringBuilder();
				// When Ctrl+Z arrives with text pending in the current line, that text is kept.
				// The callback answers Terminate every time it is called.
				Func<StringBuilder, ConsoleKeyInfo, ConsoleUtils.ProcessState> func =
					delegate(StringBuilder buffer, ConsoleKeyInfo key)
					{
						if (key.Key == ConsoleKey.Z && key.Modifiers == ConsoleModifiers.Control && buffer.Length > 0)
							result.Append(buffer);
						return ConsoleUtils.ProcessState.Terminate;
					};
				// Each line read is added with a line break, and a null line ends the input. For
				// example, entering "a" and "b" and then ending gives "a" and "b" each followed by
				// a line break. A cancellable prompt with nothing collected returns null.
				while (true)
				{
					string line = ConsoleUtils.ReadLine(true, null, false, func);
					if (line == null)
					{
						if (cancellable && result.Length == 0)
							return null;
						return result.ToString();
					}
					result.AppendLine(line);
				}
			}
			return AskString(message, cancellable);
		}

		public string query_password(
				string message,
				string password,
				bool cancellable
			)
		{
			Console.WriteLine(message);
			bool hide = true;
			// The password argument is not shown as a default, and the input is masked.
			return AskString(Resource1.PasswordEntry, cancellable, hide);
		}

		public IList<object> query_credentials(
				string message,
				string username,
				string password,
				bool cancellable
			)
		{
			Console.WriteLine(message);
			// Aborting at either step returns null, so the caller never gets half of the
			// credentials.
			string name = AskString(Resource1.UserNameEntry, cancellable);
			if (name == null)
				return null;
			bool hide = true;
			string pass = AskString(Resource1.PasswordEntry, cancellable, hide);
			if (pass == null)
				return null;
			return (IList<object>)_system.Executor.Engine.CreatePythonTuple(new object[] { name, pass });
		}
	}
}
