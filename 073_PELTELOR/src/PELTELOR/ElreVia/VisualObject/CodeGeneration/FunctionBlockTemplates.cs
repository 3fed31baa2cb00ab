/*
 * Builds, caches and clones template function blocks used to generate visualisation code.
 * Templates come from two XML resources embedded in the assembly. One yields the visu, visu-light
 * and dialog templates. The other yields the input-handling template with its event-to-method
 * mappings, hotkey methods, special variable names and locked variables. Each Create method first
 * refills the cache when any template is missing, when the requested language-model version
 * differs, or when the current compiler version has changed. It then duplicates the chosen
 * template and stamps the name and guids onto the copy. A library-identifiers change clears all
 * four templates, so the next request reloads them.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// Internal helper class for creating FunctionBlock templates
	/// </summary>
	internal static class FunctionBlockTemplates
	{
		private static FunctionBlock s_EmptyVisuTemplate = null;
		private static FunctionBlock s_EmptyVisuLightTemplate = null;
		private static FunctionBlock s_EmptyDialogTemplate = null;
		private static InputHandlingFunctionBlockTemplate s_EmptyInputsTemplate = null;
		/// <summary>
		/// Records the compiler version that was current at the last fill, and
		/// FillTemplatesIfNecessary compares it with CompilerVersions.CurVer.
		/// </summary>
		private static System.Version s_TemplatesCompilerVersion;
        /// <summary>
        /// A list of input method names built from the XML only, used by GetAllInputMethodNames
        /// while the input template is not loaded.
        /// </summary>
        private static IEnumerable<string> s_inputMethodNamesFallback = null;
        /// <summary>
        /// Records the version of the last fill. The first request fills the cache anyway, because
        /// the templates start out null.
        /// </summary>
        private static MajorLanguageModelVersion s_curVersion = MajorLanguageModelVersion.Version_1;

        static FunctionBlockTemplates()
        {
            LibraryIdentifiersFactory.LibraryIdentifersChanged += new EventHandler(OnLibraryIdentsChanged);
        }

        private static void OnLibraryIdentsChanged(object sender, EventArgs e)
        {
            // Only the templates are cleared. The fallback name list and the recorded versions
            // stay as they are.
            s_EmptyInputsTemplate = null;
            s_EmptyDialogTemplate = null;
            s_EmptyVisuTemplate = null;
            s_EmptyVisuLightTemplate = null;
        }

        internal static FunctionBlock CreateVisuFb(ILanguageModelBuilder3 lmBuilder, string name, GenericFbDescription desc, Guid messageGuid, MajorLanguageModelVersion version, bool bVisuLight)
        {
            FillTemplatesIfNecessary(lmBuilder, version);
            if (bVisuLight)
                Debug.Assert(s_EmptyVisuLightTemplate != null);
            else Debug.Assert(s_EmptyVisuTemplate != null);
            // bVisuLight picks the visu-light template instead of the standard visu template, and
            // both are filled by the same XML resource.
            FunctionBlock block = CreateFBFromTemplate(lmBuilder, bVisuLight ? s_EmptyVisuLightTemplate : s_EmptyVisuTemplate, name, desc, messageGuid, version);

            return block;
        }

		internal static FunctionBlock CreateVisuDialogFb(ILanguageModelBuilder3 lmBuilder, string name, GenericFbDescription desc, Guid messageGuid, MajorLanguageModelVersion version)
		{
            FillTemplatesIfNecessary(lmBuilder, version);
			Debug.Assert(s_EmptyDialogTemplate != null);
			FunctionBlock block = CreateFBFromTemplate(lmBuilder, s_EmptyDialogTemplate, name, desc, messageGuid, version);

			return block;
		}

		internal static FunctionBlock CreateVisuInputsFb(ILanguageModelBuilder3 lmBuilder, string name, GenericFbDescription desc, Guid messageGuid, MajorLanguageModelVersion version)
		{
            FillTemplatesIfNecessary(lmBuilder, version);
			Debug.Assert(s_EmptyInputsTemplate != null);
			FunctionBlock block = CreateFBFromTemplate(lmBuilder, s_EmptyInputsTemplate, name, desc, messageGuid, version);

			return block;
		}

		/// <summary>
		/// Reading this property does not trigger loading. Before any Create call has filled the
		/// cache, or after a library-identifiers change, it returns null, and the assert only
		/// checks this in debug builds.
		/// </summary>
		internal static InputHandlingFunctionBlockTemplate InputHandlingTemplate
		{
			get
			{
				Debug.Assert(s_EmptyInputsTemplate != null);
				return s_EmptyInputsTemplate;
			}
		}

        /// <summary>
        /// Names come from the loaded input template if there is one, otherwise from the cached
        /// fallback list. If neither exists, the resource is parsed once just for the names, with
        /// no language model builder needed.
        /// </summary>
        internal static IEnumerable<string> GetAllInputMethodNames()
        {
            if (s_EmptyInputsTemplate != null)
            {
                return Fun.Map<Method, string>(
                    delegate(Method m)
                    {
                        return m.Name;
                    }, s_EmptyInputsTemplate.Methods);
            }
            if (s_inputMethodNamesFallback != null)
                return s_inputMethodNamesFallback;
            FillInputMethods();
            return s_inputMethodNamesFallback;
        }

        private static FunctionBlock CreateFBFromTemplate(ILanguageModelBuilder3 lmBuilder, FunctionBlock template, string name, GenericFbDescription desc, Guid messageGuid, MajorLanguageModelVersion version)
        {
            if (lmBuilder == null)
                throw new ArgumentNullException("lmBuilder");
            if (name == null)
                throw new ArgumentNullException("name");
            if (desc == null)
                throw new ArgumentNullException("desc");
            Debug.Assert(template != null);
            // The duplicate is renamed and given new guids below, so the cached template itself is
            // never altered.
            FunctionBlock block = (FunctionBlock)template.Duplicate(lmBuilder);
            block.Name = name;
            block.MessageGuid = messageGuid;
			// set the composite guid to pou guid; visu method guid now stored in desc
			block.LanguageModelGuid = desc.FbGuid;

			foreach (Method m in block.Methods)
			{
				m.MessageGuid = messageGuid;
				// desc.Methods maps method names to boxed guids. A stored guid is reused so that
				// each method keeps the same identity across regenerations.
				object mGuidObj = desc.Methods[m.Name];
				if (mGuidObj != null)
					m.LanguageModelGuid = (Guid) mGuidObj;
				else
				{
					// When no guid is stored yet, the copy's current guid is written back into
					// desc, so later creations from the same desc reuse it.
					desc.Methods[m.Name] = m.LanguageModelGuid; //otherwise the generated guid isn't stored for online change
					Debug.WriteLine(string.Format("Error: Generating a new Guid for the visualization method '{0}'; problems with login without online change might be the result", m.Name));
				}
			}

			return block;
        }

        private static void FillTemplatesIfNecessary(ILanguageModelBuilder3 lmBuilder, MajorLanguageModelVersion version)
        {
            // For example, if the cache was filled for Version_1 and a call asks for another
            // version, every template is rebuilt, because methods are filtered by version while
            // loading.
            if (s_EmptyDialogTemplate == null || s_EmptyInputsTemplate == null || s_EmptyVisuTemplate == null || s_EmptyVisuLightTemplate == null
                || s_curVersion != version || CompilerVersions.CurVer != s_TemplatesCompilerVersion)
				FillTemplates(lmBuilder, version);
        }

		private static void FillTemplates(ILanguageModelBuilder3 lmBuilder, MajorLanguageModelVersion version)
		{
			// The version and compiler version are recorded only after both fills finish. If
			// either fill throws, the next call will try again.
			FillVisuAndDialogTemplates(lmBuilder, version);
			FillVisuInputsTemplate(lmBuilder);

			s_curVersion = version;
			s_TemplatesCompilerVersion = CompilerVersions.CurVer;
		}

	    private static void FillVisuAndDialogTemplates(ILanguageModelBuilder3 lmBuilder, MajorLanguageModelVersion version)
		{
			Assembly asm = Assembly.GetAssembly(typeof(FunctionBlockTemplates));
			using (Stream fs = asm.GetManifestResourceStream("PELTELOR.ElreVia.VisualObject.Resources.IVisualisationMethods.xml"))
			{
				ILibraryIdentifiers idents = LibraryIdentifiersFactory.CreateLibraryIdentifiers(null);
				XmlDocument doc = new XmlDocument();
				doc.Load(fs);
				// If the root element is not "template", the three templates keep whatever values
				// they had before.
				XmlElement docEl = doc["template"];
				if (docEl != null && docEl.NodeType == XmlNodeType.Element)
				{
					string fbName = string.Empty;
					string fbNameAttrib = docEl.GetAttribute("name");
					if (!string.IsNullOrEmpty(fbNameAttrib))
						fbName = fbNameAttrib;
					s_EmptyVisuTemplate = new FunctionBlock(fbName);
					s_EmptyDialogTemplate = new FunctionBlock(fbName);
					s_EmptyVisuLightTemplate = new FunctionBlock(fbName);

					foreach (XmlNode n in docEl.ChildNodes)
					{
						XmlElement fbEl = (XmlElement)n;
						if (fbEl.HasAttribute("requiredCompiler"))
						{
							string reqCompString = fbEl.GetAttribute("requiredCompiler");
							// A section is skipped when the current compiler is older than its
							// requiredCompiler, and an empty attribute means there is no
							// requirement.
							if (reqCompString != string.Empty && CompilerVersions.CurVer < new Version(reqCompString))
								continue;
						}
						string sectionName = fbEl.GetAttribute("name");
						FunctionBlock concreteFbTempl = null;
						// This is a substring match. "IVisualisationDialog" is checked first, so a
						// name containing both markers goes to the dialog template, and any other
						// name goes to the visu template.
						if (sectionName.Contains("IVisualisationDialog"))
							concreteFbTempl = s_EmptyDialogTemplate;
						else if (sectionName.Contains("ITargetVisuLight"))
							concreteFbTempl = s_EmptyVisuLightTemplate;
						else
							concreteFbTempl = s_EmptyVisuTemplate;

						foreach (XmlNode childNode in fbEl.ChildNodes)
						{
							if (childNode.NodeType == XmlNodeType.Element)
							{
								if (String.Compare(childNode.Name, "inheritance", StringComparison.OrdinalIgnoreCase) == 0)
								{
									AssignInheritance(concreteFbTempl, childNode.InnerText, idents);
								}
								else if (String.Compare(childNode.Name, "methods", StringComparison.OrdinalIgnoreCase) == 0)
								{
									foreach (XmlNode methodNode in childNode.ChildNodes)
									{
										if (methodNode.NodeType == XmlNodeType.Element && String.Compare(methodNode.Name, "method", StringComparison.OrdinalIgnoreCase) == 0)
										{
											XmlAttribute majorlmversion = methodNode.Attributes["majorlmversion"];

											// Methods without a majorlmversion attribute are
											// always included. Methods that have one are included
											// only when it allows the requested version.
											if (majorlmversion == null || LanguageModelUtilities.IsMethodAllowedForMajorLMVersion(majorlmversion, version))
											{
												// FromXml can return null, and such entries add no
												// method.
												ResourceXMLMethodInformation methodInfo = ResourceXMLMethodInformation.FromXml(idents, (XmlElement)methodNode /* XmlElement is a subclass of XmlNode */, false);
												if (methodInfo != null)
												{
													concreteFbTempl.AddMethod(MethodInformation2Method(lmBuilder, methodInfo, idents));
												}
											}
										}
									}
								}
							}
						}
					}

					// copy all methods of visu template to the dialog template; do NOT copy inheritance/ interfaces
					foreach (Method method in s_EmptyVisuTemplate.Methods)
					{
						// After all sections are read, the dialog template gets duplicates of
						// every visu method in addition to its own, while the visu-light template
						// does not get them.
						s_EmptyDialogTemplate.AddMethod((Method)method.Duplicate(lmBuilder));
					}
				}
			}
		}

        private static Method MethodInformation2Method(ILanguageModelBuilder3 lmBuilder, ResourceXMLMethodInformation mi, ILibraryIdentifiers idents)
        {
            Debug.Assert(mi != null);
            // Placeholders in the return type are replaced before parsing, and an empty return
            // type yields a null type through ParseTypeIf.
            Method method = new Method(mi.MethodName, ParseTypeIf(lmBuilder, LanguageModelUtilities.ReplaceXMLTemplateIdentifierPlaceholders(idents, mi.ReturnType, false, string.Empty)));
            foreach (VarInfo i in mi.Variables)
            {
                method.DeclareVariable(i);
            }
            return method;
        }

		private static void FillVisuInputsTemplate(ILanguageModelBuilder3 lmBuilder)
		{
			Assembly asm = Assembly.GetAssembly(typeof(FunctionBlockTemplates));
			using (Stream fs = asm.GetManifestResourceStream("PELTELOR.ElreVia.VisualObject.Resources.InputMethodDeclarations.xml"))
			{
				ILibraryIdentifiers idents = LibraryIdentifiersFactory.CreateLibraryIdentifiers(null);
				XmlDocument doc = new XmlDocument();
				doc.Load(fs);
				XmlElement docEl = doc["inputmethods"];

				if (docEl.NodeType == XmlNodeType.Element)
				{
					// The template's name does not matter, because CreateFBFromTemplate renames
					// each copy.
					s_EmptyInputsTemplate = new InputHandlingFunctionBlockTemplate("notrelevant");
					foreach (XmlNode n in docEl.ChildNodes)
					{
						if (n.NodeType == XmlNodeType.Element)
						{
							if (String.Compare(n.Name, "methods", StringComparison.OrdinalIgnoreCase) == 0)
							{
								foreach (XmlNode methodNode in n.ChildNodes)
								{
									if (methodNode.NodeType == XmlNodeType.Element && String.Compare(methodNode.Name, "method", StringComparison.OrdinalIgnoreCase) == 0)
									{
                                        ResourceXMLMethodInformation methodInfo = ResourceXMLMethodInformation.FromXml(idents, (XmlElement)methodNode /* XmlElement is a subclass of XmlNode */, false);
										if (methodInfo != null)
										{
                                            s_EmptyInputsTemplate.AddMethod(MethodInformation2Method(lmBuilder, methodInfo, idents));
                                            // A mapping is recorded only when the event name
                                            // differs from the method name, so a method named
                                            // after its event needs no entry.
                                            if (methodInfo.MethodName != methodInfo.AccordingEvent)
                                                s_EmptyInputsTemplate.AddEvent2MethodMapping(methodInfo.AccordingEvent, methodInfo.MethodName);

											// now we have to take the additional usage attributes into account...:
											foreach (XmlAttribute usageAttrib in methodNode.Attributes)
											{
												// Only the "usage" attribute matters here.
												// HotkeyDown and HotkeyUp are matched
												// case-insensitively, and any other value is
												// ignored.
												if (usageAttrib.Name == "usage")
												{
													if (usageAttrib.Value.Equals("HotkeyDown", StringComparison.OrdinalIgnoreCase))
													{
														s_EmptyInputsTemplate.SetHotkeyDownMethod(methodInfo.MethodName);
													}
													else if (usageAttrib.Value.Equals("HotkeyUp", StringComparison.OrdinalIgnoreCase))
													{
														s_EmptyInputsTemplate.SetHotkeyUpMethod(methodInfo.MethodName);
													}
												}
											}
										}
									}
								}
							}
							else if (String.Compare(n.Name, "specialvariables", StringComparison.OrdinalIgnoreCase) == 0)
							{
								foreach (XmlNode varNode in n.ChildNodes)
								{
									if (varNode.NodeType == XmlNodeType.Element)
									{
										// Each known element stores its inner text as a variable
										// name on the template. Unknown elements are ignored, and
										// a repeated element overwrites the earlier value.
										if (String.Compare(varNode.Name, "elementnumber", StringComparison.OrdinalIgnoreCase) == 0)
										{
											s_EmptyInputsTemplate.ElemNrVar = varNode.InnerText;
										}
										else if (String.Compare(varNode.Name, "owningelement", StringComparison.OrdinalIgnoreCase) == 0)
										{
											s_EmptyInputsTemplate.OwningElemVar = varNode.InnerText;
										}
										else if (String.Compare(varNode.Name, "parentvisu", StringComparison.OrdinalIgnoreCase) == 0)
										{
											s_EmptyInputsTemplate.ParentVisuVar = varNode.InnerText;
										}
										else if (String.Compare(varNode.Name, "clientdata", StringComparison.OrdinalIgnoreCase) == 0)
										{
											s_EmptyInputsTemplate.ClientDataVar = varNode.InnerText;
										}
										else if (String.Compare(varNode.Name, "mouseposition", StringComparison.OrdinalIgnoreCase) == 0)
										{
											s_EmptyInputsTemplate.MousePosVar = varNode.InnerText;
										}
										else if (String.Compare(varNode.Name, "parentvisuparam", StringComparison.OrdinalIgnoreCase) == 0)
										{
											s_EmptyInputsTemplate.ParentVisuParamVar = varNode.InnerText;
										}
										else if (varNode.Name.Equals("keycode", StringComparison.OrdinalIgnoreCase))
										{
											s_EmptyInputsTemplate.KeyCodeParamVar = varNode.InnerText;
										}
										else if (varNode.Name.Equals("keymodifiers", StringComparison.OrdinalIgnoreCase))
										{
											s_EmptyInputsTemplate.KeyModifiersParamVar = varNode.InnerText;
										}
									}
								}
							}
							// This is a plain if rather than else if, but because the element
							// names differ, a node matches at most one branch.
							if (String.Compare(n.Name, "lockedvariables", StringComparison.OrdinalIgnoreCase) == 0)
							{
								foreach (XmlNode lockedVarNode in n.ChildNodes)
								{
									if (lockedVarNode.NodeType == XmlNodeType.Element && string.Compare(lockedVarNode.Name, "lockedvariable", StringComparison.OrdinalIgnoreCase) == 0)
									{
										s_EmptyInputsTemplate.AddLockedVar(lockedVarNode.InnerText);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the same resource as FillVisuInputsTemplate but collects only the method names,
		/// without building methods or needing a builder.
		/// </summary>
		private static void FillInputMethods()
		{
			Assembly asm = Assembly.GetAssembly(typeof(FunctionBlockTemplates));
			using (Stream fs = asm.GetManifestResourceStream("PELTELOR.ElreVia.VisualObject.Resources.InputMethodDeclarations.xml"))
			{
				ILibraryIdentifiers idents = LibraryIdentifiersFactory.CreateLibraryIdentifiers(null);
				XmlDocument doc = new XmlDocument();
				doc.Load(fs);
				XmlElement docEl = doc["inputmethods"];

				if (docEl.NodeType == XmlNodeType.Element)
				{
                    List<string> inputMethodNames = new List<string>();
					foreach (XmlNode n in docEl.ChildNodes)
					{
						if (n.NodeType == XmlNodeType.Element && String.Compare(n.Name, "methods", StringComparison.OrdinalIgnoreCase) == 0)
						{
							foreach (XmlNode methodNode in n.ChildNodes)
							{
								if (methodNode.NodeType == XmlNodeType.Element && String.Compare(methodNode.Name, "method", StringComparison.OrdinalIgnoreCase) == 0)
								{
									ResourceXMLMethodInformation methodInfo = ResourceXMLMethodInformation.FromXml(idents, (XmlElement)methodNode /* XmlElement is a subclass of XmlNode */, false);
									if(methodInfo != null)
                                        inputMethodNames.Add(methodInfo.MethodName);
								}
							}
						}
					}
                    // This is assigned only when the root element is found, and later calls reuse
                    // the stored list.
                    s_inputMethodNamesFallback = inputMethodNames;
				}
			}
		}

		private static ICompiledType ParseTypeIf(ILanguageModelBuilder3 lmBuilder, string st)
		{
			Debug.Assert(lmBuilder != null);
			// A null or empty type string yields null, meaning the method has no return type.
			if (string.IsNullOrEmpty(st))
				return null;
			return lmBuilder.ParseType(st, false);
		}

        private static void AssignInheritance(FunctionBlock fb, string inheritance, ILibraryIdentifiers idents)
        {
            // The inheritance text, with its placeholders replaced, is appended to a function
            // block header so the parser can read it as a signature.
            string tempExpr = "FUNCTION_BLOCK a " + LanguageModelUtilities.ReplaceXMLTemplateIdentifierPlaceholders(idents, inheritance, false, string.Empty);

            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(tempExpr, false, false, false, false);
            IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
            IParser3 p3 = (IParser3) parser;
            ISignature2 sig = p3.ParseInterface() as ISignature2;

	        // If parsing does not yield an ISignature2, the function block keeps its current base
	        // and interfaces. Otherwise the base expression and each interface expression are
	        // copied onto it.
	        if (sig != null)
	        {
		        fb.BaseExpression = sig.BaseExpression;
		        foreach (IExpression ex in sig.InterfaceExpressions)
		        {
			        fb.AddInterface(ex);
		        }
	        }
        }
	}
}
