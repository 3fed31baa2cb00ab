using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ObjectCommands;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	///  Action to be executed on a mouse or keyboard event to open a dialog.
	/// </summary>
	/// <remarks>
	/// <para> This type is an action to be executed
	/// on a mouse or keyboard event to open a dialog.
	/// By means of checks in the generated code, which require the
	/// visualization runtime library only if actually required by the
	/// visualization, no automatic visualization library insertion is
	/// required any more. Note that, for offering this feature, the visualization
	/// runtime library VisuElems version 3.1.2.0 is required.</para>
	/// <para>
	/// The storage version attribute 3.3.0.0 indicates that the Dialog attribute
	/// was replaced by Dialog33 to cure a problem with converting old visualization
	/// objects when upgrading from ElreVia V3.2 to ElreVia V3.3.
	/// </para>
	/// <para>
	/// Attribute Parameters and ResultValues need to be defined as having
	/// storage version 3.3.2.0 because they refer to variables.
	/// </para>
	/// </remarks>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{C01CD804-0A56-4714-BA1B-1040CFC48B6B}")]
	public class InputOpenDialogAction : GenericObject2, IInputAction, IInputActionReferencesVisualizations, IInputActionHasDeclaration, IInputActionHasDeclaration2, IFindReplace, IInputActionHasCodeOncePerVisualization, IIntegratedVisuInputAction2
	{
		/// <summary>
		/// Constant for the name of the visualization struct variable
		/// </summary>
		private const string DIALOGMANAGER = "dialogManager";
		/// <summary>
		/// Constant for the name of the visualization struct variable
		/// </summary>
		private const string DIALOG = "dialog";
		/// <summary>
		/// Constant for the name of the visualization struct variable
		/// </summary>
		private const string DIALOG_INST = "pDialog";
		/// <summary>
		/// Constant for the name of the variable for return value of the edit function
		/// </summary>
		private const string EDIT_RESULT = "nEditResult";

		// Dialog attribute of versions before V3.3
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Dialog")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private string _stDialogOld;

		// Dialog attribute of versions as of V3.3
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("Dialog33")]
		private string _stDialog = null;

		/// <summary>
		/// Hashtable of dialog parameters. Key is the name of the dialog param.
		/// Value is string of literal value or referenced element.
		/// </summary>
		[DefaultSerialization("Parameters")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		[StorageVersion("3.3.2.0")]
		private Hashtable _htParameters = new Hashtable();

		/// <summary>
		/// Hashtable of dialog result values. Key is the index of the result bit. Value can be null.
		/// </summary>
		[DefaultSerialization("Selected")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		[StorageVersion("3.3.2.0")]
		private Hashtable _htResultValues = new Hashtable();

		/// <summary>
		/// Creates a new instance of the class InputOpenDialogAction
		/// </summary>
		public InputOpenDialogAction()
		{
		}
		/// <summary>
		/// Creates and returns a string representation of this action.
		/// </summary>
		/// <returns>
		/// The string representation of the action.
		/// </returns>
		public override string ToString()
		{
			return string.Format("Open Dialog : {0}", _stDialog);
		}
		/// <summary>
		/// Called after an object is deserialized.
		/// </summary>
		/// <seealso cref="M:PELTELOR.ElreVia.Core.Objects.IGenericObject.AfterDeserialize">AfterDeserialize</seealso>
		/// <seealso cref="M:PELTELOR.ElreVia.Core.Objects.IGenericObject.AfterDeserialize(PELTELOR.ElreVia.Core.Objects.SerializationData)">AfterDeserialize Overload List</seealso>
		public override void AfterDeserialize()
		{
			// The base call fills the serialized fields first. The conversion below needs both
			// dialog attributes loaded.
			base.AfterDeserialize();
			// if new deserialization failed (all reference strings are empty), load old data
			InputUtilities.ConvertOldReferencesDuringLoad(_stDialogOld, ref _stDialog);
		}
		#region IInputAction Members
		/// <summary>
		/// Generates the ST code.
		/// </summary>
		/// <param name="data">
		/// Input code generation data.
		/// </param>
		/// <returns>
		/// The code.
		/// </returns>
		public string GenerateSTCode(IInputCodeGenerationData data)
		{
			string stDialog = this.CompilerVersionDependentDialog;

			// With no dialog configured, no call is generated at all. Only a compile-time warning
			// is emitted.
			if (!string.IsNullOrEmpty(stDialog))
			{
				ILibraryIdentifiers libIds = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
				Debug.Assert(libIds != null);

				string stDialogManager = DIALOGMANAGER;
				string stDialog_ = DIALOG;
				string stClientDataVar = "pClientData";
				if (data is IInputCodeGenerationData2)
				{
					IInputCodeGenerationData2 data2 = (IInputCodeGenerationData2)data;
					// Two entries means manager and dialog only. A third entry is the POINTER TO
					// <dialog>__vis that GetVariablesToDeclareRecent adds when constant-input
					// parameters exist.
					Debug.Assert(data2.DeclaredVariables.Length == 2 || data2.DeclaredVariables.Length == 3);
					stClientDataVar = data2.SpecialVariables.ClientDataVariable;
					// Index 0 is the dialog manager and index 1 is the dialog, matching the order
					// in which GetVariablesToDeclare lists them. Reordering those declarations
					// would swap the generated variable names.
					stDialogManager = data2.DeclaredVariables[0].VariableNames[0];
					stDialog_ = data2.DeclaredVariables[1].VariableNames[0];
				}
				StringBuilder stb = new StringBuilder(400);

				// generate code for checking library version
				bool bGenerateSingletonCode = (data is IInputCodeGenerationData3) ? ((IInputCodeGenerationData3)data).GenerateSingletonCode : true;
				// When the caller asks for no singleton code, the library check is left out here.
				// GenerateSTCodeOncePerVisu emits the same check, inverted, once per
				// visualization.
				if (bGenerateSingletonCode)
				{
					stb.AppendLine(string.Format("{{IF defined(variable:{0})}}", libIds.VersionIdentifiers.VisuElemBase_3_1_2_0));
				}
				stb.AppendLine(this.GenerateSTRecentLibrarySetInputCode(stClientDataVar, stDialogManager, stDialog_, data as IInputCodeGenerationData6));
				if (bGenerateSingletonCode)
				{
					stb.AppendLine("{ELSE}");
					string stError = string.Format(Strings.OldLibraryVersionWithVersion_Pattern, "VisuElems.library", "3.1.2.0");
					stb.AppendLine(string.Format("{{error '{0}' show_compile}}", stError));
					stb.AppendLine("{END_IF}");
				}

				return stb.ToString();
			}
			else
			{
				string stConfigurationErrorText = Strings.NoDialogConfigured;
				return string.Format("{{warning '{0}' show_compile}}", stConfigurationErrorText);
			}
		}
		#endregion IInputAction Members

		#region IInputAction2 Members

		/// <summary>
		/// This method loads the settings from the InputOpenDialogAction to the user interface 
		/// contained in the parameter control.
		/// </summary>
		/// <param name="control">The user interface in which the settings of the 
		/// <see cref="T:PELTELOR.ElreVia.VisualElem.InputOpenDialogAction">InputOpenDialogAction</see> will be loaded.</param>
		/// <param name="elem">The visual element, null if InputAction is not part of visual element</param>
		/// <exception cref="T:System.ArgumentNullException">
		///  If one of the following argument missing: control or elem.
		/// </exception>
		public void Load(Control control, IVisualElem elem)
		{
			if (elem == null)
			{
				throw new System.ArgumentNullException("elem", "Argument must not be null for a call to Load(Control, IVisualElem)");
			}
			// ...else delegate to alternative overload
			this.Load(control, SystemInstances.Engine.Projects.PrimaryProject.Handle, elem.OwningObjectGuid, elem);
		}

		/// <summary>
		/// This method writes the settings from the user interface, given with the parameter control, 
		/// to the <see cref="T:PELTELOR.ElreVia.VisualElem.InputOpenDialogAction">InputOpenDialogAction</see>.
		/// </summary>
		/// <param name="control">The user interface containing the settings which will be written to 
		/// the <see cref="T:PELTELOR.ElreVia.VisualElem.InputOpenDialogAction">InputOpenDialogAction</see>.</param>
		/// <exception cref="T:System.ArgumentNullException">
		/// If argument <paramref name="control" /> is missing.
		/// </exception>
		/// <exception cref="T:System.ArgumentException">
		/// If the type of the argument <paramref name="control" /> is not equal <see cref="T:PELTELOR.ElreVia.VisualElem.InputOpenDialogControl">InputOpenDialogControl</see>.
		/// </exception>
		public void Save(Control control)
		{
			if (control == null)
				throw new ArgumentNullException("control");
			if (!(control is InputOpenDialogControl))
				throw new ArgumentException("control");

			InputOpenDialogControl inputOpenDialogControl = (InputOpenDialogControl)control;
			// write dialog reference
			_stDialog = inputOpenDialogControl.Dialog;
			// Clearing the old attribute makes an edited action use Dialog33 from now on, for
			// every compiler version of V3.3 or later.
			_stDialogOld = null;
			// write parameters
			_htParameters = inputOpenDialogControl.Parameters;
			// write result mask
			_htResultValues = inputOpenDialogControl.ResultValues;
		}

		#endregion IInputAction2 Members

		#region IFindReplace Members

		/// <summary>
		/// Gets the searchable text blocks.
		/// </summary>
		/// <returns>The searchable text blocks.</returns>
		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			// Only dialog reference may be an element name and only it can be searched
			SearchableTextBlock[] astb = new SearchableTextBlock[1];
			astb[0] = new SearchableTextBlock();
			astb[0].Text = _stDialog;
			// For simple text blocks we can use default identification method
			astb[0].PositionIds = new long[] { -1, 0 };
			astb[0].PositionOffsets = new int[] { 0, 0 };

			return astb;
		}


		/// <summary>
		/// Replaces the substring of a searchable text block identified by nPosition and nLength by stReplacement.
		/// </summary>
		/// <param name="nPosition">The position.</param>
		/// <param name="nLength">The length.</param>
		/// <param name="stReplacement">The replacement.</param>
		/// <seealso cref="M:PELTELOR.ElreVia.Core.Objects.IFindReplace.Replace(System.Int64,System.Int32,System.String)">Replace</seealso>
		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			// position is character index
			long nUndefinedPart;
			short nCharacterIndex;
			// Only the character index is used. Because it is a short, positions past 32767
			// characters cannot be addressed.
			PositionHelper.SplitPosition(nPosition, out nUndefinedPart, out nCharacterIndex);

			string st = _stDialog;	// collect text in own string and assign it in the end ->only 1x dirtr -flag
			// String.Remove throws ArgumentOutOfRangeException when index plus length runs past
			// the current text, for example if the dialog name changed after the search.
			st = st.Remove(nCharacterIndex, nLength);
			st = st.Insert(nCharacterIndex, stReplacement);
			_stDialog = st;
		}

		#endregion IFindReplace Members

		// compiler version dependent code generation for setting input
		private string GenerateSTRecentLibrarySetInputCode(string stClientDataVar, string stDialogManager, string stDialog, IInputCodeGenerationData6 data)
		{
			if (CompilerVersions.GE_34)
			{
				return this.GenerateSTRecentLibrarySetInputCodeRecent(stClientDataVar, stDialogManager, stDialog, data);
			}
			else
			{
				return this.GenerateSTRecentLibrarySetInputCodeOld(stClientDataVar, stDialogManager, stDialog, data);
			}
		}

		// code generation for setting input for compiler versions before V3.4
		private string GenerateSTRecentLibrarySetInputCodeOld(string stClientDataVar, string stDialogManager, string stDialog, IInputCodeGenerationData6 data)
		{
			StringBuilder stb = new StringBuilder(200);
			string stDialogToOpen = this.CompilerVersionDependentDialog;

			if (stDialogToOpen != null)
			{
				ILibraryIdentifiers libIds = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
				Debug.Assert(libIds != null);

				stb.AppendLine(string.Format("{0} := {1}.GetDialogManager();", stDialogManager, libIds.VisuManagerItf));
				// The dialog name is embedded as an ST string literal between single quotes.
				stb.AppendLine(string.Format("{0} := {1}.GetDialog('{2}');", stDialog, stDialogManager, stDialogToOpen));
				stb.AppendLine(string.Format("IF {0} <> 0 THEN", stDialog));
				// In this path the FB declarations have three entries only when some parameter
				// value is a non-empty string. Otherwise GetVariablesToDeclareOld returns its
				// two-entry list and the plain OpenDialog branch runs.
				if (_htParameters != null && 0 < _htParameters.Count && data != null && data.DeclaredFbVariables.Length == 3)
				{
					int nTableCount = 0; // number of index in dialog out info table
					int nParameterCount = 0; // number of processed parameters

					//variable names
					string stDialogInterface = data.DeclaredFbVariables[0].VariableNames[0];
					string stOutInfoTable = data.DeclaredFbVariables[1].VariableNames[0];
					string stOutInfoList = data.DeclaredFbVariables[2].VariableNames[0];

					Hashtable tblParameters = new Hashtable();
					IVisualInterfaceVariable[] parameters = Utilities.DetermineDialogParametersObsolete(_stDialog);
					Debug.Assert(parameters != null);
					foreach (IVisualInterfaceVariable parameter in parameters)
					{
						// Hashtable.Add throws ArgumentException if the dialog reports two
						// parameters with the same name.
						tblParameters.Add(parameter.Name, parameter);
					}

					stb.AppendLine(string.Format("\t{0} := {1}.GetClientInterface({2}, {3});", stDialogInterface, stDialogManager, stDialog, stClientDataVar));
					stb.AppendLine(string.Format("\tIF {0} <> 0 THEN", stDialogInterface));

					// set input variables
					object value;
					string parameterReferenceOrLiteral;
					IVisualInterfaceVariable variableDescription;
					foreach (object key in _htParameters.Keys)
					{
						value = _htParameters[key];

						if (value is string)
						{
							parameterReferenceOrLiteral = (string)value;
							if (!string.IsNullOrEmpty(parameterReferenceOrLiteral))
							{
								string stKey = key.ToString().ToUpper();
								// tblParameters is a plain Hashtable with case-sensitive keys. A
								// configured key therefore only matches when the dialog reports
								// the parameter name in upper case.
								variableDescription = (IVisualInterfaceVariable)tblParameters[stKey];
								if (variableDescription != null)
								{
									// variable types In and InOut
									if (Operator.VarInput == variableDescription.VariableType ||
										Operator.VarInOut == variableDescription.VariableType)
									{
										stb.AppendLine(string.Format("\t\t{0}^.{1} := {2};", stDialogInterface, variableDescription.Name, parameterReferenceOrLiteral));
										nParameterCount += 1;
									}
								}
							}
						}
					}
					// set out variables
					foreach (object key in _htParameters.Keys)
					{
						value = _htParameters[key];

						if (value is string)
						{
							parameterReferenceOrLiteral = (string)value;
							if (!string.IsNullOrEmpty(parameterReferenceOrLiteral))
							{
								string stKey = key.ToString().ToUpper();
								variableDescription = (IVisualInterfaceVariable)tblParameters[stKey];
								if (variableDescription != null)
								{
									// variable types InOut and Out
									if (Operator.VarInOut == variableDescription.VariableType ||
										Operator.VarOutput == variableDescription.VariableType)
									{
										// The offset is taken relative to the start of the
										// interface struct, so the runtime can find the field in
										// any dialog instance.
										stb.AppendLine(string.Format("\t\t{0}[{1}].pDialogValueOffset := ADR({2}^.{3}) - ADR({2}^);", stOutInfoTable, nTableCount, stDialogInterface, variableDescription.Name));
										stb.AppendLine(string.Format("\t\t{0}[{1}].nSizeDialogValue := SIZEOF({2}^.{3});", stOutInfoTable, nTableCount, stDialogInterface, variableDescription.Name));
										stb.AppendLine(string.Format("\t\t{0}[{1}].pIECValue := ADR({2});", stOutInfoTable, nTableCount, parameterReferenceOrLiteral));
										stb.AppendLine(string.Format("\t\t{0}[{1}].nSizeIECValue := SIZEOF({2});", stOutInfoTable, nTableCount, parameterReferenceOrLiteral));
										nTableCount += 1;
									}
								}
							}
						}
					}
					// create outInfo variable
					// outInfoTable is a variable set by nTableCount
					// relating to the VAR_IN_OUT and VAR_OUT values
					stb.AppendLine(string.Format("\t{0}.arrInfo := ADR({1});", stOutInfoList, stOutInfoTable));
					// nCount equals the number of rows filled above, which matches the declared
					// array size.
					stb.AppendLine(string.Format("\t{0}.nCount := {1};", stOutInfoList, nTableCount));
					// set write mask
					long flags = 0;
					// Builds the write mask by setting bit n for each result key n, so keys 0 and
					// 3 give 1 | 8 = 9. Keys must be boxed ints, because the foreach cast throws
					// InvalidCastException for any other key type. A key of 0 or below leaves
					// theBit at 1. A key of 64 or more shifts the bit out of the long, which adds
					// nothing.
					foreach (int resultBit in _htResultValues.Keys)
					{
						int shift = resultBit;
						long theBit = 1;
						while (shift > 0)
						{
							theBit <<= 1;
							shift--;
						}
						flags |= theBit;
					}
					stb.AppendLine(string.Format("\t{0}.dwWriteOutputFlags := {1};", stOutInfoList, flags));

					// open dialog
					stb.AppendLine(string.Format("\t{0}.OpenDialog2({1}, {2}, TRUE, 0, ADR({3}));", stDialogManager, stDialog, stClientDataVar, stOutInfoList));
					stb.AppendLine("\tEND_IF");
					stb.AppendLine("END_IF");
				}
				else
				{
					// open dialog
					stb.AppendLine(string.Format("{0}.OpenDialog({1}, {2}, TRUE, 0);\r\nEND_IF", stDialogManager, stDialog, stClientDataVar));
				}
			}

			return stb.ToString();
		}

		/// <summary>
		/// Enumerate Parameters in most efficient way
		/// </summary>
		private IEnumerable<object> ParameterEnumeration()
		{
			// From V3.5.1 keys are emitted in sorted order, so the generated code is the same on
			// every build. Older versions keep Hashtable order.
			if (CompilerVersions.GE_V35_1)
			{
				List<object> sortedKeys = new List<object>();
				foreach (object key in _htParameters.Keys)
				{
					sortedKeys.Add(key);
				}
				// sort keys (it's just easier when debugging, cares not to much about performance)
				sortedKeys.Sort((l, r) => String.Compare(l as String, r as String));

				foreach (object key in sortedKeys)
				{
					yield return key;
				}
			}
			else
			{
				foreach (object key in _htParameters.Keys)
				{
					yield return key;
				}
			}
		}

		private IVariableToDeclare[] GetVariablesToDeclare(IVisualElem elem, int projectHandle, Guid objectGuid, bool bFbVariables)
        {
			if (CompilerVersions.GE_34)
			{
				return this.GetVariablesToDeclareRecent(elem, projectHandle, objectGuid, bFbVariables);
			}
			else
			{
				return this.GetVariablesToDeclareOld(elem, bFbVariables);
			}
		}

		// Variable declaration for compiler versions before V3.4
		private IVariableToDeclare[] GetVariablesToDeclareOld(IVisualElem elem, bool bFbVariables)
		{
			ILibraryIdentifiers iLibraryIdentifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
			Debug.Assert(iLibraryIdentifiers != null);

			// count dialog parameters of type var_output and var_in_out
			int outParameterCount = 0;
			// Counts Out and InOut parameters to size the output info array. For example, three
			// outputs give ARRAY[0..2].
			bool bHasParameters = false;
			Hashtable tblParameters = new Hashtable();
			IVisualInterfaceVariable[] parameters = Utilities.DetermineDialogParametersObsolete(_stDialog);
			Debug.Assert(parameters != null);
			foreach (IVisualInterfaceVariable parameter in parameters)
			{
				tblParameters.Add(parameter.Name, parameter);
			}
			object value;
			string parameterReferenceOrLiteral;
			IVisualInterfaceVariable variableDescription;
			foreach (object key in _htParameters.Keys)
			{
				value = _htParameters[key];

				if (value is string)
				{
					parameterReferenceOrLiteral = (string)value;
					if (!string.IsNullOrEmpty(parameterReferenceOrLiteral))
					{
						string stKey = key.ToString().ToUpper();
						variableDescription = (IVisualInterfaceVariable)tblParameters[stKey];
						if (variableDescription != null)
						{
							// variable types InOut and Out
							if (Operator.VarInOut == variableDescription.VariableType ||
								Operator.VarOutput == variableDescription.VariableType)
							{
								outParameterCount += 1;
							}
						}
						// Unlike the V3.4 variant, any non-empty string value counts here, even
						// when its key matches no parameter of the dialog.
						bHasParameters = true;
					}
				}
			}

			if (bFbVariables)
			{
				if (bHasParameters)
				{
					return new IVariableToDeclare[] {
					    new InputVariableToDeclare(string.Format("POINTER TO {0}_VISU_STRUCT", _stDialog)),
					    new InputVariableToDeclare(string.Format("ARRAY[0..{0}] OF VisuElems.VisuStructDialogOutputInfo", outParameterCount - 1)),
					    new InputVariableToDeclare("VisuElems.VisuStructDialogOutputInfoList")};
				}
			}
			return new IVariableToDeclare[] {
				new InputVariableToDeclare(iLibraryIdentifiers.IDialogManager),
				new InputVariableToDeclare(iLibraryIdentifiers.IVisualisationDialog)};
		}

		// compiler version dependent code generation for setting input as of V3.4
		private string GenerateSTRecentLibrarySetInputCodeRecent(string stClientDataVar, string stDialogManager, string stDialog, IInputCodeGenerationData6 data)
		{
			StringBuilder sb = new StringBuilder(200);
			string stDialogToOpen = this.CompilerVersionDependentDialog;

			if (stDialogToOpen != null)
			{
				ILibraryIdentifiers libIds = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
				Debug.Assert(libIds != null);
				if (CompilerVersions.GE_34 && data != null)
				{
					// If the dialog's instance is not declared on the PLC, compilation gets a
					// warning instead of failing on the GetDialog call that follows.
					sb.AppendLine(string.Format("{{IF NOT defined (variable:{0})}}\r\n{{warning '{1}' show_compile}}\r\n{{END_IF}}",
						VisuInstanceNameBuilder.BuildInstanceName(data, stDialogToOpen),
						string.Format(Strings.DialogNotInstantiatedOnPlcPattern, stDialogToOpen)));
				}
				sb.AppendLine(string.Format("{0} := {1}.GetDialogManager();", stDialogManager, libIds.VisuManagerItf));
				sb.AppendLine(string.Format("{0} := {1}.GetDialog('{2}');", stDialog, stDialogManager, stDialogToOpen));
				sb.AppendLine(string.Format("IF {0} <> 0 THEN", stDialog));
				Hashtable tblParameters = new Hashtable();
				bool bFound;
				IVisualInterfaceVariable[] parameters;
				if (data != null)
					parameters = Utilities.DetermineDialogParameters(_stDialog, data.ProjectHandle, data.OwningObject, out bFound);
				else
					parameters = Utilities.DetermineDialogParameters(_stDialog, -1, Guid.Empty, out bFound);
				Debug.Assert(parameters != null);
				if (CompilerVersions.GE_V35_4)
				{
					// From V3.5.4, a dialog that cannot be resolved produces a compile warning.
					// The code is still generated, using the empty parameter list.
					if (!bFound)
					{
						string stError = string.Format(Strings.DialogToOpenNotFound_Error, _stDialog);
						sb.AppendLine(string.Format("{{warning '{0}' show_compile}}", stError));
					}
				}
				foreach (IVisualInterfaceVariable parameter in parameters)
				{
					tblParameters.Add(parameter.Name, parameter);
				}
				// First thing: Update all constant input variables regardless whether there are any results LW-243813
				if (data != null && data.DeclaredVariables.Length == 3)
				{
					// Index 2 exists only when GetVariablesToDeclareRecent declared the __vis
					// pointer, which it does exactly when a VarInput_Const parameter is
					// configured.
					string stDialogInterface = data.DeclaredVariables[2].VariableNames[0];
					// set input variables
					foreach (object key in this.ParameterEnumeration())
					{
						object value = _htParameters[key];

						if (value is string)
						{
							string parameterReferenceOrLiteral = (string)value;
							if (!string.IsNullOrEmpty(parameterReferenceOrLiteral))
							{
								string stKey = key.ToString().ToUpper();
								IVisualInterfaceVariable variableDescription = (IVisualInterfaceVariable)tblParameters[stKey];
								if (variableDescription != null)
								{
									// variable types Var const Input
									if (Operator.VarInput_Const == variableDescription.VariableType)
									{
										// see also WriteVisuFB
										sb.AppendLine(string.Format("{{implicit on}}\rIF __QUERYPOINTER({0}, {3}) THEN\r\t\t{3}^.{1} REF= {2};\r\t\t{3}^.GenInp.{1} REF= {2};\rEND_IF\r{{implicit off}}", stDialog, variableDescription.Name, parameterReferenceOrLiteral, stDialogInterface));
									}
								}
							}
						}
					}
				}
				// Three FB variables are declared only when non-constant parameters exist.
				// Otherwise the simple OpenDialog call without output info is generated.
				if (_htParameters != null && 0 < _htParameters.Count && data != null && data.DeclaredFbVariables.Length == 3)
				{
					// ElreVia 3.5.1.0: LW-233809/LW-255479: this code is supposed to be once per visu but is not iff it would opened more than one dialog.
					// The solution to implicitly use the client variable is not possible because there may be more than one dialog opened. 
					// Therefore, for every dialog we call GetClientInterface(dialogIECReferenceToOpen, clientData) to ensure the client data is present in this dialog.
					int nTableCount = 0; // number of index in dialog out info table
					int nParameterCount = 0; // number of processed parameters

					//variable names
					string stDialogInterface = data.DeclaredFbVariables[0].VariableNames[0];
					string stOutInfoTable = data.DeclaredFbVariables[1].VariableNames[0];
					string stOutInfoList = data.DeclaredFbVariables[2].VariableNames[0];

					sb.AppendLine(string.Format("\t{0} := {1}.GetClientInterface({2}, {3});", stDialogInterface, stDialogManager, stDialog, stClientDataVar));
					sb.AppendLine(string.Format("\tIF {0} <> 0 THEN", stDialogInterface));

					// set input variables
					foreach (object key in this.ParameterEnumeration())
					{
						object value = _htParameters[key];

						if (value is string)
						{
							string parameterReferenceOrLiteral = (string)value;
							if (!string.IsNullOrEmpty(parameterReferenceOrLiteral))
							{
								string stKey = key.ToString().ToUpper();
								IVisualInterfaceVariable variableDescription = (IVisualInterfaceVariable)tblParameters[stKey];
								if (variableDescription != null)
								{
									// variable types In and InOut
									if (Operator.VarInput == variableDescription.VariableType ||
										Operator.VarInOut == variableDescription.VariableType)
									{
										sb.AppendLine(string.Format("\t\t{0}^.{1} := {2};", stDialogInterface, variableDescription.Name, parameterReferenceOrLiteral));
										nParameterCount += 1;
									}
								}
							}
						}
					}
					// set out variables
					foreach (object key in this.ParameterEnumeration())
					{
						object value = _htParameters[key];

						if (value is string)
						{
							string parameterReferenceOrLiteral = (string)value;
							if (!string.IsNullOrEmpty(parameterReferenceOrLiteral))
							{
								string stKey = key.ToString().ToUpper();
								IVisualInterfaceVariable variableDescription = (IVisualInterfaceVariable)tblParameters[stKey];
								if (variableDescription != null)
								{
									// variable types InOut and Out
									if (Operator.VarInOut == variableDescription.VariableType ||
										Operator.VarOutput == variableDescription.VariableType)
									{
										sb.AppendLine(string.Format("\t\t{0}[{1}].pDialogValueOffset := ADR({2}^.{3}) - ADR({2}^);", stOutInfoTable, nTableCount, stDialogInterface, variableDescription.Name));
										sb.AppendLine(string.Format("\t\t{0}[{1}].nSizeDialogValue := SIZEOF({2}^.{3});", stOutInfoTable, nTableCount, stDialogInterface, variableDescription.Name));
										sb.AppendLine(string.Format("\t\t{0}[{1}].pIECValue := ADR({2});", stOutInfoTable, nTableCount, parameterReferenceOrLiteral));
										sb.AppendLine(string.Format("\t\t{0}[{1}].nSizeIECValue := SIZEOF({2});", stOutInfoTable, nTableCount, parameterReferenceOrLiteral));
										nTableCount += 1;
									}
								}
							}
						}
					}
					// create outInfo variable
					// outInfoTable is an array set by nTableCount
					// relating to the VAR_IN_OUT and VAR_OUT values
					sb.AppendLine(string.Format("\t{0}.arrInfo := ADR({1});", stOutInfoList, stOutInfoTable));
					sb.AppendLine(string.Format("\t{0}.nCount := {1};", stOutInfoList, nTableCount));
					// set write mask
					long flags = 0;
					// The write mask is built the same way as in the pre-V3.4 path: keys 1 and 2
					// give 2 | 4 = 6. Keys must be ints, and keys of 64 or more contribute
					// nothing.
					foreach (int resultBit in _htResultValues.Keys)
					{
						int shift = resultBit;
						long theBit = 1;
						while (shift > 0)
						{
							theBit <<= 1;
							shift--;
						}
						flags |= theBit;
					}
					sb.AppendLine(string.Format("\t{0}.dwWriteOutputFlags := {1};", stOutInfoList, flags));

					// open dialog
					sb.AppendLine(string.Format("\t{0}.OpenDialog2({1}, {2}, TRUE, 0, ADR({3}));", stDialogManager, stDialog, stClientDataVar, stOutInfoList));
					sb.AppendLine("\tEND_IF");
					sb.AppendLine("END_IF");
				}
				else
				{
					// open dialog
					sb.AppendLine(string.Format("{0}.OpenDialog({1}, {2}, TRUE, 0);\r\nEND_IF", stDialogManager, stDialog, stClientDataVar));
				}
			}

			return sb.ToString();
		}
		// Variable declaration for compiler versions as of V3.4
		private IVariableToDeclare[] GetVariablesToDeclareRecent(IVisualElem elem, int projectHandle, Guid objectGuid, bool bFbVariables)
		{
			ILibraryIdentifiers iLibraryIdentifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
			Debug.Assert(iLibraryIdentifiers != null);

			// count dialog parameters of type var_output and var_in_out
			int outParameterCount = 0;
			bool bHasParameters = false;
			bool bHasHasOnceOnlyParameters = false;
			Hashtable tblParameters = new Hashtable();
			IVisualInterfaceVariable[] parameters = Utilities.DetermineDialogParameters(_stDialog, projectHandle, objectGuid);
			Debug.Assert(parameters != null);
			foreach (IVisualInterfaceVariable parameter in parameters)
			{
				tblParameters.Add(parameter.Name, parameter);
			}
			foreach (object key in this.ParameterEnumeration())
			{
				object value = _htParameters[key];

				if (value is string)
				{
					string parameterReferenceOrLiteral = (string)value;
					if (!string.IsNullOrEmpty(parameterReferenceOrLiteral))
					{
						string stKey = key.ToString().ToUpper();
						IVisualInterfaceVariable variableDescription = (IVisualInterfaceVariable)tblParameters[stKey];
						if (variableDescription != null)
						{
							// variable types InOut and Out
							if (Operator.VarOutput == variableDescription.VariableType ||
								Operator.VarInOut == variableDescription.VariableType)
							{
								outParameterCount += 1;
							}
							// Constant inputs are passed by reference once through the __vis
							// pointer. They do not need the FB output structures, so they only set
							// the once-only flag.
							if (Operator.VarInput_Const != variableDescription.VariableType)
							{
								bHasParameters = true;
							}
							else
							{
								bHasHasOnceOnlyParameters = true;
							}
						}
					}
				}
			}

			// we need the __vis variable for sure when we have
			// once-only parameters. see GenerateSTRecentLibrarySetInputCodeRecent
			if (bFbVariables)
			{
				if (bHasParameters)
				{
					// The array bound is outParameterCount - 1. Two Out/InOut parameters give
					// ARRAY[0..1], which holds the two rows filled by the generated code. Both
					// count with the same filter: a non-empty string value, a known parameter, and
					// type Out or InOut.
					return new IVariableToDeclare[] {
									new InputVariableToDeclare(string.Format("POINTER TO {0}_VISU_STRUCT", _stDialog)),
									new InputVariableToDeclare(string.Format("ARRAY[0..{0}] OF VisuElems.VisuStructDialogOutputInfo", outParameterCount - 1)),
									new InputVariableToDeclare("VisuElems.VisuStructDialogOutputInfoList") };
				}
				else
				{
					// If no parameters configured ==> return none, no variables for FB case necessary
					return new IVariableToDeclare[] { };
				}
			}
			// The third declaration feeds DeclaredVariables[2] in
			// GenerateSTRecentLibrarySetInputCodeRecent, where the REF= assignments for constant
			// inputs are written.
			if (bHasHasOnceOnlyParameters)
			{
				return new IVariableToDeclare[] {
							new InputVariableToDeclare(iLibraryIdentifiers.IDialogManager),
							new InputVariableToDeclare(iLibraryIdentifiers.IVisualisationDialog),
							new InputVariableToDeclare(String.Format("POINTER TO {0}__vis", _stDialog))};
			}
			else
			{
				return new IVariableToDeclare[] {
							new InputVariableToDeclare(iLibraryIdentifiers.IDialogManager),
							new InputVariableToDeclare(iLibraryIdentifiers.IVisualisationDialog)};
			}
		}

		private string CompilerVersionDependentDialog
		{
			get
			{
				// Compilers before V3.3 read only the old Dialog attribute. The old value is also
				// used when Dialog33 was never written but Dialog was.
				if ((Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3, 3, 0, 0))
					 || (_stDialog == null && _stDialogOld != null))
				{
					// For compiler versions before V3.3, use only _stDialogOld
					return _stDialogOld;
				}
				return _stDialog;
			}
		}

		#region IInputActionReferencesVisualizations Members

		/// <summary>
		/// Generates the declaration snippet, but is not supported in this class.
		/// </summary>
		/// <param name="elem">The elem.</param>
		public string GenerateDeclarationSnippet(IVisualElem elem)
		{
			// own variable declaration is should not be necessary 
			return string.Empty;
		}

		/// <summary>
		/// Gets the variables to declare.
		/// </summary>
		/// <param name="elem">The elem.</param>
		public IVariableToDeclare[] GetVariablesToDeclare(IVisualElem elem)
		{
			// -1 and Guid.Empty stand for no project context. In that case the dialog parameters
			// are resolved without an owning visualization.
			return GetVariablesToDeclare(elem, -1, Guid.Empty, false);
		}

		public string[] ReferencedVisuNames
		{
			get
			{
				// An empty dialog name counts as no reference, so an empty array is returned.
				if (_stDialog != null && _stDialog.Length != 0)
				{
					return new string[] { _stDialog };
				}
				else
				{
					return new string[0];
				}
			}
		}

		#endregion IInputActionReferencesVisualizations Members

		#region IInputActionHasCodeOncePerVisualization Members

		public string GenerateSTCodeOncePerVisu()
		{
			ILibraryIdentifiers libIds = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
			Debug.Assert(libIds != null);

			StringBuilder RetStr = new StringBuilder(200);

			RetStr.AppendLine(string.Format("{{IF NOT defined(variable:{0})}}", libIds.VersionIdentifiers.VisuElemBase_3_1_2_0));
			string stError = string.Format(Strings.OldLibraryVersionWithVersion_Pattern, "VisuElems.library", "3.1.2.0");
			RetStr.AppendLine(string.Format("{{error '{0}' show_compile}}", stError));
			RetStr.AppendLine("{END_IF}");

			return RetStr.ToString();
		}

		#endregion IInputActionHasCodeOncePerVisualization Members

		#region IIntegratedVisuInputAction Members

		public void Initialize(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
		{
			// dialog will be opened only - nothing else to initialize
		}

		public IIntegratedVisuInputActionAvailability Available
		{
			get 
			{
				return IIntegratedVisuInputActionAvailability.Available;
			}
		}

		public string Message
		{
			get { return string.Empty; }
		}

		public IInputVariable[] GetVariables(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
		{
			return GetVariables(visualElem, variablePreprocessor, -1, Guid.Empty, guidApplication);
		}

        public bool FinalCheckHasErrors(IInputVariable[] variables, IVariablePreprocessor variablePreprocessor)
		{
			return false;
		}

		private bool IsReferenceVariable(IVisualInterfaceVariable[] parameters, IInputVariable variable)
		{
			for (int i = 0; i < parameters.Length; i++)
			{
				// The match is case-insensitive and counts only VarInput_Const parameters. These
				// are sent by name as a reference instead of by value.
				if (parameters[i].Name.ToUpperInvariant().Equals(variable.Tag.ToString().ToUpperInvariant()) &&
					(parameters[i].VariableType == Operator.VarInput_Const))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Execute input variable dialog action of an online visualization instance
		/// </summary>
		public void Execute(IIntegratedVisuInputActionExecuteArguments arguments, IInputVariable[] variables, IVariablePreprocessor variablePreprocessor, IIntegratedVisuOnlineManager onlineManager)
		{
            PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext = arguments.GeneratedVisualizationInstance.GlobalContext;
			IDialogManagerBase dialogManager = 	arguments.GeneratedVisualizationInstance.VisuManager.GetDialogManagerBase(globalContext);

            // Simulation looks up _stDialog directly rather than the compiler-version-dependent
            // name.
            IVisualisationDialogIEC dialog = dialogManager.GetDialog(_stDialog, globalContext);
			if (dialog == null)
			{
				string stError = string.Format(Strings.DialogToOpenNotFound_Error, _stDialog);
				throw new IntegratedVisuInputActionException(stError);
			}

			// use client data variable as has been supplied via CreateClientData()
			// Execute function.
			// Important: Only those variables will transmit their current value to the
			// plc side which were included in variables.
			CaseInsensitiveHashtable dictParaNameToVariableInfo = new CaseInsensitiveHashtable();

			// The client interface must be fetched before values are set. It is handed to the
			// dialog only when it is not null.
			IDialogInterface dialogInterface = dialogManager.GetClientInterface(dialog, arguments.ClientData, globalContext);
		    IVisualInterfaceVariable[] parameters;
		    if (arguments is IIntegratedVisuInputActionExecuteArguments2)
		    {
		        var arguments2 = (IIntegratedVisuInputActionExecuteArguments2) arguments;
		        parameters = Utilities.DetermineDialogParameters(_stDialog, arguments2.VisuProjectHandle, arguments2.VisuObjectGuid);
		    }
		    else
		    {
		        parameters = Utilities.DetermineDialogParametersObsolete(_stDialog);
		    }

		    Debug.Assert(parameters != null);
			if (dialogInterface != null) // it is null if we dynamically switch to "Connect" menu entry
			{
				// configure dialog with variable's current values as known to us
				if (variables != null && 0 < variables.Length) // LW-228462: Optional dialog parameters do not require InputVariable
				{
					for (int i = 0; i < variables.Length; i++)
					{
						// CaseInsensitiveHashtable lets the output loop below find variables whose
						// tag differs from the parameter name only in case. A duplicate tag makes
						// Add throw.
						dictParaNameToVariableInfo.Add(variables[i].Tag, variables[i]);
						if (variables[i].Tag is string)
						{
							string stParameter = (string)variables[i].Tag;
							object oValue = null;
							// An online variable reference wins over an online expression. Without
							// either, null is sent, unless the parameter is a constant reference.
							if (variables[i].OnlineVarRef != null)
							{
                                oValue = variables[i].OnlineVarRef.Value;
							}
                            else if (variables[i].OnlineExpression != null)
                            {
                                oValue = variables[i].OnlineExpression.Value;
                            }
                            // Special handling of reference variables - see LW-243478.
                            // We must not transfer their onlinevalue but an established plc-visu reference to the visu client, which does not require
                            // any online access for visualization code. Thus we transfer their name.
                            if (IsReferenceVariable(parameters, variables[i]))
                            {
                                oValue = variables[i].Name;
							}
						    dialogInterface.SetValue(stParameter, oValue);
						}
	
					}
				}
				
				// The interface is attached before OpenDialog2, so the dialog opens with the
				// values set above.
				dialog.SetDialogInterface(dialogInterface, globalContext);
			}

			// create list of output parameters assigned where to write the result upon dialog ok
			IVisuStructDialogOutputInfoList outputInfoList = null;
            if (arguments.ObjectFactory is IVisuGeneratedAssemblyObjectFactory)
			{
				IVisuGeneratedAssemblyObjectFactory assemblyFactory = (IVisuGeneratedAssemblyObjectFactory)arguments.ObjectFactory;
                outputInfoList = assemblyFactory.CreateIVisuStructDialogOutputInfoList(globalContext);

				// Output infos follow the dialog's parameter order. Each Out or InOut parameter
				// gets an entry, whether or not a variable was configured for it.
				if (0 < parameters.Length)
				{
					List<IVisuStructDialogOutputInfo> alInfos = new List<IVisuStructDialogOutputInfo>();
					for (int i = 0; i < parameters.Length; i++)
					{
						if ( (parameters[i].VariableType == Operator.VarOutput) || (parameters[i].VariableType == Operator.VarInOut) )
						{
							object variableInfo = dictParaNameToVariableInfo[parameters[i].Name];
						    alInfos.Add(assemblyFactory.CreateIVisuStructDialogOutputInfo(variableInfo, globalContext));
						}
					}
                    // The IEC array is created with the exact count, and CopyTo fills it in the
                    // same order.
                    IVisuStructDialogOutputInfo[] infos = (IVisuStructDialogOutputInfo[])arguments.ObjectFactory.CreateArray("VisuStructDialogOutputInfo", alInfos.Count, globalContext);
					alInfos.CopyTo(infos);
					outputInfoList.Set_arrinfo(infos);

					long flags = 0;
					// In simulation the mask is built exactly as in the generated code. For
					// example, result keys 0, 1 and 5 give 1 | 2 | 32 = 35.
					foreach (int resultBit in _htResultValues.Keys)
					{
						int shift = resultBit;
						long theBit = 1;
						while (shift > 0)
						{
							theBit <<= 1;
							shift--;
						}
						flags |= theBit;
					}
					// The write mask is set only when the dialog declares parameters. Otherwise
					// the list goes to OpenDialog2 with its default state.
					outputInfoList.Set_dwwriteoutputflags(flags);
				}
			}
			else
			{
				// Without the generated-assembly factory no output list can be built, so the
				// dialog is not opened.
				throw new IntegratedVisuInputActionException("ObjectFactory is no IVisuGeneratedAssemblyObjectFactory instance");
			}

			dialogManager.OpenDialog2(dialog, arguments.ClientData, true, (IVisuStructSimpleRectangle)null, outputInfoList, globalContext); 
		}
		#endregion

		#region IInputAction3 Members

		/// <summary>
		/// Loads the properties of this action into the given control.
		/// </summary>
		/// <param name="control">The user interface for input into which the properties of the 
		/// <see cref="T:PELTELOR.ElreVia.VisualElem.InputOpenDialogAction">input variable dialog open action</see> will be loaded.</param>
		/// <param name="nProjectHandle">Handle of the referencing visualization (required for access to the variable page)</param>
		/// <param name="gdOwningObject">Guid of the referencing visualization (required for access to the variable page)</param>
		/// <param name="elem">The visual element, null if InputAction is not part of visual element</param>
		/// <exception cref="T:System.ArgumentNullException">
		///  If one of the following argument missing: control.
		/// </exception>
		/// <exception cref="T:System.ArgumentException">
		/// If the type of the argument <paramref name="control" /> is not equal <see cref="T:PELTELOR.ElreVia.VisualElem.InputOpenDialogControl">InputOpenDialogControl</see>.
		/// </exception>
		public void Load(Control control, int nProjectHandle, Guid gdOwningObject, IVisualElem elem)
		{
			// Unlike the two-argument overload, this one accepts a null elem. Only the control is
			// checked.
			if (control == null) throw new ArgumentNullException("control");
			if (!(control is InputOpenDialogControl)) throw new ArgumentException("control");

			InputOpenDialogControl openDialogPanel = (InputOpenDialogControl)control;

			// allow autocompletion and multiline editing
			openDialogPanel.InitializeIntellisense(nProjectHandle, gdOwningObject);

			// load all data
			openDialogPanel.Dialog = _stDialog;
			openDialogPanel.Parameters = _htParameters;
			openDialogPanel.ResultValues = _htResultValues;
		}

		#endregion

		#region IInputAction4 Members

		/// <summary>
		/// Indicates whether the action requires an online working concept
		/// to evaluate values dynamically.
		/// </summary>
		/// <value>
		/// <b>true</b> if an online working concept is required, <b>false</b> otherwise.
		/// </value>
		public bool RequiresElementInstance
		{
			get { return false; }
		}

		/// <summary>
		/// The localized name of the input element
		/// </summary>
		public string LocalizedName
		{
			get { return Strings.InputOpenDialog_Name; }
		}

		/// <summary>
		/// Retrieves the variable name and type of all variables to be declared for use in the generated code in addition to
		/// those required by the wrapper.
		/// </summary>
		/// <param name="nProjectHandle">Handle of the referencing visualization  (required for access to the variable page)</param>
		/// <param name="gdOwningObject">Guid of the referencing visualization (required for access to the variable page)</param>
		/// <param name="optionalElem">Optional optional visual element (required if this action is part of a visu element, e.g. switch element)</param>
		/// <returns>
		/// The variables to declare.
		/// </returns>
		public IVariableToDeclare[] GetVariablesToDeclare(int nProjectHandle, Guid gdOwningObject, IVisualElem optionalElem)
		{
			// The false flag selects the manager and dialog declarations, not the FB structures.
			return GetVariablesToDeclare(optionalElem, nProjectHandle, gdOwningObject, false);
		}

		/// <summary>
		/// Retrieves the variable name and type of all variables to be declared for use in the generated code of a FB instance.
		/// </summary>
		/// <param name="nProjectHandle">Handle of the referencing visualization  (required for access to the variable page)</param>
		/// <param name="gdOwningObject">Guid of the referencing visualization (required for access to the variable page)</param>
		/// <param name="optionalElem">Optional optional visual element (required if this action is part of a visu element, e.g. switch element)</param>
		/// <returns>
		/// The FB variables to declare.
		/// </returns>
		public IVariableToDeclare[] GetFbVariablesToDeclare(int nProjectHandle, Guid gdOwningObject, IVisualElem optionalElem)
		{
			// The true flag selects the FB structures: pointer, output info array and info list.
			// Under V3.4 and later, no non-constant parameters gives none.
			return GetVariablesToDeclare(optionalElem, nProjectHandle, gdOwningObject, true);
		}

		#endregion

		#region IValidatableInputAction Members
		/// <summary>
		/// Perform action-specific validation.
		/// </summary>
		/// <param name="control">
		/// The control to validate.
		/// </param>
		/// <param name="stMessage">
		/// Message that describes the error.
		/// </param>
		/// <param name="failedControl">
		/// Control that failed the validation.
		/// </param>
		/// <returns>
		/// True, if the validation was successful; otherwise false.
		/// </returns>
		public bool Validate(Control control, ref string stMessage, ref Control failedControl)
		{
			bool bOk = true;
			// Any control other than InputOpenDialogControl makes the cast throw
			// InvalidCastException.
			InputOpenDialogControl openDialogControl = (InputOpenDialogControl)control;
			Hashtable outputs = openDialogControl.ResultValues;
			// Find if there are output parameters
			bool bHasOutputParameters = openDialogControl.OutputParametersConfigured;
			// See if output mapping is defined
			bool bHasOutputs = 0 < outputs.Count;

			// Warn if there output parameters but no outputs defined:
			if (bOk)
			{
				if (bHasOutputParameters && (!bHasOutputs))
				{
					string prompt = Strings.MissingResultValues_Warning;
					// The prompt defaults to No, so an unanswered or declined prompt fails
					// validation.
					bOk = (PromptResult.Yes == SystemInstances.Engine.MessageService.Prompt(prompt, PromptChoice.YesNo, PromptResult.No));
				}
			}
			// Warn if there are outputs but no output parameters:
			if (bOk)
			{
				// This is reached only if the first check passed or was confirmed. The two
				// conditions never hold together, so at most one prompt appears.
				if (!bHasOutputParameters)
				{
					if (bHasOutputs)
					{
						string prompt = Strings.ResultValuesOrphans_Warning;
						bOk = (PromptResult.Yes == SystemInstances.Engine.MessageService.Prompt(prompt, PromptChoice.YesNo, PromptResult.No));
					}
				}
			}
			return bOk;
		}
		#endregion

		#region IWebVisualizationInputAction Members

		/// <summary>
		/// Generates XML. If this action has a context menu (an InputElement), this function will be called for it, too!
		/// </summary>
		/// <param name="visualElem">The <see cref="IVisualElem"/> corresponding to this action. If this is an InputElement, visualElem.RootAction is this object, else visualElem is null.</param>
		/// <param name="xmlGenerator">The XmlGenerator which called this function. Use it to add errors with <see cref="IWebVisualizationXmlGenerator.AddError"/>.</param>
		/// <param name="xmlwriter">The <see cref="System.Xml.XmlTextWriter"/> that is used to create the XML for the web visu. Please make sure the XML is valid after appending snippets.</param>
		/// <returns>For each public PLC variable referenced in this visu action, append the FullName of the variable to the IEnumerable you return. Return null to indicate an error. Errors out of this function will cause internal errors.</returns>
		public ICollection<string> AppendConfigurationXmlSnippet(IVisualElem visualElem, IWebVisualizationXmlGenerator xmlGenerator, System.Xml.XmlTextWriter xmlwriter)
		{
			IVisualInterfaceVariable[] visualInterfaceVariables = Utilities.DetermineDialogParametersObsolete(_stDialog);
			Dictionary<string, IVisualInterfaceVariable> VisualInterfaceVariables = new Dictionary<string, IVisualInterfaceVariable>(StringComparer.OrdinalIgnoreCase);
			if (visualInterfaceVariables != null)
				for (int i = 0; i < visualInterfaceVariables.Length; i++)
					VisualInterfaceVariables.Add(visualInterfaceVariables[i].Name, visualInterfaceVariables[i]);

			// Actual writing of XML code
			xmlwriter.WriteElementString("Dialog", _stDialog);
			IWebVisualizationXmlGenerator2 vgen2 = xmlGenerator as IWebVisualizationXmlGenerator2;
			
			if (_htParameters != null && _htParameters.Count > 0)
			{
				xmlwriter.WriteStartElement("Parameters");
				foreach (object key in _htParameters.Keys)
				{
					object value = _htParameters[key];
					// A configured key that is not among the parameters the dialog currently
					// reports is skipped.
					IVisualInterfaceVariable visualInterfaceVariable;
					VisualInterfaceVariables.TryGetValue(key.ToString(), out visualInterfaceVariable);
					if (value != null && visualInterfaceVariable != null)
					{
						String sValue = value.ToString();
						IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(sValue, false, false, false, false);
						IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
						IExpression expression = parser.ParseExpression();
						ILanguageModelManager9 lmMgr9 = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
						// Without ILanguageModelManager9 only an error is recorded, and no
						// Parameter element is written for this entry.
						if (lmMgr9 == null)
							xmlGenerator.AddError("ILanguageModelManager9 necessary for creating XML files for the web visualization");
						else
						{
							IExpressionTypifier2 typifier = (IExpressionTypifier2)lmMgr9.CreateTypifier(xmlGenerator.OnlineApplication, -1, false, false);
							typifier.TypifyExpression(expression);
							
							xmlwriter.WriteStartElement("Parameter");

							xmlwriter.WriteStartElement("IVisualInterfaceVariable");
							xmlwriter.WriteAttributeString("Name", key.ToString());
							string strIECType = visualInterfaceVariable.Type;
							string strJavaType = xmlGenerator.GetJavaTypeForIECType(strIECType, xmlGenerator.OnlineApplication);
							if (strJavaType == null)
								strJavaType = strIECType;
							xmlwriter.WriteAttributeString("IECType", strIECType);
							xmlwriter.WriteAttributeString("JavaType", strJavaType);
							// The variable type is written as the numeric enum value.
							xmlwriter.WriteAttributeString("VariableType", XmlConvert.ToString((int)visualInterfaceVariable.VariableType));
							xmlwriter.WriteEndElement();
							// Result Expression type
							ICompiledType type = null;
							if (expression != null)
							{
								// If typifying gives no type, the generator is asked for the
								// result type of the expression text instead.
								if (expression.Type == null)
								{
									if (vgen2 == null)
										xmlGenerator.AddError("IWebVisualizationXmlGenerator2 necessary for creating XML files for the web visualization");
									else
										type = vgen2.DetermineResultType(sValue);
								}
								else
									type = expression.Type;
							}
							// A ParameterValue element is written only when a type is known. The
							// Parameter element with its interface description is written either
							// way.
							if (expression != null && type != null)
							{
								String strTypeIEC = type.ToString();
								xmlwriter.WriteStartElement("ParameterValue");
								xmlwriter.WriteAttributeString("Type", strTypeIEC);
								ICollection<IXmlSnippet> rpnElements = xmlGenerator.GetRPN(sValue);
								foreach (IXmlSnippet snippet in rpnElements)
									snippet.AppendXmlSnippet(xmlwriter);
								xmlwriter.WriteEndElement();
							}
							xmlwriter.WriteEndElement();
						}
					}
				}
				xmlwriter.WriteEndElement();
			}

			if (_htResultValues != null && _htResultValues.Count > 0)
			{
				xmlwriter.WriteStartElement("ResultValues");
				foreach (object key in _htResultValues.Keys)
				{
					xmlwriter.WriteStartElement("ResultValue");
					// Each result bit index is exported as written, one ResultValue element per
					// key.
					xmlwriter.WriteAttributeString("Value", key.ToString());
					xmlwriter.WriteEndElement();
				}
				xmlwriter.WriteEndElement();
			}

			return null;
		}

		#endregion

		#region IConnector Members

		public IEnumerable<IInputCodeSnippet> STSnippets
		{
			get 
			{
				List<IInputCodeSnippet> InputSnippets = new List<IInputCodeSnippet>();
				// SortedList copies the parameters in key order. Each snippet tag is the entry's
				// index in that order, and SetSnippetValue rebuilds the same ordering to map the
				// tag back to its key. Both places must sort the same way, or a tag will write to
				// the wrong parameter.
				SortedList sortedList = new SortedList(_htParameters);

				if (sortedList.Count >= 256)
				{
					Debug.Write("Too many dialog parameters configured. Some might not be converted correctly! ");
				}

				// Tags are bytes, so only the first 256 sorted entries (indices 0..255) get a
				// snippet. Entries beyond that are left out.
				for (int i = 0; i < Math.Min(256, sortedList.Count); i++)
				{
					string snippet = sortedList.GetByIndex(i) as string;
					if (!string.IsNullOrEmpty(snippet))
					{
						// The tag is the sorted index i, not a running count of non-empty
						// snippets. Empty entries therefore leave gaps in the tags, and
						// GetKey(btTag) still finds the right key.
						InputSnippets.Add(new InputCodeSnippet(snippet, (byte)i, false));
					}
				}


				return InputSnippets;
			}
		}

		
		public bool SetSnippetValue(string stSnippet, byte btTag)
		{
			SortedList sortedList = new SortedList(_htParameters);

			// A tag outside the current parameter count is rejected without changing anything.
			// This covers tags issued before parameters were removed.
			if (btTag >= sortedList.Count)
			{
				return false;
			}

			object key = sortedList.GetKey(btTag);

			// Only the value is replaced, in the original Hashtable. The SortedList is used just
			// to find the key.
			_htParameters[key] = stSnippet;

			return true;
		}

		#endregion

		#region IIntegratedVisuInputAction2 Members

		public IInputVariable[] GetVariables(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, int visuProjectHandle, Guid visuObjectGuid, Guid guidApplication)
		{
			List<IInputVariable> v = new List<IInputVariable>();
			if (_htParameters != null && _htParameters.Count > 0)
			{
				Dictionary<String, ICompiledType> types = new Dictionary<string, ICompiledType>(StringComparer.OrdinalIgnoreCase);
				// Types are keyed case-insensitively, so configured keys match dialog parameters
				// regardless of case. Two parameter names differing only in case make Add throw.
				IVisualInterfaceVariable[] visualInterfaceVariables = Utilities.DetermineDialogParameters(_stDialog, visuProjectHandle, visuObjectGuid);
				Debug.Assert(visualInterfaceVariables != null);
				if (0 < visualInterfaceVariables.Length)
				{
					//sub implementation of DetermineParameterTypes
					for (int i = 0; i < visualInterfaceVariables.Length; i++)
					{
						IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(visualInterfaceVariables[i].Type, false, false, false, false);
						IParser2 parser = (IParser2)SystemInstances.LanguageModelMgr.CreateParser(scanner);
						ICompiledType type = parser.ParseTypeDeclaration();
						// A parameter whose declared type does not parse gets no input variable.
						// Its configured value is then not sent by Execute.
						if (type != null)
							types.Add(visualInterfaceVariables[i].Name, type);
					}
				}

				foreach (object key in this.ParameterEnumeration())
				{
					object parameterValue = _htParameters[key];
					if (parameterValue is String)
					{
						String sParameter = (String)parameterValue;
						if (!String.IsNullOrEmpty(sParameter))
						{
							ICompiledType type;
							// The cast requires string keys. Any other key type throws
							// InvalidCastException.
							if (types.TryGetValue((String)key, out type))
							{
								InputVariable var = new InputVariable(sParameter, new InputVariableType(type), variablePreprocessor);
								// The key becomes the tag, which Execute uses to map each variable
								// back to its dialog parameter.
								var.Tag = key;
								v.Add(var);
							}
						}
					}
				}
			}
            IInputVariable[] ret = new IInputVariable[v.Count];
			v.CopyTo(ret); return ret;
		}


		#endregion
	}
}
