// Part of the stand-in for the platform: the arguments of the language model manager's event after the
// simulation mode of a PLC logic object changed.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public delegate void SimulationModeChangedEventHandler(object sender, SimulationModeArgs e);

    public class SimulationModeArgs : EventArgs
    {
        public SimulationModeArgs(Guid gdPlcLogicObject)
        {
            PlCLogicObjectGuid = gdPlcLogicObject;
        }

        public Guid PlCLogicObjectGuid { get; private set; }
    }
}
