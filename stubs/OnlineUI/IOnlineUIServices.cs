// Part of the stand-in for the platform: the online user interface services (a system instance where a
// part gives one); the family of their versions as far as the parts use them.
namespace PELTELOR.ElreVia.OnlineUI
{
    public interface IOnlineUIServices
    {
        /// <summary>Lets the user choose the application and instance in which the object is shown online; false where cancelled.</summary>
        bool SelectOnlineState(int nProjectHandle, System.Guid objectGuid, out OnlineState onlineState);

        /// <summary>Editors opened from here on (until EndPreselectOnlineState) show the given online state.</summary>
        void BeginPreselectOnlineState(OnlineState onlineState);

        void EndPreselectOnlineState();
    }

    public interface IOnlineUIServices2 : IOnlineUIServices
    {
        /// <summary>Raised after an application has been logged in.</summary>
        event AfterLoginEventHandler AfterLogin;

        /// <summary>Raised after an application has been logged out.</summary>
        event AfterLogoutEventHandler AfterLogout;
    }

    public class OnlineUIServicesEventArgs : System.EventArgs
    {
        public OnlineUIServicesEventArgs(System.Guid onlineApplicationGuid)
        {
            OnlineApplicationGuid = onlineApplicationGuid;
        }

        /// <summary>The application logged in or out.</summary>
        public System.Guid OnlineApplicationGuid { get; private set; }
    }

    public delegate void AfterLoginEventHandler(object sender, OnlineUIServicesEventArgs e);

    public delegate void AfterLogoutEventHandler(object sender, OnlineUIServicesEventArgs e);
    public interface IOnlineUIServices3 : IOnlineUIServices2
    {
        /// <summary>Takes the application, logged in by a script, as logged in in the user interface.</summary>
        void Login(System.Guid applicationGuid);
    }
    public interface IOnlineUIServices4 : IOnlineUIServices3 { }

    public interface IOnlineUIServices5 : IOnlineUIServices4
    {
        /// <summary>From here on the project may be changed while logged in (until EndAllowOnlineModification).</summary>
        void BeginAllowOnlineModification();

        void EndAllowOnlineModification();
    }
}
