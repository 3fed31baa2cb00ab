using System;
using System.Text;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.Core.SystemInstances;

namespace PELTELOR.ElreVia.GVLEditor
{
	[TypeGuid("{76FAD7FD-C8AB-417e-9A60-67FCA40BAEDA}")]
	public class AddAllInstancePaths : IStandardCommand
	{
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
			get { return Engine.ResourceManager.GetString(typeof(Strings), "Command_AddAllInstancePaths_Name"); }
		}

		public string Description
		{
			get { return Engine.ResourceManager.GetString(typeof(Strings), "Command_AddAllInstancePaths_Desc"); }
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
			// Enabled and visibility use the same check, so the command shows only while a
			// persistent list is edited.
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

		#endregion
	}

	/// <summary>
	/// Describes one generated global declaration for an instance path.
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
			// The declared name is the full instance path, not the variable's own name.
			get { return _stInstancePath; }
		}

		public string Type
		{
			// A variable without a type is declared as BOOL, so every generated declaration always
			// carries a type.
			get { return _var.Type != null ? _var.Type.ToString() : "BOOL"; }
		}

		public string InitValue
		{
			// No initial value yields null rather than an empty string.
			get { return _var.Initial != null ? _var.Initial.ToString() : null; }
		}

		public string Address
		{
			get { return null; }
		}

		public string Comment
		{
			get { return Engine.ResourceManager.GetString(typeof(Strings), "InstPathComment"); }
		}

		public VarDeclarationFlags Flags
		{
			// Declarations are marked both retain and persistent, matching the persistent list
			// they are added to.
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
