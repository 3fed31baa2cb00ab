/*
 * Acts as an input action that can be registered but whose code generation, loading, saving and
 * element-based declaration query all call Debug.Fail and then throw InvalidOperationException.
 * Its only working member is the project-based GetVariablesToDeclare. That method asks for two
 * single variables: one of the event structure type supplied by the library identifiers, and one
 * pointer to the visualization type derived from the owning object's name. A private nested class
 * carries each such declaration.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;

using ILibIdents = PELTELOR.ElreVia.VisualObject.CodeGeneration.ILibraryIdentifiers;
using IVariableToDeclare = PELTELOR.ElreVia.VisualElem.IVariableToDeclare;
using IHasDeclaration = PELTELOR.ElreVia.VisualElem.IInputActionHasDeclaration;
using IHasDeclaration2 = PELTELOR.ElreVia.VisualElem.IInputActionHasDeclaration2;
using IHasDeclaration3 = PELTELOR.ElreVia.VisualElem.IInputActionHasDeclaration3;

namespace PELTELOR.ElreVia.VisualObject.Hotkeys
{
    /// <summary>
    /// Implements IInputAction, so that it can be addded to a ShortKeyFilterHook.
    /// This implementation itself does not do anything. It is the dummy for the
    /// ShortKeyFilterHook, to dispatch with key states.
    /// </summary>
    internal class ExecuteMouseEventsDummyInputAction : GenericObject2, IInputAction, IHasDeclaration2, IHasDeclaration3
    {
        /// <summary>
        /// Supplies the event structure type name used in the declarations; it must be given at
        /// construction.
        /// </summary>
        private ILibIdents _idents;

        public ExecuteMouseEventsDummyInputAction (ILibIdents idents)
        {
            if (idents == null) {
                throw new ArgumentNullException ("idents");
            }
            _idents = idents;
        }

        public string GenerateSTCode (IInputCodeGenerationData data)
        {
        	// Debug.Fail reports the call in debug builds, and the throw that follows makes the
        	// call fail in every build.
        	System.Diagnostics.Debug.Fail ("ExecuteMouseEventsDummyInputAction.GenerateSTCode must not be called!");
        	throw new InvalidOperationException ("ExecuteMouseEventsDummyInputAction.GenerateSTCode must not be called!");
        }

        public void Load (Control control, IVisualElem elem)
        {
        	System.Diagnostics.Debug.Fail ("ExecuteMouseEventsDummyInputAction.Load must not be called!");
        	throw new InvalidOperationException ("ExecuteMouseEventsDummyInputAction.Load must not be called!");
        }

        public void Save (Control control)
        {
        	System.Diagnostics.Debug.Fail ("ExecuteMouseEventsDummyInputAction.Save must not be called!");
        	throw new InvalidOperationException ("ExecuteMouseEventsDummyInputAction.Save must not be called!");
        }

		public IVariableToDeclare[] GetVariablesToDeclare (IVisualElem elem)
		{
			System.Diagnostics.Debug.Fail (
				"ExecuteMouseEventsDummyInputAction.IInputActionHasDeclaration2.GetVariablesToDeclare must not be called");
        	throw new InvalidOperationException (
        		"ExecuteMouseEventsDummyInputAction.IInputActionHasDeclaration2.GetVariablesToDeclare must not be called");
		}

		/// <summary>
		/// Looks up the owning object's meta stub in the given project to get its name, then turns
		/// that name into a type name. For example, a resulting name "T" yields the declaration
		/// types _idents.VisuStructEvent and "POINTER TO T", each with count 1.
		/// </summary>
		public IVariableToDeclare[] GetVariablesToDeclare (int nProjectHandle, Guid gdOwningObject, IVisualElem optionalElem)
		{
            string op = _idents.VisuStructEvent;
            string tp = Common.GetVisuTypename (
                SystemInstances.ObjectMgr.GetMetaObjectStub (nProjectHandle, gdOwningObject).Name);
            return new IVariableToDeclare[] {
                new VariableToDeclare (op, 1),
                new VariableToDeclare ("POINTER TO " + tp, 1)
            };
		}

		/// <summary>
		/// Mutable declaration record; the constructor sets only type and count, so Implicit starts
		/// false and VariableNames and ArrayDeclaration start null until a caller sets them.
		/// </summary>
		private class VariableToDeclare : IVariableToDeclare
		{
			private string _stType;
			private int _iCount;
			private bool _bImplict;
			private string[] _stsVarNames;
			private IArrayDeclaration _arrDecl = null;
			
			public VariableToDeclare (string stRequiredType, int iCount)
			{
				// A null type is rejected, while the count is stored without any check.
				if (stRequiredType == null) {
					throw new ArgumentNullException ("stRequiredType");
				}
				_stType = stRequiredType;
            	_iCount = iCount; 
			}
			
			public string Type {
				get { return _stType; }
				set { _stType = value; }
			}
			
			public int Count {
				get { return _iCount; }
				set { _iCount = value; }
			}
			
			public bool Implicit {
				get { return _bImplict; }
				set { _bImplict = value; }
			}
			
			public string[] VariableNames {
				get { return _stsVarNames; }
				set { _stsVarNames = value; }
			}
			
			public string[] InitialValues {
				// No initial values are supplied, whatever else has been set.
				get { return null; }
			}
			
			public IArrayDeclaration ArrayDeclaration {
				get { return _arrDecl; }
				set { _arrDecl = value; }
			}
		}
    }
}
