using System;
using System.Collections;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.VisualElem;

    /// <summary>
    /// Input event supported by a repository visual element
    /// </summary>
    [TypeGuid("{941237E4-543F-4FB2-817F-EEABAB571B58}")]
    [StorageVersion("3.3.0.0")]
    public class AvailableInputEvent : GenericObject2, IAvailableInputEvent3, IAvailableInputEvent2, IAvailableInputEvent
    {
        /// <summary>
        /// Localiztion language <-> categories which represents hotkey categories (see <see cref="LocalizedCategory"/>).
        /// </summary>
        [DefaultSerialization("Lang2Category")]
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private Hashtable _htLanguage2Categories;

        /// <summary>
        /// Default category (hotkey category) used when no proper translation language is found (see <see cref="LocalizedCategory"/>).
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Reference)] // is ok here since strings are treated as values
        [DefaultSerialization("DefaultLangCategory")]
        [StorageVersion("3.4.3.0")]
        private string _stDefaultCategory;

        /// <summary>
        /// Localizable entity encapsulating the different categories, performing the localiztion handling. This object is constructed after deserialization.
        /// </summary>
        private LocalizedEntity<string> _optCategoryLocalization;

        /// <summary>
        /// Localiztion language <-> description which represents event descriptions (see <see cref="LocalizedDescription"/>).
        /// </summary>
        [DefaultSerialization("Lang2Description")]
        [StorageVersion("3.5.1.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private Hashtable _htLanguage2Description;

        /// <summary>
        /// Default description used when no proper translation language is found (see <see cref="LocalizedDescription"/>).
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Reference)] // is ok here since strings are treated as values
        [DefaultSerialization("DefaultDescription")]
        [StorageVersion("3.5.1.0")]
        private string _defaultDescription;

        /// <summary>
        /// Localizable entity encapsulating the different descriptions, performing the localiztion handling. This object is constructed after deserialization.
        /// </summary>
        private LocalizedEntity<string> _optDescriptionLocalization; 

        /// <summary>
        /// The name of the event
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("EventName")]
        private string _stEventName = string.Empty;

        /// <summary>
        /// The name of the method, wich is used as input method
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("MethodName")]
        private string _stMethodName = string.Empty;

        /// <summary>
        /// only to serialize
        /// </summary>
        public AvailableInputEvent()
            : base()
        { 
        }

        /// <summary>
        /// Initialize a new instance with setting all properties.
        /// </summary>
        /// <param name="stEvent">The name of the event</param>
        /// <param name="stMethod">The name of the method, wich should be used as input method</param>
        /// <param name="optCategories">Encapsulates the localized categories to set</param>
        /// <param name="optDescriptions">Encapsulates the localized descriptions to set</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="stEvent" /> or <paramref name="stMethod" />
        /// is null</exception>
        internal AvailableInputEvent(string stEvent, string stMethod, LocalizedEntity<string> optCategories, LocalizedEntity<string> optDescriptions)
            : base()
        {
            // Only the event and method names are required. Either localization may be null, and
            // then the getters fall back.
            if (stEvent == null)
            {
                throw new ArgumentNullException("stEvent");
            }
            if (stMethod == null)
            {
                throw new ArgumentNullException("stMethod");
            }

            _stEventName = stEvent;
            _stMethodName = stMethod;
            // The entities are kept as given. The hashtable and default fields stay unset until
            // BeforeSerialize copies the entities into them.
            _optCategoryLocalization = optCategories;
            _optDescriptionLocalization = optDescriptions;
        }

        #region IAvailableInputEvent Members

        /// <summary>
        /// The name of the event
        /// </summary>
        public string EventName
        {
            get 
            { 
                return _stEventName; 
            }
        }

        /// <summary>
        /// The name of the method, wich is used as input method
        /// </summary>
        public string MethodName
        {
            get 
            { 
                return _stMethodName; 
            }
        }

        /// <summary>
        /// The category the event belongs to. 
        /// Depending on the application this could be used to classify events.
        /// </summary>
        /// <remarks>The category represents the hotkey category which is shown in the Hotkey dialog box. 
        /// In ELREVIA the default value of this category is <code>"Input|Simple|Standard"</code>.
        /// </remarks>
        public string LocalizedCategory
        {
            get 
            {
                string stCategory;
                // Two cases give the built-in category: there is no localization entity, or the
                // entity has no text for the current language. So this getter never returns null.
                if (_optCategoryLocalization == null
                    || ((stCategory = _optCategoryLocalization.GetLocalization()) == null))
                {
                    return "Input|Simple|Standard";
                }
                return stCategory;
            }
        }

        /// <summary>
        /// Returns the description the event.
        /// </summary>
        /// <remarks>The description has to be returned in the current UI language (the language ELREVIA is currently displayed in), e.g. in the column headers of the event configuration dialog box.
        /// </remarks>
        public string LocalizedDescription
        {
            get
            {
                // Unlike the category, the description has no built-in fallback. Callers get null
                // when no descriptions were given.
                if (_optDescriptionLocalization == null)
                {
                    return null;
                }
                return _optDescriptionLocalization.GetLocalization();
            }
        }
        #endregion


        /// <summary>
        /// Prepare the object for serialization by converting all members to a serialziable setup.
        /// </summary>
        public override void BeforeSerialize()
        {
            base.BeforeSerialize();

            // The entity fields carry no serialization attributes, so only these hashtable and
            // default fields are stored. They have to be refreshed from the entities before every
            // save.
            PrepareLocalizationSerialization(_optCategoryLocalization, ref _htLanguage2Categories, ref _stDefaultCategory);
            PrepareLocalizationSerialization(_optDescriptionLocalization, ref _htLanguage2Description, ref _defaultDescription);
        }

        private void PrepareLocalizationSerialization(LocalizedEntity<string> localization, ref Hashtable serializeHashtable, ref string serializeDefault)
        {
            // With no entity, the hashtable and default keep whatever they already held.
            if (localization != null)
            {
                serializeHashtable = DictionaryHashtableConverter<string, string>.Singleton[localization.GetAllLanguageEntries()];
                serializeDefault = localization.GetDefault();
            }
        }

        private LocalizedEntity<string> DeserializeLocalization(Hashtable serializeHashtable, string serializeDefault)
        {
            // A missing table gives no entity at all, even if a default string was stored. The
            // getters then use their own fallback.
            if (serializeHashtable == null)
            {
                return null;
            }
            // The rebuilt dictionary matches languages with LocalizationLanguages.LanguageComparer
            // rather than plain string equality.
            return new LocalizedEntity<string>(DictionaryHashtableConverter<string, string>.Singleton[serializeHashtable, LocalizationLanguages.LanguageComparer], serializeDefault);
        }

        /// <summary>
        /// Perform deserialization fixups
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();

            // The entities are never stored, so they are rebuilt from the deserialized fields
            // after every load.
            _optCategoryLocalization = DeserializeLocalization(_htLanguage2Categories, _stDefaultCategory);
            _optDescriptionLocalization = DeserializeLocalization(_htLanguage2Description, _defaultDescription);
        }
    }
}
