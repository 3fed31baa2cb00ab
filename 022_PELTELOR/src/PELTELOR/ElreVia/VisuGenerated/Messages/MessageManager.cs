/*
 * Sends errors and warnings found while generating a visualization to the message storage under
 * the visualization message category. A stack of templates names the visualization being
 * processed: Initialize and SetCurrentVisualization push one, RemoveCurrentVisualization pops it,
 * and AddError and AddWarning build each message from the top template. With Filter set, a message
 * equal to one already recorded is not stored again.
 */
using PELTELOR.ElreVia.Core.Components;
using System;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisuGenerated.Messages
{
	[TypeGuid("{C1B63568-C6DC-4256-8A7B-10553E13585D}")]
	public sealed class MessageManager : IVisuMessageManager
	{
		private bool _bFilter;
		private Stack<IntegratedVisuMessageTemplate> _messageTemplates = new Stack<IntegratedVisuMessageTemplate>();
		/// <summary>
		/// Records every message passed to AddMessage, filtered or not, so switching the filter on
		/// later also suppresses messages seen before.
		/// </summary>
		private Hashtable _messages = new Hashtable();

		public MessageManager()
		{
		}

		private void AddMessage(PELTELOR.ElreVia.Core.Messages.IMessage message)
		{
			PELTELOR.ElreVia.Core.Messages.IMessageCategory msgCategory = VisuGenerated.PluginAccess.ComponentManagerAccess.MessageCategory;
			if (_bFilter)
			{
				if (!_messages.ContainsKey(message))
				{
					PluginAccess.SystemInstancesAccess.MessageStorage.AddMessage(msgCategory, message);
				}
			}
			else
			{
				PluginAccess.SystemInstancesAccess.MessageStorage.AddMessage(msgCategory, message);
			}
			if (!_messages.ContainsKey(message))
			{
				_messages.Add(message, message);
			}
		}

		/// <summary>
		/// Initializes the visualization.
		/// </summary>
		/// <param name="iProjectHandle">The project handle of the visualization.</param>
		/// <param name="gdVisualObject">The GUID-object of the visualization.</param>
		public void Initialize(int iProjectHandle, Guid gdVisualObject)
		{
			_messageTemplates.Push(new IntegratedVisuMessageTemplate(iProjectHandle, gdVisualObject));
		}

		public void SetCurrentVisualization(IVisualisationIEC visualization)
		{
			if (visualization is IVisualisationIECCreateArgumentsAccess)
			{
				IVisualisationIECCreateArgumentsAccess _visualization = (IVisualisationIECCreateArgumentsAccess)visualization;
				IVisualisationFactoryCreateArguments cArgs = _visualization.CreateArguments;
				_messageTemplates.Push(new IntegratedVisuMessageTemplate(cArgs.VisuContainingProjectHandle, cArgs.VisualObject));
			}
			else
			{
				// This error is reported against the previous top template; with an empty stack
				// Peek throws InvalidOperationException.
				AddError("visualization is no IVisualisationIECCreateArgumentsAccess instance", 0L);
			}
		}

		public void RemoveCurrentVisualization()
		{
			// The count check makes an extra removal a no-op.
			if (0 < _messageTemplates.Count)
				_messageTemplates.Pop();
		}

		public void AddError(string stErrMsg, long lSourcePosition)
		{
			// Requires a pushed template, since Peek on an empty stack throws.
			IntegratedVisuMessage newMessage = IntegratedVisuMessage.CreateInstance(_messageTemplates.Peek(), lSourcePosition, stErrMsg, PELTELOR.ElreVia.Core.Messages.Severity.Error);
			AddMessage(newMessage);
		}

		public void AddWarning(string stMsg, long lSourcePosition)
		{
			IntegratedVisuMessage newMessage = IntegratedVisuMessage.CreateInstance(_messageTemplates.Peek(), lSourcePosition, stMsg, PELTELOR.ElreVia.Core.Messages.Severity.Warning);

			AddMessage(newMessage);
		}

		public bool Filter
		{
			set { _bFilter = value; }
		}
	}
}
