using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    /// <summary>
    /// An object whose language model guids are acquired again after they could not be read
    /// (e.g. in library mode).
    /// </summary>
    public interface IUpdateableGuids
    {
        void UpdateGuids();
    }
}
