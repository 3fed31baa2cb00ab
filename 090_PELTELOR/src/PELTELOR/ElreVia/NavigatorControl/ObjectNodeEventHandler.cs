namespace PELTELOR.ElreVia.NavigatorControl
{
	/// <summary>
	/// Event handler delegate definition for ObjectNodeEventArgs
	/// </summary>
	public delegate void ObjectNodeEventHandler(object sender, ObjectNodeEventArgs e);
}
