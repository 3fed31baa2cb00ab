using System;
using System.Resources;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>
	/// Factory class used to create new network language (LD/-FBD/-IL) implementation objects which represent POU's body.
	/// It takes an IDeclarationObject instance as parameter.
	/// </summary>
	[TypeGuid("{29148BEB-8DD2-4bb8-8B77-AB9FE196C1BA}")]
	public class LDImplementationObjectFactory : IImplementationObjectFactory2
	{
		/// <summary>
		/// Factory type guiid
		/// </summary>
		public static Guid Guid
		{
			// Reads the Guid from this class's own TypeGuid attribute, so the two cannot drift
			// apart. Removing the attribute makes index 0 throw.
			get {return ((TypeGuidAttribute)typeof(LDImplementationObjectFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;}
		}

		/// <summary>
		/// Factory name.
		/// </summary>
		public string Name
		{
			get { return _resourceMgr.GetString("LDFactoryName"); }
		}

		/// <summary>
		/// Factory description.
		/// </summary>
		public string Description
		{
			get { return Name; }
		}

		/// <summary>
		/// Small icon
		/// </summary>
		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.NWLObject.Resources.LDSmall.ico"); }
		}

		/// <summary>
		/// Large icon
		/// </summary>
		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		/// <summary>
		/// Create new implementation object
		/// </summary>
		public IImplementationObject Create()
		{
			NWLImplementationObject implObj = new NWLImplementationObject();
			// Same structure as the FBD factory. Only the view mode, the option key and the BOOL
			// typing in case 1 differ.
			implObj.DefaultViewMode = "Ld";
			INetwork nw = new Network();
			implObj.AppendNetwork(nw);

			// Any value other than 1 or 2 leaves the network empty.
			switch (OptionsHelper.DefaultLDNetworkContent)
			{
				case 1:
					{	// false by default
						BoxTreeOperand bto = new BoxTreeOperand();
						// Both the input operand and the output operand get type BOOL with Boolean
						// set. The IOperand2 cast on the next line throws if the created operand
						// lacks that interface.
						bto.Operand.Type = "BOOL";
						(bto.Operand as IOperand2).Boolean = true;
						BoxTreeAssign bta = new BoxTreeAssign();
						Operand operand = new Operand();
						operand.Type = "BOOL";
						operand.Boolean = true;
						bta.Outputs.AppendOutputItem(operand);
						bta.SetInputTree(0, bto);
						nw.AppendTree(bta);
						break;
					}
				case 2:
					{	// box with two operands
						BoxTreeBox box = new BoxTreeBox();
						box.BoxType = "???";
						box.Instance.OperandExpr = "???";
						BoxTreeOperand input1 = new BoxTreeOperand();
						BoxTreeOperand input2 = new BoxTreeOperand();
						box.AppendInputItem(input1);
						box.AppendInputItem(input2);
						nw.AppendTree(box);
						break;
					}
				default:
					break;
			}

			return implObj;
		}

		/// <summary>
		/// Returns bool to check if we need to enable or disable the LD node based on OEM setting
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				// LD is disabled only when the engine is an IEngine3, the OEM key exists, and it
				// is true. In every other case LD stays available.
				if (SystemInstances.Engine is IEngine3 &&
					((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("NWL", "ImplementationDisabledLD") &&
					((IEngine3)SystemInstances.Engine).OEMCustomization.GetBoolValue("NWL", "ImplementationDisabledLD"))
					return false;

				return true;
			}
		}

		#region Private Members
		private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));
		#endregion
	}
}
