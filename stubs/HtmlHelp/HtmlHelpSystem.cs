// Part of the stand-in for the platform: the help system of the help viewer (part 076) over one compiled
// help file (.chm, read by ChmFile): its default topic, table of contents (.hhc), keyword index (.hhk),
// a full-text search over its pages, and embedded files such as PDFs. A topic's URL is
// "ms-its:<help file>::/<topic>".
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.HtmlHelp
{
    public class HtmlHelpSystem
    {
        private ChmFile _chm;
        private string _stContentsFile;
        private string _stIndexFile;
        private string _stDefaultTopic;
        private TableOfContents _toc = new TableOfContents();
        private Index _index = new Index();
        private readonly List<string> _bannedUrls = new List<string>();

        /// <summary>Opens the help file; a file that can't be read throws.</summary>
        public void OpenFile(string stChmFile)
        {
            _chm = new ChmFile(Path.GetFullPath(stChmFile));
            ReadSystem();
            List<string> paths = _chm.GetPaths();
            _stContentsFile = _stContentsFile ?? paths.FirstOrDefault(p => p.EndsWith(".hhc", StringComparison.OrdinalIgnoreCase));
            _stIndexFile = _stIndexFile ?? paths.FirstOrDefault(p => p.EndsWith(".hhk", StringComparison.OrdinalIgnoreCase));
            _toc = new TableOfContents();
            if (_stContentsFile != null)
                _toc.TOC.AddRange(Sitemap.Read(_chm.ReadText(_stContentsFile) ?? string.Empty, UrlPrefix).Select(e => e.ToTOCItem()).ToArray());
            _index = new Index();
            if (_stIndexFile != null)
                _index.KLinks.AddRange(Sitemap.Read(_chm.ReadText(_stIndexFile) ?? string.Empty, UrlPrefix).Select(e => e.ToIndexItem(null)));
        }

        /// <summary>The #SYSTEM object: contents file (code 0), index file (1), default topic (2), title (3), LCID (4).</summary>
        private void ReadSystem()
        {
            byte[] system = _chm.Read("/#SYSTEM");
            if (system == null)
                return;
            for (int nPos = 4; nPos + 4 <= system.Length;)
            {
                int nCode = BitConverter.ToUInt16(system, nPos);
                int nLength = BitConverter.ToUInt16(system, nPos + 2);
                nPos += 4;
                if (nPos + nLength > system.Length)
                    break;
                string stValue = Encoding.GetEncoding(1252).GetString(system, nPos, nLength).TrimEnd('\0');
                switch (nCode)
                {
                    case 0: _stContentsFile = "/" + stValue.TrimStart('/'); break;
                    case 1: _stIndexFile = "/" + stValue.TrimStart('/'); break;
                    case 2: _stDefaultTopic = stValue.TrimStart('/'); break;
                    case 3: Title = stValue; break;
                    case 4:
                        if (nLength >= 4)
                        {
                            try { Locale = new CultureInfo(BitConverter.ToInt32(system, nPos)).Name; }
                            catch (ArgumentException) { }
                        }
                        break;
                }
                nPos += nLength;
            }
        }

        private string UrlPrefix
        {
            get { return "ms-its:" + _chm.FileName + "::/"; }
        }

        public string Title { get; private set; }

        public string Locale { get; private set; }

        /// <summary>The URL of the help file's default topic, or null.</summary>
        public string DefaultTopic
        {
            get { return _chm == null || string.IsNullOrEmpty(_stDefaultTopic) ? null : UrlPrefix + _stDefaultTopic; }
        }

        public bool HasTableOfContents
        {
            get { return _toc.TOC.Count > 0; }
        }

        public TableOfContents TableOfContents
        {
            get { return _toc; }
        }

        public bool HasIndex
        {
            get { return HasKLinks || HasALinks; }
        }

        public bool HasKLinks
        {
            get { return _index.KLinks.Count > 0; }
        }

        /// <summary>The associative links: a .hhk file here holds keywords only.</summary>
        public bool HasALinks
        {
            get { return _index.ALinks.Count > 0; }
        }

        public Index Index
        {
            get { return _index; }
        }

        /// <summary>URLs that the index doesn't offer (none here).</summary>
        public List<string> BannedUrls
        {
            get { return _bannedUrls; }
        }

        /// <summary>
        /// The pages that hold the text (in their title only with bTitlesOnly; a whole word unless
        /// bPartialMatches), best first (Rating: the number of hits), at most nMaxResults. Columns:
        /// Title, Locale, URL, Rating.
        /// </summary>
        public DataTable PerformSearch(string stText, int nMaxResults, bool bPartialMatches, bool bTitlesOnly)
        {
            DataTable table = new DataTable("Results");
            table.Columns.Add("Title", typeof(string));
            table.Columns.Add("Locale", typeof(string));
            table.Columns.Add("URL", typeof(string));
            table.Columns.Add("Rating", typeof(double));
            if (_chm == null || string.IsNullOrEmpty(stText))
                return table;
            Regex word = new Regex(bPartialMatches ? Regex.Escape(stText) : @"\b" + Regex.Escape(stText) + @"\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            var hits = new List<Tuple<string, string, int>>();
            foreach (string stPath in _chm.GetPaths().Where(p => p.EndsWith(".htm", StringComparison.OrdinalIgnoreCase) || p.EndsWith(".html", StringComparison.OrdinalIgnoreCase)))
            {
                string stHtml = _chm.ReadText(stPath) ?? string.Empty;
                Match title = Regex.Match(stHtml, @"<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                string stTitle = title.Success ? System.Net.WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : stPath.TrimStart('/');
                string stBody = System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(stHtml, @"<(script|style|title)\b.*?</\1>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline), "<[^>]*>", " "));
                int nHits = word.Matches(stTitle).Count + (bTitlesOnly ? 0 : word.Matches(stBody).Count);
                if (nHits > 0)
                    hits.Add(Tuple.Create(stTitle, UrlPrefix + stPath.TrimStart('/'), nHits));
            }
            foreach (var hit in hits.OrderByDescending(h => h.Item3).ThenBy(h => h.Item1).Take(nMaxResults))
                table.Rows.Add(hit.Item1, Locale ?? string.Empty, hit.Item2, (double)hit.Item3);
            return table;
        }

        /// <summary>The bytes of a file embedded in a help file (e.g. a PDF), or null.</summary>
        public byte[] GetPDFData(string stChmFile, string stPath)
        {
            using (ChmFile chm = new ChmFile(stChmFile))
                return chm.Read(stPath.Replace('\\', '/'));
        }
    }
}
