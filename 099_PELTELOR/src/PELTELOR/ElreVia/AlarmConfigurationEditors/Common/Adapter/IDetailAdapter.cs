/*
 * Exposes a details string together with a flag that marks those details as incomplete.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Adapter
{
    public interface IDetailAdapter
    {
        string Details { get; }
        bool Incomplete { get; }
    }
}
