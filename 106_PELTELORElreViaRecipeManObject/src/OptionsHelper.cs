/*
 * Reads and writes recipe-manager defaults in the per-user option storage under one fixed subkey.
 * Each getter returns the stored value only when one of the expected type exists, and otherwise
 * falls back to a compiled-in constant. Setters write straight into the same subkey, so a value
 * set here is what later getters return.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.RecipeManObject
{
	/// <summary>
	/// This class gives easy access to the options for recipe management
	/// of type "User". This class should not be publically exposed, it has
	/// only utility function when used in assemblies of this component
	/// </summary>
	internal static class OptionsHelper
	{

		public static uint StorageType
		{
			get 
			{ 
				// HasValue also checks the type, so a value stored under this key with a different
				// type is ignored and the default is returned instead of the cast failing.
				if(OptionKeyUser.HasValue (STORAGE_TYPE, typeof (UInt32)))
					return (uint)OptionKeyUser [STORAGE_TYPE];
					
				return DEF_STORAGE_TYPE;
			}
			set{OptionKeyUser [STORAGE_TYPE] = value;}
		}

		public static String TokenSeparator
		{
			get
			{
				if(OptionKeyUser.HasValue (TOKEN_SEPARATOR, typeof (string)))
					return (string)OptionKeyUser [TOKEN_SEPARATOR];
				
				return DEF_TOKEN_SEPARATOR;
			}
			set {OptionKeyUser [TOKEN_SEPARATOR] = value;}
		}

		public static String FileExtension
		{
			get
			{
				if(OptionKeyUser.HasValue (FILE_EXTENSION, typeof (string)))
					return (string)OptionKeyUser [FILE_EXTENSION];
					
				return DEF_FILE_EXTENSION;
			}
			set {OptionKeyUser [FILE_EXTENSION] = value;}
		}

		public static String FilePath
		{
			get
			{
				if(OptionKeyUser.HasValue (FILE_PATH, typeof (string)))
					return (string)OptionKeyUser [FILE_PATH];
					
				return DEF_FILE_PATH;
			}
			set {OptionKeyUser [FILE_PATH] = value;}
		}

		public static String ColumnList
		{
			get
			{
				if(OptionKeyUser.HasValue (COLUMN_LIST, typeof (string)))
					return (string)OptionKeyUser [COLUMN_LIST];
					
				return DEF_COLUMN_LIST;
			}
			set {OptionKeyUser [COLUMN_LIST] = value;}
		}

		public static bool AutoSaveRecipes
		{
			get { 
				if (OptionKeyUser.HasValue(AUTO_SAVE_RECIPES, typeof(bool)))
					return (bool)OptionKeyUser[AUTO_SAVE_RECIPES];
				
				return DEF_AUTO_SAVE_RECIPES;
			}
			set { OptionKeyUser[AUTO_SAVE_RECIPES] = value; }
		}

		/// <summary>
		/// Walks from the user root to the subkey on every access and caches nothing, so each
		/// property get or set repeats this lookup.
		/// </summary>
		private static IOptionKey OptionKeyUser
		{
			get{ return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY);}
		}

		private const string SUB_KEY            ="{4090AD03-4576-443b-8770-381F7080FA34}";
		
		private const string STORAGE_TYPE		="StorageType";
		/// <summary>
		/// The storage type is kept as a uint, so the enum default is cast here and callers get a
		/// plain number back.
		/// </summary>
		private const uint DEF_STORAGE_TYPE		= (uint)RecipeManagerStorageType.TextualFile;
		
		
		private const string TOKEN_SEPARATOR	="TokenSeparator";
		private const string DEF_TOKEN_SEPARATOR=":=";
		
		private const string FILE_PATH			="FilePath";
		private const string DEF_FILE_PATH		="";

		private const string FILE_EXTENSION		="FileExtension";
		private const string DEF_FILE_EXTENSION	=".txtrecipe";
		
		private const string COLUMN_LIST		="ColumnList";
		private const string DEF_COLUMN_LIST	="0|1"; // Column ID's for variable name, value

		private const string AUTO_SAVE_RECIPES ="AutoSaveRecipes";
		/// <summary>
		/// Auto-saving stays on unless a user value of type bool says otherwise.
		/// </summary>
		private const bool DEF_AUTO_SAVE_RECIPES = true;
	}
}
