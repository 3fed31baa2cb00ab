/*
 * Cancelable event arguments that carry one string, set in the constructor and exposed read-only
 * as PendingText.
 */
using System.ComponentModel;


namespace PELTELOR.ElreVia.SFCEditor
{
	public class AfterEditCancelEventArgs : CancelEventArgs
	{
		public AfterEditCancelEventArgs(string stPendingText)
		{
			_stPendingText = stPendingText;
		}

		string _stPendingText;

		public string PendingText
		{
			get { return _stPendingText; }
		}
	}
}
