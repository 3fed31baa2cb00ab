/*
 * Edits a parameter group's header values in a bindable form. Each property reads or writes either
 * the ParameterGroup or the separately held PGN and raises PropertyChanged with its own name, and
 * validation is reported through IDataErrorInfo. The PGN number is copied into the group only when
 * PG is read or PGN is validated, so the group's uiPGN is current only after one of those.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    public class CustomPGModel : INotifyPropertyChanged, IDataErrorInfo
    {
        ParameterGroup _PG;
        PGN _pgn;

        /// <summary>
        /// Write-only switch that also sets PDUFormat to 0 for a local device and 240 otherwise. It
        /// raises no PropertyChanged, so bound views do not refresh PDUFormat on their own, and it
        /// decides whether the indexer's PGN check runs.
        /// </summary>
        bool _bLocalDevice;
        public bool LocalDevice
        {
            set
            {
                _bLocalDevice = value;
                if (_bLocalDevice)
                {
                    _pgn.PDUFormat = 0;
                }
                else
                {
                    _pgn.PDUFormat = 240;
                }
            }
        }

        public CustomPGModel()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Replaces both underlying objects, so a PDUFormat set through LocalDevice is lost and
        /// LocalDevice must be set again afterwards; bindings get no notification of the reset.
        /// </summary>
        public void SetDefaultValues()
        {
            _pgn = new PGN();
            _PG = new ParameterGroup();
            _PG.sName = "ParameterGroup";
            _PG.usLength = 8;
            _PG.byPriority =3;
            _PG.sDescription = "";
            _pgn.uiPGN = 0;
            _PG.SignalList = new List<Signal>();
        }

        public ParameterGroup PG
        {
            get
            {
                // Syncs the number into the group before handing the group out.
                _PG.uiPGN = _pgn.uiPGN;
                return _PG;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }      
        public uint PGN
        {
            get
            {
                return _pgn.uiPGN;
            }
            set
            {
                _pgn.uiPGN = value;
                NotifyPropertyChanged("PGN");
            }
        }
        public byte PDUSpecific
        {
            get
            {
                return _pgn.PDUSpecific;
            }
            set
            {
                _pgn.PDUSpecific = value;
                NotifyPropertyChanged("PDUSpecific");
            }
        }
        public byte PDUFormat
        {
            get
            {
                return _pgn.PDUFormat;
            }
            set
            {
                _pgn.PDUFormat = value;
                NotifyPropertyChanged("PDUFormat");
            }
        }
        public byte Datapage
        {
            get
            {
                return _pgn.Datapage;
            }
            set
            {
                _pgn.Datapage = value;
                NotifyPropertyChanged("Datapage");
            }
        }
        public byte Reserved
        {
            get
            {
                return _pgn.Reserved;
            }
            set
            {
                _pgn.Reserved = value;
                NotifyPropertyChanged("Reserved");
            }
        }
        public string Name
        {
            get
            {
                return _PG.sName;
            }
            set
            {
                _PG.sName = value;
                NotifyPropertyChanged("Name");
            }
        }
        public ushort Length
        {
            get
            {
                return _PG.usLength;
            }
            set
            {
                _PG.usLength = value;
                NotifyPropertyChanged("Length");
            }
        }
        public string Description
        {
            get
            {
                return _PG.sDescription;
            }
            set
            {
                _PG.sDescription = value;
                NotifyPropertyChanged("Description");
            }
        }
        public byte Priority
        {
            get
            {
                return _PG.byPriority;
            }
            set
            {
                _PG.byPriority = value;
                NotifyPropertyChanged("Priority");
            }
        }

        #region IDataErrorInfo Members
        /// <summary>
        /// Name errors take precedence; the PGN check runs only when Name passes, and an empty
        /// string means no error.
        /// </summary>
        public string Error
        {
            get
            {
                string sError = this["Name"];
                if (string.IsNullOrEmpty(sError))
                    sError = this["PGN"];
                
                return sError;
            }
        }

        /// <summary>
        /// Column names other than Name and PGN always yield an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "Name")
                {
                    if (string.IsNullOrEmpty(_PG.sName))
                        return Strings.ErrorEmptyText;
                }
                if (columnName == "PGN")
                {
                    // Synced first because the type check reads the group, not _pgn.
                    _PG.uiPGN = _pgn.uiPGN;
                    // For a device that is not local, a group of type P2P is rejected; local
                    // devices skip the check.
                    if (!_bLocalDevice)
                    {
                        if (_PG.Type == ParameterGroup.PGType.P2P)
                        {
                            return Strings.ErrorWrongPGType;
                        }
                    }

                }

                return string.Empty;
            }
        }
        #endregion
    }
}
