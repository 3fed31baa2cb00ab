using System;
using System.Diagnostics;
using System.IO;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.Components;
    using System.Runtime.Versioning;
    using PELTELOR.ElreVia.RepositoryElementsResolver;
    using PELTELOR.ElreVia.VisualElem;
    using PELTELOR.ElreVia.Composer;
    
    /// <summary>
    /// An implementation of the IRepositoryContent interface.
    /// </summary>
    public class RepositoryContent : IRepositoryContent2, IRepositoryContent
    {
        /// <summary>
        /// Array of multi instance visual elements described by this object
        /// </summary>
        private IVisualElementIdentification[] _elements;

        /// <summary>
        /// Array of input Informations to these visual elements
        /// </summary>
        private IVisualElementInputInformation[] _inputs;

        /// <summary>
        /// The content owner source
        /// </summary>
        private IRepositorySource _srcParent;

        /// <summary>
        /// The content owner profile
        /// </summary>
        private IRepositoryProfile _prfParent;

        /// <summary>
        /// Indicating if the content was resolved in code drawing mode, e.g. if it has been loaded via the managed content dll.
        /// This information is important for correct dll naming within localiztion support.
        /// </summary>
        private bool _bConvertedCodeDrawingMode;

        /// <summary>
        /// Per repository types map between type name and namespace prefix.
        /// </summary>
        private CodegenerationTypesMap _typesMap = new CodegenerationTypesMap();

        /// <summary>
        /// Per repository map for charging category strings for the persistant properties <see cref="PersistantTextsTable"/>
        /// </summary>
        private PredefinedPropertiesCategoriesMap _categoriesMap = new PredefinedPropertiesCategoriesMap();

        /// <summary>
        /// Per repository map for assigning names for the persistant properties
        /// </summary>
        private PersistantTextsTable _textsTable = new PersistantTextsTable();

        /// <summary>
        /// At this point no profile is known yet. Elements and inputs get the source now and a null
        /// InstallationProfile until OwningProfile is set.
        /// </summary>
        public RepositoryContent(IRepositorySource srcParent, IVisualElementIdentification[] elems, IVisualElementInputInformation[] inputs)
        {
            if (srcParent == null)
            {
                throw new ArgumentNullException("srcParent");
            }
            if (elems == null)
            {
                throw new ArgumentNullException("elems");
            }
            if (inputs == null)
            {
                throw new ArgumentNullException("inputs");
            }
            _srcParent = srcParent;
            _elements = elems;
            _inputs = inputs;
            // Throws ArgumentException if any element or input is null or is not the concrete
            // VisualElementIdentification or VisualElementInputInformation type.
            AssignSourceAndProfile();
        }

        /// <summary>  
        /// Factory method to create empty repository content instances.
        /// </summary>
        /// <param name="srcParent">Content owning source</param>
        /// <returns>An empty instance without element or input informations inside. This content owns the given source.</returns>
        public static RepositoryContent GetEmpty(IRepositorySource srcParent)
        {
            if (srcParent == null)
            {
                throw new ArgumentNullException("srcParent");
            }
            // The object initializer sets the source after the private constructor has run. The
            // arrays are empty, so nothing needs stamping, and the profile stays null.
            return new RepositoryContent(){ _srcParent = srcParent};
        }

        private RepositoryContent()
        {
            _elements = new IVisualElementIdentification[0];
            _inputs = new IVisualElementInputInformation[0];
        }

        /// <summary>
        /// Duplicates the content.
        /// </summary>
        /// <returns>Shallow copy.</returns>
        public RepositoryContent Duplicate()
        {
            // Element and input arrays, both parents and the persistent texts table are shared
            // with the original.
            RepositoryContent duplicate = new RepositoryContent();
            duplicate._textsTable = _textsTable;
            duplicate._elements = _elements;
            duplicate._inputs = _inputs;
            duplicate._srcParent = _srcParent;
            duplicate._prfParent = _prfParent;
            // The copied types map is always case-insensitive, whatever comparer the original map
            // used.
            duplicate._typesMap = new CodegenerationTypesMap();
            duplicate._typesMap.MergeWith(_typesMap);
            duplicate._categoriesMap = new PredefinedPropertiesCategoriesMap();
            // Category entries are copied into a new map, but the LocalizedEntity objects
            // themselves stay shared.
            duplicate._categoriesMap.MergeWith(_categoriesMap);
            duplicate._bConvertedCodeDrawingMode = _bConvertedCodeDrawingMode;
            return duplicate;
        }

        #region IRepositoryContent Members

        /// <summary>
        /// Gets a null implementation
        /// </summary>
        public ICompileInfo CompileInfo
        {
            get { return null; }
        }

        /// <summary>
        /// Gets a null implementation
        /// </summary>
        public IDynamicArrayInformation DynamicArrays
        {
            get { return null; }
        }

        /// <summary>
        /// Gets or sets the visual elements described by this content
        /// </summary>
        public IVisualElementIdentification[] Elements
        {
            get
            {
                return _elements;
            }
            set
            {
                // Null is accepted here, and stamping is then skipped, whereas the Inputs setter
                // throws on null. The array is replaced before stamping, so an ArgumentException
                // from a bad item leaves the new array in place.
                _elements = value;
                AssignSourceAndProfileInElements();
            }
        }

        /// <summary>
        /// Gets a null implementation
        /// </summary>
        public string BootprojectPath
        {
            get { return null; }
        }

        /// <summary>
        /// Gets a null implementation
        /// </summary>
        public string ApplicationName
        {
            get { return null; }
        }

        /// <summary>
        /// Gets a null implementation
        /// </summary>
        public Guid ApplicationGuid
        {
            get { return Guid.Empty; }
        }

        /// <summary>
        /// get the array of variable information objects
        /// Examples are port and data pool variable informations.
        /// </summary>
        public IVisualElementInputInformation[] Inputs
        {
            get 
            {
                return _inputs;                 
            }
            set 
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Inputs");
                }
                _inputs = value;
                AssignSourceAndProfileInInputs();
            }
        }


        /// <summary>
        /// Gets or sets a per repository types map between ELREVIA types and target language type names. This map determines the namespace prefix for the given ELREVIA type.
        /// If not given, an new empty types map will be created.
        /// </summary>
        /// <remarks>When you pass this property a <code>null</code> reference then an empty types map will be created automatically.</remarks>
        public CodegenerationTypesMap TypesMap
        {
            get
            { 
                return _typesMap; 
            }
            set
            {
                // The getter therefore never returns null.
                if (value == null)
                {
                    _typesMap = new CodegenerationTypesMap();
                }
                else
                {
                    _typesMap = value;
                }
            }
        }


        /// <summary>
        /// Gets or sets the map for the predefined persistant property category texts. These texts can be used in generating the VisualElement.jar file (in the setting of persistant property category objects).
        /// If you don't set a map then the category default properties will be used. If you set a new instance with empty member lookups then the map will be empty (persistant properties
        /// will get no category string).
        /// </summary>
        /// <remarks>When you pass this property a <code>null</code> reference then an empty map will be created automatically and assigned to the content.</remarks>
        public PredefinedPropertiesCategoriesMap CategoriesMap
        {
            get
            {
                return _categoriesMap;
            }
            set
            {
                if (value == null)
                {
                    // The getter therefore never returns null.
                    _categoriesMap = new PredefinedPropertiesCategoriesMap();
                }
                else
                {
                    _categoriesMap = value;
                }
            }
        }
        #endregion

        internal bool ConvertedCodeDrawingMode
        {
            get { return _bConvertedCodeDrawingMode; }
            set { _bConvertedCodeDrawingMode = value; }
        }

        /// <summary>
        /// set owning profile to get the correct localization key which has to be considered when using the localzation props provider 
        /// to store the localized strings for this content.
        /// </summary>
        /// <remarks>This is an internal property due to the encapsulated RepositoryProfile type.</remarks>
        internal RepositoryProfile OwningProfile
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("OwningProfile");
                }
                // Setting the profile restamps every element and input. GetContentFileName depends
                // on this profile being set.
                _prfParent = value;
                AssignSourceAndProfile();
            }
        }

        /// <summary>
        /// Gets or sets the map for persistant property caption texts.
        /// </summary>
        internal PersistantTextsTable PersistantTexts
        {
            get 
            {
                return _textsTable;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("PersistantTexts");
                }
                _textsTable = value;
            }
        }

        private void AssignSourceAndProfile()
        {
            AssignSourceAndProfileInElements();
            AssignSourceAndProfileInInputs();
        }

        private void AssignSourceAndProfileInElements()
        {
            if (_elements == null)
            {
                return;
            }
            foreach (IVisualElementIdentification identification in _elements)
            {
                // Items before the offending one have already been updated when this throws.
                if ((identification == null) || !(identification is VisualElementIdentification))
                {
                    throw new ArgumentException("elems");
                }
                (identification as VisualElementIdentification).Source = _srcParent;
                (identification as VisualElementIdentification).InstallationProfile = _prfParent;
            }
        }

        private void AssignSourceAndProfileInInputs()
        {
            if (_inputs == null)
            {
                return;
            }
            foreach (IVisualElementInputInformation input in _inputs)
            {
                if ((input == null) || !(input is VisualElementInputInformation))
                {
                    throw new ArgumentException("inputs");
                }
                (input as VisualElementInputInformation).Source = _srcParent;
                (input as VisualElementInputInformation).InstallationProfile = _prfParent;
            }
        }

        #region IRepositoryContent2 Members
        
        /// <summary>
        /// Gets the drawing mode this content has been resolved in.
        /// </summary>
        public RepositoryDrawingMode DrawingMode
        {
            get
            {
                // False means IL and true means C; no other values are produced.
                if (!_bConvertedCodeDrawingMode)
                {
                    return RepositoryDrawingMode.IL;
                }
                return RepositoryDrawingMode.C;
            }
        }

        /// <summary>
        /// Gets the path to the assembly which contains the managed contents when the source drawing mode is used and it has been converted to the code drawing mode.
        /// </summary>
        public string ContentAssembly
        {
            get
            { 
                string stAssemblyPath = GetContentFileName("VisualElements.dll");
                // The assembly path is returned only if the file exists, otherwise null.
                // ContentJarFile returns its path without checking for the file.
                if (File.Exists(stAssemblyPath))
                {
                    return stAssemblyPath;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the path to the jar file which contains the managed contents when the repository source resides in the repository familiy which is compatible to the code drawing mode.
        /// </summary>
        public string ContentJarFile
        {
            get
            {
                string stJarPath = GetContentFileName("VisualElements.jar");
                return stJarPath;
            }
        }

        private string GetContentFileName(string stFile)
        {
            Debug.Assert(stFile != null);
            Debug.Assert(_srcParent != null);
            Debug.Assert(_prfParent != null);
            // Needs both parents. Until OwningProfile has been set, for example on content from
            // GetEmpty, the Profile access throws.
            return FileSystemRepositorySourceProfileWrapper.ProfileRelativePath(_srcParent, _prfParent.Profile, stFile);
        }

        /// <summary>
        /// Invalidates localized values as e.g. helptexts inside of the members
        /// </summary>
        internal void InvalidateLocalization()
        {
            VisualElementIdentification idf;
            // Items that are not the concrete types are skipped, as is a null element array. The
            // input array must not be null.
            foreach(IVisualElementIdentification i in _elements ?? new IVisualElementIdentification[0])
            {
                idf = i as VisualElementIdentification;
                if (idf != null)
                {
                    idf.InvalidateLocalization();
                }
            }
            VisualElementInputInformation input;
            foreach(IVisualElementInputInformation i in _inputs)
            {
                input = i as VisualElementInputInformation;
                if (input != null)
                {
                    input.InvalidateLocalization();
                }
            }
        }
        #endregion
    }
}
