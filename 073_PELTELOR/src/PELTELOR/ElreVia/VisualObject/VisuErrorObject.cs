using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject
{
	[TypeGuid("{7DE9DA56-BB67-40b8-AD87-343CC529604C}")]
	[StorageVersion("3.4.0.0")]
	public class VisualError : GenericObject2, IVisualError
	{
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("ErrorSeverity")]
		[StorageVersion("3.4.0.0")]
		public VisualErrorSeverity _severity;

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("ErrorMessage")]
		[StorageVersion("3.4.0.0")]
		public string _stError;

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("SourcePosition")]
		[StorageVersion("3.4.0.0")]
		private long _position;

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("MessageGuidPragma")]
		[StorageVersion("3.4.0.0")]
		private string _stMessageGuidPragma = String.Empty;

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("ProjectHandle")]
		[StorageVersion("3.4.0.0")]
		private int _nProjectHandle;

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("ObjectGuid")]
		[StorageVersion("3.4.0.0")]
		private Guid _gdObject;

		#region constructors
		public VisualError()
		{
		}

		public VisualError(VisualErrorSeverity severity, string stError, long position, string stMessageGuidPragma, int nProjectHandle, Guid gdObject)
		{
			_severity = severity;
			_stError = stError;
			_position = position;
			_stMessageGuidPragma = stMessageGuidPragma;
			_nProjectHandle = nProjectHandle;
			_gdObject = gdObject;
		}
		#endregion

		/// <summary>
		/// Get the error message.
		/// </summary>
		/// <param name="targetType">the visu target type</param>
		/// <returns>the complete error message</returns>
		public string GetErrorString(VisualTargetType targetType)
		{
			//convert severity automatic severities into a real severity
			VisualErrorSeverity severity = VisualErrorSeverity.ERROR;
			// AUTOMATIC is resolved by target: TERMINAL gives WARNING, every other target gives
			// ERROR. Any other stored severity is used as it is.
			if (_severity == VisualErrorSeverity.AUTOMATIC)
			{
				// for backward-compatibility we have to produce an error for desktop
				// visu and a warning for terminal visu (8.0 and 8.3) if nothing else
				// is specified
				if (targetType == VisualTargetType.TERMINAL)
					severity = VisualErrorSeverity.WARNING;
				else
					severity = VisualErrorSeverity.ERROR;
			}
			else
			{
				severity = _severity;
			}

			// position pragma
			VisualSourcePosition pos = new VisualSourcePosition(_position);

			// error message pragma
			string stMessage = String.Format("{{error '{0}' show_compile}}", _stError);
			if (severity == VisualErrorSeverity.WARNING)
			{
				stMessage = String.Format("{{warning '{0}' show_compile}}", _stError);
			}

			return String.Format("{0}{1}\n{2}", _stMessageGuidPragma, pos.PositionPragma, stMessage);
		}

		internal VisualMessage GetVisualMessage(VisualTargetType targetType)
		{
			return new VisualMessage(_gdObject, _nProjectHandle, _stError, Severity.Warning, (short)0, _position);
		}
	}

	/// <summary>
	/// Class to serialize/deserialize a list of VisualObjectErrors. The list itself does not containy any information, 
	/// the error information is contained in the list of visual error objects.
	/// </summary>
	[TypeGuid("{0056FA0A-D327-435b-AA85-D1D2E6274590}")]
	[StorageVersion("3.4.0.0")]
	public class VisualErrorList : GenericObject2
	{
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("ErrorList")]
		[StorageVersion("3.4.0.0")]
		private System.Collections.Generic.List<VisualError> _errorList;

		public VisualErrorList()
		{
			// The list exists from construction, so Add, Clear and Count work on a fresh instance.
			_errorList = new System.Collections.Generic.List<VisualError>();
		}

		public override GenericCollectionSerializationMode? GetGenericCollectionSerializationMode(string valueName, IArchiveVersionInfo info, bool forceLegacy, IArchiveReporter reporter)
		{
			if (IsCompatibilitySerializationMember(valueName))
			{
				if (forceLegacy || IsCompatibilitySerializationVersion(info))
				{
					return GenericCollectionSerializationMode.Legacy;
				}
			}
			return base.GetGenericCollectionSerializationMode(valueName, info, forceLegacy, reporter);
		}

		private bool IsCompatibilitySerializationMember(string valueName)
		{
			return valueName == "ErrorList";
		}

		private bool IsCompatibilitySerializationVersion(IArchiveVersionInfo info)
		{
			return info != null && (Version)(info.GetTargetVersion(this)) < new Version(3, 5, 1, 0);
		}

		public void Add(IVisualError error)
		{
			// The cast requires the concrete VisualError type; another IVisualError implementation
			// throws InvalidCastException.
			_errorList.Add((VisualError)error);
		}

		public void Clear()
		{
			_errorList.Clear();
		}

		public int Count
		{
			get
			{
				return _errorList.Count;
			}
		}

		internal System.Collections.Generic.IEnumerable<VisualError> Errors
		{
			get
			{
				// Returns the live list, so later Add or Clear calls show up to anyone enumerating
				// it.
				return _errorList;
			}
		}
	}
}
