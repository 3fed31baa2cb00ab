// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the one DTM of the catalogue, a plain
// stand-in of a field device's DTM. Its data set holds three parameters (Gain, Offset, Range); online it reaches a
// stand-in field device (one per DTM id, kept for the process) whose parameters an upload reads and a download writes.
using System.Collections.Generic;
using System.Xml;
using OEMFDTContainer.Runtime.DTMCatalogData;
using OEMFDTContainer.Runtime.Xml;

namespace OEMFDTContainer.Runtime
{
    public class StandInDtm : IDTMProxy
    {
        public const string PROGID = "OEMFDTContainer.StandInDeviceDtm.1";

        /// <summary>The parameters and the values of a new data set.</summary>
        private static readonly string[,] s_defaults = { { "Gain", "1" }, { "Offset", "0" }, { "Range", "0" } };

        /// <summary>The stand-in field devices by DTM id: their parameters (the device's own values until a download).</summary>
        private static readonly Dictionary<string, Dictionary<string, string>> s_devices = new Dictionary<string, Dictionary<string, string>>();

        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();
        private readonly FrameProject _project;
        private DTMStateEnum _state = DTMStateEnum.DtmStateOffline;
        private bool _bCancelled;

        public static readonly DTMInfo Info = new DTMInfo(PROGID, "Stand-in Device DTM", new VendorInfo("OEMFDTContainer"), "1.0.0.0", "1.2",
            new DeviceTypeInfo[] { new DeviceTypeInfo(PROGID, "Stand-in Device", DTMType.device, new ProtocolInfo[] { new ProtocolInfo("StandInBus", "Stand-in bus") }, new ProtocolInfo[0]) });

        internal StandInDtm(string stDtmId, string stData, FrameProject project)
        {
            DTMID = stDtmId;
            _project = project;
            for (int i = 0; i < s_defaults.GetLength(0); i++)
                _parameters[s_defaults[i, 0]] = s_defaults[i, 1];
            if (!string.IsNullOrEmpty(stData))
                SetParameterXml(stData);
        }

        /// <summary>The parameters of the stand-in field device of the DTM id (its own values where none was written).</summary>
        public static Dictionary<string, string> GetFieldDevice(string stDtmId)
        {
            Dictionary<string, string> device;
            if (!s_devices.TryGetValue(stDtmId, out device))
            {
                device = new Dictionary<string, string>();
                for (int i = 0; i < s_defaults.GetLength(0); i++)
                    device[s_defaults[i, 0]] = (int.Parse(s_defaults[i, 1]) + 10 * (i + 1)).ToString();
                s_devices[stDtmId] = device;
            }
            return device;
        }

        public string DTMID { get; private set; }

        public DTMStateEnum DTMState
        {
            get { return _state; }
        }

        public bool IsBusy
        {
            get { return _state == DTMStateEnum.dtmUploadStarted || _state == DTMStateEnum.dtmUploadInProgress || _state == DTMStateEnum.dtmDownloadStarted || _state == DTMStateEnum.dtmDownloadInProgress; }
        }

        public bool IsOnline
        {
            get { return _state == DTMStateEnum.DtmStateOnline; }
        }

        public bool SupportsOnlineFunctions
        {
            get { return true; }
        }

        public DeviceTypeInfo DTMDeviceTypeInfo
        {
            get { return Info.DeviceTypes[0]; }
        }

        public bool GoOnline()
        {
            if (_state != DTMStateEnum.DtmStateOffline)
                return false;
            SetState(DTMStateEnum.DtmStateOnline);
            return true;
        }

        public bool GoOffline()
        {
            if (_state != DTMStateEnum.DtmStateOnline)
                return false;
            SetState(DTMStateEnum.DtmStateOffline);
            return true;
        }

        public bool Upload()
        {
            return Transfer(true);
        }

        public bool Download()
        {
            return Transfer(false);
        }

        /// <summary>A transfer runs while its progress is reported; a cancel from a progress handler stops it there.</summary>
        private bool Transfer(bool bUpload)
        {
            if (IsBusy || _state == DTMStateEnum.DTM_Disposed)
                return false;
            DTMStateEnum before = _state;
            _bCancelled = false;
            SetState(bUpload ? DTMStateEnum.dtmUploadStarted : DTMStateEnum.dtmDownloadStarted);
            SetState(bUpload ? DTMStateEnum.dtmUploadInProgress : DTMStateEnum.dtmDownloadInProgress);
            Dictionary<string, string> device = GetFieldDevice(DTMID);
            List<string> names = new List<string>(_parameters.Keys);
            for (int i = 0; i < names.Count && !_bCancelled; i++)
            {
                if (bUpload)
                    _parameters[names[i]] = device[names[i]];
                else
                    device[names[i]] = _parameters[names[i]];
                _project.Events.OnProgress(this, DTMID, (i + 1) * 100 / names.Count, string.Empty, true);
            }
            _project.Events.OnProgress(this, DTMID, 100, string.Empty, false);
            SetState(bUpload ? DTMStateEnum.dtmUploadFinished : DTMStateEnum.dtmDownloadFinished);
            if (bUpload)
                _project.Events.OnUploadFinished(this, DTMID, !_bCancelled);
            else
                _project.Events.OnDownloadFinished(this, DTMID, !_bCancelled);
            SetState(before);
            return !_bCancelled;
        }

        public bool CancelTransfer()
        {
            if (!IsBusy)
                return false;
            _bCancelled = true;
            return true;
        }

        public string GetParameterXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("DtmParameters");
            root.SetAttribute("progId", PROGID);
            doc.AppendChild(root);
            foreach (KeyValuePair<string, string> parameter in _parameters)
            {
                XmlElement element = doc.CreateElement("Parameter");
                element.SetAttribute("name", parameter.Key);
                element.InnerText = parameter.Value;
                root.AppendChild(element);
            }
            return doc.OuterXml;
        }

        public void SetParameterXml(string stXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(stXml);
            foreach (XmlElement element in doc.SelectNodes("//Parameter"))
            {
                string stName = element.GetAttribute("name");
                if (_parameters.ContainsKey(stName))
                    _parameters[stName] = element.InnerText;
            }
        }

        public string Data
        {
            get { return GetParameterXml(); }
        }

        public DTMFunctionXml GetFunctions()
        {
            DTMFunctionXml functions = new DTMFunctionXml();
            DTMStandardFunction configuration = new DTMStandardFunction(1, 1, "Configuration", "Configuration", new DTMFunctionStatus(true, false), false, true);
            functions.StandardFunctions.Add(configuration);
            functions.RootElements.Add(configuration);
            return functions;
        }

        public HelpInfo[] GetHelpInfos()
        {
            return new HelpInfo[0];
        }

        public void Dispose()
        {
            if (_state == DTMStateEnum.DTM_Disposed)
                return;
            _project.Remove(DTMID);
            SetState(DTMStateEnum.DTM_Disposed);
        }

        private void SetState(DTMStateEnum state)
        {
            _state = state;
            _project.Events.OnStateChanged(this, DTMID, state, null);
        }
    }
}
