using System;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    // CAUTION: The GUI updates the WatchdogTime property as soon as the user moves that slider or presses a arrow button.
    //          This will occur for each discrete step. The timer reload factors that correspond to the watchdog time
    //          will not be changed until the user presses the Ok button.

    internal class SlaveConfigModel : AbstractViewModel, IUsrPrmContainer
    {
        #region fields

        /// <summary>
        /// Watchdog time in ms = 10 * fact1 * fact2. With factors from 1 to 255 this gives 10 to
        /// 650250 ms.
        /// </summary>
        private const int WD_FACTOR = 10;                              // fixed watchdog factor

        // properties
        private byte stationAddress;
        private string identNumber;
        private byte minTsdr;
        private byte stationStatus;
        private UInt32 watchdogTime;

        private byte[] _dataImage = new byte[0];
        private byte[] _defaultDataImage = new byte[0];
        private bool _symbolic;

        #endregion

        internal SlaveConfigModel()
        {
        }

        public byte StationAddress
        {
            get { return stationAddress; }
            set
            {
                stationAddress = value;
                NotifyPropertyChanged("StationAddress");
            }
        }

        public string IdentNumber
        {
            get
            {
                return identNumber;
            }
            set
            {
                identNumber = value;
                NotifyPropertyChanged("IdentNumber");
            }

        }

        public byte MinTsdr
        {
            get
            {
                return minTsdr;
            }
            set
            {
                minTsdr = value;
                NotifyPropertyChanged("MinTsdr");
            }

        }
        internal byte StationStatus
        {
            get { return stationStatus; }
            set
            {
                stationStatus = value;
                NotifyPropertyChanged("StationStatus");
            }

        }
        public UInt32 WatchdogTime
        {
            get
            {
                return watchdogTime;
            }
            set
            {
                watchdogTime = value;
                NotifyPropertyChanged("WatchdogTime");
            }

        }
        public byte[] DataImage
        {
            get
            {
                return _dataImage;
            }
            set
            {
                _dataImage = value;
                NotifyPropertyChanged("DataImage");
            }
        }

        public byte[] DefaultDataImage
        {
            get { return _defaultDataImage; }
            private set { _defaultDataImage = value; }
        }

        public void SetToDefault()
        {
            // A copy is stored so later edits to DataImage do not change DefaultDataImage. If no
            // default was loaded, the result is an empty array.
            byte[] outPrm = new byte[DefaultDataImage.Length];
            Array.Copy(DefaultDataImage, outPrm, DefaultDataImage.Length);

            // store it to the slave model
            DataImage = outPrm;
        }

        /// <summary>
        /// Symbolic Values
        /// </summary>
        public bool Symbolic
        {
            get { return _symbolic; }
            set
            {
                _symbolic = value;
                NotifyPropertyChanged("Symbolic");
            }
        }

        /// <summary>
        /// checks whether this parameter change should cause a reload of this model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool CheckReload(object sender, ParameterChangedEventArgs obj)
        {
            long parameterId = obj.Parameter.Id;

            // Only a change of station address or slave parameter data reloads this model. Every
            // other parameter is ignored.
            if (parameterId == SlaveParams.StationAddress.Id ||
                parameterId == SlaveParams.SlavePrmData.Id)
                return true;

            return false;
        }

        #region methods

        /// <summary>
        /// load the values from the config host handle
        /// </summary>
        /// <param name="con">config host handle for the slave</param>
        public override void LoadData(IConnector con)
        {
            ParameterSetAdapter adapter = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);

            StationAddress = (byte)adapter.ReadNumber<byte>(SlaveParams.StationAddress.Id);

            // load the slaves project parameters
            SlavePrmData sd = SlavePrmData.Load(con);
            // Shown as four hex digits, e.g. 2 becomes "0x0002".
            IdentNumber = String.Format("0x{0:X4}", sd.identNumber);
            MinTsdr = sd.minTsdr;

            int nWdFact1 = sd.wdFact1;
            // A zero factor is read as 1, so stored factors of 0 and 0 show 10 ms instead of 0.
            if (nWdFact1 == 0)
                nWdFact1 = 1;

            int nWdFact2 = sd.wdFact2;
            if (nWdFact2 == 0)
                nWdFact2 = 1;

            int nWdTime = GetWDTime(nWdFact1, nWdFact2);
            WatchdogTime = (UInt32)nWdTime;

            StationStatus = sd.stationStatus;

            // Set Data Image
            DataImage = sd.userPrmData;

            // Get Default Data Image
            StructParameter slavePrmData = adapter.ReadStruct(SlaveParams.SlavePrmData.Id);

            if (slavePrmData.Exists)
            {
                StructParameter userPrmData = slavePrmData.ReadStruct(SlavePrmDataComponents.userPrmData.Name);

                if (userPrmData.Exists)
                {
                    ArrayParameter<byte> userParam = userPrmData.ReadArray<byte>(UsrPrmDataComponents.userParameter.Name);

                    bool bValid;
                    string strInitValue = userParam.Parameter.DefaultValue;
                    // DefaultDataImage keeps its previous value when the struct or the user
                    // parameter data does not exist.
                    DefaultDataImage = ParamUtil.CreateNumericArray<byte>(strInitValue, out bValid);
                }
                Symbolic = (Boolean)adapter.ReadBool(SlaveParams.SymbolicValues.Id);
            }
            Symbolic = (Boolean)adapter.ReadBool(SlaveParams.SymbolicValues.Id);
        }

        /// <summary>
        /// save the values to the config host handle
        /// </summary>
        /// <param name="con">config host handle for the slave</param>
        public override void SaveData(IConnector con)
        {
            ParameterSetAdapter adapter = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);
            // The station address is always written. Everything below is written only when the
            // slave parameter struct exists.
            adapter.Write(SlaveParams.StationAddress.Id, StationAddress);

            StructParameter slavePrmData = adapter.ReadStruct(SlaveParams.SlavePrmData.Id);
            if (slavePrmData.Exists)
            {
                slavePrmData.Write(SlavePrmDataComponents.minTsdr.Name, MinTsdr);

                int nWdFact1 = 1;
                int nWdFact2 = 1;
                // The watchdog time is turned back into factors only here, on save, as the note at
                // the top of the class says.
                GetWDFact((UInt32)WatchdogTime, out nWdFact1, out nWdFact2);
                slavePrmData.Write(SlavePrmDataComponents.wdFact1.Name, nWdFact1);
                slavePrmData.Write(SlavePrmDataComponents.wdFact2.Name, nWdFact2);

                // Write status now to modify from station status byte.
                slavePrmData.Write(SlavePrmDataComponents.stationStatus.Name, StationStatus);

                // Write Data Image now to modify from station status byte.
                StructParameter userPrmData = slavePrmData.ReadStruct(SlavePrmDataComponents.userPrmData.Name);
                if (userPrmData.Exists)
                {
                    userPrmData.Write(UsrPrmDataComponents.userParameter.Name, ParamUtil.CreateIECArray(DataImage));

                }
                adapter.Write(SlaveParams.SymbolicValues.Id, Symbolic);
            }
        }

        /// <summary>
        /// The supplied factors determine the watchdog time in msec = TM watchdog factor (are 10) * fact1 * fact2
        /// </summary>
        /// <param name="nFact1"></param>
        /// <param name="nFact2"></param>
        /// <returns></returns>
        private int GetWDTime(int nFact1, int nFact2)
        {
            // Example: factors 2 and 50 give 1000 ms. The clamp keeps the result at 10 or more for
            // any factors below 1.
            int nWdTime = WD_FACTOR * nFact1 * nFact2;
            if (nWdTime < WD_FACTOR)
                nWdTime = WD_FACTOR;

            return nWdTime;
        }

        /// <summary>
        /// Determines Watchdog Factors
        /// </summary>
        /// <param name="nWdTime"></param>
        /// <param name="nFact1"></param>
        /// <param name="nFact2"></param>
        private void GetWDFact(UInt32 nWdTime, out int nFact1, out int nFact2)
        {
            nFact1 = 1;
            nFact2 = 2;

            // 650250 = 10 * 255 * 255 is the largest reachable time. The search below stops only
            // on a value above the request, so this exact value is handled directly.
            if (nWdTime == 650250)
            {
                nFact1 = 255;
                nFact2 = 255;
                return;
            }

            // For each fact1 from 1 upward, fact2 runs up until the time first exceeds the
            // request, and the step before that one is taken. Example: 100 gives 1 and 10. 3000 is
            // out of reach with fact1 = 1 (the maximum there is 2550), so it gives 2 and 150. A
            // request below 10 gives 1 and 1.
            for (int i = 1; i < 256; i++)
            {
                for (int j = i; j < 256; j++)
                {
                    int nWd = GetWDTime(i, j);

                    if (nWd > nWdTime)
                    {
                        nFact1 = i;
                        nFact2 = j - 1;
                        if (nFact2 == 0)
                            nFact2 = 1;
                        return;
                    }
                }
            }
        }

        #endregion

    }
}
