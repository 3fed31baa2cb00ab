namespace PELTELOR.ElreVia.UnitConversionObject
{
    /// <summary>
    /// Position values of condition entries
    /// </summary>
	internal abstract class Position
	{
		public const int _CondVar1 = 1;
		public const int _CondVar2 = 2;
		/// <summary>
		/// Shares the value 1 with _CondVar1, so the two cannot be told apart by value.
		/// </summary>
		public const int _CondLanguage = 1;
	}
}
