namespace PELTELOR.ElreVia.VisualObject
{
	using PELTELOR.ElreVia.Core.TargetSettings;
	using PELTELOR.ElreVia.VisualElem;

	/// <summary>
	/// Wraps a TargetFonts section; each child section describes one font.
	/// </summary>
	public class VisualTargetFonts : IVisualTargetFonts
	{
		private IVisualTargetFont[] _targetFonts;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="T:VisualTargetFonts"/> class.
		/// </summary>
		/// <param name="section">The target section.</param>
		public VisualTargetFonts(ITargetSection section)
		{
			// With a null section, TargetFonts stays null rather than an empty array.
			if (section != null)
			{
				System.Collections.Generic.List<IVisualTargetFont> list = new System.Collections.Generic.List<IVisualTargetFont>();
				ITargetSectionList subsections = section.SubSections;
				foreach (ITargetSection s in subsections)
				{
				 // The list keeps the order of the child sections.
				 list.Add(new VisualTargetFont(s));
				}
				this._targetFonts = list.ToArray();
			}
		}

		/// <summary>
		/// Gets the target fonts.
		/// </summary>
		/// <value>The target fonts.</value>
		public IVisualTargetFont[] TargetFonts
		{
			get { return _targetFonts;}
		}

	
	}

	/// <summary>
	/// Font description read from one child section; the section name is the font name.
	/// </summary>
	public class VisualTargetFont : IVisualTargetFont
	{
		/// <summary>
		/// Every field defaults to an empty string, so the getters never return null.
		/// </summary>
		private string _stFontName = string.Empty;
		private string _stWindowsMatchingFontName = string.Empty;
		private string _stSizes = string.Empty;
		private string _stStyles = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:VisualTargetFont"/> class.
		/// </summary>
		/// <param name="section">The target section.</param>
		public VisualTargetFont(ITargetSection section)
		{
			// The section must not be null; its name is used as the font name as it stands.
			_stFontName = section.Name;
			ITargetSetting setting = section.Settings["WindowsMatchingFont"];
			// A missing setting or one without a value leaves the field empty.
			if (setting != null && setting.DefaultValue != null)
			{
				_stWindowsMatchingFontName = setting.DefaultValue.ToString();
			}

			setting = section.Settings["Sizes"];
			if (setting != null && setting.DefaultValue != null)
			{
				_stSizes = setting.DefaultValue.ToString();
			}

			setting = section.Settings["Styles"];
			if (setting != null && setting.DefaultValue != null)
			{
				_stStyles = setting.DefaultValue.ToString();
			}
		}
		#region IVisualTargetFont Member

		/// <summary>
		/// Gets the name of the font.
		/// </summary>
		/// <value>The name of the font.</value>
		public string FontName
		{
			get { return this._stFontName;}
		}

		/// <summary>
		/// Gets the name of the windows matching font.
		/// </summary>
		/// <value>The name of the windows matching font.</value>
		public string WindowsMatchingFontName
		{
			get { return this._stWindowsMatchingFontName;}
		}

		/// <summary>
		/// Gets the sizes.
		/// </summary>
		/// <value>The sizes.</value>
		public string Sizes
		{
			get { return this._stSizes;}
		}

		/// <summary>
		/// Gets the styles.
		/// </summary>
		/// <value>The styles.</value>
		public string Styles
		{
			get { return this._stStyles;}
		}

		#endregion
	}
}
