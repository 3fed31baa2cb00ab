/*
 * Builds and checks the text form of a visualization element interface: a list of identifier
 * names, each followed by two values, that is stored as a comment attribute on a signature in a
 * library. CreateVisualElementInterface first collects names with SeachForElementInterface from
 * the public parts of the base library project and from selected objects of two other library
 * projects. It then appends a fixed list of extra names and merges the result with the previous
 * interface, read back through GetElementInterfaceFromLibrary. Old entries keep their values, and
 * only names not yet known get new values from the converter. CheckPublicElementInterface compares
 * such texts line by line: three header lines, then one "name:value:value" line per identifier.
 * Collection order decides the order of new lines, and the check compares lines by position, so
 * both sides must agree on ordering.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.IECCodeConverter;
using System.Diagnostics;


namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter
{
	/// <summary>
	/// Holds no instance state. The lookup methods read projects, objects and precompile contexts
	/// from SystemInstances, so their results depend on what is loaded when they are called.
	/// </summary>
	public class VisualElementInterfaceUtilities
	{

        /// <summary>
        /// Compared with case-sensitive Equals, both against object names in the project and
        /// against structured-view node names, so a folder with different casing is not found.
        /// </summary>
        public static readonly string PublicPartsFolderName = "Public Parts";
        public static readonly string Visu_ElementInterface = "Visu_ElementInterface";
        /// <summary>
        /// Written after "Version:" as the first header line of a generated interface.
        /// CheckPublicElementInterfaceIntern parses that value with System.Version, so it must stay
        /// a parseable version string such as "1.0". Raising it above a previous library's value
        /// switches which comparison rule applies there.
        /// </summary>
        public static readonly string ElementInterfaceVersion = "1.0";

        /// <summary>
        /// Returns the interface comment stored in a library. It scans every precompile context
        /// whose library path contains stLibrary, ignoring case, and within each takes the first
        /// signature that carries the needed attributes. Only the inner loop breaks, so when
        /// several contexts match, the last one enumerated that has such a signature wins. An empty
        /// stLibrary is contained in every path, so every context then matches.
        /// </summary>
        public static string GetElementInterfaceFromLibrary(string stLibrary)
        {
            string stInterface = string.Empty;

            foreach (IPreCompileContext precom in SystemInstances.LanguageModelMgr.AllPreCompileContexts(false, true))
            {
                // This is a substring test, not equality: "lib" also matches a path such as
                // "mylib_v2".
                if (precom.LibraryPath.ToLowerInvariant().Contains(stLibrary.ToLowerInvariant()))
                {
                    //we are talking about the library which was used from previous visu element interface
                    foreach (ISignature sig in precom.AllSignatures)
                    {
                        // Both attributes are required. A signature marked VisuElementInterface
                        // but without a comment attribute is passed over, and the search continues
                        // with the next signature.
                        if (sig.HasAttribute("VisuElementInterface") && sig.HasAttribute(CompileAttributes.ATTRIBUTE_COMMENT))
                        {
                            stInterface = sig.GetAttributeValue(CompileAttributes.ATTRIBUTE_COMMENT);
                            break;
                        }
                    }
                }
            }

            // Empty when no context matched or when no matching context held such a signature;
            // callers cannot tell these two cases apart.
            return stInterface;
        }

        /// <summary>
        /// Builds the new interface text. The ref lists are cleared, then names, types and
        /// declaration/implementation lines are collected from the libraries. Only when
        /// conversionConfiguration is non-null does it go on to add the fixed names, load the
        /// previous interface, verify that each previous name still exists, pick the unknown names,
        /// ask the converter for their values, and write the header, the previous lines and the new
        /// lines. With a null conversionConfiguration only declList and implList are filled, and
        /// string.Empty is returned. bOnlyComment drops the attribute line, the comment delimiters
        /// and the program header.
        /// </summary>
        public static string CreateVisualElementInterface(string stVisuElemBaseLibrary, string stPrevVisuElemBaseLibrary, IConversionService3 converter, IConversionConfiguration conversionConfiguration, IConversionConfiguration conversionConfigurationObfuscated,  ref List<string> declList, ref List<string> implList, bool bOnlyComment)
        {
            // interfaceList and identifierTypes are parallel: entry i of one belongs to entry i of
            // the other. The adds shown in this class append to both together, so a position found
            // in interfaceList can index identifierTypes.
            List<string> interfaceList = new List<string>();
            List<IdentifierType> identifierTypes = new List<IdentifierType>();

            // The search below does not clear these lists; without this, entries from an earlier
            // use of the same lists would remain.
            declList.Clear();
            implList.Clear();
            SeachForElementInterface(stVisuElemBaseLibrary, interfaceList, identifierTypes, declList, implList);

            if (conversionConfiguration != null)
            {
                // Appended after the searched names, so these fixed names come last in
                // interfaceList and, when they are new, last in the output, in the order they are
                // added.
                AddAdditionalElementInterfacePous(interfaceList, identifierTypes);
                string stPrevElementInterface = string.Empty;
                //search for previous element interface
                stPrevElementInterface = GetElementInterfaceFromLibrary(stPrevVisuElemBaseLibrary);

                VisualElementInterface prev = new VisualElementInterface();
                VisualElementInterface prevObf = new VisualElementInterface();

                // Loading the same text twice, with the last flag false and then true, gives two
                // dictionaries keyed by identifier. The first supplies the second column of each
                // previous line and the second supplies the third column. "Test" is passed as the
                // name in both loads.
                prev.LoadFromComment("Test", stPrevElementInterface, false);
                prevObf.LoadFromComment("Test", stPrevElementInterface, true);

                Dictionary<string, string> prevInterfaceIdentifiersReal = prev.ElementInterfaceIdentifiers;
                Dictionary<string, string> prevInterfaceIdentifiersObfuscated = prevObf.ElementInterfaceIdentifiers;

                        
                #region previous element interface creation

                // Only the keys of the flag-false load form the previous name list. The flag-true
                // load contributes values only, matched to these names purely by position further
                // down.
                List<string> prevInterfaceList = new List<string>();
                foreach (string id in prevInterfaceIdentifiersReal.Keys)
                {
                    prevInterfaceList.Add(id);
                }


                //Search for unused pous
                bool[] bInterfaceIsInList = new bool[interfaceList.Count];
                // New names and their types, kept in matching order; these are the only names the
                // converter is asked about.
                List <string> newInterfaces = new List<string>();
                List<IdentifierType> newInterfacesIdentifierType = new List<IdentifierType>();

                // If the previous text yields no identifiers, whether because the library lacks
                // the attribute or the text is empty, the build stops here with an
                // ArgumentException.
                if (prevInterfaceList.Count <= 0)
                    throw new ArgumentException("A previous element interface must exist. prevInterfaceList.Count <= 0.");
            

                // Each previous name must still be among the collected names, compared
                // case-insensitively. FindIndex returns only the first match, so with duplicates
                // in interfaceList only the first copy is marked. Example: previous "Visu_Globals"
                // matches collected "visu_globals" at index 5 and sets bInterfaceIsInList[5].
                for (int i = 0; i < prevInterfaceList.Count; ++i)
                {
                    string stInterface = prevInterfaceList[i].ToLowerInvariant();
                    int index =interfaceList.FindIndex(delegate(string arg) { return arg.ToLowerInvariant().Equals(stInterface); });
                    if (index < 0)
                    {
                        // Any other missing name aborts the whole build with
                        // IndexOutOfRangeException, and the message names the lowercased
                        // identifier.
                        if (stInterface != "ststyletype") //the only one which is allowed to be missing
                            throw new IndexOutOfRangeException(String.Format("New element interface does not match existing element interface. Identifier '{0}' no longer available", stInterface));
                    }
                    else
                        bInterfaceIsInList[index] = true;
                }

                // A collected name is new only if it was not marked and no previous name equals it
                // case-insensitively. The second test excludes later duplicates of a previous
                // name. Example: "Foo" at index 2 and "foo" at index 9 with previous "foo" marks
                // index 2 but not 9, yet 9 is still excluded.
                for (int i = 0; i < bInterfaceIsInList.Length; ++i)
                {
                    if (bInterfaceIsInList[i] == false)
                        if (prevInterfaceList.FindIndex(delegate(string arg) { return arg.ToLowerInvariant().Equals(interfaceList[i].ToLowerInvariant()); }) <0)
                        {
                            newInterfaces.Add(interfaceList[i]);
                            newInterfacesIdentifierType.Add(identifierTypes[i]);
                        }
                }

                // Both calls get the same new names, types and previous interface and differ only
                // in the configuration. The second result is read two positions past the new
                // names, so it must hold at least arrNew.Length + 2 entries. The first result is
                // read only at indices below arrNew.Length.
                string [] arrNewRealtyped = converter.DetermineObfuscatedElementInterface(conversionConfiguration, newInterfaces.ToArray(), newInterfacesIdentifierType.ToArray(), prev);
                string[] arrNewObf = converter.DetermineObfuscatedElementInterface(conversionConfigurationObfuscated, newInterfaces.ToArray(), newInterfacesIdentifierType.ToArray(), prev);

                string [] arrNew = newInterfaces.ToArray();
                StringBuilder builder = new StringBuilder();
                

                if (!bOnlyComment)
                {
                    builder.AppendLine("{attribute 'VisuElementInterface'}");
                    builder.AppendLine("(*");
                }
                builder.AppendLine("Version:" + ElementInterfaceVersion);
                // The two trailing entries of the second converter result become header lines two
                // and three. Together with the version line they form the three header lines that
                // CheckPublicElementInterfaceIntern skips before comparing identifiers. Example:
                // with 4 new names, entries 4 and 5 are written here and entries 0 to 3 below.
                builder.AppendLine("MaxUppercaseObfuscatingIdentifier:" + arrNewObf[arrNew.Length]);
                builder.AppendLine("MaxLowercaseObfuscatingIdentifier:" + arrNewObf[arrNew.Length + 1]);

                // CheckPublicElementInterfaceIntern drops empty lines, so this separator takes no
                // position in the comparison.
                builder.AppendLine("");

                // Values are copied out so they can be indexed. A Dictionary enumerates Keys and
                // Values in the same order, so index i here belongs to prevInterfaceList[i]. The
                // flag-true values are paired by index too, which requires both loads to produce
                // their entries in the same order and count.
                List<string> lstPrevIdRealValueTyped = new List<string>();
                foreach (string value in prevInterfaceIdentifiersReal.Values)
                {
                    lstPrevIdRealValueTyped.Add(value);
                }
                List<string> lstPrevIdObfValueTyped = new List<string>();
                foreach (string value in prevInterfaceIdentifiersObfuscated.Values)
                {
                    lstPrevIdObfValueTyped.Add(value);
                }
                // Previous lines are written first, with their loaded values and in loaded order.
                // A library built from this text therefore keeps each earlier name at the same
                // position, which the positional comparison in CheckPublicElementInterfaceIntern
                // relies on.
                for (int i = 0; i < prevInterfaceList.Count; ++i)
                {
                    builder.AppendLine(prevInterfaceList[i] + ":" + lstPrevIdRealValueTyped[i] + ":" + lstPrevIdObfValueTyped[i]);
                }

                // New lines follow, with the name lowercased. Example: new name "MyFb" with
                // converter values "decimal" and "x7" gives "myfb:prefix_decimal:x7". Only the
                // second column can get the prefix, and only for exact lowercase "fixed" or
                // "decimal"; the third column is written as returned.
                for (int i = 0; i < arrNew.Length; ++i)
                {
                    string value = arrNewRealtyped[i];
                    if (value.Equals("fixed") || value.Equals("decimal"))
                        value = "prefix_" + value; //tailed datatypes can't be used as identifiers

                    string stObfuscated = arrNewObf[i];
                    builder.AppendLine(arrNew[i].ToLowerInvariant() + ":" + value + ":" + stObfuscated);
                }

                // Closing the comment and adding an empty program named Visu_ElementInterface
                // turns the text into a declaration that carries the attribute. With bOnlyComment
                // the text ends after the last identifier line.
                if (!bOnlyComment)
                {
                    //pou header
                    builder.AppendFormat("\r\n*)\r\nPROGRAM Visu_ElementInterface\r\nVAR\r\nEND_VAR\r\n");

                }

                #endregion

                return builder.ToString();
            
            }
            // Reached only when conversionConfiguration is null; declList and implList still hold
            // what the search collected.
            return string.Empty;
        }

        private static CheckPublicElementInterfaceResult CheckPublicElementInterfaceIntern(string stPrevElementInterface, string stNewElementInterface, bool bCheckVersion)
        {
            bool bCheckIdentifier = false;

            //interfaces are always separated with \r\n!!!
            string[] arrPrevElementInterface = stPrevElementInterface.Split(new char[] { '\r','\n' });
            // Splitting on both characters turns each CRLF into two parts with an empty one
            // between them. The empty parts are filtered out below, so LF-only text splits
            // correctly too.
            string[] arrNewElementInterface = stNewElementInterface.Split(new char[] { '\r', '\n' });


            // Duplicate removal uses List.Contains, which is exact and case-sensitive. Positions
            // in prevList and newList are therefore indices among distinct non-empty lines, not
            // raw line numbers.
            List<string> prevList = new List<string>();
            for (int i = 0; i < arrPrevElementInterface.Length; ++i)
            {
                if (!String.IsNullOrEmpty(arrPrevElementInterface[i]))
                    if (!prevList.Contains(arrPrevElementInterface[i]))
                        prevList.Add(arrPrevElementInterface[i]);
                                
            }
            List<string> newList = new List<string>();
            for (int i = 0; i < arrNewElementInterface.Length; ++i)
            {
                if (!String.IsNullOrEmpty(arrNewElementInterface[i]))
                    if (!newList.Contains(arrNewElementInterface[i]))
                        newList.Add(arrNewElementInterface[i]);

            }
            // Collects the names of prev's identifier lines, from the fourth distinct line on,
            // into a case-sensitive set. Example: prev line "visu_globals:a:b" adds the key
            // "visu_globals". Only these names may appear in a differing new line when versions
            // are ignored.
            int ixEssential = 0;
            Hashtable htEssentialPous = new Hashtable();
           
            //count essential items
            for (int i = 0; i < prevList.Count; ++i)
            {
                if (ixEssential >= 3)
                {
                    string [] arrSplit = prevList[i].Split(new char[]{':'});
                    if (!String.IsNullOrEmpty(arrSplit[0]))
                        if (!htEssentialPous.Contains(arrSplit[0]))
                            htEssentialPous.Add(arrSplit[0], null);
                }
                ixEssential++;
            }

            // Reset so that the same counter now tracks the shared position in prevList and
            // newList during the comparison.
            ixEssential = 0;


            //check identifiers, but not the added ones
            foreach (string stPrev in prevList) //first compare old interface with new one
            {
                if (ixEssential < 3)
                {
                    //process header attributes
                    string[] arrtemp = stPrev.Split(new char[] { ':' });
                    switch (ixEssential)
                    {
                        case 0:
                            // An empty new text can never be compatible.
                            if (newList.Count == 0)
                                return CheckPublicElementInterfaceResult.VisualElementRepositoryPublicPartsNotCombatible;
                            string[] arrtempNew = newList[0].Split(new char[] { ':' });
                            // Versions are compared as System.Version, so "1.10" is newer than
                            // "1.9". A header line without a colon, or with an unparseable
                            // version, throws instead of returning a result. When prev is newer
                            // and bCheckVersion is set, CombatibleNewerVersion is returned at once
                            // and no identifiers are compared.
                            if (new Version(arrtemp[1]) > new Version(arrtempNew[1]))
                            {
                                if (bCheckVersion == true)
                                {
                                    return CheckPublicElementInterfaceResult.VisualElementRepositoryPublicPartsCombatibleNewerVersion;
                                }
                            }
                            // bCheckIdentifier, which later demands equal line counts, is set for
                            // equal versions and whenever versions are ignored. With bCheckVersion
                            // true, prev "1.0" against new "1.1" leaves it false: identifier lines
                            // are still compared position by position, but the new text may have
                            // extra lines at the end.
                            if ((new Version(arrtemp[1]) == new Version(arrtempNew[1])) || !bCheckVersion)
                                bCheckIdentifier = true;
                            break;
                        case 1:
                        case 2:
                            //no check needed
                            break;
                    }
                    ixEssential++;
                }
                else //check identifiers
                {
                    // A prev line with no counterpart at the same position means the new text has
                    // lost identifiers.
                    if (ixEssential >= newList.Count)
                        return CheckPublicElementInterfaceResult.VisualElementRepositoryPublicPartsNotCombatible;
                    // With version checking, any text difference fails, including a changed value
                    // for the same name.
                    if (bCheckVersion == true)
                    {
                        if (stPrev.Equals(newList[ixEssential]) == false)
                            return CheckPublicElementInterfaceResult.VisualElementRepositoryPublicPartsNotCombatible;
                    }
                    else if (stPrev.Equals(newList[ixEssential]) == false)
                    {
                        // arrPrevSplit holds the fields of the new line. A changed line passes if
                        // its name occurs anywhere among prev's names. Example: prev "a:x:y"
                        // against new "b:p:q" at the same position passes when "b" is a prev name;
                        // "z:p:q" with z unknown fails.
                        string[] arrPrevSplit = newList[ixEssential].Split(new char[] { ':' });
                        if (!htEssentialPous.ContainsKey(arrPrevSplit[0]))
                            return CheckPublicElementInterfaceResult.VisualElementRepositoryPublicPartsNotCombatible;
                    }
                    ixEssential++;
                }
            }
            // With bCheckIdentifier set, differing counts fail, so the new text may neither add
            // nor drop lines. When prevList is empty the loop never runs, bCheckIdentifier stays
            // false, and the result is compatible.
            if (bCheckIdentifier)
                if (prevList.Count != newList.Count)
                    return CheckPublicElementInterfaceResult.VisualElementRepositoryPublicPartsNotCombatible;


            return CheckPublicElementInterfaceResult.PublicPartsCombatible;

        }

        /// <summary>
        /// checks the public interface. no checks on obfuscated names
        /// </summary>
        public static CheckPublicElementInterfaceResult CheckPublicElementInterface(string stVisuElemBaseLibrary, string stPrevVisuElemBaseLibrary, string stNewElementInterface)
        {
            
            //search for previous element interface
            string stPrevElementInterface = GetElementInterfaceFromLibrary(stPrevVisuElemBaseLibrary);

            // Works in two steps, in this order. First, the text stored in the current library is
            // compared with stNewElementInterface, ignoring versions and so requiring the same
            // number of lines; any failure maps to NewElementInterfaceInvalid. Second, the
            // previous library's text is compared with the current library's stored text using
            // version checks, and that result is returned; stNewElementInterface takes no part in
            // this step. If the current library has no interface comment, the first step passes,
            // and the second fails as not compatible when a previous interface exists.
            string stCommentNewElementInterface = GetElementInterfaceFromLibrary(stVisuElemBaseLibrary);

            //check version of new element interface against public part's element interface
            if (CheckPublicElementInterfaceIntern(stCommentNewElementInterface, stNewElementInterface, false) != CheckPublicElementInterfaceResult.PublicPartsCombatible)
                return CheckPublicElementInterfaceResult.NewElementInterfaceInvalid;

            //check new element interface with previous element interface
            return CheckPublicElementInterfaceIntern(stPrevElementInterface, stCommentNewElementInterface, true);

            
        }

        /// <summary>
        /// Adds fixed names that belong in the interface in addition to those found by the library
        /// search, each with its identifier type, and then the former local variable names. Each
        /// line appends to both lists, so positions stay aligned. New names are written in list
        /// order, so reordering or inserting here changes the order of any lines these names
        /// produce when they are new.
        /// </summary>
        private static void AddAdditionalElementInterfacePous(List<string> interfaceList, List<IdentifierType> identifierTypes)
        {

            interfaceList.Add("Visu_Globals"); identifierTypes.Add(IdentifierType.VarGlobal);
            interfaceList.Add("Visu_Constants"); identifierTypes.Add(IdentifierType.VarGlobal);
            interfaceList.Add("__MAIN"); identifierTypes.Add(IdentifierType.Function);
            interfaceList.Add("Visu_FctCheckElemIndexAccess"); identifierTypes.Add(IdentifierType.Function);
            interfaceList.Add("VisuFctDrawElementErrorState"); identifierTypes.Add(IdentifierType.Function);
            interfaceList.Add("IKeyHandler"); identifierTypes.Add(IdentifierType.Function);
            interfaceList.Add("VisuFbInputBase2"); identifierTypes.Add(IdentifierType.VarGlobal);
            interfaceList.Add("ExecuteEvent"); identifierTypes.Add(IdentifierType.Function);

            interfaceList.Add("Visu_Inputs_Constants"); identifierTypes.Add(IdentifierType.VarGlobal);
            interfaceList.Add("VISU_INPUT_ELEMINFO_NOTHING"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("VISU_INPUT_ONLY_TOOLTIP"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("IButtonClientState"); identifierTypes.Add(IdentifierType.VarInOutMembers);

            interfaceList.Add("Visu_ClientType"); identifierTypes.Add(IdentifierType.VarGlobal);

            // These three names are typed as functions, like __MAIN and the other calls above.
            interfaceList.Add("FB_Init"); identifierTypes.Add(IdentifierType.Function);
            interfaceList.Add("FB_Exit"); identifierTypes.Add(IdentifierType.Function);
            interfaceList.Add("FB_Reinit"); identifierTypes.Add(IdentifierType.Function);


            
            // Called last, so the former local variable names follow all the fixed names above.
            AddFormerLocalVariables(interfaceList, identifierTypes);
        }

        /// <summary>
        /// Appends lowercase names, each typed IdentifierType.Identifier, to both lists. Names are
        /// matched case-insensitively against the previous interface, so a name already present
        /// there produces no new line. Removing a name that the previous interface contains makes
        /// CreateVisualElementInterface throw, unless the name is "ststyletype" or the search still
        /// collects it from elsewhere.
        /// </summary>
        private static void AddFormerLocalVariables(List<string> interfaceList, List<IdentifierType> identifierTypes)
        {
            interfaceList.Add("pstr"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("idummy"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pint"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pbyte"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pword"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pdint"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pdword"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("preal"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ptime"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("psint"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pusint"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("puint"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pudint"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("plint"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pulint"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("plword"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pttemp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("i"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("rhorimovex"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("rhorimovey"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("rvertmovex"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("rvertmovey"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("rtanang"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ptmovetemp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ixdiff"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("iydiff"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ixdirfactor"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dientriestillnow"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("didatasize"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("didatacount"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ibitfieldsize"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dibitfieldsize"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pallocdata"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pallocbitfield"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pold"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("bitstemp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("iloopend"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dwcommandsize"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("wfilterlength"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("itemp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("wstringlenbytes"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("wstringlenns"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("bttype"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("type_highbutton"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("type_normalbutton"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("wstringlenargs"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pcmdbuffer"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dilen"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("binupdaterects"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("binupdaterect"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("srtemp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("transformedrect"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("vsr"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("templook"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("temptextprop"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("tempcolors"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("btnpoints"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("temppoly"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pidi2"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("cc"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dwlight"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dwdark"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ioffset"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("btncolors"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("bignoretextvars"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("temp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ilen"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("udiresult"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ptemp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ptextbuffer"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dwtemp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ncount"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("simplerect"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("itocorrect"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ilentemp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("bstatic"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("bdynamic"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("surrsimple"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("srect"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pta"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ptb"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ilx"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("izx"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("bignore"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("bleft"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("bright"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("rangle"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("rcos"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("rsin"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("i1w"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("i2w"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("i1h"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("i2h"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("i1x"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("i1y"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("i2x"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("i2y"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("sval"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("strue"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pelementry"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("currentposition"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("checksumx"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("cliprect"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("bisclipped"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("positionrectangles"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("currentlook"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("currentcolors"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dwcolor"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ditypesize"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("inum"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("vergleichsrect"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("bthelp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("propertyval"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pvarnumberhelp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pvarhelp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("badd"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("restemp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("buttonstyle"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pststyle"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("sstyle"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("m_polygon"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("m_polygonpoints"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("transformedrectangle"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("drawingroutines"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("colorcalc"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("effectivedarkframe"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("effectivebrightframe"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("currenttype"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("shadowcolor"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("lineutilities"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("transformedpos"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("colorbright"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("colordark"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("basebright"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("basedark"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("showcolor1"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("showcolor2"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dwcolorbright"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("angle"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("type_highgradientbutton"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("type_normalgradientbutton"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("wflags"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("colorgradient1"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("itransformedwidth"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("itransformedheight"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("itransformedoffsetx"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("itransformedoffsety"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("badded"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pr"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("wtest"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("un"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("memreader"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dwsizeofsum"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dizerobasedindex"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("iposzerobased"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("plreal"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("stvar"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("effectivestyletype"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("myp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pts"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("trianglepolygon"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ibuttonheight_6"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ibuttonwidth_6"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("icounter"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("paintrectbtdown"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ibuttonheight_5"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ibuttonwidth_5"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("wholebyteset"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("udicommandsize"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("udicommandtag"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dioffsetcommand"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dioffsetincommand"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("whelp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("whelp2"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dilocaloffset"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("i2"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dwsizeofvisustructpoint"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("phelp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pcurrentposition"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("stnamespace"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("sttextid"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pstglobaltextlist"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("psttemp"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ppoint"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("psize"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pdatabufferhelper"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("imod"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dwcurrentfreebuffer"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ielem"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("surrrect"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dx"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dy"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("radius"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ivartype"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ivarnumbertype"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("wfallbacklenchars"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("dwtag"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("tempval"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("ditemptype"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("analyzer"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("strtofind"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("wstrtofind"); identifierTypes.Add(IdentifierType.Identifier);
            interfaceList.Add("pwstr"); identifierTypes.Add(IdentifierType.Identifier);


        }


        /// <summary>
        /// Builds an interface object from the first library whose path begins with "visuelembase"
        /// and that holds a signature with both attributes. It loads that signature's comment under
        /// its OrgName with the given flag, and returns null when nothing is found. Unlike
        /// GetElementInterfaceFromLibrary, it uses a prefix test, takes no library argument, and
        /// returns the first match rather than the last.
        /// </summary>
        public static IVisualElementInterface CreateElementInterface(bool bObfuscated)
        {
            // Search for VisuElemBase library and its "VisuElementInterface" attribute

            foreach (IPreCompileContext projectPrecom in SystemInstances.LanguageModelMgr.AllPreCompileContexts(false, true))
            {
                // The prefix is fixed and compared after lowercasing, so "VisuElemBase..." paths
                // match, while a base library stored under another path is never found here.
                if (projectPrecom.LibraryPath.ToLowerInvariant().StartsWith("visuelembase"))
                {
                    foreach (ISignature sig in projectPrecom.AllSignatures)
                    {
                        if (sig.HasAttribute("VisuElementInterface") && sig.HasAttribute(CompileAttributes.ATTRIBUTE_COMMENT))
                        {
                            VisualElementInterface ElementInterface = new VisualElementInterface();
                            ElementInterface.LoadFromComment(sig.OrgName, sig.GetAttributeValue(CompileAttributes.ATTRIBUTE_COMMENT), bObfuscated);
                            return ElementInterface;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fills the four lists from three kinds of library projects, chosen by id prefix ignoring
        /// case. From the wanted base library (stVisuElemBaseLibrary, or "visuelembase" when
        /// empty), everything under the "Public Parts" folder is searched. From "cmpvisuhandler",
        /// five objects are taken by name, and from "visuinterfaces" only visu_clienttype. The
        /// branches are else-if, so a project matching the wanted prefix is handled only as the
        /// base library. Projects come in Projects order and objects in GetAllObjects order, which
        /// fixes the order of the collected names.
        /// </summary>
        public static void SeachForElementInterface(string stVisuElemBaseLibrary, List<string> interfaceList, List<IdentifierType> identifierTypes, List<string> declList, List<string> implList)
        {
            IProjects projects = SystemInstances.Engine.Projects;
            string stWantedProject = stVisuElemBaseLibrary.ToLowerInvariant();
            if (string.IsNullOrEmpty(stWantedProject))
                stWantedProject = "visuelembase";

            stWantedProject = stWantedProject.ToLowerInvariant();
            foreach (IProject proj in projects.Projects)
            {
                // This is a prefix test, so ids that merely begin with the wanted name are
                // searched as well.
                if (proj.Id.ToLowerInvariant().StartsWith(stWantedProject))
                {
                    Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(proj.Handle);
                    foreach (Guid guid in guids)
                    {
                        IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, guid);
                        // Only objects named exactly "Public Parts" whose type is a folder
                        // qualify; the folder's structured view then supplies the nodes to walk.
                        if (metaObject.Name.Equals(PublicPartsFolderName) && typeof(IFolderObject).IsAssignableFrom(metaObject.ObjectType))
                        {
                            // The stub is cast to IMetaObject to reach the folder object; a stub
                            // that is not also an IMetaObject throws InvalidCastException here.
                            IMetaObject folderMetaObject = (IMetaObject)SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, metaObject.ObjectGuid);
                            IFolderObject folder = (IFolderObject)folderMetaObject.Object;

                            IStructuredView structView = SystemInstances.ObjectMgr.GetStructuredView(proj.Handle, folder.StructuredViewGuid);

                            List<NameSVNodeObject> sorted = new List<NameSVNodeObject>();

                            IPreCompileContext projectPrecom = null;

                            //Get according precombiled context
                            IProject prj = PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.GetProjectByHandle(proj.Handle);
                            System.Diagnostics.Debug.Assert(prj != null);
                            // Picks the precompile context for this project: either its library
                            // path equals the project id ignoring case, or its library path is
                            // empty and the project is the primary one. The loop does not stop at
                            // a match, so the last matching context is used. If none matches,
                            // projectPrecom stays null and the walk below collects nothing from
                            // leaves.
                            foreach (IPreCompileContext pre in SystemInstances.LanguageModelMgr.AllPreCompileContexts(false, true))
                            {
                                if (string.Equals(pre.LibraryPath, prj.Id, StringComparison.OrdinalIgnoreCase) || (String.IsNullOrEmpty(pre.LibraryPath) && prj.Primary))
                                {
                                    projectPrecom = pre;
                                }
                            }

                            // Top-level nodes of the view are ordered with NameSVNodeObject's own
                            // comparison; only nodes named exactly "Public Parts" are then walked,
                            // depth first.
                            CreateSortedSVNodeList(structView.Children, sorted);


                            foreach (NameSVNodeObject nameNode in sorted)
                            {
                                if (nameNode.Name.Equals(PublicPartsFolderName))
                                {
                                    // If several top-level nodes share that name, each of them is
                                    // walked, in sorted order.
                                    SeachForElementInterfaceObjectsRecursiv(projectPrecom, nameNode.SVNode, interfaceList, identifierTypes, declList, implList);
                                }
                            }

                        }
                    }
                }
                //Search for constants und visu_types which are part of CmpVisuHandler
                else if (proj.Id.ToLowerInvariant().StartsWith("cmpvisuhandler"))
                {
                    Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(proj.Handle);

                    foreach (Guid iterateObj in guids)
                    {
                        
                        // Same context choice as in the base-library branch: the last match wins,
                        // and null leaves the object's signature unread.
                        IPreCompileContext projectPrecom = null;

                        //Get according precombiled context
                        IProject prj = PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.GetProjectByHandle(proj.Handle);
                        System.Diagnostics.Debug.Assert(prj != null);
                        foreach (IPreCompileContext pre in SystemInstances.LanguageModelMgr.AllPreCompileContexts(false, true))
                        {
                            if (string.Equals(pre.LibraryPath, prj.Id, StringComparison.OrdinalIgnoreCase) || (String.IsNullOrEmpty(pre.LibraryPath) && prj.Primary))
                            {
                                projectPrecom = pre;
                            }
                        }


                        IMetaObjectStub nodeObj = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, iterateObj);
                        // The object name is lowercased first, so "Visu_Types" and "VISU_TYPES"
                        // both qualify.
                        if (nodeObj.Name.ToLowerInvariant().Equals("visu_types") ||
                            nodeObj.Name.ToLowerInvariant().Equals("constants") ||
                            nodeObj.Name.ToLowerInvariant().Equals("visustructsimplerectangle") ||
                            nodeObj.Name.ToLowerInvariant().Equals("visustructpoint") ||
                            nodeObj.Name.ToLowerInvariant().Equals("visustructevent"))
                        {
                            //Get according signature
                            ISignature sig = null;
                            // Without a context, or when the signature is not an ISignature2, the
                            // object contributes nothing and no error is raised.
                            if (projectPrecom != null)
                                sig = projectPrecom.GetSignature(nodeObj.ObjectGuid);
                            if (sig != null && sig is ISignature2)
                            {
                                VisualElementInterfaceSignatureWrapper.FillSignature(sig as ISignature2, interfaceList, identifierTypes, declList, implList);
                            }

                        }
                    }

                }
                //Search for Visu_ClientType
                else if (proj.Id.ToLowerInvariant().StartsWith("visuinterfaces"))
                {
                    // Same scheme as the branch above, but only one object name is taken.
                    Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(proj.Handle);

                    foreach (Guid iterateObj in guids)
                    {
                        IPreCompileContext projectPrecom = null;

                        //Get according precombiled context
                        IProject prj = PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.GetProjectByHandle(proj.Handle);
                        System.Diagnostics.Debug.Assert(prj != null);
                        foreach (IPreCompileContext pre in SystemInstances.LanguageModelMgr.AllPreCompileContexts(false, true))
                        {
                            if (string.Equals(pre.LibraryPath, prj.Id, StringComparison.OrdinalIgnoreCase) || (String.IsNullOrEmpty(pre.LibraryPath) && prj.Primary))
                            {
                                projectPrecom = pre;
                            }
                        }


                        IMetaObjectStub nodeObj = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, iterateObj);
                        if (nodeObj.Name.ToLowerInvariant().Equals("visu_clienttype"))
                        {
                            //Get according signature
                            ISignature sig = null;
                            if (projectPrecom != null)
                                sig = projectPrecom.GetSignature(nodeObj.ObjectGuid);
                            if (sig != null && sig is ISignature2)
                            {
                                VisualElementInterfaceSignatureWrapper.FillSignature(sig as ISignature2, interfaceList, identifierTypes, declList, implList);
                            }

                            
                        }
                    }
                }
                
            }
        }
        
        
        /// <summary>
        /// Clears sortedList, wraps each node together with its name, and sorts with
        /// NameSVNodeObject's default comparison. Anything the caller had in sortedList is
        /// discarded. This ordering decides the order in which public-part objects are appended,
        /// and so the order of new interface lines.
        /// </summary>
        public static void CreateSortedSVNodeList(ISVNode[] nodes, List<NameSVNodeObject> sortedList)
        {
            sortedList.Clear();
            foreach (ISVNode node in nodes)
            {


                sortedList.Add(new NameSVNodeObject(node.Name, node));
            }
            sortedList.Sort();
        }
        /// <summary>
        /// Depth-first walk: folders recurse into their children in sorted order, and leaves are
        /// looked up in precom by object Guid. Each leaf under the starting node is visited,
        /// however deep. A null precom still lets folders be walked, but then leaves contribute
        /// nothing.
        /// </summary>
        public static void SeachForElementInterfaceObjectsRecursiv(IPreCompileContext precom, ISVNode node, List<string> interfaceList, List<IdentifierType> identifierTypes, List<string> declList, List<string> implList)
        {

            
            // Folders are handled before the context test, because walking them needs no
            // signature.
            if (node.IsFolder)
            {

                List<NameSVNodeObject> list = new List<NameSVNodeObject>();
                CreateSortedSVNodeList(node.Children, list);
                foreach (NameSVNodeObject listitem in list)
                {
                    SeachForElementInterfaceObjectsRecursiv(precom, listitem.SVNode, interfaceList, identifierTypes, declList, implList);
                }
            }
            else if (precom != null)
            {
                ISignature sig = precom.GetSignature(node.ObjectGuid);
                // Only signatures that are ISignature2 reach FillSignature, which receives all
                // four lists of this walk.
                if (sig != null && sig is ISignature2)
                {
                    VisualElementInterfaceSignatureWrapper.FillSignature(sig as ISignature2, interfaceList, identifierTypes, declList, implList);

                }
	            
            }
        }


    }

}
