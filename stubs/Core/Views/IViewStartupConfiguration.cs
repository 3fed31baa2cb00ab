// Part of the stand-in for the platform: the views that the frame opens in its next session.
using System;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IViewStartupConfiguration
    {
        bool WillOpenViewInNextSession(Guid viewFactoryGuid, string stOriginator);
        void OpenViewInNextSession(Guid viewFactoryGuid, string stOriginator);
        void RevertOpenViewInNextSession(Guid viewFactoryGuid, string stOriginator);
    }
}
