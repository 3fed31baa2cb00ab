/*
 * Turns a logger entry into a list row of time, type, mode, event name and description. The
 * entry's Info text is parsed into static state that each call resets, then checked for the Port,
 * Mode, Type and EventCode keys. Entries from other ports give null. Event codes are looked up in
 * the enumeration passed with each call, with fallback text when a code is absent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Events
{
    public static class EventHistoryItemConverter
    {
        #region Settings for EventHistory Item

        static string[] names = new string[] { "Port", "Mode", "Type", "EventCode" };

        static Dictionary<int, string> types = new Dictionary<int, string>();

        #endregion

        static Dictionary<string, int> values;
        static bool valid;

        public static ListViewItem ToListViewItem(ILoggerEntries e, int port, IEnumerationDataElement eventStringEnum)
        {
            EventStringEnum = eventStringEnum;

            valid = true;
            values = new Dictionary<string, int>();   
            ParseMessage(e.Info);

            // A missing Port key makes this lookup throw KeyNotFoundException before the validity
            // check; EventHistoryPage.Bind catches it per row.
            if (values["Port"] != port)
                return null;

            if (!valid) throw new Exception("Invalid logger entry.");

            string[] itemStrings = new string[5];
            itemStrings[0] = e.TimeStamp.ToString();
            // Type and Mode are cast to enums, and their names serve as resource keys for the
            // shown text.
            itemStrings[1] = Resources.Strings.ResourceManager.GetString(((EventTypes)values["Type"]).ToString());
            itemStrings[2] = Resources.Strings.ResourceManager.GetString(((EventModes)values["Mode"]).ToString());
            itemStrings[3] = GetEventName(values["EventCode"]);
            itemStrings[4] = GetEventDescription(values["EventCode"]);

            return new ListViewItem(itemStrings);
        }

        /// <summary>
        /// Example: "Port=2, Mode=1, Type=3, EventCode=100" gives four entries. A pair without '='
        /// or with a non-integer value throws inside the try and is skipped. A repeated key fails
        /// on Add, so its first value stays.
        /// </summary>
        private static void ParseMessage(string message)
        {
            //set settings
            Array.ForEach<string>(message.Split(",".ToCharArray(),StringSplitOptions.RemoveEmptyEntries),
                delegate(string pair)
                {
                    pair = pair.Trim();

                    try
                    {
                        string sValue = pair.Substring(0, pair.IndexOf('='));
                        string sData = pair.Substring(pair.IndexOf('=') + 1);
                        values.Add(sValue, Int32.Parse(sData));
                    }
                    catch
                    {
                    }
                });

            //check validity
            valid &= Array.TrueForAll<string>(names, delegate(string name) { return values.ContainsKey(name); });
        }

        /// <summary>
        /// Falls back to the formatted unknown-code text when the code has no enumeration value or
        /// its visible name is empty.
        /// </summary>
        private static string GetEventName(int i)
        {
            int j;
            IEnumerationValue enumValue = EventStringEnum.GetEnumerationValue(i.ToString(), out j);

            if(enumValue != null && enumValue.VisibleName.Length > 0)
                return (string)enumValue.VisibleName;

            return string.Format(Resources.Strings.EventCodeNotKnown, i);
        }

        /// <summary>
        /// A code with no enumeration value gives an empty description.
        /// </summary>
        private static string GetEventDescription(int i)
        {
            int j;
            IEnumerationValue enumValue = EventStringEnum.GetEnumerationValue(i.ToString(), out j);

            if (enumValue != null)
                return (string)enumValue.Description;

            return "";
        }

        private static IEnumerationDataElement EventStringEnum;
    }
}
