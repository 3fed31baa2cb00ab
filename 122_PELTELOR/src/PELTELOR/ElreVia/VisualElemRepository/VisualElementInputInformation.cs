using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// This represents some specific information about an input (=usage) of a visual element.
	/// Due to the fact that inputs are recognized on language model level, this object represents
	/// information of a signature. At the moment it represents a helper class which wraps up this sigantures (which may be declaration, implementation or both).
	/// </summary>
	public class VisualElementInputInformation : IVisualElementInputInformation6
	{
		private string _stName;
		private string _stDesc;
		private string _stType;
		private ITypeNodeTree _tntInput; 
		private string _stCategory;
		private string[] _stsAdditionalLibs = new string[0];
		private IRepositorySource _src;
		private IRepositoryProfile _profile;
		private VisualElementInputMethod[] _methods = new VisualElementInputMethod[0];
		private Hashtable _htAttributes = new Hashtable();
		private Hashtable _htInterfaces = new Hashtable();
		private string _stInstallationLib;

		private LocalizedEntity<string> _nameLocalization;
		private LocalizedEntity<string> _categoryLocalization;
		private LocalizedEntity<string> _descriptionLocalization;

        /// <summary>
        /// Constructor of VisualElementInputInformation.
        /// For testing purposes only!
        /// </summary>
        public VisualElementInputInformation()
        {
        }
		
        /// <summary>
        /// Constructor of VisualElementInputInformation.
        /// </summary>
        /// <param name="signInput">The signature containing the declaration and implementation of the input.</param>
        /// <param name="stLibName">The name of the library this input is installed.</param>
        /// <param name="stsAddLibs">An optional array containing additional library names needed by this input.</param>
        /// <returns>void</returns>
		public VisualElementInputInformation(ISignature signInput, string stLibName, string[] stsAddLibs)
		{
			if (signInput == null)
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
			if (stsAddLibs == null)
			{
				throw new System.ArgumentNullException("stsAddLibs");
			}

			VisualElementInputSignatureWrapper w = new VisualElementInputSignatureWrapper(signInput);

			if (!w.Valid)
			{
				throw new ArgumentException("No valid Input","signInput");
			}
			
			// Must be assigned before the TextLocalizationHelper below is created, because that
			// helper is built from the installation library name.
			_stInstallationLib = stLibName;

			_stName = w.Name;
			_stDesc = w.Description;
			_stType = w.TypeName;
			_stCategory = w.Category;
			_stsAdditionalLibs = stsAddLibs;

			// The generic tree is generated from the raw signature, not from the wrapper.
			_tntInput = Common.TypeNodeTreeGenerator.Generate(signInput);
			_methods = w.Methods;

            TextLocalizationHelper localizer = new TextLocalizationHelper(_stInstallationLib);
            foreach (string s in signInput.Attributes)
            {
                // These comparisons are exact and case-sensitive. An attribute spelled
                // "nametextid" is still stored below, but it is not localized.
                if (s == "NameTextId")
                {
                    // The value of the NameTextId attribute serves as the text id. For Category,
                    // the attribute value itself is used as the text id.
                    FillLocalizationByAttributes(s, localizer, signInput, ref _nameLocalization);
                }
                else if (s == "Category")
                {
                    FillLocalizationByAttributes(s, localizer, signInput, ref _categoryLocalization);
                }
                else if (s == "DescriptionTextId")
                {
                    FillLocalizationByAttributes(s, localizer, signInput, ref _descriptionLocalization);
                }
                // Keys are lowercased so that HasAttribute and GetAttributeValue ignore case. Two
                // attributes whose names differ only in case make Hashtable.Add throw, and
                // construction fails.
                _htAttributes.Add(s.ToLowerInvariant(), signInput.GetAttributeValue(s));
            }
			// Signatures that do not implement ISignature2 leave the interface table empty.
			if (signInput is ISignature2)
			{
				IExpression[] exps = ((ISignature2)signInput).InterfaceExpressions;
				if (exps != null && 0 < exps.Length)
				{
					foreach (IExpression exp in exps)
					{
						// The table is used as a set, so every value is null. Two interface
						// expressions with the same lowercased text make Add throw.
						_htInterfaces.Add(exp.ToString().ToLowerInvariant(), null);
					}
				}
			}
		}

        /// <summary>
        /// Looks up all language texts for the text id held in the attribute, together with the
        /// default text, and replaces the given entity.
        /// </summary>
        private void FillLocalizationByAttributes(string stAttribute, TextLocalizationHelper localizer, ISignature sign, ref LocalizedEntity<string> localizedString)
        {
            string defaultString;
            var dictLoc = localizer.GetAllLanguageTexts(sign.GetAttributeValue(stAttribute), out defaultString);
            localizedString = new LocalizedEntity<string>(dictLoc, defaultString);
        }

        #region IVisualElementInputInformation Members

		/// <summary>
		/// This object could not know the source (e.g. profile, master repository). When a user
		/// requests this item this member is set to the corresponding instance.
		/// </summary>
		public IRepositorySource Source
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
		/// The source code documention (user hints to this input).
		/// </summary>
		public string Description
		{
			get
			{
                string locDesc;
                // The fallback order is: text for the current language, then the neutral language,
                // then the default text, and finally the raw value from the signature.
                if ((_descriptionLocalization != null) && ((locDesc = _descriptionLocalization.GetLocalization()) != null))
                {
                    return locDesc;
                }
                return _stDesc;
			}
		}
		/// <summary>
		/// The name of the library this element is part of.
		/// </summary>
		public string InstallationLibrary
		{
			get
			{
				return _stInstallationLib;
			}
		}
		/// <summary>
		/// The name of this input.
		/// Must be unique together with type name and must be the name of the signature.
		/// </summary>
		public string Name
		{
			get
			{
				return _stName;
			}
		}
		/// <summary>
		/// The type name of the function implementing this input.
		/// Must be unique together with the name and must be the name of the input signature.
		/// </summary>
		public string TypeName
		{
			get
			{
				return _stType;
			}
		}
		/// <summary>
		/// Some generic node tree expressing the input signature.
		/// </summary>
		public ITypeNodeTree GenericInputTree
		{
			get
			{
				return _tntInput;
			}
		}
		/// <summary>
		/// A category which may be categorized by some kind of colour (colours can be set within the customizing dialog).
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
		/// Should return null (no versioning support at the moment).
		/// </summary>
		public IVersion Version
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Saves the default texts, not the texts of the current language, so a restored object
		/// does not take one language as its base. The Hashtable and array instances are passed on
		/// as they are, not copied.
		/// </summary>
		internal VisualElementInputPersistentInfo ForPersistency
		{
			get
			{
				return new VisualElementInputPersistentInfo()
				 {
                     Category = _categoryLocalization != null ? _categoryLocalization.GetDefault() : _stCategory,
					 TypeName = _stType,
                     Name = _nameLocalization != null ? _nameLocalization.GetDefault() : _stName,
					 LibDisplayName = this._stInstallationLib,
					 TypeNodeTree = _tntInput,
                     Description = _descriptionLocalization != null ? _descriptionLocalization.GetDefault() : _stDesc,
					 AdditionalLibraries = _stsAdditionalLibs,
					 Methods = _methods,
					 Attributes = _htAttributes,
					 Interfaces = _htInterfaces,
                     NameLocalization = (_nameLocalization != null) ? _nameLocalization.GetAllLanguageEntries() : null,
                     CategoryLocalization = (_categoryLocalization != null) ? _categoryLocalization.GetAllLanguageEntries() : null,
                     DescriptionLocalization = (_descriptionLocalization != null) ? _descriptionLocalization.GetAllLanguageEntries() : null
				 };
			}
			// Source and InstallationProfile are not part of the persisted info and keep their
			// current values. Debug.Assert has no effect in release builds.
			set
			{
				System.Diagnostics.Debug.Assert(value != null);

				this._stName =  value.Name;
				this._stType = value.TypeName;
				this._stInstallationLib = value.LibDisplayName;
				this._stCategory = value.Category;
				this._stDesc = value.Description;
				this._tntInput = value.TypeNodeTree;
				this._stsAdditionalLibs = value.AdditionalLibraries;
				this._methods = value.Methods;
				this._htAttributes = value.Attributes;
				this._htInterfaces = value.Interfaces;
                // The restored default text becomes the fallback of each localization entity. A
                // missing language dictionary means there is no localization at all.
                this._nameLocalization = (value.NameLocalization != null) ? new LocalizedEntity<string>(value.NameLocalization, _stName) : null;
                this._categoryLocalization = (value.CategoryLocalization != null) ? new LocalizedEntity<string>(value.CategoryLocalization, _stCategory) : null;
                this._descriptionLocalization = (value.DescriptionLocalization != null) ? new LocalizedEntity<string>(value.DescriptionLocalization, _stDesc) : null;
			}
		}

		#endregion

		#region IVisualElementInputInformation2 Members

		/// <summary>
		/// Name of additional library this input needs.
		/// </summary>
		public string[] AdditionalLibrariesToLoad
		{
			get
			{
				return _stsAdditionalLibs;
			}
		}
		#endregion
		#region IVisualElementInputInformation3 Members

		/// <summary>
		/// The implemented methods of this signature.
		/// </summary>
		public IVisualElementInputMethod[] ImplementedMethods
		{
			get
			{
				return _methods;
			}
		}
		#endregion
		#region IVisualElementInputInformation4 Members

		/// <summary>
		/// This object could not know the installation profile When a user
		/// requests this item this member is set to the corresponding profile.
		/// </summary>
		public IRepositoryProfile InstallationProfile
		{
			get
			{
				return _profile;
			}
			internal set
			{
				_profile = value;
			}
		}
		#endregion
		
		#region IVisualElementInputIntrospection Members

		/// <summary>
		/// Returns whether an attribute with this name was declared for this input.
		/// </summary>
		public bool HasAttribute(string stAttribute)
		{
			// A null stAttribute throws a NullReferenceException here.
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
				// This also returns null for an attribute that was declared with a null value.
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

		#region IVisualElementInputIntrospection2 Members
		/// <summary>
		/// Returns whether this element implements a specific interface (indicated by a name).
		/// This is useful for advanced features of the visualization profile (like selecting the same color for all elements which implement a specific interface).
		/// </summary>
		public bool IsInterfaceImplemented(string stInterface)
		{
			return _htInterfaces.ContainsKey(stInterface.ToLowerInvariant());
		}
		#endregion

        /// <summary>
        /// Drops the cached localized texts, so the next read resolves again against the current
        /// LocalizationLanguages.SpecificLanguage.
        /// </summary>
        internal void InvalidateLocalization()
        {
            if (_categoryLocalization != null)
                _categoryLocalization.Invalidate();
            if (_descriptionLocalization != null)
                _descriptionLocalization.Invalidate();
            if (_nameLocalization != null)
                _nameLocalization.Invalidate();
        }
	}

    /// <summary>
    /// Holds one value per language plus a default. The value chosen for the current language is
    /// cached until Invalidate is called.
    /// </summary>
    internal class LocalizedEntity<T>
    {
        Dictionary<string, T> _dictLanguage2Entry = null;
        T _Default;
        T _Localization;

        internal LocalizedEntity(Dictionary<string, T> dictLanguage2Entry, T defaultValue)
        {
            if (dictLanguage2Entry != null)
            {
                // Lookups must use LanguageComparer, so a dictionary built with another comparer
                // is copied. A dictionary that already uses it is shared, and
                // GetAllLanguageEntries returns that same instance.
                if (!object.ReferenceEquals(dictLanguage2Entry.Comparer, LocalizationLanguages.LanguageComparer))
                {
                    dictLanguage2Entry = new Dictionary<string, T>(dictLanguage2Entry, LocalizationLanguages.LanguageComparer);
                }
            }
            _dictLanguage2Entry = dictLanguage2Entry;
            _Default = defaultValue;
        }

        internal T GetLocalization()
        {
            // Without a dictionary the result stays null and callers fall back to their raw field.
            // With a null default and no matching language, the lookup is repeated on every call.
            if (object.ReferenceEquals(_Localization, null))
            {
                if (_dictLanguage2Entry != null)
                {
                    // On a miss, TryGetValue resets _Localization to default(T), so the next
                    // lookup starts from null again.
                    if (_dictLanguage2Entry.TryGetValue(LocalizationLanguages.SpecificLanguage, out _Localization))
                        return _Localization;
                    if (_dictLanguage2Entry.TryGetValue(LocalizationLanguages.NeutralLanguage, out _Localization))
                        return _Localization;
                    _Localization = _Default;
                }
            }
            return _Localization;
        }

        internal Dictionary<string, T> GetAllLanguageEntries()
        {
            return _dictLanguage2Entry;
        }

        internal T GetDefault()
        {
            return _Default;
        }

        internal void Invalidate()
        {
            _Localization = default(T);
        }
    }
}
