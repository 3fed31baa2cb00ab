/*
 * Reads typed values and parameter descriptions from an XML configuration through XPath
 * navigators, falling back to caller-given defaults whenever a node is missing or cannot be
 * parsed. ReadString is the base lookup, and ReadBool and ReadInt parse its result. ReadParamList
 * walks the child elements of a list node and hands each one to ReadParameter. ReadParameter picks
 * a parameter class by element name and fills the shared fields through ReadParameterBase.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TaskConfigObject
{
	/// <summary>
	/// Klasse fr das Laden eines Konfigurations-Objekts
	/// </summary>
	public class MyXMLStored
	{
		#region Lesens-Methoden

		/// <summary>
		/// Returns the text of the first node the XPath expression selects relative to the
		/// navigator; a null navigator or no match returns the default unchanged.
		/// </summary>
		protected string ReadString (XPathNavigator xPathNav, string stPath, string stDefault)
		{
			// prfen, ob XPath - Navigator zugewiesen worden ist
			if (xPathNav == null)
				return stDefault;

			XPathNodeIterator iterator = xPathNav.Select(stPath);
			// Only the first match is used; any further matches are ignored.
			if (iterator.MoveNext())
				return iterator.Current.Value;

			return stDefault;
		}
		
		protected bool ReadBool (XPathNavigator xPathNav, string stPath, bool bDefault)
		{
			try
			{
				// The default goes in as its own string form, so a missing node parses back to
				// bDefault; a present but unparsable text such as "yes" throws and lands in the
				// catch.
				return bool.Parse(ReadString(xPathNav, stPath, bDefault.ToString()));
			}
			catch (Exception)	// bei Konvertierungsfehler andere Exceptions abfangen
			{
				return bDefault;
			}
		}

		protected int ReadInt (XPathNavigator xPathNav, string stPath, int nDefault)
		{
			try
			{
				// Same pattern as ReadBool: a node text of "12a" makes int.Parse throw, so
				// nDefault is returned.
				return int.Parse(ReadString(xPathNav, stPath, nDefault.ToString()));
			}
			catch (Exception)	// bei Konvertierungsfehler andere Exceptions abfangen
			{
				return nDefault;
			}
		}
		
		/// <summary>
		/// Collects the child elements of the first node that xPathToList matches; a null
		/// navigator, a missing list node or an empty list all yield an empty, non-null list.
		/// </summary>
		protected ParamList ReadParamList (XPathNavigator xPathNav, string xPathToList)
		{
			ParamList Params = new ParamList();

			// prfen, ob XPath - Navigator zugewiesen worden ist
			if (xPathNav == null) return Params;

			XPathNodeIterator xPathListIter = xPathNav.Select(xPathToList);
			if (!xPathListIter.MoveNext()) return Params;	// kein Parameter vorhanden

			// Listenzweig gefunden
			XPathNavigator xPathNavParamElem = xPathListIter.Current;	// bewegliches Navigatorobjekt und sichern
			if (!xPathNavParamElem.MoveToFirstChild()) return Params;	// kein Parameter vorhanden
			do
			{
				// Parameter lesen
				IParameterBase param = ReadParameter(xPathNavParamElem.Clone());
				// Elements with an unrecognised name come back as null and are skipped.
				if (param != null)
					// und der Liste hinzufgen
					Params.Add(param);
			}
			while (xPathNavParamElem.MoveToNext());

			return Params;
		}

		protected void ReadParameterBase (XPathNavigator nav, IParameterBase param)
		{
			param.Name		 = ReadString(nav, "name", "");
			param.Description = ReadString(nav, "description", "");
			// A missing or non-numeric id child gives -1.
			param.XMLId		 = ReadInt(nav, "id", -1);
		}

		/// <summary>
		/// Dispatches on the element name: "bool", "text" and "textselection" map to parameter
		/// classes, and any other name returns null.
		/// </summary>
		protected IParameterBase ReadParameter (XPathNavigator nav)
		{
			// verschiedene Typen lesen
			if (nav.Name == "bool")
			{
				BoolParamConfig param = new BoolParamConfig();
				ReadParameterBase(nav, param);

				// defaultwert lesen
				param.Default = ReadBool(nav, "default", false);
				return param;
			}
			if (nav.Name == "text")
			{
				TextParamConfig param = new TextParamConfig();
				ReadParameterBase(nav, param);
				
				// defaultwert lesen
				param.Default = ReadString(nav, "default", "");
				return param;
			}
			if (nav.Name == "textselection")
			{
				ChoiceParamConfig param = new ChoiceParamConfig();
				ReadParameterBase(nav, param);

				// defaultwert lesen
				param.Default = ReadInt(nav, "default", 0);

				// auswahlmglichkeiten lesen
				XPathNodeIterator iterSelections = nav.Select("selection");
				System.Collections.ArrayList list = new System.Collections.ArrayList();
				// Every "selection" child adds its text, in document order, to ChoiceValues; with
				// none, the array is empty.
				while (iterSelections.MoveNext())
				{
					list.Add(iterSelections.Current.Value);
				}
				param.ChoiceValues = new string[list.Count];
				list.CopyTo(param.ChoiceValues);
				return param;
			}
			return null;
		}
		#endregion
	}
}
