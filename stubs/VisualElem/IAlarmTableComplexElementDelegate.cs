// Part of the stand-in for the platform: the delegate of the alarm table and alarm banner elements
// (implemented by part 064; part 084 asks it) that tells which alarm groups and classes an element shows.
using System;
using PELTELOR.ElreVia.Core.Objects;
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IAlarmTableComplexElementDelegate
    {
        void Initialize(IVisualElem visualElem);

        string GetAlarmGroups();

        string GetAlarmClasses();

        /// <summary>The entry that selects all alarm groups or classes.</summary>
        string GetAllValue();
        IMetaObjectStub GetApplication(Guid gdApplication, int iProjectHandle);
    }
}
