using System.Text;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualStyles
{
	/// <summary>
	/// Internal interface to define the numerous capabilities of VisualizationStyleParser.
	/// For documentation see the implementing class VisualizationStyle.
	/// </summary>
	internal interface IStyleParseSink
	{
		#region properties

		/// <summary>
		/// The parser reads these flags to decide which parts of a style file it reports through
		/// the methods below.
		/// </summary>
		bool IncludeStyleContent { get; }
		bool IncludeComments { get; }
		bool IntegralValuesAsStrings { get; }
		bool IncludeEncoding { get; }

		#endregion
		#region methods

		void SetIdentAndLocalization(IVisualizationStyleIdentification ident, LocalizationTable localization);
		void SetEncoding(Encoding encoding);
		void AddEntry(string stName, VisualizationStyleEntryType type, object value, IEnumerable<string> attributes);
		void SetComment(string stComment);

		#endregion
	}

	internal enum POULibStyleUsage
	{
		None,
		Explicit,
		Automatic,
	}

	internal delegate void VoidDelegate();
}
