namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// The values of a permission cell of the access table: an explicit grant or deny, or a cleared
	/// state that resolves to granted or denied (as <see cref="ObjectAccessTreeTableModel"/> computes them).
	/// </summary>
	internal enum TernaryPermissionState
	{
		Granted,
		Denied,
		NotSpecifiedClearedGranted,
		NotSpecifiedClearedDenied,
	}
}
