// Part of the stand-in for the platform: the element events of the visual element repository (part 122 raises
// them; no part defines them): an element being installed or uninstalled (a listener may veto), installed or uninstalled.
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    public class RepositoryElementEventArgs : EventArgs
    {
        public RepositoryElementEventArgs(IRepositorySource src, IVisualElementIdentification identification)
        {
            RepositorySource = src;
            Identification = identification;
        }
        public IRepositorySource RepositorySource { get; }
        public IVisualElementIdentification Identification { get; }
    }

    public class RepositoryElementEventArgsWithProfile : RepositoryElementEventArgs
    {
        public RepositoryElementEventArgsWithProfile(IRepositorySource src, IVisualElementIdentification identification, IVisualizationProfile profile)
            : base(src, identification)
        {
            Profile = profile;
        }
        public IVisualizationProfile Profile { get; }
    }

    public class RepositoryElementInstallingEventArgs : RepositorySourceCancelEventArgs
    {
        public RepositoryElementInstallingEventArgs(IRepositorySource src, string stElementName, ISignature signature)
        {
            RepositorySource = src;
            ElementName = stElementName;
            Signature = signature;
        }
        public IRepositorySource RepositorySource { get; }
        public string ElementName { get; }
        public ISignature Signature { get; }
    }

    public class RepositoryElementUninstallingEventArgs : RepositorySourceCancelEventArgs
    {
        public RepositoryElementUninstallingEventArgs(IRepositorySource src, IVisualElementIdentification identification)
        {
            RepositorySource = src;
            Identification = identification;
        }
        public IRepositorySource RepositorySource { get; }
        public IVisualElementIdentification Identification { get; }
    }

    public delegate void RepositoryElementEventHandler(object sender, RepositoryElementEventArgs e);
    public delegate void RepositoryElementInstallingEventHandler(object sender, RepositoryElementInstallingEventArgs e);
    public delegate void RepositoryElementUninstallingEventHandler(object sender, RepositoryElementUninstallingEventArgs e);
}
