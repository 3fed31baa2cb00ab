using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	/// <summary>
	/// The mapping tables of the SoftMotion pages: which object of the drive each driver variable
	/// of the axis is exchanged with.
	/// </summary>
	public interface IStaticSoftMotionEditor2
	{
		int SetMappingTable(IConnector con, string sTableName, uint uiParamBase, DataGridView dgv);
		void UpdateMappingTable(IConnector con, DataGridView dgvInputs, DataGridView dgvOutputs, ref int iNumberInputs, ref int iNumberOutputs);
		void ReadParamsFromMappingTable(IConnector con, int iNumberParams, uint uiParamBase, DataGridView dgv);
		void ReadMappingParamsFromConfig(IConnector con, int iNumberParams, uint uiParamBase, DataGridView dgv);
		void DoAutoMapping(IConnectorEditorFrame frame, IConnector con, IDeviceObject device);
	}

	/// <summary>
	/// A mapping table of the connector's host parameters: the parameter uiParamBase holds the
	/// number of mappings n, the parameters uiParamBase+1 .. uiParamBase+n the mappings, each named
	/// after its driver variable and valued with the drive's object number. With automatic mapping
	/// (AUTOMATICMAPPING) the tables are read-only and hold the description's default objects.
	/// </summary>
	[SystemInterface("PELTELOR.ElreVia.DeviceEditorSoftMotion.IStaticSoftMotionEditor2")]
	public class StaticSoftMotionEditor : IStaticSoftMotionEditor2
	{
		private const string COL_VARIABLE = "DriverVariable";
		private const string COL_OBJECT = "ObjectNumber";

		/// <summary>
		/// Makes the table's columns and one row a mapping; returns the number of mappings (0
		/// where the connector has no count parameter or it is no number).
		/// </summary>
		public int SetMappingTable(IConnector con, string sTableName, uint uiParamBase, DataGridView dgv)
		{
			dgv.Name = sTableName;
			dgv.AutoGenerateColumns = false;
			dgv.AllowUserToAddRows = false;
			dgv.AllowUserToDeleteRows = false;
			dgv.Columns.Clear();
			dgv.Columns.Add(COL_VARIABLE, Strings.DriverVariable);
			dgv.Columns.Add(COL_OBJECT, Strings.ObjectNumber);
			dgv.Columns[COL_VARIABLE].ReadOnly = true;
			int iNumber = GetNumberOfMappings(con, uiParamBase);
			dgv.Rows.Clear();
			for (int i = 1; i <= iNumber; i++)
			{
				IParameter par = con.HostParameterSet.GetParameter(uiParamBase + i);
				dgv.Rows.Add(par != null ? par.VisibleName : "", "");
			}
			return iNumber;
		}

		private static int GetNumberOfMappings(IConnector con, uint uiParamBase)
		{
			IParameter par = con == null ? null : con.HostParameterSet.GetParameter(uiParamBase);
			if (par == null)
				return 0;
			try
			{
				return (int)Math.Max(0, ParamAccessor.ToLong(par.Value));
			}
			catch
			{
				return 0;
			}
		}

		private static bool IsAutomatic(IConnector con)
		{
			IParameter par = con.HostParameterSet.GetParameter(DeviceParameter.AUTOMATICMAPPING);
			return par != null && ParamAccessor.ToBool(par.Value);
		}

		/// <summary>
		/// Recounts both tables, fills them from the parameters and makes them read-only while
		/// the mapping is automatic.
		/// </summary>
		public void UpdateMappingTable(IConnector con, DataGridView dgvInputs, DataGridView dgvOutputs, ref int iNumberInputs, ref int iNumberOutputs)
		{
			iNumberInputs = SetMappingTable(con, dgvInputs.Name, DeviceParameter.NUMBEROFINPUTSTANDARDMAPPINGS, dgvInputs);
			iNumberOutputs = SetMappingTable(con, dgvOutputs.Name, DeviceParameter.NUMBEROFOUTPUTSTANDARDMAPPINGS, dgvOutputs);
			ReadMappingParamsFromConfig(con, iNumberInputs, DeviceParameter.NUMBEROFINPUTSTANDARDMAPPINGS, dgvInputs);
			ReadMappingParamsFromConfig(con, iNumberOutputs, DeviceParameter.NUMBEROFOUTPUTSTANDARDMAPPINGS, dgvOutputs);
			bool bAutomatic = IsAutomatic(con);
			dgvInputs.ReadOnly = bAutomatic;
			dgvOutputs.ReadOnly = bAutomatic;
		}

		/// <summary>Writes the object numbers of the table's rows into the mapping parameters.</summary>
		public void ReadParamsFromMappingTable(IConnector con, int iNumberParams, uint uiParamBase, DataGridView dgv)
		{
			for (int i = 0; i < iNumberParams && i < dgv.Rows.Count; i++)
			{
				IParameter par = con.HostParameterSet.GetParameter(uiParamBase + i + 1);
				if (par != null)
					par.Value = Convert.ToString(dgv.Rows[i].Cells[COL_OBJECT].Value);
			}
		}

		/// <summary>Shows the object numbers of the mapping parameters in the table's rows.</summary>
		public void ReadMappingParamsFromConfig(IConnector con, int iNumberParams, uint uiParamBase, DataGridView dgv)
		{
			for (int i = 0; i < iNumberParams && i < dgv.Rows.Count; i++)
			{
				IParameter par = con.HostParameterSet.GetParameter(uiParamBase + i + 1);
				dgv.Rows[i].Cells[COL_OBJECT].Value = par != null ? par.Value : "";
			}
		}

		/// <summary>Sets every mapping of the connector back to the object its description gives.</summary>
		public void DoAutoMapping(IConnectorEditorFrame frame, IConnector con, IDeviceObject device)
		{
			foreach (uint uiParamBase in new uint[] { DeviceParameter.NUMBEROFINPUTSTANDARDMAPPINGS, DeviceParameter.NUMBEROFOUTPUTSTANDARDMAPPINGS })
			{
				int iNumber = GetNumberOfMappings(con, uiParamBase);
				for (int i = 1; i <= iNumber; i++)
				{
					IParameter par = con.HostParameterSet.GetParameter(uiParamBase + i);
					if (par != null)
						par.Value = par.DefaultValue;
				}
			}
		}
	}
}
