/*
 * Holds an ordered list of commands, each a command name with two parameter strings, and exposes
 * it to an editor control, to text search and replace, to code and declaration generation, and to
 * online execution. Load hands the list to an ExecuteCommandInputActionControl and Save takes the
 * control's list back. GetVariables builds two input variables for each client-program or recipe
 * command and none for Print. Execute reads those variables back in the same order through one
 * running index, so the command checks in the two methods must stay aligned. Recipe commands are
 * turned into a dotted object path and passed to the command manager by GUID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.VisualElem
{
	#region ExecuteCommandInputAction

	[StorageVersion("3.3.0.0")]
	[TypeGuid("{EBDD563B-12AC-4fdd-BB3F-2346A2C4B5F8}")]
	public partial class ExecuteCommandInputAction : GenericObject2, IValidatableInputAction, IInputActionHasDeclaration, IInputActionHasDeclaration2, IInputActionHasDeclaration3, IIntegratedVisuInputAction, IInputAction, IInputAction2, IInputAction3, IInputActionReferencesVisualizations, IInputAction4
	{
		#region public

		/// <summary>
		/// Shows only the first command; a null or empty list gives an empty string.
		/// </summary>
		public override string ToString()
		{
			if (_executeCommandList != null && _executeCommandList.Count > 0)
			{
				return _executeCommandList[0].ToString();
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Accepts every editor state; no field is checked here.
		/// </summary>
		public bool Validate(Control control, ref string stMessage, ref Control failedControl)
		{
			return true;
		}

		/// <summary>
		/// Requires a non-null ExecuteCommandInputActionControl and replaces this action's list
		/// with the one the control exposes, so editor changes reach the action only through this
		/// call.
		/// </summary>
		public void Save(Control control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			if (!(control is ExecuteCommandInputActionControl))
			{
				throw new ArgumentException("control");
			}

			ExecuteCommandInputActionControl executeCommandInputActionControl = (ExecuteCommandInputActionControl)control;
			_executeCommandList = executeCommandInputActionControl.ExecuteCommandList;
		}

		/// <summary>
		/// Delegates to the four-argument Load with the primary project's handle and the element's
		/// owning object, which the control uses to set up intellisense.
		/// </summary>
		public void Load(Control control, IVisualElem elem)
		{
			Load(control, SystemInstances.Engine.Projects.PrimaryProject.Handle, elem.OwningObjectGuid, elem);
		}

		#endregion
		#region IInputActionHasDeclaration Members

		/// <summary>
		/// The cast yields null when data does not implement IInputCodeGenerationData2, and the
		/// items receive that null as it is.
		/// </summary>
		public string GenerateSTCode(IInputCodeGenerationData data)
		{
			return GenerateCodeHelp(data.BasePosition, data as IInputCodeGenerationData2);
		}

		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			// Three blocks per item, in the order command, Parameter1, Parameter2, so block k
			// belongs to item k / 3 and field k % 3; Replace relies on this layout.
			SearchableTextBlock[] ren = new SearchableTextBlock[_executeCommandList.Count * 3];

			// iterate through all execute command items
			int index = 0;
			for (int n = 0; n < _executeCommandList.Count; n++)
			{
				ExecuteCommandItem item = _executeCommandList[n];

				// add a searchable textblock for the command
				ren[index] = new SearchableTextBlock();
				// An empty field is reported as one space, so every block carries some text; the
				// second part of the position id is the running block index.
				ren[index].Text = (item.Command.Length > 0) ? item.Command : " ";
				ren[index].PositionIds = new long[] { -1, index };
				ren[index].PositionOffsets = new int[] { 0, 0 };
				index++;

				// add a searchable textblock for the first parameter
				ren[index] = new SearchableTextBlock();
				ren[index].Text = (item.Parameter1.Length > 0) ? item.Parameter1 : " ";
				ren[index].PositionIds = new long[] { -1, index };
				ren[index].PositionOffsets = new int[] { 0, 0 };
				index++;

				// add a searchable textblock for the second parameter
				ren[index] = new SearchableTextBlock();
				ren[index].Text = (item.Parameter2.Length > 0) ? item.Parameter2 : " ";
				ren[index].PositionIds = new long[] { -1, index };
				ren[index].PositionOffsets = new int[] { 0, 0 };
				index++;
			}

			return ren;
		}

		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			long lPositionID;
			short nPositionOffset;
			PositionHelper.SplitPosition(nPosition, out lPositionID, out nPositionOffset);

			// calculate the number of the input item (first/second parameter or command)
			int nSnippetNumber = (int)(lPositionID & 63L);
			// The snippet number comes from the low six bits of the position id, so it runs 0 to
			// 63. For example, snippet 7 gives item 7 / 3 = 2 and field 7 % 3 = 1, which is
			// Parameter1.
			int nInputActionIndex = nSnippetNumber/3;

			// check, if the input action index is valid
			if (nInputActionIndex >= _executeCommandList.Count) return;

			// get the execute item
			ExecuteCommandItem item = _executeCommandList[nInputActionIndex];

			// get that value, that should change
			string stValue = string.Empty;
			switch (nSnippetNumber % 3)
			{
				case 0: stValue = item.Command; break;
				case 1: stValue = item.Parameter1; break;
				case 2: stValue = item.Parameter2; break;
			}

			// Offset and length are measured inside the one field; String.Remove throws if they
			// run past the field's end.
			stValue = stValue.Remove(nPositionOffset, nLength);
			stValue = stValue.Insert(nPositionOffset, stReplacement);

			// The edited text is written back to the same field that the first switch read.
			switch (nSnippetNumber % 3)
			{
				case 0: item.Command = stValue; break;
				case 1: item.Parameter1 = stValue; break;
				case 2: item.Parameter2 = stValue; break;
			}
		}

		/// <summary>
		/// Concatenates each item's snippet in list order, passing each item its list index.
		/// </summary>
		public string GenerateDeclarationSnippet(IVisualElem elem)
		{
			string stSnippet = string.Empty;

			for (int n = 0; n < _executeCommandList.Count; n++ )
				{
				stSnippet += _executeCommandList[n].GenerateDeclarationSnippet(n);
				}
			return stSnippet;
		}

		/// <summary>
		/// Collects the variables of every item in list order, passing each item its list index.
		/// </summary>
		public IVariableToDeclare[] GetVariablesToDeclare(IVisualElem elem)
		{
			List<IVariableToDeclare> pvar = new List<IVariableToDeclare>();

			for (int n = 0; n < _executeCommandList.Count; ++n)
			{
				pvar.AddRange(_executeCommandList[n].GenerateDeclarationSnippet2(n));
			}
			return pvar.ToArray();
			
		}

		#endregion
		#region private

		/// <summary>
		/// Concatenates the code of every item in list order; each item gets its index and the
		/// shared base position.
		/// </summary>
		private string GenerateCodeHelp(long lBasePos, IInputCodeGenerationData2 data)
		{
			string code = string.Empty;

			// attach all commands
			for (int n = 0; n < _executeCommandList.Count; n++)
			{
				code += _executeCommandList[n].GenerateSTCode(n, lBasePos, data);
			}

			return code;
		}

		#region Member Functions

		/// <summary>
		/// Uses an exact, case-sensitive match on the two file-based recipe commands;
		/// ReferencedVisuNames relies on the result.
		/// </summary>
		private bool ContainsLoadSaveRecipeAction()
		{
			for (int n = 0; n < _executeCommandList.Count; n++)
			{
				string command = _executeCommandList[n].Command;
				if (command == "LoadRecipeFrom" || "SaveRecipeAs" == command)
					return true;
			}

			return false;
		}

		#endregion

		#endregion

		#region Fields

		/// <summary>
		/// Contains all execute commands
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("ExecuteCommand")]
		private ExecuteCommandList _executeCommandList;

		#region Class Constants
		// Constants GUID
		public static readonly Guid AddRecipeCommand = new Guid("{237B4C62-B131-4961-B2DC-5574CD16584D}");
		public static readonly Guid RemoveRecipesCommand = new Guid("{0BE2AEE7-875A-47B9-858F-62611D759911}");
		public static readonly Guid LoadWriteRecipeFileCommand = new Guid("{8DAEE6AC-3DFF-452d-9601-C8F369702979}");
		public static readonly Guid ReadRecipeCommand = new Guid("{BFE30CA3-69E4-4181-809E-B2B584628B51}");
		public static readonly Guid ReadSaveRecipeFileCommand = new Guid("{370D5925-EB68-4491-9822-74C6FC685BE4}");
		public static readonly Guid WriteRecipeCommand = new Guid("{2C0EA133-3BF5-459c-A209-B227EA2D0675}");
		#endregion
		#region Class Member Variables
		private static Hashtable s_htAvailable = null;
		#endregion
		#region Class Member Functions
		static ExecuteCommandInputAction()
		{
			// These are the command names that Available accepts, and only the keys are looked up.
			// GetVariables and Execute instead match names with ordinal ==.
			s_htAvailable = new CaseInsensitiveHashtable();
			s_htAvailable.Add("ExecuteClientProgram", null);
			s_htAvailable.Add("Print", null);
			s_htAvailable.Add("CreateRecipe", null);
			s_htAvailable.Add("DeleteRecipe", null);
			s_htAvailable.Add("ReadRecipe", null);
			s_htAvailable.Add("WriteRecipe", null);
			s_htAvailable.Add("LoadRecipeFrom", null);
			s_htAvailable.Add("SaveRecipeAs", null);
		}
		#endregion

		#endregion
		#region IIntegratedVisuInputAction Members
		public void Initialize(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
		{
		}

		public IIntegratedVisuInputActionAvailability Available
		{
			get
			{
				// An empty list stays Available. The loop stops at the first command not in the
				// set and reports NotAvailable.
				IIntegratedVisuInputActionAvailability retAvail = IIntegratedVisuInputActionAvailability.Available;
				int nCountActions = _executeCommandList.Count;
				int m = 0;
				for (; m < nCountActions && IIntegratedVisuInputActionAvailability.Available == retAvail; m++)
				{
					if (s_htAvailable.ContainsKey(_executeCommandList[m].Command))
					{
						continue;
					}
					retAvail = IIntegratedVisuInputActionAvailability.NotAvailable;
				}
				return retAvail;
			}
		}

		public string Message
		{
			get
			{
				return string.Empty;
			}
		}

		public IInputVariable[] GetVariables(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
		{
			ArrayList vars = new ArrayList();
			int nCountActions = _executeCommandList.Count;
			int n = 0;
			for (; n < nCountActions; n++)
			{
				// ExecuteClientProgram and the six recipe commands add Parameter1 and then
				// Parameter2. Print and any other name add nothing. Execute consumes the array in
				// this same order.
				System.String command;if((command = _executeCommandList[n].Command) != null){if(command=="ExecuteClientProgram")
{
	vars.Add(new InputVariable(_executeCommandList[n].Parameter1, InputVariableType.StdLengthStringType, variablePreprocessor));
	// An empty second parameter is replaced by a quoted empty string, so the variable still has an
	// expression.
	string stParam2 = "''";
	if (!String.IsNullOrEmpty(_executeCommandList[n].Parameter2))
	{
		stParam2 = _executeCommandList[n].Parameter2;
	}
	vars.Add(new InputVariable(stParam2, InputVariableType.StdLengthStringType, variablePreprocessor));
}
else if(command=="Print")
{
	// nothing to do here
}
else if(command=="CreateRecipe" || command=="DeleteRecipe" || command=="ReadRecipe" || command=="WriteRecipe" || command=="LoadRecipeFrom" || command=="SaveRecipeAs")
{
	vars.Add(new InputVariable(_executeCommandList[n].Parameter1, InputVariableType.StdLengthStringType, variablePreprocessor));
	vars.Add(new InputVariable(_executeCommandList[n].Parameter2, InputVariableType.StdLengthStringType, variablePreprocessor));
}}			}
			// Copies the ArrayList into a typed array of the same length.
			IInputVariable[] iresp = new IInputVariable[vars.Count];
  vars.CopyTo(iresp);
			return iresp;
		}

		public bool FinalCheckHasErrors(IInputVariable[] variables, IVariablePreprocessor variablePreprocessor)
		{
			return false;
		}
		
		
		void RecipeCommandExecuted(object sender, CommandExecutedEventArgs e)
		{
			if(e.ExcecutionCancelled)
				return;
		}

		/// <summary>
		/// Runs the recipe manager's command for a recipe command of the list with the recipe's full
		/// path (and the file for loading and saving), as the command runs in batch. The method was
		/// missing from the source; the command GUIDs are the class constants.
		/// </summary>
		void ExecuteOnlineRecipeCommand(string stCommand, string stRecipePath, string stFile)
		{
			Guid commandGuid;
			// By default the argument list holds only the path; LoadRecipeFrom and SaveRecipeAs
			// replace it with the path and the file.
			string[] arguments = new string[] { stRecipePath };
			switch (stCommand)
			{
				case "CreateRecipe": commandGuid = AddRecipeCommand; break;
				case "DeleteRecipe": commandGuid = RemoveRecipesCommand; break;
				case "ReadRecipe": commandGuid = ReadRecipeCommand; break;
				case "WriteRecipe": commandGuid = WriteRecipeCommand; break;
				case "LoadRecipeFrom": commandGuid = LoadWriteRecipeFileCommand; arguments = new string[] { stRecipePath, stFile }; break;
				case "SaveRecipeAs": commandGuid = ReadSaveRecipeFileCommand; arguments = new string[] { stRecipePath, stFile }; break;
				// A name outside the six recipe commands ends the call without running anything.
				default: return;
			}
			// The command runs only when the engine's command manager implements ICommandManager2;
			// otherwise nothing happens.
			PELTELOR.ElreVia.Core.Commands.ICommandManager2 commandManager = SystemInstances.Engine.CommandManager as PELTELOR.ElreVia.Core.Commands.ICommandManager2;
			if (commandManager != null)
				commandManager.ExecuteCommand(commandGuid, arguments);
		}
		
		
		
		
		public void Execute(IIntegratedVisuInputActionExecuteArguments arguments, IInputVariable[] variables, IVariablePreprocessor variablePreprocessor, IIntegratedVisuOnlineManager onlineManager)
		{
			IGlobalContext gc = arguments.GeneratedVisualizationInstance.GlobalContext;
			IInternCommandManagerBase intComManager = arguments.GeneratedVisualizationInstance.VisuManager.GetInternCommandManagerBase(gc);
			IVisu_InternCommandParameters intComParam = null;

			// lParam1 walks the variables array across all commands. It must advance exactly as
			// GetVariables added entries: two for each client-program or recipe command and none
			// for Print.
			short visuIndex = 0;
			long lParam1 = 0;

			// iterate all execute commands
			int nCountActions = _executeCommandList.Count;
			int m = 0;
			for (; m < nCountActions; m++)
			{
				System.String command;if((command = _executeCommandList[m].Command) != null){if(command=="ExecuteClientProgram")
{
	// The program and its arguments come from the online values of the next two variables. They
	// are sent through the internal command chosen by the tag value read from the global context.
	visuIndex = ((IVisuGlobalContextAccess)gc).GetVisuItcTagExecuteapplicationClientValue();
	intComParam = ((IVisuGeneratedAssemblyObjectFactory)arguments.ObjectFactory).CreateIVisu_InternCommandParameters(arguments.ClientData, gc);
	string strParam1 = variables[lParam1++].OnlineVarRef.Value.ToString();
	intComParam.Set_dwparam1(strParam1);
	string strParam2 = variables[lParam1++].OnlineVarRef.Value.ToString();
	intComParam.Set_dwparam2(strParam2);
	intComManager.ExecuteByTag(visuIndex, intComParam, gc);
}
else if(command=="Print")
{
	// Print sends a new parameter set with no values, selected only by the print tag.
	visuIndex = ((IVisuGlobalContextAccess)gc).GetVisuItcTagPrintcommandValue();
	intComParam = ((IVisuGeneratedAssemblyObjectFactory)arguments.ObjectFactory).CreateIVisu_InternCommandParameters(arguments.ClientData, gc);
	intComManager.ExecuteByTag(visuIndex, intComParam, gc);
}
else if(command=="CreateRecipe" || command=="DeleteRecipe" || command=="ReadRecipe" || command=="WriteRecipe" || command=="LoadRecipeFrom" || command=="SaveRecipeAs")
{
	// The second variable is read for every recipe command, even though ExecuteOnlineRecipeCommand
	// uses it only for load and save.
	string recipe = variables[lParam1++].OnlineVarRef.Value.ToString();
	string file = variables[lParam1++].OnlineVarRef.Value.ToString();
	Guid onlineApp = arguments.OnlineApplication;
	string strRecipePath = "RecipeManager." + recipe;
	int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
	IMetaObjectStub moApp = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, onlineApp);
	// Walks up from the online application and prefixes each name. For an application App under
	// the root Dev and recipe R, the path goes from RecipeManager.R to App.RecipeManager.R, and
	// after the loop to Dev.App.RecipeManager.R.
	while (moApp.ParentObjectGuid != Guid.Empty)
	{
		strRecipePath = moApp.Name + "." + strRecipePath;
		moApp = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, moApp.ParentObjectGuid);
	}
	// The loop stops at the root object, whose name is prefixed here.
	strRecipePath = moApp.Name + "." + strRecipePath;
	ExecuteOnlineRecipeCommand(_executeCommandList[m].Command, strRecipePath, file);
}}		}
		}
		#endregion

		#region IInputAction Members

		/// <summary>
		/// Requires a non-null ExecuteCommandInputActionControl. Intellisense is set up for the
		/// project and owning object first, and then the control receives this action's list.
		/// </summary>
		public void Load(Control control, int nProjectHandle, Guid gdOwningObject, IVisualElem elem)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			if (!(control is ExecuteCommandInputActionControl))
			{
				throw new ArgumentException("control");
			}

			ExecuteCommandInputActionControl executeCommandInputActionControl = (ExecuteCommandInputActionControl)control;
			executeCommandInputActionControl.InitializeIntellisense(nProjectHandle, gdOwningObject);
			executeCommandInputActionControl.ExecuteCommandList = _executeCommandList;
		}

		public bool RequiresElementInstance
		{
			get
			{
				return false;
			}
		}

		#endregion
		#region IInputActionHasDeclaration2 Members

		/// <summary>
		/// The project handle and owning object are ignored; only the element is passed on.
		/// </summary>
		public IVariableToDeclare[] GetVariablesToDeclare(int nProjectHandle, Guid gdOwningObject, IVisualElem optionalElem)
		{
			return GetVariablesToDeclare(optionalElem);
		}

		#endregion
		#region IInputAction3 Members

		public string LocalizedName
		{
			get
			{
				return Strings.ExecuteCommandInput_Name;
			}
		}

		#endregion

		#region IInputAction2 Members


		/// <summary>
		/// Writes no XML: a non-empty list only adds a warning to the generator, and the method
		/// returns null.
		/// </summary>
		public ICollection<string> AppendConfigurationXmlSnippet(
			IVisualElem visualElem,
			IWebVisualizationXmlGenerator xmlGenerator,
			XmlTextWriter xmlwriter)
		{
			if (_executeCommandList != null && 0 < _executeCommandList.Count)
			{
				xmlGenerator.AddWarning(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExecuteCommandNotSupported_Warning"));
			}

			return null;
		}

		#endregion

		#region IInputActionReferencesVisualizations Members

		public string[] ReferencedVisuNames
		{
			get
			{
				// The file dialog visualization is referenced only when a LoadRecipeFrom or
				// SaveRecipeAs command exists and the GE_34 flag is set; otherwise the array is
				// empty.
				if (ContainsLoadSaveRecipeAction() && CompilerVersions.GE_34)
				{
					return new string[] { "VisuDialogs.FileOpenSave" };
				}

				return new string[] { };
			}
		}

		#endregion

		#region IInputAction4 Members

		public IEnumerable<IInputCodeSnippet> STSnippets
		{
			get
			{
				var snippets = new List<IInputCodeSnippet>();

				// Each item uses the tags i*2 and i*2+1, which fit in a byte only for i up to 127
				// (127*2+1 = 255). Items from index 128 on are therefore left out, and a debug
				// message is written.
				if (_executeCommandList.Count >= 128)
				{
					System.Diagnostics.Debug.Write("Too many execute command input actions configured. Some might not be converted correctly! ");
				}

				for (int i = 0; i < Math.Min(128, _executeCommandList.Count); i++)
				{
					var item = _executeCommandList[i];
					// An empty parameter produces no snippet, and the command name is never a
					// snippet.
					if (!string.IsNullOrEmpty(item.Parameter1))
					{
						snippets.Add( new InputCodeSnippet(item.Parameter1, (byte)(i*2), false));					
					}

					if (!string.IsNullOrEmpty(item.Parameter2))
					{
						snippets.Add(new InputCodeSnippet(item.Parameter2, (byte)(i*2 + 1), false));					
					}
				}

				return snippets;
			}
		}

		/// <summary>
		/// Reverses the STSnippets tag: tag 5 gives item 5 / 2 = 2 and, being odd, selects
		/// Parameter2. A tag past the end of the list returns false and changes nothing.
		/// </summary>
		public bool SetSnippetValue(string stSnippet, byte btTag)
		{
			// calculate the number of the input item (first/second parameter)
			int nInputActionIndex = btTag / 2;
			if (nInputActionIndex >= _executeCommandList.Count)
			{
				return false;
			}

			// get the execute item
			ExecuteCommandItem item = _executeCommandList[nInputActionIndex];

			bool f1 = (btTag % 2) == 0;
			if (f1)
			{
				item.Parameter1 = stSnippet;
			}
			else
			{
				item.Parameter2 = stSnippet;
			}

			return true;
		}

		#endregion
	}

	#endregion
}
