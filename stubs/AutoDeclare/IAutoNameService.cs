// Part of the stand-in for the platform: the auto name service (part 148 AutoDeclare implements it and its provider).
namespace PELTELOR.ElreVia.AutoDeclare
{
    public interface IAutoNameService
    {
        /// <summary>A name for a new instance of the box type, unique in the object.</summary>
        string GetNameProposal(int nProjectHandle, System.Guid objectGuid, string stBoxType);
    }

    public interface IAutoNameServiceProvider
    {
        IAutoNameService AutoNameSerice { get; }
    }
}
