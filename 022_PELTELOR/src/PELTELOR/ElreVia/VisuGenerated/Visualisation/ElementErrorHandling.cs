/*
 * Turns exception messages into numeric error codes that elements can carry as error state, and
 * turns codes back into display text. RegisterErrorMessage gets a 16-bit id from the nested
 * ErrorMessagesMapping and tags it through ElementErrorCodes. GetErrorMessage splits a code into
 * tag bits and low 16 bits and picks the text source: the monitoring-state table, the registered
 * messages, one fixed message for ResumeExpressionsFailed, or an unknown-error text. Registered
 * messages live only in this instance, so codes must be decoded by the object that issued them.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation
{
	/// <summary/>
	public class ElementErrorHandling : IElementErrorHandling
	{
		/// <summary/>
		public uint RegisterErrorMessage(string stMsg)
		{
			if (stMsg == null)
				throw new ArgumentNullException("stMsg");

			return ElementErrorCodes.GetErrorMsgErrorCode(_errorMsgsMappging.RegisterMessage(stMsg));
		}
		/// <summary/>
		public uint RegisterException(Exception ex)
		{
			if (ex == null)
				throw new ArgumentNullException("ex");

			// Only the message is kept, so two exceptions with equal messages share one code.
			return this.RegisterErrorMessage(ex.Message);
		}
		/// <summary/>
		public string  GetErrorMessage(long dwErrorCode)
		{
			ushort usError;
			// Both checks write the same low 16 bits into usError. The monitoring tag is tested
			// first, so a code with both tag bits set reads as a monitoring error. Example: the
			// first registered message gets id 1, code 0x02000001; bit 0x01000000 is clear and
			// 0x02000000 is set, so message 1 is returned. The 0x80000000 flag is ignored here.
			bool isOnlineError = ElementErrorCodes.IsOnlineError(dwErrorCode, out usError);
			bool isErrorMsgError = ElementErrorCodes.IsErrorMsgError(dwErrorCode, out usError);
			if (isOnlineError)
				return this.MapOnlineError(usError);
			else if (isErrorMsgError)
				return this._errorMsgsMappging.GetExceptionText(usError);
			else if (ElementErrorCodes.ResumeExpressionsFailed == dwErrorCode)
				return StringsVisuGenerated.AcivatingExpressionsFailed_ErrorMessage;
			return StringsVisuGenerated.Unknown_ErrorMessage;
		}
		private string MapOnlineError(ushort usError)
		{
			string result = StringsVisuGenerated.OnlineVarRef_StateUnknown;
			Dictionary<ushort, string> errorMappings = this.OnlineErrorMappings;
			// States missing from the table yield the unknown-state text.
			if (errorMappings.ContainsKey(usError))
				result = errorMappings[usError];
			return result;
		}
		private Dictionary<ushort, string> _onlineErrorMappings;
		private Dictionary<ushort,string> OnlineErrorMappings
		{
			get
			{
				// Built on first use and kept for the life of the instance; VarRefState.Good maps
				// to an empty string.
				if (null == this._onlineErrorMappings)
				{
					this._onlineErrorMappings = new Dictionary<ushort, string>();

					this._onlineErrorMappings.Add((ushort)VarRefState.OutOfRange, StringsVisuGenerated.OnlineVarRef_StateBad);
					this._onlineErrorMappings.Add((ushort)VarRefState.BufferSizeExceeded, StringsVisuGenerated.OnlineVarRef_BufferSizeExceeded);
					this._onlineErrorMappings.Add((ushort)VarRefState.ConsistencyError, StringsVisuGenerated.OnlineVarRef_ConsistencyError);
					this._onlineErrorMappings.Add((ushort)VarRefState.ContextError, StringsVisuGenerated.OnlineVarRef_StateTooComplex);
					this._onlineErrorMappings.Add((ushort)VarRefState.Good, string.Empty);
					this._onlineErrorMappings.Add((ushort)VarRefState.InvalidArrayIndex, StringsVisuGenerated.OnlineVarRef_StateInvalidIndex);
					this._onlineErrorMappings.Add((ushort)VarRefState.InvalidPointer, StringsVisuGenerated.OnlineVarRef_StateInvalidPointer);
					this._onlineErrorMappings.Add((ushort)VarRefState.InvalidVarRef, StringsVisuGenerated.OnlineVarRef_InvalidVarRef);
					this._onlineErrorMappings.Add((ushort)VarRefState.MonitoringSuspended, StringsVisuGenerated.OnlineVarRef_StateMonitoringSuspended);
					this._onlineErrorMappings.Add((ushort)VarRefState.NoBP, StringsVisuGenerated.OnlineVarRef_StateNoBP);
					this._onlineErrorMappings.Add((ushort)VarRefState.NotLoggedIn, StringsVisuGenerated.OnlineVarRef_StateNotLoggedIn);
					this._onlineErrorMappings.Add((ushort)VarRefState.NotMonitoredYet, StringsVisuGenerated.OnlineVarRef_StateNotMonitoredYet);
					this._onlineErrorMappings.Add((ushort)VarRefState.UnsupportedOperator, StringsVisuGenerated.OnlineVarRef_StateUnsupportedOperator);
					this._onlineErrorMappings.Add((ushort)VarRefState.Void, StringsVisuGenerated.OnlineVarRef_StateVoid);
				}
				
				return this._onlineErrorMappings;
			}
		}
		private ErrorMessagesMapping _errorMsgsMappging = new ErrorMessagesMapping();

		/// <summary>
		/// Keeps two dictionaries in step, id to message and message to id, so lookups work both
		/// ways.
		/// </summary>
		private class ErrorMessagesMapping
		{
			/// <summary/>
			private Dictionary<ushort, string> _dictError2ErrorMsg = new Dictionary<ushort, string>();
			/// <summary/>
			private Dictionary<string, ushort> _dictErrorMsg2Error = new Dictionary<string, ushort>();
			
			// max. number of entries, if limit is reached cache is cleared
			private const int MaxEntriesCount = 1000;
			// unique error index to create unique error numbers
			private ushort _usNextIndex;

			/// <summary/>
			public ushort RegisterMessage(string stMsg)
			{
				if (stMsg == null)
					throw new ArgumentNullException("stMsg");

				ushort usError;
				// A message already known returns its existing id, so repeats use no new ids.
				if (_dictErrorMsg2Error.ContainsKey(stMsg))
				{
					usError = _dictErrorMsg2Error[stMsg];
					return usError;
				}

				// The test is greater-than, so up to 1001 messages are held, and the next new
				// message clears both maps. The counter is not reset, so ids keep counting up, and
				// codes issued before the clear then decode to the unknown-exception text.
				if (_dictErrorMsg2Error.Count > MaxEntriesCount)
				{
					_dictErrorMsg2Error.Clear();
					_dictError2ErrorMsg.Clear();
				}
				// Pre-increment makes the first id 1.
				usError = ++_usNextIndex;
				_dictError2ErrorMsg.Add(usError, stMsg);
				_dictErrorMsg2Error.Add(stMsg, usError);
				return usError;
			}
			/// <summary/>
			public string GetExceptionText(ushort usErrorId)
			{
				string stText;
				if (_dictError2ErrorMsg.TryGetValue(usErrorId, out stText))
					return stText;

				return StringsVisuGenerated.UnknownException_ErrorMessage;
			}
		}
	}
}
