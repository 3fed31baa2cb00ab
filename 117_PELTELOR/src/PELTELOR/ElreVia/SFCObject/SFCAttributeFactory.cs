/*
 * Defines the SFC attribute model and builds its pieces on request. There are four categories:
 * Common and Specific are roots, and Times and Actions sit under Specific. There are twelve
 * attribute descriptions, each filed under one category, and CreateAttributes builds per-element
 * attribute lists with default values, choosing which attributes to add by testing the requested
 * type against the SFC element interfaces. Descriptions and attribute instances are linked only
 * through the shared GUID fields. A static dictionary caches the localized symbol names after the
 * first call. SFCAttributeFactoryManager finds every registered ISFCAttributeFactory plug-in on
 * first access and keeps the instances it created.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.CommonUtility;
using PELTELOR.ElreVia.CommonUtility.GenericValue;

namespace PELTELOR.ElreVia.SFCObject
{
	#region GUID Attribute

	/// <summary>
	/// The TypeGuid property reads this GUID back through reflection and stamps it into every
	/// category's Factory field, so changing it changes the factory id that the categories report.
	/// </summary>
	[TypeGuid("{11E03A9D-FC7B-4112-850C-AE33FB04A2B4}")]
	public class SFCAttributeFactory
		: ISFCAttributeFactory
		, ISFCLocalizer
	{
		#region Ids

		#region IDs of the value factory
		/// <summary>
		/// CreateAttributes asks ComponentManager for an instance under this id and uses it as an
		/// IGenericValueFactory to create every attribute value.
		/// </summary>
		public static readonly Guid GUID_FACTORY_VALUE = new Guid("{B9E19460-423E-4fc7-A67B-0463B777A9A6}");
		#endregion

		#region IDs of the standard categories
		/// <summary>
		/// Common and Specific are root categories with an empty ParentCategory, while Times and
		/// Actions name Specific as their parent.
		/// </summary>
		public static readonly Guid GUID_CATEGORY_COMMON = new Guid("{6F37AE05-4D8F-4ddc-9E69-C0E6BD6962C2}");
		public static readonly Guid GUID_CATEGORY_SPECIFIC = new Guid("{1C5C6E05-2BB7-4258-BCEE-FD16A540C63C}");
		public static readonly Guid GUID_CATEGORY_TIMES = new Guid("{D336BA06-8A67-4e6b-9697-50F83BA6BDDE}");
		public static readonly Guid GUID_CATEGORY_ACTIONS = new Guid("{20F0FC67-978D-438b-979F-EEF294F34EE4}");
		#endregion

		#region IDs of the SFC attributes
		/// <summary>
		/// Each id is used twice: once as a description's Id and once as an attribute instance's
		/// AttributeId, so a created attribute is matched to its description only by equal GUIDs.
		/// </summary>
		public static readonly Guid GUID_ATTRIBUTE_NAME = new Guid("{38391C6D-6D4A-42f8-8EE7-9F45E5ADAFA8}");
		public static readonly Guid GUID_ATTRIBUTE_COMMENT = new Guid("{7D894980-AEEA-405c-A0F6-E2B26429C58F}");
		public static readonly Guid GUID_ATTRIBUTE_EXCLUDE = new Guid("{01580B27-6378-448b-8ECB-0E4B795B58D6}");
		public static readonly Guid GUID_ATTRIBUTE_SYMBOL = new Guid("{BC882C11-1E91-4dd8-A6B8-2075724ED18B}");
		public static readonly Guid GUID_ATTRIBUTE_QUALIFIER = new Guid("{E174FC0D-80B0-4a9e-A530-CA239C249A50}");
		public static readonly Guid GUID_ATTRIBUTE_INITSTEP = new Guid("{6844A48E-46C2-4cc8-A185-A478F3B99CC0}");
		public static readonly Guid GUID_ATTRIBUTE_PARALLEL = new Guid("{23BDAA98-72EC-41f7-817B-9DEDE5697086}");
		public static readonly Guid GUID_ATTRIBUTE_MINTIME = new Guid("{CACF1A68-236E-47c2-B7B1-1CF9199718CB}");
		public static readonly Guid GUID_ATTRIBUTE_MAXTIME = new Guid("{B693554C-1B01-4a8d-AFDE-9E3A46F7465D}");
		public static readonly Guid GUID_ATTRIBUTE_MAINACTION = new Guid("{700A583F-B4D4-43e4-8C14-629C7CD3BEC8}");
		public static readonly Guid GUID_ATTRIBUTE_ENTRYACTION = new Guid("{A6B08BD8-B696-47e3-9CBF-7408B61C9FF8}");
		public static readonly Guid GUID_ATTRIBUTE_EXITACTION = new Guid("{A2621E18-7DE3-4ea6-AE6D-89E9E0B7BEFD}");
		#endregion

		/// <summary>
		/// The symbol enum template is looked up in the value factory under this id, and one is
		/// built under it only if the lookup returns null.
		/// </summary>
		public static readonly Guid GUID_ENUMTEMPLATE_SYMBOL = new Guid("{79A4FDD5-C859-4de4-AA8D-C03372C880C2}");

		#endregion

		#region Public
		/// <summary>
		/// Builds new category objects on every call; Specific comes before Times and Actions,
		/// whose ParentCategory points to it.
		/// </summary>
		public ISFCAttributeCategory[] CreateCategories()
		{
			return new ISFCAttributeCategory[]
				   {
					   CreateCommonCategory(),
					   CreateSpecificCategory(),
					   CreateTimesCategory(),
					   CreateActionsCategory()
				   };
		}

		/// <summary>
		/// Returns twelve new descriptions per call, one for each attribute id, in the same order
		/// as the id fields.
		/// </summary>
		public ISFCAttributeDescription[] CreateAttributeDescriptions()
		{
			return new ISFCAttributeDescription[]
				   {
					   CreateNameAttribute(),
					   CreateCommentAttribute(),
					   CreateExcludeAttribute(),
					   CreateSymbolAttribute(),
					   CreateQualifierAttribute(),
					   CreateInitStepAttribute(),
					   CreateParallelAttribute(),
					   CreateMinTimeAttribute(),
					   CreateMaxTimeAttribute(),
					   CreateMainActionAttribute(),
					   CreateEntryActionAttribute(),
					   CreateExitActionAttribute()
				   };
		}

		/// <summary>
		/// Every ISFCElement gets Name, Comment and Exclude. Steps, action associations and
		/// transitions also get Symbol, and then a step gets six more attributes, a branch gets
		/// Parallel and an action association gets Qualifier. For example, a transition type yields
		/// four attributes and a step yields ten. A type that is not an ISFCElement leaves the list
		/// empty, and the method then returns null rather than an empty array.
		/// </summary>
		public ISFCAttribute[] CreateAttributes(System.Type type)
		{
			ISFCAttribute[] attributes = null;
			LList<ISFCAttribute> list = new LList<ISFCAttribute>();

			if (typeof(ISFCElement).IsAssignableFrom(type))
			{
				// The factory is resolved again on each call; if the created object is not an
				// IGenericValueFactory, the as-cast gives null and the first CreateString call
				// throws.
				IGenericValueFactory valueFactory = ComponentManager.Singleton.CreateInstance(GUID_FACTORY_VALUE) as IGenericValueFactory;

				// default SFC element attributes
				SFCAttribute attribute = new SFCAttribute();
				attribute.AttributeId = GUID_ATTRIBUTE_NAME;
				attribute.Value = valueFactory.CreateString();
				list.Add(attribute);
				attribute = new SFCAttribute();
				attribute.AttributeId = GUID_ATTRIBUTE_COMMENT;
				attribute.Value = valueFactory.CreateString();
				list.Add(attribute);
				attribute = new SFCAttribute();
				attribute.AttributeId = GUID_ATTRIBUTE_EXCLUDE;
				attribute.Value = valueFactory.CreateBool();
				// The default is given as text and then copied into Value, so a new Exclude
				// attribute starts out equal to its default.
				attribute.Value.Default = "FALSE";
				attribute.Value.Value = attribute.Value.Default;
				list.Add(attribute);

				// Symbol is added before the type-specific block, so for these three element kinds
				// it follows Exclude in the returned order.
				if (typeof(ISFCStep).IsAssignableFrom(type) || typeof(ISFCActionAssociation).IsAssignableFrom(type) || typeof(ISFCTransition).IsAssignableFrom(type))
				{
					attribute = new SFCAttribute();
					attribute.AttributeId = GUID_ATTRIBUTE_SYMBOL;

					// The template is reused if the value factory already knows it; otherwise a
					// case-insensitive INT-based one is built here with five entries valued 0 to
					// 4.
					IEnumValueTemplate symbols = valueFactory.GetEnumValueTemplate(GUID_ENUMTEMPLATE_SYMBOL);
					if (symbols == null)
					{
						symbols = valueFactory.CreateTemplate(typeof(IEnumValueTemplate)) as IEnumValueTemplate;
						symbols.BaseType = "INT";
						symbols.TemplateGuid = GUID_ENUMTEMPLATE_SYMBOL;
						symbols.CaseSensitive = false;
						symbols.Add("Unspecified", 0L, null);
						symbols.Add("None", 1L, null);
						symbols.Add("Read", 2L, null);
						symbols.Add("Write", 3L, null);
						symbols.Add("ReadWrite", 4L, null);
					}
					// The cache is static, so the first call that reaches this point fills it and
					// every later call and instance reuses it. Each display identifier maps to the
					// resource key "EnumValue.Symbol." plus that identifier; for example, Read
					// maps to the key EnumValue.Symbol.Read.
					if (_localizationSymbol == null)
					{
						// fill cache
						_localizationSymbol = new StringDictionary();
						for (int i = 0; i < symbols.Count; i++)
						{
                            string enumIdentifier = symbols.GetDisplayIdentifierAt(i);
							_localizationSymbol.Add(enumIdentifier, Strings.GetString("EnumValue.Symbol." + enumIdentifier));
						}
					}
					// The same shared dictionary object is assigned to the template on every call.
					symbols.LocalizationTable = _localizationSymbol;

					IEnumValue symbol = valueFactory.Create(symbols);
					attribute.Value = symbol;
					// A default of 0 selects the Unspecified entry of the template built above.
					attribute.Value.Default = "0";
					attribute.Value.Value = attribute.Value.Default;
					list.Add(attribute);
				}

				// This is an else-if chain, so a type that implemented both ISFCStep and
				// ISFCBranch would receive only the step attributes.
				if (typeof(ISFCStep).IsAssignableFrom(type))
				{
					attribute = new SFCAttribute();
					attribute.AttributeId = GUID_ATTRIBUTE_INITSTEP;
					attribute.Value = valueFactory.CreateBool();
					attribute.Value.Default = "FALSE";
					attribute.Value.Value = attribute.Value.Default;
					list.Add(attribute);
					attribute = new SFCAttribute();
					attribute.AttributeId = GUID_ATTRIBUTE_MINTIME;
					attribute.Value = valueFactory.CreateString();
					list.Add(attribute);
					attribute = new SFCAttribute();
					attribute.AttributeId = GUID_ATTRIBUTE_MAXTIME;
					attribute.Value = valueFactory.CreateString();
					list.Add(attribute);
					attribute = new SFCAttribute();
					attribute.AttributeId = GUID_ATTRIBUTE_MAINACTION;
					attribute.Value = valueFactory.CreateString();
					list.Add(attribute);
					attribute = new SFCAttribute();
					attribute.AttributeId = GUID_ATTRIBUTE_ENTRYACTION;
					attribute.Value = valueFactory.CreateString();
					list.Add(attribute);
					attribute = new SFCAttribute();
					attribute.AttributeId = GUID_ATTRIBUTE_EXITACTION;
					attribute.Value = valueFactory.CreateString();
					list.Add(attribute);
				}
				else if (typeof(ISFCBranch).IsAssignableFrom(type))
				{
					attribute = new SFCAttribute();
					attribute.AttributeId = GUID_ATTRIBUTE_PARALLEL;
					attribute.Value = valueFactory.CreateBool();
					attribute.Value.Default = "FALSE";
					attribute.Value.Value = attribute.Value.Default;
					list.Add(attribute);
				}
				else if (typeof(ISFCActionAssociation).IsAssignableFrom(type))
				{
					attribute = new SFCAttribute();
					attribute.AttributeId = GUID_ATTRIBUTE_QUALIFIER;
					attribute.Value = valueFactory.CreateString();
					list.Add(attribute);
				}
			}

			// The list is empty only when the type was not an ISFCElement.
			if (list.Count > 0)
			{
				attributes = list.ToArray();
			}

			return attributes;
		}
		#endregion

		#region ISFCLocalizer
		/// <summary>
		/// Uses the same resource lookup that builds every category and attribute description.
		/// </summary>
		public string GetLocalizedString(string id)
		{
			return Strings.GetString(id);
		}
		#endregion

		#region Private create categories
		public static Guid TypeGuid
		{
			get
			{
				// Reflects on every get; indexing element 0 relies on the TypeGuid attribute
				// declared on this class, and inherited attributes are not searched.
				return (((TypeGuidAttribute[])typeof(SFCAttributeFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false))[0]).Guid;
			}
		}

		/// <summary>
		/// The description resource key is built as Category.Common.Description, and an empty
		/// ParentCategory marks this as a root category.
		/// </summary>
		private SFCAttributeCategory CreateCommonCategory()
		{
			SFCAttributeCategory category = new SFCAttributeCategory();
			category.Id = GUID_CATEGORY_COMMON;
			category.Identifier = "Common";
			category.Description = Strings.GetString(TOKEN_CATEGORY + ".Common." + TOKEN_DESCRIPTION);
			category.ParentCategory = Guid.Empty;
			category.Factory = TypeGuid;
			return category;
		}

		private SFCAttributeCategory CreateSpecificCategory()
		{
			SFCAttributeCategory category = new SFCAttributeCategory();
			category.Id = GUID_CATEGORY_SPECIFIC;
			category.Identifier = "Specific";
			category.Description = Strings.GetString(TOKEN_CATEGORY + ".Specific." + TOKEN_DESCRIPTION);
			category.ParentCategory = Guid.Empty;
			category.Factory = TypeGuid;
			return category;
		}

		/// <summary>
		/// Nested under Specific through ParentCategory; the Actions category below follows the
		/// same pattern.
		/// </summary>
		private SFCAttributeCategory CreateTimesCategory()
		{
			SFCAttributeCategory category = new SFCAttributeCategory();
			category.Id = GUID_CATEGORY_TIMES;
			category.Identifier = "Times";
			category.Description = Strings.GetString(TOKEN_CATEGORY + ".Times." + TOKEN_DESCRIPTION);
			category.ParentCategory = GUID_CATEGORY_SPECIFIC;
			category.Factory = TypeGuid;
			return category;
		}

		private SFCAttributeCategory CreateActionsCategory()
		{
			SFCAttributeCategory category = new SFCAttributeCategory();
			category.Id = GUID_CATEGORY_ACTIONS;
			category.Identifier = "Actions";
			category.Description = Strings.GetString(TOKEN_CATEGORY + ".Actions." + TOKEN_DESCRIPTION);
			category.ParentCategory = GUID_CATEGORY_SPECIFIC;
			category.Factory = TypeGuid;
			return category;
		}
		#endregion

		#region Private create attribute descriptions
		/// <summary>
		/// Each description's text comes from the key Attribute.&lt;Identifier&gt;.Description. Its
		/// four flags are read elsewhere by attribute id; for example, SFCTextsCollector checks
		/// Hidden and EditorVisibilityHint.
		/// </summary>
		private SFCAttributeDescription CreateInitStepAttribute()
		{
			SFCAttributeDescription attr = new SFCAttributeDescription();
			attr.Id = GUID_ATTRIBUTE_INITSTEP;
			attr.ParentCategory = GUID_CATEGORY_SPECIFIC;
			attr.Identifier = "InitStep";
			attr.Description = Strings.GetString(TOKEN_ATTRIBUTE + ".InitStep." + TOKEN_DESCRIPTION);
			attr.Hidden = false;
			attr.ReadOnly = false;
			attr.EditorVisibilityHint = false;
			attr.MultiLineEdit = false;
			return attr;
		}

		private SFCAttributeDescription CreateNameAttribute()
		{
			SFCAttributeDescription attr = new SFCAttributeDescription();
			attr.Id = GUID_ATTRIBUTE_NAME;
			attr.ParentCategory = GUID_CATEGORY_COMMON;
			attr.Identifier = "Name";
			attr.Description = Strings.GetString(TOKEN_ATTRIBUTE + ".Name." + TOKEN_DESCRIPTION);
			attr.Hidden = false;
			attr.ReadOnly = false;
			attr.EditorVisibilityHint = false;
			attr.MultiLineEdit = false;
			return attr;
		}

		/// <summary>
		/// Comment is the only one of the twelve descriptions with MultiLineEdit set.
		/// </summary>
		private SFCAttributeDescription CreateCommentAttribute()
		{
			SFCAttributeDescription attr = new SFCAttributeDescription();
			attr.Id = GUID_ATTRIBUTE_COMMENT;
			attr.ParentCategory = GUID_CATEGORY_COMMON;
			attr.Identifier = "Comment";
			attr.Description = Strings.GetString(TOKEN_ATTRIBUTE + ".Comment." + TOKEN_DESCRIPTION);
			attr.Hidden = false;
			attr.ReadOnly = false;
			attr.EditorVisibilityHint = true;
			attr.MultiLineEdit = true;
			return attr;
		}

		/// <summary>
		/// Exclude is the only one of the twelve descriptions marked Hidden.
		/// </summary>
		private SFCAttributeDescription CreateExcludeAttribute()
		{
			SFCAttributeDescription attr = new SFCAttributeDescription();
			attr.Id = GUID_ATTRIBUTE_EXCLUDE;
			attr.ParentCategory = GUID_CATEGORY_COMMON;
			attr.Identifier = "Exclude";
			attr.Description = Strings.GetString(TOKEN_ATTRIBUTE + ".Exclude." + TOKEN_DESCRIPTION);
			attr.Hidden = true;
			attr.ReadOnly = false;
			attr.EditorVisibilityHint = false;
			attr.MultiLineEdit = false;
			return attr;
		}


		/// <summary>
		/// EditorVisibilityHint is true for Comment, Symbol, the two time attributes and the three
		/// action attributes, and false for the rest.
		/// </summary>
		private SFCAttributeDescription CreateSymbolAttribute()
		{
			SFCAttributeDescription attr = new SFCAttributeDescription();
			attr.Id = GUID_ATTRIBUTE_SYMBOL;
			attr.ParentCategory = GUID_CATEGORY_COMMON;
			attr.Identifier = "Symbol";
			attr.Description = Strings.GetString(TOKEN_ATTRIBUTE + ".Symbol." + TOKEN_DESCRIPTION);
			attr.Hidden = false;
			attr.ReadOnly = false;
			attr.EditorVisibilityHint = true;
			attr.MultiLineEdit = false;
			return attr;
		}

		private SFCAttributeDescription CreateQualifierAttribute()
		{
			SFCAttributeDescription attr = new SFCAttributeDescription();
			attr.Id = GUID_ATTRIBUTE_QUALIFIER;
			attr.ParentCategory = GUID_CATEGORY_SPECIFIC;
			attr.Identifier = "Qualifier";
			attr.Description = Strings.GetString(TOKEN_ATTRIBUTE + ".Qualifier." + TOKEN_DESCRIPTION);
			attr.Hidden = false;
			attr.ReadOnly = false;
			attr.EditorVisibilityHint = false;
			attr.MultiLineEdit = false;
			return attr;
		}

		private SFCAttributeDescription CreateParallelAttribute()
		{
			SFCAttributeDescription attr = new SFCAttributeDescription();
			attr.Id = GUID_ATTRIBUTE_PARALLEL;
			attr.ParentCategory = GUID_CATEGORY_SPECIFIC;
			attr.Identifier = "Parallel";
			attr.Description = Strings.GetString(TOKEN_ATTRIBUTE + ".Parallel." + TOKEN_DESCRIPTION);
			attr.Hidden = false;
			attr.ReadOnly = false;
			attr.EditorVisibilityHint = false;
			attr.MultiLineEdit = false;
			return attr;
		}

		private SFCAttributeDescription CreateMinTimeAttribute()
		{
			SFCAttributeDescription attr = new SFCAttributeDescription();
			attr.Id = GUID_ATTRIBUTE_MINTIME;
			attr.ParentCategory = GUID_CATEGORY_TIMES;
			attr.Identifier = "MinTime";
			attr.Description = Strings.GetString(TOKEN_ATTRIBUTE + ".MinTime." + TOKEN_DESCRIPTION);
			attr.Hidden = false;
			attr.ReadOnly = false;
			attr.EditorVisibilityHint = true;
			attr.MultiLineEdit = false;
			return attr;
		}

		private SFCAttributeDescription CreateMaxTimeAttribute()
		{
			SFCAttributeDescription attr = new SFCAttributeDescription();
			attr.Id = GUID_ATTRIBUTE_MAXTIME;
			attr.ParentCategory = GUID_CATEGORY_TIMES;
			attr.Identifier = "MaxTime";
			attr.Description = Strings.GetString(TOKEN_ATTRIBUTE + ".MaxTime." + TOKEN_DESCRIPTION);
			attr.Hidden = false;
			attr.ReadOnly = false;
			attr.EditorVisibilityHint = true;
			attr.MultiLineEdit = false;
			return attr;
		}

		private SFCAttributeDescription CreateMainActionAttribute()
		{
			SFCAttributeDescription attr = new SFCAttributeDescription();
			attr.Id = GUID_ATTRIBUTE_MAINACTION;
			attr.ParentCategory = GUID_CATEGORY_ACTIONS;
			attr.Identifier = "MainAction";
			attr.Description = Strings.GetString(TOKEN_ATTRIBUTE + ".MainAction." + TOKEN_DESCRIPTION);
			attr.Hidden = false;
			attr.ReadOnly = false;
			attr.EditorVisibilityHint = true;
			attr.MultiLineEdit = false;
			return attr;
		}

		private SFCAttributeDescription CreateEntryActionAttribute()
		{
			SFCAttributeDescription attr = new SFCAttributeDescription();
			attr.Id = GUID_ATTRIBUTE_ENTRYACTION;
			attr.ParentCategory = GUID_CATEGORY_ACTIONS;
			attr.Identifier = "EntryAction";
			attr.Description = Strings.GetString(TOKEN_ATTRIBUTE + ".EntryAction." + TOKEN_DESCRIPTION);
			attr.Hidden = false;
			attr.ReadOnly = false;
			attr.EditorVisibilityHint = true;
			attr.MultiLineEdit = false;
			return attr;
		}

		private SFCAttributeDescription CreateExitActionAttribute()
		{
			SFCAttributeDescription attr = new SFCAttributeDescription();
			attr.Id = GUID_ATTRIBUTE_EXITACTION;
			attr.ParentCategory = GUID_CATEGORY_ACTIONS;
			attr.Identifier = "ExitAction";
			attr.Description = Strings.GetString(TOKEN_ATTRIBUTE + ".ExitAction." + TOKEN_DESCRIPTION);
			attr.Hidden = false;
			attr.ReadOnly = false;
			attr.EditorVisibilityHint = true;
			attr.MultiLineEdit = false;
			return attr;
		}
		#endregion

		#region Attributes
		/// <summary>
		/// Stays null until CreateAttributes first handles a step, action association or
		/// transition; after that it is shared by every instance.
		/// </summary>
		private static StringDictionary _localizationSymbol = null;

		/// <summary>
		/// These tokens are joined with dots to form resource keys such as
		/// Attribute.Name.Description.
		/// </summary>
		public static readonly string TOKEN_CATEGORY = "Category";
		public static readonly string TOKEN_ATTRIBUTE = "Attribute";
		public static readonly string TOKEN_TITLE = "Title";
		public static readonly string TOKEN_DESCRIPTION = "Description";
		#endregion
	}

	#endregion

	#region SFC attribute factory manager
	/// <summary>
	/// Holds one instance of each plug-in type registered for the ISFCAttributeFactory interface's
	/// full name.
	/// </summary>
	internal class SFCAttributeFactoryManager
	{
		#region Design pattern
		private SFCAttributeFactoryManager()
		{
			// retrieve SFC attribute factory objects
			Guid[] guids = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ISFCAttributeFactory).FullName, null);
			foreach (Guid guid in guids)
			{
				// Instances that fail to be created are skipped silently, so one failing plug-in
				// does not stop the rest from loading; the instances are stored uncast, as object.
				try
				{
					_factories.Add(ComponentManager.Singleton.CreateInstance(guid));
				}
				catch
				{
				}
			}
		}
		#endregion

		#region Singleton
		public static SFCAttributeFactoryManager Singleton
		{
			get
			{
				// Built on the first get, which runs the plug-in scan, and reused on every later
				// get.
				if (s_singleton == null)
				{
					s_singleton = new SFCAttributeFactoryManager();
				}

				return s_singleton;
			}
		}
		#endregion

		#region Attributes
		public IList Factories
		{
			// Returns the live list rather than a copy.
			get { return _factories; }
		}
		#endregion

		#region Data
		private static SFCAttributeFactoryManager s_singleton;

		/// <summary>
		/// The field initializer runs before the constructor body, so the list already exists when
		/// the constructor adds factories.
		/// </summary>
		private LList<object> _factories = new LList<object>();
		#endregion
	}
	#endregion
}
