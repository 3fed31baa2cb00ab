using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TextList
{
	#region TextListObjectChangeNotifier Implementation

	/// <summary>
	/// Implementation des ITextListObjectChangeNotifier-Interfaces.
	/// </summary>
	[TypeGuid("{8A165778-AAFA-4795-BBC5-E1A9C3F20059}")]
	[SystemInterface("PELTELOR.ElreVia.TextList.ITextListObjectChangeNotifier")]
	public sealed class TextListObjectChangeNotifier : ITextListObjectChangeNotifier
	{
		#region Fields

		#region _ehTextListRowChanged
		/// <summary>
		/// Implementation des TextListRowChangedEventHandler-Ereignisses.
		/// </summary>
		private WeakMulticastDelegate _ehTextListRowChanged;
		#endregion

		#endregion
		#region Events

		#region TextListRowChanged
		/// <summary>
		/// Ruft den TextListRowChangedEventHandler-Ereignis ab oder legt diesen fest.
		/// </summary>
		public event TextListRowEventHandler TextListRowChanged
		{
			// Add and remove replace the field with the returned instance rather than changing it
			// in place. A null field means there are no subscribers.
			add { _ehTextListRowChanged = WeakMulticastDelegate.CombineUnique(_ehTextListRowChanged, value); }
			remove { _ehTextListRowChanged = WeakMulticastDelegate.Remove(_ehTextListRowChanged, value); }					
		}
		#endregion		
		#endregion
		#region Public Methods

		#region RaiseTextListRowChanged
		/// <summary>
		/// Löst das TextListRowChangedEventHandler-Ereignis aus.
		/// </summary>
		/// <param name="sender">Der Absender des Ereignisses.</param>
		/// <param name="e">Die Ereignisdaten.</param>
		public void RaiseTextListRowChanged(object sender, TextListRowChangedEventArgs e)
		{
			// Arguments are passed positionally as sender, e, matching the TextListRowEventHandler
			// signature.
			if (_ehTextListRowChanged != null)
				_ehTextListRowChanged.Invoke(new object[] { sender, e });
		}
		#endregion

		#endregion
	}
	#endregion
}
