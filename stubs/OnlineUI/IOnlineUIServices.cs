// Part of the stand-in for the platform: the online user interface services (a system instance where a
// part gives one); the family of their versions as far as the parts use them.
namespace PELTELOR.ElreVia.OnlineUI
{
    public interface IOnlineUIServices
    {
    }

    public interface IOnlineUIServices2 : IOnlineUIServices { }
    public interface IOnlineUIServices3 : IOnlineUIServices2 { }
    public interface IOnlineUIServices4 : IOnlineUIServices3 { }

    public interface IOnlineUIServices5 : IOnlineUIServices4
    {
        /// <summary>From here on the project may be changed while logged in (until EndAllowOnlineModification).</summary>
        void BeginAllowOnlineModification();

        void EndAllowOnlineModification();
    }
}
