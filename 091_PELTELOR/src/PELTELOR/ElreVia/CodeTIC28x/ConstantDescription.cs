namespace PELTELOR.ElreVia.CodeTIC28x
{
	/// <summary>
	/// The constant a register was last loaded with: its value, whether it is relocated and
	/// against which data area.
	/// </summary>
	public class ConstantDescription
	{
		public uint _uiConstant;
		public bool _bRelocate;
		public int _iArea = -1;
	}
}
