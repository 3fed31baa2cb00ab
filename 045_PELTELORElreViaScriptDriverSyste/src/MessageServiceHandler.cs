/*
 * Swaps the engine's message service for a wrapper while a script runs and puts the saved one back
 * when it ends, with nesting counted so that nested runs share one wrapper. The Executing and
 * Executed events of the executor drive the swap. The wrapper is chosen by the highest
 * message-service interface the saved service implements. The wrappers read PromptHandling through
 * the handler on every call. Those flags decide whether simple messages are written to the script
 * log, forwarded to the saved service, and whether message keys are logged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;


namespace PELTELOR.ElreVia.ScriptDriverSystem
{
	class MessageServiceHandler
	{
		/// <summary>
		/// Python dictionary made by the executor's engine; every wrapper reaches this one instance
		/// through the handler.
		/// </summary>
		internal readonly IDictionary<object, object> Dictionary;
		/// <summary>
		/// Without a UI, simple prompts go to the log by default; with a UI they are forwarded to
		/// the message service.
		/// </summary>
		private PromptHandling _promptHandling = SystemImpl.UiPresent ? PromptHandling.MessageService : PromptHandling.Log;
		internal IMessageService OriginalService { get; private set; }
		private uint _uiNestingLevel;
		internal readonly IScriptExecutor Executor;

		internal PromptHandling PromptHandling
		{
			get
			{
				return _promptHandling;
			}
			set
			{
				_promptHandling = value;
				if (!SystemImpl.UiPresent)
				{
					// OriginalService is set only between the outermost start and end of a script,
					// so outside a run this finds nothing and only the flag changes.
					var service = OriginalService as ISilencableMessageService;
					if (service != null)
						service.Silent = !_promptHandling.HasFlag(PromptHandling.ConsoleOutput);
				}
			}
		}
		
		internal MessageServiceHandler(IScriptExecutor executor)
		{
			Executor = executor;
			this.Dictionary = executor.Engine.CreatePythonDictionary();
			executor.Executing += OnScriptStart;
			executor.Executed += OnScriptEnd;

			// A console service that is already audible keeps printing, because ConsoleOutput is
			// added to the starting flags.
			var service = SystemInstances.Engine.MessageService as ISilencableMessageService;
			if (service != null && !service.Silent)
				_promptHandling |= PromptHandling.ConsoleOutput;
		}
		
		private void OnScriptStart(object sender, ScriptExecutionEventArgs eventArgs)
		{
			// Only the outermost start captures the engine's service. Capturing again in a nested
			// run would save the wrapper itself, and the final restore would then leave the
			// wrapper installed.
			if (_uiNestingLevel == 0)
			{
				OriginalService = SystemInstances.Engine.MessageService;
				var messageservice = CreateService();
				(SystemInstances.Engine as IEngine2).SetMessageService(messageservice);
			}
			++_uiNestingLevel;
		}
		
		private void OnScriptEnd(object sender, ScriptExecutionEventArgs eventArgs)
		{
			--_uiNestingLevel;
			// The original comes back only when the count returns to zero, so ending an inner run
			// keeps the wrapper active.
			if (_uiNestingLevel == 0)
			{
				(SystemInstances.Engine as IEngine2).SetMessageService(OriginalService);
				OriginalService = null;
			}
		}

		private IMessageService CreateService()
		{
			// Checks run from the highest interface number down, so a service that implements
			// several gets the wrapper for the highest one it has.
			if (OriginalService is IMessageService5)
				return new MessageService5Impl<IMessageService5>(OriginalService as IMessageService5, this);
			if (OriginalService is IMessageService4)
				return new MessageService4Impl<IMessageService4>(OriginalService as IMessageService4, this);
			if (OriginalService is IMessageService3)
				return new MessageService3Impl<IMessageService3>(OriginalService as IMessageService3, this);
			if (OriginalService is IMessageService2)
				return new MessageService2Impl<IMessageService2>(OriginalService as IMessageService2, this);
			return new MessageServiceImpl<IMessageService>(OriginalService, this);
		}
	}

	abstract class MessageServiceImplBase
	{
		private readonly MessageServiceHandler _handler;

		protected IDictionary<object, object> Dictionary { get { return _handler.Dictionary; } }
		protected bool ForwardSimplePrompts { get { return _handler.PromptHandling.HasFlag(PromptHandling.MessageService); } }
		protected bool LogSimplePrompts { get { return _handler.PromptHandling.HasFlag(PromptHandling.Log); } }

		internal MessageServiceImplBase(MessageServiceHandler handler)
		{
			_handler = handler;
		}

		/// <summary>
		/// A stored answer is either a MultipleChoiceSelector, which is called with the options to
		/// pick an index, or a boxed int that is unboxed directly. Any other type makes the cast
		/// throw InvalidCastException.
		/// </summary>
		protected static int ExtractChoice(string[] options, object value)
		{
			var selector = value as MultipleChoiceSelector;
			if (selector != null)
				return selector(options);
			return (int)value;
		}

		/// <summary>
		/// A bare PromptResult leaves every entry false. A list of the form [PromptResult,
		/// PromptChoiceFilter] runs the filter on each item's string, with null items read as "".
		/// For example, items ["a", null, "c"] with a filter for non-empty text give [true, false,
		/// true].
		/// </summary>
		protected static PromptResult ExtractChoice(object[] items, string stMessageKey, object value, out bool[] selection)
		{
			selection = new bool[items.Length];
			
			if (value is PromptResult)
				return (PromptResult)value;
			var list = value as System.Collections.IList;
			if (list != null && list.Count >= 2 && list[0] is PromptResult && list[1] is PromptChoiceFilter)
			{
				var filter = (PromptChoiceFilter)list[1];
				for (int i = 0; i < items.Length; ++i)
					selection[i] = filter((items[i] ?? string.Empty).ToString());
				return (PromptResult)list[0];
			}
			throw new InvalidCastException(string.Format(Resource1.CannotUnderstandMessageKey, value, stMessageKey));
		}
		
		protected void LogMessageKey(string stMessage, string stKey = "<<No Key>>")
		{
			// An omitted key shows as "<<No Key>>", while an explicit null key shows as
			// "<<None>>".
			if (_handler.PromptHandling.HasFlag(PromptHandling.MessageKeyInLog))
				_handler.Executor.AddScriptMessage(Severity.Information, String.Format(Resource1.MessageKeyMessage, stKey ?? "<<None>>", stMessage));
		}

		protected void LogSimplePromt(Severity severity, string stMessage)
		{
			_handler.Executor.AddScriptMessage(severity, stMessage);
		}
		
		/// <summary>
		/// Only a prompt offering OK alone counts as simple, since it needs no decision from the
		/// user.
		/// </summary>
		protected bool IsSinglePromptChoice(PromptChoice choice)
		{
			return choice == PromptChoice.OK;
		}

		protected bool LogPromptChoice(PromptChoice choice)
		{
			return IsSinglePromptChoice(choice) && LogSimplePrompts;
		}

		protected bool ForwardPromptChoice(PromptChoice choice)
		{
			// Prompts with real choices are always forwarded because they need an answer. OK-only
			// prompts follow the ForwardSimplePrompts flag.
			return !IsSinglePromptChoice(choice) || ForwardSimplePrompts;
		}
	}
	
	class MessageServiceImpl<T> : MessageServiceImplBase, IMessageService
		where T : IMessageService
	{
		protected readonly T OriginalService;

		internal MessageServiceImpl(T originalService, MessageServiceHandler handler)
			: base(handler)
		{
			this.OriginalService = originalService;
		}

		public void Error(string stMessage)
		{
			LogMessageKey(stMessage);
			if (LogSimplePrompts)
				LogSimplePromt(Severity.Error, stMessage);
			if (ForwardSimplePrompts)
				OriginalService.Error(stMessage);
		}

		public void Warning(string stMessage)
		{
			LogMessageKey(stMessage);
			if (LogSimplePrompts)
				LogSimplePromt(Severity.Warning, stMessage);
			if (ForwardSimplePrompts)
				OriginalService.Warning(stMessage);
		}

		public void Information(string stMessage)
		{
			LogMessageKey(stMessage);
			if (LogSimplePrompts)
				LogSimplePromt(Severity.Information, stMessage);
			if (ForwardSimplePrompts)
				OriginalService.Information(stMessage);
		}

		public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult)
		{
			LogMessageKey(stMessage);
			if (LogPromptChoice(choice))
				LogSimplePromt(Severity.Information, stMessage);
			if (ForwardPromptChoice(choice))
				return OriginalService.Prompt(stMessage, choice, defaultResult);
			// Reached only for an OK-only prompt that is not forwarded. For example, with the
			// flags set to Log alone, the text is logged and OK is returned without showing
			// anything.
			return PromptResult.OK;
		}
		
		public PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection)
		{
			LogMessageKey(stMessage);
			// Multi-item prompts ignore the simple-prompt flags and always go to the saved
			// service.
			return OriginalService.Prompt(stMessage, items, choice, defaultResult, out selection);
		}
	}
}
