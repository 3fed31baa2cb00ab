using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.FindReplace
{
    /// <summary>
    /// Represents view with Find/Replace replace control in it.
    /// </summary>
	[AssociatedOnlineHelpTopic("core.FindReplace.FindReplace.chm::/findreplace.htm")]
	[TypeGuid("{69D976B2-3E5F-4f0f-983B-E5ECEB488644}")]
	public class ReplaceView : IView, IDoNotSaveEditorWhenFocused
	{
        #region Fields

        /// <summary>
        /// The view owns this single control; Control and Panes both return this same instance.
        /// </summary>
        private ReplaceControl _control = new ReplaceControl();
		#endregion

		#region Constructors

		public ReplaceView()
		{
            _control.Initialize(this);
        }

		#endregion

        #region Methods

        /// <summary>
        /// Any two ReplaceView instances compare equal. GetHashCode hashes the type, so equal
        /// instances keep equal hashes.
        /// </summary>
        public override bool Equals(object obj)
		{
			ReplaceView rv = obj as ReplaceView;
			return rv != null;
		}

		public override int GetHashCode()
		{
			return GetType().GetHashCode();
        }

        #endregion        

        #region IStandardCommandTarget Members

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            return false;
        }

        #endregion

        #region IView Members

        public Control[] Panes
		{
			get
			{
				return new Control[] { _control };
			}
		}

		public Control Control
		{
			get
			{
				return _control;
			}
		}

		public Icon LargeIcon
		{
			get
			{
                return SmallIcon;
            }
		}

		public string Caption
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ReplaceView_Caption");
			}
		}

		public string Description
		{
			get
			{
				return Caption;
			}
		}

		public DockingPosition DefaultDockingPosition
		{
			get
			{
				return DockingPosition.Right;
			}
		}

		public void ExecuteStandardCommand(System.Guid commandGuid)
		{
			// The ReplaceView does not support standard commands.
		}

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), @"PELTELOR.ElreVia.FindReplace.Resources.ReplaceSmall.ico");
            }
		}

		public DockingPosition PossibleDockingPositions
		{
			get 
			{
				return DockingPosition.Top | DockingPosition.Left | DockingPosition.Right | DockingPosition.Bottom | DockingPosition.Float;
			}
		}

        /// <summary>
        /// Updates the replace-new-string text box.
        /// </summary>
        /// <param name="findWhat">The replace-new-string text box string. You use this parameter to pre-specify
        /// the replace-new-string text box string when executings the replace dialogs. If you pass <c>null</c>,
        /// the control tries to determine the replace-new-string text box string itself.</param>
        /// <param name="floatingRectangle">If possible, the floating size of this control is updated. If you pass 
        /// empty rectangle, it will be ignored.</param>
        /// <remarks>
        /// If this object is not currently floating, <paramref name="floatingRectangle"/> is ignored.
        /// </remarks>
        public void UpdateSettings(string findWhat, System.Drawing.Rectangle floatingRectangle)
        {
            // With null, the search text comes from the selection in the front editor. If there is
            // no editor or no object to read, null is passed on to the control.
            if (findWhat == null)
            {
                IEditorView editorView = SystemInstances.Engine.Frame.EditorViewInFront;
                if (editorView != null)
                {
                    long offset;
                    int length;
                    // offset and length go by ref into GetContentString; their values after the
                    // call are not used.
                    editorView.GetSelection(out offset, out length);
                    IMetaObject metaObject = editorView.Editor.GetObjectToRead();
                    if (metaObject != null)
                        findWhat = metaObject.Object.GetContentString(ref offset, ref length, true);
                }
            }

            _control.UpdateSettings(findWhat);

            // Only the height is recomputed; X, Y and Width keep the caller's values.
            if (!floatingRectangle.IsEmpty)
            {
                int minTop = Int32.MaxValue;
                int maxBottom = Int32.MinValue;
                foreach (Control control in _control.Controls)
                {
                    minTop = Math.Min(minTop, control.Top);
                    maxBottom = Math.Max(maxBottom, control.Bottom);
                }
                // The gap above the topmost child is repeated below the lowest one: children
                // spanning Top 8 to Bottom 120 give a height of 128. With no child controls the
                // sum is Int32.MaxValue + Int32.MinValue, which is -1.
                floatingRectangle.Height = maxBottom + minTop;
            }
            // Frames that do not implement IFrame11 leave the floating size unchanged.
            if (!floatingRectangle.IsEmpty && SystemInstances.Engine.Frame is IFrame11)
                ((IFrame11)SystemInstances.Engine.Frame).SetFloatingRectangle(this, floatingRectangle, true);
        }

        public string FindWhat
        {
            get
            {
                return _control.FindWhat;
            }
        }
        #endregion
    }
}
