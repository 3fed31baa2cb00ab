using System;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.FindReplace {
	/// <summary>
	/// Filter to search in user-defined areas (e.g. all POUs, but no VARs).
	/// </summary>
	[TypeGuidAttribute("{876940C9-7905-43f1-A8DF-CB35499E91A2}")]
	[StorageVersionAttribute("3.3.0.0")]
	public class UserDefinedSearchFilter : AbstractSearchFilter {
		/// <summary>
		/// The persistent name of the filter.
		/// </summary>
		[StorageVersionAttribute("3.3.0.0")]
		[DefaultSerialization("Name")]
		string _stName;
		/// <summary>
		/// The object types which should be searched in.
		/// </summary>
		[StorageVersionAttribute("3.3.0.0")]
		[DefaultSerialization("ObjectTypes")]
		Guid[] _objectTypes = new Guid[0];
		/// <summary>
		/// The name filter which applies on to the search operation.
		/// </summary>
		[StorageVersionAttribute("3.3.0.0")]
		[DefaultSerialization("NameFilter")]
		string _stNameFilter = string.Empty;

		/// <summary>
		/// Gets or sets the name of the search filter.
		/// </summary>
		public override string PersistentName {
			// UserDefinedSearchFilters finds and removes filters by this value. It may be null,
			// and DisplayName then builds a text of its own.
			get { return _stName; }
			set {
				_stName = value;
			}
		}

		/// <summary>
		/// Gets the display name of the search filter.
		/// </summary>
		public override string DisplayName {
			get {
				string disp = PersistentName;
				// With no name, the text is built from the name filter and the type names, for
				// example "Filter: 'Main*' Types: Program, Function". Type GUIDs without a
				// registered factory are left out.
				if (disp == null) {
					LStringBuilder builder = new LStringBuilder();
					string filter = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Filter");
					string types = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Types");
					builder.AppendFormat("{0}: '{1}' {2}: ", filter, _stNameFilter, types);
					bool first = true;
					foreach (Guid guid in _objectTypes) {
						IObjectFactory factory = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactory(guid);
						if (factory != null) {
							if (first) {
								first = false;
							} else {
								builder.Append(", ");
							}
							builder.Append(factory.Name);
						}
					}
					disp = builder.ToString();
				}
				return disp;
			}
		}

		/// <summary>
		/// Called to select an object for search.
		/// </summary>
		/// <param name="mos">Reference to a meta object stub that holds management information, and general 
		/// information about the variables declared in the manageable object. The method decides if the manageable
		/// object is included in the search. If so, it adds the object to the searchset.</param>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public override void Fill(IMetaObjectStub mos, SearchSet searchSet) {
			if (mos == null) {
				throw new ArgumentNullException("mos");
			}
			bool accept = false;
			// One object type can have several factories. The object is accepted if the type GUID
			// of any one of them is in _objectTypes. An empty _objectTypes accepts nothing.
			IObjectFactory[] factories = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactories(mos.ObjectType);
			Debug.Assert(factories != null);
			foreach (IObjectFactory factory in factories) {
				Guid guid = TypeGuidAttribute.FromObject(factory).Guid;
				if (Array.IndexOf(_objectTypes, guid) >= 0) {
					accept = true;
					break;
				}
			}
			// An empty name filter accepts every name of the chosen types.
			if (accept && _stNameFilter.Length > 0) {
				// "?" becomes one arbitrary character and "*" any run of characters. All other
				// characters are matched literally. The pattern has no anchors, so "Main*"
				// becomes "Main.*" and also matches "MyMainProg".
				string rx = Regex.Escape(_stNameFilter).Replace(@"\?", ".").Replace(@"\*", ".*");
				Regex filter = new Regex(rx, RegexOptions.IgnoreCase | RegexOptions.Singleline);
				accept = filter.IsMatch(mos.Name);
			}
			if (accept) {
				base.AcceptObject(mos, searchSet, null);
			}
		}

		/// <summary>
		/// Called to select an object for search.
		/// </summary>
		/// <param name="metaObject">Reference to a meta object that holds management information, and the manageable object.
		/// The method decides if the manageable object is included in the search. If so, it adds the object to the searchset.</param>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public override void Fill(IMetaObject metaObject, SearchSet searchSet) {
			if (metaObject == null) {
				throw new ArgumentNullException("metaObject");
			}
			bool accept = false;
			// Factories are found by the runtime type of the loaded object, not by the declared
			// type in a stub.
			IObjectFactory[] factories = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactories(metaObject.Object.GetType());
			Debug.Assert(factories != null);
			foreach (IObjectFactory factory in factories) {
				Guid guid = TypeGuidAttribute.FromObject(factory).Guid;
				if (Array.IndexOf(_objectTypes, guid) >= 0) {
					accept = true;
					break;
				}
			}
			if (accept && _stNameFilter.Length > 0) {
				string rx = Regex.Escape(_stNameFilter).Replace(@"\?", ".").Replace(@"\*", ".*");
				Regex filter = new Regex(rx, RegexOptions.IgnoreCase | RegexOptions.Singleline);
				accept = filter.IsMatch(metaObject.Name);
			}
			if (accept) {
				base.AcceptObject(metaObject, searchSet, null);
			}
		}
		
		/// <summary>
		/// Called to select the objects for search (and put them in the search set).
		/// </summary>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public override void Fill(SearchSet searchSet) {
			IProject activeProject = SystemInstances.Engine.Projects.PrimaryProject;
			if (activeProject != null) {
				Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(activeProject.Handle);
				Debug.Assert(guids != null);
				foreach (Guid guid in guids) {
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(activeProject.Handle, guid);
					Debug.Assert(mos != null);
					// This goes through the virtual Fill overload, so type and name filtering
					// apply to every project object.
					Fill(mos, searchSet);
				}
			}
		}
		
		/// <summary>
		/// Gets an array of the object type GUIDs to filter on.
		/// </summary>
		public Guid[] ObjectTypes {
			get {
				// The caller gets a copy, so changing the returned array does not change the
				// filter.
				Guid[] guids = new Guid[_objectTypes.Length];
				Array.Copy(_objectTypes, guids, _objectTypes.Length);
				return guids;
			}
			set {
				if (value == null) {
					throw new ArgumentNullException();
				}
				// The filter keeps its own copy, so later changes to the caller's array have no
				// effect.
				_objectTypes = new Guid[value.Length];
				Array.Copy(value, _objectTypes, value.Length);
			}
		}
		
		/// <summary>
		/// Gets or sets the name filter.
		/// </summary>
		public string NameFilter {
			get { return _stNameFilter; }
			set {
				if (value == null) {
					throw new ArgumentNullException();
				}
				// The value is trimmed, so a filter of only whitespace becomes empty and then
				// means no name filtering.
				_stNameFilter = value.Trim();
			}
		}
	}
	
	/// <summary>
	/// Filters are keyed by PersistentName and searched linearly. AddFilter does not reject
	/// duplicate names: GetFilter returns the first match and RemoveFilter removes the last.
	/// </summary>
	internal class UserDefinedSearchFilters {
		private LList<UserDefinedSearchFilter> _filters = new LList<UserDefinedSearchFilter>();

		public string[] FilterNames {
			get {
				string[] filterNames = new string[_filters.Count];
				for (int a = 0; a < _filters.Count; a++) {
					filterNames[a] = _filters[a].PersistentName;
				}
				return filterNames;
			}
		}
		
		public UserDefinedSearchFilter GetFilter(string stFilter) {
			for (int a = 0; a < _filters.Count; a++) {
				if (stFilter == _filters[a].PersistentName) {
					return _filters[a];
				}
			}
			return null;
		}

		public void RemoveFilter(string stFilter) {
			for (int a = _filters.Count - 1; a >= 0; a--) {
				if (stFilter == _filters[a].PersistentName) {
					_filters.RemoveAt(a);
					return;
				}
			}
		}
		
		public void AddFilter(UserDefinedSearchFilter filter) {
			_filters.Add(filter);
		}
		
		public UserDefinedSearchFilter[] Filters {
			// This returns a new array, so changing it does not change the stored list. Setting
			// the property replaces all filters.
			get { return _filters.ToArray(); }
			set {
				_filters.Clear();
				_filters.AddRange(value);
			}
		}
		
	}
}
