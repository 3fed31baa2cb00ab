/*
 * Base for language-model code generation over one data server object. The constructor collects
 * that object's data source sub-objects once, with duplicate GUIDs removed, and caches their names
 * and count for derived generators. The convenience members forward to the container's helper and
 * builder, and they look up language-model GUIDs by name on the data server object.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
	internal abstract class DataserverLanguageModelBase
	{
		protected readonly DataServerObject _dso;
		protected readonly LanguageModelContainer _lmContainer;

		protected readonly IEnumerable<DataSourceObject> _dataSources;
		protected readonly IEnumerable<string> _dataSourceNames;
		protected readonly int _dataSourceCount;

		protected DataserverLanguageModelBase(DataServerObject dso, LanguageModelContainer lmContainer)
		{
			Debug.Assert(dso != null, "dso != null");
			Debug.Assert(lmContainer != null, "lmContainer != null");

			_dso = dso;
			_lmContainer = lmContainer;

			// _dso must already be set here, because CollectDataSources reads _dso.MetaObject.
			_dataSources = CollectDataSources();
			_dataSourceNames = Fun.Map((DataSourceObject source) => source.MetaObject.Name, _dataSources);
			_dataSourceCount = Fun.Count(_dataSources);
		}

		private IEnumerable<DataSourceObject> CollectDataSources()
		{
			List<DataSourceObject> dsObjs = new List<DataSourceObject>();

			// remove duplicates (occur in versioning data) (GUID-Uniqueness)
			SortedSet<System.Guid> soGuids = new SortedSet<System.Guid>();
			foreach (System.Guid gd in _dso.MetaObject.SubObjectGuids)
			{
				soGuids.Add(gd);
			}
			
			// A SortedSet enumerates in ascending GUID order, so the resulting list follows GUID
			// order rather than the order of SubObjectGuids.
			foreach (System.Guid gd in soGuids)
			{
				IMetaObject subObject = SystemInstances.ObjectMgr.GetObjectToRead(_dso.MetaObject.ProjectHandle, gd);
				DataSourceObject dsObj = subObject.Object as DataSourceObject;
				// Sub-objects whose Object is not a DataSourceObject are skipped silently.
				if (dsObj != null)
					dsObjs.Add(dsObj);
			}

			return dsObjs;
		}

		#region Convenience
		protected LanguageModelHelper LMHelp
		{
			get
			{
				return _lmContainer.LMHelp;
			}
		}

		protected ILanguageModelBuilder3 LMBuilder
		{
			get
			{
				return LMHelp.Builder;
			}
		}

		protected T DUP<T>(T expr) where T : IExprement
		{
			return LMHelp.DUP(expr);
		}

		protected System.Guid LMGuid(string name)
		{
			return _dso.LanguageModelGuids[name];
		}
		#endregion
	}
}
