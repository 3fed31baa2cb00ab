/*
 * Builds the editor data model for StylesParser.ParseDataModel, keeping comments, the declared
 * encoding and integral values as their original text. Comments read before an entry build up in
 * _stCurrentComment and are attached to the next AddEntry, which then clears them.
 */
using PELTELOR.ElreVia.VisualStyles.Editor;
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.VisualStyles.Resources;

namespace PELTELOR.ElreVia.VisualStyles
{
	class StyleDataModelParseSink : IStyleParseSink
	{
		private StyleDataModel _result;
		private string _stCurrentComment;
		/// <summary>
		/// The XML declaration is read before General, so the encoding is stored here and applied
		/// once SetIdentAndLocalization creates the model.
		/// </summary>
		private Encoding _encoding;

		public StyleDataModel Result
		{
			get { return _result; }
		}
		#region IStyleParseSink Members

		public bool IncludeStyleContent
		{
			get { return true; }
		}

		public bool IncludeComments
		{
			get { return true; }
		}

		public bool IntegralValuesAsStrings
		{
			get { return true; }
		}

		public bool IncludeEncoding
		{
			get { return true; }
		}

		public void SetIdentAndLocalization(IVisualizationStyleIdentification ident, LocalizationTable localization)
		{
			if (ident == null)
				throw new ArgumentNullException("ident");
			if (localization == null)
				throw new ArgumentNullException("localization");
			_result = new StyleDataModel(ident.Name, ident.Company, ident.Version,
				localization);
			if (_encoding != null)
				_result.SetEncoding(_encoding);
		}

		public void SetEncoding(Encoding encoding)
		{
			_encoding = encoding;
			if (_result != null)
				_result.SetEncoding(encoding);
		}

		public void AddEntry(string stName, VisualizationStyleEntryType type, object value, IEnumerable<string> attributes)
		{
			_result.AddEntry(stName, type, value, NormalizeLineFeeds(_stCurrentComment), attributes);
			// AddStyleEntry also calls SetComment(null) afterwards, and either clear keeps one
			// entry's comment off the next one.
			_stCurrentComment = null;
		}

		public void SetComment(string stComment)
		{
			// Consecutive comments are joined without a separator, e.g. "a" then "b" gives "ab"; a
			// null argument resets the buffer.
			if (_stCurrentComment != null && stComment != null)
				_stCurrentComment += stComment;
			else
				_stCurrentComment = stComment;
		}

		private static string NormalizeLineFeeds(string st)
		{
			if (st == null)
				return null;
			// CR LF and lone CR first become LF, so each line break becomes exactly one
			// Environment.NewLine; e.g. "a\r\nb\rc" gives three lines.
			return st.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", Environment.NewLine);
		}

		#endregion
	}
}
