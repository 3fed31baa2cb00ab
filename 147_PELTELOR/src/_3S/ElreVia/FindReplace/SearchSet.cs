/*
 * Holds the objects chosen for a find or replace run, each keyed by project handle and object GUID
 * and carrying an optional list of source ranges. Filters add entries through Put and drop them
 * through Remove. GetBlocks turns one entry into searchable text blocks and caches the result for
 * the last object asked, and both Put overloads clear that cache.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;


namespace PELTELOR.ElreVia.FindReplace {
	/// <summary>
	/// List of objects to include in search and replace actions. The search filter selects the objects.
	/// </summary>
	public class SearchSet {
		/// <summary>
		/// Holds at most one entry per project handle and GUID pair, because both Put overloads
		/// reuse an entry that FindItem finds.
		/// </summary>
		private LList<Item> _list = new LList<Item>();

		internal void Remove(int projectHandle, Guid objectGuid) {
			for (int a = _list.Count - 1; a >= 0; a--) {
				if (projectHandle == _list[a].ProjectHandle && objectGuid == _list[a].ObjectGuid) {
					_list.RemoveAt(a);
					return;
				}
			}
		}

		internal void Put(IMetaObjectStub mos, IEnumerable<SourceRange> selection) {
			if (mos == null) {
				throw new ArgumentNullException("mos");
			}
			Item ditem = FindItem(mos.ProjectHandle, mos.ObjectGuid);
			if (ditem == null) {
				ditem = new Item(mos.ProjectHandle, mos.ObjectGuid);
				_list.Add(ditem);
			}
			// Putting an object that is already listed keeps its position but replaces its
			// selection. A null selection means the whole object.
			ditem.Selection = selection;
			// A stub gives no loaded object, so this clears the one held by an earlier Put.
			// GetBlocks then reads the object through the object manager.
			ditem.MetaObject = null;
			InvalidateCache();
		}

		internal void Put(IMetaObject metaObject, IEnumerable<SourceRange> selection) {
			if (metaObject == null) {
				throw new ArgumentNullException("metaObject");
			}
			Item ditem = FindItem(metaObject.ProjectHandle, metaObject.ObjectGuid);
			if (ditem == null) {
				ditem = new Item(metaObject.ProjectHandle, metaObject.ObjectGuid);
				_list.Add(ditem);
			}
			ditem.Selection = selection;
			ditem.MetaObject = metaObject;
			InvalidateCache();
		}
		private Item FindItem(int projectHandle, Guid objectGuid) {
			foreach (Item o in _list) {
				if (o.ProjectHandle == projectHandle && o.ObjectGuid == objectGuid) {
					return o;
				}
			}
			return null;
		}
		internal int ObjectCount {
			get { return _list.Count; }
		}
		
		internal IMetaObjectStub GetObject(int index) {
			return SystemInstances.ObjectMgr.GetMetaObjectStub(_list[index].ProjectHandle, _list[index].ObjectGuid);
		}
		
		private class Item {
			internal Item(int projectHandle, Guid objectGuid) {
				ProjectHandle = projectHandle;
				ObjectGuid = objectGuid;
			}
			internal int ProjectHandle { get; private set; }
			internal Guid ObjectGuid { get; private set; }
			internal IEnumerable<SourceRange> Selection { get; set; }
			internal IMetaObject MetaObject { get; set; }
		}

		IMetaObjectStub _cachedObject;
		SearchableTextBlock[] _cachedTextBlocks;
		
		
		/// <summary>
		/// Asking for the same project handle and GUID again returns the same array without
		/// rebuilding it.
		/// </summary>
		internal SearchableTextBlock[] GetBlocks(IMetaObjectStub mos) {
			if (mos == null) {
				throw new ArgumentNullException("mos");
			}
			if (_cachedObject != null && _cachedObject.ProjectHandle == mos.ProjectHandle
				&& _cachedObject.ObjectGuid == mos.ObjectGuid && _cachedTextBlocks != null) {
				return _cachedTextBlocks;
			}
			LList<SearchableTextBlock> blocks = new LList<SearchableTextBlock>();
			for (int i = 0; i < _list.Count; ++i) {
				if (mos.ProjectHandle == _list[i].ProjectHandle && mos.ObjectGuid == _list[i].ObjectGuid) {
					IMetaObject mo = _list[i].MetaObject;
					if (mo == null) {
						mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
					}
					// Searching only a selection needs IFindReplace2. Without it, an error message
					// is shown and this entry adds no blocks.
					if (_list[i].Selection != null) {
						IFindReplace2 fr2 = mo.Object as IFindReplace2;
						if (fr2 == null) {
							SystemInstances.Engine.MessageService.Error(Strings.SelectionOnlyNotSupported);
						} else {
							foreach (SourceRange sr in _list[i].Selection) {
								SearchableTextBlock[] stbs = fr2.GetSearchableTextBlocks(sr.Position, sr.Length);
								if (stbs != null) {
									blocks.AddRange(stbs);
								}
							}
						}
					} else if (mo.Object is IFindReplace) {
						SearchableTextBlock[] stbs = ((IFindReplace) mo.Object).GetSearchableTextBlocks();
						if (stbs != null) {
							blocks.AddRange(stbs);
						}
					}
					// Remove empty (re)placements
					for (int a = blocks.Count - 1; a >= 0; --a) {
						// Blocks whose Text is null are kept. Only blocks with zero-length text
						// are removed.
						if (blocks[a].Text != null && blocks[a].Text.Length == 0) {
							blocks.RemoveAt(a);
						}
					}
				}
			}
			// The result is cached even when no entry matched. An object that is not in the set
			// then yields an empty array until the next Put.
			_cachedObject = mos;
			_cachedTextBlocks = blocks.ToArray();
			return _cachedTextBlocks;
		}

		private void InvalidateCache() {
			_cachedObject = null;
			_cachedTextBlocks = null;
		}
	}
}
