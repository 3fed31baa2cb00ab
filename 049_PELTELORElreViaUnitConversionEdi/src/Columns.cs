using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
	/// <summary> Class Columns <br></br>
    ///  contains all column values
	/// </summary>
	abstract class Columns
	{
        #region col/row settings

        /// <summary>
        /// Column indexes are zero-based and fixed. Inserting a column shifts every later index.
        /// </summary>
        public const int COLIDX_NAME = 0;	// main column NAME
		public const int COLIDX_TYPE = 1;	// sub column TYPE
		public const int COLIDX_SETTING = 2;	// control column Treestructure

		/// <summary>
		/// Columns up to 3 are unconditional. Condition value columns start at 4.
		/// </summary>
		public const int COLIDX_CONDITION_BASE = 3;		// last "unconditional" column
		public const int COLIDX_CONDITION_VALUE = 4;	// first column of condition value columns
		
        #endregion
    }
}
