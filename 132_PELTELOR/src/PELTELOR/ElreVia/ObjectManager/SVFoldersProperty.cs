using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;


namespace PELTELOR.ElreVia.ObjectManager
{
	#region SVFoldersProperty

	/// <summary>
	/// Implements the object property that stores at least one structured view GUID.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{829a18f2-c514-4f6e-9634-1df173429203}")]
	public class SVFoldersProperty : GenericObject2, ISVFoldersProperty
	{
		#region ISVFoldersProperty

		/// <summary>
		/// Retrieves the structured view GUIDs.
		/// </summary>
		/// <value>The structured view GUIDs.</value>
		public Guid[] StructuredViews
		{
			get
			{
				Guid[] structuredViews = new Guid[_parentObjects.Count];
				int nCount = 0;
				foreach (DictionaryEntry entry in _parentObjects)
				{
					structuredViews[nCount++] = (Guid)entry.Key;
				}
				return structuredViews;
			}
		}

		/// <summary>
		/// Gets the parent object of a folder.
		/// </summary>
		/// <param name="structuredView">The structured view GUID.</param>
		/// <returns>The parent object GUID.</returns>
		public Guid GetParentObject(Guid structuredView)
		{
			if (_parentObjects.Contains(structuredView))
				return _parentObjects[structuredView];
			return Guid.Empty;
		}

		/// <summary>
		/// Sets the parent object of a folder.
		/// </summary>
		/// <param name="structuredView">The structured view GUID.</param>
		/// <param name="parentObject">The parent object GUID.</param>
		/// <returns>True if we have to remain in the structured view (i.e. there are other structured views
		/// that have folder settings for this object).</returns>
		public bool SetParentObject(Guid structuredView, Guid parentObject)
		{
			if (parentObject != Guid.Empty)
			{
				_parentObjects[structuredView] = parentObject;
			}
			else if (_parentObjects.Contains(structuredView))
			{
				_parentObjects.Remove(structuredView);
			}
			return _parentObjects.Count > 0;
		}

		#endregion


		/// <summary>
		/// The object guid of this object.
		/// </summary>
		public static Guid TypeGuid
		{
			get
			{
				return ((TypeGuidAttribute)typeof(SVFoldersProperty).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}


		[DefaultDuplication(DuplicationMethod.ReferenceCopy)]
		[DefaultSerialization(@"ParentObjects")]
		[StorageVersion("3.3.0.0")]
		private GuidToGuidDictionary _parentObjects = new GuidToGuidDictionary();
	}
	#endregion


	#region IndexComparerForObjectGuids

	internal class IndexComparerForObjectGuids : IComparer<Guid>
	{
		private ObjectManager _objectMgr;
		private int _nProjectHandle;
		private bool _bReverseOrder;


		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="objectMgr">The object manager to use for the objects.</param>
		/// <param name="nProjectHandle">The project handle.</param>
		/// <param name="bReverseOrder">Indicates whether to compare the objects in normal or reverse order.</param>
		internal IndexComparerForObjectGuids(ObjectManager objectMgr, int nProjectHandle, bool bReverseOrder)
		{
			_objectMgr = objectMgr;
			_nProjectHandle = nProjectHandle;
			_bReverseOrder = bReverseOrder;
		}

		#region IComparer<Guid> Members

		public int Compare(Guid x, Guid y)
		{
			IMetaObject objX = _objectMgr.GetObjectToRead(_nProjectHandle, x);
			IMetaObject objY = _objectMgr.GetObjectToRead(_nProjectHandle, y);
			int nCompareResult;
			if (objX.ParentObjectGuid == objY.ParentObjectGuid)
			{
				nCompareResult = objX.Index - objY.Index;
			}
			else
			{
				nCompareResult = 0;
			}
			if (_bReverseOrder)
			{
				nCompareResult = -nCompareResult;
			}
			return nCompareResult;
		}

		#endregion
	}

	#endregion


	#region ObjectStream

	/// <summary>
	/// Represents an stream restricted to contain only objects.
	/// <para>Prototype for this interface, the ObjectStream
	/// </para>
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{3DAAC5E4-660E-42e4-9CEA-3711B98BFB63}")]
	public class ObjectStream : GenericObject2, ISVObjectStream, IPSObjectStream
	{
		/// <summary>
		/// Retrieves the number of entries contained in this stream.
		/// </summary>
		/// <value>The number of entries.</value>
		public int EntryCount
		{
			get
			{
				return _entryList.Count;
			}
		}

		ISVObjectStreamEntry ISVObjectStream.GetEntry(int nIndex)
		{
			return _entryList[nIndex];
		}

		IPSObjectStreamEntry IPSObjectStream.GetEntry(int index)
		{
			return _entryList[index] as IPSObjectStreamEntry;
		}

		internal ObjectStreamEntry _GetEntry(int index)
		{
			return _entryList[index] as ObjectStreamEntry;
		}

		void ISVObjectStream.AddEntry(ISVObjectStreamEntry entry)
		{
			if (!(entry is ObjectStreamEntry))
			{
				throw new ArgumentException("You must provide an entry that has been created using CreateEntry.");
			}
			_entryList.Add(entry);
		}

		void IPSObjectStream.AddEntry(IPSObjectStreamEntry entry)
		{
			if (!(entry is ISVObjectStreamEntry))
			{
				throw new ArgumentException("You must provide an entry that has been created using CreateEntry.");
			}
			_entryList.Add((ISVObjectStreamEntry)entry);
		}

		internal void _AddEntry(ObjectStreamEntry entry)
		{
			if (entry == null)
			{
				throw new ArgumentException("You must provide an entry that has been created using CreateEntry.");
			}
			_entryList.Add(entry);
		}

		#region IObjectStream implementation

		/// <summary>
		/// Writes this object stream with an archive writer.
		/// </summary>
		/// <param name="stream">The stream to write to.</param>
		/// <param name="archiveWriterGuid">The GUID of the archive writer.</param>
		/// <param name="reporter">The archive reporter.</param>
		public void Write(System.IO.Stream stream, Guid archiveWriterGuid, IArchiveReporter reporter)
		{
			IArchiveWriter archiveWriter = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(archiveWriterGuid);
			Debug.Assert(!(archiveWriter == null));

			if (archiveWriter is IArchiveWriter2)
			{
				((IArchiveWriter2)archiveWriter).Initialize(stream, System.Text.Encoding.UTF8, true /*writeXmlHeader*/);
				if (_profile != null)
				{
					((IArchiveWriter2)archiveWriter).Save(this, _profile, reporter);
				}
				else
				{
					archiveWriter.Save(this);
				}
			}
			else
			{
				archiveWriter.Initialize(stream, System.Text.Encoding.UTF8);
				archiveWriter.Save(this);
			}
		}

		/// <summary>
		/// Determines whether the given archive reader can read this object stream.
		/// </summary>
		/// <param name="stream">The stream to read from.</param>
		/// <param name="archiveReaderGuid">The archive reader GUID.</param>
		/// <returns>True if possible.</returns>
		public static bool CanRead(System.IO.Stream stream, Guid archiveReaderGuid)
		{
			return true;
		}

		/// <summary>
		/// Read this object stream from a stream using the given archive reader.
		/// </summary>
		/// <param name="stream">The stream to read the data from.</param>
		/// <param name="archiveReaderGuid">The GUID of the archive reader.</param>
		public void Read(System.IO.Stream stream, Guid archiveReaderGuid)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(archiveReaderGuid);
			Debug.Assert(!(reader == null));
			reader.Initialize(stream);
			try
			{
				reader.Fill(this);
			}
			catch
			{
				throw new System.FormatException();
			}
		}
		#endregion

		[DefaultSerialization(@"Profile")]
		[StorageVersion("3.3.0.0")]
		private byte[] ProfileByteArray
		{
			get
			{
				byte[] byteArray;
				if (_profile != null)
				{
					using (Utilities.ChunkedMemoryStream ms = new Utilities.ChunkedMemoryStream())
					{
						System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
						formatter.Serialize(ms, _profile);
						byteArray = ms.ToArray();
					}
				}
				else
				{
					return null;
				}
				return byteArray;
			}
			set
			{
				if (value != null)
				{
					try
					{
						using (Utilities.ChunkedMemoryStream ms = new Utilities.ChunkedMemoryStream(value))
						{
							System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
							formatter.Binder = new ProfileBinder();
							_profile = formatter.Deserialize(ms) as Profile;
						}
					}
					catch 
					{
					}
				}
				else
				{
					_profile = null;
				}
			}
		}

		#region IPSObjectStream Members

		/// <summary>
		/// Gets the profile.
		/// </summary>
		/// <param name="profile">The profile.</param>
		/// <param name="stProfileName">Name of the profile.</param>
		public void GetProfile(out Profile profile, out string stProfileName)
		{
			profile = _profile;
			stProfileName = _stProfileName;
		}

		/// <summary>
		/// Sets the profile.
		/// </summary>
		/// <param name="profile">The profile.</param>
		/// <param name="stProfileName">Name of the profile.</param>
		public void SetProfile(Profile profile, string stProfileName)
		{
			_profile = profile;
			_stProfileName = stProfileName;
		}

		#endregion


		#region ISVObjectStream Members

		ISVObjectStreamEntry ISVObjectStream.CreateEntry(bool bIsRoot, IMetaObject metaObject, Guid parentSVNodeGuid, string[] path)
		{
			return new ObjectStreamEntry(bIsRoot, metaObject, parentSVNodeGuid, path);
		}

		#endregion

		#region IPSObjectStream Members

		IPSObjectStreamEntry IPSObjectStream.CreateEntry(bool isRoot, IMetaObject metaObject, Guid parentPSNodeGuid, string[] path)
		{
			return new ObjectStreamEntry(isRoot, metaObject, parentPSNodeGuid, path);
		}

		#endregion


		public ObjectStream()
		{
		}

		public ObjectStream(Profile profile, string stProfileName)
		{
			_profile = profile;
			_stProfileName = stProfileName;
		}

		private Profile _profile;
		[DefaultSerialization(@"ProfileName")]
		[StorageVersion("3.3.0.0")]
		private string _stProfileName;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization(@"EntryList")]
		[StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
		private LList<ISVObjectStreamEntry> _entryList = new LList<ISVObjectStreamEntry>();
	}

	#endregion

}
