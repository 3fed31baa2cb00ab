using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceEditorIOLink.Editor;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Services
{
	/// <summary>Reads one parameter (index, subindex) of the device; the answer goes to the callback.</summary>
	public class ReadParameterService : ParameterService
	{
		public ReadParameterService(int index, int subindex, object sender, ParameterServiceCallback callback)
			: base(IOLinkServices.ReadCommand, index, subindex, sender, callback)
		{
		}

		/// <summary>Reads the variable instance's value; the instance is the callback's sender.</summary>
		public ReadParameterService(VariableInstance variableInstance, ParameterServiceCallback callback)
			: this(variableInstance.Index, variableInstance.Subindex, variableInstance, callback)
		{
		}

		/// <summary>
		/// One read for each node's variable that may be read; an element whose subindex can't be
		/// accessed alone is read with its whole variable (subindex 0). Each variable is read once.
		/// </summary>
		internal static List<IIOLinkService> FromNodeList(List<VariableNode> nodes, VariableInstanceList variableInstances, ParameterServiceCallback callback)
		{
			List<IIOLinkService> services = new List<IIOLinkService>();
			foreach (VariableInstance instance in ParameterService.Instances(nodes, variableInstances, AccessRightsT.wo))
				services.Add(new ReadParameterService(instance, callback));
			return services;
		}
	}

	/// <summary>Writes one parameter (index, subindex) of the device with the given bytes.</summary>
	public class WriteParameterService : ParameterService
	{
		public WriteParameterService(int index, int subindex, object sender, ParameterServiceCallback callback, byte[] data)
			: base(IOLinkServices.WriteCommand, index, subindex, sender, callback)
		{
			Data = data;
		}

		/// <summary>Writes the variable instance's current value; the instance is the callback's sender.</summary>
		public WriteParameterService(VariableInstance variableInstance, ParameterServiceCallback callback)
			: this(variableInstance.Index, variableInstance.Subindex, variableInstance, callback, variableInstance.GetRawValue())
		{
		}

		/// <summary>
		/// One write for each node's variable that may be written; an element whose subindex can't
		/// be accessed alone is written with its whole variable (subindex 0). Each variable is written once.
		/// </summary>
		internal static List<IIOLinkService> FromNodeList(List<VariableNode> nodes, VariableInstanceList variableInstances, ParameterServiceCallback callback)
		{
			List<IIOLinkService> services = new List<IIOLinkService>();
			foreach (VariableInstance instance in ParameterService.Instances(nodes, variableInstances, AccessRightsT.ro))
				services.Add(new WriteParameterService(instance, callback));
			return services;
		}
	}

	public partial class ParameterService
	{
		/// <summary>The nodes' variable instances, without those of the excluded access right, each once.</summary>
		internal static List<VariableInstance> Instances(List<VariableNode> nodes, VariableInstanceList variableInstances, AccessRightsT excluded)
		{
			List<VariableInstance> instances = new List<VariableInstance>();
			foreach (VariableNode node in nodes)
			{
				VariableInstance instance = node.variableInstance;
				if (instance.Subindex > 0 && !instance.SubindexAccessSupported)
					instance = variableInstances.GetInstance(instance.Id, 0) ?? instance;
				if (instance.AccessRights == excluded || instances.Contains(instance))
					continue;
				instances.Add(instance);
			}
			return instances;
		}
	}
}
