// Part of the stand-in for the platform: the keyword index of a help file (KLinks from the .hhk file;
// ALinks, associative links, are not read here), its keywords and their topics, the index results that
// the viewer lists, and the hits of a full-text search.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.HtmlHelp
{
    public enum IndexType
    {
        KLink,
        ALink
    }

    public class Index
    {
        private readonly List<IndexItem> _kLinks = new List<IndexItem>();
        private readonly List<IndexItem> _aLinks = new List<IndexItem>();

        public List<IndexItem> KLinks
        {
            get { return _kLinks; }
        }

        public List<IndexItem> ALinks
        {
            get { return _aLinks; }
        }

        public List<IndexItem> GetItems(IndexType type)
        {
            return type == IndexType.KLink ? _kLinks : _aLinks;
        }
    }

    public class IndexItem
    {
        public IndexItem(string stKeyWord, string stKeyWordPath)
        {
            KeyWord = stKeyWord;
            KeyWordPath = stKeyWordPath;
            Topics = new List<IndexTopic>();
            Children = new List<IndexItem>();
        }

        public string KeyWord { get; private set; }

        /// <summary>The keyword with those of its parents, "parent, keyword".</summary>
        public string KeyWordPath { get; private set; }

        public List<IndexTopic> Topics { get; private set; }

        public List<IndexItem> Children { get; private set; }

        public override string ToString()
        {
            return KeyWordPath;
        }
    }

    public class IndexTopic
    {
        public IndexTopic(string stTitle, string stLocal, string stUrl)
        {
            Title = stTitle;
            Local = stLocal;
            URL = stUrl;
        }

        public string Title { get; private set; }
        public string Local { get; private set; }
        public string URL { get; private set; }
    }

    public class IndexResult
    {
        public IndexResult(string stTitle, string stLocal, string stUrl)
        {
            Title = stTitle;
            Local = stLocal;
            URL = stUrl;
        }

        public string Title { get; private set; }
        public string Local { get; private set; }
        public string URL { get; private set; }
    }

    /// <summary>A hit of the full-text search.</summary>
    public class HitEventArgs : EventArgs
    {
        public HitEventArgs(string stTitle, string stUrl, string stLocale, double dRating)
        {
            Title = stTitle;
            URL = stUrl;
            Locale = stLocale;
            Rating = dRating;
        }

        public string Title { get; private set; }
        public string URL { get; private set; }
        public string Locale { get; private set; }
        public double Rating { get; private set; }
    }
}
