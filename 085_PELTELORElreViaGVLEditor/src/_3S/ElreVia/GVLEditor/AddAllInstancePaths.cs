/*
 * Implements a standard command, usable from the menu or in batch form, that adds instance-path
 * declarations to the persistent variable list open in the editor. ExecuteBatch finds the
 * application above the edited object with GetApplicationGuid and takes that application's
 * precompile context. It walks each program signature through the recursive AddInstancePaths,
 * which declares each persistent variable not yet in the list. Each new declaration is a
 * MyVarDeclaration, and the modified object is then stored.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.GVLEditor
{
	[TypeGuid("{76FAD7FD-C8AB-417e-9A60-67FCA40BAEDA}")]
	public class AddAllInstancePaths : IStandardCommand
	{
		/// <summary>
		/// The words of the batch command. The command takes no arguments, so CreateBatchArguments
		/// yields an empty array and ExecuteBatch rejects any argument.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "var_persistent", "addallinstpaths" };

		#region ICommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		#endregion

		#region IPlugin Members

		public void AddedToUI()
		{
			return;
		}

		public void RemovedFromUI()
		{
			return;
		}

		#endregion

		#region IStandardCommand Members

		public Guid Category
		{
			get { return GVLCommands.TheGuid; }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Command_AddAllInstancePaths_Name"); }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Command_AddAllInstancePaths_Desc"); }
		}

		public string ToolTipText
		{
			get { return this.Description; }
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public Icon LargeIcon
		{
			get { return this.SmallIcon; }
		}

		public bool Enabled
		{
			// Enabled and IsVisible give the same answer: true only while a persistent variable
			// object is being edited.
			get { return Common.IsPersistentObjectEdited; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			return Common.IsPersistentObjectEdited; 
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		/// <summary>
		/// Declares in the edited persistent list each persistent variable of the application's
		/// programs and of the function block instances inside them, by its instance path. Paths
		/// the list already declares are left as they are.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);

			IMetaObject metaObject = Common.GetPersistentObjectEditedToModify();
			if (metaObject == null)
				return;
			IVarDeclObject varDeclObject = ((GVLObject.IGVLObject)metaObject.Object).Interface;
			IPreCompileContext context = SystemInstances.LanguageModelMgr.GetPrecompileContext(GetApplicationGuid(metaObject.ProjectHandle, metaObject.ParentObjectGuid));
			if (varDeclObject == null || context == null)
				return;

			// For text-based lists the current text is the set of known declarations; otherwise it
			// starts empty and nothing counts as declared yet. AddInstancePaths appends each path
			// it declares, so a path reached twice in one run is declared once.
			string stDeclared = varDeclObject is ITextVarDeclObject ? ((ITextVarDeclObject)varDeclObject).TextDocument.Text : string.Empty;
			foreach (ISignature signature in context.AllSignatures)
			{
				// Only programs are roots; function blocks are reached through the instances the
				// programs hold. Example: program PLC_PRG holding fb1 of type FB_A, which has
				// persistent x, gives "PLC_PRG.fb1.x".
				if (signature.POUType == Operator.PROGRAM)
					AddInstancePaths(context, signature, signature.OrgName, varDeclObject, ref stDeclared, 0);
			}
			// Stored, so that the open editor shows the object anew.
			SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
		}

		/// <summary>The instance's persistent variables, then those of the function block instances in it.</summary>
		private static void AddInstancePaths(IPreCompileContext context, ISignature signature, string stPath, IVarDeclObject varDeclObject, ref string stDeclared, int nDepth)
		{
			// A function block that (wrongly) holds an instance of itself would never end.
			if (nDepth > 32)
				return;
			foreach (IVariable var in signature.All)
			{
				string stInstancePath = stPath + "." + var.OrgName;
				if (var.HasFlag(VarFlag.Persistent))
				{
					// The lookbehind rejects a match preceded by a letter, digit, underscore or
					// dot, so "PLC_PRG.x" is not found inside "MAIN.PLC_PRG.x". The path must be
					// followed by optional whitespace and a colon, so only declarations count, and
					// the match ignores case.
					if (!System.Text.RegularExpressions.Regex.IsMatch(stDeclared, @"(?<![\w.])" + System.Text.RegularExpressions.Regex.Escape(stInstancePath) + @"\s*:", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
					{
						varDeclObject.Declare(new MyVarDeclaration(stInstancePath, var, var.OrgName));
						// Appended in the same "path:" form that the pattern above looks for.
						stDeclared += "\n" + stInstancePath + ":";
					}
					// A persistent variable is declared as a whole; even if it is a function block
					// instance, its members are not walked.
					continue;
				}
				// The type is looked up by its text name; only function block types are descended
				// into, with the path extended by this variable's name.
				ISignature fbSignature = var.Type != null ? context.GetSignature(var.Type.ToString()) : null;
				if (fbSignature != null && fbSignature.POUType == Operator.FUNCTION_BLOCK)
					AddInstancePaths(context, fbSignature, stInstancePath, varDeclObject, ref stDeclared, nDepth + 1);
			}
		}

		/// <summary>The application above the object, Guid.Empty where it is in none.</summary>
		private static Guid GetApplicationGuid(int nProjectHandle, Guid objectGuid)
		{
			// Climbs the parent chain until an application object is found or the root's empty
			// parent guid ends the loop.
			for (Guid guid = objectGuid; guid != Guid.Empty; )
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
				if (typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(mos.ObjectType))
					return guid;
				guid = mos.ParentObjectGuid;
			}
			return Guid.Empty;
		}

		#endregion
	}

	/// <summary>
	/// Supplies the declaration text for one instance path: a global, retain and persistent
	/// variable flagged as an instance path, with the full path as its name.
	/// </summary>
	internal class MyVarDeclaration : IVarDeclaration3
	{
		private string _stInstancePath;
		private IVariable _var;
		private string _stName;
		internal MyVarDeclaration(string stInstancePath, IVariable var, string stName)
		{
			_stInstancePath = stInstancePath;
			_var = var;
			_stName = stName;
		}

		#region IVarDeclaration Members

		public string[] Pragmas
		{
			get { return null; }
		}

		public VarDeclarationScope Scope
		{
			get { return VarDeclarationScope.Global; }
		}

		public string Name
		{
			get { return _stInstancePath; }
		}

		public string Type
		{
			// A variable without a type is declared as BOOL.
			get { return _var.Type != null ? _var.Type.ToString() : "BOOL"; }
		}

		public string InitValue
		{
			// No initial value is given where the variable has none.
			get { return _var.Initial != null ? _var.Initial.ToString() : null; }
		}

		public string Address
		{
			get { return null; }
		}

		public string Comment
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InstPathComment"); }
		}

		public VarDeclarationFlags Flags
		{
			get { return VarDeclarationFlags.Retain | VarDeclarationFlags.Persistent; }
		}

		#endregion

		#region IVarDeclaration2 Members

		public bool Implicit
		{
			get { return false; }
		}

		#endregion

		#region IVarDeclaration3 Members

		public bool InstancePath
		{
			get { return true; }
		}

		#endregion
	}
}
