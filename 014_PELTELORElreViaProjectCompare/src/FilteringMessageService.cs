/*
 * Wraps another message service and drops errors, warnings, information and prompts whose message
 * key is in a fixed set, and passes everything else on to the wrapped service. Each forwarding
 * method probes the wrapped instance with is/as, from the richest interface down to the plain
 * IMessageService. It calls the richest variant the instance supports and drops the details
 * handlers, keys or stored-result arguments that a narrower interface cannot take. Only overloads
 * that carry a stMessageKey are filtered; the key-less overloads always forward. A suppressed
 * prompt is answered without user interaction, through DefaultPromptResult or 0 for
 * multiple-choice prompts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ProjectCompare {
	//=============================================================================
	/// <summary>
	/// Implementieren des IMessageService, das Messages, die ein Set von
	/// vorgegebenen Keys haben rausfilter.
	/// Alle anderen Messages werden direkt an eine andere im Konstruktor
	/// uebergebenen Instanz weitergegeben.
	/// </summary>
	//=============================================================================
	
	class FilteringMessageService : IMessageService5
	{
		#region Constructors
		/// <summary>
		/// msOrig receives every message that is not filtered, and filteredKeys lists the message
		/// keys to suppress; both are kept for the lifetime of the instance.
		/// </summary>
		public FilteringMessageService( IMessageService msOrig, IEnumerable<string> filteredKeys )
		{
			// Debug.Assert is evaluated only in debug builds, so release builds do not check for
			// null here.
			Debug.Assert( msOrig != null && filteredKeys != null );

			m_msOrig = msOrig;
			m_filteredKeys = new Set<string>( filteredKeys );
		}

		#endregion

		#region ISilencableMessageService
		/// <summary>
		/// Mirrors the wrapped service's Silent flag when it implements ISilencableMessageService;
		/// otherwise reading yields false and writing has no effect.
		/// </summary>
		public bool Silent
		{
			get { return m_msOrig is ISilencableMessageService && ((ISilencableMessageService)m_msOrig).Silent; }
			set
			{
				if (m_msOrig is ISilencableMessageService)
					((ISilencableMessageService)m_msOrig).Silent = value;
			}
		}
		#endregion

		#region IMessageService5
		/// <summary>
		/// This overload has no key to test, so it is never filtered; without IMessageService5 the
		/// details handler and its arguments are dropped and a plain Error is shown.
		/// </summary>
		public void ErrorWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
		{
			var ms = m_msOrig as IMessageService5;

			if (ms != null)
			{
				ms.ErrorWithDetails(stMessage, detailsClickHandler, detailsClickArgs);
			}
			else
			{
				m_msOrig.Error(stMessage);
			}
		}
		public void WarningWithDetails( string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs )
		{
			var ms = m_msOrig as IMessageService5;

			if( ms != null )
			{
				ms.WarningWithDetails( stMessage, detailsClickHandler, detailsClickArgs );
			} else
			{
				m_msOrig.Warning( stMessage );
			}
		}

		public void InformationWithDetails( string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs )
		{
			var ms = m_msOrig as IMessageService5;

			if( ms != null )
			{
				ms.InformationWithDetails( stMessage, detailsClickHandler, detailsClickArgs );
			} else
			{
				m_msOrig.Information( stMessage );
			}

		}

		/// <summary>
		/// Prompts without a key are always shown; a service lacking IMessageService5 gets a plain
		/// Prompt with no details link.
		/// </summary>
		public PromptResult PromptWithDetails( string stMessage, PromptChoice choice, PromptResult defaultResult, EventHandler detailsClickHandler, EventArgs detailsClickArgs )
		{
			var ms = m_msOrig as IMessageService5;

			if( ms != null )
			{
				return ms.PromptWithDetails( stMessage, choice, defaultResult, detailsClickHandler, detailsClickArgs );
			} else
			{
				return m_msOrig.Prompt( stMessage, choice, defaultResult );
			}
		}

		/// <summary>
		/// Whichever inner prompt runs assigns selection, so the out parameter is always set on
		/// return.
		/// </summary>
		public PromptResult PromptWithDetails( string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection, EventHandler detailsClickHandler, EventArgs detailsClickArgs )
		{
			var ms = m_msOrig as IMessageService5;

			if( ms != null )
			{
				return ms.PromptWithDetails( stMessage, items, choice, defaultResult, out selection, detailsClickHandler, detailsClickArgs );
			}
			else
			{
				return m_msOrig.Prompt( stMessage, items, choice, defaultResult, out selection );
			}
		}

		/// <summary>
		/// Only IMessageService5 and IMessageService2 accept stStoreResultText and
		/// stStoredResultKey; the plain Prompt fallback drops both.
		/// </summary>
		public PromptResult PromptWithDetails( string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, EventHandler detailsClickHandler, EventArgs detailsClickArgs )
		{
			var ms = m_msOrig as IMessageService5;

			if( ms != null )
			{
				return ms.PromptWithDetails( stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey, detailsClickHandler, detailsClickArgs );
			} else if( m_msOrig is IMessageService2 )
			{
				return ( (IMessageService2) m_msOrig ).Prompt( stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey );
			} else
			{
				return m_msOrig.Prompt( stMessage, choice, defaultResult );
			}
		}
		#endregion

		#region IMessageService3
		public void ErrorWithDetails( string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments )
		{
			// A filtered key ends the call silently, and nothing reaches the wrapped service, not
			// even as a plain error.
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				return;
			}

			// With IMessageService3 but not IMessageService5, the key and arguments survive and
			// only the details handler is lost; with neither, only the text remains.
			var ms = m_msOrig as IMessageService5;	
			if( ms != null )
			{
				ms.ErrorWithDetails( stMessage, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments );
			} else if (m_msOrig is IMessageService3)
			{
				((IMessageService3)m_msOrig).Error( stMessage, stMessageKey, messageArguments );
			} else
			{
				m_msOrig.Error( stMessage);
			}
		}

		/// <summary>
		/// Same filter-then-fallback chain as ErrorWithDetails above, applied to warnings.
		/// </summary>
		public void WarningWithDetails( string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments )
		{
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				return;
			}

			var ms = m_msOrig as IMessageService5;
			if( ms != null )
			{
				ms.WarningWithDetails( stMessage, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments );
			} else if (m_msOrig is IMessageService3)
			{
				((IMessageService3) m_msOrig).Warning( stMessage, stMessageKey, messageArguments );
			} else
			{
				m_msOrig.Warning( stMessage );
			}
		}

		/// <summary>
		/// Same filter-then-fallback chain as ErrorWithDetails above, applied to information
		/// messages.
		/// </summary>
		public void InformationWithDetails( string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments )
		{
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				return;
			}

			var ms = m_msOrig as IMessageService5;
			if( ms != null )
			{
				ms.InformationWithDetails( stMessage, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments );
			} else if (m_msOrig is IMessageService3)
			{
				((IMessageService3) m_msOrig).Information( stMessage, stMessageKey, messageArguments );
			} else
			{
				m_msOrig.Information( stMessage );
			}
		}

		public PromptResult PromptWithDetails( string stMessage, PromptChoice choice, PromptResult defaultResult, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments )
		{
			// A suppressed prompt ignores defaultResult and answers from
			// DefaultPromptResult(choice); for example, a filtered YesNo prompt returns No even
			// when defaultResult is Yes.
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				return DefaultPromptResult( choice );
			}

			var ms = m_msOrig as IMessageService5;
			if( ms != null )
			{
				return ms.PromptWithDetails( stMessage, choice, defaultResult, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments );
			} else if (m_msOrig is IMessageService3)
			{
				return ( (IMessageService3) m_msOrig ).Prompt( stMessage, choice, defaultResult, stMessageKey, messageArguments );
			} else
			{
				return m_msOrig.Prompt( stMessage, choice, defaultResult );
			}
		}

		/// <summary>
		/// Answer returned in place of a suppressed prompt. The caller's defaultResult is not used,
		/// so a filtered prompt can answer differently from one the user merely confirms. Example:
		/// YesNoCancel and OKCancel yield Cancel, OK yields OK, and any choice not listed yields No.
		/// </summary>
		private static PromptResult DefaultPromptResult(PromptChoice choice)
		{
			switch (choice)
			{
				case PromptChoice.OKCancel:
					return PromptResult.Cancel;
				case PromptChoice.YesNo:
					return PromptResult.No;
				// Abort and Ignore share one branch, so both yield Ignore.
				case PromptChoice.Abort:
				case PromptChoice.Ignore:
					return PromptResult.Ignore;
				case PromptChoice.OK:
					return PromptResult.OK;
				case PromptChoice.YesNoCancel:
					return PromptResult.Cancel;
				default:
					return PromptResult.No;
			}
		}

		public PromptResult PromptWithDetails( string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments )
		{
			// When the prompt is filtered, the out array is empty rather than holding one entry
			// per item, so callers that index selection by item position must handle length 0.
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				selection = new bool[0];
				return DefaultPromptResult(choice);
			}

			var ms = m_msOrig as IMessageService5;
			if( ms != null )
			{
				return ms.PromptWithDetails( stMessage, items, choice, defaultResult, out selection, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments );
			} else if (m_msOrig is IMessageService3)
			{
				return ( (IMessageService3) m_msOrig ).Prompt( stMessage, items, choice, defaultResult, out selection, stMessageKey, messageArguments );
			} else
			{
				return m_msOrig.Prompt( stMessage, items, choice, defaultResult, out selection );
			}
		}

		/// <summary>
		/// This overload falls back through four levels: IMessageService5, then IMessageService3,
		/// then IMessageService2, then plain Prompt, losing first the details, then the key and
		/// arguments, then the stored-result arguments.
		/// </summary>
		public PromptResult PromptWithDetails( string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments )
		{
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				return DefaultPromptResult( choice );
			}

			var ms = m_msOrig as IMessageService5;
			if( ms != null )
			{
				return ms.PromptWithDetails( stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments );
			}
			else if (m_msOrig is IMessageService3)
			{
				return ( (IMessageService3) m_msOrig ).Prompt( stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey, stMessageKey, messageArguments );
			} else if( m_msOrig is IMessageService2 )
			{
				return ( (IMessageService2) m_msOrig ).Prompt( stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey );
			} else
			{
				return m_msOrig.Prompt( stMessage, choice, defaultResult );
			}
		}
		#endregion

		#region IMessageService4

		public int MultipleChoicePromptWithDetails( string stMessage, string[] options, int nInitialSelection, bool bCancellable, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments )
		{
			// A filtered multiple-choice prompt returns index 0, the first option, whatever
			// nInitialSelection or bCancellable say.
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				return 0;
			}

			var ms = m_msOrig as IMessageService5;
			var ms2 = m_msOrig as IMessageService4;

			if( ms != null )
			{
				return ms.MultipleChoicePromptWithDetails( stMessage, options, nInitialSelection, bCancellable, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments );
			} else if (ms2!=null)
			{
				return ms2.MultipleChoicePrompt( stMessage, options, nInitialSelection, bCancellable, stMessageKey, messageArguments );
			} else
			{
				// A plain IMessageService has no multiple-choice prompt to fall back on, so an
				// unfiltered call on a service with neither IMessageService5 nor IMessageService4
				// throws; a filtered key still returns 0 without reaching this point.
				throw new NotSupportedException();
			}
		}

		public int MultipleChoicePrompt( string stMessage, string[] options, int nInitialSelection, bool bCancellable, string stMessageKey, params object[] messageArguments )
		{
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				return 0;
			}

			// Unlike the details variant, this overload checks only IMessageService4 before
			// throwing.
			var ms = m_msOrig as IMessageService4;

			if( ms != null )
			{
				return ms.MultipleChoicePrompt( stMessage, options, nInitialSelection, bCancellable, stMessageKey, messageArguments );
			} else
			{
				throw new NotSupportedException();
			}
		}
		#endregion

		#region IMessageService2
		/// <summary>
		/// The keyed overloads here test for IMessageService3; without it the key and arguments are
		/// dropped and only the text is passed to the plain method.
		/// </summary>
		public void Error( string stMessage, string stMessageKey, params object[] messageArguments )
		{
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				return;
			}

			var ms = m_msOrig as IMessageService3;
			if( ms != null )
			{
				ms.Error( stMessage, stMessageKey, messageArguments );
			} else
			{
				m_msOrig.Error( stMessage );
			}
		}

		public void Warning( string stMessage, string stMessageKey, params object[] messageArguments )
		{
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				return;
			}

			var ms = m_msOrig as IMessageService3;
			if( ms != null )
			{
				ms.Warning( stMessage, stMessageKey, messageArguments );
			} else
			{
				m_msOrig.Warning( stMessage );
			}
		}

		public void Information( string stMessage, string stMessageKey, params object[] messageArguments )
		{
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				return;
			}

			var ms = m_msOrig as IMessageService3;
			if( ms != null )
			{
				ms.Information( stMessage, stMessageKey, messageArguments );
			} else
			{
				m_msOrig.Information( stMessage );
			}
		}

		public PromptResult Prompt( string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey, params object[] messageArguments )
		{
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				return DefaultPromptResult( choice );
			}

			var ms = m_msOrig as IMessageService3;
			if( ms != null )
			{
				return ms.Prompt( stMessage, choice, defaultResult, stMessageKey, messageArguments );
			} else
			{
				return m_msOrig.Prompt( stMessage, choice, defaultResult );
			}
		}

		public PromptResult Prompt( string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection, string stMessageKey, params object[] messageArguments )
		{
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				// As in the details variant, a filtered list prompt reports an empty selection
				// array.
				selection = new bool[0];
				return DefaultPromptResult( choice );
			}

			var ms = m_msOrig as IMessageService3;
			if( ms != null )
			{
				return ms.Prompt( stMessage, items, choice, defaultResult, out selection, stMessageKey, messageArguments );
			} else
			{
				return m_msOrig.Prompt( stMessage, items, choice, defaultResult, out selection );
			}
		}

		/// <summary>
		/// Falls back from IMessageService3 to IMessageService2, which still takes the
		/// stored-result arguments, and then to the plain Prompt, which does not.
		/// </summary>
		public PromptResult Prompt( string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, string stMessageKey, params object[] messageArguments )
		{
			if( m_filteredKeys.Contains( stMessageKey ) )
			{
				return DefaultPromptResult(choice);
			}

			var ms = m_msOrig as IMessageService3;
			if( ms != null )
			{
				return ms.Prompt( stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey, stMessageKey, messageArguments );
			} else if( m_msOrig is IMessageService2 )
			{
				return ( (IMessageService2) m_msOrig ).Prompt( stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey );
			} else
			{
				return m_msOrig.Prompt( stMessage, choice, defaultResult );
			}
		}

		/// <summary>
		/// No key, so this overload is never filtered.
		/// </summary>
		public PromptResult Prompt( string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey )
		{
			var ms = m_msOrig as IMessageService2;
			if( ms != null )
			{
				return ms.Prompt( stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey );
			} else
			{
				return m_msOrig.Prompt( stMessage, choice, defaultResult );
			}
		}

		/// <summary>
		/// Forwarded only when the wrapped service implements IMessageService2; otherwise the call
		/// does nothing.
		/// </summary>
		public void ResetStoredResult( string stStoredResultKey )
		{
			var ms = m_msOrig as IMessageService2;
			if( ms != null )
			{
				ms.ResetStoredResult( stStoredResultKey );
			}
		}
		#endregion
		#region IMessageService
		/// <summary>
		/// The plain IMessageService members carry no key and pass straight through without
		/// filtering.
		/// </summary>
		public void Error( string stMessage )
		{
			m_msOrig.Error( stMessage );
		}

		public void Warning( string stMessage )
		{
			m_msOrig.Warning( stMessage );
		}

		public void Information( string stMessage )
		{
			m_msOrig.Information( stMessage );
		}

		public PromptResult Prompt( string stMessage, PromptChoice choice, PromptResult defaultResult )
		{
			return m_msOrig.Prompt( stMessage, choice, defaultResult );
		}

		public PromptResult Prompt( string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection )
		{
			return m_msOrig.Prompt( stMessage, items, choice, defaultResult, out selection );
		}
		#endregion
		/// <summary>
		/// Das originale Messageservice, an das nicht gefilteret wird.
		/// </summary>
		private readonly IMessageService m_msOrig;
		/// <summary>
		/// Die rauszufiltenrden Keys.
		/// </summary>
		private readonly Set<string> m_filteredKeys;
	}
}
