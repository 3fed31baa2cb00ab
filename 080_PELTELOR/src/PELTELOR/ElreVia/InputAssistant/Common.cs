/*
 * Provides shared static helpers for the input assistant. Keyword, operator, data-type and
 * conversion-operator lists are read from one scanner, created on first use, and wrapped as
 * reserved-symbol items. Callers can veto single entries through the callback delegates, and the
 * extended-programming feature setting can drop some operators. Other helpers walk the object
 * manager's parent chains to find the applications, device, target settings and library manager
 * items in scope. The rest filter and condense signatures and split their variables into input,
 * in-out and output lists. The scanner and the library manager are cached in static fields and
 * shared by every caller, while feature settings are read again on each access.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.PlcLogicObject;

namespace PELTELOR.ElreVia.InputAssistant
{
    /// <summary>
    /// Some common utilities.
    /// </summary>
    public abstract class Common
    {
        /// <summary>
        /// Callback for collecting operators (that are operator keywords).
        /// </summary>
        /// <param name="op">[in] Operator.</param>
        /// <param name="stOperator">[in] Operator text.</param>
        /// <returns>
        /// True: collect operator.
        /// False: skip operator und continue collecting.
        /// </returns>
        public delegate bool CollectOperatorsCallback(Operator op, String stOperator);

        /// <summary>
        /// Callback for collecting conversion operators.
        /// </summary>
        /// <param name="stConversionOperator">[in] Conversion operator to collect or skip.</param>
        /// <returns>
        /// True: collect operator.
        /// False: skip operator und continue collecting.
        /// </returns>
        public delegate bool CollectConversionOperatorsCallback(String stConversionOperator);

        /// <summary>
        /// Callback for collecting labels.
        /// </summary>
        /// <param name="labelStmt">[in] Label to collect or skip.</param>
        /// <returns>
        /// True: collect operator.
        /// False: skip operator und continue collecting.
        /// </returns>
        public delegate bool CollectLabelsCallback(ILabelStatement labelStmt);

        /// <summary>
        /// Callback for collecting signatures.
        /// </summary>
        /// <param name="pcc">[in] Current pre compile context.</param>
        /// <param name="signature">[in] Signature to collect or skip.</param>
        /// <param name="signParent">[in] Parent signature of the checked signature.
        /// If the checked signature is alone null.</param>
        /// <returns>
        /// True: collect signature.
        /// False: skip variable und continue collecting.
        /// </returns>
        public delegate bool CollectSignaturesCallback(IPreCompileContext pcc, ISignature signature, ISignature signParent);

        /// <summary>
        /// Callback for collecting sub signatures.
        /// </summary>
        /// <param name="pcc">[in] Current pre compile context.</param>
        /// <param name="signature">[in] Signature owning the variable.</param>
        /// <param name="signSub">[in] Sub signature to collect or skip.</param>
        /// <returns>
        /// True: collect signature.
        /// False: skip variable und continue collecting.
        /// </returns>
        public delegate bool CollectSubSignaturesCallback(IPreCompileContext pcc, ISignature signature, ISignature signSub);

        /// <summary>
        /// Callback for collecting variables.
        /// </summary>
        /// <param name="pcc">[in] Current pre compile context.</param>
        /// <param name="signature">[in] Signature owning the variable.</param>
        /// <param name="variable">[in] Variable to collect or skip.</param>
        /// <param name="signTopLevel">[in] Signature containing the variable, possibly an overridden one</param>
        /// <returns>
        /// True: collect variable.
        /// False: skip variable und continue collecting.
        /// </returns>
        public delegate bool CollectVariablesCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel);

        #region Internals

        /// <summary>
        /// Null until the Scanner property is first read; from then on that one instance serves
        /// every collection method and GetPOUTypeString.
        /// </summary>
        private static IScanner s_scanner;

        #endregion

        #region Constants

        /// <summary>
        /// Guid of object SVPOUs.
		/// </summary>
        [Obsolete("Use the constant defined in DevelopmentDocumentPersistencyHandler!")]
        public static readonly Guid GUID_SVPOUS = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");

        /// <summary>
        /// Guid of object SVDevices.
		/// </summary>
        [Obsolete("Use the constant defined in DevelopmentDocumentPersistencyHandler!")]
        public static readonly Guid GUID_SVDEVICES = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");

        /// <summary>
        /// Class id for CLSID_ManagedLibraryManager.
		/// </summary>
        private readonly static Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

        /// <summary>
        /// List of 'standard' object types which are excluded from the input list if
        /// specified possible variable types is 'only specific and derived types (not derived from components only)'.
        /// </summary>
        public static List<Type> s_typesToExclude = new List<Type>();

        #endregion


        #region Contructor

        /// <summary>
        /// Runs once before the class is first used, so TypesToExclude always holds the device and
        /// PLC logic object interfaces; the list is public and mutable, so entries added by callers
        /// are seen by every later reader.
        /// </summary>
        static Common()
        {
            s_typesToExclude.Add(typeof(IDeviceObject));
            s_typesToExclude.Add(typeof(IPlcLogicObject));
		}

        #endregion

        #region Functions


        /// <summary>
        /// Calculates key for dictionary of signatures.
        /// </summary>
        /// <param name="stName">Name of signature as key value.</param>
        /// <param name="pcc">Precompile context.</param>
        public static string GetKey(string stName, IPreCompileContext pcc)
        {
            // Upper-casing makes the key case-insensitive, so "fbMotor" and "FBMOTOR" give the
            // same dictionary key.
            string stUpperName = stName.ToUpperInvariant();


            // Only IPreCompileContext7 exposes a library path and an application guid; a null
            // context or any other context yields the plain upper-cased name.
            if (pcc != null && pcc is IPreCompileContext7)
            {
                IPreCompileContext7 pcc7 = pcc as IPreCompileContext7;

                // Example: name "Foo" with no library path and an empty application guid gives
                // "FOO_P"; with library path "libX" it gives "FOO_libX" (the path is not
                // upper-cased); with no library path and a non-empty application guid it stays
                // "FOO".
                if (String.IsNullOrEmpty(pcc7.LibraryPath))
                {
                    if (pcc7.ApplicationGuid == Guid.Empty)
                    {
                        stUpperName += "_P";
                    }
                }
                else
                {
                    stUpperName = stUpperName + "_" + pcc7.LibraryPath;
                }

            }

            return stUpperName;
        }

        /// <summary>
        /// Defines types that are excluded from possible types for a new variable
        /// if the user choose 'only specific and derived types (not derived from components only)'
        /// </summary>
        public static List<Type> TypesToExclude
        {
            // Returns the same list instance as s_typesToExclude, not a copy, so changes made
            // through it are shared.
            get { return s_typesToExclude; }
        }

        /// <summary>
        /// Collects all signatures for a open declaration editor.
        /// </summary>
        /// <param name="selector">[in] Use selector to get clicked iaScope.</param>
        /// <param name="bSort">[in] True: sort signatures.</param>
        /// <param name="iasScope">[in] signature iaScope.</param>
        /// <returns>Array of signatures.</returns>
        public static IInputAssistantItem[] CollectSignatures(ISelector selector, bool bSort, InputAssistantScope iasScope)
        {
            // When no scope is passed, one is built from the selector's project handle and object
            // guid, so callers may pass null.
            if (iasScope == null)
            {
                iasScope = new InputAssistantScope(selector.nProjectHandle, selector.objectGuid);
            }

            SignatureCollector sc;

            // The StructuredView selector flag picks the structured collector; otherwise the flat
            // one is used. Both share the SignatureCollector base and its Walk/GetResult sequence.
            if (selector.GetFlag(SelectorFlags.StructuredView))
            {
                sc = new StructuredSignatureCollector(selector, iasScope, bSort);
            }
            else
            {
                sc = new FlatSignatureCollector(selector, iasScope, bSort);
            }

            // Walk must run before GetResult, because GetResult only hands back what the walk
            // gathered.
            sc.Walk();

            return sc.GetResult();
        }


        /// <summary>
        /// Collects standard data types.
        /// </summary>
        /// <param name="callback">Callback for collecting.</param>
        /// <returns>Standard data types.</returns>
        public static IInputAssistantItem[] CollectStandardTypes(AcceptOperatorEventHandler callback)
        {
            // A null array from the scanner leads to an empty result array, not null.
            Operator[] types = Scanner.GetDataTypes();
            // Keyed by the item text, so a spelling produced twice overwrites the earlier item and
            // appears only once in the result.
            LDictionary<string, IInputAssistantItem> items = new LDictionary<string, IInputAssistantItem>();

            if (types != null)
            {
                string stType = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "StandardDatatype");

                foreach (Operator op in types)
                {
                    if (op == Operator.NotEqual) // no identifier
                    {
                        continue;
                    }

                    // Each data type is offered in two spellings: the text from
                    // GetOperatorText(op) and the text from GetOperatorText(op, true). The
                    // callback is asked separately for each, so a caller can accept one spelling
                    // and reject the other; if both texts are equal, the dictionary keeps a single
                    // item.
                    string st = Scanner.GetOperatorText(op);

                    if (callback == null || callback(op, st))
                    {
                        items[st] = new ReservedSymbolInputAssistantItem(st, stType);
                    }

                    st = Scanner.GetOperatorText(op, true);

                    if (callback == null || callback(op, st))
                    {
                        items[st] = new ReservedSymbolInputAssistantItem(st, stType);
                    }
                }
            }

            // The result order follows the enumeration order of the dictionary's Values, not the
            // scanner's order.
            IInputAssistantItem[] itemsToReturn = new IInputAssistantItem[items.Count];

            items.Values.CopyTo(itemsToReturn, 0);

            return itemsToReturn;
        }

        /// <summary>
        /// Gets the Options FeatureSettingsManager
        /// </summary>
        private static IFeatureSettingsManager FeatureSettingsMgr
        {
            get
            {
                // Returns null when no feature settings manager is registered; both feature
                // properties below treat null as "enabled".
                if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFeatureSettingsManager).FullName))
                {
                    return (IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFeatureSettingsManager).FullName);
                }
                else
                {
                    return null;
                }
            }
        }

        private static bool SupportsExtendedProgrammingFeatures
        {
            get
            {
            IFeatureSettingsManager fsm = FeatureSettingsMgr;

                // With no manager, extended features count as supported; otherwise the
                // "language-model" setting decides, defaulting to true.
                return fsm == null || fsm.GetFeatureSettingValue("language-model", "support-extended-programming-features", true);
            }
        }

        private static bool IsExtendedProgrammingFeature(Operator op)
        {
            // When extended features are supported, nothing counts as extended, so the keyword and
            // operator collectors filter nothing here. Only when they are switched off are the
            // twelve operators below reported and dropped from those lists.
            if( SupportsExtendedProgrammingFeatures )
            {
                return false;
            }

            switch( op )
            {
                case Operator.UNICODESTRING:
                case Operator.UNICODECHAR:
                case Operator.REFERENCE:
                case Operator.REFERENCETO:
                case Operator.X_POINTER:
                case Operator.X_POINTERTO:
                case Operator.X_ANY:
                case Operator.NULL:
                case Operator.X_ARRAY:
                case Operator.SUPER:
                case Operator.INTERFACE:
                case Operator.EXTENDS:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
		/// Collects all keywords of IEC language.
		/// </summary>
		/// <param name="language"></param>
        /// <param name="callbackCollectorOperators">Callback for collecting</param>
		/// <returns>all keywords</returns>
        public static LList<IInputAssistantItem> CollectKeywords(IECLanguage language, CollectOperatorsCallback callbackCollectorOperators)
        {
            // TRUE and FALSE are appended after the filtered list without asking the callback or
            // the extended-feature filter, so they are always present even if the callback would
            // reject them.
            LList<IInputAssistantItem> items = CollectKeywordsSkipBooleanConstants(language, callbackCollectorOperators);
           
            // Uses the same "Keyword" resource text as the skip variant, so the added constants
            // look like the other keywords.
            string stReservedWord = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Keyword");
                
            items.Add(new ReservedSymbolInputAssistantItem("TRUE", stReservedWord));
            items.Add(new ReservedSymbolInputAssistantItem("FALSE", stReservedWord));

            return items;
        }

        /// <summary>
        /// Gathers the scanner's keywords for the language. For each one it first checks the
        /// extended-feature filter and then the callback; this method itself adds no TRUE or FALSE
        /// entries.
        /// </summary>
        public static LList<IInputAssistantItem> CollectKeywordsSkipBooleanConstants(IECLanguage language, CollectOperatorsCallback callbackCollectorOperators)
		{
			// A null keyword array yields an empty list.
			Operator[] types = Scanner.GetKeywords(language);
			LList<IInputAssistantItem> items = new LList<IInputAssistantItem>();
            string stType = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Keyword");

			if (types != null)
			{
				foreach (Operator op in types)
				{
					// The text is computed before filtering so that the callback receives both the
					// operator and its spelling.
					string st = Scanner.GetOperatorText(op);

                    if( !IsExtendedProgrammingFeature(op) )
                    {
                        if (callbackCollectorOperators == null || callbackCollectorOperators(op, st))
                        {
                            items.Add(new ReservedSymbolInputAssistantItem(st, stType));
                        }
                    }
				}
			}

			return items;
		}

        /// <summary>
		/// Collects all operators of IEC language.
		/// </summary>
		/// <param name="language"></param>
        /// <param name="callbackCollectorOperatos">Callback for collecting operators.</param>
        /// <param name="bIntelliSense">True: Only needed operators (operators with more or equal three characters, all operators starting with two '_' and 'IS').</param>
		/// <returns>all operators</returns>
        public static LList<IInputAssistantItem> CollectOperators(IECLanguage language, CollectOperatorsCallback callbackCollectorOperatos, bool bIntelliSense)
		{
			// A null operator array yields an empty list.
			Operator[] ops = Scanner.GetOperators(language);
			LList<IInputAssistantItem> items = new LList<IInputAssistantItem>();

			if (ops != null)
			{
                string stType = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Operator");

				foreach (Operator op in ops)
				{
					if (op == Operator.NonStrict) // Disable REF= operator in input assistant.
					{
						continue;
					}

					string st = Scanner.GetOperatorText(op);

                    // In IntelliSense mode, texts of two or fewer characters or starting with "__"
                    // are dropped, unless the operator is CALL, PARAM, PARAMTYPE, T_EN, IS or
                    // T_ENO. Example: a two-character text for any other operator is skipped,
                    // while a three-character text passes on to the next filters.
                    if (bIntelliSense && ((st.Length <= 2 || st.StartsWith("__")) && op != Operator.CALL && op != Operator.PARAM && op != Operator.PARAMTYPE && op != Operator.T_EN && op != Operator.IS && op != Operator.T_ENO))
                    {
                        continue;
                    }

                    // The extended-feature filter runs after the IntelliSense filter and before
                    // the callback, so the callback never sees operators that are hidden by the
                    // feature setting.
                    if (!IsExtendedProgrammingFeature(op))
                    {
                        if (callbackCollectorOperatos == null || callbackCollectorOperatos(op, st))
                        {
                            // Items keep the scanner's order; nothing is sorted or deduplicated
                            // here.
                            items.Add(new ReservedSymbolInputAssistantItem(st, stType));
                        }
                    }
				}
			}

			return items;
        }

        /// <summary>
        /// Wraps each conversion operator string from the scanner as an item labelled with the
        /// "ConversionOperator" resource text. A null array gives an empty list, a null callback
        /// accepts everything, and no extended-feature filter applies.
        /// </summary>
        public static LList<IInputAssistantItem> CollectConversionOperators(CollectConversionOperatorsCallback callback)
        {
            string[] ops = Scanner.GetConversionOperators();
            LList<IInputAssistantItem> items = new LList<IInputAssistantItem>();

            if (ops != null)
            {
                string stType = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ConversionOperator");

                foreach (string op in ops)
                {
                    if (callback == null || callback(op))
                    {
                        items.Add(new ReservedSymbolInputAssistantItem(op, stType));
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Returns true if a variable is a variable in the IO confuguration
        /// </summary>
        public static bool IsIOConfigGVL(ISignature signature)
        {
            // A null signature throws here at the Name access.
            string stSignatureName = signature.Name;

            // Rejects short names early and makes the indexed checks below safe; every accepted
            // prefix is longer than ten characters anyway.
            if(stSignatureName.Length < 10)
            {
                return false;
            }

            // The cheap three-character test skips the prefix comparisons for most names. Example:
            // "IOCONFIGREMOTE_GLOBALS_X" returns true, while "IOC_ABCDEFGH" passes this test but
            // fails every prefix and returns false.
            if (stSignatureName[0] == 'I' && stSignatureName[1] == 'O' && stSignatureName[2] == 'C')
            {
                if (signature.Name.StartsWith("IOCONFIG_GLOBALS_MAPPING") || 
                    signature.Name.StartsWith("IOCONFIG_GLOBALS") || 
                    signature.Name.StartsWith("IOCONFIGREMOTE_GLOBALS"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the GVL of a signature should get the icon of the signature
        /// </summary>
        public static bool UseGVLIcon(ISignature signature)
        {
            // The assert only acts in debug builds; in release a null reaches IsIOConfigGVL and
            // throws there.
            Debug.Assert(signature != null, "signature != null");

            // True for IO configuration GVLs or for any signature that carries the
            // "inputassistant_usegvlicon" attribute.
            if (IsIOConfigGVL(signature) || signature.HasAttribute("inputassistant_usegvlicon"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks a signature.
        /// </summary>
        /// <param name="signature">Signature.</param>
        public static bool Check(ISignature signature)
        {
            // IO configuration GVLs are always accepted, before any private, library or hiding
            // flag is looked at.
            if (IsIOConfigGVL(signature))
            {
                return true;
            }

            // A signature counts as hidden when it is private, internal or library-flagged, or is
            // a control point with a library path, or is hidden for the
            // designer/hierarchy/target/derivation/library-info mask with GlobalStatic cleared
            // (unless it has the property attribute), or has the implicit-code attribute.
            if (signature.GetFlag(SignatureFlag.Private)
                || signature.GetFlag(SignatureFlag.Internal)
                || signature.GetFlag(SignatureFlag.Library)
                || (signature.GetFlag(SignatureFlag.ControlPoint) && !String.IsNullOrEmpty(signature.LibraryPath)
                || (VisibilityUtil.IsHiddenSignature(signature, (GUIHidingFlags)(GUIHidingFlags.HideInDesigner | GUIHidingFlags.HideInHierarchy | GUIHidingFlags.HideInTarget | GUIHidingFlags.HideInDerivation | GUIHidingFlags.HideInLibraryInfo) & ~GUIHidingFlags.GlobalStatic) && !signature.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
                || signature.HasAttribute(CompileAttributes.ATTRIBUTE_IMPLICIT_CODE)))
            {
                // The show attribute overrides every hiding condition above, so a hidden signature
                // that carries it is still returned as true.
                if (!signature.HasAttribute(CompileAttributes.ATTRIBUTE_SHOW))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks a variable.
        /// </summary>
        /// <param name="variable">Variable.</param>
        public static bool Check(IVariable variable)
        {
            // Every hiding flag except GlobalStatic counts, so a variable hidden only as global
            // static is still accepted.
            if (VisibilityUtil.IsHiddenVariable(variable, ~GUIHidingFlags.GlobalStatic))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is the type structured?
        /// </summary>
        /// <param name="type">type</param>
        /// <returns>true if type is structured or is an array of structured type.</returns>
        public static bool IsStructured(IType type)
        {
            // A null type counts as not structured.
            if (type == null)
            {
                return false;
            }

            switch (type.Class)
            {
                case TypeClass.Struct:
                case TypeClass.Union:
                    return true;
                // Arrays recurse into their base type, so an array of an array of a struct is
                // structured. An Array-class type that does not implement IArrayType returns
                // false.
                case TypeClass.Array:
                    IArrayType arrType = type as IArrayType;

                    if (arrType == null)
                    {
                        return false;
                    }

                    return IsStructured(arrType.Base);
                default:
                    return false;
            }
        }

        /// <summary>
        /// True only for two distinct signatures that share the same non-empty parent object guid,
        /// for example two methods of one POU. Null arguments, top-level signatures or the same
        /// reference passed twice all give false.
        /// </summary>
        public static bool IsBrother(ISignature signature1, ISignature signature2)
        {
            if (signature1 == null || signature2 == null)
            {
                return false;
            }

            // Signatures without a parent object, such as top-level POUs, are never siblings.
            if (signature1.ParentObjectGuid == Guid.Empty || signature2.ParentObjectGuid == Guid.Empty)
            {
                return false;
            }

            if (signature1 == signature2)
            {
                return false;
            }


            if (signature1.ParentObjectGuid == signature2.ParentObjectGuid)
            {
                // Method or Property defined in the same POU as method or property under definition
                return true;
            }

            return false;
        }

        public static bool IsCallableChildMethod(ISignature signature, ISignature signCurrent)
        {
            if (signCurrent == null || signature == null)
            {
                return false;
            }

            // Two cases return true. First, signature is a function or method, not a property,
            // whose parent is signCurrent itself. Second, both share the same non-empty parent.
            // The second case checks neither the POU type nor the property attribute, so sibling
            // properties and signCurrent itself also match.
            if (signature.ParentObjectGuid != Guid.Empty && signature.ParentObjectGuid == signCurrent.ObjectGuid && (signature.POUType == Operator.Function || signature.POUType == Operator.Method))
            {
                if (!signature.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
                {
                    // Method or Property defined in POU we are currently defining
                    // method definition found
                    return true;
                }
            }

            // allow private methods (which are not callable)
            if (signCurrent.ParentObjectGuid != Guid.Empty && signCurrent.ParentObjectGuid == signature.ParentObjectGuid)
            {
                // Method or Property defined in POU we are currently defining
                // method definition found
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false as soon as a sub signature of signParent has exactly the same Name as
        /// signSub (case-sensitive string equality). If none does, including when there are no sub
        /// signatures, it returns true.
        /// </summary>
        public static bool IsDerived(IPreCompileContext pcc, ISignature signSub, ISignature signParent)
        {
            ISignature[] subsignatures = pcc.GetSubSignatures(signParent.ObjectGuid);
            foreach (ISignature sign in subsignatures)
            {
                if (sign.Name == signSub.Name)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// For non-program POUs, inputs, outputs, in-outs, globals and externals are accessible,
        /// and functions add static and temp variables. For any POU, variables with the property
        /// attribute are accessible. Example: a plain local of a function block gives false, and so
        /// does a VAR_INPUT of a program.
        /// </summary>
        public static bool CheckAccess(ISignature signature, IVariable variable)
        {
            if (signature.POUType != Operator.Program)
            {
                if (variable.GetFlag(VarFlag.Input) || variable.GetFlag(VarFlag.Output)
                || variable.GetFlag(VarFlag.InOut) || variable.GetFlag(VarFlag.Global) || variable.GetFlag(VarFlag.External))
                {
                    return true;
                }

                if (signature.POUType == Operator.Function)
                {
                    if (variable.GetFlag(VarFlag.Static) || variable.GetFlag(VarFlag.Temp))
                    {
                        return true;
                    }
                }
            }

            if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns scanner for simple type mapping.
        /// </summary>
        private static IScanner Scanner
        {
            get
            {
                if (s_scanner == null)
                {
                    // Created once through the language model manager with an empty string and all
                    // flags false, then reused for every text and list lookup in this class.
                    s_scanner = SystemInstances.LanguageModelMgr.CreateScanner(String.Empty, false, false, false, false);
                }

                return s_scanner;
            }
        }
        /// <summary>
        /// Returns the name of the object that holds the variable's source position, or null when
        /// any input is missing, the position has no object or that object does not exist. The
        /// project defaults to the primary one.
        /// </summary>
        public static string FindOriginBySourcePosition(IPreCompileContext pcc, IVariable variable)
        {
            if (pcc == null || variable == null || variable.SourcePosition == null || variable.SourcePosition.ObjectGuid == Guid.Empty)
            {
                return null;
            }

            int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

            // For a library context, the project whose Id matches the library path is used
            // instead; if none matches, the primary project handle is kept.
            if (!String.IsNullOrEmpty(pcc.LibraryPath))
            {
                IProject prj = Common.GetProjectByLibraryId(pcc.LibraryPath);

                if (prj != null)
                {
                    projectHandle = prj.Handle;
                }
            }

            IMetaObjectStub breakpointOwner = null;

            // The existence check comes first, so an unknown object guid gives null rather than a
            // failed stub lookup.
            if (SystemInstances.ObjectMgr.ExistsObject(projectHandle, variable.SourcePosition.ObjectGuid))
            {
                breakpointOwner = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, variable.SourcePosition.ObjectGuid);
            }

            if (breakpointOwner != null)
            {
                return breakpointOwner.Name;
            }

            return null;
        }


        /// <summary>
        /// Linear search over all open projects comparing Id case-insensitively; the first match
        /// wins and null is returned when none matches.
        /// </summary>
        public static IProject GetProjectByLibraryId(string stLibraryId)
        {
            foreach (IProject dependantProject in SystemInstances.Engine.Projects.Projects)
            {
                if (String.Compare(dependantProject.Id, stLibraryId, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return dependantProject;
                }
            }

            return null;
        }

        /// <summary>
        /// Order matters: the Enum flag wins over the property attributes, and a property that is
        /// also a transition returns "TRANSITION". Every other signature falls back to the scanner
        /// text of its POU type.
        /// </summary>
        public static string GetPOUTypeString(ISignature signature)
        {
            if (signature == null)
            {
                throw new ArgumentNullException("signature");
            }

            if (signature.GetFlag(SignatureFlag.Enum))
            {
                return "ENUM";      // cannot parse ENUM correctly
            }
            else if (signature.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
            {
                if (signature.HasAttribute(CompileAttributes.ATTRIBUTE_TRANSITION))
                {
                    return "TRANSITION";
                }
                return "PROPERTY";
            }
            else
            {
                return Scanner.GetOperatorText(signature.POUType);
            }
        }

        /// <summary>
        /// Exposes the cached private scanner's text lookup to other classes.
        /// </summary>
        public static string GetOperatorText(Operator op)
        {
            return Scanner.GetOperatorText(op);
        }

        /// <summary>
        /// Retrieves the GUID of the Application this object belongs to
        /// </summary>
        /// <param name="nProjectHandle">project of the current scope</param>
        /// <param name="objectGuid">object from whose scope we want to retrieve all libraries</param>
        public static Guid GetApplicationGuid(int nProjectHandle, Guid objectGuid)
        {
            // An invalid handle or empty guid returns Guid.Empty without asking the object
            // manager.
            if (nProjectHandle < 0 || objectGuid == Guid.Empty)
            {
                return Guid.Empty;
            }

            IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);

            // Starting with the object itself, walks up the parent chain and returns the first
            // stub whose type implements IApplicationObject. Reaching the root or a null stub
            // gives Guid.Empty. Unlike FindApplicationGuids, parents are not checked with
            // ExistsObject first.
            while (metaObject != null)
            {
                if (typeof(IApplicationObject).IsAssignableFrom(metaObject.ObjectType))
                {
                    return metaObject.ObjectGuid;
                }

                if (metaObject.ParentObjectGuid == Guid.Empty)
                {
                    break;
                }

                metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, metaObject.ParentObjectGuid);
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Has two modes. An empty object guid returns every application object anywhere in the
        /// project. Otherwise it returns the object and each ancestor that is an application,
        /// innermost first, so nested applications yield several guids.
        /// </summary>
        public static LList<Guid> FindApplicationGuids(InputAssistantScope iaScope)
        {
            int nProjectHandle = iaScope.ProjectHandle;
            Guid objectGuid = iaScope.ObjectGuid;

            LList<Guid> guids = new LList<Guid>();

            // Returns null, not an empty list, for a negative handle, an object that does not
            // exist or a null object list; an empty list means no application was found.
            if (nProjectHandle >= 0 && objectGuid == Guid.Empty)
            {
                Guid[] objectGuidsInProject = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);

                if (objectGuidsInProject == null)
                {
                    return null;
                }

                foreach (Guid guid in objectGuidsInProject)
                {
                    IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);

                    if (mo != null && typeof(IApplicationObject).IsAssignableFrom(mo.ObjectType))
                    {
                        guids.Add(guid);
                    }
                }
            }
            else if (nProjectHandle >= 0 && objectGuid != Guid.Empty && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
            {
                IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);

                while (mo != null)
                {
                    if (typeof(IApplicationObject).IsAssignableFrom(mo.ObjectType))
                    {
                        guids.Add(mo.ObjectGuid);
                    }

                    // Stops at the root or at a parent guid that no longer exists, keeping the
                    // applications found so far.
                    if (mo.ParentObjectGuid == Guid.Empty || !SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, mo.ParentObjectGuid))
                    {
                        break;
                    }

                    mo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mo.ParentObjectGuid);
                }
            }
            else
            {
                return null;
            }


            return guids;
        }

        /// <summary>
        /// Retrieves the Target Settings
        /// </summary>
        /// <param name="objectGuid">objectGuid inside of the project of the current scope</param>
        /// <param name="nProjectHandle">project handle</param>
        public static ITargetSettings GetTargetSettings(int nProjectHandle, Guid objectGuid)
        {
            // The device is first looked for in the object's own ancestry.
            Guid deviceGuid = GetDeviceGuid(nProjectHandle, objectGuid);

            if (deviceGuid == Guid.Empty)
            {
                // no device found => try to get the device of the active application defined for this project
                Guid guidActiveApp = Common.ActiveApplicationGuid;

                // The fallback takes the active application guid from the primary project but
                // resolves its device within nProjectHandle.
                if (guidActiveApp != Guid.Empty)
                {
                    deviceGuid = Common.GetDeviceGuid(nProjectHandle, guidActiveApp);
                }
            }

            if (deviceGuid != Guid.Empty)
            {
                // Loads the full object rather than a stub, because the device identification is
                // read from the object itself.
                IMetaObject deviceMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, deviceGuid);

                if (deviceMetaObject != null)
                {
                    IDeviceObject deviceObject = deviceMetaObject.Object as IDeviceObject;

                    // The target settings are looked up by the device's identification; an unknown
                    // identification yields whatever the settings manager returns for it.
                    if (deviceObject != null)
                    {
                        // get target settings of device
                        return SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves the GUID of the device this object belongs to
        /// </summary>
        /// <param name="nProjectHandle">project of the current scope</param>
        /// <param name="guid">Object from whose scope we want to retrieve its device</param>
        public static Guid GetDeviceGuid(int nProjectHandle, Guid guid)
        {
            // An invalid handle, an empty guid or an object that does not exist gives Guid.Empty.
            if (nProjectHandle < 0 || guid == Guid.Empty || !SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, guid))
            {
                return Guid.Empty;
            }

            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guid);

            if (mo == null)
            {
                return Guid.Empty;
            }

            // The object itself may be the device, in which case its own guid is returned.
            if (mo.Object is IDeviceObject)
            {
                return mo.ObjectGuid;
            }

            // Walks parents using the loaded object's own project handle and full objects, because
            // the device test needs mo.Object. A dangling parent, a null object or reaching the
            // root all give Guid.Empty.
            while (mo.ParentObjectGuid != Guid.Empty)
            {
                if (!SystemInstances.ObjectMgr.ExistsObject(mo.ProjectHandle, mo.ParentObjectGuid))
                {
                    return Guid.Empty;
                }

                mo = SystemInstances.ObjectMgr.GetObjectToRead(mo.ProjectHandle, mo.ParentObjectGuid);

                if (mo == null)
                {
                    return Guid.Empty;
                }

                if (mo.Object is IDeviceObject)
                {
                    return mo.ObjectGuid;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// The active application of the primary project; Guid.Empty when there is no primary
        /// project.
        /// </summary>
        public static Guid ActiveApplicationGuid
        {
            get
            {
                IProject pr = SystemInstances.Engine.Projects.PrimaryProject;

                if (pr != null)
                {
                    return pr.ActiveApplication;
                }

                return Guid.Empty;
            }
        }


        /// <summary>
        /// Is the container a pool object?
        /// </summary>
        /// <param name="nProjectHandle">project of the current scope</param>
        /// <param name="objectGuid">container or child of container</param>
        public static bool IsPoolObject(int nProjectHandle, Guid objectGuid)
        {
            // True only when the walk reaches a root without meeting an application object,
            // meaning the object lives outside every application. Example: an object under an
            // application, or an application itself, gives false; a top-level non-application
            // object gives true. Invalid input or a dangling parent gives false.
            if (nProjectHandle < 0 || objectGuid == Guid.Empty || !SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
            {
                return false;
            }

            IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);

            while (mo != null)
            {
                if (typeof(IApplicationObject).IsAssignableFrom(mo.ObjectType))
                {
                    return false;
                }

                if (mo.ParentObjectGuid == Guid.Empty)
                {
                    return true;
                }

                if (!SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, mo.ParentObjectGuid))
                {
                    return false;
                }

                mo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mo.ParentObjectGuid);
            }

            return false;
        }




        /// <summary>
        /// With no manager, system symbols are shown; otherwise the "smart-coding" setting decides,
        /// defaulting to false.
        /// </summary>
        private static bool ShowSystemSymbolsProgrammingFeatures
        {
            get
            {
                IFeatureSettingsManager fsm = FeatureSettingsMgr;

                return fsm == null || fsm.GetFeatureSettingValue("smart-coding", "show-system-symbols", false);
            }
        }

        /// <summary>
        /// Returns the library manager.
        /// </summary>
        private static IManagedLibraryManager ManagedLibraryMgr
        {
            get
            {
                if (s_managedLibraryMgr == null)
                {
                    // Created on first use through the component manager from its class id and
                    // cached in s_managedLibraryMgr for all later calls.
                    s_managedLibraryMgr = (IManagedLibraryManager)ComponentManager.Singleton.CreateInstance(GUID_MANAGEDLIBRARYMANAGER);
                }

                return s_managedLibraryMgr;
            }
        }
        /// <summary>
        /// Backing field of ManagedLibraryMgr; null until that property is first read.
        /// </summary>
        private static IManagedLibraryManager s_managedLibraryMgr;

        /// <summary>
		/// Collects all library manager items.
		/// </summary>
        /// <param name="iaScope">scope holding the project and the object from whose scope we want to retrieve all libraries</param>
		/// <returns>all library manager items with namespaces </returns>
        public static LDictionary<String, ILibManItem> GetLibManItems(InputAssistantScope iaScope)
        {
            // Gathers the project-wide library manager and the library manager under each
            // application in scope. It then returns their namespaced items and published
            // dependencies keyed by exact library path, hiding system library items unless their
            // library allows smart-coding display.
            int nProjectHandle = iaScope.ProjectHandle;
            Guid objectGuid = iaScope.ObjectGuid;

            // A negative project handle gives null rather than an empty dictionary.
            if (nProjectHandle < 0)
            {
                return null;
            }

            LList<ILibManObject> librariesInScope = new LList<ILibManObject>();


            // find library for the current application
            Guid[] objectGuidsInProject = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);

            // The loop stops after the first top-level library manager, so at most one
            // project-wide library manager is taken.
            foreach (Guid guid in objectGuidsInProject)
            {
                IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);

                // Top-level means no parent object; library managers under applications are picked
                // up further below.
                if (mo.ParentObjectGuid == Guid.Empty && typeof(ILibManObject).IsAssignableFrom(mo.ObjectType))
                {
                    librariesInScope.Add((ILibManObject)SystemInstances.ObjectMgr.GetObjectToRead(mo.ProjectHandle, guid).Object);
                    break;
                }
            }


            LList<Guid> applications = null;

            // Either branch collects the applications through FindApplicationGuids with the same
            // scope.
            if (IsPoolObject(nProjectHandle, objectGuid))
            {
                //  only for applications

                applications = FindApplicationGuids(iaScope);
            }
            else
            {
                // CDS-32505: the signitures table needed to resolve the requested info must not be assumed to be exclusively tied to an application
                applications = FindApplicationGuids(iaScope);
            }

            // Check if the sub object of library manager is the application and get the library
            if (applications != null && applications.Count > 0)
            {
                // For each application, only its first child that is a library manager is added.
                foreach (Guid guid in applications) // Application objects
                {

                    IMetaObjectStub appMo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
                    
                    foreach (Guid subGuidOfApp in appMo.SubObjectGuids)
                    {
                        IMetaObjectStub subMo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, subGuidOfApp);

                        if (typeof(ILibManObject).IsAssignableFrom(subMo.ObjectType))
                        {
                            librariesInScope.Add((ILibManObject)SystemInstances.ObjectMgr.GetObjectToRead(subMo.ProjectHandle, subMo.ObjectGuid).Object);
                            break;
                        }
                    }
                }
            }


            // Read once before the loops, so every item is judged by the same feature setting.
            bool show = ShowSystemSymbolsProgrammingFeatures;

            // In a library project, system library items are never filtered out.
            bool bIsLibraryProject = SystemInstances.Engine.Projects.PrimaryProject.Library;


            LDictionary<String, ILibManItem> items = new LDictionary<String, ILibManItem>();

            foreach (ILibManObject lib in librariesInScope)
            {
                foreach (ILibManItem item in lib)
                {
                    // Items that do not implement IExtendedLibManItemAttributes2 are skipped
                    // entirely, including their dependencies.
                    IExtendedLibManItemAttributes2 attributes = item as IExtendedLibManItemAttributes2;

                    if (attributes != null)
                    {
                        bool bAdd = true;

                        // The filter applies only to system library items, outside library
                        // projects, while showing system symbols is disabled.
                        if (!bIsLibraryProject && attributes.SystemLibrary && !show)
                        {
                            // It is a library where 'show in tooltip' is set to false, check if these symbols should be shown for some targets
                            // this is done with version 3 libraries only since ProjectInfos do not exist for version 2 libraries
                            try
                            {
                                string libraryPath = iaScope.GetLibraryPath(item);
                                // Without a library path the item is skipped completely, and none
                                // of its dependencies are added.
                                if (string.IsNullOrEmpty(libraryPath))
                                    continue;                       //there is no possibility to check the project information => skip item
                                bool bFound = false;
                                IManagedLibraryRepository repository = null;
                                IManagedLibrary lib2 = ManagedLibraryMgr.FindLibrary(libraryPath, out repository);
                                if (lib2 != null && lib2.ProjectInfo != null)
                                {
                                    object val = null;
                                    // Example: "ShowSmartCodingInfo" set to true keeps the item;
                                    // false drops it; a missing value or a non-bool value leaves
                                    // bFound false, so the item is dropped below.
                                    if (lib2.ProjectInfo.ContainsValue("ShowSmartCodingInfo"))
                                    {
                                        val = lib2.ProjectInfo.GetValue("ShowSmartCodingInfo");
                                        if (val is bool)
                                        {
                                            bool bShowInCodingList = (bool)val;
                                            if (bShowInCodingList)
                                            {
                                                bFound = true;
                                            }
                                            else
                                            {
                                                bAdd = false;
                                            }
                                        }
                                    }
                                }
                                // Only an explicit true found in the library's project info keeps
                                // a filtered item.
                                if (!bFound)
                                {
                                    bAdd = false;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }


                        // An exception in the lookup is swallowed, and bAdd keeps whatever value
                        // it had when the exception was thrown.
                        if (bAdd)
                        {
                            // Items without a namespace are not added, and neither are their
                            // dependencies.
                            if (!String.IsNullOrEmpty(item.Namespace))
                            {
                                string stExactLibPath = iaScope.GetLibraryPath(item);

                                // Add library if not added
                                if (stExactLibPath != String.Empty && !items.ContainsKey(stExactLibPath))
                                {
                                    items.Add(stExactLibPath, item);
                                }

                                // add dependencies
                                ILibManItem[] deps = item.GetDependencies();

                                // Only direct dependencies are examined. Each one is added when it
                                // publishes symbols in its container, is not hidden when
                                // referenced as a dependency and has a namespace.
                                foreach (ILibManItem ldp in deps)
                                {
                                    IExtendedLibManItemAttributes2 attributesdep = ldp as IExtendedLibManItemAttributes2;

                                    if (attributesdep != null && attributesdep.PublishSymbolsInContainer && !attributesdep.HideWhenReferencedAsDependency && !String.IsNullOrEmpty(ldp.Namespace))
                                    {
                                        stExactLibPath = iaScope.GetLibraryPath(ldp);

                                        // Add library if not added
                                        if (stExactLibPath != String.Empty && !items.ContainsKey(stExactLibPath))
                                        {
                                            items.Add(stExactLibPath, ldp);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The result is keyed by exact library path, holding the first item seen for each
            // path.
            return items;
        }

        /// <summary>
        /// Removes signatures occurring more than once and signatures declaring the same variables as a preceding one.
        /// </summary>
        /// <param name="signatures">Signatures to condense.</param>
        /// <param name="assistantScope">Scope used to determine the project of each signature.</param>
        /// <returns>Condensed signatures.</returns>
        internal static ISignature[] CondenseSignatures(ISignature[] signatures, InputAssistantScope assistantScope)
        {
            // A null array is passed through as null.
            if (signatures == null)
            {
                return null;
            }

            // The first pass deduplicates by project handle plus object guid; a later duplicate
            // overwrites the earlier value under the same key.
            LDictionary<IntPlusGuid, ISignature> uniqueSignatures = new LDictionary<IntPlusGuid, ISignature>();

            foreach (ISignature signature in signatures)
            {
                int nProjectHandle = assistantScope.GetProjectHandle(signature);
                IntPlusGuid key = new IntPlusGuid(nProjectHandle, signature.ObjectGuid);

                uniqueSignatures[key] = signature;
            }

            LList<ISignature> condensed = new LList<ISignature>(uniqueSignatures.Values);

            // The second pass compares every pair and removes any later signature whose variables
            // match an earlier one according to AreSignaturesEqual.
            for (int i = 0; i < condensed.Count; i++)
            {
                ISignature signature1 = condensed[i];

                for (int j = i + 1; j < condensed.Count; j++)
                {
                    ISignature signature2 = condensed[j];

                    if (AreSignaturesEqual(signature1, signature2))
                    {
                        condensed.RemoveAt(j);
                        // Steps back after RemoveAt because the remaining elements shift left.
                        // Example: [A,B,C] with B equal to A removes B at j=1, and j returns to 1
                        // on the next step, so C is still compared.
                        j--;
                    }
                }
            }

            return condensed.ToArray();
        }

        /// <summary>
        /// Signatures are equal when they declare the same variable names and, for each name, the
        /// same input, output and in-out flags. Types and other flags are not compared, and two
        /// signatures without variables are equal.
        /// </summary>
        private static bool AreSignaturesEqual(ISignature signature1, ISignature signature2)
        {
            Debug.Assert(signature1 != null);
            Debug.Assert(signature2 != null);

            foreach (IVariable var1 in signature1.All)
            {
                // A null from the indexer means the name is missing in signature2; the second loop
                // checks the opposite direction.
                IVariable var2 = signature2[var1.Name];

                if (var2 == null
                    || var1.GetFlag(VarFlag.Input) != var2.GetFlag(VarFlag.Input)
                    || var1.GetFlag(VarFlag.Output) != var2.GetFlag(VarFlag.Output)
                    || var1.GetFlag(VarFlag.InOut) != var2.GetFlag(VarFlag.InOut))
                {
                    return false;
                }
            }

            foreach (IVariable var2 in signature2.All)
            {
                IVariable var1 = signature1[var2.Name];

                if (var1 == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Recurses into the base signature first, so inherited variables come before the
        /// signature's own. Variables of a base are tagged with that base's OrgName, while the
        /// signature's own variables use the caller's stInheritedFrom, which the top-level call
        /// passes as null.
        /// </summary>
        private static void GetAllVariables(ISignature2 signature, LList<VariableInfo> listToFill, String stInheritedFrom,
                                                LDictionary<ISignature2, Object> htRecursionCheck)
        {
            ISignature2 baseSignature = GetBaseSignature(signature);

            // A base already in htRecursionCheck is not visited again, which stops cycles in the
            // base chain and repeated visits.
            if (baseSignature != null && !htRecursionCheck.ContainsKey(baseSignature))
            {
                htRecursionCheck.Add(baseSignature, null);

                GetAllVariables(baseSignature, listToFill, baseSignature.OrgName, htRecursionCheck);
            }

            // Now add variables defined in the class itself:
            foreach (IVariable var in signature.All)
            {
                listToFill.Add(new VariableInfo(var, stInheritedFrom));
            }
        }

        /// <summary>
        /// Returns null when there is no signature, no base expression or no precompile context.
        /// Otherwise it resolves the base expression globally in a fresh precompile scope created
        /// with an empty guid.
        /// </summary>
        private static ISignature2 GetBaseSignature(ISignature2 signature)
        {
            if (signature == null)
            {
                return null;
            }
                
            if (signature.BaseExpression == null)
            {
                return null;
            }

            IPreCompileContext2 pc2 = GetPrecompileContextOfSignature(signature);

            if (pc2 == null)
            {
                return null;
            }

            IPrecompileScope2 ps2 = pc2.CreatePrecompileScope(Guid.Empty) as IPrecompileScope2;

            return ps2.FindSignatureGlobal(signature.BaseExpression) as ISignature2;
        }

        /// <summary>
        /// A library signature uses the library context whose path matches case-insensitively, or
        /// null if none matches. Any other signature uses the context that the language model
        /// manager reports while finding it by object guid; the found signature itself is
        /// discarded.
        /// </summary>
        private static IPreCompileContext2 GetPrecompileContextOfSignature(ISignature signature)
        {
            if (signature == null)
            {
                return null;
            }

            if (!String.IsNullOrEmpty(signature.LibraryPath))
            {
                foreach (IPreCompileContext2 pc2 in SystemInstances.LanguageModelMgr.LibraryContexts)
                {
                    if (String.Equals(signature.LibraryPath, pc2.LibraryPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return pc2;
                    }
                }

                return null;
            }
            else
            {
                IPreCompileContext pcDummy;

                SystemInstances.LanguageModelMgr.FindSignature(signature.ObjectGuid, out pcDummy);

                return pcDummy as IPreCompileContext2;
            }
        }

        /// <summary>
        /// Splits a signature's variables into input, in-out and output lists plus allList. The
        /// output lists are always new, non-null lists, and a null signature throws.
        /// </summary>
        internal static void GetAllVariables(ISignature signature, 
                                              out LList<VariableInfo> inputList,
                                              out LList<VariableInfo> inOutList,
                                              out LList<VariableInfo> outputList,
                                              out LList<VariableInfo> allList)
        {
            if (signature == null)
            {
                throw new ArgumentNullException("signature");
            }

            inputList = new LList<VariableInfo>();
            inOutList = new LList<VariableInfo>();
            outputList = new LList<VariableInfo>();
            allList = new LList<VariableInfo>();

            // The inheritance-aware path needs both ISignature2 and ILanguageModelManager4;
            // otherwise only the signature's own variables are used, and inherited-from stays
            // null.
            if (signature is ISignature2 &&
                SystemInstances.LanguageModelMgr is ILanguageModelManager4)
            {
                LList<VariableInfo> allVariables = new LList<VariableInfo>();
                LDictionary<ISignature2, Object> htRecursionCheck = new LDictionary<ISignature2, Object>();

                GetAllVariables(signature as ISignature2, allVariables, null, htRecursionCheck);

                foreach (VariableInfo varInf in allVariables)
                {
                    // Each variable goes to the first matching list in the order input, in-out,
                    // output, so a variable with several flags lands only in the first. Return
                    // values and exit variables go only to allList, and locals are left out on
                    // this path.
                    if (varInf.Variable.GetFlag(VarFlag.Input))
                    {
                        inputList.Add(varInf);
                        allList.Add(varInf);
                    }
                    else if (varInf.Variable.GetFlag(VarFlag.InOut))
                    {
                        inOutList.Add(varInf);
                        allList.Add(varInf);

                    }
                    else if (varInf.Variable.GetFlag(VarFlag.Output))
                    {
                        outputList.Add(varInf);
                        allList.Add(varInf);

                    }
                    else if (varInf.Variable.GetFlag(VarFlag.Return_Value) || varInf.Variable.GetFlag(VarFlag.ExitVariable))
                    {
                        allList.Add(varInf);
                    }
                }
            }
            else
            {
                // On the fallback path, allList holds inputs, in-outs, outputs, then locals, then
                // return values in that order, so it includes locals, unlike the inheritance-aware
                // path.
                foreach (IVariable varInput in signature.Inputs)
                {
                    VariableInfo varInf = new VariableInfo(varInput, null);

                    inputList.Add(varInf);
                    allList.Add(varInf);
                }

                foreach (IVariable varInOut in signature.InOuts)
                {
                    VariableInfo varInf = new VariableInfo(varInOut, null);

                    inOutList.Add(varInf);
                    allList.Add(varInf);
                }

                foreach (IVariable varOutput in signature.Outputs)
                {
                    VariableInfo varInf = new VariableInfo(varOutput, null);

                    outputList.Add(varInf);
                    allList.Add(varInf);
                }

                foreach (IVariable varLocal in signature.Locals)
                {
                    VariableInfo varInf = new VariableInfo(varLocal, null);

                    allList.Add(varInf);
                }

                foreach (IVariable varOther in signature.All)
                {
                    if (varOther.GetFlag(VarFlag.Return_Value))
                    {
                        VariableInfo varInf = new VariableInfo(varOther, null);

                        allList.Add(varInf);
                    }
                }

            }
        }


        /// <summary>
        /// Follows the same pattern as CollectSignatures: the structured or flat collector is
        /// chosen by the selector flag, Walk runs, then GetResult. The scope is passed on
        /// unchanged, and no default scope is built here.
        /// </summary>
        public static IInputAssistantItem[] CollectVariableCategory(ISelector selector, InputAssistantScope iaScope)
        {
            VariableCategoriesCollectorBase vcc = null;

            if (selector.GetFlag(SelectorFlags.StructuredView))
            {
                vcc = new StructuredVariableCategoriesCollector(selector, iaScope);
            }
            else
            {
                vcc = new FlatVariableCategoriesCollector(selector, iaScope);
            }

            vcc.Walk();

            return vcc.GetResult();
        }



        #endregion
    }
}
