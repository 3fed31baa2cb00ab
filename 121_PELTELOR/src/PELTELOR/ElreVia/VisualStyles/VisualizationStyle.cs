/*
 * Holds one visualization style: its identification, its localization table and the entries added
 * through AddEntry. Each entry is kept both in a list, in insertion order, for StyleEntries, and
 * in a dictionary that ignores case, for lookup by TryGetEntry.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualStyles.Resources;

namespace PELTELOR.ElreVia.VisualStyles
{
	[System.Diagnostics.DebuggerDisplay("Ident: {_ident.DisplayName}, Nr. of entries: {_dictEntries.Count}")]
	public class VisualizationStyle : IVisualizationStyle
	{
		public VisualizationStyle(IVisualizationStyleIdentification ident, ILocalizationTable localization)
		{
			if (ident == null)
				throw new ArgumentNullException("ident");
			if (localization == null)
				throw new ArgumentNullException("localization");
			_ident = ident;
			_localization = localization;
		}

		internal void AddEntry(IVisualizationStyleEntry entry)
		{
			// Keys clash regardless of case, so "Color" and "color" count as duplicates. The entry
			// is stored in both collections only after both the duplicate check and the name
			// validation pass.
			if (_dictEntries.ContainsKey(entry.Key))
				throw new VisualStylesException(string.Format(Strings.DuplicatedStyleEntries, entry.Key));
			Utilities.ValidateStyleNameOrThrow(entry.Key, entry.Type);
			_dictEntries.Add(entry.Key, entry);
			_lstEntries.Add(entry);
		}

		#region IVisualizationStyle members
		public IVisualizationStyleIdentification Identification
		{ get { return _ident; } }

		public ICollection<IVisualizationStyleEntry> StyleEntries
		{ get { return _lstEntries; } }

		public bool TryGetEntry(string stKey, out IVisualizationStyleEntry entry)
		{
			if (stKey == null)
				throw new ArgumentNullException("stKey");
			return _dictEntries.TryGetValue(stKey, out entry);
		}
		public ILocalizationTable Localization
		{ get { return _localization; } }
		#endregion

		#region Data members
		private IVisualizationStyleIdentification _ident;
		private ILocalizationTable _localization;
		/// <summary>
		/// Lookup ignores case, matching the duplicate check in AddEntry.
		/// </summary>
		private Dictionary<string, IVisualizationStyleEntry> _dictEntries = new Dictionary<string, IVisualizationStyleEntry>(StringComparer.OrdinalIgnoreCase);
		private List<IVisualizationStyleEntry> _lstEntries = new List<IVisualizationStyleEntry>();
		#endregion
	}
}
