/*
 * Holds the last read diagnosis values of a slave: status bytes, master address, ident number
 * halves and the extended diagnosis length and bytes. Each setter stores its value and then raises
 * PropertyChanged with the property name, and DiagMessageControl answers every such event by
 * redrawing its whole display.
 */
using System;
using System.ComponentModel;
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus
{
	class DiagModel : INotifyPropertyChanged
	{
		public DiagModel()
		{
		}

		// this event is called when a value of the diag message is changed
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The event is raised only when a handler is attached and EnableEvents is true; a value
		/// set while events are off is stored silently and shows only after the next enabled
		/// change.
		/// </summary>
		protected void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null && EnableEvents)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}
		private bool _bEnableEvents = true;
		public bool EnableEvents
		{
			get
			{
				return this._bEnableEvents;
			}
			set
			{
				this._bEnableEvents = value;
			}
		}

		internal Status1 Status1
		{
			get
			{
				return status1; 
			}
			set
			{
				status1 = value;
				// Raised even when the new value equals the old one, so writing all eight fields
				// causes eight redraws.
				NotifyPropertyChanged("Status1");
			}
		}

		internal Status2 Status2
		{
			get
			{
				return status2; 
			}
			set
			{
				status2 = value;
				NotifyPropertyChanged("Status2");
			}
		}
		internal byte Status3
		{
			get
			{
				return status3;
			}
			set
			{
				status3 = value;
				NotifyPropertyChanged("Status3");
			}
		}
		internal byte MasterAddr
		{
			get
			{
				return masterAddr; 
			}
			set
			{
				masterAddr = value;
				NotifyPropertyChanged("MasterAddr");
			}
		}
		internal byte IdentNrHigh
		{
			get
			{
				return identNrHigh;
			}
			set
			{
				identNrHigh = value;
				NotifyPropertyChanged("IdentNrHigh");
			}
		}

		internal byte IdentNrLow
		{
			get
			{
				return identNrLow;
			}
			set
			{
				identNrLow = value;
				NotifyPropertyChanged("IdentNrLow");
			}
		}

		internal byte ExtDiagLen
		{
			get
			{
				return extDiagLen; 
			}
			set
			{
				extDiagLen = value;
				NotifyPropertyChanged("ExtDiagLen");
			}
		}

		internal byte[] ExtDiag
		{
			get
			{
				return extDiag; 
			}
			// The array reference is stored as given, so later changes the caller makes to that
			// array show through this property.
			set
			{
				extDiag = value;
				NotifyPropertyChanged("ExtDiag");
			}
		}

		internal string GetMessage()
		{
			return string.Format("s1: = {0}\ns2: = {1}\ns3: = {2}\n", status1, status2, status3);
		}

		Status1 status1;
		Status2 status2;
		byte status3;
		byte masterAddr;
		byte identNrHigh;
		byte identNrLow;
		byte extDiagLen;
		byte[] extDiag;
	}
}
