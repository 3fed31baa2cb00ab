/*
 * A flat list of the target profiles that the installation context calculates as possible, shown
 * as TargetProfileNode rows with checked or unchecked icons taken from the context's selection.
 * When the context offers no profiles, three ErrorNode rows with explanatory resource messages
 * fill the list instead. SelectTargetProfile works like component selection: it forwards to the
 * context, reports a failure as a message, refreshes every row, and then fires SelectionChanged.
 * The nodes are read-only, and selection changes happen only through the model.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI.Properties;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	internal class TargetProfileListModel : AbstractTreeTableModel
	{
		#region Private Fields
		
		IPackageInstallationContext _context;

		#endregion

		#region Standard

		internal TargetProfileListModel(IPackageInstallationContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			_context = context;
			UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			
			// A null result and an empty array both lead to the three error rows.
			string[] profiles = _context.CalculatePossibleTargetProfiles();
			if (profiles != null && profiles.Length > 0)
			{
				foreach (string stProfile in profiles)
					UnderlyingModel.AddRootNode(new TargetProfileNode(stProfile, this));
			}
			else
			{
				UnderlyingModel.AddRootNode(new ErrorNode(Resources.NoTargetProfileAvailable1));
				UnderlyingModel.AddRootNode(new ErrorNode(Resources.NoTargetProfileAvailable2));
				UnderlyingModel.AddRootNode(new ErrorNode(Resources.NoTargetProfileAvailable3));
			}
		}

		#endregion

		#region Internal Methods

		internal bool IsTargetProfileSelected(string stProfile)
		{
			// The profile string is passed unchecked; it serves as the key in the context.
			return _context.IsTargetProfileSelected(stProfile);
		}

		internal void SelectTargetProfile(string stProfile, bool bSelect)
		{
			// A failed selection is shown as an error, yet the rows are still refreshed and the
			// event still fires.
			try
			{
				_context.SelectTargetProfile(stProfile, bSelect);
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			// Every row gets a change notification, whichever profile was toggled.
			UpdateAllNodes(UnderlyingModel.Sentinel);
			if (m_SelectionChanged != null)
				m_SelectionChanged(this, EventArgs.Empty);
		}

		#endregion

		#region Internal Events

		/// <summary>
		/// Subscriptions use the same compare-exchange retry loop as the other models' events.
		/// </summary>
		internal event EventHandler SelectionChanged
		{
			add
			{
				EventHandler evtOld;
				EventHandler evtInit;
				EventHandler evtNew;
				evtOld = m_SelectionChanged;
				do
				{
					evtInit = evtOld;
					evtNew = evtInit + value;
					evtOld = System.Threading.Interlocked.CompareExchange<EventHandler>(ref m_SelectionChanged, evtNew, evtInit);
				}
				while (evtOld != evtInit);
			}
			remove
			{
				EventHandler evtOld;
				EventHandler evtInit;
				EventHandler evtNew;
				evtOld = m_SelectionChanged;
				do
				{
					evtInit = evtOld;
					evtNew = evtInit - value;
					evtOld = System.Threading.Interlocked.CompareExchange<EventHandler>(ref m_SelectionChanged, evtNew, evtInit);
				}
				while (evtOld != evtInit);
			}
		}

		#endregion

		#region Private Fields

		EventHandler m_SelectionChanged;

		#endregion

		#region Private Methods

		/// <summary>
		/// All rows here are leaves, so the recursion stops one level below the sentinel; error
		/// rows report no children either.
		/// </summary>
		private void UpdateAllNodes(ITreeTableNode node)
		{
			for (int nIndex = 0; nIndex < node.ChildCount; nIndex++)
			{
				RaiseChanged(new TreeTableModelEventArgs(node, nIndex, node.GetChild(nIndex)));
				UpdateAllNodes(node.GetChild(nIndex));
			}
		}

		#endregion
	}

	internal class TargetProfileNode : ITreeTableNode
	{
		#region Static

		/// <summary>
		/// These bitmaps are separate instances from ComponentNode's, created once for this class.
		/// </summary>
		static Image IMAGE_CHECKED = Bitmap.FromHicon(Resources.Ico_Checked.Handle);
		static Image IMAGE_UNCHECKED = Bitmap.FromHicon(Resources.Ico_Unchecked.Handle);
		
		#endregion

		#region Private Fields
		
		string _stProfile;
		TargetProfileListModel _model;

		#endregion

		#region Standard

		internal TargetProfileNode(string stProfile, TargetProfileListModel model)
		{
			// A null profile is rejected because the string is both the selection key and the
			// displayed label.
			if (stProfile == null)
				throw new ArgumentNullException("stProfile");
			if (model == null)
				throw new ArgumentNullException("model");

			_stProfile = stProfile;
			_model = model;
		}

		#endregion

		#region Internal Properties

		internal string Profile
		{
			get
			{
				return _stProfile;
			}
		}

		#endregion

		#region ITreeTableNode Members

		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex != 0)
				throw new ArgumentOutOfRangeException("nColumnIndex");

			Image oImage;
			// The icon reflects the context's selection at the moment of the call.
			if (_model.IsTargetProfileSelected(_stProfile))
				oImage = IMAGE_CHECKED;
			else
				oImage = IMAGE_UNCHECKED;
			return new IconLabelTreeTableViewCellData(oImage, _stProfile);
		}

		public bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				return null;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// Rows cannot be edited in place; toggling goes through SelectTargetProfile.
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// A profile row has no children, so any swap request is out of range.
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		#endregion
	}
}
