using System;

namespace PELTELOR.ElreVia.NavigatorControl
{
	/// <summary>
	/// TheEventArgs for an event that is fired when an object has been selected, or accepted (enter press).
	/// </summary>
	public class ObjectNodeEventArgs : EventArgs
	{
		private ObjectNode _objectNode;
		/// <summary>
		/// Initializes the event.
		/// </summary>
		/// <param name="objectNode">The object node that was affected.</param>
		public ObjectNodeEventArgs(ObjectNode objectNode)
		{
			// The node is stored unchecked and may be null.
			_objectNode = objectNode;
		}
		/// <summary>
		/// The object node that was affected.
		/// </summary>
		public ObjectNode ObjectNode
		{
			// It is read-only after construction.
			get { return _objectNode; }
		}
	}
}
