/*
 * Implements the script-facing system object over the running engine: it forwards script messages
 * to the executor, reads and clears message storage by category, pumps the Windows Forms message
 * loop, and exposes command and factory lookups. Category guids resolve through GetCategory, where
 * an empty guid means the executor's own script category. Prompt answers and handling live in the
 * MessageServiceHandler built from the executor, and the ui property picks one of two lazily
 * cached UI wrappers.
 */
namespace PELTELOR.ElreVia.ScriptDriverSystem
{
	#region

	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Messages;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.PInvoke;
	using PELTELOR.ElreVia.ScriptEngine;
	using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

	#endregion

	internal class SystemImpl : ISystem3
	{
		/// <summary>
		/// Union of every prompt flag the setter accepts; a value with any bit outside it is
		/// rejected.
		/// </summary>
		private const PromptHandling VALID_FLAGS = PromptHandling.Log | PromptHandling.MessageService | PromptHandling.MessageKeyInLog |
		                                           PromptHandling.ConsoleOutput | PromptHandling.MessageServiceOrNothing | PromptHandling.NoUi;

		private static readonly string[] NO_MESSAGES = new string[0];

		internal readonly IScriptExecutor Executor;
		internal readonly MessageServiceHandler MessageServiceHandler;

		private ScriptUi _scriptUI;
		private ScriptNoUi _scriptNoUi;

		internal SystemImpl(IScriptExecutor executor)
		{
			Executor = executor;
			MessageServiceHandler = new MessageServiceHandler(executor);
		}

		/// <summary>
		/// Shuts the engine down before terminating the process, because Environment.Exit ends
		/// everything immediately afterwards.
		/// </summary>
		public void exit(int exitcode)
		{
			SystemInstances.Engine.Shutdown();
			Environment.Exit(exitcode);
		}

		public bool trace
		{
			get { return Executor.TraceActive; }
			set { Executor.TraceActive = value; }
		}

		public bool ui_present
		{
			get { return UiPresent; }
		}

		internal static bool UiPresent
		{
			get { return SystemInstances.FrameForm != null; }
		}

		public void write_message(Severity severity, string stMessage, IScriptTreeObject obj, long position, short length)
		{
			if (obj == null)
			{
				//no obj. Add message without obj
				Executor.AddScriptMessage(severity, stMessage);
				return;
			}

			// For a root object the message is tied only to the handle: the guid is empty and
			// position and length become -1, ignoring the caller's values.
			if (obj.is_root)
			{
				Executor.AddScriptMessage(severity, stMessage, obj.handle, Guid.Empty, -1, -1);
				return;
			}

			// Non-root tree objects are expected to also implement IScriptObject; the cast
			// supplies the object guid.
			Guid guidObj = ((IScriptObject) obj).guid;
			Executor.AddScriptMessage(severity, stMessage, obj.handle, guidObj, position, length);
		}

		/// <summary>
		/// Unwraps the extended object and delegates; a null wrapper becomes a message without an
		/// object.
		/// </summary>
		public void write_message(Severity severity, string stMessage, IExtendedObject<IScriptObject> obj, long position, short length)
		{
			this.write_message(severity, stMessage, obj == null ? null : (IScriptTreeObject) obj.BaseObject, position, length);
		}

		#region Category handling

		/// <summary>
		/// Matches the guid against the TypeGuidAttribute on each active category's runtime type;
		/// returns null when none matches.
		/// </summary>
		private IMessageCategory GetCategory(Guid categoryGuid)
		{
			if (categoryGuid == Guid.Empty)
			{
				//empty guid - script messages
				return Executor.ScriptMessageCategory;
			}

			foreach (IMessageCategory catConfig in SystemInstances.MessageStorage.Categories)
			{
				var customAttrs = catConfig.GetType().GetCustomAttributes(typeof (TypeGuidAttribute), false);
				foreach (TypeGuidAttribute guidAttr in customAttrs)
				{
					if (categoryGuid == guidAttr.Guid)
					{
						return catConfig;
					}
				}
			}
			return null;
		}

		public IList<string> get_messages(Guid categoryGuid)
		{
			IMessageCategory category = GetCategory(categoryGuid);
			if (category != null)
			{
				return get_messages(category);
			}

			return NO_MESSAGES;
		}

		/// <summary>
		/// A null or empty string selects the script message category; otherwise new Guid throws
		/// FormatException on malformed text.
		/// </summary>
		public IList<string> get_messages(string stCategoryGuid)
		{
			if (string.IsNullOrEmpty(stCategoryGuid))
			{
				return get_messages(Executor.ScriptMessageCategory);
			}

			Guid guidCat = new Guid(stCategoryGuid);
			return get_messages(guidCat);
		}

		/// <summary>
		/// Copies only each message's Text, in storage order; a null result from storage becomes an
		/// empty array.
		/// </summary>
		private string[] get_messages(IMessageCategory category)
		{
			IMessage[] messages = SystemInstances.MessageStorage.GetMessages(category);
			if (messages == null)
			{
				return new string[0];
			}

			string[] astMessages = new string[messages.Length];
			for (int i = 0; i < astMessages.Length; i++)
			{
				astMessages[i] = messages[i].Text;
			}

			return astMessages;
		}

		#endregion

		public void process_messageloop()
		{
			Application.DoEvents();
		}

		/// <summary>
		/// Waits without blocking the UI thread: a WinForms timer fires after the interval while
		/// the loop keeps dispatching messages; zero or negative returns at once.
		/// </summary>
		public void delay(int nMilliSeconds)
		{
			if (nMilliSeconds <= 0)
			{
				return;
			}

			bool bHaveToWait = true;
			using (var timer = new Timer())
			{
				timer.Interval = nMilliSeconds;
				timer.Tick += (a, e) =>
				              {
					              timer.Stop();
					              bHaveToWait = false;
				              };
				timer.Start();
				while (bHaveToWait)
				{
					// WaitMessage sleeps until a message is queued, so the loop does not spin; the
					// timer's own tick message wakes it.
					User32.WaitMessage();
					Application.DoEvents();
				}
			}
		}

		public IDictionary<object, object> prompt_answers
		{
			get { return MessageServiceHandler.Dictionary; }
		}

		public string executable_filename
		{
			get { return Path.GetFileName(Application.ExecutablePath); }
		}

		public PromptHandling prompt_handling
		{
			get { return MessageServiceHandler.PromptHandling; }
			set
			{
				// The mask leaves the value unchanged only when it has no unknown bits; e.g. Log |
				// NoUi passes, but any extra bit changes the masked value and throws.
				if ((value & VALID_FLAGS) != value)
				{
					throw new ArgumentException(string.Format(Resource1.UnknownEnumValueX0ForSimplePromptHandling, value),
					                            "value");
				}
				MessageServiceHandler.PromptHandling = value;
			}
		}

		public IScriptUI ui
		{
			get
			{
				// The no-UI wrapper is used only without a frame form and with NoUi set; NoUi
				// alongside a frame form still gets the UI wrapper.
				if (UiPresent == false && prompt_handling.HasFlag(PromptHandling.NoUi))
				{
					if (_scriptNoUi == null)
					{
						_scriptNoUi = new ScriptNoUi(this);
					}

					return _scriptNoUi;
				}
				else
				{
					if (_scriptUI == null)
					{
						_scriptUI = new ScriptUi(this);
					}

					return _scriptUI;
				}
			}
		}

		#region Script Object overloads

		public void write_message(Severity severity, string stMessage, IExtendedObject<IScriptProject> obj)
		{
			write_message(severity, stMessage, obj == null ? null : (IScriptTreeObject) obj.BaseObject, -1, 0);
		}

		#endregion

		public Guid search_command_guid(params string[] tokens)
		{
			var cmd = SystemInstances.Engine.CommandManager.GetBatchCommand(tokens);
			if (cmd != null)
			{
				return TypeGuidAttribute.FromObject(cmd).Guid;
			}

			return Guid.Empty;
		}

		public void execute_on_primary_thread(PieceOfCode code, bool async = false)
		{
			SystemInstances.Engine.InvokeInPrimaryThread(code, null, async);
		}

		public IEnumerable<Guid> search_factories_for(Guid typeguid)
		{
			// An unknown type guid yields an empty sequence; as an iterator, nothing runs until
			// the result is enumerated.
			var pluginType = ComponentManager.Singleton.InstanceFactory.GetPlugInType(typeguid, null, true);
			if (pluginType == null)
			{
				yield break;
			}

			var factories = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactories(pluginType);
			foreach (var factory in factories)
			{
				var guid = TypeGuidAttribute.FromObject(factory).Guid;
				yield return guid;
			}
		}

		public Guid object_produced_by_factory(Guid factoryguid)
		{
			var factory = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactory(factoryguid);
			if (factory == null)
			{
				return Guid.Empty;
			}

			return TypeGuidAttribute.FromType(factory.ObjectType).Guid;
		}

		public IScriptCommands commands
		{
			get { return ScriptCommands.S_INSTANCE.Value; }
		}

		public IScriptObjectFactories factories
		{
			get { return ScriptObjectFactories.S_INSTANCE.Value; }
		}

		/// <summary>
		/// Casting uint.MaxValue sets every bit, so by default all severities match; an empty
		/// string maps to the script message category.
		/// </summary>
		public IList<IScriptMessage> get_message_objects(string stCategoryGuid, Severity severities = (Severity) uint.MaxValue)
		{
			if (string.IsNullOrEmpty(stCategoryGuid))
			{
				return get_message_objects(Guid.Empty, severities);
			}

			Guid guidCat = new Guid(stCategoryGuid);
			return get_message_objects(guidCat, severities);
		}

		public IList<IScriptMessage> get_message_objects(Guid categoryGuid, Severity severities = (Severity)uint.MaxValue)
		{
			IMessageCategory category = GetCategory(categoryGuid);
			IMessage[] messages = SystemInstances.MessageStorage.GetMessages(category, severities);
			return messages.Select(ScriptMessage.Create).ToList();
		}

		public IList<Guid> get_message_categories(bool bActive = true)
		{
			if (bActive)
			{
				return SystemInstances.MessageStorage.Categories.Select(c => TypeGuidAttribute.FromObject(c).Guid).ToList();
			}

			// With bActive false the guids come from the plug-in cache of all known category
			// types, not only those active in storage.
			return ComponentManager.Singleton.PlugInCache.GetTypes(typeof(IMessageCategory).FullName);
		}

		public string get_message_category_description(Guid categoryGuid)
		{
			var cat = (IMessageCategory)ComponentManager.Singleton.InstanceFactory.CreateInstance(categoryGuid);
			return cat.Text;
		}

		public void clear_messages(string stCategoryGuid)
		{
			if (string.IsNullOrEmpty(stCategoryGuid))
			{
				this.clear_messages(Guid.Empty);
				return;
			}

			Guid guidCat = new Guid(stCategoryGuid);
			this.clear_messages(guidCat);
		}

		/// <summary>
		/// An unmatched guid does nothing; an empty guid clears the script message category.
		/// </summary>
		public void clear_messages(Guid categoryGuid)
		{
			IMessageCategory category = GetCategory(categoryGuid);
			if (category != null)
			{
				SystemInstances.MessageStorage.ClearMessages(category);
			}
		}
	}
}
