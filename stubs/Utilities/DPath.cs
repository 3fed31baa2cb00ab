// Part of the stand-in for the platform: a path of names (a device path, an instance path), kept as
// its components and written with a separator.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.Utilities
{
    public class DPath
    {
        private readonly List<string> m_components;

        public DPath()
        {
            m_components = new List<string>();
        }

        public DPath(IEnumerable<string> components)
        {
            m_components = new List<string>(components);
        }

        /// <summary>The path of the text split at the separator; an empty text is the empty path.</summary>
        public DPath(string stPath, char separator)
        {
            m_components = string.IsNullOrEmpty(stPath) ? new List<string>() : new List<string>(stPath.Split(separator));
        }

        public DPath(string stPath) : this(stPath, '.')
        {
        }

        public IList<string> Components
        {
            get { return m_components; }
        }

        public string ToString(string stSeparator)
        {
            return string.Join(stSeparator, m_components);
        }

        public override string ToString()
        {
            return ToString(".");
        }

        public override bool Equals(object obj)
        {
            DPath other = obj as DPath;
            return other != null && m_components.SequenceEqual(other.m_components);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public int NumComponents
        {
            get { return m_components.Count; }
        }

        public string this[int nIndex]
        {
            get { return m_components[nIndex]; }
        }

        /// <summary>The path without its first nStart components.</summary>
        public static DPath SubPath(DPath path, int nStart)
        {
            return path.SubPath(nStart);
        }

        /// <summary>The path without its first nStart components.</summary>
        public DPath SubPath(int nStart)
        {
            return new DPath(m_components.Skip(nStart));
        }

        /// <summary>The path with one more component at its end.</summary>
        public static DPath operator +(DPath path, string stComponent)
        {
            return new DPath(path.m_components.Concat(new[] { stComponent }));
        }
    }
}
