// Part of the stand-in for the platform: reads the sitemap HTML of a help file's contents (.hhc) and
// index (.hhk): nested <UL> lists of <OBJECT type="text/sitemap"> entries with <param name value>.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.HtmlHelp
{
    /// <summary>
    /// Parses sitemap HTML by scanning its ul, object and param tags in order: an opening ul saves
    /// the current list and, when nested after an entry, collects into that entry's Children; a
    /// closing ul restores the saved list; each object gathers its name/value params (names
    /// lowercased, values HTML-decoded) and is added on its closing tag. ToTOCItem and ToIndexItem
    /// turn the result into contents and index entries, each URL being the prefix plus Local
    /// without leading slashes.
    /// </summary>
    internal class Sitemap
    {
        private static readonly Regex s_tags = new Regex(@"<(/?)(ul|object|param)\b([^>]*)>", RegexOptions.IgnoreCase);
        private static readonly Regex s_attribute = new Regex(@"(\w+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))");

        private readonly string _stUrlPrefix;

        private Sitemap(string stUrlPrefix)
        {
            _stUrlPrefix = stUrlPrefix;
            Params = new List<KeyValuePair<string, string>>();
            Children = new List<Sitemap>();
        }

        /// <summary>The entry's parameters in their order (Name, Local, ...).</summary>
        internal List<KeyValuePair<string, string>> Params { get; private set; }

        internal List<Sitemap> Children { get; private set; }

        private string Get(string stName)
        {
            return Params.Where(p => p.Key == stName.ToLowerInvariant()).Select(p => p.Value).FirstOrDefault() ?? string.Empty;
        }

        private string Url(string stLocal)
        {
            return stLocal.Length == 0 ? string.Empty : _stUrlPrefix + stLocal.TrimStart('/');
        }

        internal static List<Sitemap> Read(string stHtml, string stUrlPrefix)
        {
            List<Sitemap> top = new List<Sitemap>();
            Stack<List<Sitemap>> lists = new Stack<List<Sitemap>>();
            List<Sitemap> current = top;
            Sitemap entry = null, last = null;
            int nDepth = 0;
            foreach (Match tag in s_tags.Matches(stHtml))
            {
                bool bClosing = tag.Groups[1].Value == "/";
                string stName = tag.Groups[2].Value.ToLowerInvariant();
                if (stName == "ul" && !bClosing)
                {
                    // The first list holds the top entries; a nested one the children of the entry before it.
                    if (nDepth++ > 0 && last != null)
                    {
                        lists.Push(current);
                        current = last.Children;
                    }
                    else
                    {
                        lists.Push(current);
                    }
                }
                else if (stName == "ul")
                {
                    if (lists.Count > 0)
                        current = lists.Pop();
                    nDepth--;
                }
                else if (stName == "object" && !bClosing)
                {
                    entry = new Sitemap(stUrlPrefix);
                }
                else if (stName == "object" && entry != null)
                {
                    current.Add(entry);
                    last = entry;
                    entry = null;
                }
                else if (stName == "param" && entry != null)
                {
                    Dictionary<string, string> attributes = s_attribute.Matches(tag.Groups[3].Value).Cast<Match>()
                        .GroupBy(a => a.Groups[1].Value.ToLowerInvariant())
                        .ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Success ? g.First().Groups[2].Value : g.First().Groups[3].Success ? g.First().Groups[3].Value : g.First().Groups[4].Value));
                    string stParam, stValue;
                    if (attributes.TryGetValue("name", out stParam) && attributes.TryGetValue("value", out stValue))
                        entry.Params.Add(new KeyValuePair<string, string>(stParam.ToLowerInvariant(), stValue));
                }
            }
            return top;
        }

        internal TOCItem ToTOCItem()
        {
            TOCItem item = new TOCItem(Get("Name"), Get("Local"), Url(Get("Local")));
            foreach (Sitemap child in Children)
                item.Children.Add(child.ToTOCItem());
            return item;
        }

        /// <summary>The first Name is the keyword; each Local is a topic, titled by the Name before it
        /// (the keyword where there is no other).</summary>
        internal IndexItem ToIndexItem(string stParentPath)
        {
            string stKeyWord = Get("Name");
            IndexItem item = new IndexItem(stKeyWord, stParentPath == null ? stKeyWord : stParentPath + ", " + stKeyWord);
            string stTitle = stKeyWord;
            bool bFirstName = true;
            foreach (KeyValuePair<string, string> param in Params)
            {
                if (param.Key == "name")
                {
                    if (!bFirstName)
                        stTitle = param.Value;
                    bFirstName = false;
                }
                else if (param.Key == "local")
                {
                    item.Topics.Add(new IndexTopic(stTitle, param.Value, Url(param.Value)));
                }
            }
            foreach (Sitemap child in Children)
                item.Children.Add(child.ToIndexItem(item.KeyWordPath));
            return item;
        }
    }
}
