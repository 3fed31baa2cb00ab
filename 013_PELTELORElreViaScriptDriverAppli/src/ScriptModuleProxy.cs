using System;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
	/***
    // <summary>
    /// Implementiert die Schnittstelle IScriptModuleProxy.
    /// Kapselt die Klasse PELTELOR.ElreVia.Composer.IModuleProxyDecl.
    /// </summary>
    */
	public class ScriptModuleProxy : IScriptModuleProxy, IEquatable<IScriptModuleProxy>
	{
		/// <summary>
		/// Every member dereferences this without a check, so a null proxy makes each getter,
		/// Equals and GetHashCode throw.
		/// </summary>
		private IModuleProxyDecl m_Proxy;
		
		/***
        // <summary>
        /// Konstruktor.
        /// </summary>
        // <param name="proxy">Das zu kapselnde Objekt vom Typ IModuleProxyDecl.</param>
        //
        */
		public ScriptModuleProxy(IModuleProxyDecl proxy)
		{
			m_Proxy = proxy;
		}
		
		//ID
		/***
        // <summary>
        /// Die ID des Proxy-Moduls.
        /// </summary>
        */
		public string id
		{
			get
			{
				return m_Proxy.Id;
			}
		}
		
		//declaration of the target function block
		/***
        // <summary>
        /// Die Deklaration des Proxy-Moduls.
        /// </summary>
        */
		public IScriptModuleIECDecl iec_declaration
		{
			get
			{
				// A new wrapper is built on each read. Two reads still compare equal because
				// ScriptModuleIECDecl.Equals compares the wrapped declarations.
				return new ScriptModuleIECDecl(m_Proxy.FBDecl);
			}
		}
		
		#region object overrides
		
		//to identify objects
		/***
        // <summary>
        /// Überprüft, ob das aktuelle Object mit dem Übergabeparameter Objekt gleich ist.
        /// </summary>
        // <param name="other">Das Objekt mit dem Verglichen werden soll.</param>
        // <returns>Gibt true zurück, wenn die Objekte gleich sind ansonsten false.</returns>
        */
		public bool Equals(IScriptModuleProxy other)
		{
			// Two wrappers of the same proxy are equal. Any other implementation falls back to
			// reference equality.
			if (other is ScriptModuleProxy)
			{
				return m_Proxy.Equals((other as ScriptModuleProxy).m_Proxy);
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
		public override bool Equals(object obj)
		{
			return obj is IScriptModuleProxy && Equals((IScriptModuleProxy)obj);
		}

		/***
        // <summary>
        /// Die Hash-Funktion.
        /// </summary>
        // <returns>Der Hash-Wert.</returns>
        */
		public override int GetHashCode() //this avoids compiler-warning
		{
			// Hashes the wrapped proxy, so the hash agrees with Equals.
			return m_Proxy.GetHashCode();
		}
		
		#endregion
	}
}
