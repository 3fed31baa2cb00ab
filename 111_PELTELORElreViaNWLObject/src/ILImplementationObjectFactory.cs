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
	[TypeGuid("{7CED0289-1A1E-4049-AFC8-6B798C73F499}")]
	public class ILImplementationObjectFactory : IImplementationObjectFactory2
	{
		/// <summary>
		/// Factory type guid
		/// </summary>
		public static Guid Guid
		{
			// Reads the Guid from this class's own TypeGuid attribute, so the two cannot drift
			// apart. Removing the attribute makes index 0 throw.
			get {return ((TypeGuidAttribute)typeof(ILImplementationObjectFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;}
		}

		/// <summary>
		/// Factory name.
		/// </summary>
		public string Name
		{
			get { return _resourceMgr.GetString("ILFactoryName"); }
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
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.NWLObject.Resources.ILSmall.ico"); }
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
			implObj.DefaultViewMode = "Il";
			// IL mode is switched on before any line is appended. The network is attached to the
			// object only after it has been filled, unlike in the FBD and LD factories.
			INetworkWithIL nw = new Network();
			nw.ActivateIL(Guid.Empty);
			IILStatement statement = null;
			IILStatement storeStatement = null;

			// Unlike the FBD and LD factories, every branch appends at least one line, so a new IL
			// body always has a statement. 0 and unknown values give one empty line.
			switch (OptionsHelper.DefaultILNetworkContent)
			{
				case 1:
					{	// load a boolean variable and store it
						statement = new ILStatement();
						statement.Operator = "LD";
						// Every statement created here gets Id -1 and an empty PreFix and PostFix.
						statement.Id = -1;
						statement.Operand = new Operand();
						statement.Operand.OperandExpr = "???";
						statement.PostFix = "";
						statement.PreFix = "";

						storeStatement = new ILStatement();
						storeStatement.Operator = "ST";
						storeStatement.Id = -1;
						storeStatement.Operand = new Operand();
						storeStatement.Operand.OperandExpr = "???";
						storeStatement.PostFix = "";
						storeStatement.PreFix = "";

						// Appended in this order so the load comes before the store in the
						// network.
						nw.AppendILLine(statement);
						nw.AppendILLine(storeStatement);
						break;
					}
				case 2:
					{	// call a function
						statement = new ILStatement();
						statement.Operator = "CAL";
						statement.Id = -1;
						statement.Operand = new Operand();
						statement.Operand.OperandExpr = "";
						statement.PostFix = "";
						statement.PreFix = "";
						nw.AppendILLine(statement);
						break;
					}
				case 0:
				default:
					{ // empty
						statement = new ILStatement();
						statement.Operator = "";
						statement.Id = -1;
						statement.Operand = new Operand();
						statement.Operand.OperandExpr = "";
						statement.PostFix = "";
						statement.PreFix = "";
						nw.AppendILLine(statement);
						break;
					}
			}

			implObj.AppendNetwork(nw);

			return implObj;
		}

		/// <summary>
		/// Returns bool to check if we need to enable or disable the IL node based on OEM setting
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				// IL is disabled only when the engine is an IEngine3, the OEM key exists, and it
				// is true. In every other case IL stays available.
				if (SystemInstances.Engine is IEngine3 &&
					((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("NWL", "ImplementationDisabledIL") &&
					((IEngine3)SystemInstances.Engine).OEMCustomization.GetBoolValue("NWL", "ImplementationDisabledIL"))
					return false;

				return true;
			}
		}

		#region Private Members
		private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));
		#endregion
	}
}
