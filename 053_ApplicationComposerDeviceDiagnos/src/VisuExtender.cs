/*
 * Keeps one static map, shared by all VisuExtender instances, from a module-instance Guid to an
 * Int32 and a visu Guid. AddVisu overwrites entries, ClearVisus empties the map, and page-visu
 * requests are answered from it.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Core.Components;

namespace ApplicationComposerDeviceDiagnosis
{
	[TypeGuid("{810CE5EF-3EAB-469E-8105-3881F842C9E9}")]
	public class VisuExtender :  IVisuGeneratorExtender
	{
		static IDictionary<Guid, Tuple<Int32, Guid>> s_CreatedVisus = new Dictionary<Guid, Tuple<Int32, Guid>>();

		public static void AddVisu(Guid gdMio, Int32 nProjVisu, Guid gdVisu)
		{
			s_CreatedVisus[gdMio] = Tuple.Create(nProjVisu, gdVisu);
		}

		public static void ClearVisus()
		{
			s_CreatedVisus.Clear();
		}

		#region IVisuGeneratorExtender Members

		public Boolean GetPageVisuForInstance(IModuleInstance mi, out IVisualObject vo, out bool bResizePageVisu)
		{
			vo = null;
			bResizePageVisu = false;
			// A visu is returned only when all three checks pass. An entry that fails
			// GH.OM.ExistsObject yields false, leaving vo null and bResizePageVisu false.
			if(GH.IsDDGInstance(mi) && s_CreatedVisus.ContainsKey(mi.InstanceGuid) && GH.OM.ExistsObject(s_CreatedVisus[mi.InstanceGuid].Item1, s_CreatedVisus[mi.InstanceGuid].Item2))
			{
				vo = GH.Resolve<IVisualObject>(s_CreatedVisus[mi.InstanceGuid].Item1, s_CreatedVisus[mi.InstanceGuid].Item2);
				return true;
			}
			return false;
		}

		#endregion
	}
}
