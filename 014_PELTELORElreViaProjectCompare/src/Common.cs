/*
 * Holds the rules that read and change the diff and accept flags of compared items, and the
 * 16-pixel marker images for each state. DiffState and AcceptState are tested as bit flags, so one
 * item can be added and also differ in properties. The Set helpers return a new value and leave
 * their argument unchanged. The images are created once, when the class is first used, and are
 * shared by all callers.
 */
using System.Drawing;
using PELTELOR.ElreVia.ProjectCompare.Properties;

namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// The diff and accept state rules shared by the views, and the images that show them.
	/// </summary>
	internal static class Common
	{
		/// <summary>
		/// A 16 by 16 bitmap left transparent, the same size as the markers, for a state that shows
		/// no marker.
		/// </summary>
		internal static readonly Image Empty = new Bitmap(16, 16);
		internal static readonly Icon EmptyIcon = Resources.DiffViewSmallIcon;
		internal static readonly Image MarkedAsFailure = Marker(Color.Red);
		internal static readonly Image DifferentContent = Marker(Color.Gray);
		internal static readonly Image AcceptedContents = Marker(Color.Gold);
		internal static readonly Image AcceptedAddition = Marker(Color.Green);
		internal static readonly Image AcceptedDeletion = Marker(Color.Blue);
		internal static readonly Image DifferentFolder = Marker(Color.DarkGray);
		internal static readonly Image AcceptedFolder = Marker(Color.Goldenrod);
		internal static readonly Image DifferentAccessRights = Marker(Color.DimGray);
		internal static readonly Image AcceptedAccessRights = Marker(Color.DarkGoldenrod);
		internal static readonly Image DifferentProperties = Marker(Color.LightSlateGray);
		internal static readonly Image AcceptedProperties = Marker(Color.Orange);

		/// <summary>
		/// Draws an 8 by 8 filled circle inset 4 pixels on each side of a transparent 16 by 16
		/// bitmap; the graphics and brush are disposed, and the caller gets the bitmap.
		/// </summary>
		private static Image Marker(Color color)
		{
			Bitmap bitmap = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Brush brush = new SolidBrush(color))
				g.FillEllipse(brush, 4, 4, 8, 8);
			return bitmap;
		}

		/// <summary>
		/// Only the exact value Nothing counts as equal; the two checks below are both its
		/// negation.
		/// </summary>
		internal static bool IsEqual(DiffState state) { return state == DiffState.Nothing; }

		internal static bool IsAnythingChanged(DiffState state) { return state != DiffState.Nothing; }

		internal static bool IsAnythingDifferent(DiffState state) { return state != DiffState.Nothing; }

		internal static bool IsAdded(DiffState state) { return (state & DiffState.Added) != 0; }

		internal static bool IsDeleted(DiffState state) { return (state & DiffState.Deleted) != 0; }

		/// <summary>
		/// Any of the Object, Changed or Name bits makes the content different, so a rename alone
		/// counts.
		/// </summary>
		internal static bool IsContentDifferent(DiffState state) { return (state & (DiffState.Object | DiffState.Changed | DiffState.Name)) != 0; }

		internal static bool IsFolderDifferent(DiffState state) { return (state & DiffState.Folder) != 0; }

		internal static bool IsAccessRightsDifferent(DiffState state) { return (state & DiffState.AccessRights) != 0; }

		internal static bool IsPropertiesDifferent(DiffState state) { return (state & DiffState.Properties) != 0; }

		/// <summary>
		/// True exactly when the folder, access rights or properties check above is true.
		/// </summary>
		internal static bool IsAnyPropertyDifferent(DiffState state) { return (state & (DiffState.Folder | DiffState.AccessRights | DiffState.Properties)) != 0; }

		internal static bool IsAnythingAccepted(AcceptState state) { return (state & AcceptState.Accepted) != 0; }

		internal static bool IsContentAccepted(AcceptState state) { return (state & AcceptState.Content) != 0; }

		internal static bool IsFolderAccepted(AcceptState state) { return (state & AcceptState.Folder) != 0; }

		internal static bool IsAccessRightsAccepted(AcceptState state) { return (state & AcceptState.AccessRights) != 0; }

		internal static bool IsPropertiesAccepted(AcceptState state) { return (state & AcceptState.Properties) != 0; }

		internal static AcceptState SetContentAccepted(AcceptState state, bool bAccepted) { return Set(state, AcceptState.Content, bAccepted); }

		internal static AcceptState SetFolderAccepted(AcceptState state, bool bAccepted) { return Set(state, AcceptState.Folder, bAccepted); }

		internal static AcceptState SetAccessRightsAccepted(AcceptState state, bool bAccepted) { return Set(state, AcceptState.AccessRights, bAccepted); }

		internal static AcceptState SetPropertiesAccepted(AcceptState state, bool bAccepted) { return Set(state, AcceptState.Properties, bAccepted); }

		/// <summary>
		/// Sets the flag when bAccepted is true and clears it otherwise, keeping all other bits;
		/// with Content and Folder set, clearing Folder leaves Content.
		/// </summary>
		private static AcceptState Set(AcceptState state, AcceptState flag, bool bAccepted)
		{
			return bAccepted ? (state | flag) : (state & ~flag);
		}
	}
}
