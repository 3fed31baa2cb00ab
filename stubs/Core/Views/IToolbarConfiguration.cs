// Part of the stand-in for the platform: the frame's toolbar configuration, its toolbars and items.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IToolbarConfiguration : PELTELOR.ElreVia.Core.Objects.IArchivable
    {
        IList<IToolbar> Toolbars { get; }
        IToolbar CreateToolbar(string stDefaultName);
        IToolbar FindToolbar(CultureInfo culture, string stName);
        ICommandToolbarItem CreateCommandToolbarItem(Guid commandGuid);
        ISeparatorToolbarItem CreateSeparatorToolbarItem();
        ICommandToolbarItem FindCommandToolbarItem(Guid commandGuid);
    }

    public interface IToolbar
    {
        string DefaultName { get; }
        IDictionary<CultureInfo, string> LocalizedNames { get; }
        IList<IToolbarItemBase> Items { get; }
    }

    public interface IToolbar2 : IToolbar
    {
        void SetDefaultName(string stDefaultName);
    }

    public interface IToolbarItemBase
    {
    }

    public interface ICommandToolbarItem : IToolbarItemBase
    {
        Guid CommandGuid { get; }
    }

    public interface ISeparatorToolbarItem : IToolbarItemBase
    {
    }

    public interface ISlotToolbarItem : IToolbarItemBase
    {
    }
}
