/*
 * Validates edits to a meter's scale and label settings and keeps the derived label size current.
 * PropertyChanged routes the edited path through up to three steps in a fixed order. CheckValues
 * may reject the edit, put the stored value back into currentValue and end processing.
 * AdjustMainScale rounds the scale end up to a whole number of main scale steps.
 * GetLongestStringSize formats the start and end values with the label format and writes the
 * larger measured width and height to the text size members. Values pass between the steps through
 * the member provider and the ref parameter; the only shared state is the static path tables.
 */
using System;
using System.Collections;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;
using System.Text;

namespace PELTELOR.ElreVia.VisualElem.Meter
{
	[TypeGuid("{2156A21C-D1C5-4ae6-94A9-FA30ED64C114}")]
	internal sealed class ScaleLabelComplexPropertyChangeListener : PELTELOR.ElreVia.VisualElem.IComplexPropertyChangeListener
	{
		/*
		 * Static Methods
		 */
		private static FontStyle GetFontFlags ( uint dwFlags )
		{
			FontStyle styleFlags = FontStyle.Regular;
			if ( ( dwFlags & (uint)FontStyleFlags.Bold ) != 0 )
			{
				styleFlags = styleFlags | FontStyle.Bold;
			}
			if ( ( dwFlags & (uint)FontStyleFlags.Italic ) != 0 )
			{
				styleFlags = styleFlags | FontStyle.Italic;
			}
			if ( ( dwFlags & (uint)FontStyleFlags.Underline ) != 0 )
			{
				styleFlags = styleFlags | FontStyle.Underline;
			}
			if ( ( dwFlags & (uint)FontStyleFlags.StrikeOut ) != 0 )
			{
				styleFlags = styleFlags | FontStyle.Strikeout;
			}
			
			return styleFlags;
		}
		
		/// <summary>
		/// Inverse of the overload above: builds the stored bit flags from the Font's style
		/// properties.
		/// </summary>
		private static uint GetFontFlags ( Font font )
		{
			uint fontFlags = 0;
			if ( font.Bold )
			{
				fontFlags = fontFlags | (uint)FontStyleFlags.Bold;
			}
			if ( font.Italic )
			{
				fontFlags = fontFlags | (uint)FontStyleFlags.Italic;
			}
			if ( font.Underline )
			{
				fontFlags = fontFlags | (uint)FontStyleFlags.Underline;
			}
			if ( font.Strikeout )
			{
				fontFlags = fontFlags | (uint)FontStyleFlags.StrikeOut;
			}
			return fontFlags;
		}
		
		/// <summary>
		/// Each style has its own bit, so the styles combine with OR.
		/// </summary>
		private enum FontStyleFlags : ushort { Italic = 0x0001, Bold = 0x0002, Underline = 0x0004, StrikeOut = 0x0008 }
		
		/*
		 * Fields
		 */
		private static readonly string PATH_SCALE_START = "m_Scale.rScaleStart";
		private static readonly string PATH_SCALE_END = "m_Scale.rScaleEnd";
		private static readonly string PATH_MAIN_SCALE = "m_Scale.rMainScale";
		private static readonly string PATH_SUB_SCALE = "m_Scale.rSubScale";
		
		private static readonly string PATH_FONT = "m_Labels.Font";
		
		private static readonly string PATH_LABEL_FORMAT = "m_Labels.unitLabelFormat.pstUnitLabelFormat";
		
		private static readonly string PATH_X_TEXT_SIZE = "m_Labels.iXTextSize";
		private static readonly string PATH_Y_TEXT_SIZE = "m_Labels.iYTextSize";
		
		/// <summary>
		/// Upper limit for the combined tick count computed in CheckValues.
		/// </summary>
		private static readonly int  MAX_NUM_OF_SCALELINES = 500;
		
		/// <summary>
		/// These sets decide which steps run for a path. Sub scale is only checked, label format is
		/// checked and measured, font is only measured, and main scale is checked, adjusted and
		/// measured.
		/// </summary>
		private static readonly Hashtable STRING_WIDTH_PATHS = new Hashtable ();
		private static readonly Hashtable SCALE_PATHS = new Hashtable ();
		private static readonly Hashtable CHECK_PATHS = new Hashtable ();
		
		/*
		 * Static Initialization
		 */
		static ScaleLabelComplexPropertyChangeListener()
		{
			STRING_WIDTH_PATHS.Add ( PATH_FONT, null );
			STRING_WIDTH_PATHS.Add ( PATH_LABEL_FORMAT, null );
			STRING_WIDTH_PATHS.Add ( PATH_SCALE_END, null );
			STRING_WIDTH_PATHS.Add ( PATH_SCALE_START, null );
			STRING_WIDTH_PATHS.Add ( PATH_MAIN_SCALE, null );
			
			SCALE_PATHS.Add ( PATH_SCALE_END, null );
			SCALE_PATHS.Add ( PATH_SCALE_START, null );
			SCALE_PATHS.Add ( PATH_MAIN_SCALE, null );

			
			CHECK_PATHS.Add ( PATH_SCALE_END, null );
			CHECK_PATHS.Add ( PATH_SCALE_START, null );
			CHECK_PATHS.Add ( PATH_MAIN_SCALE, null );
			CHECK_PATHS.Add ( PATH_SUB_SCALE, null );
			CHECK_PATHS.Add ( PATH_LABEL_FORMAT, null );
		}
		
		/*
		 * Implemented Interfaces
		 */
		public bool PropertyChanged ( IVisualElemMemberProvider visualElemMemberProvider, 
		                                                     Guid guidOwningObject, 
		                                                     PELTELOR.ElreVia.PropertyView.IPropertyViewNode propertyViewNode,
		                                                     ITypeNode typeNode, 
		                                                     long lTypeNodeId, 
		                                                     ITypeNodeTree typeNodeTree, 
		                                                     ref Object currentValue )
		{
			
			bool bOk = false;
			
			String stPath = typeNode.CompletePath;

			// Haupt-/Subskalenwerte (pruefen, ob Mainskala n * Subskala aufteilbar)
			if ( CHECK_PATHS.ContainsKey ( stPath ) )
			{
				// A rejected edit has already been reset to the stored value, so the edit counts
				// as handled and the adjusting and measuring steps are skipped.
				if ( !CheckValues ( visualElemMemberProvider, typeNode, ref currentValue ) )
				{
					return true;
				}
			}
			// Every scale path is also a check path. Rounding therefore runs only after
			// CheckValues has confirmed that end exceeds start and that the main scale is
			// non-zero.
			if ( SCALE_PATHS.ContainsKey ( stPath ) )
			{
				AdjustMainScale ( visualElemMemberProvider, typeNode, ref currentValue );
				bOk = true;
			}
			// Laenge des Strings (Skalenmarkierungstext) bestimmen
			if ( STRING_WIDTH_PATHS.ContainsKey ( stPath ) )
			{
				// Measuring runs after AdjustMainScale, so the label size uses the end value
				// after it may be rounded up.
				GetLongestStringSize ( visualElemMemberProvider, typeNode, currentValue );
				bOk = true;
			}
			
			return bOk;
		}
		
		public void Replace ( 	int nPositionOffset, 
		                                             	int nLength, 
		                                             	String stReplacement,
		                                             	IVisualElemMemberProvider visualElemMemberProvider, 
		                                             	Guid guidOwningObject, 
		                                             	ITypeNode typeNode,
		                                             	long lTypeNodeId, 
		                                             	ITypeNodeTree typeNodeTree )
		{
			
		}
		
		/// <summary>
		/// Reads the member at stPath. The edited value is written to the member first only when
		/// bAssignToMember is set, the value is non-null and stPath is the edited node, so later
		/// reads see the edit.
		/// </summary>
		private Object GetVisualElemMemberValue ( IVisualElemMemberProvider visualElemMemberProvider,
		                                         String stPath, 
		                                         ITypeNode typeNode, 
		                                         Object currentValue, 
		                                         bool bAssignToMember )
		{
			Object value = null;
			
			IVisualElemMember member =  visualElemMemberProvider.GetVisualElemMember ( stPath, true, currentValue );
			if ( member != null )
			{
				if ( ( bAssignToMember ) && ( currentValue != null ) && ( stPath == typeNode.CompletePath ) )
				{
					// Anpassen des Membervalues auf den valid Wert
					// (u.u. hat currentValue bereits wieder angepasste Wert) 
					member.Value = currentValue;
				}
				value = member.Value;
			}
			return value;
		}
		
		/// <summary>
		/// Turns a C-style format such as "%.2f V" into a .NET composite format. Trace: "%." is
		/// found at 0, so the digits start at 2 and run to the "f" at 3. Two zeros are added, then
		/// the text after the "f" follows, giving "{0:0.00} V".
		/// </summary>
		private String ConvertFormatString ( String stCFormat )
		{
			StringBuilder sb = new StringBuilder ();
			sb.Append ( "{0:0." );
			
			String leading = "%.";
			String ending  = "f";
			int startPos = stCFormat.IndexOf ( leading );
			int endPos = 0;
			// Wurde "%." gefunden?
			if ( startPos >= 0 )
			{
				startPos += leading.Length;
				// nach "f" suchen
				if ( startPos < stCFormat.Length )
				{
					endPos = stCFormat.IndexOf ( ending, startPos );
				}
			}
			String stResult = String.Empty;
			if ( ( 0 <= startPos ) && ( startPos < endPos ) )
			{
				stResult = stCFormat.Substring ( startPos, endPos - startPos );
			}
			// Without "%." or without digits, stResult is empty, Int32.Parse throws
			// FormatException and the count stays 0. The result is "{0:0.}" with no trailing text.
			int iValue = 0;
			try
			{
				iValue = Int32.Parse ( stResult );
			}
			catch ( FormatException )
			{
			}
			
			for ( int i = 0; i < iValue; i++ )
			{
				sb.Append ( "0" );
			}
			sb.Append ( "}" );
			
			// Moves past the "f" so that only the text after it is appended.
			endPos += 1;
			if ( ( 0 <= startPos ) && ( startPos < endPos ) && ( stCFormat.Length > endPos ) )
			{
				sb.Append ( stCFormat.Substring ( endPos ) );
			}
			
			return sb.ToString ();
			
		}
		
		/// <summary>
		/// Reads start, end and format with the edited value, so that value is written into its
		/// member first. Only the two end labels are measured; the larger width and the larger
		/// height go to the X and Y text size members.
		/// </summary>
		private void GetLongestStringSize ( IVisualElemMemberProvider visualElemMemberProvider, ITypeNode typeNode, Object currentValue )
		{
			// Start
			float startValue = GetScaleStart ( visualElemMemberProvider, typeNode, currentValue );
			// Mainscale
			float endValue = GetScaleEnd ( visualElemMemberProvider, typeNode, currentValue );
			// Labelformat
			String stFormat = GetLabelFormat ( visualElemMemberProvider, typeNode, currentValue );
			
			// plc Font
			String stFont = "Arial";
			// Defaults used when the font member is missing or has neither recognised shape.
			float fHeight = 11;
			FontStyle fontStyle = FontStyle.Regular;
			Object fontValue = GetVisualElemMemberValue ( visualElemMemberProvider, PATH_FONT, typeNode, currentValue, true );
			ArrayList arrList = fontValue as ArrayList;
			if ( arrList != null )
			{
				// Two font shapes are accepted: a list holding the name, the height as float and
				// the style bits as uint, or a list holding a single IFontDescription.
				if ( FontArrayListHelper.IsArrayListFontConfiguration ( arrList ) )
				{
					stFont = (String)arrList [ 0 ];
					fHeight = (float)arrList [ 1 ];
					fontStyle = GetFontFlags ( (uint)arrList [ 2 ] );
				}
				else if ( ( arrList.Count == 1 ) && ( arrList [ 0 ] is IFontDescription ) )
				{
					IFontDescription fd = (IFontDescription)arrList [ 0 ];
					stFont = fd.Name;
					fHeight = fd.Size;
					fontStyle = fd.Style;
				}
			}
			// The height is truncated to whole pixels, e.g. 11.7 becomes 11.
			ushort nHeight = (ushort)fHeight;
			Font font = new Font ( stFont, (float)nHeight, fontStyle, GraphicsUnit.Pixel );
			stFormat = ConvertFormatString ( stFormat );
			String stValue1 = String.Format ( stFormat, startValue );
			String stValue2 = String.Format ( stFormat, endValue );
			
			Size size1 = TextRenderer.MeasureText ( stValue1, font );
			Size size2 = TextRenderer.MeasureText ( stValue2, font );
			font.Dispose ();
			
			// Width and height are maximised separately, so they may come from different labels.
			int maxWidth = Math.Max ( size1.Width, size2.Width );
			int maxHeight = Math.Max ( size1.Height, size2.Height );
			
			IVisualElemMember member = visualElemMemberProvider.GetVisualElemMember ( PATH_X_TEXT_SIZE, true, maxWidth );

			if ( member != null )
			{
				member.Value = maxWidth;
			}
			
			member = visualElemMemberProvider.GetVisualElemMember ( PATH_Y_TEXT_SIZE, true, maxHeight );
			if ( member != null )
			{
				member.Value = maxHeight;
			}
		}
		
		private float GetScaleStart ( IVisualElemMemberProvider visualElemMemberProvider, ITypeNode typeNode, Object currentValue )
		{
			float value = 0;
			Object startValue = GetVisualElemMemberValue ( visualElemMemberProvider, PATH_SCALE_START, typeNode, currentValue, true );
			
			if ( ( startValue != null ) && ( startValue is float ) )
			{
				value = (float)startValue;
			}
			return value;
		}
		private float GetScaleEnd ( IVisualElemMemberProvider visualElemMemberProvider, ITypeNode typeNode, Object currentValue  )
		{
			float value = 0;
			Object endValue = GetVisualElemMemberValue ( visualElemMemberProvider, PATH_SCALE_END, typeNode, currentValue, true );
			if ( ( endValue != null ) && ( endValue is float ) )
			{
				value = (float)endValue;
			}
			return value;
		}
		private float GetMainScale ( IVisualElemMemberProvider visualElemMemberProvider, ITypeNode typeNode, Object currentValue  )
		{
			// Defaults to 1, unlike start and end, which default to 0. A value that is not a float
			// is ignored.
			float value = 1;
			Object mainValue = GetVisualElemMemberValue ( visualElemMemberProvider, PATH_MAIN_SCALE, typeNode, currentValue, true );
			if ( ( mainValue != null ) && ( mainValue is float ) )
			{
				value = (float)mainValue;
			}

			return value;
		}
		
		private String GetLabelFormat ( IVisualElemMemberProvider visualElemMemberProvider, ITypeNode typeNode, Object currentValue )
		{
			String value = String.Empty;

			Object format = GetVisualElemMemberValue ( visualElemMemberProvider, PATH_LABEL_FORMAT, typeNode, currentValue, true );
			if ( ( format != null ) && ( format is String ) )
			{
				value = (String)format;
			}
			
			return value;
		}
		
		/// <summary>
		/// Checks the scale settings as they would be after the edit. Stored values are read with a
		/// null value so nothing is written, then the value being edited is replaced by
		/// currentValue. Returns false after showing an error and resetting currentValue.
		/// </summary>
		private bool CheckValues ( IVisualElemMemberProvider visualElemMemberProvider, ITypeNode typeNode, ref Object currentValue )
		{
			// Labelformat (pruefen, ob formatierung wirklich funktioniert
			String stLabelFormat = GetLabelFormat ( visualElemMemberProvider, typeNode, null );

			// Skalenwerte (pruefen, ob Mainskala n * Subskala aufteilbar)
			float scaleStart = GetScaleStart ( visualElemMemberProvider, typeNode, null );
			float scaleEnd = GetScaleEnd ( visualElemMemberProvider, typeNode, null );
			float mainScale = GetMainScale ( visualElemMemberProvider, typeNode, null );
			float subScale = 1.0f;
			Object subValue = GetVisualElemMemberValue ( visualElemMemberProvider, PATH_SUB_SCALE, typeNode, null, true );
			if ( ( subValue != null ) && ( subValue is float ) )
			{
				subScale = (float)subValue;
			}
			
			String stPath = typeNode.CompletePath;
			if ( PATH_MAIN_SCALE.Equals ( stPath ) )
			{
				if ( ( currentValue != null ) && ( currentValue is float ) )
				{
					mainScale = (float)currentValue;
				}
			}
			else if ( PATH_LABEL_FORMAT.Equals ( stPath ) )
			{
				if ( ( currentValue != null ) && ( currentValue is String ) )
				{
					stLabelFormat = (String)currentValue;
				}
			}
			else if ( PATH_SUB_SCALE.Equals ( stPath ) )
			{
				if ( ( currentValue != null ) && ( currentValue is float ) )
				{
					subScale = (float)currentValue;
				}
			}
			else if ( PATH_SCALE_END.Equals ( stPath ) )
			{
				if ( ( currentValue != null ) && ( currentValue is float ) )
				{
					scaleEnd = (float)currentValue;
				}
			}
			else if ( PATH_SCALE_START.Equals ( stPath ) )
			{
				if ( ( currentValue != null ) && ( currentValue is float ) )
				{
					scaleStart = (float)currentValue;
				}			
			}

			String stKey = null;
			// Runs the checks in order and stops at the first failure: end must exceed start, the
			// main scale must be non-zero, and the sub scale must not exceed the main scale.
			if ( scaleEnd <= scaleStart )
			{
				stKey = "InvalidScaleMaximumLowerMinimum_Message";
			}
			else if ( mainScale == 0 )
			{
				stKey = "InvalidScaleMainScaleZero_Message";
			}
			else if ( subScale > mainScale )
			{
				stKey = "InvalidScaleMainScaleLowerSubScale_Message";
			}
			else
			{
				// Pruefen auf maximale Anzahl von Markierungen
				float controlMain = 0;
				float controlSub = 0;
				
				// Example: start 0, end 100, sub scale 1 and main scale 10 give 101 + 11 = 112,
				// which is within 500. A sub scale of 0.1 gives 1001 + 11 and is rejected.
				if ( 0 != subScale )
				{
					controlMain = 1 + ( scaleEnd - scaleStart ) / subScale;
				}
				if ( 0 != mainScale )
				{
					controlSub = 1 + ( scaleEnd - scaleStart ) / mainScale;
				}

				if ( Math.Abs ( controlMain + controlSub ) > ScaleLabelComplexPropertyChangeListener.MAX_NUM_OF_SCALELINES )
				{
					stKey = "InvalidScaleTooManyElements_Message";
				}
			}
			
			if ( stKey != null )
			{
				// The message key is looked up in the Strings resources and shown as an error.
				String result = String.Format ( SystemInstances.Engine.ResourceManager.GetString ( typeof ( Strings ), stKey ) );
				IMessageService messageService = SystemInstances.Engine.MessageService;
				messageService.Error ( result );
				// alten Wert zuruecksetzen
				IVisualElemMember member = visualElemMemberProvider.GetVisualElemMember ( typeNode.CompletePath, false, null );
				if ( member != null )
				{
					currentValue = member.Value;
				}
				return false;
			}

			// The edited format is used when it is the one being changed. A format without % only
			// warns and the value is still accepted.
			if ( stLabelFormat.IndexOf ( "%" ) < 0 )
			{
				IMessageService messageService = SystemInstances.Engine.MessageService;
				String stMessage = String.Format ( Strings.InvalidScaleFormat_Message );
				messageService.Warning ( stMessage );
			}
			
			return true;
		}
		
		/// <summary>
		/// Rounds the scale end up so that the range is a whole multiple of the main scale.
		/// Example: start 0, end 95 and main 10 give 9.5 steps, so the end becomes (9 + 1) * 10 + 0
		/// = 100. A remainder of at most 0.000001 counts as whole.
		/// </summary>
		private void AdjustMainScale ( IVisualElemMemberProvider visualElemMemberProvider, ITypeNode typeNode, ref Object currentValue )
		{
			// Start (pruefen, ob Skalenbereich n * Mainskala aufteilbar)
			float scaleStart = GetScaleStart ( visualElemMemberProvider, typeNode, currentValue );
			float scaleEnd = GetScaleEnd ( visualElemMemberProvider, typeNode, currentValue );
			float mainScale = GetMainScale ( visualElemMemberProvider, typeNode, currentValue );
			
			if ( ( Math.Abs ( ( scaleEnd - scaleStart ) / mainScale - (int)( ( scaleEnd - scaleStart ) / mainScale ) ) > 0.000001 ) )
			{
				scaleEnd = ( (int)( ( scaleEnd - scaleStart ) / mainScale ) + 1 ) * mainScale + scaleStart;
				// The new end is always written to its member. It is also written to currentValue
				// when the end is the edited property, so the edit itself carries the rounded
				// value.
				IVisualElemMember member = visualElemMemberProvider.GetVisualElemMember ( PATH_SCALE_END, true, scaleEnd );
				if ( member != null )
				{
					member.Value = scaleEnd;
				}
				if ( PATH_SCALE_END == typeNode.CompletePath )
				{
					currentValue = scaleEnd;
				}
			}
		}
	}
}
