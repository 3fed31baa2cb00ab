using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	/// <summary>
	/// Used to configure classes of the type IAlarmXConfigurationCodeGenerator in <see cref="AlarmConfigurationCodeGenerator"/>
	/// </summary>
	internal interface IAlarmNotifableSTCodeGenerator
	{
		/// <summary>
		/// FB name, i.e. "As_Alarm"
		/// </summary>
		string FbName { get; }

		/// <summary>
		/// Gets the instance name by an index
		/// </summary>
		/// <param name="iIndex">Index of the instance</param>
		/// <returns>Instance name</returns>
		string GetInstanceName(int iIndex);

		/// <summary>
		/// Generates the alarm state machine
		/// </summary>
		/// <param name="codeTables">A list of code tables, normally received from <see cref="AlarmConfigurationCodeGenerator.CodeGenerationStep"/></param>
		/// <returns>the generated code</returns>
		string GenerateCode(List<List<String>> codeTables);
	}
}
