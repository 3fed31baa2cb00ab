/*
 * Samples of one variable: timestamps[i] belongs to values[i].
 */
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace {
    internal class Measurements {

        public uint[] timestamps;

        public object[] values;

        public Measurements() { }
    }
}
