/*
 * Event data wrapping one ILogCategory, which only this assembly can read through the internal
 * Category property.
 */
using System;
using PELTELOR.ElreVia.Logging;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	public class CategoryAddedEventArgs : EventArgs
	{
		private ILogCategory _category;

		internal CategoryAddedEventArgs(ILogCategory category)
		{
			_category = category;
		}

		internal ILogCategory Category
		{
			get
			{
				return _category;
			}
		}
	}
}
