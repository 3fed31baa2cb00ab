namespace PELTELOR.ElreVia.NavigatorControl
{
	using System;
	using System.Drawing;
	
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.NavigatorControl;

	/// <summary>
	/// Class implementing <see cref="INavigatorControlObjectNodeData"/>.
	/// </summary>
	internal class ObjectNodeData : INavigatorControlObjectNodeData
	{
		#region Properties
		/// <summary>
		/// Gets the project handle of the project that owns the object.
		/// </summary>
		public int ProjectHandle { get; private set; }
		
		/// <summary>
		/// Gets the object GUID of the referenced object.
		/// </summary>
		public Guid ObjectGuid { get; private set; }

		/// <summary>
		/// Gets the icon for the object node.
		/// </summary>
		public Image Icon { get; private set; }
		
		/// <summary>
		/// Gets the overlay icons for the object node.
		/// </summary>
		public Icon[] DecoratingIcons { get; private set; }

		/// <summary>
		/// Gets the original name (Project model node name) of the object node.
		/// </summary>
		public string OrgName { get; private set; }

		/// <summary>
		/// Gets the text (name) of the object node.
		/// </summary>
		public string Text { get; private set; }

		/// <summary>
		/// Gets the fore color of the object node.
		/// </summary>
		public Color ForeColor { get; private set; }

		/// <summary>
		/// Gets the back color of the object node.
		/// </summary>
		public Color BackColor { get; private set; }

		/// <summary>
		/// Gets the font style of the object node.
		/// </summary>
		public FontStyle FontStyle { get; private set; }

		/// <summary>
		/// Gets a value that determines whether the corresponding node is checkable.
		/// </summary>
		public bool Checkable { get; private set; }

		/// <summary>
		/// Gets a value that determines whether the corresponding node is checked.
		/// Only if <see name="Checkable"/> == true, the value has a meaning.
		/// </summary>
		public bool Checked { get; private set; }
		
		/// <summary>
		/// Gets the icons of the action buttons for the corresponding node.
		/// </summary>
		public Icon[] ActionButtonIcons { get; private set; }
		
		/// <summary>
		/// Gets the callbacks executed by clicking on the action buttons for the corresponding node.
		/// </summary>
		public NavigatorActionButtonExecuteCallback[] ActionButtonExecuteCallbacks { get; private set; }
		#endregion Properties

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectNodeData"/> class.
		/// </summary>
		/// <param name="projectHandle">Project handle of the project the object to represent belongs to.</param>
		/// <param name="objectGuid">GUID of the object that owns this node.</param>
		/// <param name="image">The icon for the node (or null if <see name="icon"/> has to be used).</param>
		/// <param name="icon">The icon for the node in case <see name="image"/> is null.</param>
		/// <param name="orgName">Original text (object name) of the object node.</param>
		/// <param name="text">Text (may differ from object name) of the object node.</param>
		/// <param name="foreColor">The fore color the node.</param>
		/// <param name="backColor">The back color the node.</param>
		/// <param name="fontStyle">The font style of the node.</param>
		/// <param name="checkable">True if node shall be checkable, false otherwise.</param>
		/// <param name="chekked">True if node shall be checked, false otherwise.</param>
		/// <param name="actionButtonIcons">Icons of the action buttons; array may have length 0 (zero).</param>
		/// <param name="actionButtonExecuteCallbacks">Callbacks executed by clicking on the action buttons;
		/// array may have length 0 (zero).</param>
		public ObjectNodeData(
			int projectHandle,
      		Guid objectGuid,
			Image image,
		    Icon icon,
		    Icon[] decoratingIcons,
		    string orgName,
		    string text,
		    Color foreColor,
		    Color backColor,
		    FontStyle fontStyle,
		    bool checkable,
		    bool chekked,
		    Icon[] actionButtonIcons,
		    NavigatorActionButtonExecuteCallback[] actionButtonExecuteCallbacks)
		{
			// Snapshot of one node's display state with private setters. The navigator GetValue
			// methods build a fresh instance on every call.
			ProjectHandle = projectHandle;
			// Guid.Empty is passed by the project node and by the failure placeholder, the latter
			// with handle -1.
			ObjectGuid = objectGuid;
			// Icon source, first non-null wins: the given image, then the given icon as a bitmap,
			// then the project icon from resources. The project node passes a null image and its
			// icon, while object nodes pass their image.
			if(image != null)
			{
				Icon = image;
			}
			else if(icon != null)
			{
				// Bitmap.FromHicon turns the icon handle into a bitmap, so the Icon property
				// always holds an Image.
				Icon = Bitmap.FromHicon(icon.Handle);
			}
			else
			{
				Icon = Bitmap.FromHicon(SystemInstances.Engine.ResourceManager.GetIcon(GetType(),
																      "PELTELOR.ElreVia.NavigatorControl.Resources.TopLevelSmall.ico").Handle);
			}
			// Null arrays and strings become empty ones, so consumers can iterate and compare
			// without null checks.
			DecoratingIcons = decoratingIcons ?? new Icon[0];
			OrgName = orgName ?? string.Empty;
			Text = text ?? string.Empty;
			ForeColor = foreColor;
			BackColor = backColor;
			FontStyle = fontStyle;
			Checkable = checkable;
			// Checked is stored even when Checkable is false. Its documentation says it then has
			// no meaning.
			Checked = chekked;

			ActionButtonIcons = actionButtonIcons ?? new Icon[0];
			ActionButtonExecuteCallbacks = actionButtonExecuteCallbacks ?? new NavigatorActionButtonExecuteCallback[0];
		}
		#endregion Constructor
	}
}
