/*
 * Defines a message that holds a project handle, an object GUID, a text and a severity, plus the
 * category that groups such messages. The category's display text comes from string resources
 * keyed by the Strings type. Code in this assembly shares the category's one instance through
 * Singleton.
 */
using System;
using System.Text;



using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.Core.Messages;


namespace PELTELOR.ElreVia.ObjectManager
{
	public class ArchiveReporterMessage: IMessage
	{
		internal ArchiveReporterMessage(int nProjectHandle, Guid objectGuid, string stText, Severity severity)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_stText = stText;
			_severity = severity;
		}

		public int ProjectHandle
		{
			get{return _nProjectHandle;}
		}

		public Guid ObjectGuid
		{
			get{return _objectGuid;}
		}

		public long Position
		{
			// Fixed at -1, with offset and length fixed at 0, because the constructor takes no
			// position.
			get{return -1;}
		}

		public short PositionOffset
		{
			get{return 0;}
		}
		
		public short Length
		{
			get{return 0;}
		}
		
		public string Text
		{
			get{return _stText;}
		}
		
		public Severity Severity
		{
			get{return _severity;}
		}

		
		private int _nProjectHandle;
		private Guid _objectGuid;
		private string _stText;
		private Severity _severity;
	}

	[TypeGuid("{81A03426-D862-48bc-B069-61860C0CA737}")]
	public class ArchiveReporterMessageCategory: IMessageCategory
	{
		public string Text
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"ArchiveReporterMessageCategory");
			}
		}

		public System.Drawing.Icon Icon
		{
			// No icon is supplied for this category.
			get{return null;}
		}
	
		internal static readonly IMessageCategory Singleton = new ArchiveReporterMessageCategory();
	}

}
