/*
 * Keeps three per-project document options in the project's option storage under their own fixed
 * sub key: the selected object Guids and two flags for the title page and the table of contents.
 * Each getter falls back when no value of the expected type is stored: null for the Guids, true
 * for both flags.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Online;

using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.PrintEngine
{
	internal static class UserProjectOptionsHelper
	{
		#region DocumentProjectSelectedObjects
		/// <summary>
		/// Null, not an empty array, means nothing has been stored; callers must handle it.
		/// </summary>
		internal static Guid[] DocumentProjectSelectedObjects
		{
			get
			{
				if (OptionKey.HasValue(DOCUMENT_PROJECT_SELECTED_OBJECTS, typeof(Guid[])))
					return (Guid[]) OptionKey[DOCUMENT_PROJECT_SELECTED_OBJECTS];
				else
					return null;
			}
			set {OptionKey[DOCUMENT_PROJECT_SELECTED_OBJECTS] = value;}
		}
		#endregion
		
		#region DocumentProjectTitlePage
		internal static bool DocumentProjectTitlePage
		{
			get
			{
				if (OptionKey.HasValue(DOCUMENT_PROJECT_TITLE_PAGE, typeof(bool)))
					return (bool) OptionKey[DOCUMENT_PROJECT_TITLE_PAGE];
				else
					return true;
			}
			set {OptionKey[DOCUMENT_PROJECT_TITLE_PAGE] = value;}
		}
		#endregion

		#region DocumentProjectTableOfContents
		internal static bool DocumentProjectTableOfContents
		{
			get
			{
				if (OptionKey.HasValue(DOCUMENT_PROJECT_TABLE_OF_CONTENTS, typeof(bool)))
					return (bool) OptionKey[DOCUMENT_PROJECT_TABLE_OF_CONTENTS];
				else
					return true;
			}
			set {OptionKey[DOCUMENT_PROJECT_TABLE_OF_CONTENTS] = value;}
		}
		#endregion
		
		/// <summary>
		/// Same lookup as in OptionsHelper but under the project root instead of the user root, so
		/// these values are kept per project, apart from the user-level print options.
		/// </summary>
		private static IOptionKey OptionKey
		{
			get {return PELTELOR.ElreVia.Core.SystemInstances.OptionStorage.GetRootKey(OptionRoot.Project).CreateSubKey(SUB_KEY);}
		}
		
		private static readonly string DOCUMENT_PROJECT_SELECTED_OBJECTS = "DocumentProjectSelectedObjects";
		private static readonly string DOCUMENT_PROJECT_TITLE_PAGE       = "DocumentProjectTitlePage";
		private static readonly string DOCUMENT_PROJECT_TABLE_OF_CONTENTS= "DocumentProjectTableOfContents";
		private static readonly string SUB_KEY = "{610A57F9-7981-4e59-8019-EA71D5EACA1A}";
	}
}
