/*
 * Models a data source path item for a constant value. The full constructor rejects null inputs,
 * lets the base derive type information from the variable, stores the constant through the
 * address-info factory, and picks an icon and attributes from the variable. The parameterless
 * constructor leaves every field at its default so that deserialization or Duplicate can fill it.
 * The code-generation overrides emit nothing, and the item always reports no access right.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System.Diagnostics;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;
using Variable = PELTELOR.ElreVia.DataSourceObject.CodeGeneration.Variable;

namespace PELTELOR.ElreVia.DataSourceObject
{
	[StorageVersion("3.5.1.0")]
	[System.Diagnostics.DebuggerDisplay("ConstantVariablePathItem: {Name}")]
	[TypeGuid("{D1003FC0-B0D9-433E-B28A-31633903DA87}")]
	public class ConstantVariablePathItem : VariablePathItemBase
	{
		#region Ctors

		/// <summary>
		/// Leaves the base fields unset; Duplicate relies on this and then calls DuplicateBase to
		/// fill them.
		/// </summary>
		public ConstantVariablePathItem()
		{
			//empty ctor, nessessary for serialization
		}

		public ConstantVariablePathItem(WalkCompileContextInfo walkInfo, ISignature optSignature, IVariable variable, string constantValue, string name, string qualifiedName)
			: base(name, qualifiedName)
		{
			if (walkInfo == null) throw new ArgumentNullException("walkInfo");
			if (variable == null) throw new ArgumentNullException("variable");
			if (constantValue == null) throw new ArgumentNullException("addressinfo");

			// Type information comes from the variable, while the value comes from constantValue
			// and is kept as address info, not read from the variable.
			DeriveTypeInformation(walkInfo, optSignature, variable);

			_addrInfo = SerializableAddressInfoFactory.Singleton.CreateConstant(constantValue);

			_stIcon = Utilities.GetIconFromVariable(variable);
			_icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), _stIcon);

			AttributesTransferrer.CopyAttributes(this, variable);
		}

		#endregion

		[Obsolete("Textual language model is no longer up to date. Use FillDeclarations instead")]
		public override void AddDeclarations(StringBuilder sbBranches, StringBuilder sbLeafs, string stPrefix)
		{
			//not used
		}

		internal override void FillDeclarations(List<Variable> result, string prefix)
		{
			//not used
		}

		#region Initialisation Code

		[Obsolete("Textual language model is no longer up to date. Use FillInitCode instead")]
		public override void AddInitcode(StringBuilder sbInit)
		{
			//not used
		}

		internal override void FillInitCode(ISequenceStatement2 result, LanguageModelHelper lmHelp)
		{
			//not used
		}
		#endregion

		#region IDataSourceItem Members

		/// <summary>
		/// The class declares no fields of its own, so DuplicateBase copies all the state there is.
		/// </summary>
		public override IDataSourceItem Duplicate()
		{
			var result = new ConstantVariablePathItem();
			DuplicateBase(result);
			return result;
		}
		#endregion

		public override DataSourceAccessRights AccessRight
		{
			get
			{
				// Fixed regardless of the variable, so a constant never gets read or write access.
				return DataSourceAccessRights.None;
			}
		}
	}
}
