using System;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
	/***
    // <summary>
    /// Implementiert die Schnittstelle IScriptModuleIECDecl.
    /// Kapselt die Klasse PELTELOR.ElreVia.Composer.IDecl.
    /// </summary>
    */
	public class ScriptModuleIECDecl : IScriptModuleIECDecl, IEquatable<IScriptModuleIECDecl>
	{
		/// <summary>
		/// This is not null-checked, and every getter, Equals and GetHashCode dereference it.
		/// </summary>
		private IDecl m_Decl;
		
		/***
        // <summary>
        /// Konstruktor.
        /// </summary>
        // <param name="decl">Das zu kapselnde Objekt vom Typ IDecl.</param>
        */
		public ScriptModuleIECDecl(IDecl decl)
		{
			m_Decl = decl;
		}
		
		#region IScriptModuleIECDecl Members

		/***
        // <summary>
        /// Der Name der Deklaration im IEC-Code.
        /// </summary>
        */
		public string name
		{
			get
			{
				return m_Decl.Name;
			}
		}
		
		/***
        // <summary>
        /// Die Deklaration ist vom Typ FB.
        /// </summary>
        */
		public bool is_fb
		{
			get 
			{
				// Each flag compares the same DeclType with a different value, so at most one of
				// the is_ flags is true for a declaration. A kind that none of them tests reads
				// false on all of them.
				return (m_Decl.DeclType == IDecl.DeclarationType.Fb);
			}
		}
		
		/***
        // <summary>
        /// Die Deklaration ist vom Typ Interface.
        /// </summary>
        */
		public bool is_interface
		{
			get 
			{
				return (m_Decl.DeclType == IDecl.DeclarationType.Intf);
			}
		}
		
		/***
        // <summary>
        /// Die Deklaration ist vom Typ Struct.
        /// </summary>
        */
		public bool is_struct
		{
			get 
			{
				return (m_Decl.DeclType == IDecl.DeclarationType.Struct);
			}
		}
		
		/***
        // <summary>
        /// Die Deklaration ist vom Typ Methode.
        /// </summary>
        */
		public bool is_method
		{
			get 
			{
				return (m_Decl.DeclType == IDecl.DeclarationType.Meth);
			}
		}
		
		/***
        // <summary>
        /// Die Deklaration ist vom Typ Union.
        /// </summary>
        */
		public bool is_union
		{
			get 
			{
				return (m_Decl.DeclType == IDecl.DeclarationType.Union);
			}
		}
		
		/***
        // <summary>
        /// Die Deklaration ist ein nicht näher spezifizierter Typ.
        /// </summary>
        */
		public bool is_other
		{
			get 
			{
				return (m_Decl.DeclType == IDecl.DeclarationType.D_Other);
			}
		}

		#endregion
	
		#region object overrides
		
		//to identify objects
		/***
        // <summary>
        /// Überprüft, ob das aktuelle Object mit dem Übergabeparameter Objekt gleich ist.
        /// </summary>
        // <param name="other">Das Objekt mit dem Verglichen werden soll.</param>
        // <returns>Gibt true zurück, wenn die Objekte gleich sind ansonsten false.</returns>
        */
		public bool Equals(IScriptModuleIECDecl other)
		{
			// Wrappers compare by their declaration, and other implementations compare by
			// reference, as in ScriptModuleProxy.
			if (other is ScriptModuleIECDecl)
			{
				return m_Decl.Equals((other as ScriptModuleIECDecl).m_Decl);
			}
			return base.Equals(other);
		}
		/***
        // <summary>
        /// Überprüft, ob das aktuelle Object mit dem Übergabeparameter Objekt gleich ist.
        /// </summary>
        // <param name="other">Das Objekt mit dem Verglichen werden soll.</param>
        // <returns>Gibt true zurück, wenn die Objekte gleich sind ansonsten false.</returns>
        */
		public override bool Equals(object obj) //this avoids compiler-warning
		{
			// Routes object equality through the typed overload, so both overloads agree.
			return obj is IScriptModuleIECDecl && Equals((IScriptModuleIECDecl)obj);
		}

		/***
        // <summary>
        /// Die Hash-Funktion.
        /// </summary>
        // <returns>Der Hash-Wert.</returns>
        */
		public override int GetHashCode()
		{
			// Hash of the wrapped declaration, consistent with Equals.
			return m_Decl.GetHashCode();
		}
		
		#endregion
	}
}
