using System;
using System.Resources;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>
	/// Factory class used to create new network language (LD/-FBD/-IL) implementation objects which represent POU's body.
	/// It takes an IDeclarationObject instance as parameter.
	/// </summary>
	[TypeGuid("{C2E2244B-C806-41b4-8AD3-7A0E25CE1393}")]
	public class NWLImplementationObjectFactory : IImplementationObjectFactory2
	{
		/// <summary>
		/// Factory type guiid
		/// </summary>
		public static Guid Guid
		{
			// Reads the Guid from this class's own TypeGuid attribute, so the two cannot drift
			// apart. Removing the attribute makes index 0 throw.
			get {return ((TypeGuidAttribute)typeof(NWLImplementationObjectFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;}
		}

		/// <summary>
		/// Factory name.
		/// </summary>
		public string Name
		{
			get { return _resourceMgr.GetString("FBDFactoryName"); }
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
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.NWLObject.Resources.NWLSmall.ico"); }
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
			// The network is attached to the object before it is filled, so trees appended below
			// end up inside the body being returned.
			implObj.DefaultViewMode = "Fbd";
			INetwork nw = new Network();
			implObj.AppendNetwork(nw);

			// OptionsHelper caps the value at 2. Cases 1 and 2 add a tree; 0 or any other value
			// leaves the single network empty.
			switch (OptionsHelper.DefaultFBDNetworkContent)
			{
				case 1:
					{	// load a boolean variable and store it
						BoxTreeOperand bto = new BoxTreeOperand();
						BoxTreeAssign bta = new BoxTreeAssign();
						Operand operand = new Operand();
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
		/// Returns bool to check if we need to enable or disable the FBD node based on OEM setting
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				// FBD is disabled only when the engine is an IEngine3, the OEM key exists, and it
				// is true. In every other case FBD stays available.
				if (SystemInstances.Engine is IEngine3 &&
					((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("NWL", "ImplementationDisabledFBD") &&
					((IEngine3)SystemInstances.Engine).OEMCustomization.GetBoolValue("NWL", "ImplementationDisabledFBD"))
					return false;

				return true;
			}
		}

		#region Private Members
		private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));
		#endregion
	}
}
