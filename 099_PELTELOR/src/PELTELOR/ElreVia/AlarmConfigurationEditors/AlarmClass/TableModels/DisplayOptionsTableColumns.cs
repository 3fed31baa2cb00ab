/*
 * Translates in both directions between display option properties and six fixed table column
 * positions, 0 to 5. An unlisted property maps to -1 and an unlisted index maps to the enum's zero
 * value, so only the six listed pairs round-trip.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels	{
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

/// <summary>
/// TableModel for notification modes tab of alarm class objects
/// </summary>
[TypeGuid( "{78FEDBF2-B42F-4351-BB23-FA13E6FDB3A5}" )]
internal sealed class DisplayOptionsTableColumns : IDisplayOptionsColumnLookup
{
	#region Data members

	/// <summary>
	/// DisplayOptionsTreeTableNode picks cell content and edit rules with these same constants, so
	/// changing a value moves both together. State comes first and the two transparency columns
	/// come last.
	/// </summary>
	internal const int COLIDX_STATE									= 0;
	internal const int COLIDX_FONT									= 1;
	internal const int COLIDX_BACKGROUND_COLOR						= 2;
	internal const int COLIDX_BITMAP								= 3;
	internal const int COLIDX_TRANSPARENT							= 4;
	internal const int COLIDX_TRANSPARENT_COLOR						= 5;

	#endregion
	
	#region Implementation of IAlarmNotificationColumnLookup

	public int GetColumnIndex( DisplayOptionsProperty prop )
	{
		// Every branch of the switch overwrites this initial 0.
		int iCol = 0;

		switch ( prop )
		{
			case DisplayOptionsProperty.State:
				iCol = COLIDX_STATE;
				break;
			case DisplayOptionsProperty.Font:
				iCol = COLIDX_FONT;
				break;
			case DisplayOptionsProperty.BackgroundColor:
				iCol = COLIDX_BACKGROUND_COLOR;
				break;
			case DisplayOptionsProperty.Bitmap:
				iCol = COLIDX_BITMAP;
				break;
			case DisplayOptionsProperty.Transparent:
				iCol = COLIDX_TRANSPARENT;
				break;
			case DisplayOptionsProperty.TransparentColor:
				iCol = COLIDX_TRANSPARENT_COLOR;
				break;
			default:
				// -1 marks a property that has no column.
				iCol = -1;
				break;
		}

		return iCol;
	}

	public DisplayOptionsProperty GetProperty( int iColumnIndex )
	{
		DisplayOptionsProperty prop = default( DisplayOptionsProperty );

		switch ( iColumnIndex )
		{
			case COLIDX_STATE:
				prop = DisplayOptionsProperty.State;
				break;
			case COLIDX_FONT:
				prop = DisplayOptionsProperty.Font;
				break;
			case COLIDX_BACKGROUND_COLOR:
				prop = DisplayOptionsProperty.BackgroundColor;
				break;
			case COLIDX_BITMAP:
				prop = DisplayOptionsProperty.Bitmap;
				break;
			case COLIDX_TRANSPARENT:
				prop = DisplayOptionsProperty.Transparent;
				break;
			case COLIDX_TRANSPARENT_COLOR:
				prop = DisplayOptionsProperty.TransparentColor;
				break;
			default:
				// Indexes below 0 or above 5 fall back to the enum's zero value.
				prop = default( DisplayOptionsProperty );
				break;
		}

		return prop;
	
	}
	#endregion
}
}
