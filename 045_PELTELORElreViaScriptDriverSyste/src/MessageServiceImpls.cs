/*
 * A family of generic wrappers, one class per message service interface level, each adding that
 * level's members on top of the level below. Each wraps an original service of type T and a
 * handler, passing both up the chain to MessageServiceImpl. Every call first logs its message key.
 * A prompt that carries a key then looks for a script answer and, if one is found, returns it
 * without reaching the original service. Otherwise base helpers decide whether to log the prompt
 * and whether to forward it, and a prompt that is not forwarded returns PromptResult.OK.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.ScriptDriverSystem
{
	/// <summary>
	/// Adds the stored-result prompts. A prompt that a script has answered beforehand (an entry
	/// of system.prompt_answers under its message key) is answered from there without asking
	/// anyone; the other prompts follow the rules of MessageServiceImpl.
	/// </summary>
	class MessageService2Impl<T> : MessageServiceImpl<T>, IMessageService2
		where T : IMessageService2
	{
		internal MessageService2Impl(T originalService, MessageServiceHandler handler)
			: base(originalService, handler)
		{
		}

		/// <summary>
		/// The answer that the script gave for the message key, if any. A null key has none.
		/// </summary>
		protected bool TryGetAnswer(string stMessageKey, out object answer)
		{
			// The out parameter must be set on every path; when the key is null the short-circuit
			// skips TryGetValue, so this null is what the caller sees.
			answer = null;
			// The null test comes first so a null key never reaches the lookup and simply counts
			// as unanswered.
			return stMessageKey != null && Dictionary.TryGetValue(stMessageKey, out answer);
		}

		/// <summary>
		/// A stored answer must already be a PromptResult to be used here; any other value stops
		/// the prompt with an exception rather than falling back to the original service.
		/// </summary>
		protected static PromptResult ToPromptResult(string stMessageKey, object answer)
		{
			if (answer is PromptResult)
				return (PromptResult)answer;
			// The resource text is formatted with the answer first and the message key second.
			throw new InvalidCastException(string.Format(Resource1.CannotUnderstandMessageKey, answer, stMessageKey));
		}

		/// <summary>
		/// This overload has no message key, so it never looks for a script answer. When the prompt
		/// is not forwarded it returns OK whatever defaultResult is.
		/// </summary>
		public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey)
		{
			LogMessageKey(stMessage);
			if (LogPromptChoice(choice))
				LogSimplePromt(Severity.Information, stMessage);
			if (ForwardPromptChoice(choice))
				return OriginalService.Prompt(stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey);
			return PromptResult.OK;
		}

		/// <summary>
		/// Passed straight through, with no logging and no lookup in the script answers.
		/// </summary>
		public void ResetStoredResult(string stStoredResultKey)
		{
			OriginalService.ResetStoredResult(stStoredResultKey);
		}
	}

	/// <summary>
	/// Adds the messages and prompts with message keys.
	/// </summary>
	class MessageService3Impl<T> : MessageService2Impl<T>, IMessageService3
		where T : IMessageService3
	{
		internal MessageService3Impl(T originalService, MessageServiceHandler handler)
			: base(originalService, handler)
		{
		}

		/// <summary>
		/// Error, Warning and Information follow the same steps: log the key, optionally log the
		/// text at their own severity, then forward only if ForwardSimplePrompts allows it. When it
		/// does not, the original service never sees the message.
		/// </summary>
		public void Error(string stMessage, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			if (LogSimplePrompts)
				LogSimplePromt(Severity.Error, stMessage);
			if (ForwardSimplePrompts)
				OriginalService.Error(stMessage, stMessageKey, messageArguments);
		}

		public void Warning(string stMessage, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			if (LogSimplePrompts)
				LogSimplePromt(Severity.Warning, stMessage);
			if (ForwardSimplePrompts)
				OriginalService.Warning(stMessage, stMessageKey, messageArguments);
		}

		public void Information(string stMessage, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			if (LogSimplePrompts)
				LogSimplePromt(Severity.Information, stMessage);
			if (ForwardSimplePrompts)
				OriginalService.Information(stMessage, stMessageKey, messageArguments);
		}

		/// <summary>
		/// The key is logged before the answer lookup, so answered prompts are logged too. The
		/// lookup comes before LogPromptChoice, so an answered prompt is neither logged as a simple
		/// prompt nor forwarded.
		/// </summary>
		public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			object answer;
			if (TryGetAnswer(stMessageKey, out answer))
				return ToPromptResult(stMessageKey, answer);
			if (LogPromptChoice(choice))
				LogSimplePromt(Severity.Information, stMessage);
			if (ForwardPromptChoice(choice))
				return OriginalService.Prompt(stMessage, choice, defaultResult, stMessageKey, messageArguments);
			return PromptResult.OK;
		}

		/// <summary>
		/// A script answer goes through ExtractChoice, which fills selection for the given items.
		/// </summary>
		public PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			object answer;
			if (TryGetAnswer(stMessageKey, out answer))
				return ExtractChoice(items, stMessageKey, answer, out selection);
			// Without an answer this prompt is always forwarded; LogPromptChoice and
			// ForwardPromptChoice are not consulted for item prompts.
			return OriginalService.Prompt(stMessage, items, choice, defaultResult, out selection, stMessageKey, messageArguments);
		}

		/// <summary>
		/// A script answer takes precedence over any result the original service has stored under
		/// stStoredResultKey, and stored-result handling never runs for it.
		/// </summary>
		public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			object answer;
			if (TryGetAnswer(stMessageKey, out answer))
				return ToPromptResult(stMessageKey, answer);
			if (LogPromptChoice(choice))
				LogSimplePromt(Severity.Information, stMessage);
			if (ForwardPromptChoice(choice))
				return OriginalService.Prompt(stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey, stMessageKey, messageArguments);
			return PromptResult.OK;
		}
	}

	/// <summary>
	/// Adds the multiple choice prompt; an answer given beforehand is an index or a
	/// MultipleChoiceSelector.
	/// </summary>
	class MessageService4Impl<T> : MessageService3Impl<T>, IMessageService4
		where T : IMessageService4
	{
		internal MessageService4Impl(T originalService, MessageServiceHandler handler)
			: base(originalService, handler)
		{
		}

		/// <summary>
		/// With an answer, the two-argument ExtractChoice yields the option index, and
		/// nInitialSelection and bCancellable play no part. Without one, the call is always
		/// forwarded.
		/// </summary>
		public int MultipleChoicePrompt(string stMessage, string[] options, int nInitialSelection, bool bCancellable, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			object answer;
			if (TryGetAnswer(stMessageKey, out answer))
				return ExtractChoice(options, answer);
			return OriginalService.MultipleChoicePrompt(stMessage, options, nInitialSelection, bCancellable, stMessageKey, messageArguments);
		}
	}

	/// <summary>
	/// Adds the messages and prompts with a details handler, which are handled as their
	/// counterparts without one, and the silence of a console service.
	/// </summary>
	class MessageService5Impl<T> : MessageService4Impl<T>, IMessageService5
		where T : IMessageService5
	{
		internal MessageService5Impl(T originalService, MessageServiceHandler handler)
			: base(originalService, handler)
		{
		}

		/// <summary>
		/// No state is kept here; reads and writes go straight to the original service.
		/// </summary>
		public bool Silent
		{
			get { return OriginalService.Silent; }
			set { OriginalService.Silent = value; }
		}

		/// <summary>
		/// The overloads without a key pass a null key to their keyed counterparts. TryGetAnswer
		/// returns false for null, so these never use a script answer and take the log-and-forward
		/// path.
		/// </summary>
		public void ErrorWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
		{
			ErrorWithDetails(stMessage, detailsClickHandler, detailsClickArgs, null);
		}

		public void WarningWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
		{
			WarningWithDetails(stMessage, detailsClickHandler, detailsClickArgs, null);
		}

		public void InformationWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
		{
			InformationWithDetails(stMessage, detailsClickHandler, detailsClickArgs, null);
		}

		public PromptResult PromptWithDetails(string stMessage, PromptChoice choice, PromptResult defaultResult, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
		{
			return PromptWithDetails(stMessage, choice, defaultResult, detailsClickHandler, detailsClickArgs, null);
		}

		public PromptResult PromptWithDetails(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
		{
			return PromptWithDetails(stMessage, items, choice, defaultResult, out selection, detailsClickHandler, detailsClickArgs, null);
		}

		public PromptResult PromptWithDetails(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
		{
			return PromptWithDetails(stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey, detailsClickHandler, detailsClickArgs, null);
		}

		/// <summary>
		/// Same steps as Error; the details handler and its arguments reach the original service
		/// only when the message is forwarded.
		/// </summary>
		public void ErrorWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			if (LogSimplePrompts)
				LogSimplePromt(Severity.Error, stMessage);
			if (ForwardSimplePrompts)
				OriginalService.ErrorWithDetails(stMessage, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
		}

		public void WarningWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			if (LogSimplePrompts)
				LogSimplePromt(Severity.Warning, stMessage);
			if (ForwardSimplePrompts)
				OriginalService.WarningWithDetails(stMessage, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
		}

		public void InformationWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			if (LogSimplePrompts)
				LogSimplePromt(Severity.Information, stMessage);
			if (ForwardSimplePrompts)
				OriginalService.InformationWithDetails(stMessage, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
		}

		/// <summary>
		/// Follows Prompt with a key; an answered prompt never passes the details handler on.
		/// </summary>
		public PromptResult PromptWithDetails(string stMessage, PromptChoice choice, PromptResult defaultResult, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			object answer;
			if (TryGetAnswer(stMessageKey, out answer))
				return ToPromptResult(stMessageKey, answer);
			if (LogPromptChoice(choice))
				LogSimplePromt(Severity.Information, stMessage);
			if (ForwardPromptChoice(choice))
				return OriginalService.PromptWithDetails(stMessage, choice, defaultResult, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
			return PromptResult.OK;
		}

		/// <summary>
		/// As with the item Prompt, an unanswered call is always forwarded and the original service
		/// fills selection.
		/// </summary>
		public PromptResult PromptWithDetails(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			object answer;
			if (TryGetAnswer(stMessageKey, out answer))
				return ExtractChoice(items, stMessageKey, answer, out selection);
			return OriginalService.PromptWithDetails(stMessage, items, choice, defaultResult, out selection, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
		}

		/// <summary>
		/// A script answer wins over both the stored-result key and the details handler; otherwise
		/// the prompt follows the log-and-forward rules.
		/// </summary>
		public PromptResult PromptWithDetails(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			object answer;
			if (TryGetAnswer(stMessageKey, out answer))
				return ToPromptResult(stMessageKey, answer);
			if (LogPromptChoice(choice))
				LogSimplePromt(Severity.Information, stMessage);
			if (ForwardPromptChoice(choice))
				return OriginalService.PromptWithDetails(stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
			return PromptResult.OK;
		}

		/// <summary>
		/// A script answer is turned into an option index by ExtractChoice; otherwise the call
		/// always goes to the original service.
		/// </summary>
		public int MultipleChoicePromptWithDetails(string stMessage, string[] options, int nInitialSelection, bool bCancellable, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
		{
			LogMessageKey(stMessage, stMessageKey);
			object answer;
			if (TryGetAnswer(stMessageKey, out answer))
				return ExtractChoice(options, answer);
			return OriginalService.MultipleChoicePromptWithDetails(stMessage, options, nInitialSelection, bCancellable, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
		}
	}
}
