using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DefaultGatewayClient
{
	/// <summary>
	/// Keeps callbacks in a static dictionary so the delegates stay reachable while native code may
	/// still call them. Entries leave on deregistration, or when the primary project switches away
	/// from a loaded project.
	/// </summary>
	internal static class CallbackAdministrator
	{
		/// <summary>
		/// Register the callback to be kept aline
		/// </summary>
		/// <param name="callback">A pointer to the callback function</param>
		internal static void RegisterCallback( PFASYNCCALLBACK callback )
		{
			try
			{
				// The project switch handler is attached once, on the first registration, and is
				// not detached here.
				if ( !_bInitialised)
				{
					_bInitialised = true;
					SystemInstances.Engine.Projects.AfterPrimaryProjectSwitched +=new PrimaryProjectSwitchedEventHandler(Projects_AfterPrimaryProjectSwitched);
				}
				// Entries are keyed by hash code; a different callback whose hash code is already
				// present is kept in a separate list.
				int hashCode = callback.GetHashCode();
				if ( !_dictCallbacks.ContainsKey( hashCode ) )
					_dictCallbacks.Add( hashCode, callback );
				else if ( !Object.ReferenceEquals( callback, _dictCallbacks[hashCode] ) && !_listCollidingCallbacks.Exists( o => Object.ReferenceEquals( o, callback ) ) )
					_listCollidingCallbacks.Add( callback );
			}
			catch( Exception ex)
			{
				Debug.WriteLine( "DefaultGatewayClient: Failed to register callbacks:" + ex.Message);
			}
		}

		private static void Projects_AfterPrimaryProjectSwitched( IProject oldProject, IProject newProject )
		{
			// Callbacks are only dropped when switching away from an existing project. The first
			// project opened (old project null) leaves them in place.
			if ( oldProject !=null)
			{
				try
				{
					_dictCallbacks.Clear();				
					_listCollidingCallbacks.Clear();
				}
				catch( Exception ex)
				{
					Debug.WriteLine( "DefaultGatewayClient: Failed to clean up callbacks:" + ex.Message);
				}
			}
		}
		
		/// <summary>
		/// If the callback is included in the dictionary then add it to the GC to keep alive 
		/// </summary>
		/// <param name="callback"></param>
		internal static void DeRegisterGcHandle( object callback)
		{
			try
			{
				// Objects of other types are ignored without error.
				if ( callback is PFASYNCCALLBACK)
				{
					int hashCode = ((PFASYNCCALLBACK)callback).GetHashCode();
					if ( _dictCallbacks.ContainsKey( hashCode ))
					{
						GC.KeepAlive( callback);
						if ( _listCollidingCallbacks.RemoveAll( o => Object.ReferenceEquals( o, callback ) ) == 0 )
							_dictCallbacks.Remove( hashCode);
					}
				}				
			}
			catch( Exception ex)
			{
				Debug.WriteLine( "DefaultGatewayClient: Failed to deregister callbacks:" + ex.Message);
			}
		}

		private static bool _bInitialised = false;
		/// <summary>
		/// This dictionary is used to keep the callback function alive
		/// The key is the hashcode of the object and the value is the object
		/// </summary>
		private static Dictionary<int, object> _dictCallbacks = new Dictionary<int, object>();
		/// <summary>
		/// Callbacks whose hash code is already used by another entry of the dictionary
		/// </summary>
		private static List<object> _listCollidingCallbacks = new List<object>();
	}
}
