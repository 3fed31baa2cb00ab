/*
 * Shared behavior for SFC editor commands: visibility and enablement depend on the static Common
 * state, the large icon falls back to the small one, and every command reports the SFC command
 * category. Subclasses supply Name and may override SmallIcon and Enabled to add their own checks.
 */
using System;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCEditor
{
	public abstract class BaseSFCCommand
	{
		#region IIconCommand Members
		/// <summary>
		/// Always empty, which matches the subclasses' ExecuteBatch methods, each of which rejects
		/// any nonzero argument count.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public string ToolTipText
		{
			get { return this.Name; }
		}

		/// <summary>
		/// In a context menu the command shows only while an SFC editor has focus; anywhere else it
		/// shows only while an SFC object is being edited.
		/// </summary>
		public virtual bool IsVisible(bool bContextMenu)
		{
			if (bContextMenu)
			{
				if (Common.FocusedSFCEditor == null)
					return false;
			}
			else
			{
				if (!Common.IsEditingSFCObject)
					return false;
			}
			return true;
		}

		public abstract string Name
		{
			get;
		}
		/// <summary>
		/// Null unless a subclass overrides SmallIcon.
		/// </summary>
		public virtual System.Drawing.Icon LargeIcon
		{
			get { return SmallIcon; }
		}
		public virtual bool Enabled
		{
			get
			{
				SFCEditor focusedSFCEditor = Common.FocusedSFCEditor;
				if (focusedSFCEditor == null)
					return false;
				
				return true;
			}
		}

		public void AddedToUI()
		{
		}
		public void RemovedFromUI()
		{
		}

		public virtual System.Drawing.Icon SmallIcon
		{
			get { return null; }
		}

		public Guid Category
		{
			get
			{
				return SFCCommandCategory.TypeGuid;
			}
		}
		#endregion

	}
}
