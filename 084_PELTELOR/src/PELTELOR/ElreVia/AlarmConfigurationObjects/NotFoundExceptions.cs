using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	/// <summary>The alarm class that an alarm names is in no alarm configuration.</summary>
	public sealed class AlarmClassNotFoundException : Exception
	{
		public AlarmClassNotFoundException(string stAlarmClassName)
			: base(string.Format(Strings.AlarmClassNotFound_Error, stAlarmClassName))
		{
			AlarmClassName = stAlarmClassName;
		}

		public string AlarmClassName { get; private set; }
	}

	/// <summary>The text list that an alarm group names is not in the project.</summary>
	public sealed class TextListNotFoundException : Exception
	{
		public TextListNotFoundException(string stTextListName)
			: base(string.Format(Strings.TextListNotFound_Error, stTextListName))
		{
			TextListName = stTextListName;
		}

		public string TextListName { get; private set; }
	}

	/// <summary>A call notifiable names a POU that is no function block.</summary>
	public sealed class InvalidPOUException : Exception
	{
		public InvalidPOUException(ISignature signature)
			: base(signature != null ? signature.Name : string.Empty)
		{
			Signature = signature;
		}

		public ISignature Signature { get; private set; }
	}
}
