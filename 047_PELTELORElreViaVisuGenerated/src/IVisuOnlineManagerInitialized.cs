/*
 * Initialize takes an online application GUID, a generated visualization instance and a message
 * manager. WriteVariables and Dispose take no arguments, and the variable preprocessor can only be
 * set.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IVisuOnlineManagerInitialized
	{
		IVariablePreprocessor VariablePreprocessor
		{
			set;
		}
		
		void Initialize(Guid gdOnlineApplication, IGeneratedVisualizationInstance instance, IVisuMessageManager messageManager);
		void WriteVariables();
		void Dispose();
	}

}
