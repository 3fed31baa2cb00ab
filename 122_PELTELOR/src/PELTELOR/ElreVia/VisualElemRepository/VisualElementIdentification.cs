using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Identification of a visual element. This is the type of information which is exchanged between profile(s) and master repository.
	/// This object holds no data of the element itself (e.g. runtime information, project specific data, etc.).
	/// </summary>
	public class VisualElementIdentification : IVisualElementIdentification7, PELTELOR.ElreVia.Core.OnlineHelp.IHasAssociatedOnlineHelpTopic
	{
		/// <summary>
		/// Name of the source (e.g. library project).
		/// </summary>
		private IRepositorySource _src;
		/// <summary>
		/// Name of the profile.
		/// </summary>
		private IRepositoryProfile _profile;
		/// <summary>
		/// Category of the element.
		/// </summary>
		private string _stCategory;
		/// <summary>
		/// Name of the visual element type of this element.
		/// </summary>
		private string _stTypeName = string.Empty;
		/// <summary>
		/// The name of this element.
		/// </summary>
		private string _stName = string.Empty;
		/// <summary>
		/// Sub element types of this element (can be empty array).
		/// </summary>
		private string[] _SubElementTypes = new string[0];
		/// <summary>
		/// Small icons of this element. Must contain at least one and must be as many as sub element types (except only one element is provided).
		/// </summary>
		private Icon[] _smallIcons = new Icon[0];
		/// <summary>
		/// Large icons of this element. Must contain at least one and must be as many as sub element types (except only one element is provided).
		/// </summary>
		private Icon[] _largeIcons = new Icon[0];
		/// <summary>
		/// The name of the library this item is installed from.
		/// </summary>
		private string _stInstallationLibrary = string.Empty;
		/// <summary>
		/// Available inputs for this element (can be empty), may be filled after requesting this to the source repository, because allowed inputs are only knwon inside the library repository from which this is installed.
		/// </summary>
		private IVisualElementInputInformation[] _inputs = new IVisualElementInputInformation[0];
		/// <summary>
		/// The instance representing the generic tree of this element.
		/// </summary>
		private ITypeNodeTree _tntElement;
		/// <summary>
		/// Name of additonal needed libraries - if defined.
		/// </summary>
		private string[] _stsAddLibs = new string[0];
		/// <summary>
		/// The description to this element.
		/// </summary>
		private string _stDescription;
		/// <summary>
		/// The input names of this element.
		/// </summary>
		private string[] _stsInputNames;
		/// <summary>
		/// The element-type described as flag.
		/// </summary>
		private VisualElementType _elemType;
		/// <summary>
		/// The member in the element that carryies the subtype in case this is a sub element.
		/// </summary>
		private string _stSubElemMember;
		/// <summary>
		/// The available input events for this element.
		/// </summary>
		private AvailableInputEvent[] _availableEvents;
		/// <summary>
		/// number of guids to generate language model objects out of events (will be the same for all events)
		/// </summary>
		private int _nNumberOfLmGuids;
		/// <summary>
		/// The specifieed min paintbuffer size.
		/// </summary>
		private uint _iMinOfflinePaintBufferSize = DEFAULT_OFFLINE_PAINT_BUFFER_SIZE;

		/// <summary>
		/// Used when the signature has no usable MinimumOfflinePaintBufferSize attribute.
		/// </summary>
		internal static readonly uint DEFAULT_OFFLINE_PAINT_BUFFER_SIZE = 10000;
		private static readonly string ATTRIBUTE_DEFAULT_OFFLINE_PAINT_BUFFER_SIZE = "MinimumOfflinePaintBufferSize";
		
		private LocalizedEntity<string> _nameLocalization;
        private LocalizedEntity<string> _descriptionLocalization;
        private LocalizedEntity<string> _categoryLocalization;
        private LocalizedEntity<string[]> _subElementsLocalization;

		private bool _bVisible = true;

		private int _iSortFlag;
		private string _stVisualElemDelegateGuid;

		private Hashtable _htAttributes = new Hashtable();
		private Hashtable _htInterfaces = new Hashtable();

        /// <summary>
        /// Constructor of VisualElementIdentification.
        /// For testing purposes only!
        /// </summary>
        public VisualElementIdentification()
        {
        }
		
        /// <summary>
        /// Constructor of VisualElementIdentification.
        /// </summary>
        /// <param name="signElement">The signature containing the declaration and implementation of the element.</param>
        /// <param name="stLibName">The name of library this visual element comes from.</param>
        /// <param name="stsDepLibs">Optional array of names of libraries needed by this visual element.</param>
        /// <returns>void</returns>
		public VisualElementIdentification(ISignature signElement, string stLibName, string[] stsDepLibs)
		{
			if (signElement == null)
			{
				throw new System.ArgumentNullException("signElement");
			}
			if (stLibName == null)
			{
				throw new System.ArgumentNullException("stLibName");
			}
			if (stLibName.Length == 0)
			{
				throw new System.ArgumentException("stLibName");
			}
			if (stsDepLibs == null)
			{
				throw new System.ArgumentNullException("stsDepLibs");
			}

			VisualElementSignatureWrapper w = new VisualElementSignatureWrapper(signElement);

            // don't process invalid signatures
			if (!w.Valid)
			{
				throw new ArgumentException("No valid Visual element", "signElement");
			}
			
			// Must be assigned before the TextLocalizationHelper is created further down, because
			// that helper is built from this name.
			this._stInstallationLibrary = stLibName;
			this._smallIcons = w.SmallIcons;
			this._largeIcons = w.LargeIcons;
			this._stName = w.ElementName;
			this._stTypeName = w.TypeName;
			// Also builds the per-language sub element names. This step needs the raw types in
			// place before the localization is built.
			this.AssignSubElementTypes(w.SubTypes);
			this._stCategory = w.Category;
			// These inputs may later be narrowed or replaced by AssignInputs.
			this._inputs = w.AllowedInputs;
			this._stDescription = w.Description;
			this._elemType = w.Type;
			this._stSubElemMember = w.SubTypeMember;
			this._tntElement = Common.TypeNodeTreeGenerator.Generate(signElement);
			this._stsAddLibs = stsDepLibs;
			this._availableEvents = w.AvailableInputEvents;
			this._nNumberOfLmGuids = w.NumberOfLmGuids;
			this._iSortFlag = w.SortFlag;
			this._stVisualElemDelegateGuid = w.VisualElemDelegateGuid;
			this._bVisible = w.ElementVisible;

			string stMinOfflineBuffSize;
			// The signature attribute name is matched exactly here, not through the lowercased
			// table filled below.
			if (signElement.HasAttribute(VisualElementIdentification.ATTRIBUTE_DEFAULT_OFFLINE_PAINT_BUFFER_SIZE))
			{
				stMinOfflineBuffSize = signElement.GetAttributeValue(VisualElementIdentification.ATTRIBUTE_DEFAULT_OFFLINE_PAINT_BUFFER_SIZE);
				if (!string.IsNullOrEmpty(stMinOfflineBuffSize))
				{
					try
					{
						// Values that uint.Parse cannot take leave the default of 10000 in place.
						// Examples are "-5", "5000000000" (beyond uint.MaxValue) and "abc".
						this._iMinOfflinePaintBufferSize = uint.Parse(stMinOfflineBuffSize);
					}
					catch (Exception)
					{
					}
				}
			}

            TextLocalizationHelper localizer = new TextLocalizationHelper(_stInstallationLibrary);
            foreach (string s in signElement.Attributes)
            {
                // These comparisons are exact and case-sensitive. Every attribute is still stored
                // under its lowercased name below.
                if (s == "NameTextId")
                {
                    FillLocalizationByAttributes(s, localizer, signElement, ref _nameLocalization);
                }
                else if (s == "DescriptionTextId")
                {
                    FillLocalizationByAttributes(s, localizer, signElement, ref _descriptionLocalization);
                }
                else if (s == "Category")
                {
                    FillLocalizationByAttributes(s, localizer, signElement, ref _categoryLocalization);
                }
                // Two attribute names that differ only in case make Hashtable.Add throw, and
                // construction fails.
                _htAttributes.Add(s.ToLowerInvariant(), signElement.GetAttributeValue(s));
            }
			if (signElement is ISignature2)
			{
				IExpression[] exps = ((ISignature2)signElement).InterfaceExpressions;
				if (null != exps && 0 < exps.Length)
				{
					foreach (IExpression exp in exps)
					{
						// Interfaces are stored as a set with null values. A repeated lowercased
						// expression text throws.
						_htInterfaces.Add(exp.ToString().ToLowerInvariant(), null);
					}
				}
			}
			
			System.Diagnostics.Debug.Assert(this._tntElement != null);
			System.Diagnostics.Debug.Assert(this.SubElementTypes != null && this.SmallIcons != null && this.LargeIcons != null);
			// Icons come either one small and one large per sub type, or exactly one of each when
			// there are no sub types. For example, 3 sub types need 3 small and 3 large icons.
			System.Diagnostics.Debug.Assert(((this.SubElementTypes.Length == this.SmallIcons.Length) && (this.SmallIcons.Length == this.LargeIcons.Length)) || (this.SubElementTypes.Length == 0 && this.SmallIcons.Length == 1 && this.LargeIcons.Length == 1));
		}

        private void FillLocalizationByAttributes(string stAttribute, TextLocalizationHelper localizer, ISignature sign, ref LocalizedEntity<string> localizedString)
        {
            string defaultString;
            var dictLoc = localizer.GetAllLanguageTexts(sign.GetAttributeValue(stAttribute), out defaultString);
            localizedString = new LocalizedEntity<string>(dictLoc, defaultString);
        }

        /// <summary>
        /// With no sub types there is no sub element localization, and LocalizedSubElementTypes
        /// returns the empty array. Otherwise the raw type names array is the fallback for every
        /// language.
        /// </summary>
        private void AssignSubElementTypes(KeyValuePair<string, LocalizedEntity<string>>[] subElements)
        {
            System.Diagnostics.Debug.Assert(subElements != null);

            if (subElements.Length == 0)
            {
                this._SubElementTypes = new string[0];
                this._subElementsLocalization = null;
            }
            else
            {
                this._SubElementTypes = new string[subElements.Length];
                int i;
                for (i = 0; i < subElements.Length; i++)
                {
                    this._SubElementTypes[i] = subElements[i].Key;
                }
                Dictionary<string, string[]> dictLanguage2SubElements = UniformifyLocalizableTexts(subElements);
                this._subElementsLocalization = new LocalizedEntity<string[]>(dictLanguage2SubElements, _SubElementTypes);
            }
        }

        /// <summary>
        /// Turns per-element language texts into one array per language, where slot i holds the
        /// name of sub element i. Example: with Bar {en:"Bars"} and Pie without localization, en
        /// becomes ["Bars","Pie"].
        /// </summary>
        private Dictionary<string, string[]> UniformifyLocalizableTexts(KeyValuePair<string, LocalizedEntity<string>>[] subElements)
        {
            Dictionary<string, string[]> dictLanguage2SubElements = new Dictionary<string, string[]>(LocalizationLanguages.LanguageComparer);

            for (int i = 0; i < subElements.Length; i++)
            {
                KeyValuePair<string, LocalizedEntity<string>> subElement = subElements[i];
                Dictionary<string, string> dictLanguage2LocName = ((subElement.Value != null) ? subElement.Value.GetAllLanguageEntries() : null);
                if (dictLanguage2LocName != null)
                {
                    string[] locSubTypes;
                    foreach (KeyValuePair<string, string> pair in dictLanguage2LocName)
                    {
                        if (!dictLanguage2SubElements.TryGetValue(pair.Key, out locSubTypes))
                        {
                            // A language first seen at element i gets slots 0 to i-1 filled from
                            // the defaults of those elements. Example: Bar {en, default "Bar"} and
                            // Pie {en, de:"Torte"} give de ["Bar","Torte"].
                            locSubTypes = new string[subElements.Length];
                            dictLanguage2SubElements.Add(pair.Key, locSubTypes);
                            for (int j = 0; j < i; j++)
                            {
                                System.Diagnostics.Debug.Assert(locSubTypes[j] == null);
                                KeyValuePair<string, LocalizedEntity<string>> subElem = subElements[j];
                                locSubTypes[j] = GetBestPossibleDefaultLocalization(subElem);
                            }
                        }
                        locSubTypes[i] = pair.Value;
                    }
                    foreach (KeyValuePair<string, string[]> langEntry in dictLanguage2SubElements)
                    {
                        if (langEntry.Value[i] == null)
                        {
                            langEntry.Value[i] = GetBestPossibleDefaultLocalization(subElement);
                        }
                    }
                }
                else
                {
                    // A sub element without a language dictionary fills its slot in every language
                    // seen so far.
                    foreach (KeyValuePair<string, string[]> pair in dictLanguage2SubElements)
                    {
                        pair.Value[i] = GetBestPossibleDefaultLocalization(subElement);
                    }
                }
            }

            return dictLanguage2SubElements;
        }

        /// <summary>
        /// Prefers the default text of the entity and falls back to the sub type name.
        /// </summary>
        private string GetBestPossibleDefaultLocalization(KeyValuePair<string, LocalizedEntity<string>> subElementEntry)
        {
            if (subElementEntry.Value == null)
            {
                return subElementEntry.Key;
            }
            if (subElementEntry.Value.GetDefault() != null)
            {
                return subElementEntry.Value.GetDefault();
            }
            return subElementEntry.Key;
        }

		#region Hidden methods
		/// <summary>
		/// [hidden member]
		/// </summary>
		internal uint GetMinOfflinePaintBufferSize()
		{
			return this._iMinOfflinePaintBufferSize;
		}

		#endregion

		#region IVisualElementIdentification members

		/// <summary>
		/// Available inputs for this element (can be empty), may be filled after requesting this to the source repository, because allowed inputs are only knwon inside the library repository from which this is installed.
		/// </summary>
		public IVisualElementInputInformation[] AvailableInputs
		{
			get
			{
				return _inputs;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("AvailableInputs");
				}
				_inputs = value;
			}
		}

		/// <summary>
		/// This is not known by the item. It must be set by the requesting source (library: null; master:seek library; profile: seek profile or master) and should not be allowed to be accessed without setting before.
		/// </summary>
		public IRepositorySource Source
		{
			get
			{
				// This getter throws until a source is set. Internal code reads the field through
				// _Source, which has no such check.
				if (null == this._src)
				{
					throw new InvalidOperationException("Access to Source is not allowed when it is not yet set.");
				}
				return this._src;
			}
			set
			{
				this._src = value;
			}
		}
		/// <summary>
		/// Sub element types of this element (can be empty array).
		/// </summary>
		public string[] SubElementTypes
		{
			get
			{
				return this._SubElementTypes;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("SubElementTypes");
				}
				_SubElementTypes = value;
			}
		}
		/// <summary>
		/// Small icons of this element. Must contain at least one and must be as many as sub element types (except only one element is provided).
		/// </summary>
		public Icon[] SmallIcons
		{
			get
			{
				return _smallIcons;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("SmallIcons");
				}
				_smallIcons = value;
			}
		}
		/// <summary>
		/// The name of the library this element is part of.
		/// </summary>
		public string InstallationLibrary
		{
			get
			{
				return _stInstallationLibrary;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("InstallationLibrary");
				}
				_stInstallationLibrary = value;
			}
		}
		/// <summary>
		/// The name of this element.
		/// </summary>
		public string Name
		{
			get
			{
				return _stName;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Name");
				}
				_stName = value;
			}
		}
		/// <summary>
		/// Large icons of this element. Must contain at least one and must be as many as sub element types (except only one element is provided).
		/// </summary>
		public Icon[] LargeIcons
		{
			get
			{
				return _largeIcons;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("LargeIcons");
				}
				_largeIcons = value;
			}
		}
		/// <summary>
		/// Name of the visual element type of this element.
		/// </summary>
		public string TypeName
		{
			get
			{
				return _stTypeName;
			}
			set
			{
				if (null == value)
				{
					throw new ArgumentNullException("TypeName");
				}
				_stTypeName = value;
			}
		}

		/// <summary>
		/// Category of this element.
		/// </summary>
		public string Category
		{
			get
			{
                string locCategory;
                if ((_categoryLocalization != null) && ((locCategory = _categoryLocalization.GetLocalization()) != null))
                {
                    return locCategory;
                }
                return _stCategory;
			}
		}

		/// <summary>
		/// The element description
		/// </summary>
		public string Description
		{
			get
			{
                string locDesc;
                if ((_descriptionLocalization != null) && ((locDesc = _descriptionLocalization.GetLocalization()) != null))
                {
                    return locDesc;
                }
                return _stDescription;
			}
		}
		/// <summary>
		/// The element as generic tree
		/// </summary>
		public ITypeNodeTree GenericElementTree
		{
			get
			{
				return _tntElement;
			}
		}
		/// <summary>
		/// The member in the element that carryies the subtype in case this is a sub element
		/// </summary>
		public string SubElementMember
		{
			get
			{
				return _stSubElemMember;
			}
		}
		/// <summary>
		/// The element type, described as property-flags.
		/// </summary>
		public VisualElementType ElementType
		{
			get
			{
				return _elemType;
			}
		}
		/// <summary>
		/// Version management is currently not supported.
		/// Dummy has to return null.
		/// </summary>
		public IVersion Version
		{
			get
			{
				return null;
			}
		}
		#endregion

		#region IVisualElementIdentification Members
		/// <summary>
		/// Gives internal code access to the source without the exception thrown by Source when it
		/// is unset.
		/// </summary>
		internal IRepositorySource _Source
		{
			get
			{
				return _src;
			}
			set
			{
				_src = value;
			}
		}
		/// <summary>
		/// Reading this property also rebuilds _stsInputNames from _inputs. After that,
		/// AssignInputs matches on those exact names.
		/// </summary>
		internal VisualElementPersistentInfo ForPersistency
		{
			get
			{
				VisualElementPersistentInfo vepi = new VisualElementPersistentInfo();
                // Saves default texts, not texts of the current language. Name, unlike Category
                // and Description, is taken from the raw field.
                vepi.Category = ((_categoryLocalization != null) ? _categoryLocalization.GetDefault() : _stCategory);
				vepi.LibDisplayName = InstallationLibrary;
				vepi.SubTypes = SubElementTypes;
				vepi.TypeName = TypeName;
				vepi.Name = this._stName;
				vepi.Description = ((_descriptionLocalization != null) ? _descriptionLocalization.GetDefault() : _stDescription);
				vepi.TypeNodeTree = this._tntElement;
				vepi.SubElemMember = this._stSubElemMember;
				vepi.Type = this._elemType;

				// Only input names are persisted. The input objects are reattached through
				// AssignInputs after a restore.
				ArrayList al = new ArrayList();
				foreach (IVisualElementInputInformation vi in _inputs)
				{
					al.Add(vi.Name);
				}
				this._stsInputNames = new string[al.Count];
				al.CopyTo(_stsInputNames);
				vepi.Inputs = this._stsInputNames;

				vepi.AdditionalLibraries = _stsAddLibs;
				vepi.AvailableEvents = _availableEvents;
				vepi.NumberOfLmGuids = _nNumberOfLmGuids;
				vepi.SortFlag = _iSortFlag;
				vepi.VisualElemDelegate = _stVisualElemDelegateGuid;
				vepi.Attributes = _htAttributes;
				vepi.Interfaces = _htInterfaces;
				vepi.Visible = _bVisible;
				vepi.MinimalPaintBufferSize = _iMinOfflinePaintBufferSize;

                vepi.NameLocalization = (_nameLocalization != null) ? _nameLocalization.GetAllLanguageEntries() : null;
                vepi.DescLocalization = (_descriptionLocalization != null) ? _descriptionLocalization.GetAllLanguageEntries() : null;
                vepi.CategoryLocalization = (_categoryLocalization != null) ? _categoryLocalization.GetAllLanguageEntries() : null;
				vepi.SubElementLocalization = (_subElementsLocalization != null) ? _subElementsLocalization.GetAllLanguageEntries() : null;

                return vepi;
			}
			// _inputs is not touched here. Until AssignInputs runs, AvailableInputs still returns
			// whatever it held before.
			set
			{
				System.Diagnostics.Debug.Assert(null != value);

				this._stCategory = value.Category;
				this._stInstallationLibrary = value.LibDisplayName;
				this._SubElementTypes = value.SubTypes;
				this._stTypeName = value.TypeName;
				this._stName = value.Name;
				this._tntElement = value.TypeNodeTree;
				this._stsInputNames = value.Inputs;
				this._stDescription = value.Description;
				this._elemType = value.Type;
				this._stSubElemMember = value.SubElemMember;
				this._stsAddLibs = value.AdditionalLibraries;
				this._availableEvents = value.AvailableEvents ;
				this._nNumberOfLmGuids = value.NumberOfLmGuids;
				this._iSortFlag = value.SortFlag;
				this._stVisualElemDelegateGuid = value.VisualElemDelegate;
				this._htAttributes = value.Attributes;
				this._htInterfaces = value.Interfaces;
				this._iMinOfflinePaintBufferSize = value.MinimalPaintBufferSize;

				this._bVisible = value.Visible;

                this._nameLocalization = (value.NameLocalization != null) ? new LocalizedEntity<string>(value.NameLocalization, _stName) : null;
                this._descriptionLocalization = (value.DescLocalization != null) ? new LocalizedEntity<string>(value.DescLocalization, _stDescription) : null;
                this._categoryLocalization = (value.CategoryLocalization != null) ? new LocalizedEntity<string>(value.CategoryLocalization, _stCategory) : null;
                // The restored raw sub types array is also the fallback for every language of the
                // sub element names.
                this._subElementsLocalization = (value.SubElementLocalization != null) ? new LocalizedEntity<string[]>(value.SubElementLocalization, _SubElementTypes) : null;
			}
		}

		/// <summary>
		/// Keeps the entries of inputsAll that this element refers to, in the order of inputsAll.
		/// Stored names, when present, take priority over the current inputs. If both are empty,
		/// the result is empty.
		/// </summary>
		internal void AssignInputs(IVisualElementInputInformation[] inputsAll)
		{
			ArrayList al = new ArrayList();
			foreach (IVisualElementInputInformation viAll in inputsAll)
			{
				if (null != _stsInputNames && 0 < _stsInputNames.Length)
				{
					// Array.IndexOf uses default string equality, so this match is case-sensitive.
					if (-1 != Array.IndexOf<string>(_stsInputNames, viAll.Name))
					{
						al.Add(viAll);
					}
				}
				else
				if (null != _inputs && 0 < _inputs.Length)
				{
					foreach (IVisualElementInputInformation viPre in _inputs)
					{
						// This match ignores case. Each current input with a matching name adds
						// the entry once more.
						if (0 == string.Compare(viPre.Name,viAll.Name,StringComparison.OrdinalIgnoreCase))
						{
							al.Add(viAll);
						}
					}
				}
			}
			this._inputs = new IVisualElementInputInformation[al.Count];
			al.CopyTo(this._inputs);
			// Cleared so that later calls match against the inputs just assigned.
			this._stsInputNames = new string[0];
		}

		#endregion

		#region IVisualElementIdentification2 Members

		/// <summary>
		/// Gets the additional libraries needed.
		/// </summary>
		public string[] AdditionalLibrariesToLoad
		{
			get
			{
				return this._stsAddLibs;
			}
		}
		#endregion

		#region IVisualElementsIndentification3 members
		/// <summary>
		/// The available input events
		/// </summary>
		public IAvailableInputEvent[] AvailableInputEvents
		{
			get
			{
				return this._availableEvents;
			}
		}
		/// <summary>
		/// Get number of guids to generate language model objects out of events (will be the same for all events)
		/// </summary>
		public int NumberOfLanguageModelGuids
		{
			get
			{
				return this._nNumberOfLmGuids;
			}
		}
		#endregion

		#region IVisualElementIdentification4 members
		public int GetSortFlag()
		{
			return this._iSortFlag;
		}
		#endregion

		#region IVisualElementsIndentification5 members
		/// <summary>
		/// Get the GUID-string to define the delegate of an visual element
		/// </summary>
		public string GetVisualElemDelegateGuid()
		{
			return _stVisualElemDelegateGuid;
		}
		#endregion

		#region IVisualElementsIndentification6 members
		/// <summary>
		/// Gets the visibility behavior of this element
		/// </summary>
		public bool Visible
		{
			get
			{
				return this._bVisible;
			}
		}
		#endregion

		#region IVisualElementIdentification7 Members

		/// <summary>
		/// Gets the profile from which this element is installed from.
		/// This is not known by the item.
		///  It must be set by the requesting source (library: null; master:seek install profile; profile: itself) and should not be allowed to be accessed without setting before.
		/// </summary>
		public IRepositoryProfile InstallationProfile
		{
			get
			{
				// Unlike VisualElementInputInformation, this getter throws instead of returning
				// null while no profile is set.
				if (null == this._profile)
				{
					throw new InvalidOperationException("Access to InstallationProfile is not allowed when it is not yet set.");
				}
				return this._profile;
			}
			set
			{
				this._profile = value;
			}
		}
		#endregion
		
		#region IVisualElementsIntroSpection members

		/// <summary>
		/// Returns whether an attribute with this name was declared for this element.
		/// </summary>
		public bool HasAttribute(string stAttribute)
		{
			return this._htAttributes.ContainsKey(stAttribute.ToLowerInvariant());
		}

		/// <summary>
		/// Returns the value of an attribute or null, if it was not declared.
		/// </summary>
		public string GetAttributeValue(string stAttribute)
		{
			string stResult = null;
			if (this.HasAttribute(stAttribute))
			{
				stResult = (string)this._htAttributes[stAttribute.ToLowerInvariant()];
			}
			return stResult;
		}

		/// <summary>
		/// Saves the localized name of this element.
		/// </summary>
		public string LocalizedName
		{
			get
			{
                string locName;
                if ((_nameLocalization != null) && ((locName = _nameLocalization.GetLocalization()) != null))
                {
                    return locName;
                }
                return _stName;
			}
		}
		#endregion

		#region IVisualElementsIntroSpection2 Members
		/// <summary>
		/// Returns whether this element implements a specific interface (indicated by a name).
		/// This is useful for advanced features of the visualization profile (like selecting the same color for all elements which implement a specific interface).
		/// </summary>
		public bool IsInterfaceImplemented(string stInterface)
		{
			return this._htInterfaces.ContainsKey(stInterface.ToLowerInvariant());
		}
		#endregion

		#region IVisualElementIdentification7 Members

		/// <summary>
        /// Saves the localized sub element names of this element.
		/// </summary>
		public string[] LocalizedSubElementTypes
		{
			get
			{
                // An empty or missing array is returned as is, without consulting any
                // localization.
                if (_SubElementTypes == null || _SubElementTypes.Length == 0)
                    return _SubElementTypes;
                string[] locNames;
                if ((_subElementsLocalization != null) && ((locNames = _subElementsLocalization.GetLocalization()) != null))
                {
                    return locNames;
                }
                return _SubElementTypes;
			}
		}

		#endregion

        /// <summary>
        /// Drops all cached localized texts, including the sub element names, so the next reads
        /// resolve against the current language.
        /// </summary>
        internal void InvalidateLocalization()
        {
            if (_categoryLocalization != null)
                _categoryLocalization.Invalidate();
            if (_descriptionLocalization != null)
                _descriptionLocalization.Invalidate();
            if (_nameLocalization != null)
                _nameLocalization.Invalidate();
            if (_subElementsLocalization != null)
                _subElementsLocalization.Invalidate();
        }

		#region IHasAssociatedOnlineHelpTopic Members

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			// The attribute name is matched ignoring case. An empty value is treated like a
			// missing one.
			string url = GetAttributeValue("ExplicitOnlineHelpUrl");
			if (!string.IsNullOrEmpty(url))
				return url;

			return null;
		}
		#endregion
	}
}
