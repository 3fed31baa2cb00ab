/*
 * Collects identifier names from a signature into parallel lists: interfaceList holds each name
 * once, and identifierTypes holds the matching TYPE, METHOD or VAR tag at the same index.
 * FillSignature first sorts the signature's own name into declList or implList by its POU type. It
 * then adds that name, its variables, and each method's name and variables. With the
 * explicit-selection attribute, only methods and variables marked with the use attribute are
 * taken, and each method applies its own attribute to its variables.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using System.Diagnostics;
using System.Collections;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter
{
	internal class VisualElementInterfaceSignatureWrapper
	{
		private const string ATTRIBUTE_EXPLICIT_SELECTION = "visualelementinterface_explicitely";
		private const string ATTRIBUTE_USE_EXPLICITELY = "visualelementinterface_use";

		public static void FillSignature( ISignature2 sign, List<string> interfaceList, List<IdentifierType> identifierTypes, List<string> declList, List<string> implList   )
		{
			if( sign == null )
			{
				throw new ArgumentNullException( "sign" );
			}
			bool bExplicitSelection = sign.HasAttribute( ATTRIBUTE_EXPLICIT_SELECTION );
			// A POU type that matches no case adds nothing to declList or implList, but the
			// signature is still processed below.
			switch( sign.POUType )
			{
				case Operator.POUMethod:
					{
						implList.Add( sign.OrgName );
						break;
					}
				case Operator.Enum:
					{
						declList.Add( sign.OrgName );                        
						break;
					}
				case Operator.POUFBType:
					{
                        // These two struct names go into neither declList nor implList, yet still
                        // reach interfaceList below.
                        if (sign.OrgName.Equals("VisuStructSecurity") || sign.OrgName.Equals("VisuStructColorAreas"))
                        {
                            break; // don't render this structs
                        }
                        declList.Add(sign.OrgName);
                        break;
					}
				case Operator.POUFunction:
                    // Functions are listed in declList only when generic.
                    if (sign.GetFlag(SignatureFlag.Generic))
                    {
                        declList.Add(sign.OrgName);                        
                    }   
					break;
				case Operator.Union:
					{
						declList.Add( sign.OrgName );
						break;
					}
				case Operator.GlobalVar:
					{
						implList.Add( sign.OrgName );
						break;
					}
				default:
                    {                        
                        break;
                    }
			}
			// The Contains check keeps names unique; because a tag is added only together with a
			// new name, both lists stay the same length.
			if( !interfaceList.Contains( sign.OrgName ) )
			{
				interfaceList.Add( sign.OrgName );
                identifierTypes.Add(IdentifierType.TYPE);
			}
			FillVariables( sign, interfaceList, identifierTypes, bExplicitSelection );            
			FillMethods( sign, interfaceList, identifierTypes, bExplicitSelection );
		}

		private static void FillMethods( ISignature2 sign, List<string> interfaceList, List<IdentifierType> identifierTypes, bool bExplicitSelection )
		{
			// Methods can only be listed through ILanguageModelManager4; any other manager throws
			// NotSupportedException.
			ILanguageModelManager4 lanMane4 = SystemInstances.LanguageModelMgr as ILanguageModelManager4;
			if (lanMane4 == null)
			{
				throw new System.NotSupportedException("IlanguageModelManager4");
			}		

			ISignature2[] methods = lanMane4.GetAllMethods(sign);
			foreach( ISignature2 method in methods )			
			{
				// Methods with the Internal attribute are skipped together with all their
				// variables.
				if( !method.HasAttribute( "Internal" ) )
				{
					if( bExplicitSelection == false || (bExplicitSelection && method.HasAttribute( ATTRIBUTE_USE_EXPLICITELY )) )
					{						
						if( !interfaceList.Contains( method.OrgName ) )
						{
                            
							interfaceList.Add( method.OrgName );
                            identifierTypes.Add(IdentifierType.METHOD);
						}
						// The method's own attribute, not the outer flag, decides which of its
						// variables are taken.
						bool bExplVarSel = method.HasAttribute( ATTRIBUTE_EXPLICIT_SELECTION );
						FillVariables( method, interfaceList, identifierTypes, bExplVarSel );                        
					}
				}
			}
		}

        private static void FillVariables(ISignature2 sign, List<string> interfaceList, List<IdentifierType> identifierTypes, bool bExplicitSelection )
		{
            string stAttribKey;

            string stAttribValue;

            Hashtable attrHashTable;

            Operator iVarType;

            foreach ( IVariable variable in ( Utilities.GetAllVariables(sign ) ) )
            {
                iVarType = GetVariableType(variable);

                if (!IsRelevantVarType(sign, iVarType))
                {
                    continue;
                }

                attrHashTable = new Hashtable();

                foreach (object attrKey in variable.Attributes)
                {
                    stAttribKey = (String)attrKey;

                    stAttribValue = variable.GetAttributeValue(stAttribKey);

                    if (stAttribValue == null)
                    {
                        stAttribValue = String.Empty;
                    }

                    attrHashTable.Add(stAttribKey, stAttribValue);
                }

                if (!interfaceList.Contains(variable.OrgName))
                {
                    // A variable named clientid in any casing, or one carrying the omit attribute,
                    // is never listed.
                    if (!variable.OrgName.ToLowerInvariant().Equals("clientid") && !variable.HasAttribute("visualelementinterface_omit"))
                    {
                        //only put those variable in interface list that are marked as explicit, if variables are filtered explicitely then all variable must explicitely marked as "visualelementinterface_use" 
                        if (bExplicitSelection == false || (bExplicitSelection && variable.HasAttribute(ATTRIBUTE_USE_EXPLICITELY)))
                        {
                            interfaceList.Add(variable.OrgName);
                            identifierTypes.Add(IdentifierType.VAR);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Global and return variables are always rejected; inputs are rejected for structs,
		/// methods and properties, so an input parameter of a method is not listed, while the same
		/// input on a function block is.
		/// </summary>
		private static bool IsRelevantVarType( ISignature sign, Operator varType )
		{
			Debug.Assert( sign != null, "sign != null" );
	
			if( varType == Operator.Global || varType == Operator.ReturnVar )
			{
				return false;
			}

			if( ( sign.POUType == Operator.POUStruct || sign.POUType == Operator.POUMethod || sign.POUType == Operator.POUProperty ) &&
				varType == Operator.Input )
			{
				return false;
			}

			return true;
		}

		private static Operator GetVariableType( IVariable var )
		{
			// Flags are tested in a fixed order, so the first match wins: Output with InOut gives
			// Output. An EditorGenerated variable without the earlier flags counts as an input.
			// Anything else falls back to Global, which IsRelevantVarType rejects.
			if( var.HasFlag( VarFlag.Output ) )
			{
				return Operator.Output;
			}
			if( var.HasFlag( VarFlag.Extended ) )
			{
				return Operator.Extended;
			}
			if( var.HasFlag( VarFlag.InOut ) )
			{
				return Operator.InOut;
			}
			if( var.HasFlag( VarFlag.VarInput ) )
			{
				return Operator.Input;
			}

            if (var.HasFlag(VarFlag.EditorGenerated)) // is the method parameter used in FBInit
            {
                return Operator.Input;
            }
			return Operator.Global;
		}
	}
}
