// Part of the stand-in for the platform: the package engine's interface ITable (implemented by part 063, used by 128, 012, 113).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace PELTELOR.ElreVia.PackageManagement
{
	public interface ITable : IModifiable
	{
		void DeleteLanguage(System.Globalization.CultureInfo culture);
		void SetNeutralString(string stId, string stValue);
		void SetLocalizedString(string stId, CultureInfo culture, string stText);
		void DeleteString(string stId, System.Globalization.CultureInfo culture);
		Dictionary<string, string> GetStringByCulture(CultureInfo ci);
		string[] GetIdList();
		CultureInfo[] GetDefinedLanguages();
		string GetNeutralString(string stId);
		string GetLocalizedString(string stId, CultureInfo culture);
		Dictionary<CultureInfo, String> GetLocalizations(String stId);
		void DeleteEntry(String stId);
	}
}
