#region IEC-Compliance Checker Options
// Compiler Options : noctrl
#endregion
#region Using
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ObjectCommands;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.InputAssistant;
#endregion

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Defines a 'Change Visu' action (IInputAction).
	/// </summary>
	[TypeGuid( "{B4C3A27B-74E5-4A67-BFA9-12F8C8CDA31F}" ), StorageVersion( "3.3.0.0" )]
	public class ChangeVisuInputAction: GenericObject2, IInputAction, IInputActionReferencesVisualizations, IFindReplace, IIntegratedVisuInputAction, IInputAction2, IInputAction3, IInputAction4
	{
		#region Fields
		/// <summary>
		/// The visualization name used by the Assignment type. It is stored under the "Assign33"
		/// key. The older "Assign" key feeds _stAssignOld, and AfterDeserialize copies from it when
		/// this field comes back null.
		/// </summary>
		[DefaultSerialization( "Assign33" ), DefaultDuplication( DuplicationMethod.SimpleCopy ),StorageVersion( "3.3.0.0" )]
		// name of the visu
		private string _stAssign;
		/// <summary>
		/// Selects the branch taken by ToString, GenerateSTCode, the find/replace members,
		/// GetVariables, Execute and AppendConfigurationXmlSnippet.
		/// </summary>
		[DefaultSerialization( "Type" ), DefaultDuplication( DuplicationMethod.SimpleCopy ), StorageVersion( "3.3.0.0" )]
		// type of change visu action
		private ChangeVisuType _type;
		/// <summary>
		/// ST expression used only by the AssignExpression type; its string value names the
		/// visualization to show at run time.
		/// </summary>
		[DefaultSerialization( "AssignExpr" ), DefaultDuplication( DuplicationMethod.SimpleCopy ), StorageVersion( "3.3.0.0" )]
		private string _stAssignExpr = string.Empty;
		/// <summary>
		/// Name read from the older "Assign" key. Save sets it to null, so from then on
		/// CompilerVersionDependentAssign returns _stAssign under every compiler version.
		/// </summary>
		[DefaultSerialization( "Assign" ), DefaultDuplication( DuplicationMethod.SimpleCopy ), StorageVersion( "3.3.0.0" )]
		private string _stAssignOld = string.Empty;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor for serialization.
		/// </summary>
		public ChangeVisuInputAction()
		{
		}

		/// <summary>
		/// Full constructor.
		/// </summary>
		/// <param name="type">Action-type.</param>
		/// <param name="stAssign">Visualization to assign.</param>
		/// <param name="stAssignExpression">Visualization assignment expresion.</param>
		public ChangeVisuInputAction( ChangeVisuType type, string stAssign, string stAssignExpression )
		{
			// Both strings start empty. _stAssignExpr is then overwritten by the argument, while
			// _stAssignOld stays empty rather than null.
			_stAssignExpr = string.Empty;
			_stAssignOld = string.Empty;

			_stAssign = stAssign;
			_stAssignExpr = stAssignExpression;
			_type = type;
		}
		#endregion

		#region Public Methods
		// deserialize
		public override void AfterDeserialize()
		{
			// The base class runs first, so the serialized fields are in place before the older
			// name is migrated.
			base.AfterDeserialize();
			//IEC-CHECKER:IGNORE_BEGIN:NOT_NULL_COMPARE
			if ( _stAssign == null && _stAssignOld != null )
			{
				// An older dotted name with exactly three segments keeps only the last one, e.g.
				// "A.B.Main" becomes "Main". "Lib.Main" or "Main" is copied whole.
				string[] names = _stAssignOld.Split( '.' );
				if ( names.Length == 3 )
					_stAssign = names[2];
				else
					_stAssign = _stAssignOld;
			} 
			//IEC-CHECKER:IGNORE_END:NOT_NULL_COMPARE
		}

		/// <summary>
		/// Default string representation.
		/// </summary>
		/// <returns>String representation.</returns>
		public override string ToString()
		{
			// Assignment shows the visu name and AssignExpression shows the expression. Next and
			// Previous fall through to the enum member name.
			if ( _type == ChangeVisuType.AssignExpression )
				return _stAssignExpr;
			if ( _type == ChangeVisuType.Assignment )
				return _stAssign;
			return _type.ToString();
		}
		#endregion        

		#region IInputAction Members
		/// <summary>
		/// <see cref="IInputAction.Load(System.Windows.Forms.Control,IVisualElem)"/>
		/// </summary>
		public void Load( Control control, IVisualElem elem )
		{
			if ( elem == null )
			{
				throw new ArgumentNullException( "elem", "Argument must not be null for a call to Load(Control, IVisualElem)" );
			}
			// Delegates to the four-argument Load, passing the primary project's handle and the
			// element's owning object GUID.
			Load( control, PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle, elem.OwningObjectGuid, elem );
		}

		/// <summary>
		/// <see cref="IInputAction.Save(Control)"/>
		/// </summary>
		public void Save( Control control )
		{
			if ( control == null )
			{
				throw new ArgumentNullException( "control" );
			}
			if (!( control is ChangeVisuInputActionControl ))
			{
				throw new ArgumentException( "control" );
			}

			ChangeVisuInputActionControl ctrl = (ChangeVisuInputActionControl)control;
			
			// All three values are copied whatever type is selected, so text left in a disabled
			// box is stored too. Clearing _stAssignOld makes the current name win from now on.
			_stAssign = ctrl.AssignValue;
			_stAssignOld = null;
			_stAssignExpr = ctrl.AssignExpressionValue;
			_type = ctrl.TypeOf;
		}

		/// <summary>
		/// <see cref="IInputAction.GenerateSTCode(IInputCodeGenerationData)"/>
		/// </summary>
		public string GenerateSTCode( IInputCodeGenerationData data )
		{
			// Default name of the client-data variable in the generated ST;
			// IInputCodeGenerationData2 can supply a different one.
			string stClientDataVariable = "pClientData";
			if (data is IInputCodeGenerationData2)
			{
				stClientDataVariable = ((IInputCodeGenerationData2)data).SpecialVariables.ClientDataVariable;
			}

			ILibraryIdentifiers libIds = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
			Debug.Assert( libIds != null );

			StringBuilder sb = new StringBuilder( 200 );
			sb.Append( "{implicit on}\r\n" );
			switch ( _type )
			{
				case ChangeVisuType.AssignExpression:
					// The expression is inserted unquoted, so the ST compiler evaluates it, giving
					// e.g. "<itf>.SetMainVisu(pClientData, myExpr);".
					sb.AppendFormat( "{0}.SetMainVisu({1}, {2});\r\n", libIds.VisuManagerItf, stClientDataVariable, _stAssignExpr );
					break;
				case ChangeVisuType.Assignment:
                    // The compile-time checks use the compiler-dependent name, which may be the
                    // older stored value. The SetMainVisu call below always passes _stAssign as a
                    // quoted literal.
                    string stAssign = CompilerVersionDependentAssign;
					string stError = string.Format( Strings.VisuNotExistingPattern, stAssign );

					string stDeclareVariableHint = string.Empty;
					// From compiler 3.4 on, an ELSIF branch adds a compile warning when the POU
					// exists but no variable with the name built by VisuInstanceNameBuilder is
					// defined.
					if ( CompilerVersions.GE_34 )
					{
						stDeclareVariableHint = "\r\n{ELSIF NOT defined (" + "variable:" + VisuInstanceNameBuilder.BuildInstanceName( data, stAssign ) + ")}\r\n"
							+ "{warning '" + string.Format( Strings.VisuNotInstantiatedOnPlcPattern, stAssign ) + "' show_compile}\r\n";
					}

					// Doubled braces emit literal braces. For name "Main" this yields {IF NOT
					// defined(pou:Main<VISU_FB_EXTENSION>)}, then a show_compile warning, the
					// optional ELSIF part and {END_IF}.
					sb.AppendFormat(
						"{{IF NOT defined(pou:{0})}}\r\n{{warning '{1}' show_compile}}{2}\r\n{{END_IF}}\r\n"
						, GetNameWithoutAppSpec( stAssign ) + Constants.VISU_FB_EXTENSION, stError, stDeclareVariableHint );
					sb.AppendFormat( "{0}.SetMainVisu({1}, '{2}');\r\n", libIds.VisuManagerItf, stClientDataVariable, _stAssign );
					break;
				case ChangeVisuType.Next:
					sb.AppendFormat( "{0}.NextMainVisu({1});\r\n", libIds.VisuManagerItf, stClientDataVariable );
					break;
				case ChangeVisuType.Previous:
					// Previous is generated as a LastMainVisu call, matching Execute.
					sb.AppendFormat( "{0}.LastMainVisu({1});\r\n", libIds.VisuManagerItf, stClientDataVariable );
					break;
			}
			sb.Append( "{implicit off}\r\n" );
			return sb.ToString();
		}
		#endregion

		#region IFindReplace Members

		/// <summary>
		/// <see cref="IFindReplace.GetSearchableTextBlocks()"/>
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			// Exactly one block is returned for the two assignment types and none for Next or
			// Previous. Replace must pick its text field by the same _type test, because the
			// positions it receives point into the text returned here.
			SearchableTextBlock[] blocks = new SearchableTextBlock[1];

			if ( _type == ChangeVisuType.AssignExpression )
			{
				blocks[0] = new SearchableTextBlock();
				blocks[0].Text = this._stAssignExpr;
				blocks[0].PositionIds = new long[]{-1, 0};
				blocks[0].PositionOffsets = new int[2];

			}
			else if ( _type == ChangeVisuType.Assignment )
			{
				blocks[0] = new SearchableTextBlock();
				blocks[0].Text = this._stAssign;
				blocks[0].PositionIds = new long[]{-1, 0};
				blocks[0].PositionOffsets = new int[2];
			}
			else
			{
				blocks = new SearchableTextBlock[0];
			}
			return blocks;
		}

		/// <summary>
		/// <see cref="IFindReplace.Replace(long,int,string)"/>
		/// </summary>
		public void Replace( long nPosition, int nLength, string stReplacement )
		{
			long lPositionId;
			short shPositionOffset;

			// Only the offset part of the split position is used, as the start index in the text
			// chosen by _type. Example: "MainVisu" with offset 2, length 3 and replacement "X"
			// becomes "Maisu" after Remove and then "MaXisu". Next and Previous are left
			// unchanged.
			PositionHelper.SplitPosition( nPosition, out lPositionId, out shPositionOffset );

			if ( _type == ChangeVisuType.AssignExpression )
			{
				string text = this._stAssignExpr;
				text = text.Remove( shPositionOffset, nLength );
				text = text.Insert( shPositionOffset, stReplacement );
				this._stAssignExpr = text;

			}
			else if ( _type == ChangeVisuType.Assignment )
			{
				string text = this._stAssign;
				text = text.Remove( shPositionOffset, nLength );
				text = text.Insert( shPositionOffset, stReplacement );
				this._stAssign = text;
			}
		}
		#endregion

		#region IInputActionReferencesVisualizations Members

		/// <summary>
		/// <see cref="IInputActionReferencesVisualizations.ReferencedVisuNames"/>
		/// </summary>
		public string[] ReferencedVisuNames
		{
			get
			{
				// Uses the compiler-dependent name, so an older stored name is reported under
				// older compilers. A null or empty name yields an empty array.
				string stAssign = this.CompilerVersionDependentAssign;
				if ( stAssign != null && stAssign.Length > 0 )
				{
					return new string[] { stAssign };
				}
				return new string[0];
			}
		}
		#endregion

		#region Helper Methods

		/// <summary>
		/// From compiler 3.3 on, names pass through unchanged. Below that, two-segment names are
		/// kept and any other name is cut to its last segment, e.g. "A.B.Main" becomes "Main" and
		/// "Main" stays "Main".
		/// </summary>
		private string GetNameWithoutAppSpec( string st )
		{
			if ( Common.CompilerVersionManager.CompilerVersionToUse() >= new Version( 3, 3, 0, 0 ) )
			{
				return st;
			}

			string[] names = st.Split( '.' );

			if ( names.Length == 0 )
				return string.Empty;

			if ( names.Length == 2 )
				return st;

			return names[names.Length - 1];
		}

		#endregion

		private string CompilerVersionDependentAssign
		{
			get
			{
				// Returns _stAssign for compiler 3.3 or later, or when there is no older value.
				// Otherwise it returns the value read from the older "Assign" key.
				if ( Common.CompilerVersionManager.CompilerVersionToUse() >= new Version( 3, 3, 0, 0 )
					||
					_stAssignOld == null )
				{
					return _stAssign;
				}
				return _stAssignOld;
			}
		}
		
		#region IIntegratedVisuInputAction Members

		///<inheritdoc />
		public void Initialize( IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication )
		{
			// nothing to do
		}

		///<inheritdoc />
		public IIntegratedVisuInputActionAvailability Available
		{
			// The integrated visualization path accepts this action unconditionally and reports no
			// message.
			get { return IIntegratedVisuInputActionAvailability.Available; }
		}

		///<inheritdoc />
		public string Message
		{
			get { return string.Empty; }
		}

		///<inheritdoc />
		public IInputVariable[] GetVariables(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
		{
			// Returns null, not an empty array, for Next and Previous or for an empty expression.
			// Assignment wraps the name in quotes, e.g. Main becomes 'Main', so its expression is
			// never empty, even for a null name.
			IInputVariable[] inputVariables = null;

			// a string literal and the complex variable we need to evaluate
			string stExpression = null;

			switch (_type)
			{
				case ChangeVisuType.Assignment:
					stExpression = string.Format("'{0}'", _stAssign);
					break;
				case ChangeVisuType.AssignExpression:
					stExpression = _stAssignExpr;
					break;
			}

			if (!string.IsNullOrEmpty(stExpression))
			{
				inputVariables = new IInputVariable[1];
				inputVariables[0] = new InputVariable(stExpression, InputVariableType.StdLengthStringType, variablePreprocessor);
			}
			
			return inputVariables;
		}

		///<inheritdoc />
		public bool FinalCheckHasErrors(IInputVariable[] variables, IVariablePreprocessor variablePreprocessor)
		{
			return false;
		}

		/// <inheritdoc />
		public void Execute(IIntegratedVisuInputActionExecuteArguments arguments, IInputVariable[] variables, IVariablePreprocessor variablePreprocessor, IIntegratedVisuOnlineManager onlineManager)
		{
			// For both assignment types this relies on variables[0] built by GetVariables. Its
			// online value, converted to a string, is the visualization name. Next and Previous
			// need no variables.
			IVisuManagerBase visuManager = arguments.GeneratedVisualizationInstance.VisuManager;
			IGlobalContext context = arguments.GeneratedVisualizationInstance.GlobalContext;

			switch (_type)
			{
				case ChangeVisuType.Assignment:
				case ChangeVisuType.AssignExpression:
					visuManager.SetMainVisu(arguments.ClientData, variables[0].OnlineVarRef.Value.ToString(), context);
					break;
				case ChangeVisuType.Next:
					visuManager.NextMainVisu(arguments.ClientData, context);
					break;
				case ChangeVisuType.Previous:
					visuManager.LastMainVisu(arguments.ClientData, context);
					break;
			}

		}

		#endregion

		#region IInputAction3 Members
		/// <summary>
		/// <see cref="IInputAction3.Load(System.Windows.Forms.Control,System.Int32,System.Guid,IVisualElem)"/>
		/// </summary>
		public void Load( Control control, int nProjectHandle, Guid gdOwningObject, IVisualElem elem )
		{
			if ( control == null )
			{
				throw new ArgumentNullException( "control" );
			}
			if (!( control is ChangeVisuInputActionControl ))
			{
				throw new ArgumentException( "control" );
			}

			ChangeVisuInputActionControl ctrl = (ChangeVisuInputActionControl)control;

			// Intellisense is set up before the values are written. That way AssignExpressionValue
			// goes into the IEC editor created there rather than the replaced text box. Setting
			// TypeOf also refreshes the enabled states.
			ctrl.ObjectGuid = gdOwningObject;
			ctrl.InitializeIntellisense( PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle, gdOwningObject );
			ctrl.TypeOf = _type;
			ctrl.AssignExpressionValue = _stAssignExpr;
			ctrl.AssignValue = _stAssign;
		}
		#endregion

		#region IInputAction4 Members

		/// <summary>
		/// <see cref="IInputAction4.LocalizedName"/>
		/// </summary>
		public string LocalizedName
		{
			get { return Strings.ChangeVisu_Name; }
		}

		/// <summary>
		/// <see cref="IInputAction4.RequiresElementInstance"/>
		/// </summary>
		public bool RequiresElementInstance
		{
			get { return false; }
		}

		/// <inheritdoc/>
		public ICollection<string> AppendConfigurationXmlSnippet( IVisualElem visualElem, IWebVisualizationXmlGenerator xmlGenerator, XmlTextWriter xmlwriter )
		{
			// Assignment is quoted as a string literal. AssignExpression is normalised first when
			// the generator supports IWebVisualizationXmlGenerator2. The Assign element holds the
			// RPN snippets and is written only for a non-empty expression, while Type is always
			// written. The method returns null.
			string exprToEvaluate = null;

			switch (_type)
			{
				case ChangeVisuType.Assignment:
					exprToEvaluate = string.Format("'{0}'", _stAssign);
					break;
				case ChangeVisuType.AssignExpression:
					exprToEvaluate = _stAssignExpr;
					if (xmlGenerator is IWebVisualizationXmlGenerator2)
					{
						exprToEvaluate = ((IWebVisualizationXmlGenerator2)xmlGenerator).AddNormalizedComplexVariable(exprToEvaluate);
					}
					break;
			}

			if ( !string.IsNullOrEmpty( exprToEvaluate ) )
			{
				xmlwriter.WriteStartElement( "Assign" );
				ICollection<IXmlSnippet> snippets = xmlGenerator.GetRPN( exprToEvaluate );
				foreach (IXmlSnippet snippet in snippets)
				{
					snippet.AppendXmlSnippet( xmlwriter );
				}
				xmlwriter.WriteEndElement();
			}
			xmlwriter.WriteElementString( "Type", _type.ToString() );
			return null;
		}

		#endregion

		#region ISTCodeSnippetProvider Members

		/// <summary>
		/// <see cref="ISTCodeSnippetProvider.STSnippets"/>
		/// </summary>
		public IEnumerable<IInputCodeSnippet> STSnippets
		{
			get
			{
				// Only AssignExpression exposes its expression, as one snippet with tag 0.
				// SetSnippetValue accepts back only that tag for that type and returns false
				// otherwise, leaving the action unchanged.
				if ( _type == ChangeVisuType.AssignExpression )
				{
					return new IInputCodeSnippet[] { new InputCodeSnippet( this._stAssignExpr, 0, false ) };
				}
				return new IInputCodeSnippet[0];
			}
		}

		/// <summary>
		/// <see cref="ISTCodeSnippetProvider.SetSnippetValue(string,byte)"/>
		/// </summary>
		public bool SetSnippetValue( string stSnippet, byte btTag )
		{
			if ( stSnippet == null ) throw new ArgumentNullException( "stSnippet" );

			if ( btTag == 0 && _type == ChangeVisuType.AssignExpression )
			{
				_stAssignExpr = stSnippet;
				return true;
			}
			return false;
		}

		#endregion
	}
}
