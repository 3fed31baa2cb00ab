using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// The project options that the online manager reads. SourceDownloadTiming says when the
	/// project source is downloaded with the application (the DOWNLOAD_SOURCE_* values of
	/// DownloadCommand); 0, the default, means never on its own.
	/// </summary>
	internal static class ProjectOptionsHelper
	{
		internal static int SourceDownloadTiming
		{
			get
			{
				IOptionKey key = OptionKey;
				if (key != null && key.HasValue(SOURCE_DOWNLOAD_TIMING, typeof(int)))
					return (int)key[SOURCE_DOWNLOAD_TIMING];
				return 0;
			}
		}

		private static IOptionKey OptionKey
		{
			get
			{
				IOptionKey root = SystemInstances.OptionStorage.GetRootKey(OptionRoot.Project);
				return root == null ? null : root.CreateSubKey(SUB_KEY);
			}
		}

		private static readonly string SOURCE_DOWNLOAD_TIMING = "SourceDownloadTiming";
		private static readonly string SUB_KEY = "{3E3236F8-9606-4f4d-83C9-7EF6C7FEB81E}";
	}
}
