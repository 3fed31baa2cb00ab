/*
 * Shows the display options of one alarm state as a table row: state name, font with colour,
 * background colour, bitmap id, transparent flag and transparent colour. GetValue builds each cell
 * from _displayOptions and falls back to an empty string when the options or the needed part are
 * null. IsEditable makes the transparent flag depend on a non-empty bitmap id, and the transparent
 * colour also on that flag being set. SetValue changes nothing itself; it reports the node, its
 * current row, the column and the value to the owning model through RaiseDisplayOptionsChanged.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels	{
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.Controls.Controls;

/// <summary>
/// TreeTableModel for the alarm communication part within an alarm class
/// </summary>
internal sealed class DisplayOptionsTreeTableNode : AlarmObjectTreeTableNode, ITreeTableNode	{

	#region Data members
	/// <summary>
	/// The state is fixed at construction; only the display options can be replaced later, and they
	/// may be null.
	/// </summary>
	private AlarmState					_state;

	private IDisplayOptions				_displayOptions;

	private DisplayOptionsTreeTableModel	_owningModel;

	#endregion

	#region Construction and initialization

	internal DisplayOptionsTreeTableNode( IDisplayOptions displayOptions,
										  AlarmState state,
										  DisplayOptionsTreeTableModel owningModel )
	{
		_displayOptions = displayOptions;
		_state = state;
		_owningModel = owningModel;
	}

	internal AlarmState State
	{
		get { return _state; }
	}

	internal IDisplayOptions DisplayOptions
	{
		get { return _displayOptions; }
		set { _displayOptions = value; }
	}

	/// <summary>
	/// Converts the alarm font style flags to a .NET font style
	/// </summary>
	private FontStyle ConvertFontStyleFlags( FontStyleFlags eFontStyleFlags )
	{
		// Starts with no style bits and ORs in one bit for each recognised flag. For example, the
		// bold and underline flags give FontStyle.Bold | FontStyle.Underline, and any other flag
		// bits are dropped.
		FontStyle fs = 0;

		if ( 0 != ( FontStyleFlags.FontStyleBold & eFontStyleFlags ) )
			fs |= FontStyle.Bold;

		if ( 0 != ( FontStyleFlags.FontStyleItalic & eFontStyleFlags ) )
			fs |= FontStyle.Italic;

		if ( 0 != ( FontStyleFlags.FontStyleUnderline & eFontStyleFlags ) )
			fs |= FontStyle.Underline;

		if ( 0 != ( FontStyleFlags.FontStyleStrikeout & eFontStyleFlags ) )
			fs |= FontStyle.Strikeout;
	
		return fs;
	}

	#endregion

	#region Implementation of ITreeTableNode
	public int GetIndex( ITreeTableNode node )
	{
		return _owningModel.Sentinel.GetIndex( node );
	}

	public object GetValue( int nColumnIndex )
	{
		object oRtnVal = string.Empty;

		switch ( nColumnIndex )
		{
			case DisplayOptionsTableColumns.COLIDX_STATE:
				oRtnVal = Utils.GetAlarmStateName( _state );
				break;
			case DisplayOptionsTableColumns.COLIDX_FONT:
				{
					// With no options or no font name the font stays null, but a ColorFont is
					// still returned; its colour is black when there are no options.
					Font font = null;
					Color fontColor = Color.Black;

					if ( null != _displayOptions )
					{
						string fontName = _displayOptions.FontName;
						
						if ( null != fontName )
						{
							// FontSize is converted from pixels to points before the Font is
							// built.
							float fFontSize = Utils.FontSizePx2Pt( _displayOptions.FontSize );
							FontStyle fstyle = ConvertFontStyleFlags( _displayOptions.Style );

							font = new Font( fontName, fFontSize, fstyle );
						}

						fontColor = _displayOptions.FontColor;
					}
					oRtnVal = new ColorFont( fontColor, font );
				}
				break;
			case DisplayOptionsTableColumns.COLIDX_BACKGROUND_COLOR:
				if ( null != _displayOptions )
				{
					// A null colour leaves the cell as an empty string.
					INullableColor backgroundColor = _displayOptions.BackgroundColor;
					if ( null != backgroundColor )
					{
						oRtnVal = backgroundColor.Color;
					}
				}
				break;
			case DisplayOptionsTableColumns.COLIDX_BITMAP:
				if ( null != _displayOptions && null != _displayOptions.BitmapID )
				{
					oRtnVal = _displayOptions.BitmapID;
				}
				break;
			case DisplayOptionsTableColumns.COLIDX_TRANSPARENT:
				if ( null != _displayOptions )
				{
					oRtnVal = _displayOptions.Transparent;
				}
				break;
			case DisplayOptionsTableColumns.COLIDX_TRANSPARENT_COLOR:
				if ( null != _displayOptions )
				{
					INullableColor transparentColor = _displayOptions.TransparentColor;
					if ( null != transparentColor )
					{
						oRtnVal = transparentColor.Color;
					}
				}
				break;
			default:
				break;
		}

		return oRtnVal;
	}

	public bool IsEditable( int nColumnIndex )
	{
		bool isEditable = false;

		switch ( nColumnIndex )
		{
			case DisplayOptionsTableColumns.COLIDX_STATE:
				// not editiable
				isEditable = false;
				break;
			case DisplayOptionsTableColumns.COLIDX_FONT:
				isEditable = true;
				break;
			case DisplayOptionsTableColumns.COLIDX_BACKGROUND_COLOR:
				isEditable = true;
				break;
			case DisplayOptionsTableColumns.COLIDX_BITMAP:
				isEditable = true;
				break;
			case DisplayOptionsTableColumns.COLIDX_TRANSPARENT:
				// only editable if there's a valid bitmap
				if ( null != _displayOptions )
				{
					// A null or empty bitmap id, such as "", keeps the flag read-only.
					isEditable = ! string.IsNullOrEmpty( _displayOptions.BitmapID );
				}
				break;
			case DisplayOptionsTableColumns.COLIDX_TRANSPARENT_COLOR:
				// only editable if the transparent column is checked and the bitmap is not null
				if ( null != _displayOptions )
				{
					// The cell is editable only when both conditions hold; with a bitmap but
					// Transparent false, it stays read-only.
					isEditable = ! string.IsNullOrEmpty( _displayOptions.BitmapID ) && _displayOptions.Transparent;
				}
				break;
			default:
				break;
		}

		return isEditable;
	}

	public void SetValue( int nColumnIndex, object value )
	{
		// The row index is looked up at edit time from the model's sentinel.
		int iRowIndex = GetIndex( this );

		_owningModel.RaiseDisplayOptionsChanged( this, iRowIndex, nColumnIndex, value );
	}
	#endregion
}
}
