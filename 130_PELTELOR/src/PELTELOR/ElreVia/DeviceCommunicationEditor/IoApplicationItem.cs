/*
 * Pairs an application Guid with a name that a combo box shows through ToString, so the Guid can
 * be read back from the chosen entry.
 */
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Helper class for IoApplicationComboBox
	/// </summary>
	internal class IoApplicationItem : IComparable
	{
		private Guid _guidApp;
		private string _stName;


		internal IoApplicationItem(Guid guidApp, string stName)
		{
			_stName = stName;
			_guidApp = guidApp;		
		}


		internal Guid ApplicationGuid
		{
			get
			{
				return _guidApp;
			}
		}


		public override string ToString()
		{
			return _stName;
		}


		public int CompareTo(object obj)
		{
			// Uses culture-sensitive name ordering, and obj must be an IoApplicationItem or the
			// cast throws.
			return _stName.CompareTo(((IoApplicationItem)obj)._stName);
		}


	} // class IoApplicationItem
}
