/*
 * Provides the dockable find window, a view whose only pane is a single FindControl that receives
 * the view's settings. UpdateSettings opens or refreshes the window. It saves the editors, takes
 * the search text from the front editor's selection when none is supplied, and passes that text to
 * the control. When a floating rectangle is given, it sizes the rectangle to the control's
 * children before handing it to frames that support it. Equality is by type, so all instances
 * count as the same view.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.FindReplace
{
	[AssociatedOnlineHelpTopic("core.FindReplace.FindReplace.chm::/Find.htm")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/Find_command.htm")]
	[TypeGuid("{EBE76A71-170A-4cb6-B2DA-BE35135A7E48}")]
	public class FindView : IView, IDoNotSaveEditorWhenFocused
	{
		/// <summary>
		/// The control is created with the view and initialized with it in the constructor, so it
		/// exists for the view's whole life.
		/// </summary>
		private FindControl _control = new FindControl();
		
		public FindView()
		{	
			_control.Initialize(this);
		}
		
		#region IView Members

        public override bool Equals(object obj)
        {
            // Any FindView equals any other, which matches GetHashCode below hashing only the
            // type.
            FindView guestView = obj as FindView;
            return guestView != null;
        }

        public override int GetHashCode()
        {
            return this.GetType().GetHashCode();
        }

		/// <summary>
		/// The view accepts no standard commands, and ExecuteStandardCommand correspondingly does
		/// nothing.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			return false;
		}

        public System.Windows.Forms.Control[] Panes
		{
			get
			{
				return new Control[]{_control};
			}
		}

		public System.Windows.Forms.Control Control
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

        /// <summary>
        /// Returns the text, that is displayed on top of the window, as tabpage text and in the
        /// tooltip when the user hovers with the mouse over the tab.
        /// </summary>
        public string Caption
        {
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FindView_Caption");
			}
        }

        public string Description
        {
            get
            {
				return this.Caption;
            }
        }

		public DockingPosition DefaultDockingPosition
		{
			get
			{
				return DockingPosition.Floating;
			}
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
		}

        /// <summary>
        /// Returns the icon that is displayed for this view in the tabpage.
        /// </summary>
		public Icon SmallIcon
        {
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.FindReplace.Resources.FindSmall.ico");
			}
        }

		public DockingPosition PossibleDockingPositions
		{
			get
			{
				return DockingPosition.Bottom | DockingPosition.Top | DockingPosition.Right |
					DockingPosition.Left | DockingPosition.Floating;
			}
		}
		#endregion

		public void UpdateSettings(string findWhat, Rectangle floatingRectangle)
		{
			SystemInstances.Engine.EditorManager.SaveAllEditors(true);

			// Null means no text was supplied, so the front editor's current selection is read
			// instead. If there is no editor or no readable object, findWhat is still null when
			// passed to the control.
			if (findWhat == null)
			{
				IEditorView ev = SystemInstances.Engine.Frame.EditorViewInFront;
				if (ev != null)
				{
					long position;
					int length;
					ev.GetSelection(out position, out length);

					Core.Objects.IMetaObject mo = ev.Editor.GetObjectToRead();
					if (mo != null)
						findWhat = mo.Object.GetContentString(ref position, ref length, true);
				}
			}
			_control.UpdateSettings(findWhat);

			if (!floatingRectangle.IsEmpty)
			{
				// Starts at the extreme int values so the first child sets both bounds.
				int topMost = int.MaxValue;
				int bottomMost = int.MinValue;
				foreach (Control c in _control.Controls)
				{
					topMost = Math.Min(topMost, c.Top);
					bottomMost = Math.Max(bottomMost, c.Bottom);
				}

				// The height is the lowest child bottom plus the top margin, leaving as much space
				// below as above. For example, children spanning Top 8 to Bottom 120 give a height
				// of 128.
				floatingRectangle.Height = bottomMost + topMost;

				// Only frames implementing IFrame11 receive the floating rectangle.
				if (SystemInstances.Engine.Frame is Core.Views.IFrame11)
				{
					((Core.Views.IFrame11)SystemInstances.Engine.Frame).SetFloatingRectangle(this, floatingRectangle, true);
				}
			}
		}

		public string FindWhat 
		{
			get
			{
				return _control.FindWhat;
			}
		}
	}
}
