/*
 * Collects only the style identification. StylesParser.ParseIdentOnly passes this sink to
 * ParseHelp. The root parser calls SetIdentAndLocalization after the General element and then
 * returns at once, because IncludeStyleContent is false.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PELTELOR.ElreVia.VisualStyles
{
	class IdentOnlyStyleParseSink : IStyleParseSink
	{

		/// <summary>
		/// Stays null until SetIdentAndLocalization runs; ParseIdentOnly returns it through Ident.
		/// </summary>
		private IVisualizationStyleIdentification _ident;

		public IVisualizationStyleIdentification Ident
		{
			get { return _ident; }
		}

		#region IStyleParseSink Members

		public bool IncludeStyleContent
		{
			get { return false; }
		}

		public bool IncludeComments
		{
			get { return false; }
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
			// The localization table is dropped and only the identification is kept.
			_ident = ident;
		}

		public void AddEntry(string stName, VisualizationStyleEntryType type, object value, IEnumerable<string> attributes)
		{
			// ParseRootElement returns before any StyleDefinition is read, so the parser does not
			// reach this with this sink.
			throw new InvalidOperationException("Unexpected call to IdentOnlyStyleParseSink.AddEntry");
		}

		public void SetComment(string stComment)
		{
			throw new InvalidOperationException("Unexpected call to IdentOnlyStyleParseSink.SetComment");
		}

		public void SetEncoding(Encoding encoding)
		{
			throw new InvalidOperationException("Unexpected call to IdentOnlyStyleParseSink.SetEncoding");
		}
		#endregion
	}
}
