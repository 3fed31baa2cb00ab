/*
 * Turns runtime notifications into IDE messages. Error, Warning and Information each pick the
 * richest message service available. IMessageService5 gets the text plus a details callback and a
 * RuntimeNotificationEventArgs. IMessageService3 gets the text with the key
 * "OnlineManager.RuntimeNotification" and the raw notification values. Any other service gets only
 * the text. Exception is routed to Error. When the details callback runs,
 * OnRuntimeNotificationDetails formats the stored values and posts them as an information message.
 */
using System;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineManager
{
	public class RuntimeNotificationEventArgs : EventArgs
	{
		private string _sCmpName;
		private uint _uiCmpId;
		private int _iClassID;
		private int _iErrorID;
		private int _iInfoID;
		private string _sInfoText;
		
		public RuntimeNotificationEventArgs( string sCmpName, uint uiCmpId, int iClassID, int iErrorID, int iInfoID, string sInfoText )
		{
			_sCmpName = sCmpName;
			_uiCmpId = uiCmpId;
			_iClassID = iClassID;
			_iErrorID = iErrorID;
			_iInfoID = iInfoID;
			_sInfoText = sInfoText;
		}

		/// <summary>
		/// The info text is stored but not passed to the format; only component name and id, class,
		/// error and info ids are.
		/// </summary>
		public string Details
		{
			get
			{
                LStringBuilder s = new LStringBuilder();
				s.AppendFormat( Strings.RuntimeNotificationDetails, _sCmpName, _uiCmpId, _iClassID, _iErrorID, _iInfoID);
				return s.ToString();
			}
		}
	}

	public class RuntimeNotificationHandler : IRuntimeNotificationHandler
	{	
		/// <summary>
		/// Expects the RuntimeNotificationEventArgs passed along by Error, Warning or Information.
		/// </summary>
		public void OnRuntimeNotificationDetails( object sender, EventArgs e )
		{
			RuntimeNotificationEventArgs args = e as RuntimeNotificationEventArgs;
			SystemInstances.Engine.MessageService.Information( args.Details );
		}		
		
        public void Exception(string sDialogText, string sCmpName, uint uiCmpId, int iClassID, int iErrorID, int iInfoID, string sInfoText)
        {
            Error( sDialogText, sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sInfoText );
        }

        public void Error( string sDialogText, string sCmpName, uint uiCmpId, int iClassID, int iErrorID, int iInfoID, string sInfoText )
		{
			// Both casts are tried up front, and IMessageService5 wins when the service implements
			// both.
			IMessageService3 ms3 = SystemInstances.Engine.MessageService as IMessageService3;
            IMessageService5 ms5 = SystemInstances.Engine.MessageService as IMessageService5;
            if( ms5 != null )
            {
                RuntimeNotificationEventArgs args = new RuntimeNotificationEventArgs( sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sInfoText );
                // The callback and args travel with the message, so Details is formatted only when
                // the callback runs.
                ms5.ErrorWithDetails( sDialogText, new EventHandler( OnRuntimeNotificationDetails ), args, "OnlineManager.RuntimeNotification", new object[] {sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sInfoText} );
            }
			else if( ms3 != null )
				ms3.Error( sDialogText, "OnlineManager.RuntimeNotification", new object[] {sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sInfoText} );
			else 
				SystemInstances.Engine.MessageService.Error( sDialogText );
		}
		
		/// <summary>
		/// Same service selection as Error, using the warning variants.
		/// </summary>
		public void Warning( string sDialogText, string sCmpName, uint uiCmpId, int iClassID, int iErrorID, int iInfoID, string sInfoText )
		{
			IMessageService3 ms3 = SystemInstances.Engine.MessageService as IMessageService3;
            IMessageService5 ms5 = SystemInstances.Engine.MessageService as IMessageService5;
            if( ms5 != null )
            {
                RuntimeNotificationEventArgs args = new RuntimeNotificationEventArgs( sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sInfoText );
                ms5.WarningWithDetails( sDialogText, new EventHandler( OnRuntimeNotificationDetails ), args, "OnlineManager.RuntimeNotification", new object[] {sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sInfoText} );
            }
			else if( ms3 != null )
				ms3.Warning( sDialogText, "OnlineManager.RuntimeNotification", new object[] {sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sInfoText} );
			else 
				SystemInstances.Engine.MessageService.Warning( sDialogText );
		}
		
		/// <summary>
		/// Same service selection as Error, using the information variants.
		/// </summary>
		public void Information( string sDialogText, string sCmpName, uint uiCmpId, int iClassID, int iErrorID, int iInfoID, string sInfoText )
		{
			IMessageService3 ms3 = SystemInstances.Engine.MessageService as IMessageService3;
            IMessageService5 ms5 = SystemInstances.Engine.MessageService as IMessageService5;
            if( ms5 != null )
            {
                RuntimeNotificationEventArgs args = new RuntimeNotificationEventArgs( sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sInfoText );
                ms5.InformationWithDetails( sDialogText, new EventHandler( OnRuntimeNotificationDetails ), args, "OnlineManager.RuntimeNotification", new object[] {sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sInfoText} );
            }
            else if( ms3 != null )
				ms3.Information( sDialogText, "OnlineManager.RuntimeNotification", new object[] {sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sInfoText} );
			else
				SystemInstances.Engine.MessageService.Information( sDialogText );
		}
 	}
}
