// Part of the stand-in for the platform: the frame's menu configuration and its items.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IMenuConfiguration : PELTELOR.ElreVia.Core.Objects.IArchivable
    {
        IList<IMenuItemBase> Items { get; }
        ICommandMenuItem CreateCommandMenuItem(Guid commandGuid);
        IPopupMenuItem CreatePopupMenuItem(string stDefaultName);
        ISeparatorMenuItem CreateSeparatorMenuItem();
        ICommandMenuItem FindCommandMenuItem(Guid commandGuid);
        IPopupMenuItem FindPopupMenuItem(CultureInfo culture, string[] path);
    }

    public interface IMenuItemBase
    {
    }

    public interface IPopupMenuItem : IMenuItemBase
    {
        string DefaultName { get; }
        IDictionary<CultureInfo, string> LocalizedNames { get; }
        IList<IMenuItemBase> Items { get; }

        /// <summary>The name in the culture; with bFallback the default name where the culture has none.</summary>
        string GetLocalizedText(CultureInfo culture, bool bFallback);
    }

    public interface IPopupMenuItem2 : IPopupMenuItem
    {
        void SetDefaultName(string stDefaultName);
    }

    public interface ICommandMenuItem : IMenuItemBase
    {
        Guid CommandGuid { get; }
    }

    public interface ISeparatorMenuItem : IMenuItemBase
    {
    }

    public interface ISlotMenuItem : IMenuItemBase
    {
    }
}
