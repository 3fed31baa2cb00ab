/*
 * Static helpers for CIP EDS text: SplitLine breaks a comma-separated value into its items, and
 * LoadCIPEDS reads an EDS stream into an IniFile of named sections and key/value entries.
 * LoadCIPEDS handles $ comments and values that run over several lines up to a closing semicolon.
 */
using PELTELOR.ElreVia.IniFiles;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    public abstract class ENIPHelper
    {
        /// <summary>
        /// Splits only at commas outside double-quoted items, so a quoted string that holds commas
        /// stays one item. The match is the comma alone, so quotes and surrounding spaces stay in
        /// the items, which is why ParseRackLine trims each one. A line with no comma gives a
        /// single item.
        /// </summary>
        public static string[] SplitLine(string stLine)
        {
            string regex = "(?<=(?>(?:^|,)\"(?:[^\"]|\"\"|\\\\\")*?\")),"; 
            regex += "|";
            regex += "(?<!(?>(?:^|,)\"(?:[^\"]|\"\"|\\\\\")*?\")),(?!(?:[^\"]|\"\"|\\\\\")*\"(?:,|$))"; 
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace;
            Regex theSplitter = new Regex(regex, options); 
            string[] items = theSplitter.Split(stLine);
            return items;
        }
        /// <summary>
        /// Reads the stream line by line, trimming each line, and ignores lines before the first
        /// header. An entry whose first ; comes before any $ is stored at once: the key runs up to
        /// the first = and the value lies between = and that ;. Any other line with = starts a
        /// multi-line entry. Its text before a $ is kept, and later lines, cut at their $, are
        /// appended with no separator until the text ends in ;. The result is then split at the
        /// first = and the last ;.
        /// </summary>
        public static IniFile LoadCIPEDS(StreamReader sr)
        {
            string line = null;
            int pos;
            IniFile eds = new IniFile();
            IniSection iniSec = null;
            bool bIsCommentStarted = false;
            string stComment = string.Empty;
            while ((line = sr.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.StartsWith("["))
                {
                    // A new header drops any unfinished multi-line entry, because its text is
                    // overwritten when the next one starts.
                    bIsCommentStarted = false;
                    // A header without ] takes the rest of the line as its name, so [Device gives
                    // Device.
                    pos = line.IndexOf(']');
                    if (pos == -1)
                    {
                        pos = line.Length;
                    }
                    iniSec = new IniSection();
                    iniSec.SetSectionName(line.Substring(1, pos - 1));
                    eds.AddSection(iniSec);
                }
                else if (iniSec != null)
                {
                    if (line.StartsWith("$"))
                    {
                        continue;
                    }
                    if (line == String.Empty)
                    {
                        continue;
                    }
                    if (!bIsCommentStarted)
                    {

                        pos = line.IndexOf('=');
                        // Outside a pending multi-line entry, a line with no = is dropped.
                        if (pos != -1)
                        {
                            int pos2 = line.IndexOf(';');
                            int pos3 = line.IndexOf('$');
                            if (pos2 != -1 && (pos3 == -1 || pos2 < pos3))
                            {
                                string stValue = line.Substring(pos + 1, pos2 - pos - 1);
                                iniSec.AddSectionEntry(line.Substring(0, pos), stValue);
                            }
                            else
                            {
                                bIsCommentStarted = true;
                                pos = line.IndexOf('$');
                                if (pos != -1)
                                {
                                    stComment = line.Substring(0, pos);
                                }
                                else
                                {
                                    stComment = line;
                                }
                            }
                        }
                    }
                    else
                    {
                        pos = line.IndexOf('$');
                        if (pos != -1)
                            line = line.Substring(0, pos).Trim();

                        // Example: Params = 1, followed by 2; builds Params = 1,2; and stores key
                        // "Params " and value " 1,2", since neither is trimmed.
                        stComment += line;
                        if (stComment.EndsWith(";"))
                        {
                            pos = stComment.IndexOf('=');
                            int pos2 = stComment.LastIndexOf(';');
                            string stValue = stComment.Substring(pos + 1, pos2 - pos - 1);
                            iniSec.AddSectionEntry(stComment.Substring(0, pos), stValue);
                            stComment = string.Empty;
                            bIsCommentStarted = false;
                        }
                    }
                }
            }
            return eds;
        }
    }
}
