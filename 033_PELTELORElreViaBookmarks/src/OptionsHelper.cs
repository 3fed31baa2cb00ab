/*
 * Persists the bookmark array under the Bookmarks value of a fixed sub key below the options
 * store's projects root. The getter returns an empty array when no value of type Bookmark[] is
 * stored. The sub key is fetched or created again on every access.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.Bookmarks
{
    internal abstract class OptionsHelper
    {
        private static readonly string BOOKMARKS = "Bookmarks";
        private static readonly string SUB_KEY = "{E958CDB5-7DE4-41af-8650-09D402301787}";

        public static Bookmark[] Bookmarks
        {
            get
            {
                if (OptionKey.HasValue(BOOKMARKS, typeof(Bookmark[])))
                {
                    return (Bookmark[]) OptionKey[BOOKMARKS];
                }
                else
                {
                    return new Bookmark[0];
                }
            }

            set
            {
                OptionKey[BOOKMARKS] = value;
            }
        }

        private static IOptionKey OptionKey
        {
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Projects).CreateSubKey(SUB_KEY); }
        }
    }
}
