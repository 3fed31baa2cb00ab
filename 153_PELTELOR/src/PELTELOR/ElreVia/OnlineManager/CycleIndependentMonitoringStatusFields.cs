/*
 * Status-bar field that shows whether the active online application is monitoring in cycle or out
 * of cycle. Visible looks up the primary project's active application on every call and stores it
 * in _onlapp, which Text then polls; until Visible has found one, Text just repeats the last
 * state. Text is the only place _bCycleIndependent is set, so BackColor and DoubleClickCommand
 * follow the state from the latest Text call. The out-of-cycle state is held for a second after
 * monitoring stops, so shorter gaps do not switch the display back.
 */
using System;
using PELTELOR.ElreVia.Core.Views;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.OnlineManager
{
    [TypeGuid("{CD9E6164-5D1F-4F74-8195-0FDC59F8818A}")]
    public class CycleIndependentMonitoringStatusFields : ITextStatusField
    {
        /// <summary>
        /// Tick count of the last time out-of-cycle monitoring was seen active, starting at
        /// construction time; it is also reset whenever the flag is cleared.
        /// </summary>
        private long _lDelay = DateTime.Now.Ticks;
        private bool _bCycleIndependent = false;
        private OnlineApplication _onlapp = null;

        public string Text
        {
            get 
            {
                if( _onlapp != null )
                {
                    if( _onlapp.IsCycleIndependentMonitoringInProgress )
                    {
                        _bCycleIndependent = true;
                        _lDelay = DateTime.Now.Ticks;
                    }
                    else
                    {
                        DateTime now = DateTime.Now;
                        // 10,000,000 ticks of 100 ns is one second, so the flag clears only after
                        // monitoring has been off for more than a second, and only when Text is
                        // read.
                        if( now.Ticks - _lDelay > 10000000 )
                        {
                            _lDelay = DateTime.Now.Ticks;
                            _bCycleIndependent = false;
                        }
                    }
                }
                if( _bCycleIndependent )
                {
                    return Strings.Monitoring_OutOfCycle;
                }
                else
                {
                    return Strings.Monitoring_InCycle;
                } 
            }
        }

        public Color ForeColor
        {
            get { return Color.Black; }
        }

        public Color BackColor
        {
            get 
            {
                if( _bCycleIndependent )
                {
                    return Color.Red;
                }
                else
                { 
                    return Color.Transparent; 
                } 
            }
        }

        public int Width
        {
            get { return 120; }
        }

        public bool Visible
        {
            get 
            {
                // Shown only for a logged-in application that supports cycle-independent
                // monitoring; the lookup also refreshes _onlapp for Text.
                if( SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication != Guid.Empty )
                {
                    _onlapp = SystemInstances.OnlineMgr.GetApplication( SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication ) as OnlineApplication;
                    if( _onlapp != null && _onlapp.IsCycleIndependentMonitoringSupported && _onlapp.IsLoggedIn )
                    {    
                        return true;
                    }
                }
                return false;
            }
        }

        public ICommand DoubleClickCommand
        {
            get
            {
                // Reading this property shows the matching description as an information message,
                // and it returns no command.
                if( SystemInstances.Engine.Frame != null )
                {
                    if( _bCycleIndependent )
                    {
                        SystemInstances.Engine.MessageService.Information( Strings.Monitoring_OutOfCycle_Descr );
                    }
                    else
                    {
                        SystemInstances.Engine.MessageService.Information( Strings.Monitoring_InCycle_Descr );
                    }
                }
                return null;
            }
        }
    }
}
