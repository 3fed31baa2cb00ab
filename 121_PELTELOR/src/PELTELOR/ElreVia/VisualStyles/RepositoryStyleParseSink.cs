/*
 * Builds the runtime style object for StylesParser.ParseStyle. SetIdentAndLocalization creates the
 * style from the General section. After that, each font, color, image or value entry arrives
 * through AddEntry with its key localized for the current culture. Comments and encoding are
 * switched off, so the parser never calls SetComment or SetEncoding on this sink.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PELTELOR.ElreVia.VisualStyles
{
	class RepositoryStyleParseSink : IStyleParseSink
	{
		private VisualizationStyle _style;
		/// <summary>
		/// Kept so AddEntry can look up the localized text for each entry key.
		/// </summary>
		private LocalizationTable _localization;

		public IVisualizationStyle StyleResult
		{
			get { return _style; }
		}

		#region IStyleParseSink Members

		public bool IncludeComments
		{
			get { return false; }
		}

		public bool IncludeStyleContent
		{
			get { return true; }
		}

		public bool IntegralValuesAsStrings
		{
			get { return false; }
		}

		public bool IncludeEncoding
		{
			get { return false; }
		}

		public void SetIdentAndLocalization(IVisualizationStyleIdentification ident, LocalizationTable localization)
		{
			if (ident == null)
				throw new ArgumentNullException("ident");
			if (localization == null)
				throw new ArgumentNullException("localization");
			_localization = localization;
			_style = new VisualizationStyle(ident, localization.GetLocalizationTableForCurrentCulture());
		}

		public void AddEntry(string stName, VisualizationStyleEntryType type, object value, IEnumerable<string> attributes)
		{
			// ParseRootElement rejects a StyleDefinition that comes before General, so this only
			// triggers for calls made out of that order.
			if (_style == null)
				throw new InvalidOperationException("Style not yet available");
			_style.AddEntry(new VisualizationStyleEntry(stName, _localization.GetLocalizedTextForCurrentCulture(stName), type, value, attributes));
		}

		public void SetComment(string stComment)
		{
			throw new InvalidOperationException("Unexpected call to RepositoryStyleParseSink.SetComment");
		}

		public void SetEncoding(Encoding encoding)
		{
			throw new InvalidOperationException("Unexpected call to RepositoryStyleParseSink.SetEncoding");
		}

		#endregion
	}
}
