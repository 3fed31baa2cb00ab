using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
	/// <summary> Class Position <br></br>
    ///  contains all positions
	/// </summary>
	abstract class Position
	{

        #region col/row settings

		/// <summary>
		/// _CondLanguage shares the value 1 with _CondVar1, so these positions are not unique.
		/// </summary>
		public const int _CondVar1 = 1;
		public const int _CondVar2 = 2;
		
        public const int _CondLanguage = 1;
		
        #endregion
    }
}
