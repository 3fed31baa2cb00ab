using System.Windows.Forms;


namespace PELTELOR.ElreVia.VisualElem.Trace.Common
{
	public class IntegerTextBox : TextBox
	{
		private bool _bAllowNegativeValues = false;

		public IntegerTextBox()
		{
			this.KeyDown +=new KeyEventHandler(OnKeyDown);
			this.KeyPress +=new KeyPressEventHandler(OnKeyPress);
		}

		public bool AllowNegativeValues
		{
			get { return _bAllowNegativeValues; }
			set { _bAllowNegativeValues = value; }
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// Editing and caret keys stay allowed so the text can still be corrected.
			bool bAllowed = Keys.Back == e.KeyCode ||
				            Keys.Left == e.KeyCode ||
				            Keys.Right == e.KeyCode ||
				            Keys.Home == e.KeyCode ||
				            Keys.End == e.KeyCode ||
				            Keys.Delete == e.KeyCode;

			if(!bAllowed)
				bAllowed = '0' <= e.KeyValue && e.KeyValue <= '9';							// KeyValue is also an ascii code

			// Numeric keypad digits: key codes 96 to 105 are NumPad0 to NumPad9.
			if(!bAllowed)
				bAllowed = 96 <= e.KeyValue && e.KeyValue <= 105;
			
			// The minus key is accepted only when negative values are enabled.
			if(!bAllowed && _bAllowNegativeValues)
				bAllowed = Keys.OemMinus == e.KeyCode || Keys.Subtract == e.KeyCode;		// key: '-'
			
			if(!bAllowed)
			{
				// SuppressKeyPress keeps the character out of the box, and setting Handled alone
				// would not stop the following KeyPress.
				e.SuppressKeyPress = true;
				e.Handled = true;
			}
		}

		private void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			// The key codes above let a shifted digit key through; the character it types (a
			// symbol on most layouts, a digit on some) decides.
			if(!char.IsControl(e.KeyChar) && !('0' <= e.KeyChar && e.KeyChar <= '9') && !(_bAllowNegativeValues && '-' == e.KeyChar))
				e.Handled = true;
		}
	}
}
