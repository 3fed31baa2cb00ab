/*
 * Event data carrying one AbstractCategory for AbstractLoggerModel's ComponentInfoAdded and
 * ComponentInfoChanged events.
 */
using System;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	public class ComponentEventArgs : EventArgs 
	{
		private AbstractCategory	_cmpInfo;

		public ComponentEventArgs(AbstractCategory cmpInfo)
		{
			_cmpInfo			= cmpInfo;
		}

		public AbstractCategory ComponentInfo
		{
			get
			{
				return _cmpInfo;
			}
		}
	}
}
