namespace PELTELOR.ElreVia.Breakpoints
{
	/// <summary>
	/// The actions of the call stack view's context menu, kept in the menu commands' tags.
	/// </summary>
	internal enum MenuActionType
	{
		GoToSourceCode
	}
}
