using System;
using System.Drawing;
using System.Globalization;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.IECTextEditor
{
	/// <summary>
	/// The box after a monitored expression of the text: its value (and the prepared value, in
	/// angle brackets), in the monitoring colours, or in the flow-control colours where flow control
	/// is on. Strings longer than the option's length and reals with more digits than its precision
	/// are shown shortened.
	/// </summary>
	public class WatchBox : IInlineTextBox
	{
		private readonly int _nLine;
		private readonly IVarRef _varRef;
		private readonly IOnlineVarRef _onlineVarRef;
		private readonly DisplayMode _displayMode;
		private readonly bool _bFlowEnabled;
		private bool _bReleased;

		public WatchBox(int nLine, IVarRef varRef, IOnlineVarRef onlineVarRef, DisplayMode displayMode, bool bFlowEnabled)
		{
			_nLine = nLine;
			_varRef = varRef;
			_onlineVarRef = onlineVarRef;
			_displayMode = displayMode;
			_bFlowEnabled = bFlowEnabled;
		}

		/// <summary>The line of the expression.</summary>
		public int Line
		{
			get { return _nLine; }
		}

		public IVarRef VarRef
		{
			get { return _varRef; }
		}

		public IOnlineVarRef OnlineVarRef
		{
			get { return _onlineVarRef; }
		}

		public void Release()
		{
			_bReleased = true;
		}

		public bool IsReleased()
		{
			return _bReleased;
		}

		/// <summary>The value in full ("???" while there is none), with the prepared value.</summary>
		public string GetValueString()
		{
			string stValue = FormatValue(_onlineVarRef == null || _onlineVarRef.State != VarRefState.Ok ? null : _onlineVarRef.Value, false);
			object prepared = _onlineVarRef == null ? null : _onlineVarRef.PreparedValue;
			return prepared == null ? stValue : stValue + " <" + FormatValue(prepared, false) + ">";
		}

		/// <summary>Whether the box shows less than GetValueString.</summary>
		public bool IsShortened()
		{
			return GetText() != GetValueString();
		}

		private string GetText()
		{
			string stValue = FormatValue(_onlineVarRef == null || _onlineVarRef.State != VarRefState.Ok ? null : _onlineVarRef.Value, true);
			object prepared = _onlineVarRef == null ? null : _onlineVarRef.PreparedValue;
			return prepared == null ? stValue : stValue + " <" + FormatValue(prepared, true) + ">";
		}

		internal string FormatValue(object value, bool bShorten)
		{
			if (value == null || _onlineVarRef.State == VarRefState.Error || _onlineVarRef.State == VarRefState.Invalid)
				return "???";
			string stValue;
			if (value is float || value is double)
			{
				double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				stValue = d.ToString(bShorten ? "G" + OptionsHelper.MonitoringFloatPrecision : "R", CultureInfo.InvariantCulture);
			}
			else if (_displayMode == DisplayMode.Hex && IsInteger(value) && _varRef.WatchExpression.Type == null)
			{
				stValue = "16#" + Convert.ToUInt64(Convert.ToInt64(value, CultureInfo.InvariantCulture) & unchecked((long)ulong.MaxValue)).ToString("X");
			}
			else if (value is bool)
			{
				stValue = (bool)value ? "TRUE" : "FALSE";
			}
			else
			{
				// As the IEC literal of the expression's type (T#1s500ms, 'hello'), as a script reads it.
				ICompiledType type = _varRef.WatchExpression.Type;
				stValue = type == null ? Convert.ToString(value, CultureInfo.InvariantCulture)
					: PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.GetConverterToIEC(false, false, _displayMode).GetLiteralText(value, type.Class);
			}
			if (bShorten && value is string && stValue.Length > OptionsHelper.MonitoringStringLength)
				stValue = stValue.Substring(0, OptionsHelper.MonitoringStringLength) + "...";
			return stValue;
		}

		private static bool IsInteger(object value)
		{
			return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long;
		}

		private static Font CreateFont()
		{
			return new Font(FontFamily.GenericSansSerif, 3f / 4f * OptionsHelper.FontSize, FontStyle.Regular);
		}

		public int CalculateWidth(Graphics g)
		{
			using (Font font = CreateFont())
				return (int)Math.Ceiling(g.MeasureString(GetText(), font).Width) + 4;
		}

		/// <summary>Whether the device keeps the value forced.</summary>
		public bool IsForced()
		{
			IOnlineVarRef6 onlineVarRef = _onlineVarRef as IOnlineVarRef6;
			IMonitoringExpression3 expression = onlineVarRef == null ? null : onlineVarRef.GetMonitoringExpression();
			return expression != null && expression.Forced;
		}

		/// <summary>A forced value is drawn in red.</summary>
		public void Paint(Graphics g, Rectangle rect)
		{
			Color foreColor = IsForced() ? Color.Red : _bFlowEnabled ? OptionsHelper.FlowControlForegroundColor : OptionsHelper.MonitoringForegroundColor;
			Color backColor = _bFlowEnabled ? OptionsHelper.FlowControlBackgroundColor : OptionsHelper.MonitoringBackgroundColor;
			Rectangle box = new Rectangle(rect.X + 1, rect.Y + 1, Math.Max(0, rect.Width - 2), Math.Max(0, rect.Height - 2));
			using (SolidBrush back = new SolidBrush(backColor))
				g.FillRectangle(back, box);
			using (Pen border = new Pen(foreColor))
				g.DrawRectangle(border, box);
			using (Font font = CreateFont())
			using (SolidBrush fore = new SolidBrush(foreColor))
				g.DrawString(GetText(), font, fore, box.X + 1, box.Y + Math.Max(0, (box.Height - font.Height) / 2));
		}
	}
}
