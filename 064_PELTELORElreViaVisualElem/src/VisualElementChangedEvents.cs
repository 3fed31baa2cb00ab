using System;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// The type nodes whose values changed; null when the whole element is to be read again.
	/// </summary>
	public class VisualElementChangedEventArgs : EventArgs
	{
		private ITypeNode[] _changedNodes;

		public VisualElementChangedEventArgs(ITypeNode[] changedNodes)
		{
			_changedNodes = changedNodes;
		}

		public ITypeNode[] ChangedNodes
		{
			get { return _changedNodes; }
		}
	}

	public delegate void VisualElementChangedHandler(object sender, VisualElementChangedEventArgs e);

	/// <summary>
	/// Which setting of an element's hotkey changed.
	/// </summary>
	public enum VisualElementHotkeyConfigurationChangedValue
	{
		CanonicalHotkeyName,
		Events,
		Shift,
		Ctrl,
		Alt
	}

	/// <summary>
	/// The changed setting of the hotkey with its new value and the id of the element.
	/// </summary>
	public class VisualElementHotkeyConfigurationChangedEventArgs : EventArgs
	{
		private VisualElementHotkeyConfigurationChangedValue _changedValue;
		private object _value;
		private int _iElementId;

		public VisualElementHotkeyConfigurationChangedEventArgs(VisualElementHotkeyConfigurationChangedValue changedValue, object value, int iElementId)
		{
			_changedValue = changedValue;
			_value = value;
			_iElementId = iElementId;
		}

		public VisualElementHotkeyConfigurationChangedValue ChangedValue
		{
			get { return _changedValue; }
		}

		public object Value
		{
			get { return _value; }
		}

		public int ElementId
		{
			get { return _iElementId; }
		}
	}

	public delegate void VisualElementHotkeyConfigurationChangedEventHandler(object sender, VisualElementHotkeyConfigurationChangedEventArgs e);

	/// <summary>
	/// The key events on which a hotkey raises its action.
	/// </summary>
	[Flags]
	public enum HotkeyRaiseEvents
	{
		None = 0,
		KeyDown = 1,
		KeyUp = 2
	}
}
