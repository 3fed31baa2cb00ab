namespace PELTELOR.ElreVia.VisualObject
{
	using System;
    using System.Collections;
	using System.Drawing;
	using PELTELOR.ElreVia.Core.TargetSettings;
    using PELTELOR.ElreVia.Controls.Controls;

	/// <summary>
	/// Palette built from the settings of a TargetColors section, one colour per setting.
	/// </summary>
	public class VisualTargetColors : IVisualTargetColors
	{
		private IVisualTargetColor[] _targetColors;
		private Color[] _colors;
		/// <summary>
		/// True until Colors first builds and caches the sorted array.
		/// </summary>
		private bool _bInit = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:VisualTargetColors"/> class.
		/// </summary>
		/// <param name="section">The target section for colors.</param>
		public VisualTargetColors(ITargetSection section)
		{
			// With a null section, TargetColors stays null.
			if (section != null)
			{
				System.Collections.Generic.List<IVisualTargetColor> list = new System.Collections.Generic.List<IVisualTargetColor>();
				ITargetSettingList settings = section.Settings;
				foreach (ITargetSetting s in settings)
				{
					list.Add(new VisualTargetColor(s));
				}
				this._targetColors = list.ToArray();
			}

		}

		#region IVisualTargetColors Member

		/// <summary>
		/// Gets the target colors.
		/// </summary>
		/// <value>The target colors.</value>
		public IVisualTargetColor[] TargetColors
		{
			get { return this._targetColors; }
		}

		/// <summary>
		/// Gets the vaalues as colors.
		/// </summary>
		/// <value>The colors.</value>
		public Color[] Colors
		{
			get 
			{
				// The sorted array is built once and the same instance is returned afterwards, so
				// changes a caller makes to it show up in later reads.
				if (_bInit)
				{
					System.Collections.ArrayList list = new ArrayList();
					foreach (IVisualTargetColor c in this._targetColors)
					{
                        // The integer is taken as ARGB, so its highest byte becomes the alpha
                        // value.
                        list.Add(Color.FromArgb((int)c.ColorValue));
					}
                    // Sorted with ColorComparer, so the order can differ from the order in the
                    // settings.
                    list.Sort(new ColorComparer());
					this._colors = new Color[list.Count];
					list.CopyTo(_colors);
					_bInit = false;
				}
				return _colors; 
			}
		}

		#endregion
	}

	/// <summary>
	/// Palette parsed from one '|'-separated string of colour values.
	/// </summary>
	public class VisualTargetColorValues : IVisualTargetColors
	{
		private IVisualTargetColor[] _targetColors;
		private Color[] _colors;
		private bool _bInit = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:VisualTargetColorValues"/> class.
		/// </summary>
		/// <param name="stTargetColorValues">The color values separated by '|'.</param>
		/// <param name="rgbOrder">Whether the values are given in RGB order.</param>
		public VisualTargetColorValues(string stTargetColorValues, bool rgbOrder)
		{
			if (!string.IsNullOrEmpty(stTargetColorValues))
			{
				// Empty entries, as in "a||b", are still passed on as colour values.
				string[] stHelper = stTargetColorValues.Split('|');
				System.Collections.Generic.List<IVisualTargetColor> list = new System.Collections.Generic.List<IVisualTargetColor>();
				foreach (string stColor in stHelper)
				{
					// rgbOrder is true for TargetColorValues and false for TargetColorValuesBGR.
					list.Add(new VisualTargetColor(stColor, rgbOrder));
				}
				this._targetColors = list.ToArray();
			}
		}

		#region IVisualTargetColors Member

		/// <summary>
		/// Gets the target colors.
		/// </summary>
		/// <value>The target colors.</value>
		public IVisualTargetColor[] TargetColors
		{
			get { return this._targetColors; }
		}

		/// <summary>
		/// Gets the vaalues as colors.
		/// </summary>
		/// <value>The colors.</value>
		public Color[] Colors
		{
			get
			{
				// Built once on the first read and cached; later reads return the same array.
				if (_bInit)
				{
					System.Collections.ArrayList list = new ArrayList();
					foreach (IVisualTargetColor c in this._targetColors)
					{
						list.Add(Color.FromArgb((int)c.ColorValue));
					}
                    list.Sort(new ColorComparer());
					this._colors = new Color[list.Count];
					list.CopyTo(_colors);
					_bInit = false;
				}
				return _colors;
			}
		}

		#endregion
	}
}
