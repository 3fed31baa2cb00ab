/*
 * Holds one language's texts for each text list, keyed by the list's qualified name. AddTextlist
 * builds that name from the list's object path, picks the language's column or, for an empty
 * language, each row's default text, and copies the rows into a Textlist; GetText strips single
 * quotes from both keys and looks the text up.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.VisualObject;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisuGenerated.I18N
{
	internal sealed class LanguageObject
	{
		private string _stLanguage;
		private Dictionary<string, Textlist> _htTextlists = new Dictionary<string, Textlist>();
		private System.Guid _appGuid = System.Guid.Empty;

		internal LanguageObject(string stLanguage, System.Guid appGuid)
		{
			Language = stLanguage;
			_appGuid = appGuid;
		}

		internal string Language
		{
			get { return _stLanguage; }
			set { _stLanguage = value; }
		}

		/// <summary>
		/// The path's last segment is dropped: "App.Folder.Texts" gives "App.Folder", and a path
		/// with no dot after its first character gives an empty string.
		/// </summary>
		internal string GetNameSpace(ITextListObject textListObject, IVisualObjectSearchAlgorithms3 searchAlgos)
		{
			Debug.Assert(null != searchAlgos, "searchAlgos != null");
			int activeProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			string nameSpace = searchAlgos.GetObjectPathWithContext(textListObject.MetaObject.ProjectHandle, textListObject.MetaObject.ObjectGuid, activeProjectHandle, _appGuid);
			if (nameSpace.IndexOf('.') > 0)
			{
				return nameSpace.Substring(0, nameSpace.LastIndexOf('.'));
			}
			return string.Empty;
		}

		internal void AddTextlist(ITextListObject textListObject, IVisualObjectSearchAlgorithms3 searchAlgos)
		{
			Core.Objects.IObject objectOfTextList = textListObject;
			string stNameSpace = GetNameSpace(textListObject, searchAlgos);
			// PTS 1100060
			string stName = objectOfTextList.MetaObject.Name;
			if (!string.IsNullOrEmpty(stNameSpace))
			{
				stName = string.Format("{0}.{1}", stNameSpace, stName);
			}

			Textlist textlist = new Textlist(stName);

			int iCountRows = textListObject.Count;
			// determine the language texts of the textlist
			ITextListRow textListRow = null;
			bool bDefaultTexts = string.Empty.Equals(_stLanguage);
			int nLanguageTextIndex = -1;
			if (!bDefaultTexts)
			{
				System.Collections.ArrayList arrLanguages = textListObject.Languages;
				bool bFound = false;
				int i = 0;
				while (!bFound && i < arrLanguages.Count)
				{
					if (arrLanguages[i].ToString().Equals(_stLanguage))
						bFound = true;
					else i++;
				}
				// A list without the language is not registered, so GetText reports not found and
				// LanguageManager falls back to the default texts.
				if (bFound)
					nLanguageTextIndex = i;
				else return; // language not found in textlist -> return;
			}

			for (int i = 0; i < iCountRows; i++)
			{
				textListRow = textListObject.GetTextListRowAt(i);
				if (bDefaultTexts)
				{
					// current language = default language
					textlist.AddText(textListRow.ID, textListRow.Default);
				}
				else
				{
					// The row's LanguageTexts is read at the position the language has in
					// Languages.
					textlist.AddText(textListRow.ID, textListRow.LanguageTexts[nLanguageTextIndex].ToString());
				}
			}

			// Lists arrive in search order, so the first list with a given qualified name wins and
			// later ones with the same name are dropped.
			if (!_htTextlists.ContainsKey(stName))
			{
				_htTextlists.Add(stName, textlist);
			}
		}

		/// <summary>
		/// Retrieves the text for the ID in the TextList
		/// </summary>
		internal string GetText(string stTextlist, string stId, out bool bTextFound)
		{
			bTextFound = false;
			string text = null;
			// For example 'Texts' and 'Id1' become Texts and Id1.
			stTextlist = stTextlist.Replace("'", string.Empty);
			stId = stId.Replace("'", string.Empty);
			if (this._htTextlists.ContainsKey(stTextlist))
			{
				Textlist textlist = this._htTextlists[stTextlist];
				text = textlist.GetText(stId);
				// An ID stored with a null text counts as not found.
				bTextFound = !(null == text);
			}
			return text;
		}
	}
}
