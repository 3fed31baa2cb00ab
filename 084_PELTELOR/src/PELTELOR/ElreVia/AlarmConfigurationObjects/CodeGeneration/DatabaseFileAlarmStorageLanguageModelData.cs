using System;
using Core = PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	[Core.Objects.StorageVersion( "3.4.4.0" )]
	[TypeGuid( "{A4A9AA93-A983-4916-B80B-1C22588622EA}" )]
	internal sealed class DatabaseFileAlarmStorageLanguageModelData : Core.Objects.GenericObject2
	{
		/// <summary>
		/// This GUID is both the id of the function block and the pou-id of each of its three
		/// methods.
		/// </summary>
		internal Guid FbInstanceGuid
		{
			get { return _fbInstanceGuid; }
		}

		internal Guid MethodGetSubDirectoryGuid
		{
			get { return _methodGetSubDirectoryGuid; }
		}

		internal Guid MethodGetFileLimitGuid
		{
			get { return _methodGetFileLimitGuid; }
		}

		internal Guid MethodGetMaxRecordCountGuid
		{
			get { return _methodGetMaxRecordCountGuid; }
		}

		// FB instance guid
		[DefaultDuplication( DuplicationMethod.GenerateNewGuid )]
		[DefaultSerialization( "FbInstanceGuid" )]
		[Core.Objects.StorageVersion( "3.4.4.0" )]
		private Guid _fbInstanceGuid = Guid.NewGuid();

		// GetSubDirectory metod guid
		[Core.Objects.StorageVersion( "3.4.4.0")]
		[DefaultDuplication( DuplicationMethod.GenerateNewGuid )]
		[DefaultSerialization( "GetSubDirectoryGuid" )]
		private Guid _methodGetSubDirectoryGuid = Guid.NewGuid();

		// GetFileLimit metod guid
		[Core.Objects.StorageVersion( "3.4.4.0" )]
		[DefaultDuplication( DuplicationMethod.GenerateNewGuid )]
		[DefaultSerialization( "GetFileLimitGuid" )]
		private Guid _methodGetFileLimitGuid = Guid.NewGuid();

		// MaxRowCount metod guid
		[Core.Objects.StorageVersion( "3.4.4.0" )]
		[DefaultDuplication( DuplicationMethod.GenerateNewGuid )]
		[DefaultSerialization( "GetMaxRecordCountGuid" )]
		private Guid _methodGetMaxRecordCountGuid = Guid.NewGuid();
	}
}
