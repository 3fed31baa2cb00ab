using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
	/// <summary>
	/// Acts as base class for alarm state nodes occuring in the table models of the alarm class object editor.
	/// </summary>
	internal abstract class AlarmObjectTreeTableNode
	{
		/// <summary>
		/// Every derived node is a flat leaf row: it reports no children and no parent, GetChild
		/// yields null for any index, and SwapChildren does nothing.
		/// </summary>
		public bool HasChildren
		{
			get
			{
				return false;
			} // get
		} // HasChildren
		
		public int ChildCount
		{
			get
			{
				return 0;
			} // get
		} // ChildCount

		public ITreeTableNode GetChild(int nIndex)
		{
			return null;
		} // GetChild
	
		public ITreeTableNode Parent
		{
			get
			{
				return null;
			}
		} // Parent
		
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// Intentionally left blank
		} // SwapChildren
	} // AlarmObjectTreeTableNode
}
