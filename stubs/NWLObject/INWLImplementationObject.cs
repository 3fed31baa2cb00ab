// Part of the stand-in for the platform: an FBD/LD/IL implementation (its list of networks) that
// part 111 implements, and the event of a change of its networks.
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.NWLObject
{
    [Flags]
    public enum NetworkOperation
    {
        None = 0,
        Add = 1,
        Remove = 2
    }

    public class NetworkEventArgs2 : EventArgs
    {
        public NetworkEventArgs2(INetwork network, long lNetworkId, int nIndex, NetworkOperation operation)
        {
            Network = network;
            NetworkId = lNetworkId;
            Index = nIndex;
            Operation = operation;
        }

        public INetwork Network { get; private set; }

        public long NetworkId { get; private set; }

        public int Index { get; private set; }

        public NetworkOperation Operation { get; private set; }
    }

    public delegate void NetworkEventHandler(object sender, NetworkEventArgs2 e);

    public interface INWLImplementationObject : IImplementationObject
    {
        string NWLComment { get; set; }

        string DefaultViewMode { get; set; }

        INetwork[] NetworkList { get; }

        INetwork GetNetwork(int i);

        void AppendNetwork(INetwork inw);

        void InsertNetwork(int i, INetwork inw);

        void ReplaceNetwork(int i, INetwork inw);

        void RemoveNetwork(int i);

        int GetNextBranchCounter();

        int IndexOf(INetwork inw);

        event NetworkEventHandler Changed;
    }

    public interface INWLImplementationObject2 : INWLImplementationObject
    {
        void Accept(INWLItemVisitor visitor);
    }
}
