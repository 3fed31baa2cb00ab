/*
 * Hosts a diff viewer for a transition's implementation and presents it as a transition-level
 * embedded diff viewer. Initialize passes the given viewer, both sides' handles and GUIDs, and a
 * transfer callback to a shared helper, which returns an IEmbeddedDiffViewer2. Initialize then
 * docks that viewer's control inside this one. Every other member except EmbeddedControl and
 * Dispose passes straight through to the wrapped viewer, so Initialize must run before them.
 */
namespace PELTELOR.ElreVia.TransitionEditor
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;
	
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.Core.Printing;	
	using PELTELOR.ElreVia.OnlineUI;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Breakpoints;
	using PELTELOR.ElreVia.ProjectCompare;
	using PELTELOR.ElreVia.TransitionObject;
	using PELTELOR.ElreVia.ImplementationObject;

	[TypeGuid("{DB2373D1-8B63-4a41-B9F1-460A8EF7F7E0}")]
	public class TransitionEmbeddedDiffViewer : UserControl, ITransitionEmbeddedDiffViewer, IEmbeddedDiffViewer2, IEmbeddedDiffViewer
	{
		#region Fields

		private static readonly Guid GUID_EMBEDDEDDIFFVIEWERHELPER = new Guid("{4495E454-1760-490D-8F5D-0322A0DD3BBF}");

		/// <summary>
		/// Created on the first Value access and shared by all instances; Lazy's default mode makes
		/// this creation thread-safe, and caches and rethrows an exception from the factory on
		/// every later access.
		/// </summary>
		internal static readonly Lazy<IMultiEmbeddedDiffViewerHelper> HELPER = new Lazy<IMultiEmbeddedDiffViewerHelper>
			(() => (IMultiEmbeddedDiffViewerHelper)ComponentManager.Singleton.InstanceFactory.CreateInstance(GUID_EMBEDDEDDIFFVIEWERHELPER, null));

		/// <summary>
		/// Wrapped viewer returned by the helper in Initialize; it stays null before that, and the
		/// forwarding members then fail with NullReferenceException.
		/// </summary>
		private IEmbeddedDiffViewer2 _implementationDiffViewer;

		/// <summary>
		/// Disposed together with this control when Dispose is called with disposing set to true.
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		#endregion

		#region Constructor

		public TransitionEmbeddedDiffViewer()
		{
			InitializeComponent();
		}
		
		#endregion

		#region ITransitionEmbeddedDiffViewer implementation

		public void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, IEmbeddedDiffViewer implementationDiffViewer)
		{
			// The viewer is the only argument checked; the handles and GUIDs of both sides go to
			// the helper together with the transfer callback.
			if(implementationDiffViewer == null)
			{
				throw new ArgumentNullException("implementationDiffViewer");
			}

			_implementationDiffViewer = HELPER.Value.WrapEmbeddedToVersion2IfNeeded(implementationDiffViewer, nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, TransferImplementationEmbeddedObject);

			// Fill docking lets the inner viewer's control cover this whole control.
			_implementationDiffViewer.EmbeddedControl.Dock = DockStyle.Fill;
			this.Controls.Add(_implementationDiffViewer.EmbeddedControl);
		}
		
		/// <summary>
		/// Callback given to the helper: it clones the source transition's implementation and sets
		/// the clone on the destination, so the destination gets its own copy. A cast throws
		/// InvalidCastException if either object lacks the needed transition interface or the
		/// implementation is not ICloneable.
		/// </summary>
		private static void TransferImplementationEmbeddedObject(IObject sourceObject, IObject destObject)
		{
			ITransitionObject sourceTransition = (ITransitionObject)sourceObject;
			ITransitionObject2 destTransition = (ITransitionObject2)destObject;

			IImplementationObject implementation = sourceTransition.Implementation;
			IImplementationObject clone = (IImplementationObject)((ICloneable)implementation).Clone();

			destTransition.SetImplementation(clone);
		}

		public void UpdateContents(bool bOpposeChanges)
		{
			_implementationDiffViewer.UpdateContents(bOpposeChanges);
		}

		/// <summary>
		/// Forwards the commit flag unchanged; whether changes are written is decided by the
		/// wrapped viewer.
		/// </summary>
		public void Finish(bool bCommit)
		{
			_implementationDiffViewer.Finish(bCommit);
		}
		
		#endregion

		#region IEmbeddedDiffViewer implementation

		/// <summary>
		/// Returns this control, which hosts the wrapped viewer's control, rather than that inner
		/// control.
		/// </summary>
		public Control EmbeddedControl
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// The panes come from the wrapped viewer, so they are the inner viewer's own panes, not
		/// this host control.
		/// </summary>
		public Control[] Panes
		{
			get
			{
				return _implementationDiffViewer.Panes;
			}
		}

		#region Diff block handling

		public bool CanNextDiff
		{
			get
			{
				return _implementationDiffViewer.CanNextDiff;
			}
		}

		public void NextDiff()
		{
			_implementationDiffViewer.NextDiff();
		}

		public bool CanPreviousDiff
		{
			get
			{
				return _implementationDiffViewer.CanPreviousDiff;
			}
		}

		public void PreviousDiff()
		{
			_implementationDiffViewer.PreviousDiff();
		}

		#endregion

		#region Accept handling

		public bool CanAcceptBlock
		{
			get
			{
				return _implementationDiffViewer.CanAcceptBlock;
			}
		}

		public void AcceptBlock()
		{
			_implementationDiffViewer.AcceptBlock();
		}

		public bool CanAcceptSingle
		{
			get
			{
				return _implementationDiffViewer.CanAcceptSingle;
			}
		}

		public void AcceptSingle()
		{
			_implementationDiffViewer.AcceptSingle();
		}

		public bool CanAcceptProperties
		{
			get
			{
				return _implementationDiffViewer.CanAcceptProperties;
			}
		}

		public void AcceptProperties()
		{
			_implementationDiffViewer.AcceptProperties();
		}

		#endregion

		public bool CanOpposeChanges
		{
			get
			{
				return _implementationDiffViewer.CanOpposeChanges;
			}
		}

		public string LeftLabel
		{
			get
			{
				return _implementationDiffViewer.LeftLabel;
			}
		}

		public string RightLabel
		{
			get
			{
				return _implementationDiffViewer.RightLabel;
			}
		}

		public bool CanHandleIgnoreWhitespace
		{
			get
			{
				return _implementationDiffViewer.CanHandleIgnoreWhitespace;
			}
		}

		public bool CanHandleIgnoreComments
		{
			get
			{
				return _implementationDiffViewer.CanHandleIgnoreComments;
			}
		}

		public bool CanHandleIgnoreProperties
		{
			get
			{
				return _implementationDiffViewer.CanHandleIgnoreProperties;
			}
		}

		public int AdditionsCount
		{
			get
			{
				return _implementationDiffViewer.AdditionsCount;
			}
		}

		public int DeletionsCount
		{
			get
			{
				return _implementationDiffViewer.DeletionsCount;
			}
		}

		public int ChangesCount
		{
			get
			{
				return _implementationDiffViewer.ChangesCount;
			}
		}

		public bool IsDirty()
		{
			return _implementationDiffViewer.IsDirty();
		}
		
		#endregion

		#region IEmbeddedDiffViewer2 implementation

		/// <summary>
		/// Accept-state changes go to the wrapped viewer, which holds all diff and accept state;
		/// this class keeps none of its own.
		/// </summary>
		public void SetAllAcceptStates(AcceptState acceptState)
		{
			_implementationDiffViewer.SetAllAcceptStates(acceptState);
		}
	
		public AcceptState? CurrentAcceptState
		{
			get
			{
				return _implementationDiffViewer.CurrentAcceptState;
			}
		}
	
		public DiffState? CurrentDiffState
		{
			get
			{
				return _implementationDiffViewer.CurrentDiffState;
			}
		}
	
		public bool IsEverythingAccepted()
		{
			return _implementationDiffViewer.IsEverythingAccepted();
		}
	
		public void SetBlockAcceptState(AcceptState state)
		{
			_implementationDiffViewer.SetBlockAcceptState(state);
		}
		
		public void SetSingleAcceptState(AcceptState state)
		{
			_implementationDiffViewer.SetSingleAcceptState(state);
		}
	
		public DiffDisplayMode CurrentDisplayMode
		{
			get
			{
				return _implementationDiffViewer.CurrentDisplayMode;
			}
		}
	
		public DiffDisplayMode SupportedDisplayModes
		{
			get
			{
				return _implementationDiffViewer.SupportedDisplayModes;
			}
		}
	
		public void SetDisplayMode(DiffDisplayMode mode)
		{
			_implementationDiffViewer.SetDisplayMode(mode);
		}
	
		/// <summary>
		/// The nullable result is passed on as the wrapped viewer returns it.
		/// </summary>
		public int? GetAcceptionCount(DiffState state)
		{
			return _implementationDiffViewer.GetAcceptionCount(state);
		}

		#endregion

		#region IDisposable implementation

		protected override void Dispose(bool disposing)
		{
			// Managed components are released only on an explicit Dispose, not from the finalizer
			// path; the base class then releases the control itself.
			if(disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region InitializeComponent

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransitionEmbeddedDiffViewer));
			
			this.SuspendLayout();
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "TransitionEmbeddedDiffViewer";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
