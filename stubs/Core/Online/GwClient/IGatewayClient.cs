// Part of the stand-in for the platform: a gateway client (a plug-in that knows gateway drivers), its
// connection to a gateway and its channels to devices.
using System;

namespace PELTELOR.ElreVia.Core.Online.GwClient
{
    public interface IGatewayClient { }

    public interface IGatewayConnection { }

    public interface IGatewayConnection2 : IGatewayConnection { }

    public interface IChannel { }

    public interface IChannel2 : IChannel { }

    public interface IChannel3 : IChannel2 { }

    public interface IChannel4 : IChannel3 { }
}
