// Part of the stand-in for the platform: the diff view of the project compare and the projects it compares
// (PELTELOR.ElreVia.ProjectCompare).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.ProjectCompare
{
    /// <summary>One side of a compare: a project and what happens to it when it is replaced.</summary>
    public interface ICompareProject
    {
        int ProjectHandle { get; }

        string Label { get; }

        bool CloseProject { get; }

        bool DeleteProject { get; }
    }

    public delegate bool AssumeEqualDelegate(Guid leftObjectGuid, Guid rightObjectGuid);

    public delegate IEnumerable<Exception> AssumeFailureDelegate(Guid leftObjectGuid, Guid rightObjectGuid);

    /// <summary>How two projects are compared.</summary>
    public interface IProjectDiffOptions
    {
        bool IgnoreWhitespace { get; set; }

        bool IgnoreComments { get; set; }

        bool IgnoreProperties { get; set; }

        bool CollapseRenames { get; set; }

        bool ShowProjectsAreEqualMessage { get; set; }

        AssumeEqualDelegate AssumeEqualCallback { get; set; }

        AssumeFailureDelegate MarkAsFailureCallback { get; set; }
    }

    public interface IDiffView : IView
    {
        ICompareProject CreateCompareProject(int nProjectHandle, string stLabel, bool bCloseProject, bool bDeleteProject);

        void DisplayTwoProjects(ICompareProject leftProject, ICompareProject rightProject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);

        void DisplayTwoObjects(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bOpposeChanges, string stLeftLabel, string stRightLabel);

        bool IsDirty();

        void ApplyAcceptions();
    }
}
