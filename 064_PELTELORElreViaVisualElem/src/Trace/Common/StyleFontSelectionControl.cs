using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualElem.Trace.Common
{
	/// <summary>
	/// Lets the user pick a font from the fonts of the visualization style. The picker itself is the
	/// property view's font picker, created by its type GUID; without it the control stays empty.
	/// </summary>
	public class StyleFontSelectionControl : UserControl
	{
		private static readonly Guid GUID_FONTPICKER = new Guid("{887ECE94-B3FC-4613-9E00-0C08A6977325}");

		private IFontPicker _fontPicker;
		private EventHandler _ehSelectedFontChanged;

		public StyleFontSelectionControl()
		{
			_fontPicker = ComponentManager.Singleton.CreateInstance(GUID_FONTPICKER) as IFontPicker;
			Control pickerControl = _fontPicker as Control;
			if (pickerControl != null)
			{
				pickerControl.Dock = DockStyle.Fill;
				Controls.Add(pickerControl);
				_fontPicker.SelectedFontChanged += new EventHandler(_fontPickerSelectedFontChanged);
			}
		}

		/// <summary>
		/// The picker; null where the property view's font picker is not there.
		/// </summary>
		public IFontPicker FontPicker
		{
			get { return _fontPicker; }
		}

		/// <summary>
		/// Offers the style's fonts, leaving out those marked "hide".
		/// </summary>
		public void SetStyleFonts(ICollection<IVisualizationStyleEntry> styleFonts)
		{
			if (_fontPicker == null)
				return;
			List<INamedFontDescription> fonts = new List<INamedFontDescription>();
			if (styleFonts != null)
			{
				foreach (IVisualizationStyleEntry entry in styleFonts)
				{
					if (!entry.HasAttribute("hide"))
						fonts.Add(new NamedStyleFont(entry));
				}
			}
			_fontPicker.Initialize(fonts.Count == 0 ? null : fonts);
		}

		public event EventHandler SelectedFontChanged
		{
			add { _ehSelectedFontChanged += value; }
			remove { _ehSelectedFontChanged -= value; }
		}

		private void _fontPickerSelectedFontChanged(object sender, EventArgs e)
		{
			if (_ehSelectedFontChanged != null)
				_ehSelectedFontChanged(this, EventArgs.Empty);
		}
	}
}
