// Part of the stand-in for the platform: the watch list view {267A06F9-7C19-41af-9801-40D857E7E446}
// (a table of expressions and their online values), as the IEC text editor shows it for a
// declaration that is online.
using System;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.WatchList
{
    public interface IWatchListView : IView, IDisposable
    {
        /// <summary>Where the expressions are kept; Guid.Empty: not kept.</summary>
        Guid PersistenceGuid { get; set; }

        bool ReadOnly { get; set; }

        /// <summary>The instance whose variables are listed.</summary>
        string InstancePath { get; set; }

        /// <summary>Lists the expressions again.</summary>
        void Refill();
    }

    public interface IWatchListView2 : IWatchListView
    {
    }

    public interface IWatchListView3 : IWatchListView2
    {
    }

    public interface IWatchListView4 : IWatchListView3
    {
        void SelectExpression(string stExpression);

        /// <summary>The expression of the selected row (with its instance path where bFullPath); bIsArray: it is an array.</summary>
        string GetSelectedExpression(bool bFullPath, out bool bIsArray);
    }

    public interface IWatchListView5 : IWatchListView4
    {
        Guid PersistenceGuid2 { get; set; }
    }
}
