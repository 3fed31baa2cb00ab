// Part of the stand-in for the platform: how a variable is accessed.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IAccessMode
    {
        /// <summary>Whether every flag of amf is set.</summary>
        bool GetAccessMode(AccessModeFlags amf);
    }
}
