/*
 * Defines five IMessage types used to report import and export progress, skips and failures. Each
 * constructor rejects a null value for the argument its Text needs. Text is rebuilt on every read
 * from localized format strings in the engine's resource manager, and the format is chosen by
 * which optional data was supplied. All five report Length 0, Position -1 and PositionOffset 0.
 * Only ExportErrorMessage passes on a real object GUID and project handle; the others return
 * Guid.Empty and -1.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectCommands
{
	public class ImportProgressMessage : IMessage
	{
		string _stObjectName;
		string _stFileName;


		/// <summary>
		/// Chains with a null file name, so Text takes the format without a file path.
		/// </summary>
		public ImportProgressMessage(string stObjectName)
			: this(stObjectName, (string)null)
		{ }
		
		
		/// <summary>
		/// construct new import progress message
		/// </summary>
		/// <param name="stObjectName">object type specific name of the imported object</param>
		/// <param name="stFileName">file path imported object comes from or null if the path is unknown</param>
		public ImportProgressMessage(string stObjectName, string stFileName)
		{
			// The object name is required because both Text formats use it; the file name may stay
			// null.
			if (stObjectName == null) { throw new System.ArgumentNullException("stObjectName"); }

			_stObjectName = stObjectName;
			_stFileName = stFileName;
		}


		public short Length { get { return 0; } }
		public long Position { get { return -1; } }
		public Severity Severity { get { return Severity.Text; } }
		public System.Guid ObjectGuid { get { return System.Guid.Empty; } }
		public short PositionOffset { get { return 0; } }
		/// <summary>
		/// With a file name the format gets the object name as argument 0 and the path as argument
		/// 1. For example, ("Motor", null) uses "ImportProgressMessageNoFile" with "Motor" as its
		/// only argument.
		/// </summary>
		public string Text
		{
			get
			{
				if (_stFileName != null)
				{
					string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportProgressMessage");

					return string.Format(stFormat, _stObjectName, _stFileName);
				}
				else
				{
					string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportProgressMessageNoFile");

					return string.Format(stFormat, _stObjectName);
				}
			}
		}

		public int ProjectHandle { get { return -1; } }
	}


	public class ImportSkipMessage : IMessage
	{
		string _stObjectName;

		/// <summary>
		/// construct new import skip message
		/// </summary>
		/// <param name="stObjectName">object type specific name of the obejct that was skipped</param>
		public ImportSkipMessage(string stObjectName)
		{
			if (stObjectName == null) { throw new System.ArgumentNullException("stObjectName"); }

			_stObjectName = stObjectName;
		}

		public short Length { get { return 0; } }
		public long Position { get { return -1; } }
		/// <summary>
		/// Severity is Warning, unlike the Text-level progress message above.
		/// </summary>
		public Severity Severity { get { return Severity.Warning; } }
		public System.Guid ObjectGuid { get { return System.Guid.Empty; } }
		public short PositionOffset { get { return 0; } }
		public string Text
		{
			get
			{
				string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportSkipMessage");

				return string.Format(stFormat, _stObjectName);
			}
		}

		public int ProjectHandle { get { return -1; } }
	}


	public class ExportErrorMessage : IMessage
	{
		int _nProjectHandle;
		System.Guid _objectGuid;
		System.Exception _exception;
		string _stProfileName;

		/// <summary>
		/// construct new export error message
		/// </summary>
		public ExportErrorMessage(int nProjectHandle, System.Guid objectGuid, System.Exception exception, string stProfileName)
		{
			// The exception is required because two of the three Text branches read its Message.
			if (exception == null) { throw new System.ArgumentNullException("exception"); }

			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_exception = exception;
			_stProfileName = stProfileName;
		}


		public short Length { get { return 0; } }
		public long Position { get { return -1; } }
		public Severity Severity { get { return Severity.Error; } }
		/// <summary>
		/// Unlike the other message types, this one reports the GUID and project handle it was
		/// given.
		/// </summary>
		public System.Guid ObjectGuid { get { return _objectGuid; } }
		public short PositionOffset { get { return 0; } }
		public string Text
		{
			get
			{
				// Picks one of three texts. It uses the object's full name when the handle is
				// non-negative and the GUID is set, then the profile name, and last the bare
				// exception text. For example, handle -1 with profile "P" gives
				// "ExportErrorMessage2" filled with "P" alone, so the exception message does not
				// appear.
				if (_nProjectHandle >= 0 && _objectGuid != System.Guid.Empty)
				{
					string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExportErrorMessage");
					// The full name is looked up each time Text is read, not when the message is
					// built.
					string stObjectFullName = SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid);

					return string.Format(stFormat, stObjectFullName, _exception.Message);
				}
				else if (_stProfileName != null)
				{
					string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExportErrorMessage2");

					return string.Format(stFormat, _stProfileName);
				}
				else
				{
					return _exception.Message;
				}
			}
		}

		public int ProjectHandle { get { return _nProjectHandle; } }
	}


	public class ImportErrorMessage : IMessage
	{
		string _stFileName;
		System.Exception _exception;

		/// <summary>
		/// Passing a null file name makes Text use the "ImportErrorMessageNoFile" format.
		/// </summary>
		public ImportErrorMessage(System.Exception ex)
			: this(null, ex)
		{ }


		/// <summary>
		/// construct new import error message
		/// </summary>
		/// <param name="stFileName">file path from which importing failed</param>
		/// <param name="exception">exception containing the error information</param>
		public ImportErrorMessage(string stFileName, System.Exception exception)
		{
			if (exception == null) { throw new System.ArgumentNullException("exception"); }

			_stFileName = stFileName;
			_exception = exception;
		}


		public short Length { get { return 0; } }
		public long Position { get { return -1; } }
		public Severity Severity { get { return Severity.Error; } }
		public System.Guid ObjectGuid { get { return System.Guid.Empty; } }
		public short PositionOffset { get { return 0; } }
		public string Text
		{
			get
			{
				if (_stFileName != null)
				{
					string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportErrorMessage");

					return string.Format(stFormat, _stFileName, _exception.Message);
				}
				else
				{
					string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportErrorMessageNoFile");

					return string.Format(stFormat, _exception.Message);
				}
			}
		}

		public int ProjectHandle { get { return -1; } }
	}

	public class ExportExtensionMessage : IMessage
	{
		IMetaObjectStub _mos;

		/// <summary>
		/// construct new export extension message
		/// </summary>
		/// <param name="mos">object stub containing the exported extension</param>
		public ExportExtensionMessage(IMetaObjectStub mos)
		{
			// The stub is required because Text reads its project handle and GUID.
			if (mos == null) { throw new System.ArgumentNullException("mos"); }

			_mos = mos;
		}
		


		public short Length { get { return 0; } }
		public long Position { get { return -1; } }
		public Severity Severity { get { return Severity.Information; } }
		public System.Guid ObjectGuid { get { return System.Guid.Empty; } }
		public short PositionOffset { get { return 0; } }
		public string Text
		{
			get
			{
				string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExportExtensionMessage");
				// The name comes from the stub's own project handle and GUID. ObjectGuid and
				// ProjectHandle on this message still return Guid.Empty and -1.
				string stObjectFullName = SystemInstances.ObjectMgr.GetFullName(_mos.ProjectHandle, _mos.ObjectGuid);

				return string.Format(stFormat, stObjectFullName);
			}
		}

		public int ProjectHandle { get { return -1; } }
	}
}
