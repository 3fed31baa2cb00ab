/*
 * Supplies the message category that groups export and import messages, and a text-level message
 * that reports one object being exported to a file. The category is reached through a lazily
 * created shared instance, which the import code also uses to clear and add its messages. The
 * progress message stores a project handle, an object GUID and a file name, and builds its
 * localized text only when Text is read.
 */
using System;
using System.Text;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectCommands
{
	[TypeGuid("{2AF7707F-6167-4a76-A40E-430967BE0F18}")]
	public class ExportImportMessageCategory : IMessageCategory
	{
		/// <summary>
		/// Created on the first read of Singleton and then returned on every later read.
		/// </summary>
		private static IMessageCategory s_singleton = null;

		public static IMessageCategory Singleton
		{
			get
			{
				if (s_singleton == null)
					s_singleton = new ExportImportMessageCategory();
				return s_singleton;
			}
		}

		#region IMessageCategory Members

		public System.Drawing.Icon Icon
		{
			get { return null; }
		}

		public string Text
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExportImportMessageCategory"); }
		}

		#endregion
	}

	public class ExportProgressMessage : IMessage
	{
		private int _nProjectHandle;
		private Guid _objectGuid;
		private string _stFileName;

		public ExportProgressMessage(int nProjectHandle, Guid objectGuid, string stFileName)
		{
			// A null file name is refused here, when the message is built, because Text formats
			// the file name into the message; the GUID and handle are not checked.
			if (stFileName == null)
				throw new ArgumentNullException("stFileName");
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_stFileName = stFileName;
		}

		#region IMessage Members

		public short Length
		{
			get { return 0; }
		}

		public long Position
		{
			get { return -1; }
		}

		public Severity Severity
		{
			get { return Severity.Text; }
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		public short PositionOffset
		{
			get { return 0; }
		}

		public string Text
		{
			get
			{
				// The text is rebuilt on each read. The resource format gets the object's full
				// name, looked up now, as {0} and the file name as {1}.
				string resourceFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExportProgressMessage");
				string ebFullName = SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid);
				return string.Format(resourceFormat, ebFullName, _stFileName);
			}
		}

		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		#endregion
	}}
