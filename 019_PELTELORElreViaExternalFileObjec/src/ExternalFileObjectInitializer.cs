/*
 * Plain data holder for the path, reference mode and auto-update mode an external-file object is
 * created with; all three public fields are copied by reference when it is duplicated.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.External;

namespace PELTELOR.ElreVia.ExternalFileObject
{
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{444FFF25-09FB-45ec-B39C-B10C1854DBA2}")]
	public class ExternalFileObjectInitializer : GenericObject2
	{
		[DefaultDuplication(DuplicationMethod.Reference)]
		public string					Path;
		[DefaultDuplication(DuplicationMethod.Reference)]
		public ReferenceMode			ReferenceMode;
		[DefaultDuplication(DuplicationMethod.Reference)]
		public AutoUpdateMode			AutoUpdateMode;
	}
}
