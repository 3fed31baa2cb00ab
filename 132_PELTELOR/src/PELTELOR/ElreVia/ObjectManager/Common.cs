/*
 * Holds helpers used when loading and saving projects, an object type whose members all give
 * neutral answers, and two archive reporters. CheckStreamForXml inspects the first bytes of a
 * stream to tell XML text from binary content. CreateArchiveReader builds one of two binary reader
 * components by GUID and binds it to a stream. LoadArchiveReporter only remembers that something
 * was reported. SaveArchiveReporter turns warnings, skipped data and cancellations into messages
 * in the shared message storage. It adds at most one warning-level message per object across all
 * reporters that share the same dictionary.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal abstract class Common
	{
		#region Helper Methods

		/// <summary>
		/// Reads up to 256 bytes, which advances the stream position, and decides by the first
		/// character that is not whitespace or a byte order mark: it is XML only if that character
		/// is '&lt;'. An empty stream yields no characters and returns false.
		/// </summary>
		public static bool CheckStreamForXml(Stream stream)
		{
			Debug.Assert(stream != null);

			bool bIsXml = false;
			int nBytesRead = stream.Read(s_smallBuffer, 0, s_smallBuffer.Length);
			char[] arChars = Encoding.UTF8.GetChars(s_smallBuffer, 0, nBytesRead);
			foreach (char c in arChars)
			{
				if (!Char.IsWhiteSpace(c) && c != 0xfeff)
				{
					bIsXml = (c == '<');
					break;
				}
			}
			// UTF-16 text decodes to replacement characters as UTF-8, so a second pass is made as
			// little-endian UTF-16. For the bytes FF FE 3C 00, the UTF-8 pass first meets a
			// replacement character and gives false. The UTF-16 pass then reads U+FEFF (skipped)
			// and '<', and gives true.
			if (!bIsXml)
			{
				// check for 2-byte mode
				arChars = Encoding.Unicode.GetChars(s_smallBuffer, 0, nBytesRead);
				foreach (char c in arChars)
				{
					if (!Char.IsWhiteSpace(c) && c != 0xfffe && c != 0xfeff)
					{
						bIsXml = (c == '<');
						break;
					}
				}
			}
			return bIsXml;
		}

		/// <summary>
		/// The new-binary reader component is created only to act as a factory for the shared data
		/// storage, which needs IArchiveReader2.
		/// </summary>
		public static ISharedDataStorage CreateSharedDataStorage()
		{
			IArchiveReader2 reader = (IArchiveReader2)ComponentManager.Singleton.CreateInstance(GUID_NEWBINARYARCHIVEREADER);
			return reader.CreateSharedDataStorage();
		}

		/// <summary>
		/// bNewBinary selects between the new and the older binary reader component. The XML reader
		/// GUID is not used here. ThrowIfTypeIsMissing is assigned before Initialize receives the
		/// stream.
		/// </summary>
		public static IArchiveReader CreateArchiveReader(Stream stream, bool bNewBinary, bool bThrowIfTypeIsMissing)
		{
			IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(
				bNewBinary ? GUID_NEWBINARYARCHIVEREADER : GUID_BINARYARCHIVEREADER
			);
			Debug.Assert(reader != null);
			reader.ThrowIfTypeIsMissing = bThrowIfTypeIsMissing;
			reader.Initialize(stream);
			return reader;
		}

		#endregion

		#region Attributes

		/// <summary>
		/// A single static buffer, reused by every call to CheckStreamForXml; its length caps how
		/// many bytes are inspected.
		/// </summary>
		private static readonly byte[] s_smallBuffer = new byte[256];

		#endregion

		#region Known GUIDs

		public static readonly Guid GUID_NEWBINARYARCHIVEREADER = new Guid("{786C81E3-E4AF-43b8-A8E3-C458229C1E85}");
		public static readonly Guid GUID_BINARYARCHIVEREADER = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");
		public static readonly Guid GUID_XMLARCHIVEREADER = new Guid("{0062BBB3-1CC2-4e64-B515-CAB76C9F7EBB}");

		public static readonly Guid GUID_NEWBINARYARCHIVEWRITER = new Guid("{0AC4FA61-B0F0-45ad-AC61-149FAA314427}");
		public static readonly Guid GUID_BINARYARCHIVEWRITER = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");
		public static readonly Guid GUID_XMLARCHIVEWRITER = new Guid("{FAF50513-65D5-400a-9C60-0F93D2FE68A2}");

		#endregion
	}

	/// <summary>
	/// Unknown Object
	/// </summary>
	[StorageVersionAttribute("3.3.0.0")]
	[TypeGuidAttribute("{5B880F90-ED88-492b-9DEC-5E72801AA77C}")]
	public class UnknownObject
		: GenericObject2
		, IUnknownObject
	{
		private IMetaObject _metaObject;
		
		[DefaultDuplicationAttribute(DuplicationMethod.NeverDuplicate)]
		private Exception _exception; 

		/// <summary>
		/// Every IUnknownObject member below gives a neutral answer: no relationship errors, no
		/// rename, no accepted parent or child, empty strings, an empty namespace and null arrays.
		/// </summary>
		public UnknownObject()
		{
		}

		/// <summary>
		/// Keeps the exception passed in; no member shown here reads it back.
		/// </summary>
		public UnknownObject(Exception ex)
		{
			_exception = ex;
		}

		#region IUnknownObject Member

		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			return 0;
		}

		public bool CanRename
		{
			get
			{
				return false;
			}
		}

		public bool AcceptsChildObject(Type childObjectType)
		{
			return false;
		}

		public Guid Namespace
		{
			get { return Guid.Empty; }
		}

		public void HandleRenamed()
		{
		}

		public string GetPositionText(long nPosition)
		{
			return string.Empty;
		}

		/// <summary>
		/// The only member with real state: the link to the owning meta object, which
		/// MetaObject.SetObject sets and clears.
		/// </summary>
		public IMetaObject MetaObject
		{
			get { return _metaObject; }
			set { _metaObject = value; }
		}

		public bool CheckName(string stName)
		{
			return false;
		}
 
		public IEmbeddedObject[] EmbeddedObjects
		{
			get { return null; }
		}

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get {return null;}
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			return string.Empty;
		}

		public bool AcceptsParentObject(IObject parentObject)
		{
			return false;
		}

		#endregion
	}

	/// <summary>
	/// Reporter for project loading
	/// </summary>
	internal class LoadArchiveReporter : IArchiveReporter2
	{
		/// <summary>
		/// Set by all three callbacks and never cleared, so one skipped value, warning or
		/// cancellation in a load makes ReportUnknownDataWarning true for the rest of this
		/// reporter's life. Message texts are discarded.
		/// </summary>
		private bool _bReportUnknownDataWarning;

		public void ReportDataSkipped(Type type, string stSerializableValueName)
		{
			_bReportUnknownDataWarning = true;
		}

		public void Warn(string stMessage)
		{
			_bReportUnknownDataWarning = true;
		}

		public void Cancel(string stMessage)
		{
			_bReportUnknownDataWarning = true;
		}

		internal bool ReportUnknownDataWarning
		{
			get
			{
				return _bReportUnknownDataWarning;
			}
		}
	}

	/// <summary>
	/// Reporter for project saving
	/// </summary>
	internal class SaveArchiveReporter : IArchiveReporter2
	{
		/// <summary>
		/// Used as a set of object GUIDs (values are always null). It is supplied by the caller so
		/// that several reporters can share it and avoid repeating a warning for the same object.
		/// </summary>
		private LDictionary<Guid, object> _lossOfDataAlreadyReported;
		
		private int	_nCurrentProjectHandle;
		private Guid _currentObjectGuid;
		private bool _bCancellationRequested;
		private bool _bWarning;

		/// <summary>
		/// SetCurrentObject must be called before each object is written, because every message is
		/// tagged with the current project handle and object GUID.
		/// </summary>
		internal SaveArchiveReporter(LDictionary<Guid, object> lossOfDataAlreadyReported)
		{
			if (lossOfDataAlreadyReported == null)
			{
				throw new ArgumentNullException("lossOfDataAlreadyReported");
			}
			_lossOfDataAlreadyReported = lossOfDataAlreadyReported;
		}

		#region IArchiveReporter Members

		/// <summary>
		/// Two Warn calls for the same object add one message; the second only sets the warning
		/// flag again.
		/// </summary>
		public void Warn(string stMessage)
		{
			// check if we already reported that we lost data for this object
			if (!_lossOfDataAlreadyReported.ContainsKey(_currentObjectGuid))
			{
				ArchiveReporterMessage msg = new ArchiveReporterMessage(_nCurrentProjectHandle, _currentObjectGuid,
					stMessage, Severity.Warning);
				SystemInstances.MessageStorage.AddMessage(ArchiveReporterMessageCategory.Singleton, msg);
				_lossOfDataAlreadyReported[_currentObjectGuid] = null;
			}
			_bWarning = true;
		}

		/// <summary>
		/// Unlike warnings, each call adds an error message, even if the object was already
		/// reported.
		/// </summary>
		public void Cancel(string stMessage)
		{
			ArchiveReporterMessage msg = new ArchiveReporterMessage(_nCurrentProjectHandle, _currentObjectGuid,
				stMessage, Severity.Error);
			SystemInstances.MessageStorage.AddMessage(ArchiveReporterMessageCategory.Singleton, msg);

			_bCancellationRequested = true;
		}

		#endregion

		#region Additional Methods/Properties

		internal void SetCurrentObject(int nProjectHandle, Guid objectGuid)
		{
			_nCurrentProjectHandle = nProjectHandle;
			_currentObjectGuid = objectGuid;
		}

		internal bool CancellationRequested
		{
			get { return _bCancellationRequested; }
		}

		internal void ResetCancellationRequested()
		{
			_bCancellationRequested = false;
		}

		internal bool Warning
		{
			get { return _bWarning; }
		}

		/// <summary>
		/// Clears only the flag, not the reported-object set, so objects already reported stay
		/// suppressed. Passing true removes every message in the archive reporter category, not
		/// just this reporter's.
		/// </summary>
		internal void ResetWarning(bool bRemoveArchiveReporterMessages)
		{
			_bWarning = false;
			if (bRemoveArchiveReporterMessages)
			{
				SystemInstances.MessageStorage.ClearMessages(ArchiveReporterMessageCategory.Singleton);
			}
		}

		#endregion

		#region IArchiveReporter2 Members

		/// <summary>
		/// The text comes from the OEM customization entry when the engine is an IEngine3 that
		/// defines one, and from the resource strings otherwise. If the text is null, no message is
		/// added, but the object is still marked as reported and the warning flag is set.
		/// </summary>
		public void ReportDataSkipped(Type type, string stSerializableValueName)
		{
			// check if we already reported that we lost data for this object
			if (!_lossOfDataAlreadyReported.ContainsKey(_currentObjectGuid))
			{
				string stMessage;
				if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("ObjectManager", "DataHasBeenSkippedMessage"))
				{
					stMessage = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetStringValue("ObjectManager", "DataHasBeenSkippedMessage");
				}
				else
				{
					stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DataHasBeenSkipped");
				}

				if (stMessage != null)
				{
					ArchiveReporterMessage msg = new ArchiveReporterMessage(_nCurrentProjectHandle, _currentObjectGuid,
						stMessage, Severity.Warning);
					SystemInstances.MessageStorage.AddMessage(ArchiveReporterMessageCategory.Singleton, msg);
				}
				_lossOfDataAlreadyReported[_currentObjectGuid] = null;
			}
			_bWarning = true;
		}

		#endregion
	}
}
