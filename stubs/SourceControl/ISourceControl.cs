// Part of the stand-in for the platform: the source control service (a system instance where a
// source control plug-in is loaded) and the bindings of objects to its repository.
using System;

namespace PELTELOR.ElreVia.SourceControl
{
    public interface ISourceControlBinding
    {
        string Host { get; }

        int Port { get; }

        string Location { get; }
    }

    public class SourceControlStateChangedEventArgs : EventArgs
    {
        public SourceControlStateChangedEventArgs(Guid[] objectGuids)
        {
            ObjectGuids = objectGuids;
        }

        /// <summary>The objects whose binding or owner changed, or null.</summary>
        public Guid[] ObjectGuids { get; private set; }
    }

    public delegate void SourceControlStateChangedEventHandler(object sender, SourceControlStateChangedEventArgs e);

    public interface ISourceControl
    {
        bool UseSourceControl { get; }

        string Host { get; }

        int Port { get; }

        string Location { get; }

        /// <summary>The binding of an object, or null where it isn't bound.</summary>
        ISourceControlBinding GetBinding(Guid objectGuid);

        /// <summary>Whether the repository folder holds a project.</summary>
        bool DoesFolderContainProject(string stHost, int nPort, string stLocation);

        /// <summary>Whether the object is checked out; gives its owner and whether that is the user.</summary>
        bool IsCheckedOut(Guid objectGuid, ref string stOwner, ref bool bCheckedOutToMe);

        event SourceControlStateChangedEventHandler BindingChanged;

        event SourceControlStateChangedEventHandler OwnerChanged;
    }
}
