/*
 * Message category for script output. It exposes one shared instance and its GUID, and takes its
 * icon and display text from resources.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

using System.Drawing;

namespace PELTELOR.ElreVia.ScriptEngine
{
    [TypeGuid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}")]
    public class ScriptMessageCategory
        : IMessageCategory2
    {
        public static readonly IMessageCategory SINGLETON = new ScriptMessageCategory();
        /// <summary>
        /// Must equal the TypeGuid string on the class.
        /// </summary>
        public static readonly Guid             GUID      = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");

        public Icon Icon
        {
            get { return Resources.ScriptMessageCategory; }
        }

        public String Text
        {
            get { return Resources.ScriptMessageCategory_Name; }
        }

        public Boolean DeleteOnPrimaryProjectSwitch
        {
            // Always false for this category.
            get { return false; }
        }
    }
}
