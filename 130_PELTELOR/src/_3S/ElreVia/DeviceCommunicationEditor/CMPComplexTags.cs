namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Summary description for ComplexTags.
	/// </summary>
	internal abstract class CMPComplexTags
	{
		//cmp tags
		public const System.UInt16 CT_DONGLE = 129;
		/// <summary>
		/// Shares 129 with CT_DONGLE, so the value alone does not tell the two apart.
		/// </summary>
		public const System.UInt16 CT_LICENSE = 129;
	}
}
