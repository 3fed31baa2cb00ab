using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.Trace
{
	public class TraceTreeData
	{
		bool _bColor = false;							// flag if _color is set correctly or not
		Color _color = Color.Black;
		string _stText = string.Empty;
		bool _bVisible = true;							// flag if the value is visible at the drawing area

		public TraceTreeData(Color color, string stText, bool bVisible)
		{
			_bColor = true;
			_color = color;
			_stText = stText;
			_bVisible = bVisible;
		}

		/// <summary>
		/// Name-only data has no colour: ShowColor stays false, GetColor returns Black and Visible
		/// stays true.
		/// </summary>
		public TraceTreeData(string stText)
		{
			_stText = stText;
		}

		public bool ShowColor
		{
			get { return _bColor; }
		}

		public Color GetColor()
		{
			return _color;
		}

		public string Text
		{
			get { return this._stText; }
		}

		public bool Visible
		{
			get { return this._bVisible; }
			set { this._bVisible = value; }
		}
	}
}
