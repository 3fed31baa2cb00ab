// Part of the stand-in for the platform: where a variable lies: in a data area at an address, or relative to the POU's frame.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IDataLocation
    {
        ushort Area { get; }
        int Offset { get; }
        /// <summary>Whether Offset is relative to the frame rather than an address of the area.</summary>
        bool IsRelativ { get; }
    }
}
