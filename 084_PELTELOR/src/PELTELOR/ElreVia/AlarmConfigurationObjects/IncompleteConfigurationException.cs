using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	/// <summary>
	/// Thrown by an observation type or notifiable whose configuration lacks a value that its code needs; the
	/// editor position names the missing value (None: the observation as a whole).
	/// </summary>
	public sealed class IncompleteConfigurationException : Exception
	{
		private readonly object _source;
		private readonly EditorPosition _editorPosition;

		public IncompleteConfigurationException(object source)
			: this(source, EditorPosition.None)
		{
		}

		public IncompleteConfigurationException(object source, EditorPosition editorPosition)
			: base(Strings.IncompleteAlarmConfiguration_Error)
		{
			_source = source;
			_editorPosition = editorPosition;
		}

		public EditorPosition EditorPosition
		{
			get { return _editorPosition; }
		}
	}
}
