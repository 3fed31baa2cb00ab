/*
 * Reads an IO-Link device description in the 1.0.1 schema format with XmlSerializer, completes it
 * with standard definitions and texts embedded as resources, and converts it into the
 * version-neutral object model of IODD_generic. LoadIODD must run first. It fills the iodd and
 * standardDefinitions fields, expands standard variable references into concrete variables, and
 * merges the standard and German texts into the device's text collection.
 * LoadAdditionalLanguageFile can then merge more languages. GetGenericIODD walks the loaded tree
 * through the private copy methods, which build new generic objects field by field. getUnits needs
 * no loaded device and keeps its result in a static field shared by all instances.
 */
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101
{
    /// <summary>
    /// Holds one loaded description at a time; a second LoadIODD call replaces both instance
    /// fields, and later copies read the new ones.
    /// </summary>
    public class IODDLoader : I_IODDLoader
    {
        /// <summary>
        /// Device description deserialized by LoadIODD; it is null until then, and every copy
        /// method and LoadAdditionalLanguageFile dereference it.
        /// </summary>
        IODevice iodd;
        /// <summary>
        /// Standard definitions are read anew from the embedded resource on each LoadIODD.
        /// addStdVariableRef links their datatype objects into the device's variables and edits
        /// them in place, so a fresh copy per load keeps one device's restrictions away from the
        /// next.
        /// </summary>
        IODDStandardDefinitionsT standardDefinitions;

        /// <summary>
        /// Static cache for getUnits, shared by every instance. It is null until the first call
        /// builds it, and the same object is returned after that.
        /// </summary>
        static IODD_generic.IODDStandardUnitDefinitionsT genericUnits;
        /// <summary>
        /// Serializers built with attribute overrides are wrapped in Lazy so each is constructed
        /// once, on first use, and then reused. The XmlSerializer constructors that take overrides
        /// are not cached by the framework, unlike the type-only constructor used in LoadIODD.
        /// </summary>
        internal static readonly Lazy<XmlSerializer> S_IODDStandardUnitDefinitionsTSerializer = new Lazy<XmlSerializer>(() =>
            {
                return new XmlSerializer(typeof(IODDStandardUnitDefinitionsT), Overrides.IODDStandardUnitDefinitionsT());
            });

        /// <summary>
        /// Reads the embedded standard definitions in LoadIODD; built on the first load and reused
        /// by later loads.
        /// </summary>
        internal static readonly Lazy<XmlSerializer> S_IODDStandardDefinitionsTSerializer = new Lazy<XmlSerializer>(() =>
        {
            return new XmlSerializer(typeof(IODDStandardDefinitionsT), Overrides.IODDStandardDefinitionsT());
        });

        /// <summary>
        /// Shared by getUnits, LoadIODD and LoadAdditionalLanguageFile to read external text
        /// documents, each of which yields one Language passed to addLanguage.
        /// </summary>
        internal static readonly Lazy<XmlSerializer> S_ExternalTextDocumentTSerializer = new Lazy<XmlSerializer>(() =>
        {
            return new XmlSerializer(typeof(ExternalTextDocumentT), Overrides.ExternalTextDocumentT());
        });

        /// <summary>
        /// Builds the generic unit table on the first call. It deserializes the standard unit
        /// definitions, merges the German unit texts into their text collection, then copies each
        /// unit's code, abbreviation and text id and the whole text collection into generic types.
        /// Later calls skip all of this and return the cached object, so a change a caller makes to
        /// it is seen by every later caller.
        /// </summary>
        public IODD_generic.IODDStandardUnitDefinitionsT getUnits()
        {
            if (genericUnits == null)
            {
                var unitSerializer = S_IODDStandardUnitDefinitionsTSerializer.Value;
                var reader = XmlReader.Create(DeviceEditorIOLink.Resources.ResourceManager.GetStreamFromResource("IODD_101.Resources.IODD-StandardUnitDefinitions1.0.1.xml"));
                IODDStandardUnitDefinitionsT units = (IODDStandardUnitDefinitionsT)unitSerializer.Deserialize(reader);
                var extSerializer = S_ExternalTextDocumentTSerializer.Value;
                var reader2 = XmlReader.Create(DeviceEditorIOLink.Resources.ResourceManager.GetStreamFromResource("IODD_101.Resources.IODD-StandardUnitDefinitions1.0.1-de.xml"));
                ExternalTextDocumentT unitTexts = (ExternalTextDocumentT)extSerializer.Deserialize(reader2);
                // German texts go into the 1.0.1 collection before the copy below, so the copied
                // ExternalTextCollection already contains them. addLanguage merges them into an
                // existing language with the same code, or adds them as a new language.
                addLanguage(units.ExternalTextCollection, unitTexts.Language);

                genericUnits = new IODD_generic.IODDStandardUnitDefinitionsT();

                // Units keep their order; each generic unit refers to its text by TextId, which
                // resolves against the text collection copied in the next step.
                foreach (var unit in units.UnitCollection.Unit)
                {
                    genericUnits.UnitCollection.Unit.Add(new IODD_generic.UnitCollectionTUnit(unit.Code, unit.Abbr, unit.TextId));
                }
                genericUnits.ExternalTextCollection = copyExternalTextCollection(units.ExternalTextCollection);
            }

            return genericUnits;
        }

        /// <summary>
        /// Order matters here. The device is deserialized first because the standard-definition
        /// steps read and change iodd. Variable references are expanded before any texts are
        /// merged. Texts are merged in this order: the standard primary language, the other
        /// standard languages, then the German standard texts.
        /// </summary>
        public void LoadIODD(Stream streamIODD)
        {
            // Uses the type-only constructor, whose generated serializer the framework caches
            // itself, so no Lazy field is needed for it.
            var ioddSerializer = new XmlSerializer(typeof(IODevice));
            var reader = XmlReader.Create(streamIODD);
            iodd = (IODevice)ioddSerializer.Deserialize(reader);

            var stdSerializer = S_IODDStandardDefinitionsTSerializer.Value;
            var stdFileReader = XmlReader.Create(DeviceEditorIOLink.Resources.ResourceManager.GetStreamFromResource("IODD_101.Resources.IODD-StandardDefinitions1.0.1.xml"));
            standardDefinitions = (IODDStandardDefinitionsT)stdSerializer.Deserialize(stdFileReader);


            // Standard variables are appended before the direct parameter step runs. Its search
            // for an index-1 variable therefore also covers the variables just added, and it
            // removes the first one it finds.
            addStdVariableRef();
            addStdDirectParameterRef();

            // The standard primary language is merged by its own code. If that code is "en" it
            // goes into the device's primary language; otherwise it goes into, or beside, the
            // matching secondary language.
            addLanguage(iodd.ExternalTextCollection, standardDefinitions.ExternalTextCollection.PrimaryLanguage);

            foreach (var extLang in standardDefinitions.ExternalTextCollection.Language)
            {
                addLanguage(iodd.ExternalTextCollection, extLang);
            }
            // The German standard texts come from a separate resource and are merged last, after
            // the standard languages in the loop above.
            var extSerializer = S_ExternalTextDocumentTSerializer.Value;
            var reader2 = XmlReader.Create(DeviceEditorIOLink.Resources.ResourceManager.GetStreamFromResource("IODD_101.Resources.IODD-StandardDefinitions1.0.1-de.xml"));
            ExternalTextDocumentT extTexts = (ExternalTextDocumentT)extSerializer.Deserialize(reader2);
            addLanguage(iodd.ExternalTextCollection, extTexts.Language);
        }

        /// <summary>
        /// Builds a new generic tree from the loaded device; LoadIODD must have run. Object
        /// initializers run in written order, so ProfileBody is copied before
        /// ExternalTextCollection. This matters because copyDeviceIdentity can add a combined
        /// device-name text to the primary language, and that text is only included because the
        /// text collection is copied afterwards.
        /// </summary>
        public IODD_generic.IODevice GetGenericIODD()
        {
            IODD_generic.IODevice ret = new IODD_generic.IODevice()
            {
                DocumentInfo = copyDocumentInfo(),
                ProfileHeader = copyProfileHeader(),
                ProfileBody = copyProfileBody(),
                CommNetworkProfile = copyCommNetworkProfile(),
                ExternalTextCollection = copyExternalTextCollection(iodd.ExternalTextCollection),
                Stamp = copyStamp(),
            };

            return ret;
        }

        /// <summary>
        /// Merges one extra language from an external text document into the loaded device;
        /// LoadIODD must have run. Call it before GetGenericIODD, because a generic tree already
        /// built holds its own copied text definitions and does not see texts added later.
        /// </summary>
        public void LoadAdditionalLanguageFile(Stream languageFilestream)
        {
            var extSerializer = S_ExternalTextDocumentTSerializer.Value;
            var reader2 = XmlReader.Create(languageFilestream);
            ExternalTextDocumentT extTexts = (ExternalTextDocumentT)extSerializer.Deserialize(reader2);
            addLanguage(iodd.ExternalTextCollection, extTexts.Language);
        }


        /// <summary>
        /// Fills only the physical layer of a new generic profile created with the version string
        /// "V1.0"; no other part of the source profile is read. The source must be an
        /// IOLinkCommNetworkProfileT, because the member accesses below use the result of the cast
        /// directly.
        /// </summary>
        private IODD_generic.CommNetworkProfileT copyCommNetworkProfile()
        {
            var ret = new IODD_generic.CommNetworkProfileT("V1.0");

            IOLinkCommNetworkProfileT source = iodd.CommNetworkProfile as IOLinkCommNetworkProfileT;

            IOLinkInterfaceT sourceIf = source.TransportLayers.PhysicalLayer;
            IODD_generic.IOLinkPhysicalLayerT targetIf = ret.TransportLayers.PhysicalLayer;

            // This is an enum-to-enum cast by underlying number. Each Baudrate member becomes the
            // Bitrate member with the same numeric value, whatever the names are, so the two enums
            // must assign matching values.
            targetIf.Bitrate = (IODD_generic.IOLinkPhysicalLayerTBitrate)sourceIf.Baudrate;
            targetIf.MinCycleTime = sourceIf.MinCycleTime;
            targetIf.SioSupported = sourceIf.SioSupported;
            // Physics is copied only when the source flags it as present; otherwise the generic
            // layer gets 2.
            if (sourceIf.PhysicsSpecified)
            {
                targetIf.Physics = sourceIf.Physics;
            }
            else
            {
                targetIf.Physics = 2;
            }

            return ret;
        }

        /// <summary>
        /// Copies the checksum and the checker's name and version. The source Stamp and its Checker
        /// must both be present, because neither is null-checked.
        /// </summary>
        private IODD_generic.StampT copyStamp()
        {
            IODD_101.StampT source = iodd.Stamp;
            IODD_generic.StampT ret = new IODD_generic.StampT();

            ret.Crc = source.Crc;
            ret.Checker = new IODD_generic.StampTChecker();
            ret.Checker.Name = source.Checker.Name;
            ret.Checker.Version = source.Checker.Version;

            return ret;
        }

        /// <summary>
        /// Copies the primary language, then every secondary language in list order. New generic
        /// text definitions are built, so later changes to the 1.0.1 collection do not show in the
        /// result.
        /// </summary>
        private IODD_generic.ExternalTextCollectionT copyExternalTextCollection(IODD_101.ExternalTextCollectionT source)
        {
            IODD_generic.ExternalTextCollectionT ret = new IODD_generic.ExternalTextCollectionT();

            ret.PrimaryLanguage = copyLanguage(source.PrimaryLanguage);
            foreach (var lang in source.Language)
                ret.Language.Add(copyLanguage(lang));

            return ret;
        }

        /// <summary>
        /// Keeps the language code and every text's id and value, in order.
        /// </summary>
        private IODD_generic.LanguageT copyLanguage(IODD_101.LanguageT source)
        {
            IODD_generic.LanguageT ret = new IODD_generic.LanguageT();

            ret.Lang = source.Lang;
            foreach (var t in source.Text)
                ret.Text.Add(new IODD_generic.TextDefinitionT(t.Id, t.Value));

            return ret;
        }

        private IODD_generic.DocumentInfoT copyDocumentInfo()
        {
            IODD_generic.DocumentInfoT ret = new IODD_generic.DocumentInfoT(iodd.DocumentInfo.Version, iodd.DocumentInfo.ReleaseDate, iodd.DocumentInfo.Copyright);
            return ret;
        }

        /// <summary>
        /// Ignores the loaded header and always returns the same fixed identification and revision.
        /// </summary>
        private IODD_generic.ProfileHeaderT copyProfileHeader()
        {
            IODD_generic.ProfileHeaderT ret = new IODD_generic.ProfileHeaderT()
            {
                ProfileIdentification = IODD_generic.ProfileHeaderTProfileIdentification.IODeviceProfile,
                ProfileRevision = IODD_generic.ProfileHeaderTProfileRevision.Item10
            };

            return ret;
        }

        private IODD_generic.ProfileBodyT copyProfileBody()
        {
            IODD_generic.ProfileBodyT ret = new IODD_generic.ProfileBodyT()
            {
                DeviceIdentity = copyDeviceIdentity(),
                DeviceFunction = copyDeviceFunction()
            };

            return ret;
        }

        /// <summary>
        /// Copies vendor and device identity. The device name depends on the number of variants.
        /// With exactly one variant, its product name reference is reused. Otherwise a text with a
        /// fixed id is built from all product names and added to the device's primary-language
        /// texts, so this method changes iodd as well as reading it.
        /// </summary>
        private IODD_generic.DeviceIdentityT copyDeviceIdentity()
        {
            DeviceIdentityT source = iodd.ProfileBody.DeviceIdentity;
            IODD_generic.DeviceIdentityT ret = new IODD_generic.DeviceIdentityT();

            ret.VendorId = source.VendorId;
            ret.VendorName = source.VendorName;
            ret.DeviceId = source.DeviceId;

            ret.VendorText = copyTextRef(source.VendorText);
            ret.VendorUrl = copyTextRef(source.VendorUrl);
            // VendorLogo is optional; without it the generic logo is not set here.
            if (source.VendorLogo != null)
            {
                ret.VendorLogo = new IODD_generic.DeviceIdentityTVendorLogo(source.VendorLogo.Name);
            }

            if (source.DeviceVariantCollection.DeviceVariant.Count == 1)
            {
                ret.DeviceName = copyTextRef(source.DeviceVariantCollection.DeviceVariant[0].ProductName);
            }
            else
            {
                // The id is fixed, so every multi-variant device gets its combined name under this
                // same id in its primary language.
                string id = "elrevia_combinedName";
                ret.DeviceName = copyTextRef(new TextRefT(id));
                List<string> names = new List<string>();
                foreach (var variant in source.DeviceVariantCollection.DeviceVariant)
                {
                    // Each product name is looked up by TextId in the primary language only. Every
                    // variant's name id must exist there, because the found entry is dereferenced
                    // directly.
                    names.Add(iodd.ExternalTextCollection.PrimaryLanguage.Text.Find((s) => { return s.Id == variant.ProductName.TextId; }).Value);
                }
                // Names "Sensor A 10" and "Sensor A 20" share "Sensor A ", which contains a space,
                // so it is cut at its last space to "Sensor A". Names "ABC1" and "ABC2" give "ABC"
                // unchanged. Names "X" and "Y" share nothing and are joined as "X/Y".
                string commonPrefix = CommonPrefix(names);
                string combinedString;
                if (commonPrefix.Length == 0)
                {
                    combinedString = String.Join("/", names.ToArray());
                }
                else if (commonPrefix.Contains(" "))
                {
                    // Cutting at the last space drops a partial trailing word. For "Sensor Alpha"
                    // and "Sensor Albert" the prefix "Sensor Al" becomes "Sensor".
                    combinedString = commonPrefix.Substring(0, commonPrefix.LastIndexOf(' ')).TrimEnd();
                }
                else
                {
                    combinedString = commonPrefix;
                }
                // The text goes into the 1.0.1 collection, not the generic result. It reaches the
                // output only because GetGenericIODD copies the text collection after the profile
                // body.
                iodd.ExternalTextCollection.PrimaryLanguage.Text.Add(new IODD_101.TextDefinitionT(id, combinedString));
            }
            ret.DeviceFamily = copyTextRef(source.DeviceFamily);

            // Every variant is copied in order; names and descriptions stay text references.
            ret.DeviceVariantCollection.DeviceVariant = new List<IODD_generic.DeviceVariantT>();
            foreach (DeviceVariantT sourceVariant in source.DeviceVariantCollection.DeviceVariant)
            {
                IODD_generic.DeviceVariantT _variant = new IODD_generic.DeviceVariantT();
                _variant.ProductId = sourceVariant.ProductId;
                _variant.DeviceSymbol = sourceVariant.DeviceSymbol;
                _variant.DeviceIcon = sourceVariant.DeviceIcon;
                _variant.FirmwareRevision = sourceVariant.FirmwareRevision;
                _variant.HardwareRevision = sourceVariant.HardwareRevision;
                _variant.Name = copyTextRef(sourceVariant.ProductName);
                _variant.Description = copyTextRef(sourceVariant.ProductText);
                ret.DeviceVariantCollection.DeviceVariant.Add(_variant);
            }

            return ret;
        }

        /// <summary>
        /// Returns the longest leading text shared by all entries. It walks the characters of the
        /// first string and compares the same position in every string, stopping at the first
        /// string that is too short or differs. For ["Tempo", "Temp"], at position 4 "Temp" is too
        /// short, so "Temp" is returned. For ["Temp", "Tempo"] the loop ends and returns "Temp"
        /// whole. At least one entry is needed, because ss[0] is read unconditionally.
        /// </summary>
        private string CommonPrefix(List<string> ss)
        {
            int c = 0;
            string s0 = ss[0];
            for (int i = 0; i < s0.Length; i++)
            {
                char c0 = s0[i];
                foreach (string s in ss)
                {
                    // c always equals i. The length test comes first, so a shorter string ends the
                    // scan instead of being indexed past its end.
                    if (s.Length <= c || s[c] != c0)
                        return ss[0].Substring(0, c);
                }
                c++;
            }
            return ss[0];
        }

        /// <summary>
        /// The datatype collection is optional and stays empty when absent. Variables, process data
        /// and the user interface are read without null checks, while copyEventCollection handles a
        /// missing event collection itself.
        /// </summary>
        private IODD_generic.DeviceFunctionT copyDeviceFunction()
        {
            IODD_generic.DeviceFunctionT ret = new IODD_generic.DeviceFunctionT();

            if (iodd.ProfileBody.DeviceFunction.DatatypeCollection != null)
            {
                foreach (var datatype in iodd.ProfileBody.DeviceFunction.DatatypeCollection.Datatype)
                {
                    ret.DatatypeCollection.Datatype.Add(copyDatatype(datatype));
                }
            }

            ret.VariableCollection = copyVariableCollection();
            ret.ProcessDataCollection = copyProcessDataCollection();
            ret.UserInterface = copyUserInterface();
            ret.EventCollection = copyEventCollection();
            ret.ErrorTypeCollection = copyErrorTypeCollection();

            return ret;
        }

        /// <summary>
        /// Always returns an empty collection; no error types from the loaded description are
        /// carried over.
        /// </summary>
        private IODD_generic.ErrorTypeCollectionT copyErrorTypeCollection()
        {
            return new IODD_generic.ErrorTypeCollectionT();
        }

        /// <summary>
        /// A missing event collection yields an empty generic collection rather than null.
        /// </summary>
        private IODD_generic.EventCollectionT copyEventCollection()
        {
            IODD_generic.EventCollectionT ret = new IODD_generic.EventCollectionT();
            var source = iodd.ProfileBody.DeviceFunction.EventCollection;
            if (source == null)
                return ret;

            // Each event keeps its code, and its name and description stay text references.
            foreach (EventT sourceEvent in source.Event)
            {
                IODD_generic.EventDescT e = new IODD_generic.EventDescT();
                e.Code = sourceEvent.Code;
                e.Description = copyTextRef(sourceEvent.Description);
                e.Name = copyTextRef(sourceEvent.Name);
                ret.Event.Add(e);
            }

            return ret;
        }

        /// <summary>
        /// The menu collection and all three role menu sets must be present, because each is
        /// dereferenced directly.
        /// </summary>
        private IODD_generic.UserInterfaceT copyUserInterface()
        {
            UserInterfaceT source = iodd.ProfileBody.DeviceFunction.UserInterface;
            IODD_generic.UserInterfaceT ret = new IODD_generic.UserInterfaceT();

            foreach (var menu in source.MenuCollection.Menu)
            {
                ret.MenuCollection.Menu.Add(copyMenu(menu));
            }

            ret.ObserverRoleMenuSet = copyMenuSet(source.ObserverRoleMenuSet);
            ret.MaintenanceRoleMenuSet = copyMenuSet(source.MaintenanceRoleMenuSet);
            ret.SpecialistRoleMenuSet = copyMenuSet(source.SpecialistRoleMenuSet);

            return ret;
        }

        /// <summary>
        /// The identification menu is required. Parameter, observation and diagnosis menus are
        /// optional and stay unset when absent. Only menu ids are kept, as simple references.
        /// </summary>
        private IODD_generic.MenuSetT copyMenuSet(MenuSetT source)
        {
            IODD_generic.MenuSetT ret = new IODD_generic.MenuSetT();

            ret.IdentificationMenu = new IODD_generic.UIMenuRefSimpleT(source.IdentificationMenu.MenuId);
            if (source.ParameterMenu != null)
                ret.ParameterMenu = new IODD_generic.UIMenuRefSimpleT(source.ParameterMenu.MenuId);
            if (source.ObservationMenu != null)
                ret.ObservationMenu = new IODD_generic.UIMenuRefSimpleT(source.ObservationMenu.MenuId);
            if (source.DiagnosisMenu != null)
                ret.DiagnosisMenu = new IODD_generic.UIMenuRefSimpleT(source.DiagnosisMenu.MenuId);

            return ret;
        }

        /// <summary>
        /// Copies menu items in order, dispatching on runtime type to variable references, record
        /// item references and nested menu references. The three tests are independent, so an item
        /// matching none of them is left out of the result.
        /// </summary>
        private IODD_generic.MenuT copyMenu(MenuT source)
        {
            IODD_generic.MenuT ret = new IODD_generic.MenuT();
            ret.Id = source.Id;
            ret.Name = copyTextRef(source.Name);
            foreach (var sourceItem in source.Items)
            {
                if (sourceItem is UIVariableRefT)
                    ret.Items.Add(copyUIVariableRef(sourceItem as UIVariableRefT));
                if (sourceItem is UIRecordItemRefT)
                    ret.Items.Add(copyUIRecordItemRef(sourceItem as UIRecordItemRefT));
                if (sourceItem is UIMenuRefT)
                    ret.Items.Add(copyUIMenuRef(sourceItem as UIMenuRefT));
            }

            return ret;

        }

        /// <summary>
        /// Gradient and Offset are copied only when flagged present, so unflagged values keep the
        /// generic defaults. The restriction flag is copied even when false, keeping the generic
        /// presence marker in step with the source.
        /// </summary>
        private IODD_generic.UIVariableRefT copyUIVariableRef(UIVariableRefT source)
        {
            IODD_generic.UIVariableRefT ret = new IODD_generic.UIVariableRefT();
            ret.VariableId = source.VariableId;
            if (source.GradientSpecified)
                ret.Gradient = source.Gradient;
            if (source.OffsetSpecified)
                ret.Offset = source.Offset;
            ret.UnitCode = source.UnitCode;
            if (source.AccessRightRestrictionSpecified)
                ret.AccessRightRestriction = copyAccessRight(source.AccessRightRestriction);
            ret.AccessRightRestrictionSpecified = source.AccessRightRestrictionSpecified;
            ret.DisplayFormat = copyDisplayFormat(source.DisplayFormat, source.DisplayFormatSpecified);
            // A Button display format adds a ButtonT holding the button's value. copyDisplayFormat
            // maps Button to Default, so the button is marked only by this object.
            if (source.DisplayFormatSpecified && source.DisplayFormat == UIDataItemRefTDisplayFormat.Button)
            {
                ret.Button = new IODD_generic.ButtonT();
                ret.Button.ButtonValue = source.ButtonValue;
            }

            return ret;
        }

        /// <summary>
        /// Same steps as copyUIVariableRef, plus the subindex that selects one item inside the
        /// record variable.
        /// </summary>
        private IODD_generic.UIRecordItemRefT copyUIRecordItemRef(UIRecordItemRefT source)
        {
            IODD_generic.UIRecordItemRefT ret = new IODD_generic.UIRecordItemRefT();
            ret.VariableId = source.VariableId;
            if (source.GradientSpecified)
                ret.Gradient = source.Gradient;
            if (source.OffsetSpecified)
                ret.Offset = source.Offset;
            ret.UnitCode = source.UnitCode;
            if (source.AccessRightRestrictionSpecified)
                ret.AccessRightRestriction = copyAccessRight(source.AccessRightRestriction);
            ret.AccessRightRestrictionSpecified = source.AccessRightRestrictionSpecified;
            ret.DisplayFormat = copyDisplayFormat(source.DisplayFormat, source.DisplayFormatSpecified);
            if (source.DisplayFormatSpecified && source.DisplayFormat == UIDataItemRefTDisplayFormat.Button)
            {
                ret.Button = new IODD_generic.ButtonT();
                ret.Button.ButtonValue = source.ButtonValue;
            }
            ret.Subindex = source.Subindex;

            return ret;
        }

        /// <summary>
        /// Maps Bin, Dec and Hex one to one. An unflagged format and any other value, Button
        /// included, become Default. For example, specified=false with source Hex still returns
        /// Default.
        /// </summary>
        private IODD_generic.TDisplayFormat copyDisplayFormat(UIDataItemRefTDisplayFormat source, bool specified)
        {
            if (specified)
            {
                switch (source)
                {
                    case UIDataItemRefTDisplayFormat.Bin:
                        return IODD_generic.TDisplayFormat.Bin;
                    case UIDataItemRefTDisplayFormat.Dec:
                        return IODD_generic.TDisplayFormat.Dec;
                    case UIDataItemRefTDisplayFormat.Hex:
                        return IODD_generic.TDisplayFormat.Hex;
                }
            }
            return IODD_generic.TDisplayFormat.Default;
        }

        /// <summary>
        /// Copies the target menu id and, when present, the attached condition: its variable id,
        /// its optional subindex and its compared value.
        /// </summary>
        private IODD_generic.UIMenuRefT copyUIMenuRef(UIMenuRefT source)
        {
            IODD_generic.UIMenuRefT ret = new IODD_generic.UIMenuRefT();
            ret.MenuId = source.MenuId;
            if (source.Condition != null)
            {
                ret.Condition = new IODD_generic.ConditionT();
                ret.Condition.VariableId = source.Condition.VariableId;
                if (source.Condition.SubindexSpecified)
                    ret.Condition.Subindex = source.Condition.Subindex;
                ret.Condition.Value = source.Condition.Value;
            }

            return ret;
        }

        /// <summary>
        /// Copies every variable in list order. LoadIODD has already appended the expanded standard
        /// variables and the index-1 replacement, so they come out like ordinary variables.
        /// </summary>
        private IODD_generic.VariableCollectionT copyVariableCollection()
        {
            VariableCollectionT source = iodd.ProfileBody.DeviceFunction.VariableCollection;
            IODD_generic.VariableCollectionT variable = new IODD_generic.VariableCollectionT();

            foreach (var variab in source.Variable)
            {
                variable.Variable.Add(copyVariable(variab));
            }

            return variable;
        }
        /// <summary>
        /// Each entry keeps its id and optional condition; the input and output items are each
        /// optional and copied only when present.
        /// </summary>
        private IODD_generic.ProcessDataCollectionT copyProcessDataCollection()
        {
            IODD_101.ProcessDataCollectionT source = iodd.ProfileBody.DeviceFunction.ProcessDataCollection;
            IODD_generic.ProcessDataCollectionT ret = new IODD_generic.ProcessDataCollectionT();

            foreach (IODD_101.ProcessDataT sourcePd in source.ProcessData)
            {
                IODD_generic.ProcessDataT pd = new IODD_generic.ProcessDataT();
                pd.Id = sourcePd.Id;
                if (sourcePd.Condition != null)
                {
                    pd.Condition = new IODD_generic.ConditionT();
                    pd.Condition.VariableId = sourcePd.Condition.VariableId;
                    if (sourcePd.Condition.SubindexSpecified)
                        pd.Condition.Subindex = sourcePd.Condition.Subindex;
                    pd.Condition.Value = sourcePd.Condition.Value;
                }
                if (sourcePd.ProcessDataIn != null)
                {
                    pd.ProcessDataIn = copyProcessDataItem(sourcePd.ProcessDataIn);
                }
                if (sourcePd.ProcessDataOut != null)
                {
                    pd.ProcessDataOut = copyProcessDataItem(sourcePd.ProcessDataOut);
                }

                ret.ProcessData.Add(pd);
            }

            return ret;
        }

        /// <summary>
        /// The item's type is given either inline as a datatype or as a reference by id; if it is
        /// neither, Item stays null.
        /// </summary>
        private IODD_generic.ProcessDataItemT copyProcessDataItem(IODD_101.ProcessDataItemT source)
        {
            IODD_generic.ProcessDataItemT ret = new IODD_generic.ProcessDataItemT();
            ret.Id = source.Id;
            ret.BitLength = source.BitLength;
            if (source.Item is IODD_101.DatatypeT)
            {
                ret.Item = copyDatatype(source.Item as IODD_101.DatatypeT);
            }
            if (source.Item is IODD_101.DatatypeRefT)
            {
                ret.Item = new IODD_generic.DatatypeRefT((source.Item as IODD_101.DatatypeRefT).DatatypeId);
            }
            ret.Name = copyTextRef(source.Name);

            return ret;
        }

        /// <summary>
        /// Index, default, id, access rights and the dynamic flag are copied directly. The datatype
        /// is copied inline or as a reference, record item defaults are copied per subindex, and
        /// name and description stay text references.
        /// </summary>
        private IODD_generic.VariableT copyVariable(IODD_101.VariableT source)
        {
            IODD_generic.VariableT ret = new IODD_generic.VariableT();
            ret.Index = source.Index;
            ret.DefaultValue = source.DefaultValue;
            ret.Id = source.Id;
            ret.AccessRights = copyAccessRight(source.AccessRights);
            ret.Dynamic = source.Dynamic;
            if (source.Item is DatatypeT)
            {
                ret.Item = copyDatatype(source.Item as DatatypeT);
            }
            if (source.Item is DatatypeRefT)
            {
                ret.Item = new IODD_generic.DatatypeRefT((source.Item as DatatypeRefT).DatatypeId);
            }
            foreach (var sourceRii in source.RecordItemInfo)
            {
                IODD_generic.RecordItemInfoT rii = new IODD_generic.RecordItemInfoT();
                rii.Subindex = sourceRii.Subindex;
                rii.DefaultValue = sourceRii.DefaultValue;
                ret.RecordItemInfo.Add(rii);
            }
            ret.Name = copyTextRef(source.Name);
            ret.Description = copyTextRef(source.Description);

            return ret;
        }

        /// <summary>
        /// Dispatches on the runtime type of the 1.0.1 datatype and builds the matching generic
        /// type, copying the id and the fields that type carries. Integer, unsigned and float
        /// datatypes copy their value items through copyValueItem; Float32 gets no bit length here.
        /// Any type not listed ends in an ArgumentException naming that type.
        /// </summary>
        private IODD_generic.DatatypeT copyDatatype(IODD_101.DatatypeT dt)
        {
            if (dt is IODD_101.IntegerT)
            {
                var source = dt as IODD_101.IntegerT;
                var ret = new IODD_generic.IntegerT();
                ret.Id = source.Id;
                ret.BitLength = source.BitLength;
                foreach (var t in source.Items)
                {
                    ret.Items.Add(copyValueItem(t));
                }
                return ret;
            }
            if (dt is IODD_101.UIntegerT)
            {
                var source = dt as IODD_101.UIntegerT;
                var ret = new IODD_generic.UIntegerT();
                ret.Id = source.Id;
                ret.BitLength = source.BitLength;
                foreach (var t in source.Items)
                {
                    ret.Items.Add(copyValueItem(t));
                }
                return ret;
            }
            if (dt is IODD_101.Float32T)
            {
                var source = dt as IODD_101.Float32T;
                var ret = new IODD_generic.Float32T();
                ret.Id = source.Id;
                foreach (var t in source.Items)
                {
                    ret.Items.Add(copyValueItem(t));
                }
                return ret;
            }
            if (dt is IODD_101.BooleanT)
            {
                var source = dt as IODD_101.BooleanT;
                var ret = new IODD_generic.BooleanT();
                ret.Id = source.Id;
                // Each boolean value goes through copyValueItem, whose BooleanValueT branch
                // returns the generic boolean value type that this cast expects.
                foreach (var t in source.SingleValue)
                {
                    ret.SingleValue.Add(copyValueItem(t) as IODD_generic.BooleanValueT);
                }
                return ret;
            }
            if (dt is IODD_101.OctetStringT)
            {
                var source = dt as IODD_101.OctetStringT;
                return new IODD_generic.OctetStringT()
                {
                    Id = source.Id,
                    FixedLength = source.FixedLength
                };
            }
            if (dt is IODD_101.StringT)
            {
                var source = dt as IODD_101.StringT;
                var ret = new IODD_generic.StringT();
                ret.Id = source.Id;
                ret.FixedLength = source.FixedLength;
                // Only US-ASCII is kept as such; every other source encoding becomes UTF-8.
                if (source.Encoding == IODD_101.CharacterEncodingT.USASCII)
                {
                    ret.Encoding = IODD_generic.CharacterEncodingT.USASCII;
                }
                else
                {
                    ret.Encoding = IODD_generic.CharacterEncodingT.UTF8;
                }
                return ret;
            }
            if (dt is IODD_101.TimeT)
            {
                var source = dt as IODD_101.TimeT;
                return new IODD_generic.TimeT()
                {
                    Id = source.Id
                };
            }
            if (dt is IODD_101.TimeSpanT)
            {
                var source = dt as IODD_101.TimeSpanT;
                return new IODD_generic.TimeSpanT()
                {
                    Id = source.Id
                };
            }
            if (dt is IODD_101.ArrayT)
            {
                var source = dt as IODD_101.ArrayT;
                var ret = new IODD_generic.ArrayT();
                ret.Id = source.Id;
                ret.SubindexAccessSupported = source.SubindexAccessSupported;
                // Count is narrowed to byte. In the default unchecked context, values above 255
                // keep only their low 8 bits, so 300 becomes 44.
                ret.Count = (byte)source.Count;
                // Array elements are either an inline simple datatype, copied recursively, or a
                // reference by datatype id.
                if (source.Item is IODD_101.SimpleDatatypeT)
                {
                    ret.Item = copyDatatype(source.Item as IODD_101.SimpleDatatypeT);
                }
                if (source.Item is IODD_101.DatatypeRefT)
                {
                    ret.Item = new IODD_generic.DatatypeRefT((source.Item as IODD_101.DatatypeRefT).DatatypeId);
                }

                return ret;
            }
            if (dt is IODD_101.RecordT)
            {
                var source = dt as IODD_101.RecordT;
                var ret = new IODD_generic.RecordT();
                ret.Id = source.Id;
                ret.SubindexAccessSupported = source.SubindexAccessSupported;
                ret.BitLength = source.BitLength;
                // Record items keep their subindex and bit offset. The access restriction value is
                // copied only when flagged, while the flag itself is always copied.
                foreach (IODD_101.RecordItemT recordItem in source.RecordItem)
                {
                    IODD_generic.RecordItemT _recordItem = new IODD_generic.RecordItemT();
                    _recordItem.Subindex = recordItem.Subindex;
                    _recordItem.BitOffset = recordItem.BitOffset;
                    if (recordItem.AccessRightRestrictionSpecified)
                        _recordItem.AccessRightRestriction = copyAccessRight(recordItem.AccessRightRestriction);
                    _recordItem.AccessRightRestrictionSpecified = recordItem.AccessRightRestrictionSpecified;
                    if (recordItem.Item is IODD_101.SimpleDatatypeT)
                        _recordItem.Item = copyDatatype(recordItem.Item as IODD_101.SimpleDatatypeT);
                    if (recordItem.Item is DatatypeRefT)
                        _recordItem.Item = new IODD_generic.DatatypeRefT((recordItem.Item as IODD_101.DatatypeRefT).DatatypeId);
                    _recordItem.Name = copyTextRef(recordItem.Name);

                    ret.RecordItem.Add(_recordItem);
                }

                return ret;
            }
            // The process data union types carry no copied fields; an empty generic object of the
            // matching kind is returned.
            if (dt is IODD_101.ProcessDataInUnionT)
            {
                return new IODD_generic.ProcessDataInUnionT();
            }
            if (dt is IODD_101.ProcessDataOutUnionT)
            {
                return new IODD_generic.ProcessDataOutUnionT();
            }

            throw new System.ArgumentException("Could not copy datatype to generic format: " + dt.GetType().ToString());
        }

        /// <summary>
        /// Write-only and read-write map directly; every other value, ro included, becomes
        /// read-only.
        /// </summary>
        private IODD_generic.AccessRightsT copyAccessRight(IODD_101.AccessRightsT source)
        {
            switch (source)
            {
                case IODD_101.AccessRightsT.wo:
                    return IODD_generic.AccessRightsT.wo;
                case IODD_101.AccessRightsT.rw:
                    return IODD_generic.AccessRightsT.rw;
                default:
                    return IODD_generic.AccessRightsT.ro;
            }
        }

        /// <summary>
        /// Checks the family first (single value or range), then the concrete integer, unsigned,
        /// float or boolean type, and copies the name reference and the values. Anything not
        /// matched throws ArgumentException, including a single value or range of an unlisted type.
        /// </summary>
        private IODD_generic.AbstractValueT copyValueItem(IODD_101.AbstractValueT item)
        {
            if (item is IODD_101.SingleValueT)
            {
                if (item is IODD_101.IntegerValueT)
                {
                    return new IODD_generic.IntegerValueT()
                    {
                        Name = copyTextRef((item as IODD_101.IntegerValueT).Name),
                        Value = (item as IODD_101.IntegerValueT).Value
                    };
                }
                if (item is IODD_101.UIntegerValueT)
                {
                    return new IODD_generic.UIntegerValueT()
                    {
                        Name = copyTextRef((item as IODD_101.UIntegerValueT).Name),
                        Value = (item as IODD_101.UIntegerValueT).Value
                    };
                }
                if (item is IODD_101.Float32ValueT)
                {
                    return new IODD_generic.Float32ValueT()
                    {
                        Name = copyTextRef((item as IODD_101.Float32ValueT).Name),
                        Value = (item as IODD_101.Float32ValueT).Value
                    };
                }
                if (item is IODD_101.BooleanValueT)
                {
                    return new IODD_generic.BooleanValueT()
                    {
                        Name = copyTextRef((item as IODD_101.BooleanValueT).Name),
                        Value = (item as IODD_101.BooleanValueT).Value
                    };
                }
            }
            if (item is IODD_101.ValueRangeT)
            {
                if (item is IODD_101.IntegerValueRangeT)
                {
                    return new IODD_generic.IntegerValueRangeT()
                    {
                        Name = copyTextRef((item as IODD_101.IntegerValueRangeT).Name),
                        LowerValue = (item as IODD_101.IntegerValueRangeT).LowerValue,
                        UpperValue = (item as IODD_101.IntegerValueRangeT).UpperValue
                    };
                }
                if (item is IODD_101.UIntegerValueRangeT)
                {
                    return new IODD_generic.UIntegerValueRangeT()
                    {
                        Name = copyTextRef((item as IODD_101.UIntegerValueRangeT).Name),
                        LowerValue = (item as IODD_101.UIntegerValueRangeT).LowerValue,
                        UpperValue = (item as IODD_101.UIntegerValueRangeT).UpperValue
                    };
                }
                if (item is IODD_101.Float32ValueRangeT)
                {
                    return new IODD_generic.Float32ValueRangeT()
                    {
                        Name = copyTextRef((item as IODD_101.Float32ValueRangeT).Name),
                        LowerValue = (item as IODD_101.Float32ValueRangeT).LowerValue,
                        UpperValue = (item as IODD_101.Float32ValueRangeT).UpperValue
                    };
                }
            }
            throw new System.ArgumentException("Can not copy ValueItem to generic: " + item.GetType().ToString());
        }

        /// <summary>
        /// Null passes through as null, so optional text references such as a missing description
        /// stay absent instead of failing.
        /// </summary>
        private IODD_generic.TextRefT copyTextRef(IODD_101.TextRefT source)
        {
            if (source == null)
                return null;
            return new IODD_generic.TextRefT(source.TextId);
        }

        /// <summary>
        /// Merges one language into a text collection. Code "en" targets the primary language; any
        /// other code targets the first secondary language with the same code. If no target exists,
        /// the language object itself is added to the list. Otherwise its texts are appended
        /// without checking ids, so an id present in both appears twice; merging the same "de" file
        /// twice keeps both sets.
        /// </summary>
        private void addLanguage(IODD_101.ExternalTextCollectionT textCollection, IODD_101.LanguageT language)
        {
            LanguageT t = null;
            if (language.Lang == "en")
            {
                t = textCollection.PrimaryLanguage;
            }
            else
            {
                t = textCollection.Language.Find(l => l.Lang == language.Lang);
            }

            if (t == null)
            {
                textCollection.Language.Add(language);
            }
            else
            {
                t.Text.AddRange(language.Text);
            }
        }

        /// <summary>
        /// Replaces the device's index-1 variable with one built from StdDirectParameterRef, if the
        /// device declares one; otherwise nothing changes. Only the first variable with index 1 is
        /// removed. Id, access rights, default, dynamic flag, name and datatype come from the
        /// reference; record item info and description are taken only when present.
        /// </summary>
        private void addStdDirectParameterRef()
        {
            var variables = iodd.ProfileBody.DeviceFunction.VariableCollection;
            var directParamRef = variables.StdDirectParameterRef;
            if (directParamRef == null)
                return;
            var oldDefinition = variables.Variable.Find(v => v.Index == 1);
            if (oldDefinition != null)
                variables.Variable.Remove(oldDefinition);
            VariableT newDefinition = new VariableT();
            newDefinition.Id = directParamRef.Id;
            newDefinition.Index = 1;
            newDefinition.AccessRights = directParamRef.AccessRights;
            newDefinition.DefaultValue = directParamRef.DefaultValue;
            newDefinition.Dynamic = directParamRef.Dynamic;
            if (directParamRef.RecordItemInfo != null)
                newDefinition.RecordItemInfo = directParamRef.RecordItemInfo;
            newDefinition.Name = directParamRef.Name;
            if (directParamRef.Description != null)
                newDefinition.Description = directParamRef.Description;
            // The item is assigned by reference, not copied, so the two changes below also alter
            // the datatype inside StdDirectParameterRef. The item must be a RecordT for them to
            // apply.
            newDefinition.Item = directParamRef.Item;
            (newDefinition.Item as RecordT).SubindexAccessSupported = false;
            (newDefinition.Item as RecordT).BitLength = 128;

            variables.Variable.Add(newDefinition);
        }

        /// <summary>
        /// Expands every StdVariableRef of the device into a full variable copied from the standard
        /// definition with the same id, and appends it to the device's variables. The new variable
        /// shares the standard datatype object, which is restricted in place: by the reference's
        /// listed value items, per record subindex, and by the fixed-length restriction for
        /// strings, octet strings and arrays.
        /// </summary>
        private void addStdVariableRef()
        {
            IODDStandardVariableCollectionT stdVariables = standardDefinitions.VariableCollection;
            VariableCollectionT myVariableCollection = iodd.ProfileBody.DeviceFunction.VariableCollection;

            foreach (var stdVariableRef in myVariableCollection.StdVariableRef)
            {
                // The referenced id must exist in the standard definitions, because the found
                // definition is dereferenced without a null check.
                var dt = stdVariables.Variable.Find(v => v.Id == stdVariableRef.Id);

                VariableT newVariable = new VariableT();
                newVariable.Id = dt.Id;
                newVariable.Index = dt.Index;
                newVariable.AccessRights = dt.AccessRights;
                // A default value given on the reference takes priority over the standard default.
                newVariable.DefaultValue = stdVariableRef.DefaultValue != null ? stdVariableRef.DefaultValue : dt.DefaultValue;
                newVariable.Dynamic = dt.Dynamic;

                // Simple datatypes are restricted directly. Any other datatype is handled as a
                // record, and each StdRecordItemRef picks the record item with the same subindex
                // and restricts its simple datatype.
                if (dt.Item is SimpleDatatypeT)
                {
                    applyStdValueItems(dt.Item as SimpleDatatypeT, stdVariableRef.Items);
                }
                else
                {
                    foreach (var recordItemRef in stdVariableRef.StdRecordItemRef)
                    {
                        var record = dt.Item as RecordT;
                        var recordItem = record.RecordItem.Find((ri) => { return ri.Subindex == recordItemRef.Subindex; });
                        applyStdValueItems(recordItem.Item as SimpleDatatypeT, recordItemRef.Items);
                    }
                }

                if (dt.RecordItemInfo != null)
                    newVariable.RecordItemInfo = dt.RecordItemInfo;

                newVariable.Name = dt.Name;
                if (dt.Description != null)
                    newVariable.Description = dt.Description;
                newVariable.Item = dt.Item;
                // Length restrictions only shrink. With a standard fixed length of 64 and a
                // restriction of 32 the result is 32; a restriction of 100 leaves 64.
                if (dt.Item is StringT && stdVariableRef.FixedLengthRestrictionSpecified)
                {
                    StringT ot = (StringT)dt.Item;
                    ot.FixedLength = Math.Min(ot.FixedLength, stdVariableRef.FixedLengthRestriction);
                }
                if (dt.Item is OctetStringT && stdVariableRef.FixedLengthRestrictionSpecified)
                {
                    OctetStringT ot = (OctetStringT)dt.Item;
                    ot.FixedLength = Math.Min(ot.FixedLength, stdVariableRef.FixedLengthRestriction);
                }
                if (dt.Item is ArrayT && stdVariableRef.FixedLengthRestrictionSpecified)
                {
                    ArrayT ot = (ArrayT)dt.Item;
                    // For arrays the restriction limits the element count, converted to uint to
                    // match Count for Math.Min.
                    ot.Count = Math.Min(ot.Count, (uint)stdVariableRef.FixedLengthRestriction);
                }

                myVariableCollection.Variable.Add(newVariable);
            }
        }

        /// <summary>
        /// Replaces the value items of an integer or unsigned datatype with the selection the
        /// reference lists. An empty list keeps all the standard items, and any other datatype is
        /// left unchanged. Items are collected in reference order and swapped in at the end.
        /// </summary>
        private void applyStdValueItems(SimpleDatatypeT datatype, List<object> stdValueItems)
        {
            if (stdValueItems.Count == 0)
                return;
            List<AbstractValueT> newItems = new List<AbstractValueT>();

            if (datatype is IntegerT)
            {
                var integer = datatype as IntegerT;

                foreach (object stdValueItem in stdValueItems)
                {

                    // A single-value reference keeps every existing standard single value equal to
                    // the parsed number. With standard values 0, 1 and 2 and references to 2 then
                    // 0, the items become [2, 0]. A number with no match adds nothing.
                    if (stdValueItem is StdSingleValueRefT)
                    {
                        StdSingleValueRefT stdSingle = stdValueItem as StdSingleValueRefT;
                        // long.Parse throws for text that is not an integer, and the exception
                        // leaves LoadIODD.
                        var singleValue = long.Parse(stdSingle.Value);
                        foreach (var item in integer.Items)
                        {
                            if (item is IntegerValueT)
                            {
                                var intValue = item as IntegerValueT;
                                if (intValue.Value == singleValue)
                                {
                                    newItems.Add(intValue);
                                }
                            }
                        }
                    }

                    // A range reference keeps an existing range only when both bounds match
                    // exactly; a range that merely overlaps is dropped.
                    if (stdValueItem is StdValueRangeRefT)
                    {
                        StdValueRangeRefT stdRange = stdValueItem as StdValueRangeRefT;
                        var lowerValue = long.Parse(stdRange.LowerValue);
                        var upperValue = long.Parse(stdRange.UpperValue);
                        foreach (var item in integer.Items)
                        {
                            if (item is IntegerValueRangeT)
                            {
                                var intRangeValue = item as IntegerValueRangeT;
                                if (intRangeValue.LowerValue == lowerValue && intRangeValue.UpperValue == upperValue)
                                {
                                    newItems.Add(intRangeValue);
                                }
                            }
                        }
                    }

                    // Single values and ranges defined on the reference itself are created new,
                    // keeping their name reference when one is given.
                    if (stdValueItem is StdDataItemRefTSingleValue)
                    {
                        StdDataItemRefTSingleValue stdSingle = stdValueItem as StdDataItemRefTSingleValue;
                        var singleValue = long.Parse(stdSingle.Value);
                        var vi = new IntegerValueT(singleValue);
                        if (stdSingle.Name != null)
                            vi.Name = stdSingle.Name;
                        newItems.Add(vi);
                    }

                    if (stdValueItem is StdDataItemRefTValueRange)
                    {
                        StdDataItemRefTValueRange stdRange = stdValueItem as StdDataItemRefTValueRange;
                        var lowerValue = long.Parse(stdRange.LowerValue);
                        var upperValue = long.Parse(stdRange.UpperValue);
                        var vr = new IntegerValueRangeT(lowerValue, upperValue);
                        if (stdRange.Name != null)
                            vr.Name = stdRange.Name;
                        newItems.Add(vr);
                    }
                }
                // Clearing and refilling keeps the same list object, so every holder of this
                // datatype sees the restricted items.
                integer.Items.Clear();
                integer.Items.AddRange(newItems);
            }

            // Follows the same selection rules as the integer branch, with values parsed as ulong,
            // so a negative number throws instead of matching.
            if (datatype is UIntegerT)
            {
                var uinteger = datatype as UIntegerT;

                foreach (object stdValueItem in stdValueItems)
                {

                    if (stdValueItem is StdSingleValueRefT)
                    {
                        StdSingleValueRefT stdSingle = stdValueItem as StdSingleValueRefT;
                        var singleValue = ulong.Parse(stdSingle.Value);
                        foreach (var item in uinteger.Items)
                        {
                            if (item is UIntegerValueT)
                            {
                                var intValue = item as UIntegerValueT;
                                if (intValue.Value == singleValue)
                                {
                                    newItems.Add(intValue);
                                }
                            }
                        }
                    }

                    if (stdValueItem is StdValueRangeRefT)
                    {
                        StdValueRangeRefT stdRange = stdValueItem as StdValueRangeRefT;
                        var lowerValue = ulong.Parse(stdRange.LowerValue);
                        var upperValue = ulong.Parse(stdRange.UpperValue);
                        foreach (var item in uinteger.Items)
                        {
                            if (item is UIntegerValueRangeT)
                            {
                                var intRangeValue = item as UIntegerValueRangeT;
                                if (intRangeValue.LowerValue == lowerValue && intRangeValue.UpperValue == upperValue)
                                {
                                    newItems.Add(intRangeValue);
                                }
                            }
                        }
                    }

                    if (stdValueItem is StdDataItemRefTSingleValue)
                    {
                        StdDataItemRefTSingleValue stdSingle = stdValueItem as StdDataItemRefTSingleValue;
                        var singleValue = ulong.Parse(stdSingle.Value);
                        var vi = new UIntegerValueT(singleValue);
                        if (stdSingle.Name != null)
                            vi.Name = stdSingle.Name;
                        newItems.Add(vi);
                    }

                    if (stdValueItem is StdDataItemRefTValueRange)
                    {
                        StdDataItemRefTValueRange stdRange = stdValueItem as StdDataItemRefTValueRange;
                        var lowerValue = ulong.Parse(stdRange.LowerValue);
                        var upperValue = ulong.Parse(stdRange.UpperValue);
                        var vr = new UIntegerValueRangeT(lowerValue, upperValue);
                        if (stdRange.Name != null)
                            vr.Name = stdRange.Name;
                        newItems.Add(vr);
                    }
                }
                uinteger.Items.Clear();
                uinteger.Items.AddRange(newItems);
            }
        }

        /// <summary>
        /// Returns a new array holding the elements of first followed by those of last; [1, 2] and
        /// [3] give [1, 2, 3]. Neither input is changed, and a null input throws when its Length is
        /// read.
        /// </summary>
        private static T[] mergeArray<T>(T[] first, T[] last)
        {
            int len1 = first.Length;
            int len2 = last.Length;
            T[] all = (T[])System.Array.CreateInstance(typeof(T), len1 + len2);
            System.Array.Copy(first, 0, all, 0, len1);
            System.Array.Copy(last, 0, all, len1, len2);
            return all;
        }
    }
}
