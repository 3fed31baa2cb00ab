/*
 * Checks edits to a meter arrow's start and end angles, and may replace the edited value through
 * the ref parameter before it is accepted. PropertyChanged handles only the two angle paths.
 * CheckStartEndArrow takes the edited angle from currentValue and the other angle from the member
 * provider. It then applies two rules: the start angle must not be below the end angle, and start
 * minus end must not exceed 350. Each broken rule shows a warning and swaps in another value.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElem.Meter
{
	[TypeGuid("{AD5258A9-0279-4c40-9740-9729B4D3588B}")] 
	internal sealed class ArrowComplexPropertyChangeListener : PELTELOR.ElreVia.VisualElem.IComplexPropertyChangeListener
	{
		/*
		 * Fields
		 */
		private static readonly string PATH_ANGLE_START = "m_Arrow.iArrowStart";
		private static readonly string PATH_ANGLE_END = "m_Arrow.iArrowEnd";
		
		/// <summary>
		/// Used only as a set of the handled paths; every value is null.
		/// </summary>
		private static readonly Hashtable ARROW_PATHS = new Hashtable ();
		
		/*
		 * Static Initialization
		 */
		static ArrowComplexPropertyChangeListener()
		{
			ARROW_PATHS.Add ( PATH_ANGLE_END, null );
			ARROW_PATHS.Add ( PATH_ANGLE_START, null );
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
			// Only edits to the two angle paths are checked. For any other path the method returns
			// false and leaves currentValue untouched.
			if ( ARROW_PATHS.ContainsKey ( stPath ) )
			{
				CheckStartEndArrow ( visualElemMemberProvider, typeNode, ref currentValue );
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
		/// Reads the member at stPath. When stPath is the node being edited and a value is given,
		/// that value is first written to the member, so the result is the edited value rather than
		/// the stored one.
		/// </summary>
		private Object GetVisualElemMemberValue ( IVisualElemMemberProvider visualElemMemberProvider,
		                                         String stPath, 
		                                         ITypeNode typeNode, 
		                                         Object currentValue )
		{
			Object value = null;

			IVisualElemMember member =  visualElemMemberProvider.GetVisualElemMember ( stPath, true, currentValue );
			if ( member != null )
			{
				if ( (stPath.Equals(typeNode.CompletePath)) && (currentValue != null) )
				{
					// Anpassen des Membervalues auf den valid Wert
					// (u.u. hat currentValue bereits wieder angepasste Wert) 
					member.Value = currentValue;
				}
				value = member.Value;
			}
			return value;
		}
		
		private int GetAngleStart ( IVisualElemMemberProvider visualElemMemberProvider, ITypeNode typeNode, Object currentValue )
		{
			int value = 0;
			// hole aktuellen Wert von Startwinkel
			Object startValue = GetVisualElemMemberValue ( visualElemMemberProvider, PATH_ANGLE_START, typeNode, currentValue );
			if ( startValue != null )
			{
				// Accepts both short and int, because CheckStartEndArrow writes back boxed ints.
				// Any other type, or a missing member, gives 0.
				if ( startValue is short )
				{
					value = (short)startValue;
				}
				if ( startValue is int )
				{
					value = (int)startValue;
				}
			}

			return value;
		}
		private int GetAngleEnd ( IVisualElemMemberProvider visualElemMemberProvider, ITypeNode typeNode, Object currentValue )
		{
			int value = 0;
			// hole aktuellen Wert von Endwinkel
			Object endValue = GetVisualElemMemberValue ( visualElemMemberProvider, PATH_ANGLE_END, typeNode, currentValue );
			if ( endValue != null )
			{
				if ( endValue is short )
				{
					value = (short)endValue;
				}
				if ( endValue is int )
				{
					value = (int)endValue;
				}
			}

			return value;
		}
		
		private void CheckStartEndArrow ( IVisualElemMemberProvider visualElemMemberProvider, ITypeNode typeNode, ref Object currentValue )
		{
			int iAngleStart = 0;
			int iAngleEnd = 0;
			int newValue = 0;

			bool startArrowModified = false;
			bool endArrowModified = false;

			// lese aktuell zu ersetzenden Wert
			if ( PATH_ANGLE_START.Equals ( typeNode.CompletePath ) )
			{
				// Startwert veraendert
				startArrowModified = true;
				// Only a short is checked. For any other type both angles stay 0 and neither rule
				// below fires.
				if ( currentValue is short )
				{
					iAngleStart = (short)currentValue;
					// lese aktuellen Wert fuer den Endwinkel
					iAngleEnd = GetAngleEnd ( visualElemMemberProvider, typeNode, currentValue );
					// Prepared replacement in case the start ends up below the end: 10 past the
					// end angle, e.g. an end of 90 gives a start of 100.
					newValue = iAngleEnd + 10;
				}
			}
			else if ( PATH_ANGLE_END.Equals ( typeNode.CompletePath ) )
			{
				// Endwert veraendert!
				endArrowModified = true;
				if ( currentValue is short )
				{
					iAngleEnd = (short)currentValue;
					iAngleStart = GetAngleStart ( visualElemMemberProvider, typeNode, currentValue );
					// Mirrors the start case: a start of 90 and a new end of 120 give a
					// replacement end of 80.
					newValue = iAngleStart - 10;
				}
			}
			
			// When the rule fails, the prepared value replaces the edit as a boxed int.
			if ( iAngleStart < iAngleEnd )
			{
				IMessageService messageService = SystemInstances.Engine.MessageService;
				messageService.Warning ( Strings.StartAngleLessEndAngle_Message );
				currentValue = newValue;
			}
			// pruefen, ob Winkelbereich > 350?
			if ( ( iAngleStart - iAngleEnd ) > 350 )
			{
				// Checked with the unadjusted angles: a start of 90 and a new end of -300 give
				// 390, which warns.
				IMessageService messageService = SystemInstances.Engine.MessageService;
				messageService.Warning ( Strings.AngleRangeGreater350_Message );
				// Undoes the edit by reading the stored angle again; passing null stops
				// GetVisualElemMemberValue from writing the edited value first.
				if ( startArrowModified )
				{
					currentValue = GetAngleStart ( visualElemMemberProvider, typeNode, null );
				}
				if ( endArrowModified )
				{
					currentValue = GetAngleEnd ( visualElemMemberProvider, typeNode, null );
				}
			}
		}
	}
}
