/*
 * Holds the tree-table model behind the import selection tree. The constructor keeps the project
 * handle and the entries and registers one unlabeled column, with a renderer that can show
 * checkboxes and a shared editor. Subclasses decide which children to show through
 * GetChildEntries. They can use GetAllChildEntries, which scans the whole entry list on each call.
 * Factories are looked up once per entry and cached, and GetIcon reads that cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia;

namespace PELTELOR.ElreVia.ObjectCommands
{
	internal abstract class AbstractImportObjectsModel : AbstractTreeTableModel
	{
		protected AbstractImportObjectsModel(int projectHandle, IEnumerable<IPSObjectStreamEntry> entries, bool showCheckboxes)
		{
			ProjectHandle = projectHandle;
			Entries = entries;
			UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, new ImportObjectNodeRenderer(showCheckboxes), ImportObjectNodeEditor.Singleton, false);
		}

		internal int ProjectHandle { get; private set; }
		internal IEnumerable<IPSObjectStreamEntry> Entries { get; private set; }
		internal abstract IEnumerable<IPSObjectStreamEntry> GetChildEntries(ImportObjectNode node, IMetaObject selectedMetaObject);

		internal System.Drawing.Icon GetIcon(IPSObjectStreamEntry entry)
		{
			foreach (IObjectFactory fac in GetObjectFactories(entry))
			{
				// The first factory that has a small icon wins. If no factory has one, the result
				// is null.
				if (fac.SmallIcon != null) return fac.SmallIcon;
			}
			return null;
		}
		
		protected IEnumerable<IPSObjectStreamEntry> GetAllChildEntries(IPSObjectStreamEntry parentEntry)
		{
			// A null parent becomes an empty guid, and the loop below treats that as a request for
			// root entries.
			Guid parentObjectGuid = parentEntry != null
					? parentEntry.MetaObject.ObjectGuid
					: Guid.Empty;
			foreach (IPSObjectStreamEntry entry in Entries)
			{
				// By precedence this reads "parent guid matches OR (no parent given AND entry is
				// root)". So with a null parent, entries whose parent guid is empty also match.
				if (entry.ParentSVNodeGuid == parentObjectGuid ||
					parentObjectGuid == Guid.Empty && entry.IsRoot)
				{
					yield return entry;
				}
			}
		}

		/// <summary>
		/// Caches factory arrays per entry, matching keys through the entry comparer rather than by
		/// reference.
		/// </summary>
		private LDictionary<IPSObjectStreamEntry, IObjectFactory[]> _objectFactories = new LDictionary<IPSObjectStreamEntry, IObjectFactory[]>(PSObjectStreamEntryComparer.Singleton);

		protected IEnumerable<IObjectFactory> GetObjectFactories(IPSObjectStreamEntry entry)
		{
			IObjectFactory[] objFacs;
			_objectFactories.TryGetValue(entry, out objFacs);
			if (objFacs == null)
			{
				objFacs = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactories(entry.Object.GetType());
				// Null from the factory manager is stored as an empty array, so that entry is not
				// queried again.
				if (objFacs == null) objFacs = new IObjectFactory[0];
				_objectFactories[entry] = objFacs;
			}
			return objFacs;
		}

		/// <summary>
		/// Orders ImportObjectNode items by their own CompareTo. Each argument is cast, so any
		/// other type throws.
		/// </summary>
		protected class Comparer : System.Collections.IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
				ImportObjectNode a = (ImportObjectNode)x;
				ImportObjectNode b = (ImportObjectNode)y;
				return a.CompareTo(b);
			}

			#endregion

			internal static readonly Comparer Singleton = new Comparer();
		}
	}
}
