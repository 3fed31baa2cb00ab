/*
 * Checks the array variable a user enters in a table element's array property and stores it. It
 * also later re-checks the stored array declarations against the current variable declarations.
 * PropertyChanged reads the allowed array kinds from a ValidArrayType attribute and evaluates the
 * variable into a table model. If the model fits, it writes the resulting DataVariableInformation
 * into the node's m_DataArrayType sub-member and then updates the sibling call member.
 * HasArrayDeclarationChanged and UpdateDataArray visit nodes marked TwoDimensionalArray and
 * compare or replace that stored information. The profile manager and the name-and-type lookup of
 * installed elements are fetched on first use and rebuilt on every profile change.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualElem.Table;
using PELTELOR.ElreVia.VisualElem.Table.Exceptions;
using PELTELOR.ElreVia.VisualElem.Table.TableModel;
using PELTELOR.ElreVia.VisualElem.Table.Merge;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualElem.Table.ComplexPropertyChangeListener;


namespace PELTELOR.ElreVia.VisualElem.ComplexPropertyChangeListener
{
	#region class TwoDimensionalArrayComplexPropertyChangeListener

	/// <summary>
	/// Special property change logic for the data array element.
	/// </summary>
	[TypeGuid("{C8EF9CDB-E204-4382-AAAD-687D97488A83}")]
	internal sealed class TwoDimensionalArrayComplexPropertyChangeListener : IComplexPropertyChangeListener, ITableElementDataArrayUpdater
	{
		#region private types
		/// <summary>
		/// Bit flags parsed by name from the attribute text and combined with '|', so
		/// "OneDimensional|NumericBaseType" yields 0x11. Any (0xFFFF) is the default when no
		/// attribute is found, and it switches every check in IsValidArray off.
		/// </summary>
		[Flags] private enum EValidArrayType : int
		{
			None = 0,
			OneDimensional = 0x01,
			TwoDimensional = 0x02,
			ArrayOfStruct = 0x04,
			NumericBaseType = 0x10,
			Any = 0xFFFF,
		};
		#endregion

		#region private constants
		/// <summary>
		/// Attribute looked up first on the parent and then on the grandparent of the edited node;
		/// its name also appears in the parse error message.
		/// </summary>
		private const string VALID_ARRAY_TYPE_ATTRIBUTE = "ValidArrayType";
		#endregion

		#region internal constants
		/// <summary>
		/// Sub-member holding the evaluated DataVariableInformation, addressed by appending it to a
		/// data node's complete path, so a node at "P" stores it under "P.m_DataArrayType".
		/// </summary>
		internal static readonly string ARRAY_TYPE_MEMBER = "m_DataArrayType";
		#endregion

		#region private fields
		/// <summary>
		/// VisualizationProfileManager
		/// </summary>
		private IVisualizationProfileManager _visualizationProfileManager;

		/// <summary>
		/// HashMap which caches all visu elements of the current profile.
		/// </summary>
		private Dictionary<string, PELTELOR.ElreVia.VisualElemRepository.IVisualElementIdentification> _htVisuElementsOfCurrentProfile;
		#endregion

		#region private functions


		/// <summary>
		/// Determines all visualization elements which are available in the current profile.
		/// </summary>
		private void DetermineAllVisuElementsOfCurrentProfile()
		{
			// The null check makes the profile lookup, the event subscription and the first fill
			// happen once per listener instance; after that the cache is refreshed only by
			// OnActiveVisuProfileChanged.
			if (_visualizationProfileManager == null)
			{
				_visualizationProfileManager = ComponentManager.Singleton.InstanceFactory
					.GetSystemInstance(typeof(IVisualizationProfileManager).FullName) as IVisualizationProfileManager;

				// The subscription keeps the cache in step with the active profile; without it,
				// HasArrayDeclarationChanged would keep looking up elements of whichever profile
				// was active at first use.
				_visualizationProfileManager.AfterActiveProfileChanged += new VisualizationProfileChangedEventHandler(OnActiveVisuProfileChanged);

				FillVisuElementsHashtable();
			}
		}
		/// <summary>
		/// Fills the visu elements hashtable with all the information from
		/// the current visu profile.
		/// </summary>
		private void FillVisuElementsHashtable()
		{
			IVisualElementRepository visualElementRepository = Common.VisualElementRepository;
			// When the repository or its element list is unavailable the cache is left as it was,
			// so it stays null if this happens on the very first fill.
			if (visualElementRepository != null && visualElementRepository.AllInstalledElements != null)
			{
				PELTELOR.ElreVia.VisualElemRepository.IVisualElementIdentification[] installedVisuElements = 
					visualElementRepository.AllInstalledElements;

				// The dictionary is created once and cleared on later fills, so each refresh
				// replaces the whole content and elements gone from the profile do not remain.
				if (_htVisuElementsOfCurrentProfile == null)
				{
					_htVisuElementsOfCurrentProfile = new Dictionary<string, PELTELOR.ElreVia.VisualElemRepository.IVisualElementIdentification>();
				}
				else
				{
					_htVisuElementsOfCurrentProfile.Clear();
				}

				if (installedVisuElements != null)
				{
					foreach (PELTELOR.ElreVia.VisualElemRepository.IVisualElementIdentification visuElem in installedVisuElements)
					{
						// Dictionary.Add throws ArgumentException if two installed elements have
						// the same name and type name, since both map to the same key.
						_htVisuElementsOfCurrentProfile.Add(
							GetVisuElementHashtableKey(visuElem.Name, visuElem.TypeName),
							visuElem);
					}
				}
			}
		}
		/// <summary>
		/// Gets called if the visualization profile changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnActiveVisuProfileChanged(object sender, VisualizationProfileChangedEventArgs e)
		{
			// Rebuilds the complete cache from the repository; the event arguments are not read.
			FillVisuElementsHashtable();
		}
		/// <summary>
		/// Get the key for the _htVisuElementsOfCurrentProfile hashtable
		/// </summary>
		/// <param name="stName"></param>
		/// <param name="stTypeName"></param>
		/// <returns></returns>
		private string GetVisuElementHashtableKey(string stName, string stTypeName)
		{
			// The tab keeps name and type apart, so name "A" with type "BC" gives "A\tBC" and
			// cannot collide with name "AB" and type "C".
			return string.Format("{0}\t{1}", stName, stTypeName);
		}


		/// <summary>
		/// Returns the complete path of the icomplexelement.call member
		/// </summary>
		/// <returns></returns>
		private string GetIComplexElementCallCompletePath(ITypeNode typeNode)
		{
			// Walks the children of the node's parent, which are the node's siblings, in order and
			// stops at the first one carrying OptionalComplexElementInitProvider; it returns null
			// if none has it. The node needs a parent, because the parent's children are read
			// without a check.
			bool bFilter = false;
			ITypeNode nodeParent = typeNode.Parent;
			int iCount = nodeParent.ChildCount;

			int i = 0;
			string stIComplexCallCompletePath = null;

			while (i < iCount && !bFilter)
			{
				ITypeNode child = nodeParent.GetChild(i);
				bFilter = child.Attributes.HasAttribute(
					"OptionalComplexElementInitProvider");
				if (bFilter)
				{
					stIComplexCallCompletePath = child.CompletePath;
				}
				i++;
			}
			return stIComplexCallCompletePath;
		}		
		/// <summary>
		/// Retrieve the array type restriction identified by the "ValidArrayType" attribute
		/// from the type node.
		/// </summary>
		/// <param name="typeNode"></param>
		/// <returns></returns>
		private EValidArrayType GetArrayTypeRestriction(ITypeNode typeNode)
		{
			// Starting from Any means a node with no attribute on its parent or grandparent is
			// unrestricted; if both carry the attribute, the parent's value wins.
			EValidArrayType allowedArrayTypes = EValidArrayType.Any;
			string attributeValue = null;

			if (typeNode.Parent != null)
			{
				if (typeNode.Parent.Attributes.HasAttribute(VALID_ARRAY_TYPE_ATTRIBUTE))
				{
					attributeValue = typeNode.Parent.Attributes.GetAttributeValue(VALID_ARRAY_TYPE_ATTRIBUTE);
				}
				else if (typeNode.Parent.Parent != null && typeNode.Parent.Parent.Attributes.HasAttribute(VALID_ARRAY_TYPE_ATTRIBUTE))
				{
					attributeValue = typeNode.Parent.Parent.Attributes.GetAttributeValue(VALID_ARRAY_TYPE_ATTRIBUTE);
				}
			}

			if (attributeValue != null)
			{
				// Each '|'-separated name is parsed by Enum.Parse and OR-ed in, so
				// "TwoDimensional|NumericBaseType" gives 0x02 | 0x10 = 0x12.
				string[] arrayTypes = attributeValue.Split('|');
				// Reset to None so that only the listed kinds are allowed, rather than Any plus
				// the listed ones.
				allowedArrayTypes = EValidArrayType.None;
				foreach (string arrayType in arrayTypes)
				{
					try
					{
						allowedArrayTypes |= (EValidArrayType)Enum.Parse(typeof(EValidArrayType), arrayType);
					}
					catch (ArgumentException)
					{
						string stMessage = string.Format(Strings.InvalidArrayTypeValue_Error, arrayType, VALID_ARRAY_TYPE_ATTRIBUTE);
						SystemInstances.Engine.MessageService.Error(stMessage);
						// On an unknown name an error is shown and the flags gathered so far are
						// returned. For example, "OneDimensional|Foo" gives OneDimensional alone,
						// and any names after the bad one are never read.
						return allowedArrayTypes;
					}
				}
			}
			return allowedArrayTypes;
		}
		/// <summary>
		/// Check if the variable is a valid array variable.
		/// </summary>
		/// <param name="currVarInfo"></param>
		/// <param name="validArrayTypes"></param>
		/// <returns></returns>
		private bool IsValidArray(DataVariableInformation currVarInfo, EValidArrayType validArrayTypes)
		{
			// Starts as valid: with Any no check runs, and an array kind other than the three in
			// the switch is not rejected there.
			bool isValid = true;

			if (EValidArrayType.Any != validArrayTypes)
			{
				if (isValid)
				{
					// The variable's kind must have its bit set in the restriction; a
					// one-dimensional variable checked against 0x12 gives 0x01 & 0x12 = 0 and
					// fails.
					switch (currVarInfo.ArrayType)
					{
						case EArrayType.OneDimensional:
							isValid = 0 != ((int)EValidArrayType.OneDimensional & (int)validArrayTypes);
							break;
						case EArrayType.TwoDimensional:
							isValid = 0 != ((int)EValidArrayType.TwoDimensional & (int)validArrayTypes);
							break;
						case EArrayType.ArrayOfStruct:
							isValid = 0 != ((int)EValidArrayType.ArrayOfStruct & (int)validArrayTypes);
							break;
					}
				}
				// When NumericBaseType is requested, every column type must be numeric, and the
				// loop stops at the first one that is not. A null column list leaves the result as
				// it was.
				if (isValid && 0 != ((int)EValidArrayType.NumericBaseType & (int)validArrayTypes))
				{
					TypeClass[] columnTypes = currVarInfo.ColumnTypes;
					if (columnTypes != null)
					{
						int i = 0;
						bool isNotValid = false;
						while (i < columnTypes.Length && !isNotValid)
						{
							if (IsNumericType(columnTypes[i]))
							{
								i++;
							}
							else
							{
								isNotValid = true;
							}
						}
						isValid = !isNotValid;
					}
				}
			}

			// The error lists the allowed kinds, one per line; a restriction of None produces the
			// error with an empty list.
			if (!isValid)
			{
				StringBuilder builder = new StringBuilder();
				if (0 != ((int)EValidArrayType.OneDimensional & (int)validArrayTypes))
				{
					builder.AppendFormat("\r\n- {0}", Strings.ArrayPropertyOneDimensional_Text);
				}
				if (0 != ((int)EValidArrayType.TwoDimensional & (int)validArrayTypes))
				{
					builder.AppendFormat("\r\n- {0}", Strings.ArrayPropertyTwoDimensional_Text);
				}
				if (0 != ((int)EValidArrayType.ArrayOfStruct & (int)validArrayTypes))
				{
					builder.AppendFormat("\r\n- {0}", Strings.ArrayPropertyArrayOfStruct_Text);
				}
				if (0 != ((int)EValidArrayType.NumericBaseType & (int)validArrayTypes))
				{
					builder.AppendFormat("\r\n- {0}", Strings.ArrayPropertyNumericBaseType_Text);
				}
				string arrayTypeList = builder.ToString();
				string msg = string.Format(Strings.InvalidArrayType_Error, arrayTypeList);
				SystemInstances.Engine.MessageService.Error(msg);
			}
			return isValid;
		}
		/// <summary>
		/// Checks if the type class of the given element type is regarded a numeric IEC type.
		/// </summary>
		/// <param name="typeClass"></param>
		/// <returns></returns>
		private bool IsNumericType(TypeClass typeClass)
		{
			// Integer, floating-point and date/time classes count as numeric; any class not listed
			// here makes the NumericBaseType check fail.
			bool isNumeric = TypeClass.Byte == typeClass ||
				TypeClass.Word == typeClass ||
				TypeClass.DWord == typeClass ||
				TypeClass.LWord == typeClass ||
				TypeClass.SInt == typeClass ||
				TypeClass.Int == typeClass ||
				TypeClass.DInt == typeClass ||
				TypeClass.LInt == typeClass ||
				TypeClass.USInt == typeClass ||
				TypeClass.UInt == typeClass ||
				TypeClass.UDInt == typeClass ||
				TypeClass.ULInt == typeClass ||
				TypeClass.Real == typeClass ||
				TypeClass.LReal == typeClass ||
				TypeClass.Date == typeClass ||
				TypeClass.DateAndTime == typeClass ||
				TypeClass.Time == typeClass ||
				TypeClass.TimeOfDay == typeClass;
			return isNumeric;
		}
		#endregion

		#region public functions
		/// <summary>
		/// Listeners and property list items.
		/// </summary>
		/// <param name="visualElemMemberProvider"></param>
		/// <param name="guidOwningObject"></param>
		/// <param name="propertyViewNode"></param>
		/// <param name="typeNode"></param>
		/// <param name="lTypeNodeId"></param>
		/// <param name="typeNodeTree"></param>
		/// <param name="currentValue"></param>
		/// <returns></returns>
		public bool PropertyChanged(IVisualElemMemberProvider visualElemMemberProvider, Guid guidOwningObject, IPropertyViewNode propertyViewNode,
	  ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree, ref object currentValue)
		{
			// Stays empty unless the stored member holds a string; every failure path writes this
			// back into currentValue, so the ref parameter returns the old text to the caller.
			string stOldValue = string.Empty;
			try
			{
				EValidArrayType arrayTypeRestriction = GetArrayTypeRestriction(typeNode);
				VisualizationContext context = DataArrayComplexPropertyChangeListener.CreateVisualizationContext(guidOwningObject);


				string stCompletePath = visualElemMemberProvider.GetCompletePath(propertyViewNode);
				// Reads the currently stored variable text; a missing member or a non-string value
				// leaves stOldValue empty.
				IVisualElemMember visualElemMember = visualElemMemberProvider.GetVisualElemMember(lTypeNodeId, stCompletePath, true, null);
				if (null != visualElemMember && null != visualElemMember.Value &&
					visualElemMember.Value is string)
				{
					stOldValue = (string)visualElemMember.Value;
				}

				bool bChangeType = false;
				bool bResetType = false;
				ITableModel tableModel = null;

				IVisualElemMember updateMember = null;
				// The branches compare the new value with the old text. An empty old text means a
				// first assignment and goes straight to the type change, and re-entering the same
				// text does too. An empty new string that differs from the old text clears the
				// stored array info. Any other new text is evaluated and must be confirmed by the
				// user. A null currentValue matches no branch and changes nothing.
				if (null != currentValue && string.Empty.Equals(stOldValue))
				{
					bChangeType = true;
				}
				else if (null != currentValue && currentValue is string && ((string)currentValue).Length == 0 && !currentValue.Equals(stOldValue))
				{
					bResetType = true;
				}
				else if (null != currentValue && !currentValue.Equals(stOldValue))
				{
					// Evaluated here only to reject an unknown variable before the prompt; the
					// model is evaluated again in the bChangeType block.
					tableModel = DataVariableEvaluator.Instance.Evaluate(currentValue as string, context);
					if (tableModel == null)
					{
						string stError = string.Format(Strings.InvalidArrayVariable_Message, currentValue);
						SystemInstances.Engine.MessageService.Error(stError);
						currentValue = stOldValue;
					}
					else if (SystemInstances.Engine.MessageService.Prompt(
						Strings.ChangeArrayVariable_Message1,
						PromptChoice.YesNo, PromptResult.No) == PromptResult.Yes)
					{
						// Only an explicit Yes, with No as the default, replaces an already set
						// variable; declining restores the old text.
						bChangeType = true;
					}
					else
					{
						currentValue = stOldValue;
					}
				}
				else if (null != currentValue && currentValue.Equals(stOldValue))
				{
					bChangeType = true;
				}

				if (bChangeType)
				{
					tableModel = DataVariableEvaluator.Instance.Evaluate(currentValue as string, context);
					if (tableModel != null)
					{
						// Pairs the table model with the declaration info, which
						// HasArrayDeclarationChanged later compares against a fresh evaluation.
						DataVariableInformation variableInfo = new DataVariableInformation(tableModel)
						{
							DataArrayType = DataVariableEvaluator.Instance.GetVariableDeclarationInfo(currentValue as string, context)
						};

						// IsValidArray shows its own error message, so a failed check here only
						// has to restore the old text.
						if (IsValidArray(variableInfo, arrayTypeRestriction))
						{
							/// important FIRST assign the ARRAY and than the CALL member!
							/// Each time the call member is updated in the second step, the AdditionalPropertyChange will be called.
							/// Therefore set the ARRAY first and than the CALL.

							/// Set the ARRAY member
							string stCompletePathArray = string.Format("{0}.{1}", typeNode.CompletePath, ARRAY_TYPE_MEMBER);
							updateMember = visualElemMemberProvider.GetVisualElemMember(stCompletePathArray, true, variableInfo /* do not omit!*/);
							updateMember.Value = variableInfo;

							/// Set the CALL member if the user had given an ARRAY property
							stCompletePath = GetIComplexElementCallCompletePath(typeNode);
							// The call member's path comes from the sibling found by
							// GetIComplexElementCallCompletePath, and the node's complete path is
							// passed as third argument; that path is null when no sibling carries
							// the attribute.
							visualElemMemberProvider.GetVisualElemMember(stCompletePath, true, typeNode.CompletePath);
						}
						else
						{
							currentValue = stOldValue;
						}

					}
				}
				else if (bResetType)
				{
					string stCompletePathArray = string.Format("{0}.{1}", typeNode.CompletePath, ARRAY_TYPE_MEMBER);
					// Resetting only affects a member that already exists; a null lookup result
					// leaves nothing to clear.
					updateMember = visualElemMemberProvider.GetVisualElemMember(stCompletePathArray, false, null);
					if (null != updateMember)
					{
						updateMember.Value = null;
					}
				}
			}
			catch (InvalidArrayDimensionsException)
			{
				// Every catch below shows an error specific to the exception and restores the old
				// text, so a rejected variable is never left in the property.
				string stError = Strings.InvalidArrayDimensions_Message;
				SystemInstances.Engine.MessageService.Error(stError);
				currentValue = stOldValue;
			}
			catch (ReverseArrayBoundsException ex)
			{
				string stError = string.Format(Strings.ReverseArrayBoundsException_Message, ex.GetLowerBound(), ex.GetUpperBound());
				SystemInstances.Engine.MessageService.Error(stError);
				currentValue = stOldValue;
			}
			catch (UnknownUserDefinedTypeException ex)
			{
				string stError = string.Format(Strings.UnknownUserDefinedTypeException_Message, ex.TypeName);
				SystemInstances.Engine.MessageService.Error(stError);
				currentValue = stOldValue;
			}
			catch (UnsupportedBaseTypeException ex)
			{
				string stError = string.Format(Strings.UnsupportedBaseTypeException_Message, ex.TypeName);
				SystemInstances.Engine.MessageService.Error(stError);
				currentValue = stOldValue;
			}
			catch (ArrayBoundsException ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Reason.Message);
				currentValue = stOldValue;
			}

			// Returns false on every path; the caller sees the outcome only through currentValue
			// and the members written above.
			return false;
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		/// <param name="nPositionOffset"></param>
		/// <param name="nLength"></param>
		/// <param name="stReplacement"></param>
		/// <param name="visualElemMemberProvider"></param>
		/// <param name="guidOwningObject"></param>
		/// <param name="typeNode"></param>
		/// <param name="lTypeNodeId"></param>
		/// <param name="typeNodeTree"></param>
		public void Replace(int nPositionOffset, int nLength, string stReplacement, IVisualElemMemberProvider visualElemMemberProvider, Guid guidOwningObject, ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree)
		{
			// deliberately left blank
		}

		/// <summary>
		/// Determines if the declaration of the data array has changed due to a change of the declaration of the used variable.
		/// </summary>
		/// <param name="visualElem"></param>
		/// <param name="guidOwningObject"></param>
		/// <returns></returns>
		public bool HasArrayDeclarationChanged(IVisualElem visualElem, Guid guidOwningObject)
		{
			// Becomes true at the first node whose declaration differs, and the loop below stops
			// there.
			bool hasChanged = false;

			// Cache all visuelements and their TypeGuid
			DetermineAllVisuElementsOfCurrentProfile();

			// The element is matched to its profile entry by the same name-tab-type key used to
			// fill the cache.
			string stVisuElementHashtableKey = GetVisuElementHashtableKey(visualElem.ElementName, visualElem.TypeName);
			IVisualElementIdentification visuElemIdentFromCurrentVisuProfile = null;

			if (_htVisuElementsOfCurrentProfile.TryGetValue(stVisuElementHashtableKey, out visuElemIdentFromCurrentVisuProfile))
			{
				IVisualElementIdentification5 visualElemIdent5 = visuElemIdentFromCurrentVisuProfile as IVisualElementIdentification5;
				// Only elements whose profile entry carries UpdateDataArray are checked; all other
				// elements report no change.
				if (visualElemIdent5 != null && visualElemIdent5.HasAttribute("UpdateDataArray"))
				{
					VisualizationContext context = DataArrayComplexPropertyChangeListener.CreateVisualizationContext(guidOwningObject);
					ITypeNode[] dataNodes = Utilities.FindTypeNodesByAttribute(visualElem.DescriptionTree,
						"TwoDimensionalArray");

					if (dataNodes != null)
					{
						int nLength = dataNodes.Length;
						int i = 0;
						while (i < nLength && !hasChanged)
						{
							IBasicTypeNode node = dataNodes[i] as IBasicTypeNode;
							if (node != null)
							{
								string stVariable = node.Value as string;
								// Nodes without variable text are skipped, and so are elements
								// that are not GenericVisualElem, because the stored array info is
								// read through GenericVisualElem.
								if (!string.IsNullOrEmpty(stVariable) && visualElem is GenericVisualElem)
								{
									GenericVisualElem genvisu = (GenericVisualElem)visualElem;
									string arrayPath = string.Format("{0}.{1}", ((ITypeNode)node).CompletePath, ARRAY_TYPE_MEMBER);
									IVisualElemMember arrayType = genvisu.GetVisualElemMember(arrayPath, false, null);
									// Only nodes that already hold evaluated array info are
									// compared; a variable that no longer evaluates leaves
									// hasChanged false.
									if (arrayType != null && arrayType.Value != null && arrayType.Value is DataVariableInformation)
									{
										DataVariableInformation varInfo = (DataVariableInformation)arrayType.Value;
										ITableModel currTableModel = DataVariableEvaluator.Instance.Evaluate(stVariable, context);
										if (currTableModel != null)
										{
											DataVariableInformation currVarInfo = new DataVariableInformation(currTableModel)
											{
												DataArrayType = DataVariableEvaluator.Instance.GetVariableDeclarationInfo(stVariable, context)
											};
											// The declaration texts are compared ignoring case, so
											// a change in letter case alone does not count as a
											// change.
											hasChanged = !currVarInfo.DataArrayType.Equals(varInfo.DataArrayType, StringComparison.OrdinalIgnoreCase);
										}
									}
								}
							}
							i++;
						}
					}
				}
			}

			return hasChanged;

		}

		/// <summary>
		/// Updates all variables associated with the visualization element.
		/// </summary>
		/// <param name="visualElem">The visualization element.</param>
		public void UpdateDataArray(IVisualElem visualElem, Guid guidOwningObject)
		{
			// Unlike HasArrayDeclarationChanged, this checks no profile attribute and visits every
			// matching node instead of stopping early.
			VisualizationContext context = DataArrayComplexPropertyChangeListener.CreateVisualizationContext(guidOwningObject);

			ITypeNode[] dataNodes = Utilities.FindTypeNodesByAttribute(visualElem.DescriptionTree,
				"TwoDimensionalArray");

			if (dataNodes != null)
			{
				foreach (ITypeNode node0 in dataNodes)
				{
					IBasicTypeNode node = node0 as IBasicTypeNode;
					if (node != null)
					{
						string stVariable = node.Value as string;
						if (!string.IsNullOrEmpty(stVariable) && visualElem is GenericVisualElem)
						{
							GenericVisualElem genvisu = (GenericVisualElem)visualElem;
							string arrayPath = string.Format("{0}.{1}", ((ITypeNode)node).CompletePath, ARRAY_TYPE_MEMBER);
							IVisualElemMember arrayType = genvisu.GetVisualElemMember(arrayPath, false, null);
							// Only nodes that already hold DataVariableInformation are refreshed;
							// nodes that never had a valid array set are left without one.
							if (arrayType != null && arrayType.Value != null && arrayType.Value is PELTELOR.ElreVia.VisualElem.Table.Merge.DataVariableInformation)
							{
								ITableModel currTableModel = DataVariableEvaluator.Instance.Evaluate(stVariable, context);
								if (currTableModel != null)
								{
									DataVariableInformation currVarInfo = new DataVariableInformation(currTableModel) { DataArrayType = DataVariableEvaluator.Instance.GetVariableDeclarationInfo(stVariable, context) };
									// Replaces the stored info directly, without the
									// ValidArrayType check or the call-member update that
									// PropertyChanged performs.
									arrayType.Value = currVarInfo;
								}

							}
						}
					}
				}
			}
		}
		#endregion
	}
	#endregion
}
