using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.RuntimeStorage
{
	/// <summary>How the file of a runtime storage is limited.</summary>
	public enum FileLimit
	{
		None = 0,
		Count = 1,
		StorageSize = 2,
		Records = Count,
		RecordCount = Count,
		CountRecords = Count,
		RecordCountSqlStorage = Count,
		File = StorageSize,
		RecordCountSqlStorage2 = StorageSize,
	}

	/// <summary>The unit of a storage size limit.</summary>
	[TypeGuid("{39FC26BA-64A4-43D2-A6E7-3562488FE779}")]
	[StorageVersion("3.4.3.0")]
	public enum StorageSizeUnit
	{
		kByte = 0,
		Kibibyte = kByte,
	}
}
