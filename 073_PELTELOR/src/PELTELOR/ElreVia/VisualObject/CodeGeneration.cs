/*
 * Tags the language model with version strings and stores the identifiers and descriptions of the
 * code generated for one visualization. LanguageModelVersionHelper builds and parses "LM-Version:
 * n" strings, and takes the newest version from the converters found in the component manager's
 * plug-in cache. GeneratedLanguageModelEntriesData holds the function block descriptions and
 * global variable list GUIDs for a visualization, plus a table of
 * GeneratedElementLanguageModelEntriesData entries keyed by element Guid. Update on the
 * visualization data renews identifiers through that whole graph, while the Reset methods clear
 * single entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Only static members are declared, so the abstract class serves as a holder of helpers and is
    /// never instantiated.
    /// </summary>
    internal abstract class LanguageModelVersionHelper
    {
        /// <summary>
        /// A version string is this prefix followed by the decimal number, for example "LM-Version:
        /// 3".
        /// </summary>
        private const string LMVERSION_PREFIX = "LM-Version: ";
        /// <summary>
        /// Takes the highest VersionAfterConversion over all converters, starting from 0, so with
        /// no converters the result is 0; converters reporting 2 and 5 give 5. Each read re-creates
        /// the converter instances through LMConverters.
        /// </summary>
        private static int MostRecentLmVersion
        {
            get
            {
                int iMostRecentVersion = 0;
                foreach (ILanguageModelConverter converter in LMConverters)
                {
                    iMostRecentVersion = Math.Max(iMostRecentVersion, converter.VersionAfterConversion);
                }
                return iMostRecentVersion;
            }
        }
        /// <summary>
        /// Builds a new list on every access from the type GUIDs registered for
        /// ILanguageModelConverter. A type whose instantiation throws, or whose instance does not
        /// implement the interface, is left out of the list.
        /// </summary>
        public static IEnumerable<ILanguageModelConverter> LMConverters
        {
            get
            {
                LList<ILanguageModelConverter> converters = new LList<ILanguageModelConverter>();
                foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ILanguageModelConverter).FullName, null))
                {
                    try
                    {
                        object obj = ComponentManager.Singleton.CreateInstance(guid);
                        if (obj is ILanguageModelConverter)
                        {
                            converters.Add((ILanguageModelConverter)obj);
                        }
                    }
                    catch
                    {
                    }
                }
                return converters;
            }
        }

        /// <summary>
        /// If the newest converter version is 5, this yields "LM-Version: 5".
        /// </summary>
        public static string RecentVersionComment
        {
            get
            {
                return GetVersionString(MostRecentLmVersion);
            }
        }

        /// <summary>
        /// Inverse of GetVersionString: "LM-Version: 12" gives 12. Null, a too short string, a
        /// missing prefix or a non-integer suffix all give 0, which cannot be told apart from a
        /// real version 0.
        /// </summary>
        public static int GetVersionNumber(string stVersionComment)
        {
            // A string equal to the bare prefix passes this check, but its empty suffix makes
            // Int32.Parse throw, so the result is still 0.
            if ((stVersionComment == null) || (stVersionComment.Length < LMVERSION_PREFIX.Length))
            {
                return 0;
            }

            if (stVersionComment.StartsWith(LMVERSION_PREFIX))
            {
                string stVersionNumber = stVersionComment.Substring(LMVERSION_PREFIX.Length);
                try
                {
                    return Int32.Parse(stVersionNumber);
                }
                catch
                {
                }
            }
            return 0;
        }

        public static string GetVersionString(int iNumber)
        {
            return LMVERSION_PREFIX + iNumber;
        }

    }

    /// <summary>
    /// Holds the generated artefacts of one visualization: the visualization FB, the register,
    /// inputs, settings and memory-manager POUs, several global variable list GUIDs, a dialog DUT
    /// GUID and the per-element entries.
    /// </summary>
    [TypeGuid("{703465DC-4679-4ff2-BCC3-C57D0A204DA3}")]
    [StorageVersion("3.3.0.0")]
    public class GeneratedLanguageModelEntriesData : GenericObject2, IVisualizationLanguageModelGuidInfo2, IVisualizationLanguageModelGuidInfo
    {
        /// <summary>
        /// Stays null after the parameterless constructor, or with bCreate false, until
        /// RecreateVisuFbDescription sets it. GlobalSignatureNames and
        /// AssureAllNecessaryGuidsAvailable dereference it, so it must be set before either is
        /// used.
        /// </summary>
        [DefaultSerializationAttribute("GeneratedVisuFbDescription")]
        [DefaultDuplicationAttribute(DuplicationMethod.CloneReference)]
        [StorageVersion("3.3.0.0")]
        GenericFbDescription _VisuFbDescription = null;

        /// <summary>
        /// Starts as Guid.Empty, unlike the other GUID fields. Only the bCreate constructor and
        /// Update give it a fresh value.
        /// </summary>
        [DefaultSerializationAttribute("GeneratedGlobalVisuVarsGuid")]
        [DefaultDuplicationAttribute(DuplicationMethod.CloneReference)]
        [StorageVersion("3.3.0.0")]
        Guid _GlobalsGuid = new Guid();

        /// <summary>
        /// Never assigned a description in this class; it can only be read, or cleared by
        /// ResetSettingsPou.
        /// </summary>
        [DefaultDuplicationAttribute(DuplicationMethod.CloneReference)]
        [DefaultSerializationAttribute("SettingsPou")]
        [StorageVersion("3.3.0.0")]
        GenericFbDescription _visSettingsPou = null;

        /// <summary>
        /// Like the settings POU, it is only read here or cleared by ResetMemManInitPou.
        /// </summary>
        [DefaultSerializationAttribute("MemManPou")]
        [DefaultDuplicationAttribute(DuplicationMethod.CloneReference)]
        [StorageVersion("3.3.0.0")]
        GenericFbDescription _memManInitPou = null;

        [DefaultDuplicationAttribute(DuplicationMethod.CloneReference)]
        [DefaultSerializationAttribute("GeneratedGlobalTheVisuVarlistGuid")]
        [StorageVersion("3.3.0.0")]
        Guid _theVisuGlobalsGuid = Guid.NewGuid();

        [DefaultDuplicationAttribute(DuplicationMethod.CloneReference)]
        [DefaultSerializationAttribute("GeneratedGlobalVisuConstants")]
        [StorageVersion("3.3.0.0")]
        Guid _visuConstants = Guid.NewGuid();

        /// <summary>
        /// Maps an element Guid to its GeneratedElementLanguageModelEntriesData.
        /// GetElementDataIfExisting, GlobalSignatureNames and Update read it, but nothing in this
        /// class adds entries.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("GeneratedAllElementsEntries")]
        [DefaultDuplicationAttribute(DuplicationMethod.CloneReference)]
        Hashtable _ElementEntries = new Hashtable();

        /// <summary>
        /// The constructors replace this default instance with CreateVisuRegisterDescription.
        /// </summary>
        [DefaultSerializationAttribute("VisuRegDesc")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplicationAttribute(DuplicationMethod.CloneReference)]
        GenericFbDescription _VisuRegisterDescription = new GenericFbDescription();

        [DefaultSerializationAttribute("VisuRegisterGvl")]
        [DefaultDuplicationAttribute(DuplicationMethod.CloneReference)]
        [StorageVersion("3.3.0.0")]
        Guid _VisuRegisterGVL = Guid.NewGuid();

        [DefaultDuplicationAttribute(DuplicationMethod.CloneReference)]
        [DefaultSerializationAttribute("InputsPou")]
        [StorageVersion("3.3.0.0")]
        GenericFbDescription _visuInputsPou = new GenericFbDescription();

        [StorageVersion("3.3.0.0")]
        [DefaultDuplicationAttribute(DuplicationMethod.CloneReference)]
        [DefaultSerializationAttribute("DialogDut")]
        Guid _dialogDutGuid = Guid.NewGuid();

        /// <summary>
        /// Fills only the register and inputs descriptions; the visualization FB stays null and the
        /// globals GUID stays Empty.
        /// </summary>
        public GeneratedLanguageModelEntriesData()
        {
            _VisuRegisterDescription = GenericFbDescription.CreateVisuRegisterDescription();
            _visuInputsPou = GenericFbDescription.CreateVisuInputsDescription(false, null);
        }

        /// <summary>
        /// With bCreate false, every field keeps its initializer, so the register and inputs
        /// descriptions are plain new objects rather than the created ones. With true, a Version_0
        /// FB description is built and _theVisuGlobalsGuid is drawn a second time.
        /// </summary>
        public GeneratedLanguageModelEntriesData(bool bCreate)
        {
            if (bCreate)
            {
                _VisuFbDescription = GenericFbDescription.CreateVisuFbDescription(MajorLanguageModelVersion.Version_0, false);
                _GlobalsGuid = Guid.NewGuid();
                _theVisuGlobalsGuid = Guid.NewGuid();
                _VisuRegisterDescription = GenericFbDescription.CreateVisuRegisterDescription();
                _visuInputsPou = GenericFbDescription.CreateVisuInputsDescription(false, null);
            }
        }

        /// <summary>
        /// The previous description object is dropped, together with any methods
        /// AssureAllNecessaryGuidsAvailable added to it; call that again if those methods are
        /// needed.
        /// </summary>
        public void RecreateVisuFbDescription(MajorLanguageModelVersion version, bool bForDialog)
        {
            _VisuFbDescription = GenericFbDescription.CreateVisuFbDescription(version, bForDialog);
        }

        public GenericFbDescription VisuFbDescription
        {
            get { return _VisuFbDescription; }
        }

        public Guid DialogDutGuid
        {
            get
            {
                return _dialogDutGuid;
            }
        }

        #region Implementierung IVisualizationLanguageModelGuidInfo
        public GenericFbDescription VisuRegisterDescription
        {
            get
            {
                return _VisuRegisterDescription;
            }
        }
        public Guid VisuRegisterGVL
        {
            get
            {
                return _VisuRegisterGVL;
            }
        }

        public GenericFbDescription VisuInputsPou
        {
            get
            {
                return _visuInputsPou;
            }
        }

        public Guid GlobalVarList
        {
            get
            {
                return _GlobalsGuid;
            }
        }

        /// <summary>
        /// Leaves Guid.Empty until Update draws a new value.
        /// </summary>
        public void ResetGlobalVarList()
        {
            _GlobalsGuid = Guid.Empty;
        }

        public Guid TheVisuGlobalVarList
        {
            get
            {
                return _theVisuGlobalsGuid;
            }
        }

        public void ResetTheVisuGlobalVarList()
        {
            _theVisuGlobalsGuid = Guid.Empty;
        }

        public Guid GlobalVisuConstants
        {
            get
            {
                return _visuConstants;
            }
        }

        public GenericFbDescription VisuSettingsPou
        {
            get { return _visSettingsPou; }
        }

        public GenericFbDescription MemoryManInitPou
        {
            get { return _memManInitPou; }
        }

        public void ResetSettingsPou()
        {
            _visSettingsPou = null;
        }

        public void ResetMemManInitPou()
        {
            _memManInitPou = null;
        }

        /// <summary>
        /// A Guid with no entry yields null from the Hashtable indexer; a value of another type
        /// would make the cast throw.
        /// </summary>
        public GeneratedElementLanguageModelEntriesData GetElementDataIfExisting(Guid elementGuid)
        {
            return (GeneratedElementLanguageModelEntriesData)_ElementEntries[elementGuid];
        }

        /// <summary>
        /// Returns the names of the generated function blocks of the
        /// visualization and of all its elements.
        /// </summary>
        public IEnumerable<string> GlobalSignatureNames
        {
            get
            {
                LList<string> signatures = new LList<string>();
                // The visualization FB name comes first, followed by the element names in
                // Hashtable enumeration order, which is not defined.
                signatures.Add(_VisuFbDescription.FbName);
                foreach (GeneratedElementLanguageModelEntriesData generationData in _ElementEntries.Values)
                {
                    signatures.AddRange(generationData.GlobalSignatureNames);
                }

                return signatures;
            }
        }

        /// <summary>
        /// Every identifier is renewed, including those of each element entry.
        /// The settings and memory-manager POUs are left as they are.
        /// </summary>
        public void Update()
        {
            // These null checks let Update run even when only the parameterless constructor has
            // set up the object.
            if (_VisuFbDescription != null)
                _VisuFbDescription.UpdateGuids();
            _GlobalsGuid = Guid.NewGuid();
            _theVisuGlobalsGuid = Guid.NewGuid();
            _visuConstants = Guid.NewGuid();
            _VisuRegisterGVL = Guid.NewGuid();
            if (_VisuRegisterDescription != null)
                _VisuRegisterDescription.UpdateGuids();
            if (_visuInputsPou != null)
                _visuInputsPou.UpdateGuids();

            foreach (GeneratedElementLanguageModelEntriesData generationData in _ElementEntries.Values)
            {
                generationData.Update();
            }

            _dialogDutGuid = Guid.NewGuid();
        }

        /// <summary>
        /// Returns Guid.Empty when there is no inputs POU.
        /// </summary>
        public Guid VisuInputsFBGuid
        {
            get
            {
                if (_visuInputsPou != null)
                {
                    return _visuInputsPou.FbGuid;
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Can be called repeatedly: each method is added only when missing, so GUIDs that already
        /// exist are kept.
        /// </summary>
        public void AssureAllNecessaryGuidsAvailable()
        {
            AddUsermanagementGuidsIfNecessary();
        }

        private void AddUsermanagementGuidsIfNecessary()
        {
            // Methods is keyed by method name. If only HasInputAccess exists, the other two
            // methods each get a fresh GUID here.
            if (!_VisuFbDescription.Methods.Contains("HasInputAccess"))
            {
                _VisuFbDescription.Methods.Add("HasInputAccess", Guid.NewGuid());
            }
            if (!_VisuFbDescription.Methods.Contains("HasVisibilityAccess"))
            {
                _VisuFbDescription.Methods.Add("HasVisibilityAccess", Guid.NewGuid());
            }
            if (!_VisuFbDescription.Methods.Contains("GetLocalUsergroup"))
            {
                _VisuFbDescription.Methods.Add("GetLocalUsergroup", Guid.NewGuid());
            }
        }

        #endregion

    }

    /// <summary>
    /// This is the repository object, the language model
    /// generator adds for each visualization element to store
    /// the generation result.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{C5EB29C6-97EE-4404-8EB3-5F3156B7A6AE}")]
    public class GeneratedElementLanguageModelEntriesData : GenericObject2
    {
        /// <summary>
        /// Stays null until InputDescription is first read.
        /// </summary>
        [DefaultDuplicationAttribute(DuplicationMethod.Custom)]
        [DefaultSerializationAttribute("ElementInputEntries")]
        [StorageVersion("3.3.0.0")]
        GenericFbDescription _InputFbDescription = null;

        /// <summary>
        /// Returns the name of the generated input function block of the element.
        /// </summary>
        public IEnumerable<string> GlobalSignatureNames
        {
            get
            {
                LList<string> signatures = new LList<string>();
                // The list is empty while no input description exists, for example after Reset.
                if (_InputFbDescription != null)
                    signatures.Add(_InputFbDescription.FbName);
                
                return signatures;
            }
        }

        /// <summary>
        /// Reading this property creates a description with a fresh FbGuid when none exists. After
        /// Reset, the next read therefore yields a new object with a new Guid.
        /// </summary>
        public GenericFbDescription InputDescription
        {
            get
            {
                if(_InputFbDescription == null)
                {
                    _InputFbDescription = new GenericFbDescription();
                    _InputFbDescription.FbGuid = Guid.NewGuid();
                }
                return _InputFbDescription;
            }
        }
        /// <summary>
        /// Renews the GUIDs and clears FbName, so a name has to be assigned again. It does nothing
        /// when no description has been created.
        /// </summary>
        public void Update()
        {
            if (_InputFbDescription != null)
            {
                _InputFbDescription.UpdateGuids();
                _InputFbDescription.FbName = null;
            }
        }
        /// <summary>
        /// Once reset, GlobalSignatureNames is empty until InputDescription recreates the
        /// description.
        /// </summary>
        public void Reset()
        {
            _InputFbDescription = null;
        }
    }
}
