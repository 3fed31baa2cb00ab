namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;

	/// <summary>
	/// The string constants which are used as keys in <see cref="IRequiredExternalMethods"/>.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.AssemblyAccessConstants)]
	[ReleasedClass]
	public static class AssemblyAccessConstants
	{
        /// <summary>
        /// Each value equals its constant name. The values are the lookup keys, so changing one
        /// changes what every caller finds.
        /// </summary>
        public const string VisuSettingsMgr = "VisuSettingsMgr";
        public const string RequiredExternalMethods = "RequiredExternalMethods";
        public const string OnlineManager = "OnlineManager";
        public const string VisuStyles = "VisuStyles";
	}
}
