namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// What the MenuSelectionDialog selects; Menu also enables the popup and position choice.
	/// </summary>
	public enum CustomizationSelectionMode
	{
		Menu,
		TooltipImage
	}
}
