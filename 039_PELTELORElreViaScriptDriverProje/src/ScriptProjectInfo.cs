/*
 * Exposes a stored project info object to scripts as typed properties, a key/value dictionary and
 * an editable category list, all reading and writing through the object manager. Every read
 * fetches a fresh readable object through GetReadable, and every write opens a Modifyable through
 * GetModifyable, changes it and calls Commit before the using block disposes it, so a write that
 * throws or returns early is released without saving. RawPropertyDictionary converts values
 * between script and native forms and checks each key's value in Verify. CategoryList keeps the
 * ordered category id array and the array of known categories in step. The typed properties are
 * thin calls into these two helpers.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using System.Diagnostics;
using System.Linq;
using static PELTELOR.ElreVia.ScriptDriverProjects.Common;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{

	/// <summary>
	/// Facade from IProjectInfoObject wih conversion between native iec objects and io facade wrapper.
	/// As this object (i.e. ProjectInfoObject) is readonly, the facade object returned Modifyable on all write operations.
	/// </summary>
	class ScriptProjectInfo : IScriptProjectInfoObject, IScriptProjectInfoMarker
	{
		#region Construction

		/// <summary>
		/// Supplies the handle and guid for every fetch from the object manager; no project info
		/// object is cached in this class.
		/// </summary>
		readonly IScriptObject _baseObject;
		/// <summary>
		/// Created once in the constructor and holds a reference back to this instance.
		/// </summary>
		readonly RawPropertyDictionary _rawDict;

		internal ScriptProjectInfo(IScriptObject scriptObject)
		{
			_baseObject = scriptObject;
			_rawDict = new RawPropertyDictionary(this);
		}

		internal IProjectInfoObject GetReadable()
		{
			// Fetched anew on each call, so every getter sees the current stored state, including
			// writes committed just before.
			var meta = SystemInstances.ObjectMgr.GetObjectToRead(_baseObject.handle, _baseObject.guid);
			return (IProjectInfoObject)meta.Object;
		}

		internal Modifyable GetModifyable()
		{
			// Each call opens a separate modification, which the caller must end by Commit or
			// Dispose.
			var meta = SystemInstances.ObjectMgr.GetObjectToModify(_baseObject.handle, _baseObject.guid);
			return new Modifyable(meta);
		}

		#endregion

		/// <summary>
		/// Stores generation options and accessors/wrappers for read/write access to specific properties.
		/// Dispose unlocks project info from modification scope (i.e. explicit Dispose or 'using' block),
		/// changes are set by calls to SetValue or similar functions.
		/// In case of exception no modifications can be commited.
		/// </summary>
		internal class Modifyable : IDisposable
		{
			/// <summary>
			/// Set to null by whichever of Commit or Dispose runs first, so a using block that
			/// commits makes the later Dispose do nothing.
			/// </summary>
			IMetaObject _metaObject;

			internal readonly IProjectInfoObject ProjectInfo;

			internal Modifyable(IMetaObject meta)
			{
				_metaObject = meta;
				// Changes made to this object are kept only if Commit runs.
				ProjectInfo = (IProjectInfoObject)meta.Object;
			}

			public void Dispose()
			{
				if (_metaObject != null)
				{
					// Reached when Commit was not called, for example on an exception or an early
					// return inside a using block; passing false hands the object back without
					// storing its changes.
					SystemInstances.ObjectMgr.SetObject(_metaObject, false, null); // Change nothing on ProjectInfoObject
					_metaObject = null;
				}
			}

			internal void Commit()
			{
				if (_metaObject != null)
				{
					// Passing true stores the changes; clearing the field stops the trailing
					// Dispose from releasing the object a second time.
					SystemInstances.ObjectMgr.SetObject(_metaObject, true, null);
					_metaObject = null;
				}
			}

			/// <summary>
			/// Ordered ids of the categories assigned to the project; may be null when the key was
			/// never set.
			/// </summary>
			internal Guid[] CategoryGuids
			{
				get { return (Guid[])ProjectInfo.GetValue(PROPERTY_LIBRARYCATEGORYIDS); }
				set { ProjectInfo.PutValue(PROPERTY_LIBRARYCATEGORYIDS, value); }
			}

			/// <summary>
			/// Category definitions known to the project, including ancestors added by
			/// EnsureParents; ids in CategoryGuids are resolved against this array.
			/// </summary>
			internal ILibraryCategory[] KnownCategories
			{
				get { return (ILibraryCategory[])ProjectInfo.GetValue(PROPERTY_LIBRARYCATEGORIES); }
				set { ProjectInfo.PutValue(PROPERTY_LIBRARYCATEGORIES, value); }
			}
		}

		#region Properties

		/// <summary>
		/// Get project info option to generate accessor functions (getters/setters)
		/// </summary>
		public bool generate_accessors
		{
			get { return GetReadable().GeneratePropertyAccessorFunctions; }
		}

		/// <summary>
		/// Set project info option to generate accessor functions
		/// </summary>
		/// <param name="generate_accessors">The value to set</param>
		public void change_accessor_generation(bool generate_accessors)
		{
			// Commit must come before the using block ends, otherwise Dispose drops the change.
			using (var mo = GetModifyable())
			{
				mo.ProjectInfo.GeneratePropertyAccessorFunctions = generate_accessors;
				mo.Commit();
			}
		}

		internal const string PROPERTY_COMPANY = "Company";
		public string company
		{
			// A missing key reads as an empty string; assigning null goes through the indexer,
			// which removes the key.
			get { return _rawDict.Get(PROPERTY_COMPANY, ""); }
			set { _rawDict[PROPERTY_COMPANY] = value; }
		}

		internal const string PROPERTY_TITLE = "Title";
		/// <summary>
		/// Title of project info - title of project
		/// </summary>
		public string title
		{
			get { return _rawDict.Get(PROPERTY_TITLE, ""); }
			set { _rawDict[PROPERTY_TITLE] = value; }
		}

		internal const string PROPERTY_VERSION = "Version";
		/// <summary>
		/// Version of project info as System.Version
		/// </summary>
		public object version
		{
			// The stored IVersion comes back as System.Version; the setter accepts IVersion, a
			// string, System.Version or a sequence of two to four integers, all parsed by
			// ParseVersion.
			get { return _rawDict.Get<Version>(PROPERTY_VERSION, null); }
			set { _rawDict[PROPERTY_VERSION] = value; }
		}

		internal const string PROPERTY_RELEASED = "Released";
		/// <summary>
		/// True if project info is marked released. Released means completion of content and ready for utilization as library.
		/// </summary>
		public bool released
		{
			// False when unset; Verify rejects null and converts non-bool values with
			// Convert.ToBoolean.
			get { return _rawDict.Get<bool>(PROPERTY_RELEASED, false); }
			set { _rawDict[PROPERTY_RELEASED] = value; }
		}

		internal const string PROPERTY_LIBRARYCATEGORIES = "LibraryCategories";
		internal const string PROPERTY_LIBRARYCATEGORYIDS = "LibraryCategoryIds";
		/// <summary>
		/// Created lazily by the categories getter; it holds no data, only the back reference.
		/// </summary>
		CategoryList _categories;
		/// <summary>
		/// List of categories - each containing name, id and id of parent category.<br/>
		/// The categories list can be fully modified using RemoveAt, Insert, Add, RemoveAt, etc.
		/// Missing intermediate leaf are auto added.
		/// </summary>
		public IList<ILibCategory> categories
		{
			get
			{
				if (_categories == null)
				{
					_categories = new CategoryList(this);
				}
				return _categories;
			}
		}

		/// <summary>
		/// Live view over the category ids: every member rereads or rewrites the project info, so
		/// nothing is held between calls. Reads map each id to the known category with the same id
		/// and wrap it; writes change the id array and, when adding, put the category and its
		/// missing ancestors into the known categories.
		/// </summary>
		class CategoryList : IList<ILibCategory>
		{
			readonly ScriptProjectInfo _scriptProjectInfo;

			internal CategoryList(ScriptProjectInfo scriptProjectInfo)
			{
				_scriptProjectInfo = scriptProjectInfo;
			}

			public int IndexOf(ILibCategory item)
			{
				var ids = GetReadableCategoryGuids();
				if (ids == null || ids.Length == 0) return -1;

				// Compares with the wrapper's guid, whereas the write members compare the
				// unwrapped Id.
				return Array.IndexOf(ids, item.guid);
			}

			private Guid[] GetReadableCategoryGuids()
			{
				return (Guid[])_scriptProjectInfo.GetReadable().GetValue(PROPERTY_LIBRARYCATEGORYIDS);
			}

			private ILibraryCategory[] GetReadableCategoryList()
			{
				var objs = _scriptProjectInfo.GetReadable().GetValue(PROPERTY_LIBRARYCATEGORIES);
				return (ILibraryCategory[])objs;
			}

			public void Insert(int index, ILibCategory item)
			{
				var rawCat = LibManDriver.Unwrap(item);
				using (var modifyable = _scriptProjectInfo.GetModifyable())
				{
					var ids = modifyable.CategoryGuids;
					if (ids == null || ids.Length == 0)
					{
						// With no ids yet, the index is ignored and the list becomes just this
						// category.
						ids = new Guid[] { rawCat.Id };
					}
					else
					{
						var newList = new List<Guid>(ids);
						int pos = newList.IndexOf(rawCat.Id);
						// Already at the requested position: returning here disposes without
						// Commit, so nothing is written.
						if (pos == index)
						{
							return;
						}
						// Moving an existing id: it is removed first, and if it sat before the
						// target the target shifts left by one. Example: ids [A,B,C], inserting A
						// at 2 gives pos 0, list [B,C], index 1, result [B,A,C]; inserting C at 0
						// gives pos 2, list [A,B], result [C,A,B].
						if (pos >= 0)
						{
							newList.RemoveAt(pos);
							if (pos < index)
							{
								index--;
							}
						}
						newList.Insert(index, rawCat.Id);
						ids = newList.ToArray();
					}
					modifyable.CategoryGuids = ids;

					// known category handling
					EnsureParents(item, rawCat, modifyable);

					modifyable.Commit();
				}
			}

			/// <summary>
			/// Adds rawCat to the known categories when its id is missing there, then walks up the
			/// parent chain adding each ancestor until one whose parent id is already present, or
			/// the chain ends. It only changes the Modifyable passed in; the caller commits.
			/// Example: known [Root], adding Leaf whose parent Mid has parent Root gives [Root,
			/// Leaf, Mid].
			/// </summary>
			public void EnsureParents(ILibCategory item, ILibraryCategory rawCat, Modifyable modifyable)
			{
				var knownCategories = modifyable.KnownCategories;
				// When rawCat is already known nothing is added, even if some of its ancestors are
				// absent.
				if (knownCategories == null || (!knownCategories.Any(cat => cat.Id == rawCat.Id)))
				{
					// add known category to project info, create missing known interim categories too.
					IList<ILibraryCategory> newKnownCategories;
					if (knownCategories != null && knownCategories.Length > 0)
					{
						newKnownCategories = new List<ILibraryCategory>(knownCategories);
					}
					else
					{
						newKnownCategories = new List<ILibraryCategory>();
					}

					ILibCategory cat = item;
					var cur = rawCat;
					while (true)
					{
						newKnownCategories.Add(cur);
						// The check includes entries added during this walk, so the loop stops at
						// the first ancestor already listed.
						if (newKnownCategories.Any(nk => nk.Id == cur.ParentCategoryId))
						{
							break;
						}
						cat = cat.parent;
						// A null parent ends the walk at a root category.
						if (cat == null) break;

						cur = LibManDriver.Unwrap(cat);
					}

					// The new array comes from ProjectInfoServices and is filled from the list
					// before being stored.
					knownCategories = ProjectInfoServices.CreateLibraryCategoryArray(newKnownCategories.Count);
					newKnownCategories.CopyTo(knownCategories, 0);
					modifyable.KnownCategories = knownCategories;
				}
			}

			public void RemoveAt(int index)
			{
				using (var modifyable = _scriptProjectInfo.GetModifyable())
				{
					// A missing id list counts as empty, so any index then throws from
					// List.RemoveAt; the known categories are left unchanged.
					var ids = modifyable.CategoryGuids ?? new Guid[0];
					List<Guid> newList;
					if (ids != null)
					{
						newList = new List<Guid>(ids);
					}
					else
					{
						newList = new List<Guid>(0);
					}
					newList.RemoveAt(index);
					ids = newList.ToArray();
					modifyable.CategoryGuids = ids;
					modifyable.Commit();
				}
			}

			public ILibCategory this[int index]
			{
				get
				{
					// Takes the id at index, then scans the known categories for the matching
					// entry; an id without one throws IndexOutOfRangeException.
					var ids = GetReadableCategoryGuids() ?? new Guid[0];
					var id = ids[index];
					var readableCats = GetReadableCategoryList();
					foreach (var rCat in readableCats)
					{
						if (rCat.Id == id)
						{
							return LibManDriver.Wrap(rCat);
						}
					}
					throw new IndexOutOfRangeException("Project Inconsistency: Category not found!");
				}
				set
				{
					using (var modifyable = _scriptProjectInfo.GetModifyable())
					{
						var rawCat = LibManDriver.Unwrap(value);
						var ids = modifyable.CategoryGuids ?? new Guid[0];
						// Writes into the array taken from the Modifyable, then stores it back; an
						// index past the end throws before anything is committed.
						ids[index] = rawCat.Id;
						EnsureParents(value, rawCat, modifyable);
						modifyable.CategoryGuids = ids;
						modifyable.Commit();
					}
				}
			}

			public void Add(ILibCategory item)
			{
				using (var modifyable = _scriptProjectInfo.GetModifyable())
				{
					var rawCat = LibManDriver.Unwrap(item);
					var ids = modifyable.CategoryGuids ?? new Guid[0];
					// An id already present returns without Commit, so the id list never receives
					// duplicates through Add.
					if (Array.IndexOf(ids, rawCat.Id) >= 0)
					{
						return;
					}
					Array.Resize(ref ids, ids.Length + 1);
					ids[ids.Length - 1] = rawCat.Id;
					EnsureParents(item, rawCat, modifyable);
					modifyable.CategoryGuids = ids;
					modifyable.Commit();
				}
			}

			public void Clear()
			{
				using (var modifyable = _scriptProjectInfo.GetModifyable())
				{
					var empty = new Guid[0];
					// Only the id list is emptied; the known categories stay.
					modifyable.CategoryGuids = empty;
					modifyable.Commit();
				}
			}

			public bool Contains(ILibCategory item)
			{
				var ids = GetReadableCategoryGuids();
				if (ids == null || ids.Length == 0) return false;

				return Array.IndexOf(ids, item.guid) >= 0;
			}

			public void CopyTo(ILibCategory[] array, int arrayIndex)
			{
				if (array == null) throw new ArgumentNullException("array");
				if (arrayIndex < 0) throw new ArgumentOutOfRangeException("arrayIndex");

				// CreateLibList throws when any id lacks a known entry, before the target array is
				// touched.
				var lpl = CreateLibList();
				if (lpl != null)
					lpl.CopyTo(array, arrayIndex);
			}

			/// <summary>
			/// Builds wrappers in id order, matching each id by a linear scan of the known
			/// categories; a missing or empty id list gives an empty list.
			/// </summary>
			private List<ILibCategory> CreateLibList()
			{
				var ids = GetReadableCategoryGuids();
				if (ids == null || ids.Length == 0)
				{
					return new List<ILibCategory>(0);
				}
				var readableCats = GetReadableCategoryList();

				var lpl = new List<ILibCategory>(ids.Length);
				foreach (var id in ids)
				{
					bool found = false;
					foreach (var rCat in readableCats)
					{
						if (rCat.Id == id)
						{
							lpl.Add(LibManDriver.Wrap(rCat));
							found = true;
							break;
						}
					}
					if (!found)
						throw new IndexOutOfRangeException("Project Inconsistency: Category not found!");
				}
				return lpl;
			}

			public int Count
			{
				get
				{
					var ids = GetReadableCategoryGuids();
					// Counts ids only, not known categories.
					if (ids == null) return 0;

					return ids.Length;
				}
			}

			public bool IsReadOnly
			{
				get { return false; }
			}

			public bool Remove(ILibCategory item)
			{
				using (var modifyable = _scriptProjectInfo.GetModifyable())
				{
					var rawCat = LibManDriver.Unwrap(item);
					var ids = modifyable.CategoryGuids ?? new Guid[0];
					var pos = Array.IndexOf(ids, rawCat.Id);
					if (pos < 0) return false;

					// Shifts later ids left over the removed one, then drops the last slot.
					// Example: [A,B,C] removing B gives [A,C,C], then [A,C]; the known categories
					// are untouched.
					for (var i = pos; i < ids.Length - 1; i++)
					{
						ids[i] = ids[i + 1];
					}
					Array.Resize(ref ids, ids.Length - 1);
					modifyable.CategoryGuids = ids;
					modifyable.Commit();

					return true;
				}
			}

			public IEnumerator<ILibCategory> GetEnumerator()
			{
				// The list is a snapshot taken now; later changes are not seen by an enumerator
				// already obtained.
				return CreateLibList().GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return CreateLibList().GetEnumerator();
			}
		}

		/// <summary>
		/// Wrapper class for raw IProjectInfoObject,
		/// which converts the object value types to/from iec script types.
		/// </summary>
		class RawPropertyDictionary : IDictionary<string, object>
		{
			/// <summary>
			/// Dictionary view over every key of the project info: reads convert through
			/// ConvertOutValue, writes check through Verify and each runs in its own modification.
			/// </summary>
			readonly ScriptProjectInfo _scriptProjectInfo;

			public RawPropertyDictionary(ScriptProjectInfo scriptProjectInfo)
			{
				_scriptProjectInfo = scriptProjectInfo;
			}

			/// <summary>
			/// A missing key returns defaultValue; otherwise the converted value is cast to T,
			/// which throws when the stored type does not match.
			/// </summary>
			internal T Get<T>(string stKey, T defaultValue)
			{
				object val;
				if (TryGetValue(stKey, out val))
				{
					return (T)ConvertOutValue(stKey, val);
				}
				return defaultValue;
			}

			/// <summary>
			/// Accepts null, IVersion, a version string, System.Version or an enumerable of two to
			/// four items converted by ToInt; an enumerable with fewer than two or more than four
			/// items throws ArgumentOutOfRangeException and any other type ArgumentException.
			/// Strings are tested before IEnumerable because a string is itself enumerable.
			/// Example: [1, 2, 3] becomes Version(1, 2, 3).
			/// </summary>
			private static IVersion ParseVersion(object value)
			{
				if (value == null) return null;
				if (value is IVersion)
				{
					return (IVersion)value;
				}
				if (value is string)
				{
					// version as string
					return ProjectInfoServices.CreateVersion((string)value);
				}
				if (value is Version)
				{
					// System.Version
					return ProjectInfoServices.CreateVersion((Version)value);
				}
				if (value is System.Collections.IEnumerable)
				{
					var e = ((System.Collections.IEnumerable)value).GetEnumerator();
					if (e.MoveNext())
					{
						var v0 = ToInt(e.Current);
						if (e.MoveNext())
						{
							var v1 = ToInt(e.Current);
							if (e.MoveNext())
							{
								var v2 = ToInt(e.Current);
								if (e.MoveNext())
								{
									var v3 = ToInt(e.Current);
									if (e.MoveNext())
									{
										throw new ArgumentOutOfRangeException(Resource1.VersionTupleElementError);
									}
									else
									{
										return ProjectInfoServices.CreateVersion(new Version(v0, v1, v2, v3));
									}
								}
								else
								{
									return ProjectInfoServices.CreateVersion(new Version(v0, v1, v2));
								}
							}
							else
							{
								return ProjectInfoServices.CreateVersion(new Version(v0, v1));
							}
						}
					}
					throw new ArgumentOutOfRangeException(Resource1.VersionTupleElementError);
				}
				throw new ArgumentException(string.Format(Resource1.VersionConversionError, value.GetType().FullName));
			}

			private static int ToInt(object obj)
			{
				if (obj is int) return (int)obj;
				// Convert.ToInt32 accepts other numeric types and numeric strings and throws for
				// values it cannot convert.
				return Convert.ToInt32(obj);
			}

			static ArgumentException CreateTypeError(string stKey, object value)
			{
				return new ArgumentException(string.Format("Invalid argument type {0} for key '{1}'", (value != null ? (object)value.GetType() : (object)"null"), stKey));
			}

			/// <summary>
			/// Checks a script value before it is stored, replacing it through ref with the native
			/// form where needed (IVersion, bool), and throws for a blank key, a wrong type or a
			/// licensing state that would become inconsistent. Some removal paths call it with null
			/// so the same rules apply to clearing a key.
			/// </summary>
			static void Verify(string stKey, ref object value, IProjectInfoObject infoObject)
			{
				// from scripting to native
				if (string.IsNullOrWhiteSpace(stKey))
				{
					throw new ArgumentException("key");
				}

				int iv;
				switch (stKey)
				{
					case PROPERTY_TITLE:
					case PROPERTY_AUTHOR:
					case PROPERTY_COMPANY:
					case PROPERTY_DESCRIPTION:
					case PROPERTY_DEFAULTNAMESPACE:
					case PROPERTY_ACTIVATIONURL:
					case PROPERTY_ACTIVATIONMAIL:

						if (value != null && !(value is string))
						{
							throw CreateTypeError(stKey, value);
						}
						break;

					// Null stays null here, which the indexer setter turns into removing the key.
					case PROPERTY_VERSION:
						value = ParseVersion(value);
						break;
					case PROPERTY_RELEASED:
						if (value == null)
						{
							throw CreateTypeError(stKey, value);
						}
						if (!(value is bool))
						{
							value = Convert.ToBoolean(value);
						}
						break;
					case PROPERTY_ACTIVATEDONGLELICENSING:
						if (value == null)
						{
							throw CreateTypeError(stKey, value);
						}
						if (!(value is bool))
						{
							value = Convert.ToBoolean(value);
						}
						// Both codes must be stored and non-negative before this flag may be
						// written, whether it is set to true or false.
						if (!infoObject.ContainsValue(PROPERTY_FIRMCODE)
						  || !infoObject.ContainsValue(PROPERTY_PRODUCTCODE)
						  || ((int)infoObject.GetValue(PROPERTY_FIRMCODE)) < 0
						  || ((int)infoObject.GetValue(PROPERTY_PRODUCTCODE)) < 0)
						{
							throw new InvalidOperationException(Resource1.DongleActivationInconsistency);
						}
						break;
					case PROPERTY_FIRMCODE:
					case PROPERTY_PRODUCTCODE:
						if (value != null)
						{
							iv = ToInt(value);
						}
						else
						{
							// Null counts as zero only so the range check below passes; negative
							// values are rejected.
							iv = 0;		// For check of range
						}
						if (value != null && iv < 0)
						{
							throw new ArgumentOutOfRangeException("value", value, Resource1.ProductFirmCodeRange);
						}
						// Clearing a code is refused while ActivateDongleLicensing is stored as
						// true.
						if (value == null)
						{
							if ((true.Equals(infoObject.GetValue(PROPERTY_ACTIVATEDONGLELICENSING))))
							{
								throw new InvalidOperationException(Resource1.DongleActivationInconsistency);
							}
						}
						break;
					case PROPERTY_LIBRARYCATEGORIES:
					case PROPERTY_LIBRARYCATEGORYIDS:
						// Category keys are changed only through CategoryList; any set or removal
						// through the dictionary throws here.
						throw new InvalidOperationException(Resource1.PreventDirectLibCatAccess);

					default:
						// Other keys accept null, DateTime, IVersion, string, bool or int; a
						// System.Version becomes an IVersion and any other type throws.
						if (value != null && !(
						  value is DateTime
						  || value is IVersion
						  || value is string
						  || value is bool
						  || value is int))
						{
							if (value is Version)
							{
								value = ProjectInfoServices.CreateVersion((Version)value);
							}
							else
							{
								throw CreateTypeError(stKey, value);
							}
						}
						break;
				}
			}

			/// <summary>
			/// Add is verifying passed arguments and throws exceptions for unrecognized keys or invalid argument type.
			/// </summary>
			/// <param name="key"></param>
			/// <param name="value"></param>
			/// <seealso cref="Verify"/>
			public void Add(string key, object value)
			{
				// Unlike Add of a KeyValuePair, this does not check for an existing key, so it
				// overwrites one.
				using (var mo = _scriptProjectInfo.GetModifyable())
				{
					Verify(key, ref value, mo.ProjectInfo);
					mo.ProjectInfo.PutValue(key, value);
					mo.Commit();
				}
			}

			public bool ContainsKey(string key)
			{
				var ro = _scriptProjectInfo.GetReadable();
				return ro.ContainsValue(key);
			}

			public ICollection<string> Keys
			{
				get
				{
					// Keys come straight from the readable object, unconverted.
					return _scriptProjectInfo.GetReadable().Keys;
				}
			}

			public bool Remove(string key)
			{
				using (var mo = _scriptProjectInfo.GetModifyable())
				{
					if (mo.ProjectInfo.ContainsValue(key))
					{
						// For category keys Verify is called with null only so that it throws;
						// other keys are removed without checks.
						if (key == PROPERTY_LIBRARYCATEGORIES || key == PROPERTY_LIBRARYCATEGORYIDS)
						{
							object value = null;
							Verify(key, ref value, mo.ProjectInfo);
						}
						mo.ProjectInfo.RemoveValue(key);
						mo.Commit();
						return true;
					}
					else
						return false;
				}
			}

			public bool TryGetValue(string key, out object value)
			{
				var ro = _scriptProjectInfo.GetReadable();
				if (ro.ContainsValue(key))
				{
					// Category keys yield the live categories list rather than the stored array.
					value = ConvertOutValue(key, ro.GetValue(key));
					return true;
				}
				else
				{
					value = null;
					return false;
				}
			}

			public ICollection<object> Values
			{
				get
				{
					return CreateKVPList().Select(kp => kp.Value).ToList();
				}
			}

			public object this[string key]
			{
				get
				{
					var ro = _scriptProjectInfo.GetReadable();
					if (ro.ContainsValue(key))
					{
						var ret = ConvertOutValue(key, ro.GetValue(key));
						Debug.Assert(!(ret is Type));
						return ret;
					}
					else
						throw new System.Collections.Generic.KeyNotFoundException();
				}
				set
				{
					using (var mo = _scriptProjectInfo.GetModifyable())
					{
						Verify(key, ref value, mo.ProjectInfo);
						// A null value, after Verify, removes the key instead of storing null.
						if (value == null)
						{
							mo.ProjectInfo.RemoveValue(key);
						}
						else
						{
							mo.ProjectInfo.PutValue(key, value);
						}
						mo.Commit();
					}
				}
			}

			/// <summary>
			/// IVersion becomes System.Version, either category key yields the shared CategoryList,
			/// and anything else is returned as stored.
			/// </summary>
			private object ConvertOutValue(string key, object value)
			{
				var iVersion = value as IVersion;
				if (iVersion != null)
					return iVersion.ToVersion();
				if (key == PROPERTY_LIBRARYCATEGORIES || key == PROPERTY_LIBRARYCATEGORYIDS)
					return _scriptProjectInfo.categories;
				return value;
			}

			public void Add(KeyValuePair<string, object> item)
			{
				string stKey = item.Key;
				object val = item.Value;
				using (var mo = _scriptProjectInfo.GetModifyable())
				{
					if (mo.ProjectInfo.ContainsValue(item.Key))
					{
						// A key that already exists throws before Verify runs.
						throw new ArgumentException();
					}
					Verify(stKey, ref val, mo.ProjectInfo);
					mo.ProjectInfo.PutValue(stKey, val);
					mo.Commit();
				}
			}

			public void Clear()
			{
				using (var mo = _scriptProjectInfo.GetModifyable())
				{
					foreach (var key in mo.ProjectInfo.Keys)
					{
						mo.ProjectInfo.RemoveValue(key);
					}
					mo.Commit();
				}
			}

			public bool Contains(KeyValuePair<string, object> item)
			{
				var ro = _scriptProjectInfo.GetReadable();
				// Compared after conversion, so a stored IVersion matches an equal System.Version.
				return ro.ContainsValue(item.Key) && object.Equals(item.Value, ConvertOutValue(item.Key, ro.GetValue(item.Key)));
			}

			private IEnumerable<KeyValuePair<string, object>> CreateKVPList()
			{
				var ro = _scriptProjectInfo.GetReadable();
				// Select is lazy, but the readable object is fetched once here and used by every
				// key.
				return ro.Keys.Select(
				  key => new KeyValuePair<string, object>(key, ConvertOutValue(key, ro.GetValue(key)))
				);
			}

			public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
			{
				CreateKVPList().ToList().CopyTo(array, arrayIndex);
			}

			public int Count
			{
				get
				{
					var ro = _scriptProjectInfo.GetReadable();
					// Counts all stored keys, including the category keys.
					return ro.Keys.Length;
				}
			}

			public bool IsReadOnly
			{
				get { return false; }
			}

			public bool Remove(KeyValuePair<string, object> item)
			{
				using (var mo = _scriptProjectInfo.GetModifyable())
				{
					// The value is compared after conversion; Verify with null then applies the
					// same rules as clearing that key.
					if (mo.ProjectInfo.ContainsValue(item.Key) && object.Equals(item.Value, ConvertOutValue(item.Key, mo.ProjectInfo.GetValue(item.Key))))
					{
						object value = null;
						Verify(item.Key, ref value, mo.ProjectInfo);
						mo.ProjectInfo.RemoveValue(item.Key);
						mo.Commit();
						return true;
					}
					return false;
				}
			}

			public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
			{
				return CreateKVPList().GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return CreateKVPList().GetEnumerator();
			}
		}
		#endregion

		#region Local constants
		internal const string PROPERTY_AUTHOR = "Author";
		internal const string PROPERTY_DESCRIPTION = "Description";
		internal const string PROPERTY_DEFAULTNAMESPACE = "DefaultNamespace";
		internal const string PROPERTY_ACTIVATEDONGLELICENSING = "ActivateDongleLicensing";
		internal const string PROPERTY_FIRMCODE = "FirmCode";
		internal const string PROPERTY_PRODUCTCODE = "ProductCode";
		internal const string PROPERTY_ACTIVATIONURL = "ActivationUrl";
		internal const string PROPERTY_ACTIVATIONMAIL = "ActivationMail";
		#endregion

		#region Dongle Licencing

		public bool dongle_licencing_active
		{
			get { return _rawDict.Get<bool>(PROPERTY_ACTIVATEDONGLELICENSING, false); }
			set { _rawDict[PROPERTY_ACTIVATEDONGLELICENSING] = value; }
		}

		public int? dongle_licensing_firm_code
		{
			// Missing codes read as null; setting null passes Verify's code branch and removes the
			// key.
			get { return _rawDict.Get<int?>(PROPERTY_FIRMCODE, null); }
			set { _rawDict[PROPERTY_FIRMCODE] = value; }
		}

		public int? dongle_licensing_product_code
		{
			get { return _rawDict.Get<int?>(PROPERTY_PRODUCTCODE, null); }
			set { _rawDict[PROPERTY_PRODUCTCODE] = value; }
		}

		public String dongle_licensing_activation_url
		{
			get { return _rawDict.Get(PROPERTY_ACTIVATIONURL, ""); }
			set { _rawDict[PROPERTY_ACTIVATIONURL] = value; }
		}

		public String dongle_licensing_activation_mail
		{
			get { return _rawDict.Get(PROPERTY_ACTIVATIONMAIL, ""); }
			set { _rawDict[PROPERTY_ACTIVATIONMAIL] = value; }
		}
		#endregion

		#region Additional Properties

		public String author
		{
			get { return _rawDict.Get(PROPERTY_AUTHOR, ""); }
			set { _rawDict[PROPERTY_AUTHOR] = value; }
		}

		public String description
		{
			get { return _rawDict.Get(PROPERTY_DESCRIPTION, ""); }
			set { _rawDict[PROPERTY_DESCRIPTION] = value; }
		}

		public String default_namespace
		{
			get { return _rawDict.Get(PROPERTY_DEFAULTNAMESPACE, ""); }
			set { _rawDict[PROPERTY_DEFAULTNAMESPACE] = value; }
		}

		#endregion
		#region IDictionary ( = generic like)
		/// <summary>
		/// The same RawPropertyDictionary the typed properties use, so both views read and write
		/// the same data.
		/// </summary>
		public IDictionary<string, object> values
		{
			get { return _rawDict; }
		}
		#endregion

		public bool is_project_info
		{
			get { return true; }
		}
	}
}
