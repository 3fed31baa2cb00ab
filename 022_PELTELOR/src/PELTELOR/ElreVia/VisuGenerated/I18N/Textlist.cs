/*
 * Maps text IDs to texts for one named list, keeping the first text added for each ID; GetText
 * returns null for an unknown ID, and equality and hash code depend only on the list name.
 */
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisuGenerated.I18N
{
	internal sealed class Textlist
	{
		private string _stName;
		private Dictionary<string, string> _htTexts = new Dictionary<string, string>();

		internal Textlist(string stName)
		{
			_stName = stName;
		}

		internal void AddText(string stId, string stText)
		{
			if (!_htTexts.ContainsKey(stId))
			{
				_htTexts.Add(stId, stText);
			}
		}

		internal string GetText(string stId)
		{
			string text;
			if (this._htTexts.TryGetValue(stId, out text))
			{
				return text;
			}
			return null;
		}

		public override int GetHashCode()
		{
			return this._stName.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is Textlist)
			{
				Textlist textlist = (Textlist)obj;
				return this._stName.Equals(textlist._stName);
			}
			return false;
		}

	}
}
