/*
 * Keeps a static table of localized command entries for the visual element's execute commands,
 * built once when the type is first used. Each entry's display name and description are read from
 * string resources by appending "_Name" or "_Description" to the command identifier, while the
 * identifier itself is kept unchanged. FindByName searches the entries by their localized display
 * name, and AllItems hands out a fresh array of them. The table is written only by the static
 * constructor, so callers can read it but never change it.
 */
using System;
using System.Collections;

namespace PELTELOR.ElreVia.VisualElem
{
	internal class ExecuteCommandMapping
	{
		/// <summary>
		/// Keyed by command identifier, with ExecuteCommandMappingItem values; it is filled in the
		/// static constructor and only read afterwards.
		/// </summary>
		private static Hashtable s_htEntries;

		public const string ExecuteClientProgram   = "ExecuteClientProgram";
		public const string ExecutePLCProgram      = "ExecutePlcProgram";
		public const string SelectRecipeDefinition = "SelectRecipeDefinition";
		public const string SelectRecipe           = "SelectRecipe";
		public const string ReadRecipe             = "ReadRecipe";
		public const string WriteRecipe            = "WriteRecipe";
		public const string LoadRecipe             = "LoadRecipe";
		public const string SaveRecipe             = "SaveRecipe";
		public const string CreateRecipe           = "CreateRecipe";
		public const string DeleteRecipe           = "DeleteRecipe";        
		public const string SaveRecipeAs           = "SaveRecipeAs";
		public const string LoadRecipeFrom         = "LoadRecipeFrom";
        public const string PrintCommand           = "Print";

		/// <summary>
		/// Find CommandMapping by Command name
		/// </summary>
		/// <param name="stName">Commandname</param>
		/// <returns>matching CommandMapping or NULL if not found</returns>
		public static ExecuteCommandMappingItem FindByName(String stName)
		{
			// This is a linear scan over the localized CommandName, not a key lookup, so passing
			// an identifier only matches where it equals the resource text; if two entries share a
			// display name, whichever the table enumerates first is returned.
			foreach (ExecuteCommandMappingItem ecmItem in s_htEntries.Values)
			{
				if (String.Compare(ecmItem.CommandName, stName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return ecmItem;
				}
			}
			return null;
		}

		public static ExecuteCommandMappingItem[] AllItems
		{
			get 
			{
				// A new array is built on every call, so callers may reorder it without touching
				// the table; the order follows the table's enumeration, not the order of the
				// constants.
				ExecuteCommandMappingItem[] arItems = new ExecuteCommandMappingItem[s_htEntries.Values.Count];
				s_htEntries.Values.CopyTo(arItems, 0);
				return arItems;
			}
		}

		static ExecuteCommandMapping()
		{
			s_htEntries = new CaseInsensitiveHashtable();
			// Indexer assignment replaces any earlier entry under the same key rather than
			// throwing.
			s_htEntries[ExecuteClientProgram]  = CreateItem(ExecuteClientProgram);
			s_htEntries[ExecutePLCProgram]     = CreateItem(ExecutePLCProgram);
			s_htEntries[ReadRecipe]            = CreateItem(ReadRecipe);
			s_htEntries[WriteRecipe]           = CreateItem(WriteRecipe);
			s_htEntries[CreateRecipe]          = CreateItem(CreateRecipe);
			s_htEntries[DeleteRecipe]          = CreateItem(DeleteRecipe);
			s_htEntries[SaveRecipeAs]          = CreateItem(SaveRecipeAs);
			s_htEntries[LoadRecipeFrom]        = CreateItem(LoadRecipeFrom);
			s_htEntries[PrintCommand]          = CreateItem(PrintCommand);
		}

		private static ExecuteCommandMappingItem CreateItem(string stIdent)
		{
			// For the identifier "ReadRecipe" this looks up the resources "ReadRecipe_Name" and
			// "ReadRecipe_Description".
			String stName        = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), stIdent + "_Name");
			String stDescription = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), stIdent + "_Description");
			return new ExecuteCommandMappingItem(stName, stDescription, stIdent);
		}
	}
}
