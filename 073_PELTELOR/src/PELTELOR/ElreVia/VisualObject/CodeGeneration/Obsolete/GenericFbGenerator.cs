/*
 * Builds FbHelper models of empty function blocks for the IVisualisation and IVisualisationDialog
 * interfaces from an embedded XML resource and caches them as static templates. Each Create call
 * first makes sure the templates match the requested language model version, then clones them, and
 * AdaptFbToDescription stamps the name and GUIDs from a GenericFbDescription onto the clone. The
 * cache is shared static state. It is rebuilt when a different version is requested, and the
 * static constructor also rebuilds it with the last used version whenever library identifiers
 * change. The dialog block carries the dialog template's methods plus those of the plain
 * visualisation template.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete {
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Schema;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using System.Resources;
	using System.Linq;
	using LanguageModelUtilities = PELTELOR.ElreVia.VisualObject.CodeGeneration.LanguageModelUtilities;


	public class GenericFbGenerator
	{
        /// <summary>
        /// Cached template for the plain interface, filled by FillIVisualisationTemplate; the
        /// Create methods only hand out clones of it.
        /// </summary>
        private static FbHelper s_EmptyIVisualisationTemplate = null;
        /// <summary>
        /// Cached template holding only the methods of elements whose name contains
        /// IVisualisationDialog; CreateEmptyIVisualisationDialogFb adds the plain template's
        /// methods to a clone of it.
        /// </summary>
        private static FbHelper s_EmptyIVisualisationDialogTemplate = null;
        /// <summary>
        /// Version the templates were last filled for; the identifier-change handler rebuilds with
        /// this value, and it starts at Version_1 in case that happens before any Create call.
        /// </summary>
        private static MajorLanguageModelVersion s_CurrentLanguageModelVersion = MajorLanguageModelVersion.Version_1;

        static GenericFbGenerator()
        {
            // Placeholders in the resource XML are resolved with library identifiers at fill time,
            // so the cached templates have to be refilled when those identifiers change.
            LibraryIdentifiersFactory.LibraryIdentifersChanged += OnLibraryIdentifiersChanged;
        }

        private static void OnLibraryIdentifiersChanged(object sender, EventArgs e)
        {
            // Rebuilds right away with the last requested version, even if no Create call has
            // happened yet.
            FillIVisualisationTemplate(s_CurrentLanguageModelVersion);
        }


        /// <summary>
        /// Creates the content of a an Empty Function Block implementing the IVisualisationDialog Interface
        /// </summary>
        /// <param name="stName"></param>
        /// <returns></returns>
        public static FbHelper CreateEmptyIVisualisationDialogFb(string stName, GenericFbDescription desc, MajorLanguageModelVersion version)
        {
            // Must run before the asserts: it refills both templates when either one is missing or
            // the version differs from the cached one.
            FillIVisualisationTemplatesIfNecessary(version);

            Debug.Assert(s_EmptyIVisualisationDialogTemplate != null);
            Debug.Assert(s_EmptyIVisualisationTemplate != null);
            // Works on clones rather than the cached templates, so the Name set below is not
            // written onto a cache entry.
            FbHelper dialogFb = s_EmptyIVisualisationDialogTemplate.Clone();
            FbHelper visFb = s_EmptyIVisualisationTemplate.Clone();
            dialogFb.Name = stName;

            // Methods add
            foreach (MethodHelper helper in visFb.Methods)
            {
                dialogFb.AddMethod(helper);
            }

            //Fill the Fb with its name and guids
            AdaptFbToDescription(dialogFb, desc);

            // AdaptFbToDescription overwrites Name with desc.FbName, so the returned block is
            // named after the description rather than stName.
            return dialogFb;
        }
        /// <summary>
        /// Creates the content of a an Empty Function Block implementing the IVisualisation Interface
        /// </summary>
        /// <param name="stName"></param>
        /// <returns></returns>
        public static FbHelper CreateEmptyIVisualisationFb(string stName, GenericFbDescription desc, MajorLanguageModelVersion version)
        {
            FillIVisualisationTemplatesIfNecessary(version);

            Debug.Assert(s_EmptyIVisualisationTemplate != null);
            // Cloned so that the shared template keeps its empty name.
            FbHelper otFb = s_EmptyIVisualisationTemplate.Clone();
            otFb.Name = stName;

            //Fill the Fb with its name and guids
            AdaptFbToDescription(otFb, desc);
            // desc.Methods also gains an entry for each template method it lacked, so this call
            // changes the caller's description.
            return otFb;

        }

        private static void FillIVisualisationTemplatesIfNecessary(MajorLanguageModelVersion version)
        {
            // Only one version is cached. Two calls with Version_1 fill once; a call with another
            // version refills, and switching back refills again.
            if (s_EmptyIVisualisationDialogTemplate == null || s_EmptyIVisualisationTemplate == null
                || s_CurrentLanguageModelVersion != version)
            {
                FillIVisualisationTemplate(version);
            }

            // Recorded after the fill so that the next comparison and the identifier-change
            // handler use this version.
            s_CurrentLanguageModelVersion = version;
        }

        private static void FillIVisualisationTemplate(MajorLanguageModelVersion version)
        {
            // The XML is an embedded resource of the assembly that defines InputsFbUtil.
            Assembly assembly = Assembly.GetAssembly(typeof(InputsFbUtil));
            string stXML;
            using (Stream stream = assembly.GetManifestResourceStream("PELTELOR.ElreVia.VisualObject.Resources.IVisualisationMethods.xml"))
            using (StreamReader reader = new StreamReader(stream))
            {
                stXML = reader.ReadToEnd();
            }
            // These identifiers resolve the placeholders in inheritance clauses and method XML;
            // they are created anew with a null argument on each fill.
            ILibraryIdentifiers idents = LibraryIdentifiersFactory.CreateLibraryIdentifiers(null);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(stXML);
            // Only a root element named template is read. Without it, nothing is assigned and the
            // cached templates keep their previous values.
            XmlElement root = doc["template"];

            if (root != null && root.NodeType == XmlNodeType.Element)
            {
                // Both templates get the root's name attribute as their POU name, or an empty name
                // when the attribute is missing.
                string stPou = string.Empty;
                string stAttrName = root.GetAttribute("name");
                if (!string.IsNullOrEmpty(stAttrName))
                {
                    stPou = stAttrName;
                }
                // Fresh templates replace the old ones, so methods from a previous fill or version
                // do not carry over.
                s_EmptyIVisualisationTemplate = new FbHelper(stPou);
                s_EmptyIVisualisationDialogTemplate = new FbHelper(stPou);
                foreach (XmlNode node in root.ChildNodes)
                {
                    XmlElement elem = (XmlElement)node;
                    // evaluation of requiredCompiler
                    if (elem.HasAttribute("requiredCompiler"))
                    {
                        string stRequiredCompiler = elem.GetAttribute("requiredCompiler");
                        if (stRequiredCompiler != string.Empty)
                        {
                            if (CompilerVersions.CurVer < new Version(stRequiredCompiler))
                            {
                                // not desired Compiler ->
                                continue;
                            }
                        }
                    }
                    // end evaluation of requiredCompiler
                    string stElementName = elem.GetAttribute("name");
                    FbHelper helper = null;
                    // Routing is by substring, and the IVisualisationDialog test comes first.
                    // Names containing ITargetVisuLight are parsed into a throwaway block, so
                    // their methods land in neither template; any other name goes to the plain
                    // template.
                    if (stElementName.Contains("IVisualisationDialog"))
                    {
                        helper = s_EmptyIVisualisationDialogTemplate;
                    }
                    else if (stElementName.Contains("ITargetVisuLight"))
                    {
                        helper = new FbHelper("dummy");
                    }
                    else
                    {
                        helper = s_EmptyIVisualisationTemplate;
                    }
                    foreach (XmlNode visuChild in elem.ChildNodes)
                    {
                        if (visuChild.NodeType == XmlNodeType.Element)
                        {
                            if (string.Compare(visuChild.Name, "inheritance", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // If an element has several inheritance children, the last one
                                // read wins.
                                helper.Inheritance = LanguageModelUtilities.ReplaceXMLTemplateIdentifierPlaceholders(idents, visuChild.InnerText, false, string.Empty);
                            }
                            else if (string.Compare(visuChild.Name, "methods", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                foreach (XmlNode methodNodes in visuChild.ChildNodes)
                                {
                                    if (methodNodes.NodeType == XmlNodeType.Element && String.Compare(methodNodes.Name, "method", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        XmlAttribute attrMajorLMVersion = methodNodes.Attributes["majorlmversion"];
                                        // A method without majorlmversion is kept for every
                                        // version; otherwise LanguageModelUtilities decides
                                        // whether it belongs to the requested version.
                                        if (attrMajorLMVersion == null || LanguageModelUtilities.IsMethodAllowedForMajorLMVersion(attrMajorLMVersion, version))
                                        {
                                            ResourceXMLMethodInformation info = ResourceXMLMethodInformation.FromXml(idents, (XmlElement)methodNodes, false);
                                            // Methods that FromXml returns as null are skipped
                                            // without notice.
                                            if (info != null)
                                            {
                                                MethodHelper methodHelper = new MethodHelper(info.MethodName, info.ReturnType);
                                                foreach (VarInfo variableInfo in info.Variables)
                                                {
                                                    methodHelper.Declaration.AddVariable(variableInfo);
                                                }
                                                helper.AddMethod(methodHelper);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }


        /// <summary>
        /// Checks whether the given method is defined for the given major language model version.
        /// </summary>
        /// <param name="attr"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static bool IsAllowedForMajorLMVersion(XmlAttribute attr, MajorLanguageModelVersion version)
        {
            Debug.Assert(attr != null);
            string[] versions = attr.Value.Split(new char[] { ',' });
            int versionValue;
            bool remove = false;
            foreach (string v in versions)
            {
                if (int.TryParse(v, out versionValue) && versionValue == (int)version)
                {
                    remove = true;
                    break;
                }
            }
            return remove;
        }

        /// <summary>
        /// Fills the information described in GenericFbDescription in a FbHelper object.
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="desc"></param>
        public static void AdaptFbToDescription(FbHelper fb, GenericFbDescription desc)
        {
            // Replaces any name the caller set, so the final name always comes from desc.FbName.
            fb.Name = desc.FbName;
            fb.Guid = desc.FbGuid;
            foreach (MethodHelper helper in fb.Methods)
            {
                // Every method is tied to the block's GUID as its parent.
                helper.ParentGuid = fb.Guid;
                // Method GUIDs are matched by name. If desc.Methods maps Init to G, Init gets G. A
                // method Paint without an entry keeps its own GUID, which is then stored under
                // Paint, so a later call with the same desc reuses it.
                if (desc.Methods.ContainsKey(helper.Name))
                {
                    helper.Guid = (Guid)desc.Methods[helper.Name];
                }
                else
                {
                    desc.Methods[helper.Name] = helper.Guid;
                    // no desc file -> new Guid. Problems with login without online change may occur.
                    System.Diagnostics.Debug.WriteLine(string.Format("Error: Generating a new Guid for the visualization method '{0}'; problems with login without online change might be the result", helper.Name));
                }
                
            }
        }
	}
}
