using System;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.Ethercat.EtherCATConfigClass
{
    public class EtherCATConfigConfig { }
    public class EtherCATConfigConfigCyclicFrame { }
    public class EtherCATConfigConfigCyclicFrameCmd { }
    public enum EtherCATConfigConfigCyclicFrameCmdState { }
    public class EtherCATConfigConfigSlaveMailbox { }
    public class EtherCATConfigConfigSlaveMailboxProtocol { }
    public class EtherCATConfigConfigSlaveMailboxCoEInitCmd { }
    public class EtherCATConfigConfigSlaveMailboxSoEInitCmd { }
    public class EtherCATConfigConfigSlaveProcessData { }
    public class ECatCmdType { }
    public class ECatCmdTypeRequires { }
    public enum TransitionType { }
    public class CyclicDataCmdType { }
}
