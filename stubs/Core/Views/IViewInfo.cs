// Part of the stand-in for the platform: what the frame keeps about a view it opened.
using System;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IViewInfo
    {
        /// <summary>The TypeGuid of the factory that created the view.</summary>
        Guid FactoryGuid { get; }
    }
}
