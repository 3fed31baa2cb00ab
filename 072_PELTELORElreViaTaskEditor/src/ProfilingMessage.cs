using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// A message of the profiler, e.g. statements a coverage run didn't reach in a POU.
	/// </summary>
	public class ProfilingMessage : IMessage
	{
		private Severity _severity;
		private string _stText;
		private Guid _objectGuid;
		private long _lPosition;

		public ProfilingMessage(Severity severity, string stText, Guid objectGuid, long lPosition)
		{
			_severity = severity;
			_stText = stText;
			_objectGuid = objectGuid;
			_lPosition = lPosition;
		}

		public string Text
		{
			get { return _stText; }
		}

		public Severity Severity
		{
			get { return _severity; }
		}

		/// <summary>
		/// A message about a POU refers to the primary project, which the profiled application is in.
		/// </summary>
		public int ProjectHandle
		{
			get
			{
				IProject project = SystemInstances.Engine.Projects.PrimaryProject;
				return (_objectGuid == Guid.Empty || project == null) ? -1 : project.Handle;
			}
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		public long Position
		{
			get { return _objectGuid == Guid.Empty ? -1 : _lPosition; }
		}

		public short Length
		{
			get { return 0; }
		}
	}

	/// <summary>
	/// The message category of the profiler.
	/// </summary>
	[TypeGuid("{2349B73F-09A0-49EA-8A80-D4FBE42D5991}")]
	public class ProfilingMessageCategory : IMessageCategory
	{
		public string Text
		{
			get { return "Profiling"; }
		}
	}
}
