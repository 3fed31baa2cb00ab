// Part of the stand-in for the platform: the data manager of the compiler, which knows the data areas of the application.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IDataManager
    {
    }

    public interface IDataManager2 : IDataManager
    {
        /// <summary>The data areas of the application.</summary>
        IArea[] Areas { get; }
    }

    /// <summary>The data manager of the stand-in compiler over the areas of its code adapter.</summary>
    public class DataManager : IDataManager2
    {
        private readonly List<IArea> m_areas;

        public DataManager(List<IArea> areas)
        {
            m_areas = areas;
        }

        public IArea[] Areas
        {
            get { return m_areas.ToArray(); }
        }
    }
}
