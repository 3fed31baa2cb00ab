using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.NavigatorControl
{
	/// <summary>
	/// Drag and drop data object used by the NavigatorControl
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{52B8E466-AE11-4231-8252-B63958C1337C}")]
	public class DragData : GenericObject2, INavigatorDragData
	{
		/// <summary>
		/// The fields are exposed only through the serialized properties below.
		/// </summary>
		private int _sourceProcessHandle;
		private int _sourceProjectHandle;
		private Guid _sourceStructuredViewGuid;
		/// <summary>
		/// The GUIDs identify the dragged objects; ObjectData carries their serialized contents.
		/// </summary>
		private Guid[] _objectGuids;
		
		/// <summary>
		/// Handle of the process where the objects come from.
		/// </summary>
		[DefaultSerialization("SourceProcessHandle")]
		[StorageVersion("3.3.0.0")]
		public int SourceProcessHandle
		{
			get { return _sourceProcessHandle; }
			set { _sourceProcessHandle = value; }
		}		

		/// <summary>
		/// Handle of the project where the objects come from.
		/// </summary>
		[DefaultSerialization("SourceProjectHandle")]
		[StorageVersion("3.3.0.0")]
		public int SourceProjectHandle
		{
			get { return _sourceProjectHandle; }
			set { _sourceProjectHandle = value; }
		}

		/// <summary>
		/// The GUID of the StructuredView used in the origin.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("SourceStructuredViewGuid")]
		public Guid SourceStructuredViewGuid
		{
			get { return _sourceStructuredViewGuid; }
			set { _sourceStructuredViewGuid = value; }
		}
		
		/// <summary>
		/// The GUIDs of the dragged objects.
		/// </summary>
		[DefaultSerialization("ObjectGuids")]
		[StorageVersion("3.3.0.0")]
		public Guid[] ObjectGuids
		{
			get { return _objectGuids; }
			set { _objectGuids = value; }
		}
				
		/// <summary>
		/// Default constructor for fresh instances.
		/// </summary>
		public DragData()
		{
		}

		/// <summary>
		/// The object data dragged.
		/// </summary>
		[DefaultSerialization("ObjectData")]
		[StorageVersion("3.3.0.0")]
		public byte[] ObjectData;
	}
}
