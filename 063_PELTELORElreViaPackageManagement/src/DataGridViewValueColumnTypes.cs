namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// Kind of the value column of a TableControl: text cells, or buttons that pick a file.
	/// </summary>
	internal enum DataGridViewValueColumnTypes
	{
		TextBox,
		Button
	}
}
