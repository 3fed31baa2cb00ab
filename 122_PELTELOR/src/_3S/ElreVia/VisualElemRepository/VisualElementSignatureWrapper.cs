using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Diagnostics;
using System.Collections;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Reads element metadata from one signature. Sub types, icons, allowed inputs and input events
	/// are computed on first access and then kept for the life of the wrapper.
	/// </summary>
	internal class VisualElementSignatureWrapper
	{
		private ISignature _signElement;

		KeyValuePair<string, LocalizedEntity<string>>[] _subTypes = null;

		Icon[] _smallIcons = null;
		Icon[] _largeIcons = null;

		/// <summary>holds all the allowed inputs this element have. if no inputs are allowed the array is zero-length, never null.</summary>
		VisualElementInputInformation[] _allowedInputs = null;
		AvailableInputEvent[] _allowedInputEvents = null;

		/// <summary>
		/// Every member reads from this signature without checking it again, so null is refused
		/// here.
		/// </summary>
		public VisualElementSignatureWrapper(ISignature signElement)
		{
			if (signElement == null)
			{
				throw new ArgumentNullException("signElement");
			}

			_signElement = signElement;
		}

		/// <summary>
		/// the name of this element as it is known in the AP (e.g. 'Signature'->'Name'=="VisuBaseElements.VisualFrame" )
		/// </summary>
		public string ElementName
		{
			get
			{
				// The Name attribute, when present, takes precedence over the signature's own
				// name.
				if (_signElement.HasAttribute("Name"))
					return _signElement.GetAttributeValue("Name");
				else
					return _signElement.Name;
			}
		}

		/// <summary>
		/// Type of this visual element - rectangle, ellipse...
		/// </summary>
		public VisualElementType Type
		{
			get
			{
				// A missing attribute and any unrecognized value both give Rectangle. Values are
				// compared ignoring case.
				if (!_signElement.HasAttribute("ElementType"))
					return VisualElementType.Rectangle;

				string elementType = _signElement.GetAttributeValue("ElementType");

				if (string.Compare(elementType, "RectangleType", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return VisualElementType.Rectangle;
				}
				else if (string.Compare(elementType, "FrameType", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return VisualElementType.Frame;
				}
				else if (string.Compare(elementType, "PolygonType", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return VisualElementType.Ellipse;
				}
				else if (string.Compare(elementType, "PieType", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return VisualElementType.Pie;
				}
				else
				{
					return VisualElementType.Rectangle;
				}
			}
		}

		/// <summary>The name of this element's signature - the origname of it. I.e.	
		/// element 'VisuBaseElements.VisualFrame' (Signature->Name) is based on type (type of Signature->DeclarationPart->VarInOut) 'VisualFrame'</summary>
		public string TypeName
		{
			get
			{
				return _signElement.OrgName;
			}
		}

		///<summary>Um zu überprüfen, ob ein VisualElement überhaupt in den Repository aufgenommen 
		///werden darf, müssen bestimmte Kriterien erfüllt werden.</summary>
		public bool Valid
		{
			get
			{
				// The conditions are evaluated in order and short-circuit, so the variable scan
				// only runs when the attribute and the interface are both present.
				return _signElement.HasAttribute("VisualElement")
					 && Utilities.HasInterface(_signElement, "IVisualElement")
					 && NoSignatureCheckProblems();
			}
		}

		internal string Dump()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(string.Format("--- Info for Element '{0}' ---", ElementName));
			if (!Valid)
				b.AppendLine(" !! Invalid");
			b.AppendLine(string.Format(" Signature: {0} ({1})", _signElement.OrgName, _signElement.LibraryPath));

			ILanguageModelManager4 lmm4ap = SystemInstances.LanguageModelMgr as ILanguageModelManager4;
			if (lmm4ap != null && _signElement is ISignature2)
			{
				ISignature2 currentSignature = (ISignature2)_signElement;
				int charsToIndent = 2;
				// Walks the base chain until GetBaseSignature returns null. The first base is
				// indented two spaces and each deeper level one more, so the third base gets four.
				while ((currentSignature = lmm4ap.GetBaseSignature(currentSignature)) != null)
				{
					for (int i = 0; i < charsToIndent; ++i)
					{
						b.Append(' ');
					}
					b.AppendLine(string.Format(": Signature: {0} ({1})", currentSignature.OrgName, currentSignature.LibraryPath));
					charsToIndent += 1;
				}
			}
			else
			{
				b.AppendLine(" !! Cannot find out about base signatures due to missing AP interface implementations");
			}

			return b.ToString();
		}

		/// <summary>
		/// Checks special conditions under which the given signature must not be shown in the IVisu repository.
		/// </summary>
		/// <returns></returns>
		private bool NoSignatureCheckProblems()
		{
			// the following checks only work with full featured 4 type access
			ILanguageModelManager4 _lmm4 = SystemInstances.LanguageModelMgr as ILanguageModelManager4;
			// Without the extended manager or an ISignature2, the checks are skipped and the
			// element passes.
			if (_lmm4 == null || !(_signElement is ISignature2))
				return true;

			// bases would be checked multiple times but that is okay -- could be improved, though.
			foreach (IVariable var in _lmm4.GetAllVariables((ISignature2)_signElement))
			{
				// Only user-defined variables carrying VisuBlobInit are inspected. The value must
				// be a non-empty integer string; any parse failure, including overflow, rejects
				// the element.
				if (var.Type.Class == TypeClass.Userdef && var.HasAttribute("VisuBlobInit"))
				{
					string visuBlobInitPara = var.GetAttributeValue("VisuBlobInit");
					if (string.IsNullOrEmpty(visuBlobInitPara))
					{
						return false;
					}
					else
					{
						try
						{
							int.Parse(visuBlobInitPara);
						}
						catch
						{
							return false;
						}
					}

					// The cast relies on Userdef class types implementing IUserdefType2.
					if (!CheckForVisuBlobInitProblemsUserdef((IUserdefType2)var.Type))
					{
						return false;
					}
				}
			}
			return true;
		}

		private bool CheckForVisuBlobInitProblemsUserdef(IUserdefType2 iUserdefType)
		{
			string sStructName = iUserdefType.NameExpression.ToString();
			ISignature2 sig = Utilities.FindSignatureGlobally(sStructName) as ISignature2;
			// A structure whose signature cannot be found globally is accepted.
			if (sig == null)
			{
				return true;
			}
			if (sig.HasAttribute("DynamicArray"))
			{
				return false;
			}
			if (sig.Name == "IVISUALISATION")
			{
				// this basic structure is not supported... (as it contains ptrs and forward referenced variables
				return false;
			}
			// The direct cast holds because this method is only reached from
			// NoSignatureCheckProblems, which has already returned when the manager is not an
			// ILanguageModelManager4.
			ILanguageModelManager4 _lmm4 = (ILanguageModelManager4)SystemInstances.LanguageModelMgr;
			// This recurses through CheckForVisuBlobInitProblems into nested user types. A single
			// rejected member at any depth rejects the whole structure.
			foreach (IVariable innerVar in _lmm4.GetAllVariables(sig))
			{
				if (!CheckForVisuBlobInitProblems(innerVar.Type, innerVar))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Rejects arrays, pointers, references, nested structures that fail their own check, and
		/// variables with any of the listed assignment attributes.
		/// </summary>
		private bool CheckForVisuBlobInitProblems(IType type, IVariable var)
		{
			// we don't handle arrays yet
			if (type.Class == TypeClass.Array)
			{
				return false;
			}
			if (type.Class == TypeClass.Pointer || type.Class == TypeClass.Reference)
			{
				return false;
			}
			if (type.Class == TypeClass.Userdef && !CheckForVisuBlobInitProblemsUserdef((IUserdefType2)type))
			{
				return false;
			}
			// forward references need to be handled here.
			if (var.HasAttribute("AllocateText")
				 || var.HasAttribute("TypeAssignSource")
				 || var.HasAttribute("TypeAssignDest")
				 || var.HasAttribute("SizeAssignSource")
				 || var.HasAttribute("SizeAssignDest")
				 || var.HasAttribute("AddressAssign"))
			{
				return false;
			}
			return true;
		}

		/// <summary>Gibt die in der GUI-Klasse (meistens VisualElement) festgelegte 
		///Kategorie zurueck.</summary>
		/// <seealso cref="Description"/>
		public string Category
		{
			get
			{
				if (_signElement.HasAttribute("Category"))
					return _signElement.GetAttributeValue("Category");
				else
					return null;
			}
		}

		/// <summary>Gibt die in der GUI-Klasse (meistens VisualElement) festgelegte 
		///Beschreibung zurueck.</summary>
		/// <seealso cref="Category"/>
		public string Description
		{
			get
			{
				if (_signElement.HasAttribute("Description"))
					return _signElement.GetAttributeValue("Description");
				else
					return null;
			}
		}

		/// <summary>
		/// Reads the sort flag from the signature.
		/// If flag is missing, return 0. If flag is empty or not parseable, return
		/// 0 and report an error message.
		/// </summary>
		internal int SortFlag
		{
			get
			{
				// The result is 0 when the flag is missing, empty or non-numeric; "12" gives 12,
				// and "" gives 0 and reports an error.
				int ret = 0;

				if (_signElement.HasAttribute("SortFlag"))
				{
					string attrValue = _signElement.GetAttributeValue("SortFlag");
					string msgKey = null;
					
					if (String.IsNullOrEmpty(attrValue))
					{
						msgKey = "EmptySortFlag_Message";
					}
					else
					{
						try
						{
							ret = Int32.Parse(attrValue);
						}
						catch (FormatException)
						{
							msgKey = "NonnumericSortFlag_Message";
						}
						catch (OverflowException)
						{
							msgKey = "NonnumericSortFlag_Message";
						}
					}

					if (msgKey != null)
					{
						// The resource text receives ElementName as its first format argument.
						string errorMsg = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), msgKey), ElementName);
						SystemInstances.Engine.MessageService.Error(errorMsg);
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// Checks, if the "VisualElementUpdatesNecessaryChanges" flag is in 
		/// configurator and returns the value of it.
		/// </summary>
		/// <returns>Value of "VisualElementUpdatesNecessaryChanges"
		/// or null if flag does not exist.</returns>
		internal string VisualElementUpdateAttributeValue
		{
			get
			{
				if (_signElement.HasAttribute("VisualElementUpdatesNecessaryChanges"))
					return _signElement.GetAttributeValue("VisualElementUpdatesNecessaryChanges");
				else
					return null;
			}
		}

		/// <summary>Gibt die in der GUI-Klasse oder in den Properties angegebene Guid 
		/// zurueck.</summary>
		internal string VisualElemDelegateGuid
		{
			get
			{
				if (_signElement.HasAttribute("VisualElemDelegate"))
					return _signElement.GetAttributeValue("VisualElemDelegate");
				else
					return null;
			}
		}

		/// <summary>
		/// Whether this element shall be visible in the frontend (e.g. inserting in a visualization).
		/// Elements can be disabled for various reasons, but shall be enabled by default.
		/// </summary>
		internal bool ElementVisible
		{
			get
			{
				if (!_signElement.HasAttribute("Visible"))
				{
					return true;
				}
				// A present attribute makes the element visible only when it equals "True"
				// ignoring case. Any other value, including empty, hides it.
				return _signElement.GetAttributeValue("Visible").Equals(Boolean.TrueString, StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// Returns the name of the IVisuSetSubElementType-type-implementing variable (which is actually only used for annotating the signature) or null if this element does not have sub-element-types
		/// </summary>
		public string SubTypeMember
		{
			get
			{
				if (!_signElement.HasAttribute("SubElementMember"))
					return null;

				string memberName = _signElement.GetAttributeValue("SubElementMember");
				IVariable member = _signElement[memberName];
				// The attribute is ignored when it names no member of the signature.
				if (member == null)
					return null;
				return memberName;
			}
		}

		/// <summary>
		/// the valid sub types of this element. if <see cref="SubTypeMember"/> is not valid, the returned array is empty, but never null.
		/// </summary>
		public KeyValuePair<string, LocalizedEntity<string>>[] SubTypes
		{
			get
			{
				if (_subTypes != null)
					return _subTypes;

				// The empty array is cached before any lookup, so every early return below also
				// caches it. Later calls return the same array and never retry the lookup, even if
				// the member or its type appears afterwards.
				_subTypes = new KeyValuePair<string, LocalizedEntity<string>>[0];

				if (!_signElement.HasAttribute("SubElementMember"))
					return _subTypes;

				string memberName = _signElement.GetAttributeValue("SubElementMember");
				IVariable member = _signElement[memberName];
				if (member == null)
					return _subTypes;

				ISignature sigType = Utilities.FindSignatureGlobally(member.Type.ToString());
				if (sigType == null)
					return _subTypes;

				List<KeyValuePair<string, LocalizedEntity<string>>> lVisibleSubTypes = new List<KeyValuePair<string, LocalizedEntity<string>>>();
				TextLocalizationHelper ti = new TextLocalizationHelper(sigType.LibraryPath);

				foreach (IVariable enumEntry in sigType.All)
				{
					// Only an absent attribute or the exact, case-sensitive text "True" keeps the
					// entry.
					if (!enumEntry.HasAttribute("Visible") || enumEntry.GetAttributeValue("Visible") == "True")
					{
						LocalizedEntity<string> localizedDisplayName = null;

						if (enumEntry.HasAttribute("DisplayTextId"))
						{
							string actualLanguage;
							Dictionary<string, string> allLanguages = ti.GetAllLanguageTexts(enumEntry.GetAttributeValue("DisplayTextId"), out actualLanguage);
							localizedDisplayName = new LocalizedEntity<string>(allLanguages, actualLanguage);
						}
						// we need to use the AP identifiers to still make it work for types that don't support
						// the DisplayTextId attribute yet.
						lVisibleSubTypes.Add(new KeyValuePair<string, LocalizedEntity<string>>(enumEntry.Name, localizedDisplayName));
					}
				}

				_subTypes = lVisibleSubTypes.ToArray();

				return _subTypes;
			}
		}

		/// <summary>
		/// holds all the allowed inputs this element have. if no inputs are allowed the array is zero-length, never null.
		/// </summary>
		public VisualElementInputInformation[] AllowedInputs
		{
			get
			{
				if (_allowedInputs != null)
					return _allowedInputs;
				
				IVariable inputVar = GetInputVariableIf();
				// This empty result is not cached, so the input variable is searched again on the
				// next access.
				if (inputVar == null || !inputVar.HasAttribute("ComplexInputs") || inputVar.GetAttributeValue("ComplexInputs") == null)
					return new VisualElementInputInformation[0];

				// Entries may be separated by any of , ; / |. Blank entries after trimming are
				// dropped, for example "A; B||c" gives A, B, c.
				string[] allowedInputs = inputVar.GetAttributeValue("ComplexInputs").Split(',', ';', '/', '|');

				ArrayList availableInputsList = new ArrayList(allowedInputs.Length);

				foreach (string allowInput in allowedInputs)
				{
					string trimmedInput = allowInput.Trim();
					if (trimmedInput.Length > 0)
					{
						availableInputsList.Add(trimmedInput);
					}
				}

				allowedInputs = new string[availableInputsList.Count];
				availableInputsList.CopyTo(allowedInputs);
				availableInputsList.Clear();

				VisualElementInputSignatureWrapper[] availableInputs = ComplexInputSignatureColletor.GetAvailableInputs();

				// The result follows the order of the available inputs, not the attribute order. A
				// name listed twice in the attribute adds the matching input twice.
				foreach (VisualElementInputSignatureWrapper availableInput in availableInputs)
				{
					foreach (string allowedInput in allowedInputs)
					{
						if (string.Compare(allowedInput, availableInput.Name, StringComparison.OrdinalIgnoreCase) == 0
							&& availableInput.Valid
							&& IsDependantLibrary(availableInput.Library, _signElement.LibraryPath)
						)
						{
							ISignature sig = availableInput.Signature;
							string[] dependantLibraries = LibrariesInformationUtil.GetDependantLibrariesFromLoadedLib(availableInput.Library);
							Debug.Assert(dependantLibraries != null);
							VisualElementInputInformation inputInfo = new VisualElementInputInformation(sig, availableInput.Library, dependantLibraries);
							availableInputsList.Add(inputInfo);
						}

					}
				}

				_allowedInputs = new VisualElementInputInformation[availableInputsList.Count];

				availableInputsList.CopyTo(_allowedInputs);

				return _allowedInputs;
			}
		}

		/// <summary>Gibt ein mehrelementiges Array von Icons in grosser Darstellung fuer die verschiedenen Ansichten zurueck, 
		/// das in der Library gefunden wurde, bzw. ein allgemeines Visuelement-Icon.</summary>
		public Icon[] LargeIcons
		{
			get
			{
				if (_largeIcons == null)
					ReadIcons();
				return _largeIcons;
			}
		}

		/// <summary>Gibt ein mehrelementiges Array von Icons in kleiner Darstellung fuer die verschiedenen Ansichten zurueck, 
		/// das in der Library gefunden wurde, bzw. ein allgemeines Visuelement-Icon.</summary>
		public Icon[] SmallIcons
		{
			get
			{
				if (_smallIcons == null)
					ReadIcons();
				return _smallIcons;
			}
		}

		public int NumberOfLmGuids
		{
			get
			{
				try
				{
					if (_signElement.HasAttribute("NumberOfLmGuids"))
					{
						// Negative values are clamped to 0. A missing or unparseable value also
						// gives 0.
						return Math.Max(0, int.Parse(_signElement.GetAttributeValue("NumberOfLmGuids")));
					}
				}
				catch { }

				return 0;
			}
		}

		/// <summary>
		/// returns the first variable that is annotated with the 'Input' attribute or null if none was found.
		/// </summary>
		/// <returns></returns>
		private IVariable GetInputVariableIf()
		{
			// Returns the first match in the order Utilities.GetAllVariables yields variables.
			foreach (IVariable var in Utilities.GetAllVariables(_signElement))
			{
				if (var.HasAttribute("Input"))
					return var;
			}
			return null;
		}

		public AvailableInputEvent[] AvailableInputEvents
		{
			get {
				if (_allowedInputEvents != null)
					return _allowedInputEvents;

				IVariable inputVar = GetInputVariableIf();

				if (inputVar == null)
				{
					_allowedInputEvents = new AvailableInputEvent[0];
					return _allowedInputEvents;
				}

				// A null list means no restriction, and every input event found below is offered.
				List<string> allAllowedEvents = null;
				if (inputVar.HasAttribute("AllowedInputEvents"))
				{
					allAllowedEvents = new List<string>();
					string[] allowedEvents = inputVar.GetAttributeValue("AllowedInputEvents").Split(',', ';', '/', '|');
					foreach (string allowedEvent in allowedEvents)
					{
						// Names are trimmed and upper-cased so the match against the event name
						// ignores case.
						allAllowedEvents.Add(allowedEvent.Trim().ToUpperInvariant());
					}
				}

				// Events come from the methods of VisuFbInputBase2, not from this element. If that
				// signature or the extended manager is missing, an empty result is cached.
				ISignature2 baseObserver = Utilities.FindSignatureGlobally("VisuFbInputBase2") as ISignature2;
				ILanguageModelManager4 lmm4 = SystemInstances.LanguageModelMgr as ILanguageModelManager4;
				if (lmm4 == null || baseObserver == null)
				{
					_allowedInputEvents = new AvailableInputEvent[0];
					return _allowedInputEvents;
				}

				List<AvailableInputEvent> allEvents = new List<AvailableInputEvent>();

				ISignature2[] allMethods = lmm4.GetAllMethods(baseObserver);
				TextLocalizationHelper ti = new TextLocalizationHelper(baseObserver.LibraryPath);

				// get input events
				foreach (ISignature2 method in allMethods)
				{
					if (method.HasAttribute("InputEvent"))
					{
						string stName = method.GetAttributeValue("InputEvent");
						string sShortName = method.Name;

						// An empty InputEvent value falls back to the method name.
						if (stName == null || stName.Length == 0)
							stName = sShortName;

						// get category for method
						string sOrgCategory = null;
						if (method.HasAttribute("Category"))
						{
							sOrgCategory = method.GetAttributeValue("Category");
						}
						LocalizedEntity<string> category = null;
						if (!String.IsNullOrEmpty(sOrgCategory))
						{
							category = Utilities.GetLocalizableCategories(ti, sOrgCategory);
						}
						// get description for method
						string textID = null;
						if (method.HasAttribute("DescriptionTextId"))
						{
							textID = method.GetAttributeValue("DescriptionTextId");
						}
						LocalizedEntity<string> description = null;
						if (!String.IsNullOrEmpty(textID))
						{
							string lang;
							Dictionary<string, string> descriptions = ti.GetAllLanguageTexts(textID, out lang);
							description = new LocalizedEntity<string>(descriptions, lang);
						}


						// Matching uses the event name, not the method's short name.
						if (allAllowedEvents == null || allAllowedEvents.Contains(stName.ToUpperInvariant()))
						{
							allEvents.Add(new AvailableInputEvent(stName, sShortName, category, description));
						}
					}
				}

				_allowedInputEvents = allEvents.ToArray();
				return _allowedInputEvents;
			}
		}

		/// <summary>
		/// lädt alle Icons (möglichst in allen Größen)
		/// </summary>
		private void ReadIcons()
		{
			int handle;
			// Icons are read only when the element's library is open as a project; otherwise the
			// generic icons are used.
			if (!Utilities.ProjectHandleIfOpened(_signElement.LibraryPath, out handle))
			{
				IconsFallback();
				return;
			}
			Icon[] readIcons;
			bool large;
			Color transparentColor;

			Icon[] smallIcons = ImageHelper.ReadSquareElementIconsFromRectangle(handle, _signElement.ObjectGuid, out large, out transparentColor);
			if (smallIcons == null)
			{
				IconsFallback();
				return;
			}

			// Brings the icon count in line with the sub type count. A single icon is repeated for
			// each sub type. With 2 icons and 4 sub types, the first two are copied and the last
			// two get the fallback icon. Icons beyond the sub type count are dropped, and with no
			// sub types only the first icon is kept.
			if (smallIcons.Length == 1)
			{
				if (SubTypes.Length == 0)
				{
					readIcons = smallIcons;
				}
				else
				{
					readIcons = new Icon[SubTypes.Length];
					for (int i = 0; i < readIcons.Length; ++i)
					{
						readIcons[i] = smallIcons[0];
					}
				}
			}
			else if (smallIcons.Length == SubTypes.Length)
			{
				readIcons = smallIcons;
			}
			else if (SubTypes.Length == 0)
			{
				readIcons = new Icon[] { smallIcons[0] };
			}
			else
			{
				readIcons = new Icon[SubTypes.Length];
				System.Array.Copy(smallIcons, readIcons, Math.Min(smallIcons.Length, readIcons.Length));
				for (int i = Math.Min(smallIcons.Length, readIcons.Length); i < readIcons.Length; ++i)
				{
					// The fallback matches the size that was read, so the stretching below treats
					// it like a read icon.
					readIcons[i] = GetFallbackIcon(large);
				}
			}

			// Only one size is read from the library. The other is derived by stretching each icon
			// to 16 or 32 pixels with the same transparent color, so both arrays always have equal
			// length.
			if (large)
			{
				_largeIcons = readIcons;
				_smallIcons = new Icon[_largeIcons.Length];
				for (int i = 0; i < _largeIcons.Length; ++i)
				{
					_smallIcons[i] = ImageHelper.StretchIcon(_largeIcons[i], 16, transparentColor);
				}
			}
			else
			{
				_smallIcons = readIcons;
				_largeIcons = new Icon[_smallIcons.Length];
				for (int i = 0; i < _largeIcons.Length; ++i)
				{
					_largeIcons[i] = ImageHelper.StretchIcon(_smallIcons[i], 32, transparentColor);
				}
			}
		}

		private static Icon GetFallbackIcon(bool large)
		{
			if (!large)
				return Common.Icons.VisualElemSmall;
			else
				return Common.Icons.VisualElemLarge;
		}

		private void IconsFallback()
		{
			// There is one fallback icon per sub type, and never fewer than one.
			if (SubTypes.Length == 0)
			{
				_smallIcons = new Icon[] { GetFallbackIcon(false) };
				_largeIcons = new Icon[] { GetFallbackIcon(true) };
			}
			else
			{
				_smallIcons = new Icon[SubTypes.Length];
				_largeIcons = new Icon[SubTypes.Length];
				for (int i = 0; i < SubTypes.Length; ++i)
				{
					_smallIcons[i] = GetFallbackIcon(false);
					_largeIcons[i] = GetFallbackIcon(true);
				}
			}

		}

		/// <summary>
		/// gibt zurück, ob die gegebene library eine Abhängigkeitsbibliothek der im zweiten Parameter genannten
		/// Bibliothek ist.
		/// </summary>
		/// <param name="stLibToTest">die zu testende Bibliothek.</param>
		/// <param name="stRootLib">die Stamm-Bibliothek, dessen Abhängigkeiten aufgelöst werden.</param>
		/// <returns>true, wenn die Bibliothek eine Abhängigkeit ist, false sonst.</returns>
		/// <exception cref="ArgumentNullException">falls einer der beiden Parameter null ist</exception>
		private bool IsDependantLibrary(string stLibToTest, string stRootLib)
		{
			if (stLibToTest == null)
				throw new ArgumentNullException("stLibToTest");

			if (stRootLib == null)
				throw new ArgumentNullException("stRootLib");

			// An empty root library path is resolved through the libraries referenced by the
			// primary project.
			if (stRootLib == string.Empty && SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				// ask the ap for the dependencies
				ILibraryLoader3 libLoader = Common.LibraryLoader3;
				if (libLoader == null)
					return false;

				string[] deps = libLoader.GetReferencedLibraries(SystemInstances.Engine.Projects.PrimaryProject.Handle, System.Guid.Empty, null, null);
				foreach (string dep in deps)
				{
					if (dep.Equals(stLibToTest, StringComparison.OrdinalIgnoreCase))
						return true;
				}
				return false;
			}
			else
			{
				IManagedLibrary libPath = Utilities.FindLibraryByDisplayName(stRootLib);
				IManagedLibrary inputLibPath = Utilities.FindLibraryByDisplayName(stLibToTest);

				if (libPath == null || inputLibPath == null)
				{
					// Both names must resolve to a library by display name.
					throw new ArgumentException("invalid library", "stLibToTest, stRootLib");
				}

				string[] deps = libPath.Dependencies;
				foreach (string dep in deps)
				{
					// Only the entries listed in Dependencies are compared. Entries that yield no
					// display name are skipped.
					string stFixName = LibraryCollector.LibraryDisplayNameFromDependency(dep);
					if (stFixName != null)
					{
						if (String.Compare(stFixName, stLibToTest, StringComparison.OrdinalIgnoreCase) == 0)
							return true;
					}
				}			
			}

			return false;
		}
	}
}
