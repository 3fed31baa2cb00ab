/*
 * Turns the value of a basic type node, or an override value, into a language model expression for
 * code generation, or returns null when there is nothing to assign. The shorter overloads supply a
 * default converter and no override. The full overload tries, in order, a ready expression, a node
 * that accepts expressions, a short, int or uint value, and finally a literal text from the
 * converter, prefixing enum literals with their type.
 */
using System;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	using Core;
	using VisualElem;
	using LM = PELTELOR.ElreVia.Core.LanguageModel;
	using Utilities = PELTELOR.ElreVia.VisualObject.Utilities;
	using Common = PELTELOR.ElreVia.VisualObject.Common;
	
	internal static class TypeNodeValueAssignmentHelper {

        internal static PELTELOR.ElreVia.Core.LanguageModel.IExpression GetBasicNodeAssignmentValue(IBasicTypeNode btn, CodeGenContext context, LazySourcePosition position, LanguageModelHelper lmHelp)
        {
            return GetBasicNodeAssignmentValue(SystemInstances.LanguageModelMgr.GetConverterToIEC(true, false, LM.DisplayMode.Intern), btn, context, position, lmHelp);
        }
        internal static LM.IExpression GetBasicNodeAssignmentValue( LM.IConverterToIEC conv, IBasicTypeNode btn, CodeGenContext context, LazySourcePosition position, LanguageModelHelper lmHelp ) {
			return GetBasicNodeAssignmentValue( conv, btn, null, context, position, lmHelp );
		}

        internal static PELTELOR.ElreVia.Core.LanguageModel.IExpression GetBasicNodeAssignmentValue(PELTELOR.ElreVia.Core.LanguageModel.IConverterToIEC conv, IBasicTypeNode btn, object overrideValue, CodeGenContext context, LazySourcePosition position, LanguageModelHelper lmHelp)
        {
			if( conv == null )
				throw new ArgumentNullException( "conv" );
			if( btn == null )
				throw new ArgumentNullException( "node" );
			if( position == null )
				throw new ArgumentNullException( "position" );
			if( context == null )
				throw new ArgumentNullException( "context" );
			if( lmHelp == null )
				throw new ArgumentNullException( "lmHelp" );
            
            // The override replaces the node's value only when it is not null.
            object val = (overrideValue != null) ? overrideValue : btn.Value;
			bool bForceDefaultGuid = false;
			// Nodes whose EditorType attribute equals ImageWithDefaultValue keep going even with a
			// null or empty value.
			if( 
                Utilities.NodeHasAttribute( btn, CommonAttributes.e_EditorType, context.LanguageModelVersionCombined, "EditorType" )  &&  
                btn.Attributes.GetAttributeValue( "EditorType" ).Equals( Common.ImageWithDefaultValue )
            ) {
				bForceDefaultGuid = true;
			}

			// only assign sth. if not value is "default"		--> e.g. textdescription-properties must not be assigned
			if (val == null ||  val is string && ((string)val).Length == 0 ) {
				if( ! bForceDefaultGuid )
					return null;
			}
			
			LM.IExpression  expr = val as LM.IExpression;
			if( expr != null ) {
				return lmHelp.Duplicate<LM.IExpression>( expr );		// duplicate because LM is not freezable --> otherwise it might be reused in another position
			}
			
			// A variable with conversion is emitted as its variable text only when the node
			// accepts expressions; otherwise it continues to the general steps below.
			if( val is IVariableWithConversion ) {
				IVariableWithConversion varconv = val as IVariableWithConversion;
				if (btn.AcceptsExpression)
					return lmHelp.Builder.ParseExpression(position.PositionPragma + varconv.Variable.ToString(), true);
			}
			if( btn.AcceptsExpression ) {
				return lmHelp.Builder.ParseExpression( position.PositionPragma + val.ToString(), true );
			}
			
			long numLiteralValue;
			// short, int and uint become a long literal, e.g. uint 4000000000 stays exact; other
			// numeric types go on to the converter.
			if( IsNumericValue( val, out numLiteralValue ) ) {
				return lmHelp.Builder.CreateLiteralExpression( null, numLiteralValue );
			}
			
			try {
				LM.TypeClass tc = btn.Type.Class;
                
				IBasicTypeNode3 btn3 = btn as IBasicTypeNode3;
				// An enum is detected through EnumInfo when the node supports IBasicTypeNode3,
				// otherwise through a non-empty EnumValues array.
				if( btn3 != null ) {
					if( btn3.EnumInfo != null )
						tc = LM.TypeClass.Enum;
				} else {
					System.Diagnostics.Debug.Assert( btn.EnumValues != null );
					if( btn.EnumValues.Length > 0 )
						tc = LM.TypeClass.Enum;
				}
				
				string textrepr = conv.GetLiteralText( val, tc );
				if( tc == LM.TypeClass.Enum ) {
					// The prefix is added only if the literal does not already start with the type
					// name, ignoring case. E.g. type E with literal A gives E.A, possibly with a
					// namespace in front.
					if( ! textrepr.ToUpperInvariant().StartsWith( btn.Type.Name.ToUpperInvariant() ) ) {	//no type name prefix yet
                        textrepr = string.Format("{0}.{1}", Utilities.GetTypeWithOptionalNamespacePrefix( btn, context.OptionalTypesMap ), textrepr);
                    }
					return lmHelp.Builder.ParseExpression( position.PositionPragma + textrepr, true );
				} else { //tc = elementary
					return lmHelp.Builder.ParseExpression( position.PositionPragma + textrepr, true );
				}
				
			} catch( Exception ex ) {
				// Any failure while deriving the literal yields a string literal carrying the
				// message instead of an exception, so generation continues.
				return lmHelp.Builder.CreateLiteralExpression( null, "Internal error (Deriving typenode value): " + ex.Message );
			}			
		}

		/// <summary>
		/// Only short, uint and int are recognised; any other value returns false with result 0.
		/// </summary>
		private static bool IsNumericValue( object value, out long result ) {
			// == okay, here I'd like a simple type code conversion like in VB :)
			if( value is short ) {
				result = (short)value;
				return true;
			}
			if( value is uint ) {
				result = (uint)value;
				return true;
			}
			if( value is int ) {
				result = (int)value;
				return true;
			}
			result = 0; 
			return false;
		}
	}
}
